/*
 * Shows a short-lived in-app notification with one or two action buttons, built through the fluent
 * manager that ActionNotificationManagerFactory returns. Both methods apply the same styling
 * chain, which reads colors and a font size from Application.Current.Resources, so those keys must
 * already be in the app's resource dictionary before either method is called. The layout is sized
 * by device idiom and anchored to the top or bottom of the screen. Any exception raised while the
 * notification is built is logged instead of thrown.
 */
namespace Welrazo.LocalServices
{
    using System;
    using System.Windows.Input;
    using Welrazo.ExceptionsReporting;
    using FormsHelper.Utils;
    using Xamarin.Forms;

    /// <summary>
    /// Has no fields; each call asks the factory for a manager and configures it from scratch.
    /// </summary>
    public class ActionNotificationDisplayer : IActionNotificationDisplayer
    {
        /// <summary>
        /// Returns the task from Show, so awaiting it follows the notification itself. The single
        /// action goes on the right-hand button.
        /// </summary>
        public System.Threading.Tasks.Task ShowWithSingleAction(string iconFile, string message, string actionText, ICommand actionCommand, bool isOnScreenBottom = false)
        {
            try
            {
                // Phones get a 350 by 50 notification and every other idiom gets 700 by 80. With
                // isOnScreenBottom false, the default, LayoutOptions.Start anchors it to the top,
                // and true uses End to anchor it to the bottom. The icon, colors, corner radius 32
                // and timeout 5000 are fixed here, not taken from the caller. A missing resource
                // key, or a value that is not a Color, throws and lands in the catch.
                return ActionNotificationManagerFactory.CreateActionNotificationManager()
                                                       .SetNotificationIcon(ImageSource.FromFile(iconFile) as FileImageSource)
                                                       .SetBackgroundColor((Color)Application.Current.Resources["MetronomeDarkerSecond"])
                                                       .SetActionButtonsColor((Color)Application.Current.Resources["MetronomeDarkerFirst"])
                                                       .SetActionButtonsCornerRadius(32)
                                                       .SetTextFontColor((Color)Application.Current.Resources["FontWhite"])
                                                       .SetActionButtonsFontColor((Color)Application.Current.Resources["FontWhite"])
                                                       .SetActionButtonsFontSize(Convert.ToDouble(Application.Current.Resources["LabelSmallFontSize"]))
                                                       .SetMessageFontSize(Convert.ToDouble(Application.Current.Resources["LabelSmallFontSize"]))
                                                       .SetRightAction(actionText, actionCommand)
                                                       .SetWidthRequest(Device.Idiom == TargetIdiom.Phone ? 350 : 700)
                                                       .SetHeightRequest(Device.Idiom == TargetIdiom.Phone ? 50 : 80)
                                                       .SetVerticalOptions(isOnScreenBottom ? LayoutOptions.End : LayoutOptions.Start)
                                                       .SetTimeout( 5000 )
                                                       .Show(message);
            }
            catch (Exception ex)
            {
                // Only exceptions thrown synchronously while the chain runs reach this block; a
                // fault inside the returned task is not caught here. The caller gets the task from
                // LogException in place of the notification's task.
                return ex.LogException("ActionNotification");
            }
        }

        /// <summary>
        /// Places one command on the left button and one on the right, with otherwise identical
        /// styling and sizing.
        /// </summary>
        public System.Threading.Tasks.Task ShowWithTwoActions(string iconFile, string message, string leftActionText, ICommand leftActionCommand, string rightActionText, ICommand rightActionCommand, bool isOnScreenBottom = false)
        {
            try
            {
                // Differs from the single-action chain only by SetLeftAction, so a styling edit
                // must be made in both methods to keep the two variants alike.
                return ActionNotificationManagerFactory.CreateActionNotificationManager()
                                                       .SetNotificationIcon(ImageSource.FromFile(iconFile) as FileImageSource)
                                                       .SetBackgroundColor((Color)Application.Current.Resources["MetronomeDarkerSecond"])
                                                       .SetActionButtonsColor((Color)Application.Current.Resources["MetronomeDarkerFirst"])
                                                       .SetActionButtonsCornerRadius(32)
                                                       .SetTextFontColor((Color)Application.Current.Resources["FontWhite"])
                                                       .SetActionButtonsFontColor((Color)Application.Current.Resources["FontWhite"])
                                                       .SetActionButtonsFontSize(Convert.ToDouble(Application.Current.Resources["LabelSmallFontSize"]))
                                                       .SetMessageFontSize(Convert.ToDouble(Application.Current.Resources["LabelSmallFontSize"]))
                                                       .SetLeftAction(leftActionText, leftActionCommand)
                                                       .SetRightAction(rightActionText, rightActionCommand)
                                                       .SetWidthRequest(Device.Idiom == TargetIdiom.Phone ? 350 : 700)
                                                       .SetHeightRequest(Device.Idiom == TargetIdiom.Phone ? 50 : 80)
                                                       .SetVerticalOptions( isOnScreenBottom ? LayoutOptions.End : LayoutOptions.Start )
                                                       .SetTimeout( 5000 )
                                                       .Show(message);
            }
            catch (Exception ex)
            {
                // Handled the same way as the single-action variant: the logging task replaces the
                // notification task.
                return ex.LogException("ActionNotification");
            }
        }
    }
}
