/*
 * Launcher activity that also opens browsable http links for the wiki host, installing a Minecraft
 * configuration into the shared library before the inherited home activity starts.
 */
using Android.App;
using Dratavo.Media.Calralia.Common;
using Dratavo.Media.Common;
using Dratavo.Media.Calralia.Common.Android;

namespace Dratavo.Media.Calralia.Minecraft.Android
{
	[Activity(MainLauncher = true)]
	[IntentFilter(new[] { global::Android.Content.Intent.ActionView }, DataScheme="http", DataHost="wiki.host.example", Categories = new[] { global::Android.Content.Intent.CategoryDefault, global::Android.Content.Intent.CategoryBrowsable })]
	public class MainActivity : HomeActivity
	{
		protected override void OnCreate(global::Android.OS.Bundle savedInstanceState)
		{
			// Assigned before base.OnCreate so the configuration is already in place when the
			// inherited startup runs.
			Library.Configuration = new MinecraftConfiguration();
			
			base.OnCreate(savedInstanceState);
		}
	}
}
