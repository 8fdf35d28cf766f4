/*
 * Builds Android Intents for common app tasks and starts them from the Forms activity held in
 * ContextHolder: rating the app in the Play Store, writing e-mail, sharing text, opening web links
 * and the subscription page, and sharing files. The assembly attribute registers the class with
 * the Xamarin.Forms DependencyService. Each method reads the context when it is called and keeps
 * nothing between calls. File sharing takes one of two inputs. The first is a metadata dictionary,
 * which CreateUriFromMetadataDictionary turns back into an Android Uri and which becomes a
 * FileProvider, MediaStore or DocumentFile Uri. The second is a list of names under the temp
 * directory, which becomes FileProvider Uris.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Provider;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.DocumentFile.Provider;
using DroidContextHolder;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Java.IO;
using Uri = Android.Net.Uri;

using Xamarin.Forms;
using Path = System.IO.Path;
using Shared.PlatformComponents.Droid.GenericTasksLauncher;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.GenericTasksLauncher.GenericTasksLauncher))]

namespace Shared.PlatformComponents.Droid.GenericTasksLauncher
{
    public class GenericTasksLauncher : IGenericTasksLauncher
    {
        private const string FileNameMetadataKey = "FileName";

        /// <summary>
        /// Tries the Play Store app first through the market: scheme. If no activity handles it,
        /// the ActivityNotFoundException branch opens the store web page in a browser instead. Any
        /// other exception from the first StartActivity is ignored, while an exception thrown by
        /// the fallback is not caught by the sibling catch and reaches the caller.
        /// </summary>
        public void OpenRateAppTask()
        {
            string appPackageName = ContextHolder.FormsContext.PackageName;
            Uri googlePlayUri = Uri.Parse("market://details?id=" + appPackageName);

            Intent googlePlayAppIntent = new Intent(Intent.ActionView, googlePlayUri);
            // NoHistory keeps the store screen out of the back stack, and NewDocument together
            // with MultipleTask asks the system to open it in a task of its own.
            googlePlayAppIntent.AddFlags(ActivityFlags.NoHistory | ActivityFlags.NewDocument | ActivityFlags.MultipleTask);
            try
            {
                ContextHolder.FormsContext.StartActivity(googlePlayAppIntent);
            }
            catch (ActivityNotFoundException)
            {
                Uri googlePlayWebsiteUri = Uri.Parse("http://play.google.com/store/apps/details?id=" + appPackageName);
                Intent browserIntent = new Intent(Intent.ActionView, googlePlayWebsiteUri);
                ContextHolder.FormsContext.StartActivity(browserIntent);
            }
            catch (System.Exception)
            {
            }
        }

        public void OpenSendEmailTask(string targetEmail, string subject, string content)
        {
            Intent emailIntent = new Intent(Intent.ActionSend);
            emailIntent.SetType("text/*"); 
            // ExtraEmail expects an array of recipients, so the single address is wrapped in a
            // one-element array.
            emailIntent.PutExtra(Intent.ExtraEmail, new String[] { targetEmail }); 
            emailIntent.PutExtra(Intent.ExtraSubject, subject); 
            emailIntent.PutExtra(Intent.ExtraText, content);

            ContextHolder.FormsContext.StartActivity(Intent.CreateChooser(emailIntent, "E-mail"));
        }

        public void OpenShareTextTask(string shareText)
        {
            Intent shareIntent = new Intent(Intent.ActionSend);
            shareIntent.SetType("text/plain");
            shareIntent.PutExtra(Intent.ExtraText, shareText);

            ContextHolder.FormsContext.StartActivity(Intent.CreateChooser(shareIntent, string.Empty));
        }

        /// <summary>
        /// Any failure, such as no activity for the Uri or an unparsable string, is ignored, so
        /// callers get no sign that nothing opened.
        /// </summary>
        public void OpenWebUri(string uri)
        {
            try
            {
                var localUri = Android.Net.Uri.Parse(uri);
                var intent = new Intent(Intent.ActionView, localUri);
                ContextHolder.FormsContext.StartActivity(intent);
            }
            catch (Exception) { }
        }

        public void OpenManageSubscription(string productId) {
            string appPackageName = ContextHolder.FormsContext.PackageName;
            // The product id and package name are inserted into the query as they are, without URL
            // encoding. Because this goes through OpenWebUri, a failure to open is silent here
            // too.
            this.OpenWebUri($"https://play.google.com/store/account/subscriptions?sku={productId}&package={appPackageName}");
        }

        public void ShareFileTask(string shareSubject, string mimeType, IDictionary<string, object> fileAccessMetadata)
        {
            Uri fileUri = null;
            // Returns null unless both Path and EncodedPath are present, and Scheme may be
            // absent.
            Uri uriPath = CreateUriFromMetadataDictionary(fileAccessMetadata);

            // The null-conditional check covers both a null Uri and a missing scheme, and ToLower
            // makes the test case-insensitive, so "FILE" also matches.
            if (uriPath?.Scheme != null && uriPath.Scheme.ToLower().StartsWith("file"))
            {
                // The authority is the package name plus ".fileprovider". It has to match a
                // FileProvider the app declares with a path that covers the file, or GetUriForFile
                // throws.
                string fileProviderAuthority = ContextHolder.FormsContext.PackageName + ".fileprovider";
                Java.IO.File sharedFileJavaFile = new Java.IO.File(uriPath.Path);
                fileUri = FileProvider.GetUriForFile(ContextHolder.FormsContext, fileProviderAuthority, sharedFileJavaFile) ?? (Uri.FromFile(sharedFileJavaFile));
            }
            else
            {
                if (fileAccessMetadata.ContainsKey("FileId"))
                {
                	// Non-file metadata that carries a FileId names a MediaStore row. For example,
                	// FileId "42" with mimeType "video/mp4" appends 42 to the external video
                	// content Uri, and any mimeType without "video" uses the audio table.
                	long fileId = Convert.ToInt64(fileAccessMetadata["FileId"]);
                	if (mimeType.Contains("video"))
                    {
                    	fileUri = ContentUris.WithAppendedId(MediaStore.Video.Media.ExternalContentUri, fileId);
                    }
                    else
                    {
                    	fileUri = ContentUris.WithAppendedId(MediaStore.Audio.Media.ExternalContentUri, fileId);
                    }
                }
                else
                {
                	// Reached for non-file Uris that have no FileId: the Uri is read as a document
                	// tree, and the DocumentFile's own Uri is shared.
                	fileUri = DocumentFile.FromTreeUri(ContextHolder.FormsContext, uriPath).Uri;
                }
            }

            Intent sendIntent = ShareCompat.IntentBuilder.From(ContextHolder.FormsContext)
                .SetType(mimeType)
                .SetSubject(shareSubject)
                .SetStream(fileUri)
                .Intent;

            // GrantReadUriPermission lets the receiving app open the content Uri. SetFlags
            // replaces the Intent's existing flags rather than adding to them.
            sendIntent.SetFlags(ActivityFlags.GrantReadUriPermission);

            ContextHolder.FormsContext.StartActivity(sendIntent);
        }

        /// <summary>
        /// Every metadata value is cast to string before use. The optional parts (Authority,
        /// EncodedAuthority, EncodedFragment, Scheme) are passed as null when their key is missing.
        /// </summary>
        private Uri CreateUriFromMetadataDictionary(IDictionary<string, object> metadataDictionary)
        {
            Dictionary<string, string> castedDictionary = metadataDictionary.ToDictionary(i => i.Key, i => (string)i.Value);

            if (castedDictionary.ContainsKey("Path") && castedDictionary.ContainsKey("EncodedPath")
                && !string.IsNullOrEmpty(castedDictionary["Path"]) && !string.IsNullOrEmpty(castedDictionary["EncodedPath"]))
            {
                Uri.Builder builder = new Uri.Builder();
                // Each later builder call on the same part replaces the earlier one, so the path
                // in the built Uri comes from the final EncodedPath call, not from Path.
                builder.EncodedPath(castedDictionary["EncodedPath"])
                   .Path(castedDictionary["Path"])
                   .Authority(castedDictionary.ContainsKey("Authority") ? castedDictionary["Authority"] : null)
                   .EncodedAuthority(castedDictionary.ContainsKey("EncodedAuthority") ? castedDictionary["EncodedAuthority"] : null)
                   .EncodedFragment(castedDictionary.ContainsKey("EncodedFragment") ? castedDictionary["EncodedFragment"] : null)
                   .EncodedPath(castedDictionary.ContainsKey("EncodedPath") ? castedDictionary["EncodedPath"] : null)
                   .Scheme(castedDictionary.ContainsKey("Scheme") ? castedDictionary["Scheme"] : null);

                return builder.Build();
            }
            return null;
        }

        /// <summary>
        /// Each entry is combined with the temp directory, so it must be relative to that
        /// directory. Under Path.Combine, a rooted entry would replace the temp part entirely. Each
        /// file becomes a FileProvider Uri added as a stream, and with two or more streams
        /// ShareCompat builds a multiple-send Intent.
        /// </summary>
        public void ShareTempFilesTask(string shareSubject, string mimeType, IList<string> filesToShareFullPath)
        {
            string fileProviderAuthority = ContextHolder.FormsContext.PackageName + ".fileprovider";

            string tempFilePath = System.IO.Path.GetTempPath();

            var builder = ShareCompat.IntentBuilder.From(ContextHolder.FormsContext)
                .SetType(mimeType)
                .SetSubject(shareSubject);

            foreach (var file in filesToShareFullPath)
            {
                Java.IO.File sharedFileJavaFile = new Java.IO.File(Path.Combine(tempFilePath, file));

                Uri fileUri = FileProvider.GetUriForFile(ContextHolder.FormsContext, fileProviderAuthority, sharedFileJavaFile);
                builder.AddStream(fileUri);
            }

            Intent sendIntent = builder.Intent;
                
            sendIntent.SetFlags(ActivityFlags.GrantReadUriPermission);

            ContextHolder.FormsContext.StartActivity(sendIntent);
        }
    }
}
