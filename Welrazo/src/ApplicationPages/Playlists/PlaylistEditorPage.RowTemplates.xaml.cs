/*
 * Builds the row templates for the playlist editor's list: one for metronome sequence entries and
 * one for marker entries. Each template factory makes a new AnimatedViewCell. Its view is a
 * rounded, left-indented detail row bound by property path to the item it shows. The cell also has
 * a destructive Remove context action bound to that item's DeleteCommand. Row background colour
 * comes from FindColorResource, which checks the page's resources before the application's.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.AnimatedDialogs;
using Welrazo.AnimatedDialogs.PlaylistEditor;
using Welrazo.Helpers;
using Welrazo.ViewModels;
using Welrazo.CustomControls.PlaylistEditor;
using FormsHelper;
using FormsHelper.Controls;
using Welrazo.MarkupExtensions;
using Shared.CustomRenderers.Effects;

namespace Welrazo.ApplicationPages.Playlists
{
    public partial class PlaylistEditorPage : ContentPage
    {
        public PlaylistEditorPage()
        {
            InitializeComponent();
        }

        private DataTemplate CreateSequenceRowTemplate()
        {
            // DataTemplate calls the factory once for each cell it creates, so every cell gets its
            // own row and menu item rather than sharing instances.
            return new DataTemplate(LoadSequenceRowCell);
        }

        private DataTemplate CreateMarkerRowTemplate()
        {
            return new DataTemplate(LoadMarkerRowCell);
        }

        private ViewCell LoadSequenceRowCell()
        {
            var cell = new AnimatedViewCell();
            cell.ContextActions.Add(CreateDeleteMenuItem());

            var row = new MetronomeSequenceDetailsRow
            {
                BackgroundColor = FindColorResource("SecondaryText"),
                Margin = new Thickness(18, 1, 0, 1),
                Padding = new Thickness(3)
            };
            row.SetValue(RoundedCornersEffect.CornerRadiusProperty, 16);
            // BarNumber is the one binding forced to TwoWay, so edits made in the row reach the
            // item; the others use each property's default mode.
            row.SetBinding(MetronomeSequenceDetailsRow.BarNumberProperty, "BarNumber", BindingMode.TwoWay);
            row.SetBinding(MetronomeSequenceDetailsRow.BeatsPerBarProperty, "MeterNumerator");
            row.SetBinding(MetronomeSequenceDetailsRow.BarBaseProperty, "MeterDenominator");
            row.SetBinding(MetronomeSequenceDetailsRow.TempoProperty, "Tempo");
            row.SetBinding(MetronomeSequenceDetailsRow.LoopsProperty, "LoopCount");

            cell.View = row;
            return cell;
        }

        private ViewCell LoadMarkerRowCell()
        {
            var cell = new AnimatedViewCell();
            cell.ContextActions.Add(CreateDeleteMenuItem());

            var row = new MetronomeMarkerDetailsRow
            {
                BackgroundColor = FindColorResource("SecondaryText"),
                Margin = new Thickness(18, 1, 0, 1),
                Padding = new Thickness(3)
            };
            row.SetValue(RoundedCornersEffect.CornerRadiusProperty, 16);
            row.SetBinding(MetronomeMarkerDetailsRow.MarkerPositionProperty, "MarkerPosition");
            row.SetBinding(MetronomeMarkerDetailsRow.MarkerNameProperty, "MarkerName");
            row.SetBinding(MetronomeMarkerDetailsRow.IsMetronomeAudioTrackProperty, "IsMetronomeAudioTrack");

            cell.View = row;
            return cell;
        }

        private MenuItem CreateDeleteMenuItem()
        {
            var deleteItem = new MenuItem
            {
                Icon = "ic_delete.png",
                Text = (string)((IMarkupExtension)new TranslateExtension { Key = "Remove" }).ProvideValue(null),
                IsDestructive = true
            };
            // The command is bound by path rather than captured, so it resolves against the cell's
            // binding context, which is the same item the row displays.
            deleteItem.SetBinding(MenuItem.CommandProperty, "DeleteCommand");
            return deleteItem;
        }

        private Color FindColorResource(string key)
        {
            // Page resources win over application resources with the same key; a missing key or a
            // non-Color value makes the fallback lookup or the cast throw instead of returning a
            // default.
            if (Resources != null && Resources.TryGetValue(key, out var pageValue))
            {
                return (Color)pageValue;
            }

            return (Color)Application.Current.Resources[key];
        }
    }
}
