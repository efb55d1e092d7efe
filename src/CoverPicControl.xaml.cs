/*
 * Shows the poster and title of one item, identified by its IMDb id, from a shared movie store.
 * The item-taking constructor asks the store for the item at once and also subscribes to the
 * store's ItemUpdated event, so a later arrival of the matching item fills in Poster and TheTitle.
 * The subscription is renewed on Loaded and dropped on Unloaded. A tap either plays a shake
 * animation and then forwards the tap, or forwards it straight away, depending on platform.
 */
#region Using Directives

using bosxixi.ScorpioPlayer.Core.Email;
using bosxixi.ScorpioPlayer.Core.NewPlayback;
using bosxixi.Toolkit14;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using MoviesFinder;
using System;
using System.ComponentModel;
using Uri = System.Uri;

#endregion Using Directives

namespace WhisperUI
{
    public sealed partial class CoverPicControl : UserControl, INotifyPropertyChanged
    {
		private bool isBusy;
		private IContinueItem _item;
		IMovieBasic Basic;
		string _poster;
		public bool IsBusy
		{
			get { return isBusy; }
			private set { Set("IsBusy", ref isBusy, value); }
		}
		/// <summary>
		/// Raises PropertyChanged only when the value differs by Equals; null replaced by null
		/// counts as no change.
		/// </summary>
		void Set<T>(string propertyName, ref T field, T value)
		{
			if ((field == null && value != null) || (field != null && !field.Equals(value)))
			{
				field = value;
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
			}
		}
		public IContinueItem Item
		{
			get { return _item; }
			set { Set("Item", ref _item, value); }
		}
		public string TheTitle { get; set; }
		ICustomEvent CustomEvent = IOC.Container.GetInstance<ICustomEvent>();
		IIMDbIItemStore<IMovieBasic> _source = IOC.Container.GetInstance<IIMDbIItemStore<IMovieBasic>>();
		/// <summary>
		/// On iPad the border is scaled by 1.5, or by 2.0 on M1; for example, a width of 200
		/// becomes 300 or 400.
		/// </summary>
		public CoverPicControl()
        {
            this.InitializeComponent();
			if (XamarinExtension.IsiPad)
			{
				double scaleSize = 1.5;
				if (XamarinExtension.IsM1)
				{
					scaleSize = 2.0;
				}
				if (this.SourceImageBorder.Width != double.NaN)
				{
					this.SourceImageBorder.Width = scaleSize * this.SourceImageBorder.Width;
				}
                if (this.SourceImageBorder.Height != double.NaN)
                {
                    this.SourceImageBorder.Height = scaleSize * this.SourceImageBorder.Height;
                }
			}
		}
		void Service_ItemUpdated(object sender, TypedEventArgs<IMovieBasic> e)
		{
			var mb = e?.Value;
			if (mb is object)
			{
				// The store raises this event for other items too, so any update whose id differs
				// from Item's is ignored.
				if (mb.IMDbId == Item?.IMDbId)
				{
					this.Basic = mb;
					// Basic is kept even when the picture URL is missing or unparsable, but then
					// no change is announced.
					if ((mb)?.PictureUrl is { } pictureUrl && Uri.TryCreate(pictureUrl, UriKind.RelativeOrAbsolute, out var link))
					{
						IOC.RunAtUI(() =>
						{
							_poster = link.ToString();
							this.TheTitle = mb.Title;
							this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TheTitle)));
							this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Poster)));
						});
					}
				}
			}
		}
		public string Poster
		{
			get
			{
				// Falls back from the parsed picture URL to Basic.PosterUrl, then to an empty
				// string, so bindings never get null.
				return (_poster ?? (this.Basic)?.PosterUrl) ?? string.Empty;
			}
		}

        public CoverPicControl(IContinueItem item) : this()
        {
			// Writes the field directly, so no Item change is raised during construction.
			this._item = item;
			_source.ItemUpdated += Service_ItemUpdated;
			this.Loaded += (s, e) =>
			{
				// Removing before adding keeps exactly one subscription however often Loaded
				// fires.
				_source.ItemUpdated -= Service_ItemUpdated;
				_source.ItemUpdated += Service_ItemUpdated;
			};
			this.Unloaded += (s, e) => _source.ItemUpdated -= Service_ItemUpdated;
            if (Item?.IMDbId != null)
            {
                // If this returns null, the poster stays empty until ItemUpdated delivers the
                // matching item.
                var crusher = _source.TryRequestItem(Item?.IMDbId);

                if (crusher is object)
                {
                    if ((crusher)?.IMDbId == Item?.IMDbId)
                    {
                        try
                        {
                            this.Basic = crusher;
                            if ((crusher)?.PictureUrl is {  } picUrl  && Uri.TryCreate(picUrl, UriKind.RelativeOrAbsolute, out var link))
                            {
                                _poster = link.ToString();
                                TheTitle = crusher.Title;
                                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TheTitle)));
                                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Poster)));
                            }
                        }
                        catch (System.Exception ex)
                        {
							// The mail send is not awaited, and the exception is not rethrown.
							MailingService.SendMailTextAsync(ex.Message);
                        }
                    }
                }
            }
        }
		public event PropertyChangedEventHandler PropertyChanged;

		void PosterImage_Tapped(object sender, Microsoft.UI.Xaml.Input.TappedRoutedEventArgs e)
		{
			// On these platforms the shake storyboard plays first, and ShakeSB_Completed forwards
			// the tap; elsewhere the tap is forwarded at once.
			if (XamarinExtension.IsDROID || XamarinExtension.IsUWP || XamarinExtension.IsiPad)
			{
				var ele = SourceImageBorder as UIElement;
				if (ele is object)
				{
					// Each tap gets a fresh transform, and both axis animations are retargeted to
					// it; if retargeting fails, the storyboard still begins.
					var theTransform = new CompositeTransform();
					try
					{
						Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(this.shakeSBX, theTransform);
						Microsoft.UI.Xaml.Media.Animation.Storyboard.SetTarget(this.shakeSBY, theTransform);
						ele.RenderTransform = theTransform;
					}
					catch (System.Exception)
					{
					}
					this.shakeSB.Completed -= ShakeSB_Completed;
					this.shakeSB.Completed += ShakeSB_Completed;
					this.shakeSB.Begin();
				}
			}
			else
			{
				XamarinExtension.IIMDbItemTappedStatic(this.Item.IMDbId, this, null, null, null, false, true);
			}
		}

		void ShakeSB_Completed(object sender, object e)
		{
			// Unhooking here makes the tap be forwarded once per animation run.
			this.shakeSB.Completed -= ShakeSB_Completed;
			XamarinExtension.IIMDbItemTappedStatic(this.Item.IMDbId, this, null, null, null, false, true);
		}
	}
}
