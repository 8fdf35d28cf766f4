/*
 * Implements a tappable text button built from a XAML layout; its root, LayoutRoot, gets this
 * control as its binding context. The tap handler raises Clicked and executes Command with
 * CommandParameter, then plays a short scale pulse guarded by a flag. When IsSelectable is true,
 * changing IsSelected swaps the root's background and slides it vertically by 15% of the control's
 * height. Selecting also raises the control above its siblings. Each size change recomputes that
 * offset and re-applies the unselected position, and IsVisible changes fade the whole control in
 * or out.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Shared.CustomRenderers
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuadCornersTextButton : ContentView
    {
        /// <summary>
        /// Milliseconds used for each tap scale step and for the selection slide.
        /// </summary>
        private const int AnimationTime = 100;
        /// <summary>
        /// True while the tap pulse runs. Taps that arrive during the pulse still raise Clicked and
        /// the command, but they skip the animation.
        /// </summary>
        private volatile bool _isAnimating;
        /// <summary>
        /// Vertical slide distance, set to 15% of Height in the size handler. It stays zero until a
        /// positive size is seen, so earlier selection changes swap colors without moving.
        /// </summary>
        private double _selectionDeltaY;

        public static BindableProperty UnselectedBackgroundColorProperty = BindableProperty.Create(
            nameof(UnselectedBackgroundColor),
            typeof(Color),
            typeof(QuadCornersTextButton),
            defaultValue: Color.Transparent);

        public static BindableProperty SelectedBackgroundColorProperty = BindableProperty.Create(
            nameof(SelectedBackgroundColor),
            typeof(Color),
            typeof(QuadCornersTextButton),
            defaultValue: Color.Transparent);

        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(
            nameof(CommandParameter),
            typeof(object),
            typeof(QuadCornersTextButton),
            defaultValue: default(object));

        public static readonly BindableProperty CommandProperty = BindableProperty.Create(
            nameof(Command),
            typeof(ICommand),
            typeof(QuadCornersTextButton),
            defaultValue: default(ICommand));

        public static readonly BindableProperty TextProperty = BindableProperty.Create(
            nameof(Text),
            typeof(string),
            typeof(QuadCornersTextButton),
            defaultValue: default(string));

        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(
            nameof(FontSize),
            typeof(double),
            typeof(QuadCornersTextButton),
            defaultValue: Device.GetNamedSize(NamedSize.Medium, typeof(Label)));

        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(
            nameof(TextColor),
            typeof(Color),
            typeof(QuadCornersTextButton),
            defaultValue: Color.Default);

        public static readonly BindableProperty CornersRadiusProperty = BindableProperty.Create(
            nameof(CornersRadius),
            typeof(CornerRadius),
            typeof(QuadCornersTextButton),
            defaultValue: default);

        /// <summary>
        /// Controls if the button can be selected.
        /// </summary>
        public static readonly BindableProperty IsSelectableProperty = BindableProperty.Create(
            nameof(IsSelectable),
            typeof(bool),
            typeof(QuadCornersTextButton),
            defaultValue: false);

        /// <summary>
        /// Controls if the button is selected.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
            nameof(IsSelected),
            typeof(bool),
            typeof(QuadCornersTextButton),
            defaultValue: false);

        public event EventHandler Clicked;

        public Color UnselectedBackgroundColor
        {
            get => (Color)GetValue(UnselectedBackgroundColorProperty);
            set => SetValue(UnselectedBackgroundColorProperty, value);
        }

        public Color SelectedBackgroundColor
        {
            get => (Color)GetValue(SelectedBackgroundColorProperty);
            set => SetValue(SelectedBackgroundColorProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public double FontSize
        {
            get => Convert.ToDouble(GetValue(FontSizeProperty));
            set => SetValue(FontSizeProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public CornerRadius CornersRadius
        {
            get => (CornerRadius)GetValue(CornersRadiusProperty);
            set => SetValue(CornersRadiusProperty, value);
        }

        public bool IsSelectable
        {
            get => Convert.ToBoolean(GetValue(IsSelectableProperty));
            set => SetValue(IsSelectableProperty, value);
        }

        public bool IsSelected
        {
            get => Convert.ToBoolean(GetValue(IsSelectedProperty));
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// InitializeComponent must run first so that LayoutRoot exists before its binding context
        /// is set. The size handler is attached here so the slide offset is computed on the first
        /// layout.
        /// </summary>
        public QuadCornersTextButton() : base()
        {
            InitializeComponent();
            _isAnimating = false;
            SizeChanged += QuadCornersTextButton_SizeChanged;
            LayoutRoot.BindingContext = this;
        }

        /// <summary>
        /// Because this is async void, the base change notification has already gone out before any
        /// fade or slide is awaited, and the caller is not held up by the animations.
        /// </summary>
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsVisible))
            {
                if (IsVisible)
                {
                    await this.FadeTo(1, 500, Easing.SpringIn);
                }
                else
                {
                    await this.FadeTo(0, 500, Easing.SpringOut);
                }
            }

            // Only the unselected color is pushed to the root immediately; a changed
            // SelectedBackgroundColor shows at the next selection.
            if (propertyName == nameof(UnselectedBackgroundColor))
            {
                LayoutRoot.BackgroundColor = UnselectedBackgroundColor;
            }

            // On a non-selectable button, IsSelected changes are stored but produce no color
            // change or movement.
            if (IsSelectable && propertyName == nameof(IsSelected))
            {
                await SetupSelectionAppearance();
            }
        }

        /// <summary>
        /// Returns the LayoutTo task so the caller can await the slide. The move is relative to the
        /// current bounds: selecting subtracts _selectionDeltaY from Y and unselecting adds it
        /// back, so each select and unselect pair cancels out.
        /// </summary>
        private Task SetupSelectionAppearance()
        {
            Layout parentLayout = Parent as Layout;

            if (IsSelected)
            {
                LayoutRoot.BackgroundColor = SelectedBackgroundColor;
                // Brings the control to the front of its parent's children so the lifted root
                // draws over its neighbours. This is skipped when the parent is not a Layout.
                parentLayout?.RaiseChild(this);
                return LayoutRoot.LayoutTo(new Rectangle(
                    LayoutRoot.Bounds.X,
                    LayoutRoot.Bounds.Y - _selectionDeltaY,
                    LayoutRoot.Bounds.Width,
                    LayoutRoot.Bounds.Height), AnimationTime, Easing.CubicInOut);
            }
            
            LayoutRoot.BackgroundColor = UnselectedBackgroundColor;

            return LayoutRoot.LayoutTo(new Rectangle(
                LayoutRoot.Bounds.X,
                LayoutRoot.Bounds.Y + _selectionDeltaY,
                LayoutRoot.Bounds.Width,
                LayoutRoot.Bounds.Height), AnimationTime, Easing.CubicInOut);
        }

        /// <summary>
        /// Shifts an unselected root down by the offset with zero duration. Selecting later lifts
        /// it back by the same amount, so the unselected position sits one offset lower than the
        /// selected one.
        /// </summary>
        private async Task ResetUnselectionBounds()
        {
            if(!IsSelected)
            {
                await LayoutRoot.LayoutTo(new Rectangle(
                    LayoutRoot.Bounds.X,
                    LayoutRoot.Bounds.Y + _selectionDeltaY,
                    LayoutRoot.Bounds.Width,
                    LayoutRoot.Bounds.Height), 0);
            }
        }

        /// <summary>
        /// Clicked receives null event args. Clicked and Command fire on every tap, before the
        /// animation guard is checked.
        /// </summary>
        private async void LayoutRoot_Tapped(object sender, EventArgs e)
        {
            Clicked?.Invoke(this, null);
            Command?.Execute(CommandParameter);

            if(!_isAnimating)
            {
                _isAnimating = true;

                // Play tap animation
                VisualElement btn = (VisualElement)sender;
                // Scales the element that raised the tap to 110% and back, each step taking
                // AnimationTime, so the pulse lasts about 200 ms.
                await btn.ScaleTo(1.1, AnimationTime);
                await btn.ScaleTo(1, AnimationTime);

                _isAnimating = false;
            }
        }

        private async void QuadCornersTextButton_SizeChanged(object sender, EventArgs e)
        {
            // Zero sizes and non-selectable buttons are ignored. For a button 40 units high the
            // offset becomes 6, and an unselected root at Y 0 moves to Y 6.
            if (Width > 0 && Height > 0 && IsSelectable)
            {
                _selectionDeltaY = Height * 0.15;
                await ResetUnselectionBounds();
            }
        }
    }
}
