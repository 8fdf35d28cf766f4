using Welrazo.Helpers;

namespace Welrazo.Licensing
{
    /// <summary>
    /// JSON serialization as extension methods over StaticHelpers: a failure is logged there and
    /// gives null (or default) instead of throwing.
    /// </summary>
    public static class SerializationExtensions
    {
        public static string SerializeObject<T>(this T source)
        {
            return StaticHelpers.SerializeObject(source);
        }

        public static T DeserializeObject<T>(this string jsonString)
        {
            return StaticHelpers.DeserializeObject<T>(jsonString);
        }
    }
}
