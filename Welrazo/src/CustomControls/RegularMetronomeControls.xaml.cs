/*
 * Hosts the metronome's meter and tempo controls in one grid and keeps their values in sync.
 * GridRoot's binding context is this control, so anything in the grid binds to its properties. The
 * diode view sits in row 0. The tempo control and the time signature dialog are created lazily by
 * the Initialize methods, bound TwoWay to BeatsPerBar, BarBase and Tempo, and added to the grid on
 * the main thread. Each Initialize method raises its finished flag once its child is in place.
 * Size changes rearrange the button panel and children between landscape and portrait layouts, and
 * commands open or close the time signature dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Welrazo.Helpers;
using Welrazo.Views;
using FormsHelper.Mvvm;
using Shared.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RegularMetronomeControls : ContentView
	{
		#region Constants
		private const int LayoutHideMargin = 30;
		#endregion

		#region MetronomeState Bindable Properties
		/// <summary>
		/// Default is 8 beats, so the meter starts as "8 / 8" together with BarBase's default.
		/// </summary>
		public static readonly BindableProperty BeatsPerBarProperty = BindableProperty.Create("BeatsPerBar",
			typeof(int), typeof(MetronomeSequenceState),
			8, BindingMode.OneWay);

		public static readonly BindableProperty BarBaseProperty = BindableProperty.Create("BarBase",
			typeof(int), typeof(MetronomeSequenceState),
			8, BindingMode.OneWay);

		public static readonly BindableProperty TempoProperty = BindableProperty.Create("Tempo",
			typeof(int), typeof(MetronomeSequenceState),
			120, BindingMode.OneWay);

		public static readonly BindableProperty BeatPatternProperty = BindableProperty.Create("BeatPattern",
			typeof(string), typeof(MetronomeSequenceState),
			string.Empty, BindingMode.OneWay);

		public event EventHandler OnInitializationError;
		/// <summary>
		/// Reports false while the time signature control has not been created.
		/// </summary>
		public bool IsTimeSignatureDialogOpened => _layoutChangeTimeSignature?.IsOpened ?? false;

		public int BeatsPerBar
		{
			// Convert.ToInt32 accepts any numeric value stored under the property, not only a
			// boxed int.
			get => Convert.ToInt32(GetValue(BeatsPerBarProperty));
			set
			{
				SetValue(BeatsPerBarProperty, value);
				OnPropertyChanged(nameof(BeatsPerBar));
				OnPropertyChanged(nameof(MeterString));
			}
		}

		public int BarBase
		{
			get => Convert.ToInt32(GetValue(BarBaseProperty));
			set
			{
				SetValue(BarBaseProperty, value);
				OnPropertyChanged(nameof(BarBase));
				OnPropertyChanged(nameof(MeterString));
			}
		}
		public int Tempo
		{
			get => Convert.ToInt32(GetValue(TempoProperty));
			set
			{
				// Values that IsTempoInRange rejects are dropped with no change notification, and
				// the check lives only in this setter, so a direct SetValue on TempoProperty skips
				// it.
				if (StaticHelpers.IsTempoInRange(value))
				{
					SetValue(TempoProperty, value);
					OnPropertyChanged(nameof(Tempo));
				}
			}
		}
		public string BeatPattern
		{
			get => (string)GetValue(BeatPatternProperty);
			set
			{
				SetValue(BeatPatternProperty, value);
				OnPropertyChanged(nameof(BeatPattern));
			}
		}
		#endregion

		#region Bounded Properties
		private bool _isTempoInitializationFinished;
		public bool IsTempoInitializationFinished
		{
			get => _isTempoInitializationFinished;
			set
			{
				_isTempoInitializationFinished = value;
				OnPropertyChanged();
			}
		}

		private bool _isTimeSignatureInitializationFinished;
		public bool IsTimeSignatureInitializationFinished
		{
			get => _isTimeSignatureInitializationFinished;
			set
			{
				_isTimeSignatureInitializationFinished = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// For example, BeatsPerBar 7 and BarBase 8 give "7 / 8".
		/// </summary>
		public string MeterString => $"{BeatsPerBar} / {BarBase}";

		public ICommand OpenChangeTimeSignatureCommand { get; set; }
		public ICommand HideChangeMenuCommand { get; set; }
		#endregion

		#region InnerProps
		private Metronomes.RegularMetronomeTempoControl _layoutChangeTempo;
		private RegularMetronomeTimeSignatureControl _layoutChangeTimeSignature;
		#endregion

		public RegularMetronomeControls()
		{
			InitializeComponent();
			OpenChangeTimeSignatureCommand = new DelegateCommand(OpenTimeSignatureDialog);
			HideChangeMenuCommand = new DelegateCommand(HideTimeSignatureDialog);

			IsTempoInitializationFinished = false;
			IsTimeSignatureInitializationFinished = false;

			// Children added later inherit this binding context, which is what lets their "Tempo",
			// "BeatsPerBar" and "HideChangeMenuCommand" binding paths resolve against this
			// control.
			GridRoot.BindingContext = this;
			PropertyChanged += RegularMetronomeControls_PropertyChanged;
		}

		public void InitializeTempoControl()
		{
			// The field is assigned synchronously, so a second call before the queued add has run
			// still finds it set and does nothing.
			if (_layoutChangeTempo == null)
			{
				_layoutChangeTempo = new Metronomes.RegularMetronomeTempoControl();
				_layoutChangeTempo.SetBinding(Metronomes.RegularMetronomeTempoControl.TempoProperty, "Tempo", BindingMode.TwoWay);
				Device.BeginInvokeOnMainThread(() =>
				{
					if(_layoutChangeTempo != null)
					{
						GridRoot.Children.Add(_layoutChangeTempo);
						// The flag is raised only after the control is in the grid, so bindings on
						// it can treat true as "tempo control present".
						IsTempoInitializationFinished = true;
						Grid.SetRow(_layoutChangeTempo, 1);
					}
				});
			}
		}

		public void InitializeTimeSignatureControl()
		{
			// The two branches differ in that iOS also sizes RowForButton and reports failures
			// through OnInitializationError.
			if (Device.RuntimePlatform != "iOS")
			{
				if (_layoutChangeTimeSignature == null)
				{
					_layoutChangeTimeSignature = new RegularMetronomeTimeSignatureControl();
					_layoutChangeTimeSignature.IsCloseButtonVisible = true;
					_layoutChangeTimeSignature.BackgroundColor = (Color)Application.Current.Resources["MetronomeDarkerFirst"];
					_layoutChangeTimeSignature.SetBinding(RegularMetronomeTimeSignatureControl.BeatsPerBarProperty, "BeatsPerBar", BindingMode.TwoWay);
					_layoutChangeTimeSignature.SetBinding(RegularMetronomeTimeSignatureControl.BarBaseProperty, "BarBase", BindingMode.TwoWay);
					_layoutChangeTimeSignature.SetBinding(RegularMetronomeTimeSignatureControl.HideChangeMenuCommandProperty, "HideChangeMenuCommand");
					Device.BeginInvokeOnMainThread(() =>
					{
						if (_layoutChangeTimeSignature != null)
						{
							GridRoot.Children.Add(_layoutChangeTimeSignature);
							Grid.SetRow(_layoutChangeTimeSignature, 1);
							Grid.SetRowSpan(_layoutChangeTimeSignature, 2);
							// The dialog covers rows 1 and 2 across both columns, overlaying the
							// tempo control and button panel.
							Grid.SetColumnSpan(_layoutChangeTimeSignature, 2);
							IsTimeSignatureInitializationFinished = true;
						}
					});
				}
			}
			else
			{
				if (_layoutChangeTimeSignature == null)
				{
					_layoutChangeTimeSignature = new RegularMetronomeTimeSignatureControl();
					_layoutChangeTimeSignature.IsCloseButtonVisible = true;
					_layoutChangeTimeSignature.BackgroundColor = (Color)Application.Current.Resources["MetronomeDarkerFirst"];
					_layoutChangeTimeSignature.SetBinding(RegularMetronomeTimeSignatureControl.BeatsPerBarProperty, "BeatsPerBar", BindingMode.TwoWay);
					_layoutChangeTimeSignature.SetBinding(RegularMetronomeTimeSignatureControl.BarBaseProperty, "BarBase", BindingMode.TwoWay);
					_layoutChangeTimeSignature.SetBinding(RegularMetronomeTimeSignatureControl.HideChangeMenuCommandProperty, "HideChangeMenuCommand");
					Device.BeginInvokeOnMainThread(() =>
					{
						if (_layoutChangeTimeSignature != null)
						{
							try
							{
								GridRoot.Children.Add(_layoutChangeTimeSignature);
								// The button row gets 50 units on phones and 70 on other idioms,
								// the same values the portrait layout restores.
								RowForButton.Height = (Device.Idiom == TargetIdiom.Phone ? new GridLength(50) : new GridLength(70));
								Grid.SetRow(_layoutChangeTimeSignature, 1);
								Grid.SetRowSpan(_layoutChangeTimeSignature, 2);
								Grid.SetColumnSpan(_layoutChangeTimeSignature, 2);
								IsTimeSignatureInitializationFinished = true;
							}
							catch (Exception)
							{
								// The event carries null event args, and
								// IsTimeSignatureInitializationFinished stays false.
								OnInitializationError?.Invoke(this, null);
							}
						}
					});
				}
			}
		}

		public void AddMetronomeDiodesViewToLayout(MetronomeDiodesView metronomeDiodesView)
		{
			if (metronomeDiodesView != null)
			{
				Device.BeginInvokeOnMainThread(() =>
				{
					if (metronomeDiodesView != null)
					{
						// The diode view takes row 0 across both columns, above the tempo row.
						GridRoot.Children.Add(metronomeDiodesView);
						Grid.SetRow(metronomeDiodesView, 0);
						Grid.SetColumnSpan(metronomeDiodesView, 2);
					}
				});
			}
		}

		public void RemoveMetronomeDiodeView(MetronomeDiodesView metronomeDiodesView)
		{
			// Queued like the add, so an add still pending for the same view runs first.
			Device.BeginInvokeOnMainThread(() =>
			{
				// The view is disposed before it is taken out of the grid.
				metronomeDiodesView?.Dispose();
				if (metronomeDiodesView != null)
					GridRoot.Children.Remove(metronomeDiodesView);
			});
			metronomeDiodesView = null;
		}

		private void RegularMetronomeControls_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// Visibility changes fade the control in or out over 500 ms rather than switching
			// opacity at once.
			if (e.PropertyName == nameof(IsVisible))
			{
				if (IsVisible)
				{
					this.FadeTo(1, 500, Easing.SpringIn);
				}
				else
				{
					this.FadeTo(0, 500, Easing.SpringOut);
				}
			}

			// Changes that arrive through bindings set the bindable property without running the
			// CLR setter, so MeterString is refreshed here as well.
			if (e.PropertyName == nameof(BeatsPerBar))
			{
				OnPropertyChanged(nameof(MeterString));
			}

			if (e.PropertyName == nameof(BarBase))
			{
				OnPropertyChanged(nameof(MeterString));
			}
		}

		private async void OpenTimeSignatureDialog(object obj)
		{
			// Does nothing until InitializeTimeSignatureControl has created the dialog.
			if (_layoutChangeTimeSignature != null)
				await _layoutChangeTimeSignature.OpenDialog();
		}

		/// <summary>
		/// Command entry point; it forwards to the awaitable overload below.
		/// </summary>
		private async void HideTimeSignatureDialog(object obj)
		{
			await HideTimeSignatureDialog();
		}

		/// <summary>
		/// Callers that need the dialog closed before continuing can await this directly.
		/// </summary>
		public async System.Threading.Tasks.Task HideTimeSignatureDialog()
		{
			if (_layoutChangeTimeSignature != null)
				await _layoutChangeTimeSignature.CloseDialog();
		}

		private void ContentView_SizeChanged(object sender, EventArgs e)
		{
			// Skips the size events raised before the control has been measured.
			if (Width > 0 && Height > 0)
			{
				// Orientation is judged from the parent's size; if the parent is not a View, the
				// lifted comparison is false and the portrait layout is used.
				if ((Parent as View)?.Width > (Parent as View)?.Height)
				{
					if (Device.RuntimePlatform == "iOS")
					{
						// In landscape on iOS the dedicated button row collapses to zero because
						// the panel moves beside the tempo control.
						RowForButton.Height = 0;
					}
					// Landscape puts the button panel in row 1, column 1, and shrinks the tempo
					// control to column 0 so the two sit side by side.
					Grid.SetRow(BtnMeterPanel, 1);
					Grid.SetColumn(BtnMeterPanel, 1);
					Grid.SetColumnSpan(BtnMeterPanel, 1);

					if (_layoutChangeTempo != null)
					{
						Grid.SetRow(_layoutChangeTempo, 1);
						Grid.SetColumn(_layoutChangeTempo, 0);
						Grid.SetColumnSpan(_layoutChangeTempo, 1);
					}

					if (_layoutChangeTimeSignature != null)
					{
						_layoutChangeTimeSignature.SetRowCellsOrientation(StackOrientation.Horizontal);
					}
				}
				else
				{
					if (Device.RuntimePlatform == "iOS")
					{
						RowForButton.Height = (Device.Idiom == TargetIdiom.Phone ? new GridLength(50) : new GridLength(70));
					}
					// Portrait moves the button panel to row 2 across both columns and lets the
					// tempo control span the full width of row 1.
					Grid.SetRow(BtnMeterPanel, 2);
					Grid.SetColumn(BtnMeterPanel, 0);
					Grid.SetColumnSpan(BtnMeterPanel, 2);

					if (_layoutChangeTempo != null)
					{
						Grid.SetRow(_layoutChangeTempo, 1);
						Grid.SetColumn(_layoutChangeTempo, 0);
						Grid.SetColumnSpan(_layoutChangeTempo, 2);
					}

					if (_layoutChangeTimeSignature != null)
					{
						// Cells stack vertically in portrait and horizontally in landscape to fit
						// the available width.
						_layoutChangeTimeSignature.SetRowCellsOrientation(StackOrientation.Vertical);
					}
				}
			}
		}
	}
}
