/*
 * Shows a notification with an icon file and a message plus one or two labelled actions, each
 * bound to an ICommand. It is placed at the screen bottom when isOnScreenBottom, which defaults to
 * false, is true.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Welrazo.LocalServices
{
    public interface IActionNotificationDisplayer
    {
        Task ShowWithSingleAction(string iconFile, string message, string actionText, ICommand actionCommand, bool isOnScreenBottom = false);

        Task ShowWithTwoActions(string iconFile, string message, string leftActionText, ICommand leftActionCommand, string rightActionText, ICommand rightActionCommand, bool isOnScreenBottom = false);
    }
}
