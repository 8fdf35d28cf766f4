/*
 * Builds the dialog in code: a title, a playlist list that gives way to a notice when HasRecords
 * is false, a name entry shown only while quick-saving, and Cancel/Ok buttons that both close the
 * dialog.
 */
using Welrazo.MarkupExtensions;
using Welrazo.ViewModels;
using Welrazo.ViewModels.FileImportExport;
using FormsHelper.Controls;
using FormsHelper.Converters;
using Shared.CustomRenderers;
using Shared.CustomRenderers.Effects;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
	public partial class ImportQuickSaveMetronomeDialog : AnimatedDialogBase
	{
		private Entry EntryMetronomeName;

		private void InitializeComponent()
		{
			Resources = new ResourceDictionary();
			Resources.Add("boolNegator", new NegateBooleanConverter());

			var dialogFrame = new Frame
			{
				Padding = new Thickness(12d, 12d, 12d, 12d),
				VerticalOptions = LayoutOptions.Center,
				BackgroundColor = FindResource<Color>("MetronomeBackground"),
				CornerRadius = 16f,
				BorderColor = FindResource<Color>("MetronomeDarkerSecond"),
				HeightRequest = 580d
			};

			var rootGrid = new Grid();
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
			rootGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			rootGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

			var contentGrid = new Grid { RowSpacing = 0d };
			Grid.SetRow(contentGrid, 0);
			Grid.SetColumnSpan(contentGrid, 2);
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

			var titleLabel = new Label
			{
				FontSize = FindResource<double>("LabelLargeFontSize"),
				FontAttributes = FontAttributes.Bold,
				TextColor = FindResource<Color>("FontAccentedWhite"),
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(0d, -6d, 0d, 12d)
			};
			Grid.SetRow(titleLabel, 0);
			titleLabel.SetBinding(Label.TextProperty, new Binding("DialogTitle"));
			contentGrid.Children.Add(titleLabel);

			var playlistsGrid = new Grid
			{
				Padding = new Thickness(3d, 6d, 3d, 6d),
				Margin = new Thickness(0d, 0d, 0d, 6d),
				BackgroundColor = FindResource<Color>("MetronomeDarkerSecond")
			};
			Grid.SetRow(playlistsGrid, 1);
			playlistsGrid.SetValue(RoundedCornersEffect.CornerRadiusProperty, 16);
			playlistsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			playlistsGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

			var selectPlaylistLabel = new Label
			{
				Text = Translate("QuickSaveMetronomeSelectPlaylist"),
				FontSize = FindResource<double>("LabelMediumFontSize"),
				TextColor = FindResource<Color>("FontWhite"),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(6d, 3d, 3d, 3d)
			};
			Grid.SetRow(selectPlaylistLabel, 0);
			playlistsGrid.Children.Add(selectPlaylistLabel);

			var noPlaylistsFrame = new Frame
			{
				BackgroundColor = FindResource<Color>("ListRowBackground"),
				Margin = new Thickness(12d, 3d, 12d, 3d),
				Padding = new Thickness(6d, 6d, 6d, 6d),
				VerticalOptions = LayoutOptions.Start,
				CornerRadius = 16f
			};
			Grid.SetRow(noPlaylistsFrame, 1);
			noPlaylistsFrame.SetBinding(VisualElement.IsVisibleProperty, new Binding("HasRecords", converter: FindResource<IValueConverter>("boolNegator")));

			var noPlaylistsLabel = new Label
			{
				Text = Translate("NoCreatedPlaylists"),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.Start,
				TextColor = FindResource<Color>("FontAccentedWhite"),
				FontSize = FindResource<double>("LabelMediumFontSize")
			};
			noPlaylistsFrame.Content = noPlaylistsLabel;
			playlistsGrid.Children.Add(noPlaylistsFrame);

			var playlistsList = new BindableListView
			{
				Margin = new Thickness(6d, 3d, 12d, 3d),
				HasUnevenRows = true
			};
			Grid.SetRow(playlistsList, 1);
			playlistsList.SetBinding(ListView.ItemsSourceProperty, new Binding("Playlists"));
			playlistsList.SetValue(BindableListView.IsItemSelectableProperty, false);
			playlistsList.SetBinding(BindableListView.ItemClickedCommandProperty, new Binding("PlaylistTappedCommand"));
			playlistsList.ItemTemplate = new DataTemplate(CreatePlaylistCell);
			playlistsGrid.Children.Add(playlistsList);

			contentGrid.Children.Add(playlistsGrid);

			var metronomeNameLayout = new StackLayout
			{
				Padding = new Thickness(3d, 6d, 3d, 6d),
				Margin = new Thickness(0d, 12d, 0d, 6d),
				BackgroundColor = FindResource<Color>("MetronomeDarkerSecond")
			};
			metronomeNameLayout.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsQuickSavingMetronome"));
			Grid.SetRow(metronomeNameLayout, 2);
			metronomeNameLayout.SetValue(RoundedCornersEffect.CornerRadiusProperty, 16);

			var metronomeNameLabel = new Label
			{
				Text = Translate("QuickSaveMetronomeTypeMetronomeName"),
				FontSize = FindResource<double>("LabelMediumFontSize"),
				TextColor = FindResource<Color>("FontWhite"),
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.Center,
				Margin = new Thickness(6d, 3d, 3d, 3d)
			};
			metronomeNameLayout.Children.Add(metronomeNameLabel);

			EntryMetronomeName = new Entry
			{
				StyleId = "EntryMetronomeName",
				Placeholder = Translate("PlaceholderMetronomeName"),
				TextColor = FindResource<Color>("FontAccentedWhite"),
				BackgroundColor = Color.Transparent,
				FontSize = FindResource<double>("LabelMediumFontSize"),
				Keyboard = Keyboard.Text,
				Margin = new Thickness(6d, 3d, 12d, 3d)
			};
			EntryMetronomeName.SetBinding(Entry.TextProperty, new Binding("MetronomeName", BindingMode.TwoWay));
			EntryMetronomeName.Focused += BottomEntryFocused;
			EntryMetronomeName.Unfocused += BottomEntryUnfocused;
			metronomeNameLayout.Children.Add(EntryMetronomeName);

			contentGrid.Children.Add(metronomeNameLayout);

			var createPlaylistButton = new CircledButton
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				Margin = new Thickness(0d, 0d, -12d, -18d)
			};
			createPlaylistButton.SetValue(CircledButton.ImageNameProperty, "ic_fab_add");
			Grid.SetRow(createPlaylistButton, 1);
			createPlaylistButton.SetBinding(CircledButton.TappedCommandProperty, new Binding("CreatePlaylistCommand"));
			contentGrid.Children.Add(createPlaylistButton);

			rootGrid.Children.Add(contentGrid);

			var cancelButton = new QuickButton
			{
				Style = FindResource<Style>("NormalQuickButtonMenuStyle"),
				Margin = new Thickness(0d, 3d, 0d, 3d),
				Text = Translate("Cancel")
			};
			Grid.SetRow(cancelButton, 1);
			Grid.SetColumn(cancelButton, 0);
			cancelButton.SetValue(QuickButton.IsForceRestoreDefaultBackgroundColorEnabledProperty, true);
			cancelButton.Clicked += HideDialogClicked;
			rootGrid.Children.Add(cancelButton);

			var okButton = new QuickButton
			{
				Style = FindResource<Style>("NormalQuickButtonMenuStyle"),
				Margin = new Thickness(0d, 3d, 0d, 3d),
				Text = Translate("Ok")
			};
			Grid.SetRow(okButton, 1);
			Grid.SetColumn(okButton, 1);
			okButton.SetValue(QuickButton.IsForceRestoreDefaultBackgroundColorEnabledProperty, true);
			okButton.SetBinding(Button.CommandProperty, new Binding("SaveMetronomeCommand"));
			okButton.Clicked += HideDialogClicked;
			okButton.SetBinding(VisualElement.OpacityProperty, new Binding("OkButtonOpacity"));
			okButton.SetBinding(VisualElement.IsEnabledProperty, new Binding("IsFormCorrect"));
			rootGrid.Children.Add(okButton);

			dialogFrame.Content = rootGrid;
			Content = dialogFrame;
		}

		/// <summary>
		/// Checks the dialog's own resources first, then falls back to the application's; a missing
		/// application key or a value of another type throws.
		/// </summary>
		private T FindResource<T>(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out object localValue))
			{
				return (T)localValue;
			}
			return (T)Application.Current.Resources[key];
		}

		private static string Translate(string key)
		{
			// Resolves the localized text by calling the markup extension directly, with no
			// service provider.
			return (string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);
		}
	}
}
