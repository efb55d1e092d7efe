#pragma warning disable 1591

namespace WhisperUI.Platform_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {

        private void StaticInitializer_149_AddWordPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AddWordPage).TypeHandle);
        }

        private void StaticInitializer_150_RadioButtons()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.RadioButtons).TypeHandle);
        }

        private void StaticInitializer_151_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<object>).TypeHandle);
        }

        private void StaticInitializer_152_AIOCRPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIOCRPage).TypeHandle);
        }

        private void StaticInitializer_153_AIImageQnAPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIImageQnAPage).TypeHandle);
        }

        private void StaticInitializer_154_AIFFmpegPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIFFmpegPage).TypeHandle);
        }

        private void StaticInitializer_155_AIFFmpegPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIFFmpegPageViewModel).TypeHandle);
        }

        private void StaticInitializer_156_ViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::dalnefen.Toolkit14.ViewModelBase).TypeHandle);
        }

        private void StaticInitializer_157_ThemeColorViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ThemeColorViewModel).TypeHandle);
        }

        private void StaticInitializer_158_AIMediaToolkitPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIMediaToolkitPage).TypeHandle);
        }

        private void StaticInitializer_159_AIMediaToolkitPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIMediaToolkitPageViewModel).TypeHandle);
        }

        private void StaticInitializer_160_HelloWorldPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::HelloWorldPage).TypeHandle);
        }

        private void StaticInitializer_161_AIPowerShellPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPowerShellPage).TypeHandle);
        }

        private void StaticInitializer_162_RadioMenuFlyoutItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem).TypeHandle);
        }

        private void StaticInitializer_165_ScorpioxCodePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::WhisperUI.ScorpioxCodePage).TypeHandle);
        }

        private void StaticInitializer_166_AIDesktopOrganizerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIDesktopOrganizerPage).TypeHandle);
        }

        private void StaticInitializer_167_DesktopOTPAuthenticatorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DesktopOTPAuthenticatorPage).TypeHandle);
        }

        private void StaticInitializer_168_AddOTPAccountDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AddOTPAccountDialog).TypeHandle);
        }

        private void StaticInitializer_169_BatchPhotoEXIFRemoverPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BatchPhotoEXIFRemoverPage).TypeHandle);
        }

        private void StaticInitializer_170_PrivacyPhotoCleanerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PrivacyPhotoCleanerPage).TypeHandle);
        }

        private void StaticInitializer_171_DRAMFileVaultPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DRAMFileVaultPage).TypeHandle);
        }

        private void StaticInitializer_172_TreemapControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::TreemapControl).TypeHandle);
        }

        private void StaticInitializer_173_ScanNode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ScanNode).TypeHandle);
        }

        private void StaticInitializer_174_FastDiskAnalyzerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FastDiskAnalyzerPage).TypeHandle);
        }

        private void StaticInitializer_175_FastDiskBenchmarkPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FastDiskBenchmarkPage).TypeHandle);
        }

        private void StaticInitializer_176_FastVideoCutPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FastVideoCutPage).TypeHandle);
        }

        private void StaticInitializer_177_SpeedDownloadManagerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SpeedDownloadManagerPage).TypeHandle);
        }

        private void StaticInitializer_178_AIAudioCleanerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIAudioCleanerPage).TypeHandle);
        }

        private void StaticInitializer_179_AISmartBackgroundRemovePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AISmartBackgroundRemovePage).TypeHandle);
        }

        private void StaticInitializer_180_SwapShotPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SwapShotPage).TypeHandle);
        }

        private void StaticInitializer_181_SelectorBar()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBar).TypeHandle);
        }

        private void StaticInitializer_182_IList()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.IList<global::Microsoft.UI.Xaml.Controls.SelectorBarItem>).TypeHandle);
        }

        private void StaticInitializer_183_SelectorBarItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.SelectorBarItem).TypeHandle);
        }

        private void StaticInitializer_184_ItemContainer()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.ItemContainer).TypeHandle);
        }

        private void StaticInitializer_185_AIFaceBlendPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIFaceBlendPage).TypeHandle);
        }

        private void StaticInitializer_186_IxrevikCodeSettingsV2Dialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::IxrevikCodeSettingsV2Dialog).TypeHandle);
        }

        private void StaticInitializer_187_ResumeSessionDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ResumeSessionDialog).TypeHandle);
        }

        private void StaticInitializer_188_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::SessionPreviewItem>).TypeHandle);
        }

        private void StaticInitializer_189_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::SessionPreviewItem>).TypeHandle);
        }

        private void StaticInitializer_190_SessionPreviewItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SessionPreviewItem).TypeHandle);
        }

        private void StaticInitializer_192_NumberBox()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBox).TypeHandle);
        }

        private void StaticInitializer_193_NumberBoxSpinButtonPlacementMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxSpinButtonPlacementMode).TypeHandle);
        }

        private void StaticInitializer_194_INumberFormatter2()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.Globalization.NumberFormatting.INumberFormatter2).TypeHandle);
        }

        private void StaticInitializer_197_NumberBoxValidationMode()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NumberBoxValidationMode).TypeHandle);
        }

        private void StaticInitializer_198_AISSHPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AISSHPage).TypeHandle);
        }

        private void StaticInitializer_199_AIAskTubePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIAskTubePage).TypeHandle);
        }

        private void StaticInitializer_200_AIAskTubePageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIAskTubePageViewModel).TypeHandle);
        }

        private void StaticInitializer_201_AIDOCXQnAPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIDOCXQnAPage).TypeHandle);
        }

        private void StaticInitializer_202_AIDOCXQnAPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIDOCXQnAPageViewModel).TypeHandle);
        }

        private void StaticInitializer_203_DocumentQnAViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DocumentQnAViewModelBase<global::DOCXFileItem, global::DOCXQnAChatMessage, global::WhisperUI.Services.IAIDOCXQnAService>).TypeHandle);
        }

        private void StaticInitializer_204_AIXLSXQnAPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIXLSXQnAPage).TypeHandle);
        }

        private void StaticInitializer_205_AIXLSXQnAPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIXLSXQnAPageViewModel).TypeHandle);
        }

        private void StaticInitializer_206_DocumentQnAViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DocumentQnAViewModelBase<global::XLSXFileItem, global::XLSXQnAChatMessage, global::WhisperUI.Services.IAIXLSXQnAService>).TypeHandle);
        }

        private void StaticInitializer_207_AIPPTXQnAPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPPTXQnAPage).TypeHandle);
        }

        private void StaticInitializer_208_AIPPTXQnAPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPPTXQnAPageViewModel).TypeHandle);
        }

        private void StaticInitializer_209_DocumentQnAViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DocumentQnAViewModelBase<global::PPTXFileItem, global::PPTXQnAChatMessage, global::WhisperUI.Services.IAIPPTXQnAService>).TypeHandle);
        }

        private void StaticInitializer_210_AIPDFQnAPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPDFQnAPage).TypeHandle);
        }

        private void StaticInitializer_211_AIPDFQnAPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPDFQnAPageViewModel).TypeHandle);
        }

        private void StaticInitializer_212_DocumentQnAViewModelBase()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DocumentQnAViewModelBase<global::PDFFileItem, global::PDFQnAChatMessage, global::WhisperUI.Services.IAIPDFQnAService>).TypeHandle);
        }

        private void StaticInitializer_213_AITextTranslatorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AITextTranslatorPage).TypeHandle);
        }

        private void StaticInitializer_214_AIPDFGeneratorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPDFGeneratorPage).TypeHandle);
        }

        private void StaticInitializer_215_AIDOCXGeneratorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIDOCXGeneratorPage).TypeHandle);
        }

        private void StaticInitializer_216_AIXLSXGeneratorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIXLSXGeneratorPage).TypeHandle);
        }

        private void StaticInitializer_217_AIPPTXGeneratorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPPTXGeneratorPage).TypeHandle);
        }

        private void StaticInitializer_219_AICurrencyPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AICurrencyPage).TypeHandle);
        }

        private void StaticInitializer_220_AICocktailsEssentialsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AICocktailsEssentialsPage).TypeHandle);
        }

        private void StaticInitializer_221_CurrencySelectionDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CurrencySelectionDialog).TypeHandle);
        }

        private void StaticInitializer_222_CurrencySelectionDialogViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CurrencySelectionDialogViewModel).TypeHandle);
        }

        private void StaticInitializer_223_AppSelectionPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AppSelectionPage).TypeHandle);
        }

        private void StaticInitializer_224_Aria2NgPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Aria2NgPage).TypeHandle);
        }

        private void StaticInitializer_225_TimelineBlocksControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::TimelineBlocksControl).TypeHandle);
        }

        private void StaticInitializer_226_ObservableCollection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::TTSMessageBlock>).TypeHandle);
        }

        private void StaticInitializer_227_Collection()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::TTSMessageBlock>).TypeHandle);
        }

        private void StaticInitializer_228_TTSMessageBlock()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::TTSMessageBlock).TypeHandle);
        }

        private void StaticInitializer_229_Func()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Func<global::System.Threading.Tasks.Task>).TypeHandle);
        }

        private void StaticInitializer_230_MulticastDelegate()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.MulticastDelegate).TypeHandle);
        }

        private void StaticInitializer_231_Delegate()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Delegate).TypeHandle);
        }

        private void StaticInitializer_233_Array()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Array).TypeHandle);
        }

        private void StaticInitializer_234_TTSProject()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::TTSProject).TypeHandle);
        }

        private void StaticInitializer_235_ChatTTSPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ChatTTSPage).TypeHandle);
        }

        private void StaticInitializer_236_SmallHeaderTile()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SmallHeaderTile).TypeHandle);
        }

        private void StaticInitializer_237_DictationPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DictationPage).TypeHandle);
        }

        private void StaticInitializer_238_EditorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::EditorPage).TypeHandle);
        }

        private void StaticInitializer_239_FasterSpeakerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FasterSpeakerPage).TypeHandle);
        }

        private void StaticInitializer_240_FasterTTSPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FasterTTSPage).TypeHandle);
        }

        private void StaticInitializer_241_HeicConversionPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::HeicConversionPage).TypeHandle);
        }

        private void StaticInitializer_242_HeicHomePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::HeicHomePage).TypeHandle);
        }

        private void StaticInitializer_243_HeicShellPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::HeicShellPage).TypeHandle);
        }

        private void StaticInitializer_244_MessageBarControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MessageBarControl).TypeHandle);
        }

        private void StaticInitializer_245_HTTPPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::HTTPPage).TypeHandle);
        }

        private void StaticInitializer_246_ImageUpscalerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ImageUpscalerPage).TypeHandle);
        }

        private void StaticInitializer_247_ImagineItPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ImagineItPage).TypeHandle);
        }

        private void StaticInitializer_248_AITinyBananaPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AITinyBananaPage).TypeHandle);
        }

        private void StaticInitializer_249_AIPhotoGeneratorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPhotoGeneratorPage).TypeHandle);
        }

        private void StaticInitializer_250_AIVoiceTypingPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVoiceTypingPage).TypeHandle);
        }

        private void StaticInitializer_251_AIVoiceTypingPageViewModel()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVoiceTypingPageViewModel).TypeHandle);
        }

        private void StaticInitializer_252_AIMeetingNotesPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIMeetingNotesPage).TypeHandle);
        }

        private void StaticInitializer_253_BoolToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BoolToVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_254_InverseBoolToVisibilityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::InverseBoolToVisibilityConverter).TypeHandle);
        }

        private void StaticInitializer_255_AIBatchImageResizerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIBatchImageResizerPage).TypeHandle);
        }

        private void StaticInitializer_256_AIVideoCreatorPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoCreatorPage).TypeHandle);
        }

        private void StaticInitializer_257_AIVideoFrameRateEnhancherPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIVideoFrameRateEnhancherPage).TypeHandle);
        }

        private void StaticInitializer_258_AIPhotoOpsPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AIPhotoOpsPage).TypeHandle);
        }

        private void StaticInitializer_259_SQLDatabaseExporterPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SQLDatabaseExporterPage).TypeHandle);
        }

        private void StaticInitializer_260_SQLExporterConnectionSettingsDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SQLExporterConnectionSettingsDialog).TypeHandle);
        }

        private void StaticInitializer_261_EmailExporterPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::EmailExporterPage).TypeHandle);
        }

        private void StaticInitializer_262_PersonalMailServerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PersonalMailServerPage).TypeHandle);
        }

        private void StaticInitializer_263_PersonalDNSServerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PersonalDNSServerPage).TypeHandle);
        }

        private void StaticInitializer_264_PersonalWebServerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PersonalWebServerPage).TypeHandle);
        }

        private void StaticInitializer_265_PersonalTunnelPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PersonalTunnelPage).TypeHandle);
        }

        private void StaticInitializer_266_PersonalVpnServerPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PersonalVpnServerPage).TypeHandle);
        }

        private void StaticInitializer_267_EmailConnectionSettingsDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::EmailConnectionSettingsDialog).TypeHandle);
        }

        private void StaticInitializer_268_AISQLQueryBuilderPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AISQLQueryBuilderPage).TypeHandle);
        }

        private void StaticInitializer_269_SQLConnectionSettingsDialog()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SQLConnectionSettingsDialog).TypeHandle);
        }

        private void StaticInitializer_270_ImmerseWindow()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ImmerseWindow).TypeHandle);
        }

        private void StaticInitializer_271_BooleanToVisiblityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BooleanToVisiblityConverter).TypeHandle);
        }

        private void StaticInitializer_272_BoolToBrushIWConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BoolToBrushIWConverter).TypeHandle);
        }

        private void StaticInitializer_273_BoolReverveConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BoolReverveConverter).TypeHandle);
        }

        private void StaticInitializer_274_PositiveConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PositiveConverter).TypeHandle);
        }

        private void StaticInitializer_275_CountListConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CountListConverter).TypeHandle);
        }

        private void StaticInitializer_276_ExampleConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ExampleConverter).TypeHandle);
        }

        private void StaticInitializer_277_ColorConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ColorConverter).TypeHandle);
        }

        private void StaticInitializer_278_NullToVisiblityXConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::NullToVisiblityXConverter).TypeHandle);
        }

        private void StaticInitializer_279_OneStringToVisiblityConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::OneStringToVisiblityConverter).TypeHandle);
        }

        private void StaticInitializer_280_IWMainPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::IWMainPage).TypeHandle);
        }

        private void StaticInitializer_281_WordDetails()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::WordDetails).TypeHandle);
        }

        private void StaticInitializer_282_Word()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Word).TypeHandle);
        }

        private void StaticInitializer_283_LearningPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::LearningPage).TypeHandle);
        }

        private void StaticInitializer_284_ListItemSelectorControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ListItemSelectorControl).TypeHandle);
        }

        private void StaticInitializer_285_FastTTSItem()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FastTTSItem).TypeHandle);
        }

        private void StaticInitializer_286_LiveDictationPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::LiveDictationPage).TypeHandle);
        }

        private void StaticInitializer_287_LiveHomePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::LiveHomePage).TypeHandle);
        }

        private void StaticInitializer_288_MagnetIOPage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MagnetIOPage).TypeHandle);
        }

        private void StaticInitializer_289_Base64DecodeEncodePage()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Base64DecodeEncodePage).TypeHandle);
        }

        private void StaticInitializer_290_LogoControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::LogoControl).TypeHandle);
        }

        private void StaticInitializer_291_FuncConverter()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.FuncConverter).TypeHandle);
        }

        private void StaticInitializer_292_GenericJSON2Control()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.GenericJSON2Control).TypeHandle);
        }

        private void StaticInitializer_293_JObject()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Newtonsoft.Json.Linq.JObject).TypeHandle);
        }

        private void StaticInitializer_294_JContainer()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Newtonsoft.Json.Linq.JContainer).TypeHandle);
        }

        private void StaticInitializer_295_JToken()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Newtonsoft.Json.Linq.JToken).TypeHandle);
        }

        private void StaticInitializer_296_JTokenType()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Newtonsoft.Json.Linq.JTokenType).TypeHandle);
        }

        private void StaticInitializer_297_GenericJSONControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.GenericJSONControl).TypeHandle);
        }

        private void StaticInitializer_298_MediaSessionControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.MediaSessionControl).TypeHandle);
        }

        private void StaticInitializer_299_MediaIndexConfigControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.MediaIndexConfigControl).TypeHandle);
        }

        private void StaticInitializer_300_ParallaxGallery()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.ParallaxGallery).TypeHandle);
        }

        private void StaticInitializer_303_Thickness()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Thickness).TypeHandle);
        }

        private void StaticInitializer_304_SampleControl()
        {
            global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.SampleControl).TypeHandle);
        }
    }
}

#pragma warning restore 1591
