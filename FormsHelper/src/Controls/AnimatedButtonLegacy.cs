/*
 * A Button subclass with the same tap animation, fade on visibility, and alternative-background
 * switching as AnimatedButton. It is driven by Button's own Clicked event and a PropertyChanged
 * handler rather than a gesture recognizer. Here the alternative color is written into
 * BackgroundColor itself. The color to restore is captured either at the first BackgroundColor
 * change or when the alternative is first applied, whichever comes first.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FormsHelper.Controls
{
    public class AnimatedButtonLegacy : Button
    {
        public static BindableProperty IsAlternativeBackgroundColorAppliedProperty = BindableProperty.Create("IsAlternativeBackgroundColorApplied", typeof(Boolean), typeof(AnimatedButton), false);
        public static BindableProperty AlternativeBackgroundColorProperty = BindableProperty.Create("AlternativeBackgroundColor", typeof(Color), typeof(AnimatedButton), Color.Transparent);

        private const int AnimationTime = 100;
        private volatile bool _isAnimating;
        private Color _startingBackgroundColor;
        private bool _isStartingColorStored;

        public bool IsAlternativeBackgroundColorApplied
        {
            get { return (bool)GetValue(IsAlternativeBackgroundColorAppliedProperty); }
            set { SetValue(IsAlternativeBackgroundColorAppliedProperty, value); }
        }

        public Color AlternativeBackgroundColor
        {
            get { return (Color)GetValue(AlternativeBackgroundColorProperty); }
            set { SetValue(AlternativeBackgroundColorProperty, value); }
        }

        /// <summary>
        /// A plain property rather than a bindable one; nothing in this class reads it.
        /// </summary>
        public bool HasShadow { get; set; }

        public AnimatedButtonLegacy()
        {
            _isAnimating = false;
            _isStartingColorStored = false;

            // The sender is this button, since the handler is attached to its own Clicked event;
            // overlapping clicks skip the animation while one runs.
            Clicked += async (sender, e) =>
            {
                if (_isAnimating == false)
                {
                    _isAnimating = true;
                    VisualElement btn = (VisualElement)sender;
                    await btn.ScaleTo(0.8, AnimationTime);
                    await btn.ScaleTo(1, AnimationTime);
                    _isAnimating = false;
                }
            };

            PropertyChanged += AnimatedButton_PropertyChanged;
        }

        private void AnimatedButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible")
            {
                if (IsVisible)
                {
                    this.FadeTo(1, 500, Easing.SpringIn);
                }
                else
                {
                    this.FadeTo(0, 500, Easing.SpringOut);
                }
            }

            if (e.PropertyName == "BackgroundColor" && _isStartingColorStored == false)
            {
                _startingBackgroundColor = BackgroundColor;
                _isStartingColorStored = true;
            }

            if (e.PropertyName == "IsAlternativeBackgroundColorApplied")
            {
                if (IsAlternativeBackgroundColorApplied)
                {
                    // Captures the current color before overwriting it, so turning the alternative
                    // off can restore it even if BackgroundColor was never changed before.
                    if (_isStartingColorStored == false)
                    {
                        _startingBackgroundColor = BackgroundColor;
                        _isStartingColorStored = true;
                    }
                    BackgroundColor = AlternativeBackgroundColor;
                }
                else
                {
                    // Restores the first BackgroundColor recorded. If none was ever set, this is
                    // the color held before the alternative was first applied.
                    BackgroundColor = _startingBackgroundColor;
                }
                // Asks layout to measure the button again after its background changed.
                InvalidateMeasure();
            }
        }
    }
}
