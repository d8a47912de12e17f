/*
 * Launcher activity that sets a Terraria configuration on the shared Library before handing
 * startup to the inherited home activity.
 */
using Android.App;
using Android.OS;
using Dratavo.Media.Calralia.Common;
using Dratavo.Media.Common;
using Dratavo.Media.Calralia.Common.Android;
using PCLStorage;

namespace Dratavo.Media.Calralia.Terraria.Android
{
	[Activity( MainLauncher = true )]
	[IntentFilter( new[] {global::Android.Content.Intent.ActionView}, DataScheme = "http", DataHost = "wiki.example", Categories = new[] {global::Android.Content.Intent.CategoryDefault, global::Android.Content.Intent.CategoryBrowsable} )]
	public class MainActivity : HomeActivity
	{
		public MainActivity() {
		}

		protected override void OnCreate( Bundle savedInstanceState ) {
			// Assigned before base.OnCreate so the inherited startup sees this configuration.
			Library.Configuration = new TerrariaConfiguration();
			base.OnCreate( savedInstanceState );
		}
	}
}
