/*
 * Settings for the Terraria app: its wiki title, and the game key that PageCache and the wiki
 * requests use, and the toolbar color as RGB.
 */
using Dratavo.Media.Common;

namespace Dratavo.Media.Calralia.Terraria.Android
{
	public class TerrariaConfiguration : BaseConfiguration
	{
		public override string Title => "Terraria Wiki";

		public override string Game => "terraria";

		public override string GameTitle => "Terraria";

		public override int[] ToolbarColorRgb => new[] { 33, 150, 243 };

		public override string TrackingId => "UA-00000000-2";
	}
}
