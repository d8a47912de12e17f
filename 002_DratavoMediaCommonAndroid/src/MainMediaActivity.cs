/*
 * Declares which ad networks a main activity enables, as three flags that default to false.
 * Subclasses supply this through GetAdUseConfig.
 */
using Android.App;
using Android.OS;

namespace Dratavo.Media.Common.Android
{
	public class AdUseConfig
	{
		public bool Yieldmo { get; set; } = false;
		public bool Rubicon { get; set; } = false;
		public bool AppLovin { get; set; }
	}

	[Activity]
	public abstract class MainMediaActivity : MediaActivity
	{
		protected abstract AdUseConfig GetAdUseConfig();

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
		}
	}
}
