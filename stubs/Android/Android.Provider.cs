// Stand-in for the Android host: the Android.Provider types the Android parts call.
namespace Android.Provider
{
    public static class BaseColumns
    {
        public const string Id = "_id";
    }

    public static class MediaStore
    {
        public static class IMediaColumns
        {
            public const string DateModified = "date_modified";
            public const string DisplayName = "_display_name";
            public const string MimeType = "mime_type";
            public const string RelativePath = "relative_path";
            public const string Title = "title";
        }

        public static class Audio
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/audio/media");
            }
        }

        public static class Video
        {
            public static class Media
            {
                public static Android.Net.Uri ExternalContentUri { get; } = Android.Net.Uri.Parse("content://media/external/video/media");
            }
        }
    }
}
