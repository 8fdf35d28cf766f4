using Welrazo.ExceptionsReporting.Models;
using Welrazo.Helpers;
using FormsHelper.Mvvm;
using Shared.FilePicker.Interfaces;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Welrazo.ExceptionsReporting
{
    /// <summary>
    /// This class encapsulates the handling of exceptions that should not be shown to the user but
    /// potentially contribute to the enhancement of the application. For example by logging these
    /// exceptions to a local (and then optionally remote) source it's possible to receive log-data
    /// from the device and analyze potential problem areas in the program.
    /// </summary>
    public static class ExceptionExtensions
    {
        #region Constants

        /// <summary>
        /// Seconds. The last command name is recorded only if it ran less than 7 seconds before
        /// logging. For example, 3.2 s keeps the name, while 8 s records Obsolete.
        /// </summary>
        private const int RecentCommandCallObsolescenceThreshold = 7;
        private const string Unknown = "Unknown";
        private const string Obsolete = "Obsolete";

        #endregion

        #region Methods

        /// <summary>
        /// Logs the specified exception with the specified tag.
        /// </summary>
        public static async Task LogException(this Exception exception, string tag)
        {
            // Every step, including the reads from DependencyResolver and the App, is inside the
            // try, so logging never throws back to the caller.
            try
            {
                // Gather data for the exception report.
                var versionInfo = DependencyResolver.GetVersionRetriever()?.GetApplicationVersionInformation();
                // This is null when the current application is not App. The entry then records
                // Unknown.
                var applicationState = (Application.Current as App)?.BuildCurrentApplicationState();
                var recentCommandActionName = DelegateCommand.RecentlyCalledCommandActionName;
                // This uses local time. A clock change can make the difference negative, and a
                // negative difference still counts as recent.
                var recentCommandActionCallTimeDiff = DateTime.Now - DelegateCommand.RecentlyCalledCommandActionCallTime;

                // Get exceptions localFile.
                var exceptionsFileContent = await OpenOrCreateExceptionsFile();

                // Deserialize exceptions localFile to ensure we can append our new exception to the list.
                global::ExceptionsReporting.Models.ExceptionsFile exceptionsFile;
                try
                {
                    exceptionsFile = !string.IsNullOrEmpty(exceptionsFileContent) ? System.Text.Json.JsonSerializer.Deserialize<global::ExceptionsReporting.Models.ExceptionsFile>(exceptionsFileContent, Helpers.StaticValues.CaseInsensitiveJsonSerializationOptions) : null;
                }
                catch (System.Text.Json.JsonException)
                {
                    exceptionsFile = null;
                }

                // This covers content that is missing, empty, invalid JSON or deserializes to null.
                // Invalid content is replaced by a new file.
                if (exceptionsFile == null)
                {
                    exceptionsFile = new global::ExceptionsReporting.Models.ExceptionsFile
                    {
                        Exceptions = new System.Collections.Generic.List<global::ExceptionsReporting.Models.ExceptionEntry>(),
                    };
                }

                // The state is stored as a JSON string inside the entry, so it ends up double
                // encoded in the file.
                var applicationStateStr = applicationState != null ? System.Text.Json.JsonSerializer.Serialize(applicationState) : null;

                // Create new exception entry.
                var exceptionEntry = new global::ExceptionsReporting.Models.ExceptionEntry
                {
                    DateTime = DateTime.Now,
                    Tag = tag,
                    Exception = CreateExceptionModel(exception),
                    ApplicationVersion = versionInfo?.VersionName ?? Unknown,
                    ApplicationState = applicationStateStr ?? Unknown,
                    RecentlyCalledCommandActionName = recentCommandActionCallTimeDiff.TotalSeconds < RecentCommandCallObsolescenceThreshold ? (recentCommandActionName ?? Unknown) : Obsolete,
                };

                // Add exception entry and serialize exceptions file.
                exceptionsFile.Exceptions = exceptionsFile.Exceptions ?? new System.Collections.Generic.List<global::ExceptionsReporting.Models.ExceptionEntry>();
                // The whole file is read, appended and rewritten on every call, and entries are
                // never trimmed, so the file only grows. Concurrent calls can overwrite each
                // other's entries.
                exceptionsFile.Exceptions.Add(exceptionEntry);
                var serializedExceptionsFile = System.Text.Json.JsonSerializer.Serialize(exceptionsFile);

                // The empty folder argument matches the read in OpenOrCreateExceptionsFile. Both
                // must point at the same location.
                await DependencyResolver.GetLocalFileManager().WriteTextFileAsync(string.Empty, "exceptions.json", serializedExceptionsFile).ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Do not throw any exception while inside this block to avoid infinite loop
            }
        }

        /// <summary>
        /// If the exceptions localFile has been previously saved then its content will be returned as a string.
        /// If the exceptions localFile hasn't been saved before an empty string is returned.
        /// </summary>
        private static async Task<string> OpenOrCreateExceptionsFile()
        {
            var localFileManager = DependencyResolver.GetLocalFileManager();
            // The existence check uses the bare file name, while the load passes an empty folder.
            // Both must resolve to the same file.
            if (!localFileManager.GetFileInfo("exceptions.json").Exists)
            {            
                return string.Empty;
            }
            else
            {
                return await localFileManager.LoadTextFileAsync(string.Empty, "exceptions.json");
            }
        }

        /// <summary>
        /// Copies the inner exceptions recursively into nested models. Only InnerException is
        /// followed, so the other inner exceptions of an AggregateException are not recorded.
        /// </summary>
        private static global::ExceptionsReporting.Models.ExceptionModel CreateExceptionModel(Exception exception)
        {
            var exceptionModel = new global::ExceptionsReporting.Models.ExceptionModel();

            exceptionModel.Message = exception.Message;
            exceptionModel.StackTrace = exception.StackTrace;
            exceptionModel.Type = exception.GetType().ToString();
            if (exception.InnerException != null)
            {
                exceptionModel.InnerException = CreateExceptionModel(exception.InnerException);
            }
            return exceptionModel;
        }
        #endregion
    }
}
