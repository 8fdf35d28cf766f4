/*
 * Registers the bindable properties of the expandable metronome header so that XAML and bindings
 * can set its look, content, state and actions. Each field calls BindableProperty.Create with the
 * property's name, its value type, this control as owner, and a default value. None of the
 * registrations passes a property-changed callback, so a new value has an effect only through the
 * bindings or code that read it.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using Xamarin.Forms;

using Welrazo.Enums;
using Welrazo.ViewModels.PlaylistEditor;

namespace Welrazo.CustomControls.PlaylistEditor
{
    public partial class ExpandableMetronomeHeader : ContentView
    {
        /// <summary>
        /// Both colours default to Color.Transparent, so the header draws no background, selected
        /// or not, until a colour is set.
        /// </summary>
        public static BindableProperty BackgroundColorProperty
          = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(ExpandableMetronomeHeader), Color.Transparent);

        public static BindableProperty SelectedBackgroundColorProperty
          = BindableProperty.Create("SelectedBackgroundColor", typeof(Color), typeof(ExpandableMetronomeHeader), Color.Transparent);

        /// <summary>
        /// The name string given to Create is the name that bindings and styles use for the
        /// property, so renaming it changes how every binding to it is resolved.
        /// </summary>
        public static readonly BindableProperty MetronomeNameProperty
          = BindableProperty.Create("MetronomeName", typeof(string), typeof(ExpandableMetronomeHeader), null);

        /// <summary>
        /// The count, type and the true/false state properties below pass null as their default
        /// even though their types are value types, unlike the selection and caption flags further
        /// down, which give false explicitly.
        /// </summary>
        public static readonly BindableProperty MetronomeSequencesCountProperty
          = BindableProperty.Create("MetronomeSequencesCount", typeof(int), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty MetronomeTypeProperty
          = BindableProperty.Create("MetronomeType", typeof(MetronomeType), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty IsExpandedProperty
          = BindableProperty.Create("IsExpanded", typeof(bool), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty IsReorderingProperty
          = BindableProperty.Create("IsReordering", typeof(bool), typeof(ExpandableMetronomeHeader), null);

        /// <summary>
        /// Both collections default to null, so any template or code that reads them must cope with
        /// no collection being set.
        /// </summary>
        public static readonly BindableProperty MetronomeSequenceDetailsProperty
          = BindableProperty.Create("MetronomeSequenceDetails", typeof(ObservableCollection<MetronomeSequenceViewModel>), typeof(ExpandableMetronomeHeader), null);

        public static readonly BindableProperty MetronomeMarkerDetailsProperty
          = BindableProperty.Create("MetronomeMarkerDetails", typeof(ObservableCollection<MetronomeMarkerViewModel>), typeof(ExpandableMetronomeHeader), null);

        /// <summary>
        /// The item templates are DataTemplate values with no default, meaning no template is
        /// applied until one is bound or assigned.
        /// </summary>
        public static BindableProperty MetronomeSequenceItemTemplateProperty
          = BindableProperty.Create("MetronomeSequenceItemTemplate", typeof(DataTemplate), typeof(ExpandableMetronomeHeader), null);

        public static BindableProperty MetronomeMarkerItemTemplateProperty
          = BindableProperty.Create("MetronomeMarkerItemTemplate", typeof(DataTemplate), typeof(ExpandableMetronomeHeader), null);

        /// <summary>
        /// This is the only enum property with an explicit default, Markers, which stays in place
        /// until something else is set.
        /// </summary>
        public static BindableProperty MetronomeHeaderDetailsTypeProperty
          = BindableProperty.Create("MetronomeHeaderDetailsType", typeof(MetronomeHeaderDetailsType), typeof(ExpandableMetronomeHeader), MetronomeHeaderDetailsType.Markers);

        /// <summary>
        /// IsMarkedForSelection and the two empty-caption flags all start as false.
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

        /// <summary>
        /// All six commands default to null, so until a command is bound, the matching tap or tab
        /// action has no command to run.
        /// </summary>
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
    }
}
