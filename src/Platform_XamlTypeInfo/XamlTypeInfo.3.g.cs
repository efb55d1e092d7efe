#pragma warning disable 1591

namespace WhisperUI.Platform_XamlTypeInfo
{
    internal partial class XamlTypeInfoProvider
    {
        private void StaticInitializer_305_ButtonCellControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.ButtonCellControl).TypeHandle);

        private void StaticInitializer_306_Item() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.SetttingsGroup.Item).TypeHandle);

        private void StaticInitializer_307_DefaultCellControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.DefaultCellControl).TypeHandle);

        private void StaticInitializer_308_IconCellControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.IconCellControl).TypeHandle);

        private void StaticInitializer_309_IconFontCellControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.IconFontCellControl).TypeHandle);

        private void StaticInitializer_310_InputCellControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.InputCellControl).TypeHandle);

        private void StaticInitializer_312_ITranslatable() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.ITranslatable).TypeHandle);

        private void StaticInitializer_313_MultiValueCellControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.MultiValueCellControl).TypeHandle);

        private void StaticInitializer_314_MultiValueEXTCellControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.MultiValueEXTCellControl).TypeHandle);

        private void StaticInitializer_315_MultiValueEXTSelectorControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.MultiValueEXTSelectorControl).TypeHandle);

        private void StaticInitializer_316_List() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.List<global::bosxixi.Toolkit14.SetttingsGroup.Item>).TypeHandle);

        private void StaticInitializer_317_AdvanceMenu() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.AdvanceMenu).TypeHandle);

        private void StaticInitializer_318_PlatformExtension() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.SetttingsGroup.PlatformExtension).TypeHandle);

        private void StaticInitializer_319_SetttingsGroup() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.SetttingsGroup).TypeHandle);

        private void StaticInitializer_320_Translatable() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.SetttingsGroup.Translatable).TypeHandle);

        private void StaticInitializer_321_Dictionary() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Generic.Dictionary<string, string>).TypeHandle);

        private void StaticInitializer_322_SettingsGridViewController() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.SettingsGridViewController).TypeHandle);

        private void StaticInitializer_323_Action() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Action<global::bosxixi.Toolkit14.SetttingsGroup>).TypeHandle);

        private void StaticInitializer_324_SettingsUINavigationController() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.SettingsUINavigationController).TypeHandle);

        private void StaticInitializer_325_Func() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Func<global::bosxixi.Toolkit14.SetttingsGroup, global::System.Threading.Tasks.Task<global::bosxixi.Toolkit14.SetttingsGroup>>).TypeHandle);

        private void StaticInitializer_326_GridLength() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.GridLength).TypeHandle);

        private void StaticInitializer_327_IIndicator() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.IIndicator).TypeHandle);

        private void StaticInitializer_328_Action() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Action).TypeHandle);

        private void StaticInitializer_329_SettingsViewController() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.SettingsViewController).TypeHandle);

        private void StaticInitializer_330_TimeSpanCellControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.TimeSpanCellControl).TypeHandle);

        private void StaticInitializer_331_ScaleConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.ScaleConverter).TypeHandle);

        private void StaticInitializer_332_SelectedTextColorConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.SelectedTextColorConverter).TypeHandle);

        private void StaticInitializer_333_TabViewControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.TabViewControl).TypeHandle);

        private void StaticInitializer_334_ObservableCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::ParallaxGalleryControl.TabViewItem>).TypeHandle);

        private void StaticInitializer_335_Collection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::ParallaxGalleryControl.TabViewItem>).TypeHandle);

        private void StaticInitializer_336_TabViewItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.TabViewItem).TypeHandle);

        private void StaticInitializer_337_Func() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Func<object>).TypeHandle);

        private void StaticInitializer_338_Nullable() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<double>).TypeHandle);

        private void StaticInitializer_339_CornerRadius() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.CornerRadius).TypeHandle);

        private void StaticInitializer_340_TabViewIconControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.TabViewIconControl).TypeHandle);

        private void StaticInitializer_341_TabViewItemControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ParallaxGalleryControl.TabViewItemControl).TypeHandle);

        private void StaticInitializer_342_BlankPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BlankPage).TypeHandle);

        private void StaticInitializer_343_BlurSheetControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BlurSheetControl).TypeHandle);

        private void StaticInitializer_344_ObservableCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::MoviesFinder.SelectionItem>).TypeHandle);

        private void StaticInitializer_345_Collection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::MoviesFinder.SelectionItem>).TypeHandle);

        private void StaticInitializer_346_SelectionItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MoviesFinder.SelectionItem).TypeHandle);

        private void StaticInitializer_347_Action() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Action<object>).TypeHandle);

        private void StaticInitializer_348_CastingControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CastingControl).TypeHandle);

        private void StaticInitializer_349_ColorControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ColorControl).TypeHandle);

        private void StaticInitializer_350_ContinueControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ContinueControl).TypeHandle);

        private void StaticInitializer_351_IContinueItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MoviesFinder.IContinueItem).TypeHandle);

        private void StaticInitializer_354_TeachingTip() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TeachingTip).TypeHandle);

        private void StaticInitializer_355_TeachingTipPlacementMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TeachingTipPlacementMode).TypeHandle);

        private void StaticInitializer_357_TeachingTipHeroContentPlacementMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TeachingTipHeroContentPlacementMode).TypeHandle);

        private void StaticInitializer_358_TeachingTipTailVisibility() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TeachingTipTailVisibility).TypeHandle);

        private void StaticInitializer_359_TeachingTipTemplateSettings() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.TeachingTipTemplateSettings).TypeHandle);

        private void StaticInitializer_360_CoverCastControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CoverCastControl).TypeHandle);

        private void StaticInitializer_361_ICastItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MoviesFinder.ICastItem).TypeHandle);

        private void StaticInitializer_362_CoverCollectionControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CoverCollectionControl).TypeHandle);

        private void StaticInitializer_363_CollectionItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.CollectionItem).TypeHandle);

        private void StaticInitializer_364_MovieBasicToRatingsConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MovieBasicToRatingsConverter).TypeHandle);

        private void StaticInitializer_365_CoverControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CoverControl).TypeHandle);

        private void StaticInitializer_366_IIMDbItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MoviesFinder.IIMDbItem).TypeHandle);

        private void StaticInitializer_367_IMovieBasic() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.IMovieBasic).TypeHandle);

        private void StaticInitializer_368_CoverPicControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CoverPicControl).TypeHandle);

        private void StaticInitializer_369_CoverProductionControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::CoverProductionControl).TypeHandle);

        private void StaticInitializer_370_CollectionPlaylist() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MoviesFinder.CollectionPlaylist).TypeHandle);

        private void StaticInitializer_371_DialogControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DialogControl).TypeHandle);

        private void StaticInitializer_372_DocumentPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DocumentPage).TypeHandle);

        private void StaticInitializer_373_DownloadItemControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DownloadItemControl).TypeHandle);

        private void StaticInitializer_374_IDownloadAbleItemNova() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::IDownloadAbleItemNova).TypeHandle);

        private void StaticInitializer_375_DroidFrameControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DroidFrameControl).TypeHandle);

        private void StaticInitializer_377_DroidRootPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DroidRootPage).TypeHandle);

        private void StaticInitializer_378_DropdownControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::DropdownControl).TypeHandle);

        private void StaticInitializer_379_ProgressRingControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ProgressRingControl).TypeHandle);

        private void StaticInitializer_380_EditProfilesPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::EditProfilesPage).TypeHandle);

        private void StaticInitializer_381_EpisodeControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::EpisodeControl).TypeHandle);

        private void StaticInitializer_382_EpisodeItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.EpisodeItem).TypeHandle);

        private void StaticInitializer_383_ExploreAvatarPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ExploreAvatarPage).TypeHandle);

        private void StaticInitializer_384_ExploreByTypeControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ExploreByTypeControl).TypeHandle);

        private void StaticInitializer_385_FlipPictureControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::FlipPictureControl).TypeHandle);

        private void StaticInitializer_386_GenreControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::GenreControl).TypeHandle);

        private void StaticInitializer_387_IdValue() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.IdValue).TypeHandle);

        private void StaticInitializer_391_PlaylistSpotlight() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.PlaylistSpotlight).TypeHandle);

        private void StaticInitializer_392_HeaderdHListControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::HeaderdHListControl).TypeHandle);

        private void StaticInitializer_393_Nullable() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<global::Windows.Foundation.Size>).TypeHandle);

        private void StaticInitializer_395_Nullable() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Nullable<int>).TypeHandle);

        private void StaticInitializer_396_ConcurrentQueue() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.Concurrent.ConcurrentQueue<global::MoviesFinder.IItem>).TypeHandle);

        private void StaticInitializer_397_ObservableCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::MoviesFinder.IItem>).TypeHandle);

        private void StaticInitializer_398_Collection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::MoviesFinder.IItem>).TypeHandle);

        private void StaticInitializer_399_IItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MoviesFinder.IItem).TypeHandle);

        private void StaticInitializer_400_AssistantMaxChatPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::AssistantMaxChatPage).TypeHandle);

        private void StaticInitializer_401_Llama2ChatPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Llama2ChatPage).TypeHandle);

        private void StaticInitializer_402_GemmaAIChatPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::GemmaAIChatPage).TypeHandle);

        private void StaticInitializer_403_LoginPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::LoginPage).TypeHandle);

        private void StaticInitializer_404_LogoToolControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::LogoToolControl).TypeHandle);

        private void StaticInitializer_405_MediaInfoPagePage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MediaInfoPagePage).TypeHandle);

        private void StaticInitializer_406_MediaInfoSrtPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MediaInfoSrtPage).TypeHandle);

        private void StaticInitializer_407_MediaPlayerFFControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MediaPlayerFFControl).TypeHandle);

        private void StaticInitializer_408_MegaZoomPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MegaZoomPage).TypeHandle);

        private void StaticInitializer_409_MembershipControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MembershipControl).TypeHandle);

        private void StaticInitializer_410_Membership() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.Membership).TypeHandle);

        private void StaticInitializer_411_MessageBarPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MessageBarPage).TypeHandle);

        private void StaticInitializer_412_ModelsPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ModelsPage).TypeHandle);

        private void StaticInitializer_413_NullToVisiblityConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::NullToVisiblityConverter).TypeHandle);

        private void StaticInitializer_414_IMDbMetaStringToTextBlockConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::IMDbMetaStringToTextBlockConverter).TypeHandle);

        private void StaticInitializer_415_IMDbToRatingsConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::IMDbToRatingsConverter).TypeHandle);

        private void StaticInitializer_416_SplitToLinesConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SplitToLinesConverter).TypeHandle);

        private void StaticInitializer_417_BoolToGlyphConverter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::BoolToGlyphConverter).TypeHandle);

        private void StaticInitializer_418_MovieSpecControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MovieSpecControl).TypeHandle);

        private void StaticInitializer_419_TitleSpecs() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.TitleSpecs).TypeHandle);

        private void StaticInitializer_420_MovieDetailPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MovieDetailPage).TypeHandle);

        private void StaticInitializer_421_ObservableCollection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.ObservableCollection<global::bosxixi.ScorpioPlayer.Core.IMDb.Crew>).TypeHandle);

        private void StaticInitializer_422_Collection() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Collections.ObjectModel.Collection<global::bosxixi.ScorpioPlayer.Core.IMDb.Crew>).TypeHandle);

        private void StaticInitializer_423_Crew() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.ScorpioPlayer.Core.IMDb.Crew).TypeHandle);

        private void StaticInitializer_424_TMDbPerson() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.ScorpioPlayer.Core.IMDb.TMDbPerson).TypeHandle);

        private void StaticInitializer_425_TheFile() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::bosxixi.Toolkit14.TheFile).TypeHandle);

        private void StaticInitializer_426_MultiplePickerControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MultiplePickerControl).TypeHandle);

        private void StaticInitializer_427_NetworkPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::NetworkPage).TypeHandle);

        private void StaticInitializer_428_NewProfileControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::NewProfileControl).TypeHandle);

        private void StaticInitializer_429_ProfileItem() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::MoviesFinder.ProfileItem).TypeHandle);

        private void StaticInitializer_430_NewProjectControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::NewProjectControl).TypeHandle);

        private void StaticInitializer_431_NoDataControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::NoDataControl).TypeHandle);

        private void StaticInitializer_432_PathsControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PathsControl).TypeHandle);

        private void StaticInitializer_433_PDFConvertDialog() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::WhisperUI.Apps.PDFConverter.PDFConvertDialog).TypeHandle);

        private void StaticInitializer_434_IRelativeProgressBar() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::IRelativeProgressBar).TypeHandle);

        private void StaticInitializer_435_Func() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::System.Func<global::System.Threading.Tasks.Task<bool>>).TypeHandle);

        private void StaticInitializer_436_PDFHomePage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PDFHomePage).TypeHandle);

        private void StaticInitializer_437_PersonPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PersonPage).TypeHandle);

        private void StaticInitializer_438_PhoneStorageControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PhoneStorageControl).TypeHandle);

        private void StaticInitializer_439_PlaybackButtonControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PlaybackButtonControl).TypeHandle);

        private void StaticInitializer_440_PlaylistSwitherControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::PlaylistSwitherControl).TypeHandle);

        private void StaticInitializer_441_IUIElementPresenter() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::IUIElementPresenter).TypeHandle);

        private void StaticInitializer_442_ProfileControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ProfileControl).TypeHandle);

        private void StaticInitializer_443_ProfileDetailControl() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ProfileDetailControl).TypeHandle);

        private void StaticInitializer_444_ProfileEditPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ProfileEditPage).TypeHandle);

        private void StaticInitializer_445_QuestionsPresetTile() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::QuestionsPresetTile).TypeHandle);

        private void StaticInitializer_446_AcrylicBrush() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Media.AcrylicBrush).TypeHandle);

        private void StaticInitializer_448_Color() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Windows.UI.Color).TypeHandle);

        private void StaticInitializer_449_RootPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::RootPage).TypeHandle);

        private void StaticInitializer_450_SettingsPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SettingsPage).TypeHandle);

        private void StaticInitializer_451_SettingsSMSPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::SettingsSMSPage).TypeHandle);

        private void StaticInitializer_452_ShellIWPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ShellIWPage).TypeHandle);

        private void StaticInitializer_453_ShellMainPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ShellMainPage).TypeHandle);

        private void StaticInitializer_454_ShellPage() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::ShellPage).TypeHandle);

        private void StaticInitializer_455_NavigationView() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationView).TypeHandle);

        private void StaticInitializer_456_NavigationViewPaneDisplayMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewPaneDisplayMode).TypeHandle);

        private void StaticInitializer_458_NavigationViewDisplayMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewDisplayMode).TypeHandle);

        private void StaticInitializer_459_NavigationViewBackButtonVisible() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewBackButtonVisible).TypeHandle);

        private void StaticInitializer_461_NavigationViewOverflowLabelMode() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewOverflowLabelMode).TypeHandle);

        private void StaticInitializer_462_NavigationViewSelectionFollowsFocus() => global::System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(global::Microsoft.UI.Xaml.Controls.NavigationViewSelectionFollowsFocus).TypeHandle);

    }
}
