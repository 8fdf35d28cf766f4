/*
 * Shows a dialog for editing one metronome sequence; it opens when a sequence view model is set
 * and closes when the view model is cleared. While the dialog is open, a metronome is created from
 * the dependency resolver and its bar-loop event is handled here, so the play button previews
 * exactly one bar. Completed entries are clamped to minimum values. On Android, the dialog lifts
 * while its bottom entry has focus.
 */
using System;
using System.Windows.Input;
using Welrazo.CustomControls.Metronomes;
using Welrazo.CustomControls.PlaylistEditor;
using Welrazo.Helpers;
using Welrazo.ViewModels.PlaylistEditor;
using FormsHelper.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Device = Xamarin.Forms.Device;

namespace Welrazo.AnimatedDialogs.PlaylistEditor
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMetronomeSequenceDialog : AnimatedDialogBase
    {
		/// <summary>
		/// Created when the dialog opens and released when the view model is cleared, so it is null
		/// whenever no sequence is being edited.
		/// </summary>
		private Timing.IMetronome _metronome;

		public static readonly BindableProperty MetronomeSequenceViewModelProperty =
			BindableProperty.Create(nameof(MetronomeSequenceViewModel), typeof(MetronomeSequenceViewModel),
				typeof(EditMetronomeSequenceDialog),
				null, BindingMode.OneWay);

		public static readonly BindableProperty OkTappedCommandProperty =
			BindableProperty.Create(nameof(OkTappedCommand), typeof(ICommand),
				typeof(EditMetronomeSequenceDialog),
				null, BindingMode.OneWay);

		public static readonly BindableProperty CancelTappedCommandProperty =
			BindableProperty.Create(nameof(CancelTappedCommand), typeof(ICommand),
				typeof(EditMetronomeSequenceDialog),
				null, BindingMode.OneWay);

		public MetronomeSequenceViewModel MetronomeSequenceViewModel
		{
			get => (MetronomeSequenceViewModel) GetValue(MetronomeSequenceViewModelProperty);
			set => SetValue(MetronomeSequenceViewModelProperty, value);
		}

		public ICommand OkTappedCommand
		{
			get => (ICommand) GetValue(OkTappedCommandProperty);
			set => SetValue(OkTappedCommandProperty, value);
		}

		public ICommand CancelTappedCommand
		{
			get => (ICommand) GetValue(CancelTappedCommandProperty);
			set => SetValue(CancelTappedCommandProperty, value);
		}

		public EditMetronomeSequenceDialog() : base()
		{
			InitializeComponent();
			// Binds the root grid to the dialog itself, so XAML bindings reach these bindable
			// properties and entry handlers can find the dialog through the entry's
			// BindingContext.
			GridRoot.BindingContext = this;
		}

		protected override async void OnPropertyChanged(string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);

			// Setting this property drives the dialog. A non-null value prepares the metronome,
			// then opens. Null disposes the metronome, then closes.
			if (propertyName == nameof(MetronomeSequenceViewModel))
			{
				if (MetronomeSequenceViewModel != null)
				{
					InitializeMetronome();
					await OpenDialog();
				}
				else
				{
					DisposeMetronome();
					await CloseDialog();
				}
			}
		}

		private void InitializeMetronome()
		{
			// Prevents a repeated open from creating a second metronome and subscribing the
			// handler twice.
			if (_metronome == null)
			{
				_metronome = DependencyResolver.LocalGetMetronome();
				_metronome.OnBarLooped += Metronome_OnBarLooped;
			}
		}

		private void OnPlayOneBarButtonClicked(object sender, EventArgs e)
		{
			// The button toggles playback: a tap while the metronome is playing stops it.
			if (_metronome?.IsWorking == true)
			{
				_metronome?.StartStopMetronome();
				return;
			}

			if (MetronomeSequenceViewModel != null && _metronome != null && !_metronome.IsWorking)
			{
				// Copies the meter, tempo and pattern on every start, so edits made in the dialog
				// are heard.
				_metronome.MeterNumerator = MetronomeSequenceViewModel.MeterNumerator;
				_metronome.MeterDenominator = MetronomeSequenceViewModel.MeterDenominator;
				_metronome.Tempo = MetronomeSequenceViewModel.Tempo;
				_metronome.BeatPattern = MetronomeSequenceViewModel.BeatPattern;
				_metronome.StartStopMetronome();
			}
		}

		private void RepeatUntil_EntryCompleted(object sender, EventArgs e)
		{
			var entry = sender as Entry;

			var dialog = entry.BindingContext as EditMetronomeSequenceDialog;

			StaticHelpers.RemoveEntryDotsAndCommas(entry);

			if (dialog != null)
			{
				try
				{
					var value = Convert.ToInt32(entry.Text);

					// Keeps the target after the current bar. For example, BarNumber 4 and input 2
					// give 5. Non-numeric or overflowing text throws and is left as typed.
					var checkedValue = Math.Max(dialog.MetronomeSequenceViewModel.BarNumber + 1, value);

					entry.Text = checkedValue.ToString();
				}
				catch (Exception exception)
				{
					//ignored
				}
			}
		}

		private void LoopCount_EntryCompleted(object sender, EventArgs e)
		{
			var entry = sender as Entry;

			StaticHelpers.RemoveEntryDotsAndCommas(entry);

			try
			{
				var value = Convert.ToInt32(entry.Text);

				// Enforces at least one loop: an input of 0 or -3 becomes 1.
				var checkedValue = Math.Max(1, value);

				entry.Text = checkedValue.ToString();
			}
			catch (Exception exception)
			{
				//ignored
			}
		}

		private async void BottomEntryFocused(object sender, FocusEventArgs e)
		{
			if (IsOpened)
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					// On Android, moves the dialog up by half its height over 250 ms. The unfocus
					// handler moves it back to 0.
					await this.TranslateTo(this.TranslationX, -this.Height / 2, 250, Easing.CubicInOut);
				}
			}
		}

		private async void BottomEntryUnfocused(object sender, FocusEventArgs e)
		{
			if (IsOpened)
			{
				if (Device.RuntimePlatform == Device.Android)
				{
					await this.TranslateTo(this.TranslationX, 0, 250, Easing.CubicInOut);
				}
			}
		}

		private void Metronome_OnBarLooped(object sender, EventArgs e)
		{
			// Stopping at the first bar loop is what limits playback to a one-bar preview.
			if (_metronome.IsWorking)
			{
				_metronome.StartStopMetronome();
			}
		}

		private void DisposeMetronome()
		{
			if (_metronome != null)
			{
				// Unsubscribes before disposal, so the released metronome no longer calls back
				// into this dialog.
				_metronome.OnBarLooped -= Metronome_OnBarLooped;
				_metronome.Dispose();
				_metronome = null;
			}
		}

		/// <summary>
		/// Kept separate from DisposeMetronome, which does not touch the diodes view.
		/// </summary>
		public void DisposeMetronomeDiodesView()
		{
			MetronomeDiodes.Dispose();
		}
    }
}
