/*
 * Works out which branded product this build is running as from the static AppGlobalSettings
 * flags, and turns that into a display name and a settings-page group. UpdateAppName walks a long
 * run of independent flag checks in which each match overwrites the name, so when several flags
 * are true the last matching block decides; a group of checks near the end runs after a
 * package-name fallback and overrides it. GetUserPageGroupAsync works the other way: a chain of
 * ??= assignments stops loading as soon as one settings group is obtained, so the first matching
 * flag wins. The class holds no fields, and neither method reads what the other produces.
 */
using bosxixi.Toolkit14;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace WhisperUI;

/// <summary>
/// Stateless static helpers: every call recomputes its result from the current AppGlobalSettings
/// flags and feature-flag values, since nothing is cached here.
/// </summary>
public static class ApplicationShared
{
    /// <summary>
    /// Builds the display name by letting every matching product flag overwrite AppName in turn.
    /// The checks are separate if statements, not an else-if chain, so their order is their
    /// precedence and a later block beats an earlier one. For example, with IsWhisperUIApp and
    /// IsFasterWhisperApp both true, AppName first gets the Whisper UI name and is then replaced in
    /// the transcriber cascade further down by the Faster Whisper name. Moving a block therefore
    /// changes which name wins for builds that set more than one flag.
    /// </summary>
    public static string UpdateAppName()
    {
        // Starts empty so that the check before the transcriber cascade can tell whether any block
        // above matched; with no match this value stays untouched until that check.
        string AppName = string.Empty;

        if (AppGlobalSettings.IsFaceFusionApp)
        {
            // Every block has this shape: the value read under a product-specific feature-flag key
            // is passed to IfEmptyUse together with a literal, and the literal is that product's
            // fallback name. Keys and literals differ per product, apart from a few shared keys
            // noted where they occur.
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FaceFusionAppName"), "AI Face Swap & Enhance");
        }
        if (AppGlobalSettings.IsAIPhotoVideoEnhancerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PhotoVideoEnhancerApp"), "AI Photo & Video Enhancer");
        }
        if (AppGlobalSettings.IsAIPhotoVideoFaceChangerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PhotoVideoFaceChangerApp"), "AI Photo & Video FaceChanger");
        }
        // This is the only pair joined by else if: the FaceSwapStudio name is considered only when
        // IsAIFaceStudioApp is false, so a build with both flags gets the AI Face Studio name
        // here, though later blocks can still overwrite it.
        if (AppGlobalSettings.IsAIFaceStudioApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIFaceStudioAppName"), "AI Face Studio");
        }
        else if (AppGlobalSettings.IsFaceSwapStudioApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FaceSwapStudioApp"), "Face Swap Studio");
        }
        if (AppGlobalSettings.IsPhotoVideoColorizerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PhotoVideoColorizerApp"), "AI Photo & Video Colorizer");
        }
        if (AppGlobalSettings.IsBatchPhotoColorizerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PhotoBatchColorizerApp"), "AI Photo Batch Colorizer");
        }
        if (AppGlobalSettings.IsBatchPhotoFaceChangerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("BatchPhotoFaceChangerApp"), "AI Batch Photo FaceChanger");
        }
        if (AppGlobalSettings.IsLLaVAApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("LLaVAAppName"), "AI Vision Assistant");
        }
        if (AppGlobalSettings.IsVoiceAssistantApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("VoiceAssistantAppName"), "AI Voice GPT");
        }
        if (AppGlobalSettings.IsAIVoiceCloneApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVoiceCloneAppName"), "AI Voice Clone");
        }
        if (AppGlobalSettings.IsAIVoiceReplicatorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVoiceReplicatorAppName"), "AI Voice Replicator");
        }
        if (AppGlobalSettings.IsVideoMakerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("VideoMakerAppName"), "AI Video Maker - power by Open Sora Plan");
        }
        if (AppGlobalSettings.IsAIVideoCreatorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVideoCreatorAppName"), "AI Video Creator");
        }
        if (AppGlobalSettings.IsAIVideoFrameRateEnhancherApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVideoFrameRateEnhancherAppName"), "AI Video Frame Rate Enhancher");
        }
        if (AppGlobalSettings.IsVoiceMakerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVoiceMakerAppName"), "AI Voice Maker");
        }
        if (AppGlobalSettings.IsFasterTTSApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FasterTTSAppName"), "Faster Text To Speech");
        }
        if (AppGlobalSettings.IsDownloaderApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("XDownloaderAppName"), "Aria2 UI, Torrent Downloader");
        }
        if (AppGlobalSettings.IsJustNotepadApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("JustNotepadAppName"), "Just Notepad");
        }
        if (AppGlobalSettings.IsPasswordHello2App)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PasswordHelloAppName"), "Password Hi");
        }
        if (AppGlobalSettings.IsPixelPioneerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PixelPioneerAppName"), "AI Image Upscale & Restoration");
        }
        if (AppGlobalSettings.IsMegaZoomApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("MegaZoomAppName"), "Mega Zoom - AI Upscaler");
        }
        if (AppGlobalSettings.IsAIVideoUpscalerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVideoUpscalerAppName"), "AI Video Upscaler");
        }
        // Reads the same AIVideoUpscalerAppName key as the video upscaler block above, so a value
        // stored under that key names both products and only the literal fallback differs. Because
        // this block runs later, it wins when both flags are true.
        if (AppGlobalSettings.IsAIPhotoVideoUpscalerAppForced)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVideoUpscalerAppName"), "AI Photo & Video Upscaler");
        }
        if (AppGlobalSettings.IsPhotoMakerAIApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PhotoMakerAIAppName"), "AI Persona Forge - Customizing Realistic Human Photos");
        }
        if (AppGlobalSettings.IsYouTubeNextApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("YouTubeNextAppName"), "YouTube Next");
        }
        if (AppGlobalSettings.IsSoftDeckApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("SoftDeckAppName"), "Soft Deck");
        }
        if (AppGlobalSettings.IsConvertCaseApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("ConvertCaseAppName"), "Convert Case");
        }
        if (AppGlobalSettings.IsAIPhotoOpsApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPhotoOpsAppName"), "AI PhotoOps");
        }
        if (AppGlobalSettings.IsDownloadStationForSynologyApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("DownloadStationForSynologyAppName"), "Download Station for Synology");
        }
        if (AppGlobalSettings.IsBase64DecodeEncodeApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("Base64DecodeEncodeAppName"), "Base64 Decode & Encode");
        }
        if (AppGlobalSettings.IsMagnetIOApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("MagnetIOAppName"), "MagnetIO");
        }
        if (AppGlobalSettings.IsStableDiffusionApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("StableDiffusionApp"), "Stable Diffusion UI");
        }
        if (AppGlobalSettings.IsImagineItApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("ImagineItApp"), "ImagineIt");
        }
        if (AppGlobalSettings.IsAITinyBananaApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AITinyBananaAppName"), "AI Tiny Banana");
        }
        if (AppGlobalSettings.IsAIPhotoGeneratorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPhotoGeneratorAppName"), "AI Photo Generator");
        }
        // IsAIPhotoOpsApp was already checked further up; checking it again here re-applies the
        // PhotoOps name after the StableDiffusion, ImagineIt, AITinyBanana and AIPhotoGenerator
        // blocks, so it takes precedence over them when several of those flags are set.
        if (AppGlobalSettings.IsAIPhotoOpsApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPhotoOpsAppName"), "AI PhotoOps");
        }

        if (AppGlobalSettings.IsSQLDatabaseExporterApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("SQLDatabaseExporterAppName"), "SQL Database Exporter");
        }
        if (AppGlobalSettings.IsBatchPhotoEXIFRemoverApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("BatchPhotoEXIFRemoverAppName"), "Batch Photo EXIF Remover");
        }
        if (AppGlobalSettings.IsPrivacyPhotoCleanerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PrivacyPhotoCleanerAppName"), "Privacy Photo Cleaner");
        }
        if (AppGlobalSettings.IsFastDiskAnalyzerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FastDiskAnalyzerAppName"), "Fast Disk Analyzer");
        }
        if (AppGlobalSettings.IsFastDiskBenchmarkApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FastDiskBenchmarkAppName"), "Fast Disk Benchmark");
        }
        if (AppGlobalSettings.IsFastVideoCutApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FastVideoCutAppName"), "Fast Video Cut");
        }

        if (AppGlobalSettings.IsDRAMFileVaultApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("DRAMFileVaultAppName"), "DRAM File Vault");
        }

        if (AppGlobalSettings.IsAISmartBackgroundRemoveApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AISmartBackgroundRemoveAppName"), "AI Smart Background Remove");
        }
        if (AppGlobalSettings.IsAIFaceBlendApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIFaceBlendAppName"), "AI Face Blend");
        }
        if (AppGlobalSettings.IsSwapShotApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("SwapShotAppName"), "SwapShot");
        }
        if (AppGlobalSettings.IsSpeedDownloadManagerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("SpeedDownloadManagerAppName"), "Speed Download Manager");
        }
        if (AppGlobalSettings.IsAIAudioCleanerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIAudioCleanerAppName"), "AI Audio Cleaner");
        }
        if (AppGlobalSettings.IsAISQLQueryBuilderApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AISQLQueryBuilderAppName"), "AI SQL Query Builder");
        }
        if (AppGlobalSettings.IsSubtitleTranslatorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("SubtitleTranslatorAppName"), "AI Subtitles Translator");
        }
        // The key for this product is SDownloaderAppName, not a key built from the flag's own
        // name, so it must be set under that exact key to take effect.
        if (AppGlobalSettings.IsSubtitleDownloaderApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("SDownloaderAppName"), "Subtitles Downloader");
        }
        if (AppGlobalSettings.IsAIDictationProApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIDictationProAppName"), "AI Dictation Pro");
        }
        if (AppGlobalSettings.IsWhisperUIApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("WhisperUIAppName"), "Whisper UI - AI Audio Transcribe");
        }
        if (AppGlobalSettings.IsTranscribeProApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("TranscribeProAppName"), "TranscribePro");
        }
        if (AppGlobalSettings.IsPDFConverterApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PDFConverterAppName"), "PDF Converters");
        }
        if (AppGlobalSettings.IsInstantMicToTextApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("InstantMicToTextAppName"), "Instant Mic To Text");
        }

        if (AppGlobalSettings.IsAudioGrabberProApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AudioGrabberProAppName"), "Audio Grabber Pro");
        }
        if (AppGlobalSettings.IsYtDlpApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("YtDlpAppName"), "UTube - Video Downloader");
        }
        // Skipped when IsAudioGrabberProApp is also true, so a build with both flags keeps the
        // name set by the Audio Grabber Pro block, unless IsYtDlpApp, checked in between, has
        // already replaced it.
        if (AppGlobalSettings.IsYtDlpMusicApp && !AppGlobalSettings.IsAudioGrabberProApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("YtDlpMusicAppName"), "UTube - Audio Music Downloader");
        }

        if (AppGlobalSettings.IsPodcastDLApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PodcastDLAppName"), "Podcast-DL UI");
        }
        if (AppGlobalSettings.IsHeicStudioApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("HeicStudioAppName"), "HEIC Photo Studio");
        }
        if (AppGlobalSettings.IsAacStudioApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AacStudioAppName"), "Audio Conversion Studio");
        }
        if (AppGlobalSettings.IsHevcStudioApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("HevcStudioAppName"), "HEVC Conversion Studio");
        }
        if (AppGlobalSettings.IsAIFormatConverterApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIFormatConverterAppName"), "AI Format Converter");
        }
        if (AppGlobalSettings.IsAIOCRApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIOCRAppName"), "AI OCR");
        }
        if (AppGlobalSettings.IsAIImageQnAApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIImageQnAAppName"), "AI Image Q&A");
        }
        if (AppGlobalSettings.IsAIFFmpegApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIFFmpegAppName"), "AI FFmpeg");
        }
        if (AppGlobalSettings.IsAIMediaToolkitApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIMediaToolkitAppName"), "AI Media Toolkit");
        }
        if (AppGlobalSettings.IsAIPowerShellApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPowerShellAppName"), "AI PowerShell");
        }
        if (AppGlobalSettings.IsAITerminal)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AITerminalAppName"), "AI Terminal");
        }
        if (AppGlobalSettings.IsAIDesktopOrganizerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIDesktopOrganizerAppName"), "AI Desktop Organizer");
        }
        if (AppGlobalSettings.IsIxrevikCodeApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("IxrevikCodeAppName"), "IXREVIK CODE");
        }
        if (AppGlobalSettings.IsAIBulkFileRenamerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIBulkFileRenamerAppName"), "AI Bulk File Renamer");
        }
        if (AppGlobalSettings.IsAISSHApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AISSHAppName"), "AI SSH");
        }
        if (AppGlobalSettings.IsTSQLFormatterApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("TSQLFormatterAppName"), "T-SQL Formatter");
        }
        if (AppGlobalSettings.IsAIAskTubeApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIAskTubeAppName"), "AI Ask Tube");
        }

        if (AppGlobalSettings.IsAIPDFQnAApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPDFQnAAppName"), "AI PDF Q&A");
        }
        if (AppGlobalSettings.IsEmailExporterApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("EmailExporterAppName"), "Email Exporter");
        }
        if (AppGlobalSettings.IsPersonalMailServerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PersonalMailServerAppName"), "Personal Mail Server");
        }
        if (AppGlobalSettings.IsPersonalDNSServerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PersonalDNSServerAppName"), "Personal DNS Server");
        }
        if (AppGlobalSettings.IsPersonalWebServerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PersonalWebServerAppName"), "Personal Web Server");
        }
        if (AppGlobalSettings.IsPersonalTunnelApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PersonalTunnelAppName"), "Personal Tunnel");
        }
        if (AppGlobalSettings.IsPersonalVpnServerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("PersonalVpnServerAppName"), "Personal VPN Server");
        }
        if (AppGlobalSettings.IsAITextTranslatorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AITextTranslatorAppName"), "AI Text Translator");
        }
        if (AppGlobalSettings.IsAIPDFGeneratorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPDFGeneratorAppName"), "AI PDF Generator");
        }
        if (AppGlobalSettings.IsAIDOCXGeneratorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIDOCXGeneratorAppName"), "AI DOCX Generator");
        }
        if (AppGlobalSettings.IsAIXLSXGeneratorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIXLSXGeneratorAppName"), "AI XLSX Generator");
        }
        if (AppGlobalSettings.IsAIPPTXGeneratorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPPTXGeneratorAppName"), "AI PPTX Generator");
        }
        if (AppGlobalSettings.IsAICurrencyApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AICurrencyAppName"), "Currency 11");
        }
        if (AppGlobalSettings.IsAICocktailsEssentialsApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AICocktailsEssentialsAppName"), "AI Cocktails Essentials");
        }
        if (AppGlobalSettings.IsUTCNowApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("UTCNowAppName"), "UTC Now");
        }
        if (AppGlobalSettings.IsAssistantMaxApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AssistantMaxAppName"), "Assistant Max");
        }
        if (AppGlobalSettings.IsImageConversionStudioApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("ImageConversionStudioAppName"), "Image Conversion Studio");
        }
        if (AppGlobalSettings.IsChatGPTApp)
        {
            // The key and the fallback literal are the same string here.
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("XChatGPT"), "XChatGPT");
        }
        if (AppGlobalSettings.IsLLAMA2App)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("LLAMA2AppName"), "Llama 2 Chat");
        }
        if (AppGlobalSettings.IsIntelliAIChatApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("IntelliAIChatAppName"), "IntelliAI Chat");
        }
        // IsUno5App switches both the feature-flag key and the literal. With IsLLAMA3App and
        // IsUno5App true, the key read is LLAMA3Uno5AppName with the fallback IntelliAI Chat; with
        // IsUno5App false, the key is LLAMA3AppName with the fallback Llama 3 8B Chat.
        if (AppGlobalSettings.IsLLAMA3App)
        {
            if (AppGlobalSettings.IsUno5App)
            {
                AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("LLAMA3Uno5AppName"), "IntelliAI Chat");
            }
            else
            {
                AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("LLAMA3AppName"), "Llama 3 8B Chat");
            }
        }
        if (AppGlobalSettings.IsPhi3MiniApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("Phi3AppName"), "Phi-3 Mini 3.8B Chat");
        }
        if (AppGlobalSettings.IsAzureOpenAIChatApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AzureOpenAIAppName"), "Azure OpenAI Chat");
        }
        if (AppGlobalSettings.IsCodeLlamaApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("CodeLlamaAppName"), "Code Llama");
        }
        if (AppGlobalSettings.IsMistral7BApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("Mistral7BAppName"), "Mistral 7B Chat");
        }
        if (AppGlobalSettings.IsGemma7BChatApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("Gemma7BAppName"), "GemAI Chat");
        }
        if (AppGlobalSettings.IsGemmaAIChatApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("GemmaAIChatAppName"), "Gemma AI Chat");
        }
        if (AppGlobalSettings.IsTranslatorGPTApp)
        {
            // Unlike the LLAMA3 block, IsUno5App changes only the fallback literal here; both
            // variants read the same TranslatorGPTAppName key, so a stored value overrides either
            // literal.
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("TranslatorGPTAppName"), AppGlobalSettings.IsUno5App ? "Translator LLM" : "Translator GPT");
        }
        if (AppGlobalSettings.IsTranslateProApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("TranslatePro"), "TranslatePro");
        }
        if (AppGlobalSettings.IsAIQuickTranslatorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIQuickTranslatorAppName"), "AI Quick Translator");
        }
        if (AppGlobalSettings.IsTTSApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("LocoTTS"), "Text to Speech Studio");
        }
        if (AppGlobalSettings.IsFasterSpeechStudioApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FasterSpeechStudio"), "Faster AI Speech Studio");
        }
        if (AppGlobalSettings.IsAIVoiceCreatorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVoiceCreatorAppName"), "AI Voice Creator");
        }

        // Reached after every block of the first group. If none of them ran, AppName still holds
        // the string.Empty it started with, and the package display name from AppInfo is used
        // instead. The blocks below come after this fallback, so they apply whether or not it was
        // taken and can replace the package name.
        if (AppName.IsEmptyItems())
        {
            AppName = AppInfo.PackageDisplayName;
        }

        // Transcriber cascade, nested so that at most one of its three names is applied:
        // AIFastTranscriber beats FasterWhisper, which beats FastTranscribe. Because it follows
        // the package-name fallback, a matching flag here replaces that name or any name set
        // above.
        if (AppGlobalSettings.IsAIFastTranscriberApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIFastTranscriberAppName"), "AI Fast Transcriber");
        }
        else
        {
            if (AppGlobalSettings.IsFasterWhisperApp)
            {
                AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FasterWhisperAppName"), "Faster Whisper");
            }
            else
            {
                if (AppGlobalSettings.IsFastTranscribeApp)
                {
                    // Shares the FasterWhisperAppName key with the branch above; only the literal
                    // differs, and the nesting means just one of the two is ever evaluated in a
                    // call.
                    AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("FasterWhisperAppName"), "FastTranscribe");
                }
            }
        }

        // These five checks repeat blocks from the first group. Running them again after the
        // transcriber cascade means that, for a build where one of these flags and a transcriber
        // flag are both true, the name from this list wins.
        if (AppGlobalSettings.IsAIOCRApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIOCRAppName"), "AI OCR");
        }
        if (AppGlobalSettings.IsAIImageQnAApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIImageQnAAppName"), "AI Image Q&A");
        }
        if (AppGlobalSettings.IsAIFFmpegApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIFFmpegAppName"), "AI FFmpeg");
        }
        if (AppGlobalSettings.IsAIAskTubeApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIAskTubeAppName"), "AI Ask Tube");
        }
        if (AppGlobalSettings.IsAIPDFQnAApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPDFQnAAppName"), "AI PDF Q&A");
        }
        // The DOCX, XLSX and PPTX Q&A flags appear only in this final group, so their names
        // override everything above, including the package display name.
        if (AppGlobalSettings.IsAIDOCXQnAApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIDOCXQnAAppName"), "AI DOCX Q&A");
        }
        if (AppGlobalSettings.IsAIXLSXQnAApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIXLSXQnAAppName"), "AI XLSX Q&A");
        }
        if (AppGlobalSettings.IsAIPPTXQnAApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIPPTXQnAAppName"), "AI PPTX Q&A");
        }

        if (AppGlobalSettings.IsAIVoiceTypingApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIVoiceTypingAppName"), "AI Voice Typing");
        }
        if (AppGlobalSettings.IsAIMeetingNotesApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIMeetingNotesAppName"), "AI Meeting Notes");
        }
        if (AppGlobalSettings.IsAIBatchImageResizerApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("AIBatchImageResizerAppName"), "AI Batch Image Resizer");
        }
        // Last block, so when its flag is true its name has the highest precedence of all.
        if (AppGlobalSettings.IsDesktopOTPAuthenticatorApp)
        {
            AppName = System.SystemExtension.IfEmptyUse(extensionfeatureflag.GetFeatureFlag("DesktopOTPAuthenticatorAppName"), "Desktop OTP Authenticator");
        }

        // Returns whatever the last applied block produced, or the package display name when
        // nothing matched and no block after the fallback ran.
        return AppName;
    }

    /// <summary>
    /// Loads the settings-page group for the current product by file name through SettingsUIHelper.
    /// Each ??= step runs only while UserConfigResult is still null, and its conditional awaits a
    /// load only when its flag is true; once a load returns a group, every later step is skipped
    /// without loading anything. The first matching flag in this order therefore wins, the opposite
    /// of the last-wins rule in UpdateAppName. The method never returns null: a miss yields a new
    /// empty group, and a hit is adjusted for licensing and cleaned before it is returned.
    /// </summary>
    public async static Task<SetttingsGroup?> GetUserPageGroupAsync()
    {
        // Null is the not-found-yet marker that drives every ??= below; starting from anything
        // else would skip the whole chain.
        var UserConfigResult = default(SetttingsGroup?);

        // Pattern for the whole chain: when the flag is false the conditional yields null and
        // UserConfigResult stays null, so the next step is tried. Any null result, whether from a
        // false flag or from the load itself, lets the chain move on to later flags.
        UserConfigResult ??= AppGlobalSettings.IsChatVideoApp
                   ? await SettingsUIHelper.GetByNameAsync("vidqasettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsChatGPTApp
                   ? await SettingsUIHelper.GetByNameAsync("gptsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsImagineItApp
                   ? await SettingsUIHelper.GetByNameAsync("imagineitsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsStableDiffusionApp
                   ? await SettingsUIHelper.GetByNameAsync("sd2v2settings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsBatchPhotoColorizerApp
                   ? await SettingsUIHelper.GetByNameAsync("ff5bcsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsBatchPhotoFaceChangerApp
                   ? await SettingsUIHelper.GetByNameAsync("facechangerbatchsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsPhotoVideoColorizerApp
                   ? await SettingsUIHelper.GetByNameAsync("ff5csettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsJustNotepadApp
                   ? await SettingsUIHelper.GetByNameAsync("npsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAIPhotoVideoEnhancerApp
                   ? await SettingsUIHelper.GetByNameAsync("ff5esettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAIPhotoVideoFaceChangerApp
                   ? await SettingsUIHelper.GetByNameAsync("facechangersettings.json")
                   : null;

        // One file serves three products: the two face-studio flags share facechangersettings.json
        // with the PhotoVideoFaceChanger step above, so a build setting several of them gets the
        // same file from whichever step comes first.
        UserConfigResult ??= (AppGlobalSettings.IsFaceSwapStudioApp || AppGlobalSettings.IsAIFaceStudioApp)
                   ? await SettingsUIHelper.GetByNameAsync("facechangersettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsFaceFusionApp
                   ? await SettingsUIHelper.GetByNameAsync("ff5settings.json")
                   : null;

        // dlpmsettings.json is also loaded for IsYtDlpMusicApp and IsYouTubeNextApp further down.
        // This step comes before the IsYtDlpApp step, so a build with both IsAudioGrabberProApp
        // and IsYtDlpApp set gets dlpmsettings.json, not dlpsettings.json.
        UserConfigResult ??= AppGlobalSettings.IsAudioGrabberProApp
                   ? await SettingsUIHelper.GetByNameAsync("dlpmsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsYtDlpApp
                   ? await SettingsUIHelper.GetByNameAsync("dlpsettings.json")
                   : null;

        // IsScorpioMediaServerApp is checked again further down with heicsettings.json; that later
        // step is reached for this product only if this load returns null.
        UserConfigResult ??= AppGlobalSettings.IsScorpioMediaServerApp
                   ? await SettingsUIHelper.GetByNameAsync("smsmacossettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsDownloaderApp
                   ? await SettingsUIHelper.GetByNameAsync("dlsettings.json")
                   : null;

        // Shares dlpmsettings.json with the Audio Grabber Pro step; when both flags are set, that
        // earlier step has already filled UserConfigResult and this one is skipped.
        UserConfigResult ??= AppGlobalSettings.IsYtDlpMusicApp
                   ? await SettingsUIHelper.GetByNameAsync("dlpmsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsYouTubeNextApp
                   ? await SettingsUIHelper.GetByNameAsync("dlpmsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsPodcastDLApp
                   ? await SettingsUIHelper.GetByNameAsync("pdlsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsPixelPioneerApp
                   ? await SettingsUIHelper.GetByNameAsync("is2settings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsSubtitleDownloaderApp
                   ? await SettingsUIHelper.GetByNameAsync("dlssettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsTTSApp
                   ? await SettingsUIHelper.GetByNameAsync("ttssettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsFasterSpeechStudioApp
                   ? await SettingsUIHelper.GetByNameAsync("tts2settings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsHeicStudioApp
                   ? await SettingsUIHelper.GetByNameAsync("heicsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAacStudioApp
                   ? await SettingsUIHelper.GetByNameAsync("aacsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsImageConversionStudioApp
                   ? await SettingsUIHelper.GetByNameAsync("imageconversionsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsHevcStudioApp
                   ? await SettingsUIHelper.GetByNameAsync("hevc2settings.json")
                   : null;

        // WhisperUI and AIDictationPro, the next step, load the same whisperui3settings.json, so a
        // change to that file affects both products.
        UserConfigResult ??= AppGlobalSettings.IsWhisperUIApp
                   ? await SettingsUIHelper.GetByNameAsync("whisperui3settings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAIDictationProApp
                   ? await SettingsUIHelper.GetByNameAsync("whisperui3settings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsTranscribeProApp
                   ? await SettingsUIHelper.GetByNameAsync("transcribeprosettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsPDFConverterApp
                   ? await SettingsUIHelper.GetByNameAsync("spdfsettings.json")
                   : null;

        // MediaInfoProbe, and ScorpioMediaServer on the later path noted above, reuse the HEIC
        // studio's settings file.
        UserConfigResult ??= AppGlobalSettings.IsMediaInfoProbeApp
                   ? await SettingsUIHelper.GetByNameAsync("heicsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsScorpioMediaServerApp
                   ? await SettingsUIHelper.GetByNameAsync("heicsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsChatPDFApp
                   ? await SettingsUIHelper.GetByNameAsync("cpdfsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsVectorsAPIApp
                   ? await SettingsUIHelper.GetByNameAsync("vectorapisettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsFRPCUIApp
                   ? await SettingsUIHelper.GetByNameAsync("frpsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsPhotoMakerAIApp
                   ? await SettingsUIHelper.GetByNameAsync("pmsettings.json")
                   : null;

        // Written as an explicit if instead of ??= because TranslatePro needs a second step after
        // loading; the null check keeps the first-match-wins rule of the chain.
        if (UserConfigResult == null && AppGlobalSettings.IsTranslateProApp)
        {
            UserConfigResult = await SettingsUIHelper.GetByNameAsync("translator3v3macossettings.json");
            // The loaded group is handed to NativeResource.ReplaceNativeLibrary straight away,
            // before the licensing change and CleanGroupInApp below; no other product's group goes
            // through this call.
            NativeResource.ReplaceNativeLibrary(UserConfigResult);
        }

        // Steps after TranslatePro follow the normal ??= pattern again and are skipped once any
        // earlier step, including the TranslatePro one, has produced a group.
        UserConfigResult ??= AppGlobalSettings.IsAIPhotoVideoUpscalerApp
                   ? await SettingsUIHelper.GetByNameAsync("photovideoupscalersettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAIVideoUpscalerApp
                   ? await SettingsUIHelper.GetByNameAsync("aivsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAIFormatConverterApp
                   ? await SettingsUIHelper.GetByNameAsync("aiformatconvertersettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAIOCRApp
                   ? await SettingsUIHelper.GetByNameAsync("aiocrsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAICurrencyApp
                   ? await SettingsUIHelper.GetByNameAsync("aicurrencysettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsAICocktailsEssentialsApp
                   ? await SettingsUIHelper.GetByNameAsync("aicocktailsessentialssettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsUTCNowApp
                   ? await SettingsUIHelper.GetByNameAsync("utcnowsettings.json")
                   : null;

        UserConfigResult ??= AppGlobalSettings.IsBase64DecodeEncodeApp
                   ? await SettingsUIHelper.GetByNameAsync("base64encodedsettings.json")
                   : null;

        // True when no step matched, or when every matching load returned null.
        if (UserConfigResult == null)
        {
            // Pauses execution only when a debugger is attached; in a normal run this is skipped
            // and the empty group below is returned without any signal.
            if (Debugger.IsAttached)
            {
                Debugger.Break();
            }

            // An empty group is returned instead of null, so callers always get an object; this
            // path skips the BuyPro change and CleanGroupInApp.
            return new SetttingsGroup()
            {
            };
        }
        else
        {
            // With an active license, the BuyPro item's iOS extension is switched off; without
            // one, the group is left as loaded.
            if (AppGlobalSettings.IsLicenseActive)
            {
                // Null-conditional path: only the first entry of Settings is searched, and within
                // it only the first item keyed BuyPro. If Settings, that entry, Items, the
                // matching item, Extension or iOS is missing, the expression yields null and
                // nothing changes.
                var buyProIos = UserConfigResult.Settings?.FirstOrDefault()?.Items?.FirstOrDefault(c => c.Key == "BuyPro")?.Extension?.iOS;
                if (buyProIos != null)
                {
                    // Enabled is a string property, so the boolean is stored in its text form,
                    // which for false is False.
                    buyProIos.Enabled = false.ToString();
                }
            }
            // Runs on every loaded group, licensed or not, and after the BuyPro change, so it sees
            // the already adjusted item; caseLogic is passed explicitly as null.
            SettingsUIHelper.CleanGroupInApp(UserConfigResult, caseLogic: null);

            // Non-null here, because this branch is reached only when a group was loaded.
            return UserConfigResult;

        }
    }
}
