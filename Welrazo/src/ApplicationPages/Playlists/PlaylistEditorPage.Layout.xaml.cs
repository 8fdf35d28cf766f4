/*
 * Builds the playlist editor page in code: toolbar items, then a three-row grid holding the
 * playlist name entry, the metronome list and the bottom buttons, plus four edit dialogs spanning
 * all rows. Controls bind by property name to the binding context, and the shared negator flips
 * visibility for reorder mode.
 */
using Welrazo.AnimatedDialogs.PlaylistEditor;
using Welrazo.CustomControls.PlaylistEditor;
using Welrazo.Helpers;
using Welrazo.MarkupExtensions;
using Welrazo.ViewModels;
using FormsHelper.Controls;
using FormsHelper.Converters;
using Shared.CustomRenderers;
using Shared.CustomRenderers.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Playlists {
    public partial class PlaylistEditorPage : ContentPage {

        private Grid GridRoot;
        private EditMetronomeSequenceDialog DialogEditMetronomeSequence;
        private MetronomesListView LvMetronomes;
        private Grid GridBottomButtons;

        private void InitializeComponent() {
            var boolNegator = new NegateBooleanConverter();
            Resources = new ResourceDictionary { { "boolNegator", boolNegator } };

            BackgroundColor = GetStaticResource<Color>("MetronomeBackground");
            this.SetBinding(TitleProperty, "TitleCaption");
            Padding = new OnPlatform<Thickness> {
                iOS = new Thickness(0, 0, 0, 0),
                Android = new Thickness(0, 0),
                WinPhone = new Thickness(10, 0)
            };

            var reorderToolbarItem = new HideableToolbarItem {
                Order = ToolbarItemOrder.Primary,
                Icon = "ic_reorder.png"
            };
            reorderToolbarItem.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("IsInReorderMode", converter: boolNegator));
            reorderToolbarItem.SetBinding(MenuItem.CommandProperty, "SwitchReorderModeCommand");
            ToolbarItems.Add(reorderToolbarItem);

            var listModeToolbarItem = new HideableToolbarItem {
                Order = ToolbarItemOrder.Primary,
                Icon = "ic_hamburger_list.png"
            };
            listModeToolbarItem.SetBinding(HideableToolbarItem.IsVisibleProperty, "IsInReorderMode");
            listModeToolbarItem.SetBinding(MenuItem.CommandProperty, "SwitchReorderModeCommand");
            ToolbarItems.Add(listModeToolbarItem);

            var importToolbarItem = new HideableToolbarItem {
                Order = ToolbarItemOrder.Secondary,
                Text = Translate("ImportMetronome")
            };
            importToolbarItem.SetBinding(HideableToolbarItem.IsVisibleProperty, new Binding("IsRunningOnIOS", converter: boolNegator));
            importToolbarItem.SetBinding(MenuItem.CommandProperty, "ImportMetronomeCommand");
            ToolbarItems.Add(importToolbarItem);

            GridRoot = new Grid {
                StyleId = "GridRoot",
                Margin = new Thickness(0, 0, 0, 0),
                RowSpacing = 0
            };
            GridRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            GridRoot.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            GridRoot.RowDefinitions.Add(new RowDefinition { Height = new GridLength(80) });

            DialogEditMetronomeSequence = new EditMetronomeSequenceDialog { StyleId = "DialogEditMetronomeSequence" };
            Grid.SetRowSpan(DialogEditMetronomeSequence, 3);
            DialogEditMetronomeSequence.SetBinding(EditMetronomeSequenceDialog.MetronomeSequenceViewModelProperty, "OpenedMetronomeSequence");
            DialogEditMetronomeSequence.SetBinding(EditMetronomeSequenceDialog.OkTappedCommandProperty, "DialogOkTappedCommand");
            DialogEditMetronomeSequence.SetBinding(EditMetronomeSequenceDialog.CancelTappedCommandProperty, "DialogCancelTappedCommand");
            GridRoot.Children.Add(DialogEditMetronomeSequence);

            var markerDialog = new EditMetronomeMarkerDialog();
            Grid.SetRowSpan(markerDialog, 3);
            markerDialog.SetBinding(EditMetronomeMarkerDialog.MetronomeMarkerViewModelProperty, "OpenedMetronomeMarker");
            markerDialog.SetBinding(EditMetronomeMarkerDialog.OkTappedCommandProperty, "DialogOkTappedCommand");
            markerDialog.SetBinding(EditMetronomeMarkerDialog.CancelTappedCommandProperty, "DialogCancelTappedCommand");
            GridRoot.Children.Add(markerDialog);

            var audioTrackMetronomeDialog = new EditAudioTrackMetronomeDialog();
            Grid.SetRowSpan(audioTrackMetronomeDialog, 3);
            audioTrackMetronomeDialog.SetBinding(EditAudioTrackMetronomeDialog.AudioTrackMetronomeSettingsViewModelProperty, "OpenedAudioTrackMetronomeSettings");
            audioTrackMetronomeDialog.SetBinding(EditAudioTrackMetronomeDialog.OkTappedCommandProperty, "DialogOkTappedCommand");
            audioTrackMetronomeDialog.SetBinding(EditAudioTrackMetronomeDialog.CancelTappedCommandProperty, "DialogCancelTappedCommand");
            GridRoot.Children.Add(audioTrackMetronomeDialog);

            var framesOffsetDialog = new EditAudioTrackMetronomeFramesOffsetDialog();
            Grid.SetRowSpan(framesOffsetDialog, 3);
            framesOffsetDialog.SetBinding(EditAudioTrackMetronomeFramesOffsetDialog.AudioTrackMetronomeFramesOffsetViewModelProperty, "OpenedAudioTrackMetronomeFramesOffsetSettings");
            framesOffsetDialog.SetBinding(EditAudioTrackMetronomeFramesOffsetDialog.OkTappedCommandProperty, "DialogOkTappedCommand");
            GridRoot.Children.Add(framesOffsetDialog);

            var playlistNameLayout = new StackLayout {
                Margin = new Thickness(6, 5, 6, 0),
                Padding = new Thickness(6, 5, 6, 0),
                BackgroundColor = GetStaticResource<Color>("SecondaryText")
            };
            Grid.SetRow(playlistNameLayout, 0);
            playlistNameLayout.SetValue(RoundedCornersEffect.CornerRadiusProperty, 16);

            var playlistNameLabel = new Label {
                Text = Translate("LabelPlaylistName"),
                FontSize = GetStaticResource<double>("LabelMediumFontSize"),
                TextColor = GetStaticResource<Color>("FontAccentedWhite"),
                Margin = new Thickness(5, 0, 0, 0)
            };
            playlistNameLayout.Children.Add(playlistNameLabel);

            var playlistNameEntry = new Entry {
                Placeholder = Translate("PlaceholderPlaylistName"),
                BackgroundColor = Color.Transparent
            };
            playlistNameEntry.SetBinding(Entry.TextProperty, "PlaylistName", BindingMode.TwoWay);
            playlistNameEntry.TextColor = GetStaticResource<Color>("FontAccentedWhite");
            playlistNameEntry.FontSize = GetStaticResource<double>("LabelMediumFontSize");
            playlistNameLayout.Children.Add(playlistNameEntry);
            GridRoot.Children.Add(playlistNameLayout);

            var framedLabel = new FramedLabel {
                VerticalOptions = LayoutOptions.Start,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(6, 6, 6, 3)
            };
            Grid.SetRow(framedLabel, 1);
            framedLabel.SetValue(FramedLabel.CornerRadiusProperty, 16f);
            framedLabel.BackgroundColor = GetStaticResource<Color>("ListRowBackground");
            framedLabel.TextColor = GetStaticResource<Color>("FontAccentedWhite");
            framedLabel.FontSize = GetStaticResource<double>("LabelMediumFontSize");
            framedLabel.SetBinding(FramedLabel.TextProperty, "FramedLabelCaption");
            framedLabel.SetBinding(VisualElement.IsVisibleProperty, "IsFramedLabelVisible");
            GridRoot.Children.Add(framedLabel);

            LvMetronomes = new MetronomesListView {
                StyleId = "LvMetronomes",
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 6, 0, 3)
            };
            Grid.SetRow(LvMetronomes, 1);
            LvMetronomes.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(6, 6, 6, 6));
            LvMetronomes.SetBinding(MetronomesListView.ItemsSourceProperty, "Metronomes");
            LvMetronomes.SetBinding(MetronomesListView.SelectedItemProperty, "ExpandedMetronome");
            LvMetronomes.SetValue(MetronomesListView.IsAutoScrollingToSelectedItemEnabledProperty, true);
            LvMetronomes.SetBinding(MetronomesListView.IsInReorderingItemsModeProperty, "IsInReorderMode");
            LvMetronomes.SetBinding(MetronomesListView.ItemsRenderedCommandProperty, "ItemsRenderedCommand");
            LvMetronomes.SetBinding(MetronomesListView.ItemTappedCommandProperty, "MetronomeHeaderTappedCommand");
            LvMetronomes.SetBinding(MetronomesListView.ItemLongTappedCommandProperty, "MetronomeHeaderLongTappedCommand");
            LvMetronomes.SetBinding(MetronomesListView.ItemsReorderedCommandProperty, "ItemsReorderedCommand");
            LvMetronomes.SetValue(MetronomesListView.ItemTemplateProperty, CreateExpandableMetronomeHeaderTemplate());
            GridRoot.Children.Add(LvMetronomes);

            GridBottomButtons = new Grid { StyleId = "GridBottomButtons" };
            Grid.SetRow(GridBottomButtons, 2);
            GridBottomButtons.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsInReorderMode", converter: boolNegator));
            GridBottomButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            GridBottomButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            GridBottomButtons.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            var addAudioTrackButton = new CircledButton();
            Grid.SetColumn(addAudioTrackButton, 0);
            addAudioTrackButton.SetValue(CircledButton.ImageNameProperty, "ic_fab_music_note");
            addAudioTrackButton.SetBinding(CircledButton.TappedCommandProperty, "AddAudioTrackCommand");
            GridBottomButtons.Children.Add(addAudioTrackButton);

            var collapseAllButton = new QuickButton();
            Grid.SetColumn(collapseAllButton, 1);
            collapseAllButton.Style = GetStaticResource<Style>("DefaultQuickButtonStyle");
            collapseAllButton.Margin = new Thickness(3, 12, 3, 12);
            collapseAllButton.DefaultBackgroundColor = GetStaticResource<Color>("ListRowBackground");
            collapseAllButton.TextColor = GetStaticResource<Color>("FontWhite");
            collapseAllButton.FontSize = GetStaticResource<double>("LabelMediumFontSize");
            collapseAllButton.Text = Translate("CollapseAll");
            collapseAllButton.SetBinding(Button.CommandProperty, "CollapseAllCommand");
            GridBottomButtons.Children.Add(collapseAllButton);

            var addEntityButton = new CircledButton();
            Grid.SetColumn(addEntityButton, 2);
            addEntityButton.SetValue(CircledButton.ImageNameProperty, "ic_fab_add");
            addEntityButton.SetBinding(CircledButton.TappedCommandProperty, "AddEntityCommand");
            GridBottomButtons.Children.Add(addEntityButton);
            GridRoot.Children.Add(GridBottomButtons);

            Content = GridRoot;
        }

        /// <summary>
        /// The unchecked cast requires the application resource under this key to be of type T.
        /// </summary>
        private static T GetStaticResource<T>(string key) {
            return (T)Application.Current.Resources[key];
        }

        private static string Translate(string key) {
            return (string)((IMarkupExtension)new TranslateExtension { Key = key }).ProvideValue(null);
        }

    }

}
