#pragma warning disable 1591

namespace Welrazo.Droid {
	
	
	/// <summary>
	///  This is the main Resource class that will hold the Ids that you use in your java/kotlin and XAML files.
	/// </summary>
	public partial class Resource
	{
		/// <summary>
		/// Find styles and themes that are used in your Views
		/// and   Activities here
		/// </summary>
		public partial class Styleable
		{
			
			private Styleable()
			{
			}
		}
		
		public partial class Xml
		{
			
			// aapt resource value: 0x7F110000
			public const int filepaths = 2131820544;
			
			// aapt resource value: 0x7F110001
			public const int image_share_filepaths = 2131820545;
			
			// aapt resource value: 0x7F110002
			public const int standalone_badge = 2131820546;
			
			// aapt resource value: 0x7F110003
			public const int standalone_badge_gravity_bottom_end = 2131820547;
			
			// aapt resource value: 0x7F110004
			public const int standalone_badge_gravity_bottom_start = 2131820548;
			
			// aapt resource value: 0x7F110005
			public const int standalone_badge_gravity_top_start = 2131820549;
			
			// aapt resource value: 0x7F110006
			public const int standalone_badge_offset = 2131820550;
			
			static Xml()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Xml()
			{
			}
		}
	}
}
#pragma warning restore 1591
