/*
 * Tints a button while it is pressed and otherwise keeps its background on a resting colour chosen
 * from two bindable colours. A change to the default colour, the alternative colour or the flag
 * choosing between them rewrites BackgroundColor at once through OnPropertyChanged. The Pressed
 * handler saves the current background and paints the tap colour. The Released handler then paints
 * either that saved colour or the current resting colour, so the saved value is only meaningful
 * when press and release come in that order.
 */
using System;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    /// <summary>
    /// Button whose background rests at DefaultBackgroundColor (or AlternativeBackgroundColor while
    /// that is applied) and turns to a tap colour while pressed.
    /// </summary>
    public class QuickButton : Button
    {
        public static readonly BindableProperty DefaultBackgroundColorProperty =
            BindableProperty.Create(nameof(DefaultBackgroundColor), typeof(Color), typeof(QuickButton), Color.Default);

        public static readonly BindableProperty AlternativeBackgroundColorProperty =
            BindableProperty.Create(nameof(AlternativeBackgroundColor), typeof(Color), typeof(QuickButton), Color.Default);

        public static readonly BindableProperty IsAlternativeBackgroundColorAppliedProperty =
            BindableProperty.Create(nameof(IsAlternativeBackgroundColorApplied), typeof(bool), typeof(QuickButton), false);

        public static readonly BindableProperty TapBackgroundColorProperty =
            BindableProperty.Create(nameof(TapBackgroundColor), typeof(Color), typeof(QuickButton), Color.Default);

        /// <summary>
        /// Defaults to true, so unless changed the tap colour is derived from
        /// DefaultBackgroundColor and TapBackgroundColor is ignored.
        /// </summary>
        public static readonly BindableProperty IsUsingReverseDefaultBackgroundColorForTapProperty =
            BindableProperty.Create(nameof(IsUsingReverseDefaultBackgroundColorForTap), typeof(bool), typeof(QuickButton), true);

        /// <summary>
        /// Defaults to true; when false, pressing and releasing leave BackgroundColor untouched.
        /// </summary>
        public static readonly BindableProperty IsTapBackgroundColorOnClickChangeEnabledProperty =
            BindableProperty.Create(nameof(IsTapBackgroundColorOnClickChangeEnabled), typeof(bool), typeof(QuickButton), true);

        public static readonly BindableProperty IsForceRestoreDefaultBackgroundColorEnabledProperty =
            BindableProperty.Create(nameof(IsForceRestoreDefaultBackgroundColorEnabled), typeof(bool), typeof(QuickButton), false);

        /// <summary>
        /// Written on each press and read on the following release; holds the background as it was
        /// at that press, which may be the alternative colour.
        /// </summary>
        private Color _backgroundColorBeforeTap;

        public QuickButton()
        {
            Pressed += QuickButton_Pressed;
            Released += QuickButton_Released;
        }

        public Color DefaultBackgroundColor
        {
            get => (Color)GetValue(DefaultBackgroundColorProperty);
            set => SetValue(DefaultBackgroundColorProperty, value);
        }

        public Color AlternativeBackgroundColor
        {
            get => (Color)GetValue(AlternativeBackgroundColorProperty);
            set => SetValue(AlternativeBackgroundColorProperty, value);
        }

        public bool IsAlternativeBackgroundColorApplied
        {
            get => (bool)GetValue(IsAlternativeBackgroundColorAppliedProperty);
            set => SetValue(IsAlternativeBackgroundColorAppliedProperty, value);
        }

        /// <summary>
        /// Used only when IsUsingReverseDefaultBackgroundColorForTap is false; otherwise the tap
        /// colour is DefaultBackgroundColor with its red, green and blue inverted.
        /// </summary>
        public Color TapBackgroundColor
        {
            get => (Color)GetValue(TapBackgroundColorProperty);
            set => SetValue(TapBackgroundColorProperty, value);
        }

        public bool IsUsingReverseDefaultBackgroundColorForTap
        {
            get => (bool)GetValue(IsUsingReverseDefaultBackgroundColorForTapProperty);
            set => SetValue(IsUsingReverseDefaultBackgroundColorForTapProperty, value);
        }

        public bool IsTapBackgroundColorOnClickChangeEnabled
        {
            get => (bool)GetValue(IsTapBackgroundColorOnClickChangeEnabledProperty);
            set => SetValue(IsTapBackgroundColorOnClickChangeEnabledProperty, value);
        }

        /// <summary>
        /// When true, releasing restores the resting colour (default or alternative) instead of the
        /// colour the button had when pressed, so a command that toggles the alternative colour
        /// during the tap is not undone.
        /// </summary>
        public bool IsForceRestoreDefaultBackgroundColorEnabled
        {
            get => (bool)GetValue(IsForceRestoreDefaultBackgroundColorEnabledProperty);
            set => SetValue(IsForceRestoreDefaultBackgroundColorEnabledProperty, value);
        }

        /// <summary>
        /// The colour shown when not pressed; with IsAlternativeBackgroundColorApplied true it is
        /// AlternativeBackgroundColor, whatever DefaultBackgroundColor is.
        /// </summary>
        private Color RestingBackgroundColor => IsAlternativeBackgroundColorApplied ? AlternativeBackgroundColor : DefaultBackgroundColor;

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // SetValue reports the name given to BindableProperty.Create, which is the wrapper
            // property's nameof, so these comparisons catch the three colour properties; other
            // changes, BackgroundColor included, pass through without a reset.
            if (propertyName == nameof(DefaultBackgroundColor)
                || propertyName == nameof(AlternativeBackgroundColor)
                || propertyName == nameof(IsAlternativeBackgroundColorApplied))
            {
                BackgroundColor = RestingBackgroundColor;
            }
        }

        private void QuickButton_Pressed(object sender, EventArgs e)
        {
            if (IsTapBackgroundColorOnClickChangeEnabled)
            {
                _backgroundColorBeforeTap = BackgroundColor;

                // The inverse is based on DefaultBackgroundColor even while the alternative colour
                // is applied. Components run from 0 to 1, so (0.2, 0.6, 1.0) becomes (0.8, 0.4,
                // 0.0); alpha is kept.
                var defaultColor = DefaultBackgroundColor;
                BackgroundColor = IsUsingReverseDefaultBackgroundColorForTap
                    ? new Color(1 - defaultColor.R, 1 - defaultColor.G, 1 - defaultColor.B, defaultColor.A)
                    : TapBackgroundColor;
            }
        }

        private void QuickButton_Released(object sender, EventArgs e)
        {
            if (IsTapBackgroundColorOnClickChangeEnabled)
            {
                // Released follows Pressed, so _backgroundColorBeforeTap here is the value saved
                // by the matching press.
                BackgroundColor = IsForceRestoreDefaultBackgroundColorEnabled ? RestingBackgroundColor : _backgroundColorBeforeTap;
            }
        }
    }
}
