/*
 * Android URIs are split into the string parts the shared models hold, and rebuilt from those
 * parts. Only the encoded parts are used to rebuild, so escapes survive the round trip unchanged.
 */
using Shared.FilePicker.Models;

namespace Shared.FilePicker.Droid.Helpers
{
    /// <summary>
    /// Moves URIs between Android's type and the URI parts the shared models keep.
    /// </summary>
    internal static class UriConverter
    {
        public static DirectoryData ToDirectoryData(Android.Net.Uri uri)
        {
            // RealPath is set only for file-scheme URIs, whose path is a filesystem path; content
            // URIs get null.
            return new DirectoryData
            {
                Authority = uri.Authority,
                EncodedAuthority = uri.EncodedAuthority,
                EncodedFragment = uri.EncodedFragment,
                EncodedPath = uri.EncodedPath,
                Path = uri.Path,
                Scheme = uri.Scheme,
                RealPath = uri.Scheme == "file" ? uri.Path : null
            };
        }

        public static DirectoryBrowserUri ToDirectoryBrowserUri(Android.Net.Uri uri)
        {
            return new DirectoryBrowserUri
            {
                Authority = uri.Authority,
                EncodedAuthority = uri.EncodedAuthority,
                EncodedFragment = uri.EncodedFragment,
                EncodedPath = uri.EncodedPath,
                Path = uri.Path,
                Scheme = uri.Scheme
            };
        }

        /// <summary>
        /// Path and Authority, the decoded forms, are not read back; the encoded parts alone
        /// rebuild the URI.
        /// </summary>
        public static Android.Net.Uri ToAndroidUri(DirectoryData directoryData)
        {
            return Build(directoryData.Scheme, directoryData.EncodedAuthority, directoryData.EncodedPath, directoryData.EncodedFragment);
        }

        public static Android.Net.Uri ToAndroidUri(DirectoryBrowserUri browserUri)
        {
            return Build(browserUri.Scheme, browserUri.EncodedAuthority, browserUri.EncodedPath, browserUri.EncodedFragment);
        }

        /// <summary>
        /// The builder's Encoded setters take their parts as already escaped, so they are not
        /// escaped twice. No query is set, so the result has none.
        /// </summary>
        private static Android.Net.Uri Build(string scheme, string encodedAuthority, string encodedPath, string encodedFragment)
        {
            return new Android.Net.Uri.Builder()
                .Scheme(scheme)
                .EncodedAuthority(encodedAuthority)
                .EncodedPath(encodedPath)
                .EncodedFragment(encodedFragment)
                .Build();
        }
    }
}
