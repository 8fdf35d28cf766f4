using System.Windows.Input;
using Shared.CustomRenderers.GlobalConfiguration;
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    /// <summary>
    /// Round floating action button in the app's primary colour, showing the image named by
    /// ImageName (e.g. ic_fab_add).
    /// </summary>
    public class CircledButton : ImageButton
    {
        private const int Diameter = 56;

        public static BindableProperty ImageNameProperty = BindableProperty.Create(propertyName: nameof(ImageName), returnType: typeof(string), declaringType: typeof(CircledButton), propertyChanged: OnImageNameChanged);

        public static BindableProperty TappedCommandProperty = BindableProperty.Create(propertyName: nameof(TappedCommand), returnType: typeof(ICommand), declaringType: typeof(CircledButton), propertyChanged: OnTappedCommandChanged);

        /// <summary>
        /// The colour is read from CustomRenderersConfiguration when the button is created.
        /// </summary>
        public CircledButton()
        {
            WidthRequest = Diameter;
            HeightRequest = Diameter;
            CornerRadius = Diameter / 2;
            Padding = new Thickness(16);
            BackgroundColor = CustomRenderersConfiguration.ColorsConfiguration?.Primary ?? Color.Default;
        }

        public string ImageName
        {
            get => (string)GetValue(ImageNameProperty);
            set => SetValue(ImageNameProperty, value);
        }

        /// <summary>
        /// Runs on tap with no parameter; the button is disabled while the command cannot execute.
        /// </summary>
        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        private static void OnImageNameChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CircledButton)bindable).Source = ImageSource.FromFile((string)newValue);
        }

        private static void OnTappedCommandChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((CircledButton)bindable).Command = (ICommand)newValue;
        }
    }
}
