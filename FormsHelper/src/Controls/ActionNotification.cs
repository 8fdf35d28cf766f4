/*
 * Builds a one-row notification panel: an optional icon, a wrapping message and two optional
 * buttons in a grid, with setters that forward straight to those child views. The panel hides by
 * sliding sideways. SetBaseTranslation parks it off-screen, and Show and Hide animate TranslationX
 * between 0 and that parked offset. The icon and each button are visible only while an image
 * source or command is assigned, so unused parts take no visible space.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    /// <summary>
    /// Notification panel with an icon, a message and up to two action buttons; it slides in from
    /// the right edge.
    /// </summary>
    public class ActionNotification : ContentView
    {
        /// <summary>
        /// Added to WidthRequest to get the parked offset; with WidthRequest 300 the panel sits at
        /// TranslationX 360.
        /// </summary>
        private const int HideMargin = 60;

        private readonly Image _icon;
        private readonly Label _label;
        private readonly Button _leftButton;
        private readonly Button _rightButton;

        public ActionNotification()
        {
            // The icon and both buttons start hidden and appear only when their setter receives a
            // non-null value.
            _icon = new Image { Aspect = Aspect.AspectFit, IsVisible = false };
            _label = new Label { VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap };
            _leftButton = new Button { VerticalOptions = LayoutOptions.Center, IsVisible = false };
            _rightButton = new Button { VerticalOptions = LayoutOptions.Center, IsVisible = false };

            var grid = new Grid { Padding = new Thickness(6), ColumnSpacing = 6 };
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            // The star column gives the label whatever width the auto-sized icon and button
            // columns leave, so long text wraps instead of pushing the buttons aside.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            grid.Children.Add(_icon, 0, 0);
            grid.Children.Add(_label, 1, 0);
            grid.Children.Add(_leftButton, 2, 0);
            grid.Children.Add(_rightButton, 3, 0);
            Content = grid;
        }

        public FileImageSource Icon
        {
            // Null until an icon is set; setting null again hides the image.
            get => _icon.Source as FileImageSource;
            set
            {
                _icon.Source = value;
                _icon.IsVisible = value != null;
            }
        }

        public string Text
        {
            get => _label.Text;
            set => _label.Text = value;
        }

        public Color TextFontColor
        {
            get => _label.TextColor;
            set => _label.TextColor = value;
        }

        public double TextFontSize
        {
            get => _label.FontSize;
            set => _label.FontSize = value;
        }

        public string LeftActionText
        {
            get => _leftButton.Text;
            set => _leftButton.Text = value;
        }

        /// <summary>
        /// A button is shown only while it has a command.
        /// </summary>
        public ICommand LeftActionCommand
        {
            get => _leftButton.Command;
            set
            {
                _leftButton.Command = value;
                _leftButton.IsVisible = value != null;
            }
        }

        public string RightActionText
        {
            get => _rightButton.Text;
            set => _rightButton.Text = value;
        }

        public ICommand RightActionCommand
        {
            get => _rightButton.Command;
            set
            {
                _rightButton.Command = value;
                _rightButton.IsVisible = value != null;
            }
        }

        public Color ActionButtonsColor
        {
            // These shared button styles are read from the right button only but written to both,
            // so the two buttons stay equal as long as they are set through here.
            get => _rightButton.BackgroundColor;
            set => _leftButton.BackgroundColor = _rightButton.BackgroundColor = value;
        }

        public int ActionButtonsCornerRadius
        {
            get => _rightButton.CornerRadius;
            set => _leftButton.CornerRadius = _rightButton.CornerRadius = value;
        }

        public Color ActionButtonsFontColor
        {
            get => _rightButton.TextColor;
            set => _leftButton.TextColor = _rightButton.TextColor = value;
        }

        public double ActionButtonsFontSize
        {
            get => _rightButton.FontSize;
            set => _leftButton.FontSize = _rightButton.FontSize = value;
        }

        /// <summary>
        /// Parks the panel past the right edge by its WidthRequest plus a margin, so WidthRequest
        /// must be set first.
        /// </summary>
        public void SetBaseTranslation()
        {
            TranslationX = WidthRequest + HideMargin;
        }

        public Task Show(uint animationLength)
        {
            // Moving to (0, 0) also resets any vertical translation; the task completes when the
            // animation ends or is cut short by another translation.
            return this.TranslateTo(0, 0, animationLength, Easing.CubicInOut);
        }

        public Task Hide(uint animationLength)
        {
            // Uses the same offset as SetBaseTranslation, so a hidden panel ends where it was
            // parked; WidthRequest is read at call time, so a width changed since parking moves
            // the end point.
            return this.TranslateTo(WidthRequest + HideMargin, 0, animationLength, Easing.CubicInOut);
        }
    }
}
