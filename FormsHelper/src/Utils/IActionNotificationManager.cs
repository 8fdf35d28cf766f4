/*
 * Declares a fluent contract for configuring and showing an in-app notification that has a message
 * and a left and a right action button. Every Set method returns IActionNotificationManager, so
 * appearance, layout, timing and actions can be chained in one expression before Show is called
 * with the message text. Show and ForceHide return tasks that callers can await.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FormsHelper.Utils
{
    public interface IActionNotificationManager
    {
        IActionNotificationManager SetNotificationIcon(FileImageSource icon);
        IActionNotificationManager SetBackgroundColor(Color backgroundColor);
        IActionNotificationManager SetActionButtonsColor(Color actionsButtonColor);
        IActionNotificationManager SetActionButtonsCornerRadius(int actionButtonsCornerRadius);
        IActionNotificationManager SetTextFontColor(Color textFontColor);
        IActionNotificationManager SetActionButtonsFontColor(Color actionButtonsFontColor);
        IActionNotificationManager SetMessageFontSize(double messageFontSize);
        IActionNotificationManager SetActionButtonsFontSize(double actionButtonsFontSize);
        /// <summary>
        /// Each action pairs a button caption with an ICommand, and the left and right buttons are
        /// configured separately.
        /// </summary>
        IActionNotificationManager SetLeftAction(string buttonText, ICommand command);
        IActionNotificationManager SetRightAction(string buttonText, ICommand command);
        IActionNotificationManager SetWidthRequest(double widthRequest);
        IActionNotificationManager SetHeightRequest(double heightRequest);
        IActionNotificationManager SetVerticalOptions(LayoutOptions verticalAlignment);
        IActionNotificationManager SetHorizontalOptions(LayoutOptions horizontalAlignment);
        /// <summary>
        /// The timeout is a signed int of milliseconds, while the animation length is an unsigned
        /// count.
        /// </summary>
        IActionNotificationManager SetTimeout(int timeoutMilliseconds);
        IActionNotificationManager SetAnimationLength(uint animationLengthtMilliseconds);
        Task Show(string message);
        Task ForceHide();
    }
}
