// Stand-in for the Android host: the Android.Net types the Android parts call.
using System.Linq;
using System.Net.NetworkInformation;

namespace Android.Net
{
    /// <summary>
    /// A hierarchical URI, scheme://authority/path?query#fragment, kept in its encoded parts.
    /// </summary>
    public class Uri : Java.Lang.Object
    {
        private Uri(string scheme, string encodedAuthority, string encodedPath, string encodedFragment, string encodedQuery = null)
        {
            Scheme = scheme;
            EncodedAuthority = encodedAuthority;
            EncodedPath = encodedPath;
            EncodedFragment = encodedFragment;
            EncodedQuery = encodedQuery;
        }

        public string EncodedQuery { get; }

        public string Scheme { get; }

        public string EncodedAuthority { get; }

        public string EncodedPath { get; }

        public string EncodedFragment { get; }

        public string Authority => Decode(EncodedAuthority);

        public string Path => Decode(EncodedPath);

        /// <summary>
        /// The decoded values of the query parameter, in order.
        /// </summary>
        public System.Collections.Generic.IList<string> GetQueryParameters(string key)
        {
            return (EncodedQuery ?? string.Empty).Split('&')
                .Select(p => p.Split(new[] { '=' }, 2))
                .Where(p => Decode(p[0]) == key)
                .Select(p => p.Length > 1 ? Decode(p[1].Replace('+', ' ')) : string.Empty)
                .ToList();
        }

        public static Uri Parse(string uriString)
        {
            string scheme = null, authority = null, fragment = null, query = null;
            var rest = uriString;
            var hash = rest.IndexOf('#');
            if (hash >= 0)
            {
                fragment = rest.Substring(hash + 1);
                rest = rest.Substring(0, hash);
            }
            var question = rest.IndexOf('?');
            if (question >= 0)
            {
                query = rest.Substring(question + 1);
                rest = rest.Substring(0, question);
            }
            var colon = rest.IndexOf(':');
            if (colon > 0 && rest.Substring(0, colon).All(c => char.IsLetterOrDigit(c) || c == '+' || c == '-' || c == '.'))
            {
                scheme = rest.Substring(0, colon);
                rest = rest.Substring(colon + 1);
            }
            if (rest.StartsWith("//"))
            {
                var slash = rest.IndexOf('/', 2);
                authority = slash < 0 ? rest.Substring(2) : rest.Substring(2, slash - 2);
                rest = slash < 0 ? string.Empty : rest.Substring(slash);
            }
            return new Uri(scheme, authority, rest, fragment, query);
        }

        public static Uri FromFile(Java.IO.File file)
        {
            return new Uri("file", string.Empty, System.Uri.EscapeUriString(file.AbsolutePath), null);
        }

        public override string ToString()
        {
            var text = string.Empty;
            if (Scheme != null)
            {
                text += Scheme + ":";
            }
            if (EncodedAuthority != null)
            {
                text += "//" + EncodedAuthority;
            }
            text += EncodedPath;
            if (EncodedQuery != null)
            {
                text += "?" + EncodedQuery;
            }
            if (EncodedFragment != null)
            {
                text += "#" + EncodedFragment;
            }
            return text;
        }

        private static string Decode(string encoded)
        {
            return encoded == null ? null : System.Uri.UnescapeDataString(encoded);
        }

        public sealed class Builder : Java.Lang.Object
        {
            private string _scheme;
            private string _authority;
            private string _path;
            private string _fragment;

            public Builder Scheme(string scheme)
            {
                _scheme = scheme;
                return this;
            }

            public Builder Authority(string authority)
            {
                _authority = authority == null ? null : System.Uri.EscapeDataString(authority);
                return this;
            }

            public Builder EncodedAuthority(string authority)
            {
                _authority = authority;
                return this;
            }

            public Builder Path(string path)
            {
                _path = path == null ? null : System.Uri.EscapeUriString(path);
                return this;
            }

            public Builder EncodedPath(string path)
            {
                _path = path;
                return this;
            }

            public Builder EncodedFragment(string fragment)
            {
                _fragment = fragment;
                return this;
            }

            public Uri Build()
            {
                return new Uri(_scheme, _authority, _path ?? string.Empty, _fragment);
            }
        }
    }

    /// <summary>
    /// Reports the machine's own network state.
    /// </summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public NetworkInfo ActiveNetworkInfo => NetworkInterface.GetIsNetworkAvailable() ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// In this stub IsConnected is fixed at true, so any NetworkInfo handed out reads as
        /// connected, unlike Android, which reports whether the network actually has a connection.
        /// </summary>
        public bool IsConnected => true;
    }
}
