/*
 * Builds the data template for the expandable metronome group headers in the playlist editor list.
 * Each header the template creates binds its text, state and tab commands to its own row item.
 * Reorder state and the tap and long-tap commands come from LvMetronomes instead. Colours are
 * looked up on the page first, then in the application's resources.
 */
using Welrazo.CustomControls.PlaylistEditor;
using Xamarin.Forms;

namespace Welrazo.ApplicationPages.Playlists
{
    public partial class PlaylistEditorPage : ContentPage
    {
        DataTemplate CreateExpandableMetronomeHeaderTemplate()
        {
            // The factory lambda runs once for every header the list creates. Each header
            // therefore gets its own control, and its sequence and marker row templates are built
            // afresh for it.
            return new DataTemplate(() =>
            {
                var metronomeHeader = new ExpandableMetronomeHeader
                {
                    BackgroundColor = (Color)FindStaticResource("ListRowBackground"),
                    SelectedBackgroundColor = (Color)FindStaticResource("Primary")
                };

                // Only the name binding is two-way, so edits made in the header are written back
                // to the item. The other item bindings keep each property's default mode.
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.MetronomeNameProperty, "MetronomeName", BindingMode.TwoWay);
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.MetronomeSequencesCountProperty, "MetronomeSequencesCount");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.MetronomeTypeProperty, "MetronomeType");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.IsExpandedProperty, "IsExpanded");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.MetronomeHeaderDetailsTypeProperty, "MetronomeHeaderDetailsType");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.MetronomeSequenceDetailsProperty, "MetronomeSequenceDetails");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.MetronomeMarkerDetailsProperty, "MetronomeMarkerDetails");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.IsSequencesButtonSelectedProperty, "IsSequencesButtonSelected");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.IsMarkersButtonSelectedProperty, "IsMarkersButtonSelected");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.HasNoMarkersCaptionVisibleProperty, "HasNoMarkersCaptionVisible");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.HasNoSequencesCaptionVisibleProperty, "HasNoSequencesCaptionVisible");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.IsMarkedForSelectionProperty, "IsMarkedForSelection");

                // These three bind to LvMetronomes, not to the row item. Reorder mode is read from
                // the list's binding context, while both tap commands are read from properties on
                // the list control itself. All headers therefore share one handler for each.
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.IsReorderingProperty,
                    new Binding("BindingContext.IsInReorderMode", source: LvMetronomes));
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.TappedCommandProperty,
                    new Binding("ItemTappedCommand", source: LvMetronomes));
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.LongTappedCommandProperty,
                    new Binding("ItemLongTappedCommand", source: LvMetronomes));

                // These commands come from the row item, so each metronome handles its own tab
                // switches, detail taps and settings edits.
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.SequencesTabTappedCommandProperty, "SequencesTabTappedCommand");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.MarkersTabTappedCommandProperty, "MarkersTabTappedCommand");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.DetailsRowTappedCommandProperty, "DetailsRowTappedCommand");
                metronomeHeader.SetBinding(ExpandableMetronomeHeader.EditAudioTrackMetronomeSettingsTappedCommandProperty, "EditAudioTrackMetronomeSettingsTappedCommand");

                // Set directly rather than bound, because the nested row layouts do not depend on
                // the item.
                metronomeHeader.SetValue(ExpandableMetronomeHeader.MetronomeSequenceItemTemplateProperty, CreateSequenceRowTemplate());
                metronomeHeader.SetValue(ExpandableMetronomeHeader.MetronomeMarkerItemTemplateProperty, CreateMarkerRowTemplate());

                return metronomeHeader;
            });
        }

        /// <summary>
        /// Page resources take priority. If the page has no dictionary or no entry for the key, the
        /// lookup falls back to the application's dictionary.
        /// </summary>
        object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
            { return value; }
            return Application.Current.Resources[key];
        }
    }
}
