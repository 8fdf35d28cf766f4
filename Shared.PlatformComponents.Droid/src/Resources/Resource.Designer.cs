namespace Shared.PlatformComponents.Droid
{
    /// <summary>
    /// The resource ids of this library, as the Android build generates them.
    /// </summary>
    public partial class Resource
    {
        public partial class String
        {
            public static int uninitialized_engine = 0x7f0f0001;
        }
    }
}
