using Microsoft.UI.Xaml.Data;
using Microsoft.UI.Xaml.Media;
using System;
using System.Runtime.CompilerServices;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using Windows.UI.Xaml.Interop;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Markup;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media.Animation;
using System.Runtime.InteropServices.WindowsRuntime;




#pragma warning disable 1591 // disable warnings on missing comments

namespace WhisperUI.Platform_XamlTypeInfo
{
    partial class XamlTypeInfoProvider
    {
        private int LookupTypeIndexByName(string typeName)
        {
            if (_typeNameTable == null)
            {
                InitTypeTables();
            }
            for(int i=0; i<_typeNameTable .Length; i++)
            {
                if (string.CompareOrdinal(_typeNameTable[i], typeName)==0)
                {
                    return i;
                }
            }

            return -1;
        }

        private int LookupTypeIndexByType(Type type)
        {
            if (_typeTable == null)
            {
                InitTypeTables();
            }
            for (int i = 0; i < _typeTable.Length; i++)
            {
                if(type == _typeTable[i])
                {
                    return i;
                }
            }
            return -1;
        }

        private object Activate_0_XamlControlsResources()
        {
            return new global::Microsoft.UI.Xaml.Controls.XamlControlsResources();
        }
        private object Activate_4_FuncConverter()
        {
            return new global::FuncConverter();
        }
        private object Activate_6_AnimatedIcon()
        {
            return new global::Microsoft.UI.Xaml.Controls.AnimatedIcon();
        }
        private object Activate_12_ProgressBar()
        {
            return new global::Microsoft.UI.Xaml.Controls.ProgressBar();
        }
        private object Activate_15_SplitButton()
        {
            return new global::Microsoft.UI.Xaml.Controls.SplitButton();
        }
        private object Activate_19_TranslateExtension()
        {
            return new global::TranslateExtension();
        }
        private object Activate_21_AppMakerPage()
        {
            return new global::AppMakerPage();
        }
        private object Activate_24_BoolToBrushConverter()
        {
            return new global::BoolToBrushConverter();
        }
        private object Activate_26_AsyncTextBlockControl()
        {
            return new global::AsyncTextBlockControl();
        }
        private object Activate_27_ItemsRepeater()
        {
            return new global::Microsoft.UI.Xaml.Controls.ItemsRepeater();
        }
        private object Activate_31_ItemCollectionTransitionProvider()
        {
            return new global::Microsoft.UI.Xaml.Controls.ItemCollectionTransitionProvider();
        }
        private object Activate_33_StackLayout()
        {
            return new global::Microsoft.UI.Xaml.Controls.StackLayout();
        }
        private object Activate_34_VirtualizingLayout()
        {
            return new global::Microsoft.UI.Xaml.Controls.VirtualizingLayout();
        }
        private object Activate_39_ChatImageBubble2Control()
        {
            return new global::ChatImageBubble2Control();
        }
        private object Activate_40_MessageItem()
        {
            return new global::MessageItem();
        }
        private object Activate_41_IDGroupDataTemplateSelector()
        {
            return new global::IDGroupDataTemplateSelector();
        }
        private object Activate_44_ConversationStyleControl()
        {
            return new global::ConversationStyleControl();
        }
        private object Activate_45_QuestionsPresetsControl()
        {
            return new global::QuestionsPresetsControl();
        }
        private object Activate_46_Llama2LogoControl()
        {
            return new global::Llama2LogoControl();
        }
        private object Activate_47_ProgressRing()
        {
            return new global::Microsoft.UI.Xaml.Controls.ProgressRing();
        }
        private object Activate_50_ChatLlamaPage()
        {
            return new global::ChatLlamaPage();
        }
        private object Activate_51_ChatPage()
        {
            return new global::ChatPage();
        }
        private object Activate_52_ChatBubbleControl()
        {
            return new global::ChatBubbleControl();
        }
        private object Activate_53_RelativeProgressBar()
        {
            return new global::ParallaxGalleryControl.RelativeProgressBar();
        }
        private object Activate_56_ChatPDFPage()
        {
            return new global::ChatPDFPage();
        }
        private object Activate_57_GPTStatusBarControl()
        {
            return new global::GPTStatusBarControl();
        }
        private object Activate_58_UniformGridLayout()
        {
            return new global::Microsoft.UI.Xaml.Controls.UniformGridLayout();
        }
        private object Activate_62_HeaderTile()
        {
            return new global::HeaderTile();
        }
        private object Activate_63_InfoBadge()
        {
            return new global::Microsoft.UI.Xaml.Controls.InfoBadge();
        }
        private object Activate_64_InfoBadgeTemplateSettings()
        {
            return new global::Microsoft.UI.Xaml.Controls.InfoBadgeTemplateSettings();
        }
        private object Activate_65_HrefTile()
        {
            return new global::HrefTile();
        }
        private object Activate_67_GPTModelsPage()
        {
            return new global::GPTModelsPage();
        }
        private object Activate_68_NavigationCapsule()
        {
            return new global::ParallaxGalleryControl.NavigationCapsule();
        }
        private object Activate_69_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::dalnefen.Toolkit14.MenuItem>();
        }
        private object Activate_70_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::dalnefen.Toolkit14.MenuItem>();
        }
        private object Activate_71_MenuItem()
        {
            return new global::dalnefen.Toolkit14.MenuItem();
        }
        private object Activate_74_GPTShellPage()
        {
            return new global::GPTShellPage();
        }
        private object Activate_76_ReportAIControl()
        {
            return new global::ReportAIControl();
        }
        private object Activate_77_LLaVAChatPage()
        {
            return new global::LLaVAChatPage();
        }
        private object Activate_78_NPStatusBarControl()
        {
            return new global::NPStatusBarControl();
        }
        private object Activate_79_ConvertCasePage()
        {
            return new global::ConvertCasePage();
        }
        private object Activate_80_DLAddNewPage()
        {
            return new global::TPlayer.Views.DLAddNewPage();
        }
        private object Activate_81_IDGroupDataTemplateSelector()
        {
            return new global::WhisperUI.Apps.Downloader.IDGroupDataTemplateSelector();
        }
        private object Activate_82_DLItemControl()
        {
            return new global::TPlayer.Controls.DLItemControl();
        }
        private object Activate_84_DLHomePage()
        {
            return new global::TPlayer.Views.DLHomePage();
        }
        private object Activate_85_ProgressBarBits()
        {
            return new global::ParallaxGalleryControl.ProgressBarBits();
        }
        private object Activate_86_ByteToColorConverter()
        {
            return new global::ByteToColorConverter();
        }
        private object Activate_88_GlyphConverter()
        {
            return new global::GlyphConverter();
        }
        private object Activate_89_DLItemFileControl()
        {
            return new global::TPlayer.Controls.DLItemFileControl();
        }
        private object Activate_91_DLItemDetailPage()
        {
            return new global::TPlayer.Views.DLItemDetailPage();
        }
        private object Activate_92_DLItemsPage()
        {
            return new global::TPlayer.Views.DLItemsPage();
        }
        private object Activate_93_DLNewPage()
        {
            return new global::TPlayer.Views.DLNewPage();
        }
        private object Activate_94_DLSettingsPage()
        {
            return new global::DLSettingsPage();
        }
        private object Activate_95_LogoLeftTopControl()
        {
            return new global::LogoLeftTopControl();
        }
        private object Activate_96_DLStatusBarControl()
        {
            return new global::DLStatusBarControl();
        }
        private object Activate_97_DLShellPage()
        {
            return new global::DLShellPage();
        }
        private object Activate_98_ImageIcon()
        {
            return new global::Microsoft.UI.Xaml.Controls.ImageIcon();
        }
        private object Activate_100_FloatWindow()
        {
            return new global::FloatWindow();
        }
        private object Activate_102_PodcastExplorePage()
        {
            return new global::TPlayer.Views.PodcastExplorePage();
        }
        private object Activate_103_FRPUIPage()
        {
            return new global::TPlayer.Views.FRPUIPage();
        }
        private object Activate_104_NotepadPage()
        {
            return new global::NotepadPage();
        }
        private object Activate_105_NullToVisiblityConverter()
        {
            return new global::PasswordHello.NullToVisiblityConverter();
        }
        private object Activate_106_NullToBoolConverter()
        {
            return new global::PasswordHello.NullToBoolConverter();
        }
        private object Activate_107_PasswordConverter()
        {
            return new global::PasswordHello.PasswordConverter();
        }
        private object Activate_108_DeviceFamilyTrigger()
        {
            return new global::PasswordHello.DeviceFamilyTrigger();
        }
        private object Activate_110_PassMainPage()
        {
            return new global::PassMainPage();
        }
        private object Activate_112_PinPage()
        {
            return new global::PinPage();
        }
        private object Activate_113_TimeSpanTimeSpanDoubleValueConverter()
        {
            return new global::TimeSpanTimeSpanDoubleValueConverter();
        }
        private object Activate_114_LogoModelControl()
        {
            return new global::LogoModelControl();
        }
        private object Activate_115_BatchPhotoFacePage()
        {
            return new global::BatchPhotoFacePage();
        }
        private object Activate_116_BatchPhotoPage()
        {
            return new global::BatchPhotoPage();
        }
        private object Activate_117_FaceClonePage()
        {
            return new global::FaceClonePage();
        }
        private object Activate_118_FaceFusionPage()
        {
            return new global::FaceFusionPage();
        }
        private object Activate_119_FaceFusionWebPage()
        {
            return new global::FaceFusionWebPage();
        }
        private object Activate_120_LogoLeftTopLargeControl()
        {
            return new global::LogoLeftTopLargeControl();
        }
        private object Activate_121_FaceSwapPage()
        {
            return new global::FaceSwapPage();
        }
        private object Activate_122_ChatImageBubbleControl()
        {
            return new global::ChatImageBubbleControl();
        }
        private object Activate_123_PhotoMakerPage()
        {
            return new global::PhotoMakerPage();
        }
        private object Activate_124_VideoMakerPage()
        {
            return new global::VideoMakerPage();
        }
        private object Activate_125_Expander()
        {
            return new global::Microsoft.UI.Xaml.Controls.Expander();
        }
        private object Activate_128_ModelStyleControl()
        {
            return new global::ModelStyleControl();
        }
        private object Activate_129_FasterWhisperPage()
        {
            return new global::FasterWhisperPage();
        }
        private object Activate_130_NssmControl()
        {
            return new global::NssmControl();
        }
        private object Activate_131_TimeSpanToDoubleConverter()
        {
            return new global::TimeSpanToDoubleConverter();
        }
        private object Activate_132_FloatToDoubleConverter()
        {
            return new global::FloatToDoubleConverter();
        }
        private object Activate_133_VideoPlayerPage()
        {
            return new global::VideoPlayerPage();
        }
        private object Activate_134_MainWindow()
        {
            return new global::MainWindow();
        }
        private object Activate_135_VideoEffectConfiguration()
        {
            return new global::FFmpegInteropX.VideoEffectConfiguration();
        }
        private object Activate_136_MediaSourceConfig()
        {
            return new global::FFmpegInteropX.MediaSourceConfig();
        }
        private object Activate_137_YoutubePage()
        {
            return new global::WhisperUI.Apps.Downloader.YoutubePage();
        }
        private object Activate_138_BuyProControl()
        {
            return new global::BuyProControl();
        }
        private object Activate_139_CodeEditorControl()
        {
            return new global::CodeEditorControl();
        }
        private object Activate_141_HomePageHeaderImage()
        {
            return new global::HomePageHeaderImage();
        }
        private object Activate_146_IxrevikCodeClaudeLoginDialog()
        {
            return new global::IxrevikCodeClaudeLoginDialog();
        }
        private object Activate_147_IxrevikCodeCodexLoginDialog()
        {
            return new global::IxrevikCodeCodexLoginDialog();
        }
        private object Activate_148_AIQuickTranslatorPage()
        {
            return new global::AIQuickTranslatorPage();
        }
        private object Activate_149_AddWordPage()
        {
            return new global::AddWordPage();
        }
        private object Activate_150_RadioButtons()
        {
            return new global::Microsoft.UI.Xaml.Controls.RadioButtons();
        }
        private object Activate_152_AIOCRPage()
        {
            return new global::AIOCRPage();
        }
        private object Activate_153_AIImageQnAPage()
        {
            return new global::AIImageQnAPage();
        }
        private object Activate_154_AIFFmpegPage()
        {
            return new global::AIFFmpegPage();
        }
        private object Activate_156_ViewModelBase()
        {
            return new global::dalnefen.Toolkit14.ViewModelBase();
        }
        private object Activate_157_ThemeColorViewModel()
        {
            return new global::ThemeColorViewModel();
        }
        private object Activate_158_AIMediaToolkitPage()
        {
            return new global::AIMediaToolkitPage();
        }
        private object Activate_160_HelloWorldPage()
        {
            return new global::HelloWorldPage();
        }
        private object Activate_161_AIPowerShellPage()
        {
            return new global::AIPowerShellPage();
        }
        private object Activate_162_RadioMenuFlyoutItem()
        {
            return new global::Microsoft.UI.Xaml.Controls.RadioMenuFlyoutItem();
        }
        private object Activate_165_ScorpioxCodePage()
        {
            return new global::WhisperUI.ScorpioxCodePage();
        }
        private object Activate_166_AIDesktopOrganizerPage()
        {
            return new global::AIDesktopOrganizerPage();
        }
        private object Activate_167_DesktopOTPAuthenticatorPage()
        {
            return new global::DesktopOTPAuthenticatorPage();
        }
        private object Activate_168_AddOTPAccountDialog()
        {
            return new global::AddOTPAccountDialog();
        }
        private object Activate_169_BatchPhotoEXIFRemoverPage()
        {
            return new global::BatchPhotoEXIFRemoverPage();
        }
        private object Activate_170_PrivacyPhotoCleanerPage()
        {
            return new global::PrivacyPhotoCleanerPage();
        }
        private object Activate_171_DRAMFileVaultPage()
        {
            return new global::DRAMFileVaultPage();
        }
        private object Activate_172_TreemapControl()
        {
            return new global::TreemapControl();
        }
        private object Activate_173_ScanNode()
        {
            return new global::ScanNode();
        }
        private object Activate_174_FastDiskAnalyzerPage()
        {
            return new global::FastDiskAnalyzerPage();
        }
        private object Activate_175_FastDiskBenchmarkPage()
        {
            return new global::FastDiskBenchmarkPage();
        }
        private object Activate_176_FastVideoCutPage()
        {
            return new global::FastVideoCutPage();
        }
        private object Activate_177_SpeedDownloadManagerPage()
        {
            return new global::SpeedDownloadManagerPage();
        }
        private object Activate_178_AIAudioCleanerPage()
        {
            return new global::AIAudioCleanerPage();
        }
        private object Activate_179_AISmartBackgroundRemovePage()
        {
            return new global::AISmartBackgroundRemovePage();
        }
        private object Activate_180_SwapShotPage()
        {
            return new global::SwapShotPage();
        }
        private object Activate_181_SelectorBar()
        {
            return new global::Microsoft.UI.Xaml.Controls.SelectorBar();
        }
        private object Activate_183_SelectorBarItem()
        {
            return new global::Microsoft.UI.Xaml.Controls.SelectorBarItem();
        }
        private object Activate_184_ItemContainer()
        {
            return new global::Microsoft.UI.Xaml.Controls.ItemContainer();
        }
        private object Activate_185_AIFaceBlendPage()
        {
            return new global::AIFaceBlendPage();
        }
        private object Activate_186_IxrevikCodeSettingsV2Dialog()
        {
            return new global::IxrevikCodeSettingsV2Dialog();
        }
        private object Activate_187_ResumeSessionDialog()
        {
            return new global::ResumeSessionDialog();
        }
        private object Activate_188_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::SessionPreviewItem>();
        }
        private object Activate_189_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::SessionPreviewItem>();
        }
        private object Activate_190_SessionPreviewItem()
        {
            return new global::SessionPreviewItem();
        }
        private object Activate_192_NumberBox()
        {
            return new global::Microsoft.UI.Xaml.Controls.NumberBox();
        }
        private object Activate_198_AISSHPage()
        {
            return new global::AISSHPage();
        }
        private object Activate_199_AIAskTubePage()
        {
            return new global::AIAskTubePage();
        }
        private object Activate_201_AIDOCXQnAPage()
        {
            return new global::AIDOCXQnAPage();
        }
        private object Activate_204_AIXLSXQnAPage()
        {
            return new global::AIXLSXQnAPage();
        }
        private object Activate_207_AIPPTXQnAPage()
        {
            return new global::AIPPTXQnAPage();
        }
        private object Activate_210_AIPDFQnAPage()
        {
            return new global::AIPDFQnAPage();
        }
        private object Activate_213_AITextTranslatorPage()
        {
            return new global::AITextTranslatorPage();
        }
        private object Activate_214_AIPDFGeneratorPage()
        {
            return new global::AIPDFGeneratorPage();
        }
        private object Activate_215_AIDOCXGeneratorPage()
        {
            return new global::AIDOCXGeneratorPage();
        }
        private object Activate_216_AIXLSXGeneratorPage()
        {
            return new global::AIXLSXGeneratorPage();
        }
        private object Activate_217_AIPPTXGeneratorPage()
        {
            return new global::AIPPTXGeneratorPage();
        }
        private object Activate_219_AICurrencyPage()
        {
            return new global::AICurrencyPage();
        }
        private object Activate_220_AICocktailsEssentialsPage()
        {
            return new global::AICocktailsEssentialsPage();
        }
        private object Activate_221_CurrencySelectionDialog()
        {
            return new global::CurrencySelectionDialog();
        }
        private object Activate_222_CurrencySelectionDialogViewModel()
        {
            return new global::CurrencySelectionDialogViewModel();
        }
        private object Activate_223_AppSelectionPage()
        {
            return new global::AppSelectionPage();
        }
        private object Activate_224_Aria2NgPage()
        {
            return new global::Aria2NgPage();
        }
        private object Activate_225_TimelineBlocksControl()
        {
            return new global::TimelineBlocksControl();
        }
        private object Activate_226_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::TTSMessageBlock>();
        }
        private object Activate_227_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::TTSMessageBlock>();
        }
        private object Activate_228_TTSMessageBlock()
        {
            return new global::TTSMessageBlock();
        }
        private object Activate_234_TTSProject()
        {
            return new global::TTSProject();
        }
        private object Activate_235_ChatTTSPage()
        {
            return new global::ChatTTSPage();
        }
        private object Activate_236_SmallHeaderTile()
        {
            return new global::SmallHeaderTile();
        }
        private object Activate_237_DictationPage()
        {
            return new global::DictationPage();
        }
        private object Activate_238_EditorPage()
        {
            return new global::EditorPage();
        }
        private object Activate_239_FasterSpeakerPage()
        {
            return new global::FasterSpeakerPage();
        }
        private object Activate_240_FasterTTSPage()
        {
            return new global::FasterTTSPage();
        }
        private object Activate_241_HeicConversionPage()
        {
            return new global::HeicConversionPage();
        }
        private object Activate_242_HeicHomePage()
        {
            return new global::HeicHomePage();
        }
        private object Activate_243_HeicShellPage()
        {
            return new global::HeicShellPage();
        }
        private object Activate_244_MessageBarControl()
        {
            return new global::MessageBarControl();
        }
        private object Activate_245_HTTPPage()
        {
            return new global::HTTPPage();
        }
        private object Activate_246_ImageUpscalerPage()
        {
            return new global::ImageUpscalerPage();
        }
        private object Activate_247_ImagineItPage()
        {
            return new global::ImagineItPage();
        }
        private object Activate_248_AITinyBananaPage()
        {
            return new global::AITinyBananaPage();
        }
        private object Activate_249_AIPhotoGeneratorPage()
        {
            return new global::AIPhotoGeneratorPage();
        }
        private object Activate_250_AIVoiceTypingPage()
        {
            return new global::AIVoiceTypingPage();
        }
        private object Activate_252_AIMeetingNotesPage()
        {
            return new global::AIMeetingNotesPage();
        }
        private object Activate_253_BoolToVisibilityConverter()
        {
            return new global::BoolToVisibilityConverter();
        }
        private object Activate_254_InverseBoolToVisibilityConverter()
        {
            return new global::InverseBoolToVisibilityConverter();
        }
        private object Activate_255_AIBatchImageResizerPage()
        {
            return new global::AIBatchImageResizerPage();
        }
        private object Activate_256_AIVideoCreatorPage()
        {
            return new global::AIVideoCreatorPage();
        }
        private object Activate_257_AIVideoFrameRateEnhancherPage()
        {
            return new global::AIVideoFrameRateEnhancherPage();
        }
        private object Activate_258_AIPhotoOpsPage()
        {
            return new global::AIPhotoOpsPage();
        }
        private object Activate_259_SQLDatabaseExporterPage()
        {
            return new global::SQLDatabaseExporterPage();
        }
        private object Activate_260_SQLExporterConnectionSettingsDialog()
        {
            return new global::SQLExporterConnectionSettingsDialog();
        }
        private object Activate_261_EmailExporterPage()
        {
            return new global::EmailExporterPage();
        }
        private object Activate_262_PersonalMailServerPage()
        {
            return new global::PersonalMailServerPage();
        }
        private object Activate_263_PersonalDNSServerPage()
        {
            return new global::PersonalDNSServerPage();
        }
        private object Activate_264_PersonalWebServerPage()
        {
            return new global::PersonalWebServerPage();
        }
        private object Activate_265_PersonalTunnelPage()
        {
            return new global::PersonalTunnelPage();
        }
        private object Activate_266_PersonalVpnServerPage()
        {
            return new global::PersonalVpnServerPage();
        }
        private object Activate_267_EmailConnectionSettingsDialog()
        {
            return new global::EmailConnectionSettingsDialog();
        }
        private object Activate_268_AISQLQueryBuilderPage()
        {
            return new global::AISQLQueryBuilderPage();
        }
        private object Activate_269_SQLConnectionSettingsDialog()
        {
            return new global::SQLConnectionSettingsDialog();
        }
        private object Activate_270_ImmerseWindow()
        {
            return new global::ImmerseWindow();
        }
        private object Activate_271_BooleanToVisiblityConverter()
        {
            return new global::BooleanToVisiblityConverter();
        }
        private object Activate_272_BoolToBrushIWConverter()
        {
            return new global::BoolToBrushIWConverter();
        }
        private object Activate_273_BoolReverveConverter()
        {
            return new global::BoolReverveConverter();
        }
        private object Activate_274_PositiveConverter()
        {
            return new global::PositiveConverter();
        }
        private object Activate_275_CountListConverter()
        {
            return new global::CountListConverter();
        }
        private object Activate_276_ExampleConverter()
        {
            return new global::ExampleConverter();
        }
        private object Activate_277_ColorConverter()
        {
            return new global::ColorConverter();
        }
        private object Activate_278_NullToVisiblityXConverter()
        {
            return new global::NullToVisiblityXConverter();
        }
        private object Activate_279_OneStringToVisiblityConverter()
        {
            return new global::OneStringToVisiblityConverter();
        }
        private object Activate_280_IWMainPage()
        {
            return new global::IWMainPage();
        }
        private object Activate_281_WordDetails()
        {
            return new global::WordDetails();
        }
        private object Activate_282_Word()
        {
            return new global::Word();
        }
        private object Activate_283_LearningPage()
        {
            return new global::LearningPage();
        }
        private object Activate_284_ListItemSelectorControl()
        {
            return new global::ListItemSelectorControl();
        }
        private object Activate_285_FastTTSItem()
        {
            return new global::FastTTSItem();
        }
        private object Activate_286_LiveDictationPage()
        {
            return new global::LiveDictationPage();
        }
        private object Activate_287_LiveHomePage()
        {
            return new global::LiveHomePage();
        }
        private object Activate_288_MagnetIOPage()
        {
            return new global::MagnetIOPage();
        }
        private object Activate_289_Base64DecodeEncodePage()
        {
            return new global::Base64DecodeEncodePage();
        }
        private object Activate_290_LogoControl()
        {
            return new global::LogoControl();
        }
        private object Activate_291_FuncConverter()
        {
            return new global::ParallaxGalleryControl.FuncConverter();
        }
        private object Activate_292_GenericJSON2Control()
        {
            return new global::ParallaxGalleryControl.GenericJSON2Control();
        }
        private object Activate_293_JObject()
        {
            return new global::Newtonsoft.Json.Linq.JObject();
        }
        private object Activate_297_GenericJSONControl()
        {
            return new global::ParallaxGalleryControl.GenericJSONControl();
        }
        private object Activate_298_MediaSessionControl()
        {
            return new global::ParallaxGalleryControl.MediaSessionControl();
        }
        private object Activate_300_ParallaxGallery()
        {
            return new global::ParallaxGalleryControl.ParallaxGallery();
        }
        private object Activate_304_SampleControl()
        {
            return new global::ParallaxGalleryControl.SampleControl();
        }
        private object Activate_316_List()
        {
            return new global::System.Collections.Generic.List<global::dalnefen.Toolkit14.SetttingsGroup.Item>();
        }
        private object Activate_317_AdvanceMenu()
        {
            return new global::dalnefen.Toolkit14.AdvanceMenu();
        }
        private object Activate_319_SetttingsGroup()
        {
            return new global::dalnefen.Toolkit14.SetttingsGroup();
        }
        private object Activate_321_Dictionary()
        {
            return new global::System.Collections.Generic.Dictionary<global::System.String, global::System.String>();
        }
        private object Activate_322_SettingsGridViewController()
        {
            return new global::ParallaxGalleryControl.SettingsGridViewController();
        }
        private object Activate_329_SettingsViewController()
        {
            return new global::ParallaxGalleryControl.SettingsViewController();
        }
        private object Activate_331_ScaleConverter()
        {
            return new global::ParallaxGalleryControl.ScaleConverter();
        }
        private object Activate_332_SelectedTextColorConverter()
        {
            return new global::ParallaxGalleryControl.SelectedTextColorConverter();
        }
        private object Activate_333_TabViewControl()
        {
            return new global::ParallaxGalleryControl.TabViewControl();
        }
        private object Activate_334_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::ParallaxGalleryControl.TabViewItem>();
        }
        private object Activate_335_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::ParallaxGalleryControl.TabViewItem>();
        }
        private object Activate_336_TabViewItem()
        {
            return new global::ParallaxGalleryControl.TabViewItem();
        }
        private object Activate_342_BlankPage()
        {
            return new global::BlankPage();
        }
        private object Activate_343_BlurSheetControl()
        {
            return new global::BlurSheetControl();
        }
        private object Activate_344_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::MoviesFinder.SelectionItem>();
        }
        private object Activate_345_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::MoviesFinder.SelectionItem>();
        }
        private object Activate_346_SelectionItem()
        {
            return new global::MoviesFinder.SelectionItem();
        }
        private object Activate_348_CastingControl()
        {
            return new global::CastingControl();
        }
        private object Activate_350_ContinueControl()
        {
            return new global::ContinueControl();
        }
        private object Activate_354_TeachingTip()
        {
            return new global::Microsoft.UI.Xaml.Controls.TeachingTip();
        }
        private object Activate_359_TeachingTipTemplateSettings()
        {
            return new global::Microsoft.UI.Xaml.Controls.TeachingTipTemplateSettings();
        }
        private object Activate_363_CollectionItem()
        {
            return new global::dalnefen.Toolkit14.CollectionItem();
        }
        private object Activate_364_MovieBasicToRatingsConverter()
        {
            return new global::MovieBasicToRatingsConverter();
        }
        private object Activate_365_CoverControl()
        {
            return new global::CoverControl();
        }
        private object Activate_368_CoverPicControl()
        {
            return new global::CoverPicControl();
        }
        private object Activate_369_CoverProductionControl()
        {
            return new global::CoverProductionControl();
        }
        private object Activate_370_CollectionPlaylist()
        {
            return new global::MoviesFinder.CollectionPlaylist();
        }
        private object Activate_371_DialogControl()
        {
            return new global::DialogControl();
        }
        private object Activate_372_DocumentPage()
        {
            return new global::DocumentPage();
        }
        private object Activate_377_DroidRootPage()
        {
            return new global::DroidRootPage();
        }
        private object Activate_378_DropdownControl()
        {
            return new global::DropdownControl();
        }
        private object Activate_379_ProgressRingControl()
        {
            return new global::ProgressRingControl();
        }
        private object Activate_380_EditProfilesPage()
        {
            return new global::EditProfilesPage();
        }
        private object Activate_381_EpisodeControl()
        {
            return new global::EpisodeControl();
        }
        private object Activate_382_EpisodeItem()
        {
            return new global::dalnefen.Toolkit14.EpisodeItem();
        }
        private object Activate_383_ExploreAvatarPage()
        {
            return new global::ExploreAvatarPage();
        }
        private object Activate_384_ExploreByTypeControl()
        {
            return new global::ExploreByTypeControl();
        }
        private object Activate_385_FlipPictureControl()
        {
            return new global::FlipPictureControl();
        }
        private object Activate_386_GenreControl()
        {
            return new global::GenreControl();
        }
        private object Activate_387_IdValue()
        {
            return new global::dalnefen.Toolkit14.IdValue();
        }
        private object Activate_391_PlaylistSpotlight()
        {
            return new global::dalnefen.Toolkit14.PlaylistSpotlight();
        }
        private object Activate_392_HeaderdHListControl()
        {
            return new global::HeaderdHListControl();
        }
        private object Activate_396_ConcurrentQueue()
        {
            return new global::System.Collections.Concurrent.ConcurrentQueue<global::MoviesFinder.IItem>();
        }
        private object Activate_397_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::MoviesFinder.IItem>();
        }
        private object Activate_398_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::MoviesFinder.IItem>();
        }
        private object Activate_400_AssistantMaxChatPage()
        {
            return new global::AssistantMaxChatPage();
        }
        private object Activate_401_Llama2ChatPage()
        {
            return new global::Llama2ChatPage();
        }
        private object Activate_402_GemmaAIChatPage()
        {
            return new global::GemmaAIChatPage();
        }
        private object Activate_403_LoginPage()
        {
            return new global::LoginPage();
        }
        private object Activate_404_LogoToolControl()
        {
            return new global::LogoToolControl();
        }
        private object Activate_405_MediaInfoPagePage()
        {
            return new global::MediaInfoPagePage();
        }
        private object Activate_406_MediaInfoSrtPage()
        {
            return new global::MediaInfoSrtPage();
        }
        private object Activate_407_MediaPlayerFFControl()
        {
            return new global::MediaPlayerFFControl();
        }
        private object Activate_408_MegaZoomPage()
        {
            return new global::MegaZoomPage();
        }
        private object Activate_409_MembershipControl()
        {
            return new global::MembershipControl();
        }
        private object Activate_410_Membership()
        {
            return new global::dalnefen.Toolkit14.Membership();
        }
        private object Activate_411_MessageBarPage()
        {
            return new global::MessageBarPage();
        }
        private object Activate_412_ModelsPage()
        {
            return new global::ModelsPage();
        }
        private object Activate_413_NullToVisiblityConverter()
        {
            return new global::NullToVisiblityConverter();
        }
        private object Activate_414_IMDbMetaStringToTextBlockConverter()
        {
            return new global::IMDbMetaStringToTextBlockConverter();
        }
        private object Activate_415_IMDbToRatingsConverter()
        {
            return new global::IMDbToRatingsConverter();
        }
        private object Activate_416_SplitToLinesConverter()
        {
            return new global::SplitToLinesConverter();
        }
        private object Activate_417_BoolToGlyphConverter()
        {
            return new global::BoolToGlyphConverter();
        }
        private object Activate_418_MovieSpecControl()
        {
            return new global::MovieSpecControl();
        }
        private object Activate_419_TitleSpecs()
        {
            return new global::dalnefen.Toolkit14.TitleSpecs();
        }
        private object Activate_420_MovieDetailPage()
        {
            return new global::MovieDetailPage();
        }
        private object Activate_421_ObservableCollection()
        {
            return new global::System.Collections.ObjectModel.ObservableCollection<global::dalnefen.ScorpioPlayer.Core.IMDb.Crew>();
        }
        private object Activate_422_Collection()
        {
            return new global::System.Collections.ObjectModel.Collection<global::dalnefen.ScorpioPlayer.Core.IMDb.Crew>();
        }
        private object Activate_423_Crew()
        {
            return new global::dalnefen.ScorpioPlayer.Core.IMDb.Crew();
        }
        private object Activate_424_TMDbPerson()
        {
            return new global::dalnefen.ScorpioPlayer.Core.IMDb.TMDbPerson();
        }
        private object Activate_425_TheFile()
        {
            return new global::dalnefen.Toolkit14.TheFile();
        }
        private object Activate_426_MultiplePickerControl()
        {
            return new global::MultiplePickerControl();
        }
        private object Activate_427_NetworkPage()
        {
            return new global::NetworkPage();
        }
        private object Activate_429_ProfileItem()
        {
            return new global::MoviesFinder.ProfileItem();
        }
        private object Activate_430_NewProjectControl()
        {
            return new global::NewProjectControl();
        }
        private object Activate_431_NoDataControl()
        {
            return new global::NoDataControl();
        }
        private object Activate_432_PathsControl()
        {
            return new global::PathsControl();
        }
        private object Activate_433_PDFConvertDialog()
        {
            return new global::WhisperUI.Apps.PDFConverter.PDFConvertDialog();
        }
        private object Activate_436_PDFHomePage()
        {
            return new global::PDFHomePage();
        }
        private object Activate_437_PersonPage()
        {
            return new global::PersonPage();
        }
        private object Activate_438_PhoneStorageControl()
        {
            return new global::PhoneStorageControl();
        }
        private object Activate_440_PlaylistSwitherControl()
        {
            return new global::PlaylistSwitherControl();
        }
        private object Activate_444_ProfileEditPage()
        {
            return new global::ProfileEditPage();
        }
        private object Activate_445_QuestionsPresetTile()
        {
            return new global::QuestionsPresetTile();
        }
        private object Activate_446_AcrylicBrush()
        {
            return new global::Microsoft.UI.Xaml.Media.AcrylicBrush();
        }
        private object Activate_449_RootPage()
        {
            return new global::RootPage();
        }
        private object Activate_450_SettingsPage()
        {
            return new global::SettingsPage();
        }
        private object Activate_451_SettingsSMSPage()
        {
            return new global::SettingsSMSPage();
        }
        private object Activate_452_ShellIWPage()
        {
            return new global::ShellIWPage();
        }
        private object Activate_453_ShellMainPage()
        {
            return new global::ShellMainPage();
        }
        private object Activate_454_ShellPage()
        {
            return new global::ShellPage();
        }
    }
}

#pragma warning restore 1591
