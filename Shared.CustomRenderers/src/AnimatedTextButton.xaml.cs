/*
 * Wraps a tappable layout as a button that raises Clicked and runs an optional Command on every
 * tap, then plays a short shrink-and-restore scale animation. Bindable properties hold the text,
 * font, colours and command, and the constructor points LayoutRoot's binding context at the
 * control so that bindings on that layout read these properties. A property-changed handler fades
 * the control when IsVisible changes and captures the first BackgroundColor value. When
 * IsAlternativeBackgroundColorApplied toggles, it swaps LayoutRoot's background between that
 * captured colour and AlternativeBackgroundColor. The _isAnimating flag keeps overlapping taps
 * from starting a second animation.
 */
using Shared.CustomRenderers.Effects;
using System;
using System.ComponentModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Shared.CustomRenderers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimatedTextButton : ContentView
    {
        /// <summary>
        /// True paints LayoutRoot with AlternativeBackgroundColor; false restores the first
        /// captured BackgroundColor, not the current one.
        /// </summary>
        public static BindableProperty IsAlternativeBackgroundColorAppliedProperty = BindableProperty.Create(
            propertyName: nameof(IsAlternativeBackgroundColorApplied),
            returnType: typeof(bool),
            declaringType: typeof(AnimatedTextButton),
            defaultValue: default(bool));

        /// <summary>
        /// Declared on this type, so it is a separate property from the one VisualElement defines;
        /// its changes still reach PropertyChanged under the name BackgroundColor.
        /// </summary>
        public static BindableProperty BackgroundColorProperty = BindableProperty.Create(
            propertyName: nameof(BackgroundColor),
            returnType: typeof(Color),
            declaringType: typeof(AnimatedTextButton),
            defaultValue: Color.Transparent);

        public static BindableProperty AlternativeBackgroundColorProperty = BindableProperty.Create(
            propertyName: nameof(AlternativeBackgroundColor),
            returnType: typeof(Color),
            declaringType: typeof(AnimatedTextButton),
            defaultValue: Color.Transparent);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter),
            typeof(object),
            typeof(AnimatedTextButton),
            default(object));

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(AnimatedTextButton),
            default(ICommand));

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(AnimatedTextButton),
            null);

        /// <summary>
        /// Defaults to the platform's medium label size.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize),
            typeof(double),
            typeof(AnimatedTextButton),
            Device.GetNamedSize(NamedSize.Medium, typeof(Label)));

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor),
            typeof(Color),
            typeof(AnimatedTextButton),
            Color.Default);

        /// <summary>
        /// Milliseconds per scale step; a tap runs two steps, down to 0.8 and back to 1, so about
        /// 200 ms in total.
        /// </summary>
        private const int AnimationTime = 100;
        /// <summary>
        /// True while a tap animation runs; taps in that window still fire Clicked and Command but
        /// skip the animation.
        /// </summary>
        private volatile bool _isAnimating;
        private Color _startingBackgroundColor;
        /// <summary>
        /// Set after the first BackgroundColor change is captured, so later changes never replace
        /// _startingBackgroundColor.
        /// </summary>
        private bool _isStartingColorStored;

        public AnimatedTextButton()
        {
            InitializeComponent();
            _isAnimating = false;
            _isStartingColorStored = false;
            PropertyChanged += AnimatedTextButton_PropertyChanged;
            // Bindings on LayoutRoot resolve against this control's properties rather than an
            // inherited context.
            LayoutRoot.BindingContext = this;
        }

        private void AnimatedTextButton_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsVisible))
            {
                if (IsVisible)
                {
                    // Opacity fades over 500 ms in either direction.
                    this.FadeTo(1, 500, Easing.SpringIn);
                }
                else
                {
                    this.FadeTo(0, 500, Easing.SpringOut);
                }
            }

            // Only the first change is recorded; it becomes the colour restored when the
            // alternative flag is cleared.
            if (e.PropertyName == nameof(BackgroundColor) && !_isStartingColorStored)
            {
                _startingBackgroundColor = BackgroundColor;
                _isStartingColorStored = true;
            }

            if (e.PropertyName == nameof(IsAlternativeBackgroundColorApplied))
            {
                if (IsAlternativeBackgroundColorApplied)
                {
                    LayoutRoot.BackgroundColor = AlternativeBackgroundColor;
                }
                else
                {
                    LayoutRoot.BackgroundColor = _startingBackgroundColor;
                }
                // Asks layout to re-measure after the background swap.
                this.InvalidateMeasure();
            }
        }

        public event EventHandler Clicked;

        public bool IsAlternativeBackgroundColorApplied
        {
            get { return (bool)GetValue(IsAlternativeBackgroundColorAppliedProperty); }
            set { SetValue(IsAlternativeBackgroundColorAppliedProperty, value); }
        }

        public Color BackgroundColor
        {
            get { return (Color)GetValue(BackgroundColorProperty); }
            set { SetValue(BackgroundColorProperty, value); }
        }

        public Color AlternativeBackgroundColor
        {
            get { return (Color)GetValue(AlternativeBackgroundColorProperty); }
            set { SetValue(AlternativeBackgroundColorProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public double FontSize
        {
            get { return Convert.ToDouble(GetValue(FontSizeProperty)); }
            set { SetValue(FontSizeProperty, value); }
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        private async void LayoutRoot_Tapped(object sender, EventArgs e)
        {
            // Handlers receive null EventArgs; both notifications run before the animation check,
            // so every tap triggers them.
            Clicked?.Invoke(this, null);

            Command?.Execute(CommandParameter);

            if (!_isAnimating)
            {
                _isAnimating = true;
                // Scales the element that raised the tap, which may be an inner element rather
                // than this control.
                var btn = (VisualElement)sender;
                await btn.ScaleTo(0.8, AnimationTime);
                await btn.ScaleTo(1, AnimationTime);
                _isAnimating = false;
            }
        }
    }
}
