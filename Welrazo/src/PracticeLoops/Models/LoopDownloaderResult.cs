/*
 * Immutable outcome of a loop download: a success flag plus an optional error title and error
 * content.
 */
namespace Welrazo.PracticeLoops.Models
{
    public readonly struct LoopDownloaderResult
    {
        public bool IsSuccess { get; }

        public string ErrorTitle { get; }

        public string ErrorContent { get; }

        /// <summary>
        /// Leaves both error strings null; use the three-argument form to carry an error.
        /// </summary>
        public LoopDownloaderResult(bool isSuccess)
        {
            IsSuccess = isSuccess;

            ErrorTitle = null;
            ErrorContent = null;
        }

        public LoopDownloaderResult(bool isSuccess, string errorTitle, string errorContent)
        {
            IsSuccess = isSuccess;

            ErrorTitle = errorTitle;
            ErrorContent = errorContent;
        }
    }
}
