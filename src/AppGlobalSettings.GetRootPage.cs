/*
 * Picks the page type the program starts on from the sub-app flags of AppGlobalSettings. The
 * checks run top to bottom, and the first flag that holds returns its page, so if more than one
 * flag were true the earliest check would decide. Several flags share a page, such as the media
 * studio flags with HeicShellPage and the chat flags with Llama2ChatPage. When no flag holds,
 * HelloWorldPage is returned.
 */
using WhisperUI.Apps.ChatGPT;

namespace WhisperUI;

public static partial class AppGlobalSettings
{
    /// <summary>
    /// Nothing is cached, so each read runs the checks again and a changed flag shows on the next
    /// read.
    /// </summary>
    public static Type GetRootPage
    {
        get
        {
            // The IELTS word app is checked first, so it wins over any other flag that also holds.
            if (IsIELTSWordApp)
            {
                return typeof(ShellIWPage);
            }

            
            // Chat video opens Llama2ChatPage, the same page as the three chat flags further down.
            if (IsChatVideoApp) return typeof(Llama2ChatPage);
            if (IsFasterSpeechStudioApp) return typeof(TTSShellPage);
            if (IsAIVideoFrameRateEnhancherApp) return typeof(AIVideoFrameRateEnhancherPage);
            // These four studio flags, and IsAIFormatConverterApp on the next line, all open
            // HeicShellPage.
            if (IsHevcStudioApp || IsAacStudioApp || IsHeicStudioApp || IsImageConversionStudioApp) return typeof(HeicShellPage);
            if (IsAIFormatConverterApp) return typeof(HeicShellPage);
            if (IsAIPhotoOpsApp) return typeof(AIPhotoOpsPage);
            if (IsAIOCRApp) return typeof(AIOCRPage);
            if (IsAIImageQnAApp) return typeof(AIImageQnAPage);
            if (IsAIFFmpegApp) return typeof(AIFFmpegPage);
            if (IsAIMediaToolkitApp) return typeof(AIMediaToolkitPage);
            if (IsAIDesktopOrganizerApp) return typeof(AIDesktopOrganizerPage);
            if (IsIxrevikCodeApp) return typeof(ScorpioxCodePage);
            if (IsAIBulkFileRenamerApp) return typeof(ScorpioxCodePage); // Reusing ScorpioxCodePage for AIBulkFileRenamer
            if (IsAIPowerShellApp) return typeof(AIPowerShellPage);
            if (IsAIAskTubeApp) return typeof(AIAskTubePage);
            if (IsEmailExporterApp) return typeof(EmailExporterPage);
            if (IsPersonalMailServerApp) return typeof(PersonalMailServerPage);
            if (IsPersonalDNSServerApp) return typeof(PersonalDNSServerPage);
            if (IsPersonalWebServerApp) return typeof(PersonalWebServerPage);
            if (IsPersonalTunnelApp) return typeof(PersonalTunnelPage);
            if (IsPersonalVpnServerApp) return typeof(PersonalVpnServerPage);
            if (IsAssistantMaxApp) return typeof(AssistantMaxChatPage);
            // The audio grabber and the yt-dlp flags both open YtDlpPage from the TPlayer.Views
            // namespace.
            if (IsAudioGrabberProApp) return typeof(TPlayer.Views.YtDlpPage);
            if (IsYtDlpApp) return typeof(TPlayer.Views.YtDlpPage);
            if (IsScorpioMediaServerApp) return typeof(ShellMainPage);
            // The subtitle downloader uses SubhubPage from the same TPlayer.Views namespace.
            if (IsSubtitleDownloaderApp) return typeof(TPlayer.Views.SubhubPage);
            if (IsAIQuickTranslatorApp) return typeof(AIQuickTranslatorPage);
            if (IsAITinyBananaApp) return typeof(AITinyBananaPage);
            if (IsAIPhotoGeneratorApp) return typeof(AIPhotoGeneratorPage);
            if (IsAIPhotoOpsApp) return typeof(AIPhotoOpsPage);
            if (IsBatchPhotoEXIFRemoverApp) return typeof(BatchPhotoEXIFRemoverPage);
            if (IsPrivacyPhotoCleanerApp) return typeof(PrivacyPhotoCleanerPage);
            if (IsFastDiskAnalyzerApp) return typeof(FastDiskAnalyzerPage);
            if (IsFastDiskBenchmarkApp) return typeof(FastDiskBenchmarkPage);
            if (IsFastVideoCutApp) return typeof(FastVideoCutPage);
            if (IsDRAMFileVaultApp) return typeof(DRAMFileVaultPage);
            if (IsAISmartBackgroundRemoveApp) return typeof(AISmartBackgroundRemovePage);
            if (IsAIFaceBlendApp) return typeof(AIFaceBlendPage);
            if (IsSwapShotApp) return typeof(SwapShotPage);
            if (IsSpeedDownloadManagerApp) return typeof(SpeedDownloadManagerPage);
            if (IsAIAudioCleanerApp) return typeof(AIAudioCleanerPage);
            if (IsAISQLQueryBuilderApp) return typeof(AISQLQueryBuilderPage);
            if (IsAIVoiceCloneApp) return typeof(VoiceClonePage);
            if (IsMediaInfoProbeApp) return typeof(MediaInfoPagePage);
            if (IsGemmaAIChatApp) return typeof(GemmaAIChatPage);
            // These three flags share Llama2ChatPage with IsChatVideoApp above.
            if (IsLLAMA3App || IsIntelliAIChatApp || IsVoiceAssistantApp)
            {
                return typeof(Llama2ChatPage);
            }
            if (IsAIBatchImageResizerApp) return typeof(AIBatchImageResizerPage);
            if (IsAIVoiceTypingApp) return typeof(AIVoiceTypingPage);
            if (IsDesktopOTPAuthenticatorApp) return typeof(DesktopOTPAuthenticatorPage);
            // Reached only when every check above is false.
            return typeof(HelloWorldPage);
        }

    }
}
