// Stand-in for the Android host: the Java.Net types the Android parts call, over HttpClient.
using System.IO;
using System.Net.Http;

namespace Java.Net
{
    public class URL : Java.Lang.Object
    {
        private static readonly HttpClient HttpClient = new HttpClient();
        private readonly string _spec;

        public URL(string spec)
        {
            _spec = spec;
        }

        public Stream OpenStream()
        {
            return HttpClient.GetStreamAsync(_spec).GetAwaiter().GetResult();
        }
    }
}
