/*
 * Settings for the Minecraft app: its wiki title, and the game key that PageCache and the wiki
 * requests use, and the toolbar color as RGB.
 */
using Dratavo.Media.Common;

namespace Dratavo.Media.Calralia.Minecraft.Android
{
	public class MinecraftConfiguration : BaseConfiguration
	{
		public override string Title => "Minecraft Wiki";

		public override string Game => "minecraft";

		public override string GameTitle => "Minecraft";

		public override int[] ToolbarColorRgb => new[] { 76, 175, 80 };

		public override string TrackingId => "UA-00000000-1";
	}
}
