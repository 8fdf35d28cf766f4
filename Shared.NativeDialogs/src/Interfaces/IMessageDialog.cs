using System;
using System.Threading.Tasks;

namespace Shared.NativeDialogs.Interfaces
{
    public interface IMessageDialog
    {
        string Title { get; set; }

        string Content { get; set; }

        /// <summary>
        /// Adds a Cancel button, labelled with CancelButtonText, beside Ok.
        /// </summary>
        bool HasOkCancel { get; set; }

        /// <summary>
        /// Label of the Ok button; null or empty keeps "Ok".
        /// </summary>
        string CustomOkButtonText { get; set; }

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
