using System.Threading.Tasks;

namespace Shared.NativeDialogs.Interfaces
{
    public interface IProgressDialog
    {
        string Title { get; set; }

        string Content { get; set; }

        bool IsCancelable { get; set; }

        /// <summary>
        /// The work the dialog shows progress of; it must be set before ShowAsync.
        /// </summary>
        Task TaskToPerform { get; set; }

        /// <summary>
        /// Shows the dialog until TaskToPerform ends; completes with true only if it ran to completion.
        /// </summary>
        Task<bool> ShowAsync();

        /// <summary>
        /// Replaces the message shown while the task runs; it may be called from any thread.
        /// </summary>
        void SetProgressMessage(string message);
    }
}
