using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Xamarin.Forms;

using Welrazo.Enums;
using Welrazo.ViewModels.PlaylistEditor;

using static Shared.PlatformComponents.Logfile;

namespace Welrazo.CustomControls.PlaylistEditor
{
    public partial class ExpandableMetronomeHeader : ContentView
    {
        public static BindableProperty BackgroundColorProperty
          = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(ExpandableMetronomeHeader), Color.Transparent);

        public static BindableProperty SelectedBackgroundColorProperty
          = BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExpandableMetronomeHeader), Color.Transparent);

        public static readonly BindableProperty MetronomeNameProperty
          = BindableProperty.Create("MetronomeName", typeof(string), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty MetronomeSequencesCountProperty
          = BindableProperty.Create("MetronomeSequencesCount", typeof(int), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty MetronomeTypeProperty
          = BindableProperty.Create("MetronomeType", typeof(MetronomeType), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty IsExpandedProperty
          = BindableProperty.Create("IsExpanded", typeof(bool), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty IsReorderingProperty
          = BindableProperty.Create("IsReordering", typeof(bool), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty MetronomeSequenceDetailsProperty
          = BindableProperty.Create("MetronomeSequenceDetails", typeof(ObservableCollection<MetronomeSequenceViewModel>), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty MetronomeMarkerDetailsProperty
          = BindableProperty.Create("MetronomeMarkerDetails", typeof(ObservableCollection<MetronomeMarkerViewModel>), typeof(ExpandableMetronomeHeader), null);

        public static BindableProperty MetronomeSequenceItemTemplateProperty
          = BindableProperty.Create("MetronomeSequenceItemTemplate", typeof(DataTemplate), typeof(ExpandableMetronomeHeader), null);

        public static BindableProperty MetronomeMarkerItemTemplateProperty
          = BindableProperty.Create("MetronomeMarkerItemTemplate", typeof(DataTemplate), typeof(ExpandableMetronomeHeader), null);

        /// <summary>
        /// The details start on markers unless bound otherwise.
        /// </summary>
        public static BindableProperty MetronomeHeaderDetailsTypeProperty
          = BindableProperty.Create("MetronomeHeaderDetailsType", typeof(MetronomeHeaderDetailsType), typeof(ExpandableMetronomeHeader), MetronomeHeaderDetailsType.Markers);

        /// <summary>
        /// When this is false, LayoutRoot shows BackgroundColor. When it is true, LayoutRoot shows
        /// SelectedBackgroundColor.
        /// </summary>
        public static readonly BindableProperty IsMarkedForSelectionProperty
          = BindableProperty.Create("IsMarkedForSelection", typeof(bool), typeof(ExpandableMetronomeHeader), false);

        public static readonly BindableProperty IsSequencesButtonSelectedProperty
          = BindableProperty.Create("IsSequencesButtonSelected", typeof(bool), typeof(ExpandableMetronomeHeader), null);


        public static readonly BindableProperty IsMarkersButtonSelectedProperty
          = BindableProperty.Create("IsMarkersButtonSelected", typeof(bool), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty HasNoMarkersCaptionVisibleProperty
          = BindableProperty.Create("HasNoMarkersCaptionVisible", typeof(bool), typeof(ExpandableMetronomeHeader), false);
        public static readonly BindableProperty HasNoSequencesCaptionVisibleProperty
          = BindableProperty.Create("HasNoSequencesCaptionVisible", typeof(bool), typeof(ExpandableMetronomeHeader), false);

        public static BindableProperty TappedCommandProperty
          = BindableProperty.Create("TappedCommand", typeof(ICommand), typeof(ExpandableMetronomeHeader), null);

        public static BindableProperty LongTappedCommandProperty
          = BindableProperty.Create("LongTappedCommand", typeof(ICommand), typeof(ExpandableMetronomeHeader), null);

        public static BindableProperty SequencesTabTappedCommandProperty
          = BindableProperty.Create("SequencesTabTappedCommand", typeof(ICommand), typeof(ExpandableMetronomeHeader), null);

        public static BindableProperty MarkersTabTappedCommandProperty
          = BindableProperty.Create("MarkersTabTappedCommand", typeof(ICommand), typeof(ExpandableMetronomeHeader), null);

        public static BindableProperty DetailsRowTappedCommandProperty
          = BindableProperty.Create("DetailsRowTappedCommand", typeof(ICommand), typeof(ExpandableMetronomeHeader), null);

        public static BindableProperty EditAudioTrackMetronomeSettingsTappedCommandProperty
          = BindableProperty.Create("EditAudioTrackMetronomeSettingsTappedCommand", typeof(ICommand), typeof(ExpandableMetronomeHeader), null);

        /// <summary>
        /// Async so the height animation can be awaited. The caller does not wait, so this method
        /// returns to it before the animation ends.
        /// </summary>
        async protected override void OnPropertyChanged(string propertyName = null)
        {
            // The base call comes first, so listeners are notified before any layout work here.
            base.OnPropertyChanged(propertyName);

            if (propertyName == "IsExpanded") {
                if (IsExpanded) {
                    // The z-order change is queued to the main thread so it runs on the UI thread
                    // whichever thread raised the change. Only expanding raises the edit controls;
                    // collapsing leaves the order as it is.
                    Device.BeginInvokeOnMainThread(() => {
                        LayoutRoot.RaiseChild(EntryMetronomeName);
                        // Raised last, so the button ends above the name entry.
                        LayoutRoot.RaiseChild(BtnEditAudioTrackMetronome);
                    });
                }

                // This runs both when opening and when shutting; the flag picks the direction.
                await AnimateLayoutRootHeight(IsExpanded);
            }

            // A change to either details collection calls the same template refresh.
            if (propertyName == "MetronomeSequenceDetails")
                RefreshListViewDataTemplate();

            if (propertyName == "MetronomeMarkerDetails")
                RefreshListViewDataTemplate();

            // The colour is copied onto LayoutRoot on the main thread, because LayoutRoot supplies
            // the visible fill.
            if (propertyName == "BackgroundColor") {
                Device.BeginInvokeOnMainThread(() => {
                    LayoutRoot.BackgroundColor = BackgroundColor;
                });
            }

            // The colour is chosen when the queued action runs, not when the change is raised, so
            // it reads the current values of both colour properties.
            if (propertyName == "IsMarkedForSelection") {
                Device.BeginInvokeOnMainThread(() => {
                    if (IsMarkedForSelection)
                        LayoutRoot.BackgroundColor = SelectedBackgroundColor;
                    else
                        LayoutRoot.BackgroundColor = BackgroundColor;
                });
            }
        }
    }
}
