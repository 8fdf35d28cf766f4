using System.Threading.Tasks;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    /// <summary>
    /// Holds an animated dialog as its content.
    /// </summary>
    public class AnimatedDialogContainerView : ContentView
    {
        /// <summary>
        /// Closes the contained dialog with the default animation; does nothing if the content is
        /// not an AnimatedDialogBase.
        /// </summary>
        public async Task DismissDialog()
        {
            if (Content is AnimatedDialogBase dialog)
            {
                await dialog.CloseDialog();
            }
        }
    }
}
