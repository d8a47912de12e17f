#pragma warning disable 1591

namespace Dratavo.Media.Common.Android
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		
		public partial class Attribute
		{
			
			// aapt resource value: 0x7F010000
			public const int font = 2130771968;
			
			// aapt resource value: 0x7F010001
			public const int slot = 2130771969;
			
			// aapt resource value: 0x7F010002
			public const int statTitle = 2130771970;
			
			// aapt resource value: 0x7F010003
			public const int statValue = 2130771971;
			
			private Attribute()
			{
			}
		}
		
		public partial class Styleable
		{
			
			public static int[] AdView = new int[] {
					2130771969};
			
			// aapt resource value: 0
			public const int AdView_slot = 0;
			
			public static int[] CustomFonts = new int[] {
					2130771968};
			
			// aapt resource value: 0
			public const int CustomFonts_font = 0;
			
			public static int[] StatView = new int[] {
					2130771970,
					2130771971};
			
			// aapt resource value: 0
			public const int StatView_statTitle = 0;
			
			// aapt resource value: 1
			public const int StatView_statValue = 1;
			
			private Styleable()
			{
			}
		}
	}
}
