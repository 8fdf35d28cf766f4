/*
 * A header row that expands and collapses by animating the height of LayoutRoot, and shows either
 * metronome sequences or markers in the LvDetails list. Its bindable properties drive all
 * behaviour through OnPropertyChanged. A change to IsExpanded brings the name entry and edit
 * button to the front and runs the height animation. A change to the details type or to either
 * collection swaps the list's template and source. Background colour and selection marking repaint
 * LayoutRoot on the main thread. The collapsed height is recorded on the first expansion and
 * reused for every later collapse.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Enums;
using Welrazo.ViewModels.PlaylistEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.PlaylistEditor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ExpandableMetronomeHeader : ContentView
	{
		/// <summary>
		/// Marks _initialHeight as not yet recorded, until the first expansion stores the real
		/// collapsed height.
		/// </summary>
		private const double UninitializedViewHeight = -1;
        /// <summary>
        /// Expanded heights per device idiom, chosen by
        /// GetExpandedLayoutHeightBasedOnRuntimeDevice.
        /// </summary>
        private const int ExpandedLayoutHeightPhones = 280;
        private const int ExpandedLayoutHeightTablets = 380;
        private const int ExpandedLayoutHeightDesktops = 480;

		/// <summary>
		/// Collapsed height of LayoutRoot, used as the animation target whenever IsExpanded turns
		/// false.
		/// </summary>
		private double _initialHeight;

		public Color BackgroundColor
		{
			get { return (Color)GetValue(BackgroundColorProperty); }
			set { SetValue(BackgroundColorProperty, value); }
		}

		public Color SelectedBackgroundColor
		{
			get { return (Color)GetValue(SelectedBackgroundColorProperty); }
			set { SetValue(SelectedBackgroundColorProperty, value); }
		}

		public string MetronomeName
		{
			get { return (string)GetValue(MetronomeNameProperty); }
			set { SetValue(MetronomeNameProperty, value); }
		}

		public int MetronomeSequencesCount
		{
			// Convert.ToInt32 turns a null value into 0 instead of throwing, as a direct cast
			// would.
			get => Convert.ToInt32(GetValue(MetronomeSequencesCountProperty));
			set => SetValue(MetronomeSequencesCountProperty, value);
		}

		public MetronomeType MetronomeType
		{
			get { return (MetronomeType)GetValue(MetronomeTypeProperty); }
			set { SetValue(MetronomeTypeProperty, value); }
		}

		public bool IsExpanded
		{
			// Convert.ToBoolean reads a null value as false.
			get => Convert.ToBoolean(GetValue(IsExpandedProperty));
			set => SetValue(IsExpandedProperty, value);
		}

		public bool IsReordering
		{
			get => Convert.ToBoolean(GetValue(IsReorderingProperty));
			set => SetValue(IsReorderingProperty, value);
		}

		public ObservableCollection<MetronomeSequenceViewModel> MetronomeSequenceDetails
		{
			get => (ObservableCollection<MetronomeSequenceViewModel>)GetValue(MetronomeSequenceDetailsProperty);
			set => SetValue(MetronomeSequenceDetailsProperty, value);
		}

		public ObservableCollection<MetronomeMarkerViewModel> MetronomeMarkerDetails
		{
			get => (ObservableCollection<MetronomeMarkerViewModel>)GetValue(MetronomeMarkerDetailsProperty);
			set => SetValue(MetronomeMarkerDetailsProperty, value);
		}

		public DataTemplate MetronomeSequenceItemTemplate
		{
			get => (DataTemplate)GetValue(MetronomeSequenceItemTemplateProperty);
			set => SetValue(MetronomeSequenceItemTemplateProperty, value);
		}

		public DataTemplate MetronomeMarkerItemTemplate
		{
			get => (DataTemplate)GetValue(MetronomeMarkerItemTemplateProperty);
			set => SetValue(MetronomeMarkerItemTemplateProperty, value);
		}

		public MetronomeHeaderDetailsType MetronomeHeaderDetailsType
		{
			get => (MetronomeHeaderDetailsType)GetValue(MetronomeHeaderDetailsTypeProperty);
			set => SetValue(MetronomeHeaderDetailsTypeProperty, value);
		}

		public bool IsMarkedForSelection
		{
			get => Convert.ToBoolean(GetValue(IsMarkedForSelectionProperty));
			set => SetValue(IsMarkedForSelectionProperty, value);
		}

		public bool IsSequencesButtonSelected
		{
			get => Convert.ToBoolean(GetValue(IsSequencesButtonSelectedProperty));
			set => SetValue(IsSequencesButtonSelectedProperty, value);
		}

		public bool IsMarkersButtonSelected
		{
			get => Convert.ToBoolean(GetValue(IsMarkersButtonSelectedProperty));
			set => SetValue(IsMarkersButtonSelectedProperty, value);
		}

		public bool HasNoMarkersCaptionVisible
		{
			get => Convert.ToBoolean(GetValue(HasNoMarkersCaptionVisibleProperty));
			set => SetValue(HasNoMarkersCaptionVisibleProperty, value);
		}

		public bool HasNoSequencesCaptionVisible
		{
			get => Convert.ToBoolean(GetValue(HasNoSequencesCaptionVisibleProperty));
			set => SetValue(HasNoSequencesCaptionVisibleProperty, value);
		}

		public ICommand TappedCommand
		{
			get => (ICommand)GetValue(TappedCommandProperty);
			set => SetValue(TappedCommandProperty, value);
		}

		public ICommand LongTappedCommand
		{
			get => (ICommand)GetValue(LongTappedCommandProperty);
			set => SetValue(LongTappedCommandProperty, value);
		}

		public ICommand SequencesTabTappedCommand
		{
			get => (ICommand)GetValue(SequencesTabTappedCommandProperty);
			set => SetValue(SequencesTabTappedCommandProperty, value);
		}

		public ICommand MarkersTabTappedCommand
		{
			get => (ICommand)GetValue(MarkersTabTappedCommandProperty);
			set => SetValue(MarkersTabTappedCommandProperty, value);
		}

		public ICommand DetailsRowTappedCommand
		{
			get => (ICommand)GetValue(DetailsRowTappedCommandProperty);
			set => SetValue(DetailsRowTappedCommandProperty, value);
		}

		public ICommand EditAudioTrackMetronomeSettingsTappedCommand
		{
			get => (ICommand)GetValue(EditAudioTrackMetronomeSettingsTappedCommandProperty);
			set => SetValue(EditAudioTrackMetronomeSettingsTappedCommandProperty, value);
		}

		public ExpandableMetronomeHeader()
		{
			InitializeComponent();

			// Binding LayoutRoot to the control itself lets the XAML inside it bind to these
			// properties instead of to an inherited binding context.
			LayoutRoot.BindingContext = this;

			_initialHeight = UninitializedViewHeight;
		}

		/// <summary>
		/// Because this override is async void, its caller does not wait for the height animation,
		/// and exceptions from it cannot be caught there; only IsExpanded changes reach the await.
		/// </summary>
		protected override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			if (propertyName == IsExpandedProperty.PropertyName)
			{
				if (IsExpanded)
				{
					// RaiseChild moves the entry and the button to the top of LayoutRoot's
					// z-order, so the expanded content does not draw over them.
					Device.BeginInvokeOnMainThread(() =>
					{
						LayoutRoot.RaiseChild(EntryMetronomeName);
						LayoutRoot.RaiseChild(BtnEditAudioTrackMetronome);
					});
				}

				await AnimateLayoutRootHeight(IsExpanded);
			}

			// A change of the details type or of either details collection calls the same
			// template refresh.
			if (propertyName == MetronomeHeaderDetailsTypeProperty.PropertyName
				|| propertyName == MetronomeSequenceDetailsProperty.PropertyName
				|| propertyName == MetronomeMarkerDetailsProperty.PropertyName)
			{
				RefreshListViewDataTemplate();
			}

			if (propertyName == BackgroundColorProperty.PropertyName)
			{
				Device.BeginInvokeOnMainThread(() => LayoutRoot.BackgroundColor = BackgroundColor);
			}

			if (propertyName == IsMarkedForSelectionProperty.PropertyName)
			{
				// Marked rows use SelectedBackgroundColor, and unmarking restores BackgroundColor.
				Device.BeginInvokeOnMainThread(() =>
					LayoutRoot.BackgroundColor = IsMarkedForSelection ? SelectedBackgroundColor : BackgroundColor);
			}
		}

		private void RefreshListViewDataTemplate()
		{
			// Every value other than Sequences falls through to the marker template and
			// collection.
			if(MetronomeHeaderDetailsType == MetronomeHeaderDetailsType.Sequences)
			{
				LvDetails.ItemTemplate = MetronomeSequenceItemTemplate;
				LvDetails.ItemsSource = MetronomeSequenceDetails;
			}
			else
			{
				LvDetails.ItemTemplate = MetronomeMarkerItemTemplate;
				LvDetails.ItemsSource = MetronomeMarkerDetails;
			}
		}

		private async Task AnimateLayoutRootHeight(bool isExpanded)
		{
			//we need to save the initial height value
			if (_initialHeight == UninitializedViewHeight && isExpanded)
			{
				// This is read before HeightRequest is raised, so it holds the collapsed height;
				// collapses do not overwrite it.
				_initialHeight = LayoutRoot.Height;
			}
			
			var l_expandedHeight = GetExpandedLayoutHeightBasedOnRuntimeDevice();

			var targetHeight = isExpanded ? l_expandedHeight : _initialHeight;

			// On expand, the request is raised before the animation, and on collapse it is lowered
			// only afterwards, so the requested height is never below the bounds being animated.
			if (isExpanded)
			{
				await Device.InvokeOnMainThreadAsync(() => LayoutRoot.HeightRequest = targetHeight);
			}

			// Animates only the height, over 300 ms with CubicInOut, keeping the current X, Y and
			// width.
			await LayoutRoot.LayoutTo(new Rectangle(LayoutRoot.Bounds.X, LayoutRoot.Bounds.Y, LayoutRoot.Bounds.Width, targetHeight), 300, Easing.CubicInOut);

			// Fixing HeightRequest at the target keeps the next layout pass from undoing the
			// animation; for example, on a phone a 60-high row grows to 280 and later returns to
			// 60.
			await Device.InvokeOnMainThreadAsync(() => LayoutRoot.HeightRequest = targetHeight);
		}

		private int GetExpandedLayoutHeightBasedOnRuntimeDevice()
		{
			// Device.Idiom picks the expanded height: phone 280, tablet 380, desktop 480.
			switch (Device.Idiom)
			{
				case TargetIdiom.Phone:
					{
						return ExpandedLayoutHeightPhones;
					}
				case TargetIdiom.Tablet:
					{
						return ExpandedLayoutHeightTablets;

					}
				case TargetIdiom.Desktop:
					{
						return ExpandedLayoutHeightDesktops;
					}
				default:
					// Any other idiom, such as TV or Watch, uses the tablet height of 380.
					return ExpandedLayoutHeightTablets;
			}
		}
	}
}
