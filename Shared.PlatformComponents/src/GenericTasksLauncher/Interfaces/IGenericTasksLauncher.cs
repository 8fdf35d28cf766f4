using System.Collections.Generic;

namespace Shared.PlatformComponents.GenericTasksLauncher.Interfaces
{
    /// <summary>
    /// Opens system tasks such as rating, email, sharing and web pages; each platform supplies its
    /// own implementation.
    /// </summary>
    public interface IGenericTasksLauncher
    {
        void OpenRateAppTask();

        void OpenSendEmailTask(string targetEmail, string subject, string content);

        void OpenShareTextTask(string shareText);

        void OpenWebUri(string uri);

        /// <summary>
        /// The productId identifies which store subscription page to open.
        /// </summary>
        void OpenManageSubscription(string productId);

        /// <summary>
        /// Shares file task.
        /// </summary>
        /// <param name="shareSubject">Share subject.</param>
        /// <param name="mimeType">MIME type.</param>
        /// <param name="fileAccessMetadata">File access metadata.</param>
        void ShareFileTask(
            string shareSubject, 
            string mimeType, 
            IDictionary<string, object> fileAccessMetadata);

        /// <summary>
        /// Shares the file task.
        /// </summary>
        /// <param name="shareSubject">Share subject.</param>
        /// <param name="mimeType">MIME type.</param>
        /// <param name="filesToShareFullPath">All the full file paths to share</param>
        void ShareTempFilesTask(
            string shareSubject, 
            string mimeType, 
            IList<string> filesToShareFullPath);
    }

    /// <summary>
    /// Shows short transient messages; HideToastIfVisible does nothing when no toast is shown.
    /// </summary>
    public interface IToastDisplayer
    {
        void ShowToast(string text);

        void HideToastIfVisible();
    }

    /// <summary>
    /// Captures a rendered view as image bytes.
    /// </summary>
    public interface IViewScreenshotTaker
    {
        /// <summary>
        /// A null backgroundColor leaves the background to the platform implementation.
        /// </summary>
        byte[] TakeScreenshot(Xamarin.Forms.VisualElement visualElement, Xamarin.Forms.Color? backgroundColor = null);
    }
}
