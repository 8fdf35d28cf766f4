/*
 * Registers Resource as the app's resource designer and refreshes its IDs once, before first use.
 */
#pragma warning disable 1591

[assembly: global::Android.Runtime.ResourceDesignerAttribute("Welrazo.Droid.Resource", IsApplication=true)]

namespace Welrazo.Droid
{
	
	
	public partial class Resource
	{
		
		static Resource()
		{
			// The static constructor runs before any member is read, so IDs are updated first.
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}
	}
}
#pragma warning restore 1591
