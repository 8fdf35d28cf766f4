namespace Shared.NativeDialogs.Droid
{
    /// <summary>
    /// The resource ids of this library, as the Android build generates them.
    /// </summary>
    public partial class Resource
    {
        public partial class Layout
        {
            public static int spinner_centered = 0x7f0c0001;
        }
    }
}
