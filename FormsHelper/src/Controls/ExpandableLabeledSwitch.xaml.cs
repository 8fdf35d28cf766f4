/*
 * A ContentView with a text label that reveals or hides an extra child view when IsExpanded
 * changes. GridRoot's binding context is the control itself, so the XAML reads these bindable
 * properties. The outer BindingContext is passed on to the child view instead. Setting IsExpanded
 * animates the control's height and the child's opacity at the same time. The collapsed height to
 * return to is recorded on the first expansion.
 */
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using FormsHelper.FrameworkExtensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FormsHelper.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExpandableLabeledSwitch : ContentView
    {
        /// <summary>
        /// Sentinel meaning the collapsed height has not been recorded yet.
        /// </summary>
        private const double UninitializedViewHeight = -1;
        /// <summary>
        /// Height to return to on collapse, taken from Height on the first expansion and never
        /// refreshed after that.
        /// </summary>
        private double _initialHeight;

        /// <summary>
        /// Copy of the outer BindingContext, kept so that content assigned after the context
        /// changes can still bind to the page's data rather than to this control.
        /// </summary>
        private object _sourceBindingContext;

        #region Bindable Backing Store

        public static BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(ExpandableLabeledSwitch), Color.Transparent);

        public static readonly BindableProperty LabelTextProperty =
            BindableProperty.Create(nameof(LabelText), typeof(string), typeof(ExpandableLabeledSwitch), string.Empty);

        public static readonly BindableProperty LabelFontSizeProperty =
            BindableProperty.Create(nameof(LabelFontSize), typeof(double), typeof(ExpandableLabeledSwitch), 12d);

        public static readonly BindableProperty LabelTextColorProperty =
            BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(ExpandableLabeledSwitch), Color.White);
        
        public static readonly BindableProperty IsExpandedProperty = 
            BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(ExpandableLabeledSwitch), false);

        public static readonly BindableProperty ExpandedViewContentProperty =
            BindableProperty.Create(nameof(ExpandedViewContent), typeof(View), typeof(ExpandableLabeledSwitch));

        public static readonly BindableProperty ExpandedViewTargetHeightProperty =
            BindableProperty.Create(nameof(ExpandedViewTargetHeight), typeof(int), typeof(ExpandableLabeledSwitch), 200);

        public static readonly BindableProperty ExpandAnimationLengthProperty =
            BindableProperty.Create(nameof(ExpandAnimationLength), typeof(int), typeof(ExpandableLabeledSwitch), 300);

        #endregion

        public Color BackgroundColor
        {
            get => (Color)GetValue(BackgroundColorProperty);
            set => SetValue(BackgroundColorProperty, value);
        }
        
        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        public double LabelFontSize
        {
            get => System.Convert.ToDouble(GetValue(LabelFontSizeProperty));
            set => SetValue(LabelFontSizeProperty, value);
        }
        
        public Color LabelTextColor
        {
            get => (Color) GetValue(LabelTextColorProperty);
            set => SetValue(LabelTextColorProperty, value);
        }

        public bool IsExpanded
        {
            get => (bool)GetValue(IsExpandedProperty);
            set => SetValue(IsExpandedProperty, value);
        }

        public View ExpandedViewContent
        {
            get => (View)GetValue(ExpandedViewContentProperty);
            set => SetValue(ExpandedViewContentProperty, value);
        }

        public int ExpandedViewTargetHeight
        {
            get => System.Convert.ToInt32(GetValue(ExpandedViewTargetHeightProperty));
            set => SetValue(ExpandedViewTargetHeightProperty, value);
        }

        public int ExpandAnimationLength
        {
            get => System.Convert.ToInt32(GetValue(ExpandAnimationLengthProperty));
            set => SetValue(ExpandAnimationLengthProperty, value);
        }

        public ExpandableLabeledSwitch()
        {
            InitializeComponent();

            // Internal XAML bindings resolve against this control's own properties, while the
            // control's BindingContext still holds the outer data.
            GridRoot.BindingContext = this;

            _initialHeight = UninitializedViewHeight;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // Stored for OnPropertyChanged, which applies it when ExpandedViewContent is assigned
            // later.
            _sourceBindingContext = BindingContext;

            if (ExpandedViewContent != null) ExpandedViewContent.BindingContext = _sourceBindingContext;
        }

        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == nameof(IsExpanded))
            {
                // The content is shown before the expand animation starts, so its fade-in is
                // visible.
                if (IsExpanded)
                {
                    GridContent.IsVisible = true;
                }

                await AnimateViewResizing(IsExpanded);

                // The content is hidden only after the collapse animation finishes, so the
                // fade-out plays before it disappears.
                if (!IsExpanded)
                {
                    GridContent.IsVisible = false;
                }
            }

            if (propertyName == nameof(ExpandedViewContent) && ExpandedViewContent != null)
            {
                GridContent.Children.Add(ExpandedViewContent);

                // Content added while collapsed starts hidden at opacity 0, ready for the fade-in.
                // Content added while expanded appears at full opacity right away.
                GridContent.IsVisible = IsExpanded;
                GridContent.Opacity = IsExpanded ? 1 : 0;

                if (_sourceBindingContext != null) ExpandedViewContent.BindingContext = _sourceBindingContext;
            }
        }

        private Task AnimateViewResizing(bool isExpanded)
        {
            // Example: if the control is 44 high when first expanded, 44 is recorded and the
            // height animates to 200 by default. Collapsing then animates back to 44.
            if (_initialHeight == UninitializedViewHeight && isExpanded)
            {
                _initialHeight = Height;
            }

            var targetHeight = isExpanded ? ExpandedViewTargetHeight : _initialHeight;
            var targetOpacity = isExpanded ? 1.00 : 0.00;

            // Both animations use the same duration and easing and run concurrently. WhenAll
            // completes once both have finished, which is when OnPropertyChanged may hide the
            // content.
            var heightTask = this.HeightRequestTo(targetHeight, (uint)ExpandAnimationLength, Easing.CubicInOut);
            var opacityTask = GridContent.FadeTo(targetOpacity, (uint)ExpandAnimationLength, Easing.CubicInOut);

            return Task.WhenAll(heightTask, opacityTask);
        }
    }
}
