using System;
using System.Threading.Tasks;

namespace Shared.NativeDialogs.Interfaces
{
    public interface IImageMessageDialog
    {
        string Title { get; set; }

        string Content { get; set; }

        /// <summary>
        /// Name of the image resource shown above the content.
        /// </summary>
        string ImageSource { get; set; }

        bool HasOkCancel { get; set; }

        string CancelButtonText { get; set; }

        /// <summary>
        /// Adds one extra button that runs the action and then closes the dialog with a false result.
        /// </summary>
        void AddCustomActionButton(string text, Action action);

        /// <summary>
        /// Completes with true when Ok is pressed, false when the dialog is cancelled or dismissed.
        /// </summary>
        Task<bool> ShowAsync();
    }
}
