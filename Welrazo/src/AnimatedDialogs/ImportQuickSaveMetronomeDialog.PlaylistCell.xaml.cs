/*
 * Builds, in code, the list cell that shows one playlist in this import dialog: a grid with a name
 * label above a track-count label, both bound to paths on the cell's binding context.
 * CreatePlaylistCell asks CreatePlaylistRowGrid for one grid per platform, passing true for
 * Android and WinPhone and false for iOS. On iOS the row colour comes from a BoxView behind the
 * labels instead of the grid's own background. CreatePlaylistLabel reads text colour and font size
 * from resources by key.
 */
namespace Welrazo.AnimatedDialogs
{
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    using FormsHelper;
    using FormsHelper.Controls;
    using FormsHelper.Converters;
    using Welrazo.ViewModels.FileImportExport;
    using Welrazo.Helpers;
    using Shared.CustomRenderers.Effects;
    using Welrazo.MarkupExtensions;
    
    
    public partial class ImportQuickSaveMetronomeDialog : global::FormsHelper.Controls.AnimatedDialogBase {
        
        // Builds the list row for one playlist of type ImportQuickSaveMetronomePlaylistModel.
        private global::FormsHelper.Controls.AnimatedViewCell CreatePlaylistCell() {
            // All three grids are built here, though only the running platform's grid is shown.
            var rowView = new global::Xamarin.Forms.OnPlatform<global::Xamarin.Forms.View>();
            rowView.Android = CreatePlaylistRowGrid(true);
            rowView.iOS = CreatePlaylistRowGrid(false);
            rowView.WinPhone = CreatePlaylistRowGrid(true);
            
            var cell = new global::FormsHelper.Controls.AnimatedViewCell();
            ((global::Xamarin.Forms.ViewCell)cell).View = (global::Xamarin.Forms.View)rowView;
            return cell;
        }
        
        // With bindBackground the grid itself takes the row colour; otherwise a box behind the labels does.
        private global::Xamarin.Forms.Grid CreatePlaylistRowGrid(bool bindBackground) {
            var grid = new global::Xamarin.Forms.Grid();
            grid.Margin = new global::Xamarin.Forms.Thickness(0d, 3d, 0d, 3d);
            if (bindBackground) {
                grid.SetBinding(global::Xamarin.Forms.VisualElement.BackgroundColorProperty, "ListRowBackgroundColor");
            }
            // Two equal star rows split the height evenly: the name goes in row 0 and the count in
            // row 1.
            grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1d, global::Xamarin.Forms.GridUnitType.Star) });
            grid.RowDefinitions.Add(new global::Xamarin.Forms.RowDefinition { Height = new global::Xamarin.Forms.GridLength(1d, global::Xamarin.Forms.GridUnitType.Star) });
            
            if (!bindBackground) {
                var background = new global::Xamarin.Forms.BoxView();
                background.SetBinding(global::Xamarin.Forms.BoxView.ColorProperty, "ListRowBackgroundColor");
                // Spanning both rows makes the box fill the whole row. It is added before the
                // labels, so it is drawn beneath them.
                global::Xamarin.Forms.Grid.SetRowSpan(background, 2);
                grid.Children.Add(background);
            }
            
            // "Playlist.Name" binds through a nested property of the binding context.
            grid.Children.Add(CreatePlaylistLabel("Playlist.Name", "FontAccentedWhite", "LabelMediumFontSize", 0));
            grid.Children.Add(CreatePlaylistLabel("PlaylistTrackCountString", "FontWhite", "LabelSmallFontSize", 1));
            return grid;
        }
        
        private global::Xamarin.Forms.Label CreatePlaylistLabel(string textPath, string textColorKey, string fontSizeKey, int row) {
            var label = new global::Xamarin.Forms.Label();
            label.SetBinding(global::Xamarin.Forms.Label.TextProperty, textPath);
            // Tail truncation keeps each label on one line and cuts long text at the end.
            label.LineBreakMode = global::Xamarin.Forms.LineBreakMode.TailTruncation;
            // Both resource values are assigned once here, so later changes to those resources do
            // not reach an existing label.
            label.TextColor = FindResource<global::Xamarin.Forms.Color>(textColorKey);
            label.FontSize = FindResource<double>(fontSizeKey);
            global::Xamarin.Forms.Grid.SetRow(label, row);
            label.VerticalOptions = global::Xamarin.Forms.LayoutOptions.Center;
            return label;
        }
    }
}
