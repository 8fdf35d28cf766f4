/*
 * Builds the row template for the LvMetronomes list. Each row shows a metronome name and then
 * either a sequence count or an audio-track caption. Which of those two shows depends on
 * IsAudioTrackMetronome, used directly for one label and through the boolNegator converter for the
 * other. On iOS the labels sit in a two-row grid over a bound BoxView. Android and WinPhone use a
 * plain stacked layout that binds its own background. The FontAccentedWhite and FontWhite colours
 * must exist in application resources, and boolNegator must exist in page or application
 * resources.
 */
using Welrazo.MarkupExtensions;
using Welrazo.Models;
using FormsHelper.Controls;
using Shared.CustomRenderers.Effects;
using Xamarin.Forms;
using PlaylistItem = Welrazo.ViewModels.PlaylistEditing.MetronomeListGroupViewModel;

namespace Welrazo.ApplicationPages.Playlists
{
	public partial class AddEditPlaylistPage
	{
		private void InitUi()
		{
			LvMetronomes.ItemTemplate = new DataTemplate(() =>
			{
				var viewCell = new AnimatedViewCell();
				// The converter is looked up once per cell and shared by every layout built for
				// it.
				var boolNegator = GetBoolNegator();

				var grdTwoRow = new Grid
				{
					RowDefinitions =
					{
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
						new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
					}
				};

				var colorView = new BoxView();
				colorView.SetBinding(BoxView.ColorProperty, nameof(PlaylistItem.ListRowBackgroundColor));
				// Spanning both rows lets the colour fill the whole grid behind the labels.
				Grid.SetRowSpan(colorView, 2);
				grdTwoRow.Children.Add(colorView);

				var lblMetronome = CreateMetronomeLabel();
				Grid.SetRow(lblMetronome, 0);
				grdTwoRow.Children.Add(lblMetronome);

				// The count label and the audio label share row 1, and their visibility bindings
				// are opposite, so only one is shown.
				var tbCount = CreateSequencesCountLabel(boolNegator);
				Grid.SetRow(tbCount, 1);
				grdTwoRow.Children.Add(tbCount);

				var lblAudioTrack = CreateAudioTrackLabel();
				Grid.SetRow(lblAudioTrack, 1);
				grdTwoRow.Children.Add(lblAudioTrack);

				// False because on iOS the grid's BoxView paints the background instead of the
				// layout.
				var iosLayout = CreateRowLayout(false);
				iosLayout.Children.Add(grdTwoRow);

				// Both stacked layouts are built here, and the implicit conversion picks the one
				// for the running platform.
				viewCell.View = new OnPlatform<View>
				{
					Android = CreateStackedRowLayout(boolNegator),
					iOS = iosLayout,
					WinPhone = CreateStackedRowLayout(boolNegator)
				};

				return viewCell;
			});
		}

		private IValueConverter GetBoolNegator()
		{
			// A page-level converter wins; the null check covers a page with no resource
			// dictionary.
			if (Resources != null && Resources.TryGetValue("boolNegator", out var pageConverter))
				return (IValueConverter)pageConverter;

			return (IValueConverter)Application.Current.Resources["boolNegator"];
		}

		private static StackLayout CreateRowLayout(bool bindBackground)
		{
			var frmMainLayout = new StackLayout
			{
				Padding = new Thickness(3, 3, 3, 3),
				Margin = new Thickness(0, 1, 0, 1)
			};

			if (bindBackground)
				frmMainLayout.SetBinding(VisualElement.BackgroundColorProperty, nameof(PlaylistItem.ListRowBackgroundColor));

			// Sets the attached corner radius of 15 on every row layout.
			frmMainLayout.SetValue(RoundedCornersEffect.CornerRadiusProperty, 15);
			return frmMainLayout;
		}

		private static StackLayout CreateStackedRowLayout(IValueConverter boolNegator)
		{
			var frmMainLayout = CreateRowLayout(true);
			frmMainLayout.Children.Add(CreateMetronomeLabel());
			frmMainLayout.Children.Add(CreateSequencesCountLabel(boolNegator));
			frmMainLayout.Children.Add(CreateAudioTrackLabel());
			return frmMainLayout;
		}

		private static Label CreateMetronomeLabel()
		{
			var lblMetronome = new Label
			{
				FontAttributes = FontAttributes.Bold,
				TextColor = (Color) Application.Current.Resources["FontAccentedWhite"],
				Margin = new Thickness(6,0,0,0)
			};
			lblMetronome.SetBinding(Label.TextProperty, nameof(PlaylistItem.MetronomeName), BindingMode.TwoWay);
			return lblMetronome;
		}

		private static Label CreateSequencesCountLabel(IValueConverter boolNegator)
		{
			var tbCount = new Label
			{
				TextColor = (Color)Application.Current.Resources["FontWhite"],
				Margin = new Thickness(6, 0, 0, 0)
			};
			// The translated string is used as the format for the count.
			tbCount.SetBinding(Label.TextProperty, nameof(PlaylistItem.MetronomeSequencesCount), BindingMode.TwoWay, stringFormat: TranslateExtension.GetValue("TbMetronomesCount"));
			tbCount.SetBinding(VisualElement.IsVisibleProperty, nameof(PlaylistItem.IsAudioTrackMetronome), converter: boolNegator);
			return tbCount;
		}

		private static Label CreateAudioTrackLabel()
		{
			var lblAudioTrack = new Label
			{
				Text = TranslateExtension.GetValue("AudioTrackMetronome"),
				TextColor = (Color)Application.Current.Resources["FontWhite"],
				Margin = new Thickness(6, 0, 0, 0)
			};
			// Visible only for audio-track metronomes.
			lblAudioTrack.SetBinding(VisualElement.IsVisibleProperty, nameof(PlaylistItem.IsAudioTrackMetronome));
			return lblAudioTrack;
		}
	}
}
