/*
 * Shows a popup grid of numbered SVG icons read from embedded resources, lets the user pick one
 * and reports the picked number through the callback. The view model builds items numbered 1 to
 * imageCount and preselects the one matching currentId, or else the first. On appearing the page
 * scrolls to that item, and after the appear animation it re-assigns the selection so the
 * single-select list highlights it. Selection changes count only after that point, and repeats
 * within a second are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Rg.Plugins.Popup.Services;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using OneLineDrawingDuel.Model;
using OneLineDrawingDuel.Util;
using OneLineDrawingDuel.ViewModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Math = System.Math;

namespace OneLineDrawingDuel.GUI.Dialog
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DialogImageList
	{
		private DialogImageListViewModel _viewModel;
		private IDialogImageListCallback _callback;
		/// <summary>
		/// Forms the embedded resource name "OneLineDrawingDuel.Resources.{prefix}.{Id}.svg" when
		/// each icon is painted.
		/// </summary>
		private string _imageResourcePrefix = "";
		private string _dialogId = "";
		private bool _appeared;

		public DialogImageList(IDialogImageListCallback callback, string dialogId, string imageResourcePrefix
			, int currentId, int imageCount, int iconPerCol, int iconSizePx)
		{
			BindingContext = _viewModel = new DialogImageListViewModel(currentId, imageResourcePrefix, imageCount, iconPerCol, iconSizePx);
			_callback = callback;
			_dialogId = dialogId;
			_imageResourcePrefix = imageResourcePrefix;
			InitializeComponent();
		}
		
		protected override async void OnAppearing()
		{
			try
			{
				base.OnAppearing();
				// Limits the list to two thirds of the main page height.
				_collectionViewIcons.HeightRequest = Application.Current.MainPage.Height / 1.5;
				_collectionViewIcons.ScrollTo(_viewModel.SelectedIcon, position: ScrollToPosition.Center, animate: false);
			}
			catch (Exception){}
		}

		/// <summary>
		/// Time of the last accepted selection; MinValue lets the first selection pass the
		/// one-second check.
		/// </summary>
		private DateTime _lastButtonClickedTick = DateTime.MinValue;
		
		protected override void OnAppearingAnimationEnd()
		{
			try
			{
				base.OnAppearingAnimationEnd();
				var selectedItem = _viewModel.SelectedIcon;
				_viewModel.SelectedIcon = null; //setting a new value does not work for CollectionView when SelectionMode="Single".
				_viewModel.SelectedIcon = selectedItem;
				// Set only after the null-then-restore, so any selection events from those two
				// assignments find _appeared false and are ignored.
				_appeared = true;
			}
			catch (Exception){}
		}
		
		void SKCanvasViewIconListItem_PaintSurface(object sender, SKPaintSurfaceEventArgs e)
		{
			try
			{
				var item = ((sender as SKCanvasView)?.BindingContext as DialogImageListItem);
				if (item == null)
					return;

				var canvas = e.Surface.Canvas;
				canvas.Clear();
				var svg = new SkiaSharp.Extended.Svg.SKSvg();
				using (var stream = GetType().Assembly.GetManifestResourceStream($"OneLineDrawingDuel.Resources.{_imageResourcePrefix}.{item.Id}.svg"))
				{
					svg.Load(stream);
				}
				
				// Target size is 80% of the canvas's shorter side. For a 200x150 canvas and a
				// 60x30 picture, size is 120, maxSize 60 and scale 2.
				float size = Math.Min(e.Info.Width, e.Info.Height) * 0.8f;
				var maxSize = Math.Max(svg.Picture.CullRect.Width, svg.Picture.CullRect.Height);

				float scale = size / maxSize;
				var matrix = SKMatrix.MakeScale(scale, scale);
				// Shifts by one eighth of the scaled picture size; in the example above the 120x60
				// drawing moves by 15 and 7.5.
				var matrix2 = SKMatrix.MakeTranslation(scale * svg.Picture.CullRect.Width/8, scale * svg.Picture.CullRect.Height/8);
				// The scale is applied first, then the translation.
				SKMatrix.PostConcat(ref matrix, matrix2);
				
				canvas.DrawPicture(svg.Picture, ref matrix);
			}
			catch (Exception){}
		}
		
		protected override bool OnBackButtonPressed()
		{
			Audio.Instance.PlaySound(Audio.SOUNDS.CLICK, loop: false);
			return base.OnBackButtonPressed();
		}

		private void _collectionViewIcons_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			try
			{
				if (_appeared == false)
					return;
				
				//prevent second invocation via tap in a short time
				//intentionally dependent on _appeared.
				if ((DateTime.Now - _lastButtonClickedTick).TotalMilliseconds > 1000)
				{
					Audio.Instance.PlaySound(Audio.SOUNDS.CLICK, loop: false);
					_lastButtonClickedTick = DateTime.Now;

					// Reports Id 1 if nothing is selected; the dialog stays open, so the callback
					// decides whether to close it.
					_callback.OnOk(this, _dialogId, _viewModel.SelectedIcon?.Id ?? 1);
				}
			}
			catch (Exception){}
		}

		private void OnCloseButtonTapped(object sender, EventArgs e)
		{
			try
			{
				ButtonClickAnimator.Click(sender, "");
				// Closes without calling the callback, so no choice is reported.
				PopupHelper.HidePopup(this);
			}
			catch (Exception){}
		}
	}

	/// <summary>
	/// One grid cell; Id is 1-based and is also the resource file number.
	/// </summary>
	public class DialogImageListItem
	{
		public int Id { get; set; }
		public int IconSize { get; set; }
	}

	public class DialogImageListViewModel : ViewModelBase
	{
		public ObservableCollection<DialogImageListItem> Icons { get; private set; }

		private DialogImageListItem _selectedIcon;
		public DialogImageListItem SelectedIcon
		{
			get => _selectedIcon;
			set
			{
				_selectedIcon = value;
				base.OnPropertyChanged(nameof(SelectedIcon));
			}
		}

		public int IconSize { get; internal set; }
		public int IconPerCol { get; set; } = 4;
		
		public DialogImageListViewModel(int selectedId, string imageResourcePrefix, int imageCount, int iconPerCol, int iconSizePx)
		{
			IconPerCol = iconPerCol;
			IconSize = iconSizePx;
			
			var icons = new List<DialogImageListItem>(imageCount);
			for (int i = 0; i < imageCount; i++)
			{
				icons.Add(new DialogImageListItem(){Id = i + 1, IconSize = IconSize});
				// A selectedId outside 1..imageCount matches nothing, leaving SelectedIcon null
				// for the fallback below.
				if (selectedId == i + 1)
				{
					SelectedIcon = icons.Last();
				}
			}

			Icons = new ObservableCollection<DialogImageListItem>(icons);
			
			if (SelectedIcon == null)
			{
				SelectedIcon = icons.First();
			}
		}
	}
}
