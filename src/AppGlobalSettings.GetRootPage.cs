namespace WhisperUI;

public static partial class AppGlobalSettings
{
    public static Type GetRootPage
    {
        get
        {
            if (IsIELTSWordApp)
            {
                if (IsIOSApp) return typeof(RootPage) ;
                return typeof(ShellIWPage);
            }

            
            if (IsVoiceMakerApp) return typeof(VoiceMakerPage);
            if (IsChatVideoApp) return typeof(Llama2ChatPage);
            if (IsFasterTTSApp) return typeof(FasterTTSPage);
            if (IsAIVideoUpscalerApp) return typeof(VideoUpscalerPage);
            if (IsFasterSpeechStudioApp) return typeof(TTSShellPage);
            if (IsInstantMicToTextApp) return typeof(LiveHomePage);
            if (IsAIVideoCreatorApp) return typeof(AIVideoCreatorPage);
            if (IsAIVideoFrameRateEnhancherApp) return typeof(AIVideoFrameRateEnhancherPage);
            if (IsMegaZoomApp) return typeof(MegaZoomPage);
            if (IsPixelPioneerApp) return typeof(ImageUpscalerPage);
            if (IsHevcStudioApp || IsAacStudioApp || IsHeicStudioApp || IsImageConversionStudioApp) return typeof(HeicShellPage);
            if (IsAIFormatConverterApp) return typeof(HeicShellPage);
            if (IsTSQLFormatterApp) return typeof(WhisperUI.Views.TSQLFormatterPage); 
            if (IsAIPhotoOpsApp) return typeof(AIPhotoOpsPage);
            if (IsAIOCRApp) return typeof(AIOCRPage);
            if (IsAIImageQnAApp) return typeof(AIImageQnAPage);
            if (IsAIFFmpegApp) return typeof(AIFFmpegPage);
            if (IsAIMediaToolkitApp) return typeof(AIMediaToolkitPage);
            if (IsAIDesktopOrganizerApp) return typeof(AIDesktopOrganizerPage);
            if (IsIxrevikCodeApp) return typeof(ScorpioxCodePage);
            if (IsAIBulkFileRenamerApp) return typeof(ScorpioxCodePage); // Reusing ScorpioxCodePage for AIBulkFileRenamer
            if (IsAIPowerShellApp) return typeof(AIPowerShellPage);
            if (IsAISSHApp) return typeof(AISSHPage);
            if (IsAIAskTubeApp) return typeof(AIAskTubePage);
            if (IsAIPDFQnAApp) return typeof(AIPDFQnAPage);
            if (IsEmailExporterApp) return typeof(EmailExporterPage);
            if (IsPersonalMailServerApp) return typeof(PersonalMailServerPage);
            if (IsPersonalDNSServerApp) return typeof(PersonalDNSServerPage);
            if (IsPersonalWebServerApp) return typeof(PersonalWebServerPage);
            if (IsPersonalTunnelApp) return typeof(PersonalTunnelPage);
            if (IsPersonalVpnServerApp) return typeof(PersonalVpnServerPage);
            if (IsAITextTranslatorApp) return typeof(AITextTranslatorPage);
            if (IsAIPDFGeneratorApp) return typeof(AIPDFGeneratorPage);
            if (IsAIDOCXGeneratorApp) return typeof(AIDOCXGeneratorPage);
            if (IsAIXLSXGeneratorApp) return typeof(AIXLSXGeneratorPage);
            if (IsAIPPTXGeneratorApp) return typeof(AIPPTXGeneratorPage);
            if (IsAIDOCXQnAApp) return typeof(AIDOCXQnAPage);
            if (IsAIXLSXQnAApp) return typeof(AIXLSXQnAPage);
            if (IsAIPPTXQnAApp) return typeof(AIPPTXQnAPage);
            if (IsAICurrencyApp) return typeof(AICurrencyPage);
            if (IsAICocktailsEssentialsApp) return typeof(AICocktailsEssentialsPage);
            if (IsUTCNowApp) return typeof(UTCNowPage);
            if (IsAssistantMaxApp) return typeof(AssistantMaxChatPage);
            if (IsWhisperUIApp) return typeof(ShellPage);
            if (IsAIDictationProApp) return typeof(ShellPage);
            if (IsTranscribeProApp) return typeof(ShellPSPage);
            if (IsAudioGrabberProApp) return typeof(TPlayer.Views.YtDlpPage);
            if (IsYtDlpApp) return typeof(TPlayer.Views.YtDlpPage);
            if (IsSubtitleTranslatorApp) return typeof(TranslatePage);
            if (IsSRTGenApp) return typeof(SubtitleGeneratorPage);
            if (IsScorpioMediaServerApp) return typeof(ShellMainPage);
            if (IsSubtitleDownloaderApp) return typeof(TPlayer.Views.SubhubPage);
            if (IsTranslateProApp) return typeof(TranslateProPage);
            if (IsTranslatorGPTApp)
            {
                return typeof(TranslateGPTPage);
            }
            if (IsAIQuickTranslatorApp) return typeof(AIQuickTranslatorPage);
            if (IsAITinyBananaApp) return typeof(AITinyBananaPage);
            if (IsAIPhotoGeneratorApp) return typeof(AIPhotoGeneratorPage);
            if (IsAIPhotoOpsApp) return typeof(AIPhotoOpsPage);
            if (IsSQLDatabaseExporterApp) return typeof(SQLDatabaseExporterPage);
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
            if (IsStableDiffusionApp) return typeof(StableDiffusionPage);
            if (IsSoftDeckApp) return typeof(SoftDeckPage);
            if (IsDownloadStationForSynologyApp) return typeof(DownloadStationForSynologyPage);
            if (IsBase64DecodeEncodeApp) return typeof(Base64DecodeEncodePage);
            if (IsMagnetIOApp) return typeof(MagnetIOPage);
            if (IsAIVoiceCloneApp) return typeof(VoiceClonePage);
            if (IsMediaInfoProbeApp) return typeof(MediaInfoPagePage);
            if (IsGemmaAIChatApp) return typeof(GemmaAIChatPage);
            if (IsLLAMA3App || IsIntelliAIChatApp || IsVoiceAssistantApp)
            {
                return typeof(Llama2ChatPage);
            }
            if (IsAIMeetingNotesApp) return typeof(AIMeetingNotesPage);
            if (IsAIBatchImageResizerApp) return typeof(AIBatchImageResizerPage);
            if (IsAIVoiceTypingApp) return typeof(AIVoiceTypingPage);
            if (IsScorpioPlayerApp) return typeof(RootPage);
            if (IsDesktopOTPAuthenticatorApp) return typeof(DesktopOTPAuthenticatorPage);
            return typeof(RootPage);
        }

    }
}
