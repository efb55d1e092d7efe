#pragma warning disable 1591

namespace WhisperUI.Platform_XamlTypeInfo
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.UI.Xaml.Markup.Compiler"," 3.0.0.2604")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute]
    internal partial class XamlTypeInfoProvider
    {
        
        private void set_418_CoverCollectionControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverCollectionControl)instance).Item = (global::dalnefen.Toolkit14.CollectionItem)Value;
        }
        private object get_419_CoverCollectionControl_CHeight(object instance)
        {
            return ((global::WhisperUI.Platform.CoverCollectionControl)instance).CHeight;
        }
        private void set_419_CoverCollectionControl_CHeight(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverCollectionControl)instance).CHeight = (global::System.Double) Value;
        }
        private object get_420_CoverCollectionControl_CWidtch(object instance)
        {
            return ((global::WhisperUI.Platform.CoverCollectionControl)instance).CWidtch;
        }
        private void set_420_CoverCollectionControl_CWidtch(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverCollectionControl)instance).CWidtch = (global::System.Double) Value;
        }
        private object get_421_CoverControl_IsSkeletonMode(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).IsSkeletonMode;
        }
        private void set_421_CoverControl_IsSkeletonMode(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverControl)instance).IsSkeletonMode = (global::System.Boolean) Value;
        }
        private object get_422_CoverControl_IsBusy(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).IsBusy;
        }
        private object get_423_CoverControl_Item(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).Item;
        }
        private void set_423_CoverControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverControl)instance).Item = (global::MoviesFinder.IIMDbItem)Value;
        }
        private object get_424_CoverControl_CHeight(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).CHeight;
        }
        private object get_425_CoverControl_CWidtch(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).CWidtch;
        }
        private void set_425_CoverControl_CWidtch(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverControl)instance).CWidtch = (global::System.Double) Value;
        }
        private object get_426_CoverControl_Poster(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).Poster;
        }
        private object get_427_CoverControl_IsInScorpioPlus(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).IsInScorpioPlus;
        }
        private object get_428_CoverControl_IsInChromecast(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).IsInChromecast;
        }
        private object get_429_CoverControl_IsInHighSpeed(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).IsInHighSpeed;
        }
        private object get_430_CoverControl_IsInWatchlist(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).IsInWatchlist;
        }
        private object get_431_CoverControl_Basic(object instance)
        {
            return ((global::WhisperUI.Platform.CoverControl)instance).Basic;
        }
        private void set_431_CoverControl_Basic(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverControl)instance).Basic = (global::dalnefen.Toolkit14.IMovieBasic)Value;
        }
        private object get_432_CoverPicControl_IsBusy(object instance)
        {
            return ((global::WhisperUI.Platform.CoverPicControl)instance).IsBusy;
        }
        private object get_433_CoverPicControl_Item(object instance)
        {
            return ((global::WhisperUI.Platform.CoverPicControl)instance).Item;
        }
        private void set_433_CoverPicControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverPicControl)instance).Item = (global::MoviesFinder.IContinueItem)Value;
        }
        private object get_434_CoverPicControl_TheTitle(object instance)
        {
            return ((global::WhisperUI.Platform.CoverPicControl)instance).TheTitle;
        }
        private void set_434_CoverPicControl_TheTitle(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverPicControl)instance).TheTitle = (global::System.String) Value;
        }
        private object get_435_CoverPicControl_Poster(object instance)
        {
            return ((global::WhisperUI.Platform.CoverPicControl)instance).Poster;
        }
        private object get_436_CoverProductionControl_IsBusy(object instance)
        {
            return ((global::WhisperUI.Platform.CoverProductionControl)instance).IsBusy;
        }
        private object get_437_CoverProductionControl_Item(object instance)
        {
            return ((global::WhisperUI.Platform.CoverProductionControl)instance).Item;
        }
        private void set_437_CoverProductionControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverProductionControl)instance).Item = (global::MoviesFinder.CollectionPlaylist)Value;
        }
        private object get_438_CoverProductionControl_CHeight(object instance)
        {
            return ((global::WhisperUI.Platform.CoverProductionControl)instance).CHeight;
        }
        private void set_438_CoverProductionControl_CHeight(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverProductionControl)instance).CHeight = (global::System.Double) Value;
        }
        private object get_439_CoverProductionControl_CWidtch(object instance)
        {
            return ((global::WhisperUI.Platform.CoverProductionControl)instance).CWidtch;
        }
        private void set_439_CoverProductionControl_CWidtch(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverProductionControl)instance).CWidtch = (global::System.Double) Value;
        }
        private object get_440_CoverProductionControl_ShowTitle(object instance)
        {
            return ((global::WhisperUI.Platform.CoverProductionControl)instance).ShowTitle;
        }
        private void set_440_CoverProductionControl_ShowTitle(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverProductionControl)instance).ShowTitle = (global::System.Boolean) Value;
        }
        private object get_441_CoverProductionControl_maxItem(object instance)
        {
            return ((global::WhisperUI.Platform.CoverProductionControl)instance).maxItem;
        }
        private void set_441_CoverProductionControl_maxItem(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.CoverProductionControl)instance).maxItem = (global::System.Int32) Value;
        }
        private object get_442_CoverProductionControl_TheParent(object instance)
        {
            return ((global::WhisperUI.Platform.CoverProductionControl)instance).TheParent;
        }
        private object get_443_DialogControl_Items(object instance)
        {
            return ((global::WhisperUI.Platform.DialogControl)instance).Items;
        }
        private void set_443_DialogControl_Items(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.DialogControl)instance).Items = (global::System.Collections.ObjectModel.ObservableCollection<global::MoviesFinder.SelectionItem>)Value;
        }
        private object get_444_DialogControl_NeedDispather(object instance)
        {
            return ((global::WhisperUI.Platform.DialogControl)instance).NeedDispather;
        }
        private object get_445_DialogControl_DeviceName(object instance)
        {
            return ((global::WhisperUI.Platform.DialogControl)instance).DeviceName;
        }
        private object get_446_DialogControl_Error(object instance)
        {
            return ((global::WhisperUI.Platform.DialogControl)instance).Error;
        }
        private object get_447_DialogControl_DeviceCode(object instance)
        {
            return ((global::WhisperUI.Platform.DialogControl)instance).DeviceCode;
        }
        private object get_448_DocumentPage_HideSelf(object instance)
        {
            return ((global::WhisperUI.Platform.DocumentPage)instance).HideSelf;
        }
        private void set_448_DocumentPage_HideSelf(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.DocumentPage)instance).HideSelf = (global::System.Action)Value;
        }
        private object get_449_DownloadItemControl_Item(object instance)
        {
            return ((global::WhisperUI.Platform.DownloadItemControl)instance).Item;
        }
        private void set_449_DownloadItemControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.DownloadItemControl)instance).Item = (global::IDownloadAbleItemNova)Value;
        }
        private object get_450_DroidFrameControl_CloseCallback(object instance)
        {
            return ((global::WhisperUI.Platform.DroidFrameControl)instance).CloseCallback;
        }
        private void set_450_DroidFrameControl_CloseCallback(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.DroidFrameControl)instance).CloseCallback = (global::System.Action)Value;
        }
        private object get_451_DroidFrameControl_Page(object instance)
        {
            return ((global::WhisperUI.Platform.DroidFrameControl)instance).Page;
        }
        private object get_452_DroidFrameControl_Parameter(object instance)
        {
            return ((global::WhisperUI.Platform.DroidFrameControl)instance).Parameter;
        }
        private object get_453_DroidFrameControl_Payload(object instance)
        {
            return ((global::WhisperUI.Platform.DroidFrameControl)instance).Payload;
        }
        private object get_454_DroidFrameControl_Frame(object instance)
        {
            return ((global::WhisperUI.Platform.DroidFrameControl)instance).Frame;
        }
        private void set_454_DroidFrameControl_Frame(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.DroidFrameControl)instance).Frame = (global::Microsoft.UI.Xaml.Controls.Frame)Value;
        }
        private object get_455_DroidFrameControl_Scroller(object instance)
        {
            return ((global::WhisperUI.Platform.DroidFrameControl)instance).Scroller;
        }
        private void set_455_DroidFrameControl_Scroller(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.DroidFrameControl)instance).Scroller = (global::Microsoft.UI.Xaml.Controls.ScrollViewer)Value;
        }
        private object get_456_DroidFrameControl_CanGoBackFrame(object instance)
        {
            return ((global::WhisperUI.Platform.DroidFrameControl)instance).CanGoBackFrame;
        }
        private object get_457_DroidRootPage_IsDark(object instance)
        {
            return ((global::WhisperUI.Platform.DroidRootPage)instance).IsDark;
        }
        private object get_458_DroidRootPage_TheParent(object instance)
        {
            return ((global::WhisperUI.Platform.DroidRootPage)instance).TheParent;
        }
        private object get_459_ProgressRingControl_IsActive(object instance)
        {
            return ((global::WhisperUI.Platform.ProgressRingControl)instance).IsActive;
        }
        private void set_459_ProgressRingControl_IsActive(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.ProgressRingControl)instance).IsActive = (global::System.Boolean) Value;
        }
        private object get_460_EditProfilesPage_HideSelf(object instance)
        {
            return ((global::WhisperUI.Platform.EditProfilesPage)instance).HideSelf;
        }
        private void set_460_EditProfilesPage_HideSelf(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.EditProfilesPage)instance).HideSelf = (global::System.Action)Value;
        }
        private object get_461_EditProfilesPage_IsBusy(object instance)
        {
            return ((global::WhisperUI.Platform.EditProfilesPage)instance).IsBusy;
        }
        private object get_462_EditProfilesPage_CurrentTitle(object instance)
        {
            return ((global::WhisperUI.Platform.EditProfilesPage)instance).CurrentTitle;
        }
        private object get_463_EditProfilesPage_PageTitle(object instance)
        {
            return ((global::WhisperUI.Platform.EditProfilesPage)instance).PageTitle;
        }
        private object get_464_EpisodeControl_Item(object instance)
        {
            return ((global::WhisperUI.Platform.EpisodeControl)instance).Item;
        }
        private void set_464_EpisodeControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.EpisodeControl)instance).Item = (global::dalnefen.Toolkit14.EpisodeItem)Value;
        }
        private object get_465_EpisodeControl_TheParent(object instance)
        {
            return ((global::WhisperUI.Platform.EpisodeControl)instance).TheParent;
        }
        private object get_466_ExploreAvatarPage_HideSelf(object instance)
        {
            return ((global::WhisperUI.Platform.ExploreAvatarPage)instance).HideSelf;
        }
        private void set_466_ExploreAvatarPage_HideSelf(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.ExploreAvatarPage)instance).HideSelf = (global::System.Action)Value;
        }
        private object get_467_ExploreAvatarPage_IsBusy(object instance)
        {
            return ((global::WhisperUI.Platform.ExploreAvatarPage)instance).IsBusy;
        }
        private object get_468_ExploreAvatarPage_CurrentTitle(object instance)
        {
            return ((global::WhisperUI.Platform.ExploreAvatarPage)instance).CurrentTitle;
        }
        private object get_469_ExploreAvatarPage_PageTitle(object instance)
        {
            return ((global::WhisperUI.Platform.ExploreAvatarPage)instance).PageTitle;
        }
        private object get_470_ExploreByTypeControl_Indicator(object instance)
        {
            return ((global::WhisperUI.Platform.ExploreByTypeControl)instance).Indicator;
        }
        private void set_470_ExploreByTypeControl_Indicator(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.ExploreByTypeControl)instance).Indicator = (global::dalnefen.Toolkit14.IIndicator)Value;
        }
        private object get_471_ExploreByTypeControl_ExploreCommand(object instance)
        {
            return ((global::WhisperUI.Platform.ExploreByTypeControl)instance).ExploreCommand;
        }
        private void set_471_ExploreByTypeControl_ExploreCommand(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.ExploreByTypeControl)instance).ExploreCommand = (global::SimpleCommand)Value;
        }
        private object get_472_ExploreByTypeControl_Id(object instance)
        {
            return ((global::WhisperUI.Platform.ExploreByTypeControl)instance).Id;
        }
        private object get_473_ExploreByTypeControl_CreateView(object instance)
        {
            return ((global::WhisperUI.Platform.ExploreByTypeControl)instance).CreateView;
        }
        private object get_474_FlipPictureControl_IsSkeletonMode(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).IsSkeletonMode;
        }
        private void set_474_FlipPictureControl_IsSkeletonMode(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).IsSkeletonMode = (global::System.Boolean) Value;
        }
        private object get_475_FlipPictureControl_IsBusy(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).IsBusy;
        }
        private object get_476_FlipPictureControl_Item(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).Item;
        }
        private void set_476_FlipPictureControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).Item = (global::MoviesFinder.IIMDbItem)Value;
        }
        private object get_477_FlipPictureControl_IconHorizontalAlignment(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).IconHorizontalAlignment;
        }
        private void set_477_FlipPictureControl_IconHorizontalAlignment(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).IconHorizontalAlignment = (global::Microsoft.UI.Xaml.HorizontalAlignment) Value;
        }
        private object get_478_FlipPictureControl_IconVerticalAlignment(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).IconVerticalAlignment;
        }
        private void set_478_FlipPictureControl_IconVerticalAlignment(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).IconVerticalAlignment = (global::Microsoft.UI.Xaml.VerticalAlignment) Value;
        }
        private object get_479_FlipPictureControl_IconOpacity(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).IconOpacity;
        }
        private void set_479_FlipPictureControl_IconOpacity(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).IconOpacity = (global::System.Double) Value;
        }
        private object get_480_FlipPictureControl_IconSize(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).IconSize;
        }
        private void set_480_FlipPictureControl_IconSize(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).IconSize = (global::System.Double) Value;
        }
        private object get_481_FlipPictureControl_TheTitle(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).TheTitle;
        }
        private void set_481_FlipPictureControl_TheTitle(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).TheTitle = (global::System.String) Value;
        }
        private object get_482_FlipPictureControl_Basic(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).Basic;
        }
        private void set_482_FlipPictureControl_Basic(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).Basic = (global::dalnefen.Toolkit14.IMovieBasic)Value;
        }
        private object get_483_FlipPictureControl_Poster(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).Poster;
        }
        private object get_484_FlipPictureControl_CHeight(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).CHeight;
        }
        private void set_484_FlipPictureControl_CHeight(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).CHeight = (global::System.Double) Value;
        }
        private object get_485_FlipPictureControl_CWidtch(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).CWidtch;
        }
        private void set_485_FlipPictureControl_CWidtch(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.FlipPictureControl)instance).CWidtch = (global::System.Double) Value;
        }
        private object get_486_FlipPictureControl_ShowTitle(object instance)
        {
            return ((global::WhisperUI.Platform.FlipPictureControl)instance).ShowTitle;
        }
        private object get_487_GenreControl_IsSkeletonMode(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).IsSkeletonMode;
        }
        private void set_487_GenreControl_IsSkeletonMode(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).IsSkeletonMode = (global::System.Boolean) Value;
        }
        private object get_488_GenreControl_IsBusy(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).IsBusy;
        }
        private object get_489_GenreControl_Spotlight(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).Spotlight;
        }
        private void set_489_GenreControl_Spotlight(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).Spotlight = (global::dalnefen.Toolkit14.IdValue)Value;
        }
        private object get_490_GenreControl_AllGenres(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).AllGenres;
        }
        private void set_490_GenreControl_AllGenres(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).AllGenres = (global::dalnefen.Toolkit14.IdValue[])Value;
        }
        private object get_491_IdValue_Id(object instance)
        {
            return ((global::dalnefen.Toolkit14.IdValue)instance).Id;
        }
        private void set_491_IdValue_Id(object instance, global::System.Object Value)
        {
            ((global::dalnefen.Toolkit14.IdValue)instance).Id = (global::System.String) Value;
        }
        private object get_492_IdValue_Value(object instance)
        {
            return ((global::dalnefen.Toolkit14.IdValue)instance).Value;
        }
        private void set_492_IdValue_Value(object instance, global::System.Object Value)
        {
            ((global::dalnefen.Toolkit14.IdValue)instance).Value = (global::System.String) Value;
        }
        private object get_493_GenreControl_ShowSeeAll(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).ShowSeeAll;
        }
        private void set_493_GenreControl_ShowSeeAll(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).ShowSeeAll = (global::System.Boolean) Value;
        }
        private object get_494_GenreControl_Items(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).Items;
        }
        private void set_494_GenreControl_Items(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).Items = (global::MoviesFinder.IIMDbItem[])Value;
        }
        private object get_495_IIMDbItem_IMDbId(object instance)
        {
            return ((global::MoviesFinder.IIMDbItem)instance).IMDbId;
        }
        private void set_495_IIMDbItem_IMDbId(object instance, global::System.Object Value)
        {
            ((global::MoviesFinder.IIMDbItem)instance).IMDbId = (global::System.String) Value;
        }
        private object get_496_GenreControl_Source(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).Source;
        }
        private void set_496_GenreControl_Source(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).Source = (global::System.String)Value;
        }
        private object get_497_GenreControl_IsExplore(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).IsExplore;
        }
        private void set_497_GenreControl_IsExplore(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).IsExplore = (global::System.Boolean) Value;
        }
        private object get_498_GenreControl_CircleSize(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).CircleSize;
        }
        private void set_498_GenreControl_CircleSize(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).CircleSize = (global::System.Int32) Value;
        }
        private object get_499_GenreControl_AllSpotlights(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).AllSpotlights;
        }
        private void set_499_GenreControl_AllSpotlights(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).AllSpotlights = (global::dalnefen.Toolkit14.PlaylistSpotlight[])Value;
        }
        private object get_500_PlaylistSpotlight_Logo(object instance)
        {
            return ((global::dalnefen.Toolkit14.PlaylistSpotlight)instance).Logo;
        }
        private void set_500_PlaylistSpotlight_Logo(object instance, global::System.Object Value)
        {
            ((global::dalnefen.Toolkit14.PlaylistSpotlight)instance).Logo = (global::System.String) Value;
        }
        private object get_501_PlaylistSpotlight_Items(object instance)
        {
            return ((global::dalnefen.Toolkit14.PlaylistSpotlight)instance).Items;
        }
        private void set_501_PlaylistSpotlight_Items(object instance, global::System.Object Value)
        {
            ((global::dalnefen.Toolkit14.PlaylistSpotlight)instance).Items = (global::System.String) Value;
        }
        private object get_502_PlaylistSpotlight_Title(object instance)
        {
            return ((global::dalnefen.Toolkit14.PlaylistSpotlight)instance).Title;
        }
        private void set_502_PlaylistSpotlight_Title(object instance, global::System.Object Value)
        {
            ((global::dalnefen.Toolkit14.PlaylistSpotlight)instance).Title = (global::System.String) Value;
        }
        private object get_503_PlaylistSpotlight_OrderIndex(object instance)
        {
            return ((global::dalnefen.Toolkit14.PlaylistSpotlight)instance).OrderIndex;
        }
        private void set_503_PlaylistSpotlight_OrderIndex(object instance, global::System.Object Value)
        {
            ((global::dalnefen.Toolkit14.PlaylistSpotlight)instance).OrderIndex = (global::System.Int32) Value;
        }
        private object get_504_GenreControl_ItemSpotlight(object instance)
        {
            return ((global::WhisperUI.Platform.GenreControl)instance).ItemSpotlight;
        }
        private void set_504_GenreControl_ItemSpotlight(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.GenreControl)instance).ItemSpotlight = (global::dalnefen.Toolkit14.PlaylistSpotlight)Value;
        }
        private object get_505_HeaderdHListControl_IsSkeletonMode(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).IsSkeletonMode;
        }
        private void set_505_HeaderdHListControl_IsSkeletonMode(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).IsSkeletonMode = (global::System.Boolean) Value;
        }
        private object get_506_HeaderdHListControl_IsBusy(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).IsBusy;
        }
        private object get_507_HeaderdHListControl_HeaderText(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).HeaderText;
        }
        private void set_507_HeaderdHListControl_HeaderText(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).HeaderText = (global::System.String) Value;
        }
        private object get_508_HeaderdHListControl_ShowSeeAll(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).ShowSeeAll;
        }
        private void set_508_HeaderdHListControl_ShowSeeAll(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).ShowSeeAll = (global::System.Boolean) Value;
        }
        private object get_509_HeaderdHListControl_Source(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).Source;
        }
        private void set_509_HeaderdHListControl_Source(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).Source = (global::System.String)Value;
        }
        private object get_510_HeaderdHListControl_LoadAll(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).LoadAll;
        }
        private void set_510_HeaderdHListControl_LoadAll(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).LoadAll = (global::System.Boolean) Value;
        }
        private object get_511_HeaderdHListControl_ItemSize(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).ItemSize;
        }
        private void set_511_HeaderdHListControl_ItemSize(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).ItemSize = (global::System.Nullable<global::Windows.Foundation.Size>)Value;
        }
        private object get_512_HeaderdHListControl_PageSizeOverride(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).PageSizeOverride;
        }
        private void set_512_HeaderdHListControl_PageSizeOverride(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).PageSizeOverride = (global::System.Nullable<global::System.Int32>)Value;
        }
        private object get_513_HeaderdHListControl_PageSizeOverride2(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).PageSizeOverride2;
        }
        private void set_513_HeaderdHListControl_PageSizeOverride2(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).PageSizeOverride2 = (global::System.Nullable<global::System.Int32>)Value;
        }
        private object get_514_HeaderdHListControl_PageSize(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).PageSize;
        }
        private object get_515_HeaderdHListControl_WaitingList(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).WaitingList;
        }
        private void set_515_HeaderdHListControl_WaitingList(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).WaitingList = (global::System.Collections.Concurrent.ConcurrentQueue<global::MoviesFinder.IItem>)Value;
        }
        private object get_516_HeaderdHListControl_Items(object instance)
        {
            return ((global::WhisperUI.Platform.HeaderdHListControl)instance).Items;
        }
        private void set_516_HeaderdHListControl_Items(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.HeaderdHListControl)instance).Items = (global::System.Collections.ObjectModel.ObservableCollection<global::MoviesFinder.IItem>)Value;
        }
        private object get_517_LoginPage_HideSelf(object instance)
        {
            return ((global::WhisperUI.Platform.LoginPage)instance).HideSelf;
        }
        private void set_517_LoginPage_HideSelf(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.LoginPage)instance).HideSelf = (global::System.Action)Value;
        }
        private object get_518_LogoToolControl_Title(object instance)
        {
            return ((global::WhisperUI.Platform.LogoToolControl)instance).Title;
        }
        private void set_518_LogoToolControl_Title(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.LogoToolControl)instance).Title = (global::System.String) Value;
        }
        private object get_519_LogoToolControl_HideLink(object instance)
        {
            return ((global::WhisperUI.Platform.LogoToolControl)instance).HideLink;
        }
        private void set_519_LogoToolControl_HideLink(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.LogoToolControl)instance).HideLink = (global::System.Boolean) Value;
        }
        private object get_520_LogoToolControl_Source(object instance)
        {
            return ((global::WhisperUI.Platform.LogoToolControl)instance).Source;
        }
        private void set_520_LogoToolControl_Source(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.LogoToolControl)instance).Source = Value;
        }
        private object get_521_LogoToolControl_ContextSource(object instance)
        {
            return ((global::WhisperUI.Platform.LogoToolControl)instance).ContextSource;
        }
        private void set_521_LogoToolControl_ContextSource(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.LogoToolControl)instance).ContextSource = Value;
        }
        private object get_522_LogoToolControl_Link(object instance)
        {
            return ((global::WhisperUI.Platform.LogoToolControl)instance).Link;
        }
        private void set_522_LogoToolControl_Link(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.LogoToolControl)instance).Link = (global::System.String) Value;
        }
        private object get_523_MediaPlayerFFControl_VideoPath(object instance)
        {
            return ((global::WhisperUI.Platform.MediaPlayerFFControl)instance).VideoPath;
        }
        private void set_523_MediaPlayerFFControl_VideoPath(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MediaPlayerFFControl)instance).VideoPath = (global::System.String) Value;
        }
        private object get_524_MediaPlayerFFControl_VideoPosition(object instance)
        {
            return ((global::WhisperUI.Platform.MediaPlayerFFControl)instance).VideoPosition;
        }
        private object get_525_MembershipControl_Item(object instance)
        {
            return ((global::WhisperUI.Platform.MembershipControl)instance).Item;
        }
        private void set_525_MembershipControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MembershipControl)instance).Item = (global::dalnefen.Toolkit14.Membership)Value;
        }
        private object get_526_MessageBarPage_MaxLines(object instance)
        {
            return ((global::WhisperUI.Platform.MessageBarPage)instance).MaxLines;
        }
        private void set_526_MessageBarPage_MaxLines(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MessageBarPage)instance).MaxLines = (global::System.Int32) Value;
        }
        private object get_527_MovieSpecControl_Item(object instance)
        {
            return ((global::WhisperUI.Platform.MovieSpecControl)instance).Item;
        }
        private void set_527_MovieSpecControl_Item(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MovieSpecControl)instance).Item = (global::dalnefen.Toolkit14.TitleSpecs)Value;
        }
        private object get_528_MovieDetailPage_HideSelf(object instance)
        {
            return ((global::WhisperUI.Platform.MovieDetailPage)instance).HideSelf;
        }
        private void set_528_MovieDetailPage_HideSelf(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MovieDetailPage)instance).HideSelf = (global::System.Action)Value;
        }
        private object get_529_MovieDetailPage_TheParent(object instance)
        {
            return ((global::WhisperUI.Platform.MovieDetailPage)instance).TheParent;
        }
        private object get_530_MovieDetailPage_TheModalParent(object instance)
        {
            return ((global::WhisperUI.Platform.MovieDetailPage)instance).TheModalParent;
        }
        private void set_530_MovieDetailPage_TheModalParent(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MovieDetailPage)instance).TheModalParent = (global::Microsoft.UI.Xaml.Controls.UIElementCollection)Value;
        }
        private object get_531_MovieDetailPage_IsCasting(object instance)
        {
            return ((global::WhisperUI.Platform.MovieDetailPage)instance).IsCasting;
        }
        private object get_532_MovieDetailPage_AddWatchlistCommand(object instance)
        {
            return ((global::WhisperUI.Platform.MovieDetailPage)instance).AddWatchlistCommand;
        }
        private void set_532_MovieDetailPage_AddWatchlistCommand(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MovieDetailPage)instance).AddWatchlistCommand = (global::SimpleCommand)Value;
        }
        private object get_533_MovieDetailPage_ChangeSeasonCommand(object instance)
        {
            return ((global::WhisperUI.Platform.MovieDetailPage)instance).ChangeSeasonCommand;
        }
        private void set_533_MovieDetailPage_ChangeSeasonCommand(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MovieDetailPage)instance).ChangeSeasonCommand = (global::SimpleCommand)Value;
        }
        private object get_534_MovieDetailPage_IMDbID(object instance)
        {
            return ((global::WhisperUI.Platform.MovieDetailPage)instance).IMDbID;
        }
        private void set_534_MovieDetailPage_IMDbID(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MovieDetailPage)instance).IMDbID = (global::System.String) Value;
        }
        private object get_535_MovieDetailPage_Casts(object instance)
        {
            return ((global::WhisperUI.Platform.MovieDetailPage)instance).Casts;
        }
        private void set_535_MovieDetailPage_Casts(object instance, global::System.Object Value)
        {
            ((global::WhisperUI.Platform.MovieDetailPage)instance).Casts = (global::System.Collections.ObjectModel.ObservableCollection<global::dalnefen.ScorpioPlayer.Core.IMDb.Crew>)Value;
        }
        private object get_536_Crew_Id(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Id;
        }
        private void set_536_Crew_Id(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Id = (global::System.Int32) Value;
        }
        private object get_537_Crew_Tconst(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Tconst;
        }
        private void set_537_Crew_Tconst(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Tconst = (global::System.String) Value;
        }
        private object get_538_Crew_Ordering(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Ordering;
        }
        private void set_538_Crew_Ordering(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Ordering = (global::System.Nullable<global::System.Int32>)Value;
        }
        private object get_539_Crew_Nconst(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Nconst;
        }
        private void set_539_Crew_Nconst(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Nconst = (global::System.String) Value;
        }
        private object get_540_Crew_Category(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Category;
        }
        private void set_540_Crew_Category(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Category = (global::System.String) Value;
        }
        private object get_541_Crew_Job(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Job;
        }
        private void set_541_Crew_Job(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Job = (global::System.String) Value;
        }
        private object get_542_Crew_Characters(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Characters;
        }
        private void set_542_Crew_Characters(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Characters = (global::System.String) Value;
        }
        private object get_543_Crew_Name(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Name;
        }
        private void set_543_Crew_Name(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).Name = (global::System.String)Value;
        }
        private object get_544_Crew_TMDbPersonId(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).TMDbPersonId;
        }
        private void set_544_Crew_TMDbPersonId(object instance, global::System.Object Value)
        {
            ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).TMDbPersonId = (global::System.Int32) Value;
        }
        private object get_545_Crew_PersonDetail(object instance)
        {
            return ((global::dalnefen.ScorpioPlayer.Core.IMDb.Crew)instance).PersonDetail;
        }
    }
}

#pragma warning restore 1591
