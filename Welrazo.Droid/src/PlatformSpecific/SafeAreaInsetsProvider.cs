/*
 * Registers the Android safe-area insets provider, which reports zero for both top and bottom
 * insets, so shared code asking for them gets no inset here.
 */
[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.SafeAreaInsetsProvider))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class SafeAreaInsetsProvider : Welrazo.Interfaces.ISafeAreaInsetsProvider
	{
        public double GetTopSafeAreaInsets() 
        {
            return 0;
        }

        public double GetBottomSafeAreaInsets() 
        {
            return 0;
        }
    }
}
