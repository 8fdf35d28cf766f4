/*
 * Defines a tappable content view that shows an icon image and text, exposes their look through
 * bindable properties, and on tap plays a short shrink-and-restore animation before running a
 * bound command and raising Clicked. The constructor makes the view the binding context of its
 * inner grid, so the XAML part reads these properties directly. It also routes the root tap
 * gesture to a private handler through a DelegateCommand. The handler shares an animation flag
 * with later taps so that their scale animations do not overlap. Visibility changes are also
 * caught to fade the view in or out.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using FormsHelper.Mvvm;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FormsHelper.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconButton : ContentView
    {
        /// <summary>
        /// Value passed to both CanExecute and Execute of Command when the button is tapped; null
        /// unless set.
        /// </summary>
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(propertyName      : nameof(CommandParameter),
                                    returnType        : typeof(object),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : null,
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Runs after a tap, but only when its CanExecute returns true; with no command set, a tap
        /// only raises Clicked.
        /// </summary>
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(propertyName      : nameof(Command),
                                    returnType        : typeof(ICommand),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : null,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty ImageMarginProperty =
            BindableProperty.Create(propertyName      : nameof(ImageMargin),
                                    returnType        : typeof(Thickness),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : new Thickness(0, 0, 0, 0),
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(propertyName      : nameof(Text),
                                    returnType        : typeof(string),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : null,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IconImageProperty =
            BindableProperty.Create(propertyName      : nameof(IconImage),
                                    returnType        : typeof(FileImageSource),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : null,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty IconTextOrientationProperty =
            BindableProperty.Create(propertyName      : nameof(IconTextOrientation),
                                    returnType        : typeof(StackOrientation),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : StackOrientation.Horizontal,
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The default comes from Device.GetNamedSize once, when the type's static fields are
        /// initialised, so every instance shares that Large label size unless it sets its own.
        /// </summary>
        public static readonly BindableProperty TextFontSizeProperty =
            BindableProperty.Create(propertyName      : nameof(TextFontSize),
                                    returnType        : typeof(double),
                                    declaringType     : typeof(IconButton),
                                    defaultValue: Device.GetNamedSize(NamedSize.Large,
                                                                      typeof(Label)),
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Holds a LayoutOptions value, CenterAndExpand by default, not a StackOrientation.
        /// </summary>
        public static readonly BindableProperty InternalLayoutOrientationProperty =
            BindableProperty.Create(propertyName    : nameof(InternalLayoutOrientation),
                                    returnType      : typeof(LayoutOptions),
                                    declaringType   : typeof(IconButton),
                                    defaultValue    : LayoutOptions.CenterAndExpand,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(propertyName      : nameof(TextColor),
                                    returnType        : typeof(Color),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : Color.Default,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty BackgroundBoxColorProperty =
            BindableProperty.Create(propertyName: nameof(BackgroundBoxColor),
                                    returnType  : typeof(Color),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : Color.Transparent,
                                    defaultBindingMode: BindingMode.OneWay);

        public static readonly BindableProperty BackgroundOpacityProperty =
            BindableProperty.Create(propertyName      : nameof(BackgroundOpacity),
                                    returnType        : typeof(double),
                                    declaringType     : typeof(IconButton),
                                    defaultValue      : 1.0d,
                                    defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Length in milliseconds of each half of the tap animation, so one full press animates for
        /// about 200 ms.
        /// </summary>
        private const int AnimationTime = 100;
        /// <summary>
        /// True while a tap animation is running; other taps check it so no second scale sequence
        /// starts on GridRoot.
        /// </summary>
        private volatile bool _isAnimating;
        /// <summary>
        /// Kept in a field so the control itself holds a reference to the command it gives the
        /// gesture recognizer.
        /// </summary>
        private ICommand _iconButtonTapGestureRecognizerTappedCommand;

        public IconButton()
        {
            InitializeComponent();

            _isAnimating = false;

            // Setting the grid's context explicitly stops it inheriting the page's context, so
            // bindings inside the grid resolve against this control's properties.
            GridRoot.BindingContext = this;
            _iconButtonTapGestureRecognizerTappedCommand =
                new DelegateCommand(IconButtonTapGestureRecognizerTapped);
            // Every tap on the root now reaches IconButtonTapGestureRecognizerTapped through this
            // command.
            RootTapGestureRecognizer.Command = _iconButtonTapGestureRecognizerTappedCommand;
        }

        /// <summary>
        /// Raised once per tap, after the command step, with null event args.
        /// </summary>
        public event EventHandler Clicked;

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand) GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public Thickness ImageMargin
        {
            get => (Thickness) GetValue(ImageMarginProperty);
            set => SetValue(ImageMarginProperty, value);
        }

        public string Text
        {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public FileImageSource IconImage
        {
            get => (FileImageSource) GetValue(IconImageProperty);

            set => SetValue(IconImageProperty, value);
        }

        public StackOrientation IconTextOrientation
        {
            get => (StackOrientation) GetValue(IconTextOrientationProperty);
            set => SetValue(IconTextOrientationProperty, value);
        }

        public double TextFontSize
        {
            // Converts instead of unboxing, so the read does not require the stored value to be a
            // boxed double exactly.
            get => Convert.ToDouble(GetValue(TextFontSizeProperty));
            set => SetValue(TextFontSizeProperty, value);
        }

        public LayoutOptions InternalLayoutOrientation
        {
            get => (LayoutOptions) GetValue(InternalLayoutOrientationProperty);
            set => SetValue(InternalLayoutOrientationProperty, value);
        }

        public Color BackgroundBoxColor
        {
            get => (Color) GetValue(BackgroundBoxColorProperty);
            set => SetValue(BackgroundBoxColorProperty, value);
        }

        public Color TextColor
        {
            get => (Color) GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public double BackgroundOpacity
        {
            // Same conversion as TextFontSize, for the same reason.
            get => Convert.ToDouble(GetValue(BackgroundOpacityProperty));
            set => SetValue(BackgroundOpacityProperty, value);
        }

        protected override void OnPropertyChanged([CallerMemberName]
                                                  string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // Only IsVisible changes trigger a fade: becoming visible animates Opacity to 1 and
            // becoming hidden animates it to 0, each over 500 ms. The FadeTo tasks are not
            // awaited, so this method returns at once.
            if (propertyName == nameof(IsVisible))
                if (IsVisible)
                    this.FadeTo(1.0d, 500, Easing.SpringIn);
                else
                    this.FadeTo(0.0d, 500, Easing.SpringOut);
        }

        /// <summary>
        /// Being async void, the gesture's command call does not wait for it. For a tap that starts
        /// the animation, the command and Clicked only run after both scale steps finish.
        /// </summary>
        private async void IconButtonTapGestureRecognizerTapped(object obj)
        {
            // A second tap arriving while the first still animates skips this block and runs the
            // command and Clicked at once. Its command can therefore execute before the first
            // tap's own command does.
            if (!_isAnimating)
            {
                _isAnimating = true;
                // Shrinks to 90% and then restores full size, each step taking AnimationTime.
                await GridRoot.ScaleTo(.9, AnimationTime);
                await GridRoot.ScaleTo(1.0, AnimationTime);
                // Cleared only after both awaits, so the next tap animates again.
                _isAnimating = false;
            }

            // With a null Command the comparison is null == true, which is false, so nothing
            // executes and only Clicked follows.
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
            Clicked?.Invoke(this, null);
        }
    }
}
