/*
 * A Xamarin.Forms row view that exposes three one-way bindable properties for its XAML to show: a
 * position defaulting to 1, a name defaulting to empty, and a flag defaulting to false. It also
 * fades itself in or out whenever its visibility changes. The constructor loads the compiled XAML
 * first, then subscribes to its own PropertyChanged event, and that handler starts the animation.
 */
using System;
using System.ComponentModel;
using Welrazo.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.PlaylistEditor
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomeMarkerDetailsRow : ContentView
    {
        /// <summary>
        /// One-way by default, so bound values flow from the source into this view and not back.
        /// </summary>
        public static readonly BindableProperty MarkerPositionProperty = BindableProperty.Create(propertyName: nameof(MarkerPosition), returnType: typeof(int), declaringType: typeof(MetronomeMarkerDetailsRow), defaultValue: 1, defaultBindingMode: BindingMode.OneWay);
        public int MarkerPosition
        {
            // Convert.ToInt32 unboxes the stored value and yields 0 if that value is null.
            get => Convert.ToInt32(GetValue(MarkerPositionProperty));
            set
            {
                SetValue(MarkerPositionProperty, value);
                // Raises a second notification through the CLR setter; bindings that write through
                // SetValue directly skip this line.
                OnPropertyChanged(nameof(MarkerPosition));
            }
        }

        public static readonly BindableProperty MarkerNameProperty = BindableProperty.Create(propertyName: nameof(MarkerName), returnType: typeof(string), declaringType: typeof(MetronomeMarkerDetailsRow), defaultValue: string.Empty, defaultBindingMode: BindingMode.OneWay);
        public string MarkerName
        {
            get => (string)GetValue(MarkerNameProperty);
            set
            {
                SetValue(MarkerNameProperty, value);
                OnPropertyChanged(nameof(MarkerName));
            }
        }

        public static readonly BindableProperty IsMetronomeAudioTrackProperty = BindableProperty.Create(propertyName: nameof(IsMetronomeAudioTrack), returnType: typeof(bool), declaringType: typeof(MetronomeMarkerDetailsRow), defaultValue: false, defaultBindingMode: BindingMode.OneWay);
        public bool IsMetronomeAudioTrack
        {
            // Convert.ToBoolean yields false if the stored value is null.
            get => Convert.ToBoolean(GetValue(IsMetronomeAudioTrackProperty));
            set
            {
                SetValue(IsMetronomeAudioTrackProperty, value);
                OnPropertyChanged(nameof(IsMetronomeAudioTrack));
            }
        }

        public MetronomeMarkerDetailsRow()
		{
			InitializeComponent();
            // The handler also sees notifications for inherited properties such as IsVisible.
            PropertyChanged += MetronomeMarkerDetailsRow_PropertyChanged;
        }

        private void MetronomeMarkerDetailsRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only visibility changes animate; every other property name is ignored.
            if(e.PropertyName == nameof(IsVisible))
            {
                if (IsVisible)
                {
                    // Starts a 500 ms opacity animation to 1 without awaiting its Task, so the
                    // handler returns at once.
                    this.FadeTo(1, 500, Easing.SpringIn);
                }
                else
                {
                    this.FadeTo(0, 500, Easing.SpringOut);
                }
            }
        }
    }
}
