/*
 * A button built on ContentView whose XAML root frame, FrameRoot, uses the control itself as its
 * binding context. A tap on the root goes through a DelegateCommand that raises Clicked, runs
 * Command with CommandParameter, and then plays a shrink-and-restore scale animation unless one is
 * already running. OnPropertyChanged drives the rest of the behavior. It fades the control on
 * visibility changes and records the first BackgroundColor. It swaps the frame's background
 * between AlternativeBackgroundColor and that recorded color. It also rebuilds the frame's content
 * when Text or Image change: a plain Image when there is no text, otherwise an IconButton whose
 * Clicked is re-raised as this control's Clicked.
 */
using FormsHelper.Mvvm;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FormsHelper.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AnimatedButton : ContentView
    {
        /// <summary>
        /// Raised with null EventArgs on every tap of the root, and again whenever the inner
        /// IconButton reports a click.
        /// </summary>
        public event EventHandler Clicked;

        public static BindableProperty ContentPaddingProperty
            = BindableProperty.Create("ContentPadding", typeof(Thickness), typeof(AnimatedButton), new Thickness(9, 9, 9, 9));
      
        public static BindableProperty IsAlternativeBackgroundColorAppliedProperty = 
            BindableProperty.Create("IsAlternativeBackgroundColorApplied", typeof(Boolean), typeof(AnimatedButton), false);
      
        public static BindableProperty BackgroundColorProperty = 
            BindableProperty.Create("BackgroundColor", typeof(Color), typeof(AnimatedButton), Color.Transparent);
      
        public static BindableProperty AlternativeBackgroundColorProperty = 
            BindableProperty.Create("AlternativeBackgroundColor", typeof(Color), typeof(AnimatedButton), Color.Transparent);

        public static readonly BindableProperty CommandParameterProperty
            = BindableProperty.Create("CommandParameter", typeof(object), typeof(AnimatedButton));

        public static readonly BindableProperty CommandProperty
            = BindableProperty.Create("Command", typeof(ICommand), typeof(AnimatedButton));

        public static readonly BindableProperty TextProperty
            = BindableProperty.Create("Text", typeof(string), typeof(AnimatedButton));

        /// <summary>
        /// Evaluated once, when the static fields initialize, as the platform's Medium named size
        /// for a Label.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty
            = BindableProperty.Create("FontSize", typeof(double), typeof(AnimatedButton), Device.GetNamedSize(NamedSize.Medium, typeof(Label)));

        public static readonly BindableProperty TextColorProperty
            = BindableProperty.Create("TextColor", typeof(Color), typeof(AnimatedButton), Color.Default);

        public static readonly BindableProperty ImageProperty
            = BindableProperty.Create("Image", typeof(FileImageSource), typeof(AnimatedButton));

        public static BindableProperty HasShadowProperty =
            BindableProperty.Create("HasShadow", typeof(bool), typeof(AnimatedButton), false);

        /// <summary>
        /// Milliseconds for each half of the tap animation, so shrinking and growing back takes 200
        /// ms in all.
        /// </summary>
        private const int AnimationTime = 100;
        /// <summary>
        /// Set before the first ScaleTo and cleared after the second, so taps during that window
        /// skip the animation instead of starting an overlapping one.
        /// </summary>
        private volatile bool _isAnimating;
        /// <summary>
        /// The first BackgroundColor seen by OnPropertyChanged; the frame returns to it when the
        /// alternative color is switched off.
        /// </summary>
        private Color _startingBackgroundColor;
        private bool _isStartingColorStored;
        /// <summary>
        /// The IconButton currently placed in FrameRoot; null until Text and Image are first
        /// combined, and later property changes are forwarded only while it is non-null.
        /// </summary>
        private IconButton _imageButton;
        private ICommand _animatedButtonTapGestureRecognizerTappedCommand;

        public AnimatedButton()
        {
            InitializeComponent();
            _isAnimating = false;
            _isStartingColorStored = false;
            // Lets XAML bindings inside FrameRoot resolve against this control's own properties.
            FrameRoot.BindingContext = this;
            _animatedButtonTapGestureRecognizerTappedCommand = new DelegateCommand(AnimatedButtonTapGestureRecognizerTapped);
            RootTapGestureRecognizer.Command = _animatedButtonTapGestureRecognizerTappedCommand;
        }

        public Thickness ContentPadding
        {
            get { return (Thickness)GetValue(ContentPaddingProperty); }
            set { SetValue(ContentPaddingProperty, value); }
        }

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
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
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
            get => Convert.ToDouble(GetValue(FontSizeProperty));
            set => SetValue(FontSizeProperty, value);
        }

        public Color TextColor
        {
            get { return (Color)GetValue(TextColorProperty); }
            set { SetValue(TextColorProperty, value); }
        }

        public FileImageSource Image
        {
            get { return (FileImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public bool HasShadow
        {
            get => (bool)GetValue(HasShadowProperty);
            set => SetValue(HasShadowProperty, value);
        }

        /// <summary>
        /// Clicked and Command run before the animation, so they are not delayed by its 200 ms, and
        /// they still run for taps made while an animation is in progress.
        /// </summary>
        private async void AnimatedButtonTapGestureRecognizerTapped(object obj)
        {
            Clicked?.Invoke(this, null);

            Command?.Execute(CommandParameter);

            if (!_isAnimating)
            {
                _isAnimating = true;
                var btn = FrameRoot as Frame;
                await btn.ScaleTo(0.8, AnimationTime);
                await btn.ScaleTo(1, AnimationTime);
                _isAnimating = false;
            }
        }

        protected override void OnPropertyChanged([CallerMemberName]string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == "IsVisible")
            {
                if (IsVisible)
                {
                    // FadeTo is not awaited, so the property change returns at once while opacity
                    // animates over 500 ms.
                    this.FadeTo(1, 500, Easing.SpringIn);
                }
                else
                {
                    this.FadeTo(0, 500, Easing.SpringOut);
                }
            }

            // Only the first change is recorded. For example, if BackgroundColor is set to Blue
            // and later to Red, switching the alternative off still gives Blue.
            if (propertyName == "BackgroundColor" && _isStartingColorStored == false)
            {
                _startingBackgroundColor = BackgroundColor;
                _isStartingColorStored = true;
            }

            if (propertyName == "IsAlternativeBackgroundColorApplied")
            {
                if (IsAlternativeBackgroundColorApplied)
                {
                    // Only FrameRoot's background changes here; the control's own BackgroundColor
                    // property keeps its value.
                    FrameRoot.BackgroundColor = AlternativeBackgroundColor;
                }
                else
                {
                    FrameRoot.BackgroundColor = _startingBackgroundColor;
                }
                // Asks layout to measure the control again after its appearance changed.
                InvalidateMeasure();
            }

            if (propertyName == nameof(Text))
            {
                // With no Image set, a Text change leaves FrameRoot.Content as it is.
                if (Image != null)
                {
                    FrameRoot.Content = null;
                    _imageButton = CreateIconButton();
                    FrameRoot.Content = _imageButton;
                }
            }

            if (propertyName == nameof(Image))
            {
                FrameRoot.Content = null;

                // A null or empty Text shows the image on its own in a plain Image view rather
                // than in an IconButton.
                if (string.IsNullOrEmpty(Text))
                {
                    var img = new Image();
                    img.Source = Image;
                    FrameRoot.Content = img;
                }
                else
                {
                    _imageButton = CreateIconButton();
                    FrameRoot.Content = _imageButton;
                }
            }

            // The IconButton received copies of these values when it was created, so later changes
            // must be pushed to it explicitly.
            if (propertyName == nameof(TextColor) && _imageButton != null)
            {
                _imageButton.TextColor = TextColor;
            }

            if (propertyName == nameof(FontSize) && _imageButton != null)
            {
                _imageButton.TextFontSize = FontSize;
            }

            if (propertyName == nameof(Command) && _imageButton != null)
            {
                _imageButton.Command = Command;
            }

            if (propertyName == nameof(CommandParameter) && _imageButton != null)
            {
                _imageButton.CommandParameter = CommandParameter;
            }
        }

        private IconButton CreateIconButton()
        {
            // Each call builds a fresh IconButton from the current property values, laid out with
            // icon and text side by side, and subscribes to its Clicked.
            var iconButton = new IconButton()
            {
                IconImage = Image,
                Text = Text,
                TextFontSize = FontSize,
                TextColor = TextColor,
                Command = Command,
                CommandParameter = CommandParameter,
                IconTextOrientation = StackOrientation.Horizontal
            };
            iconButton.Clicked += ImageButton_Clicked;

            return iconButton;
        }

        private void ImageButton_Clicked(object sender, EventArgs e)
        {
            // Re-raises with this control as sender, so subscribers see the AnimatedButton rather
            // than the inner IconButton.
            Clicked?.Invoke(this, null);
        }
    }
}
