/*
 * A Picasso transformation that returns a grayscale copy of the loaded bitmap.
 */
using Android.Graphics;

using Java.Lang;

using Square.Picasso;

namespace Dratavo.Media.Common.Android
{
	public class DesaturatedTransformation : Object, ITransformation
	{
		/// <summary>
		/// Picasso uses this key in its cache keys, so desaturated results are stored apart from
		/// the plain image.
		/// </summary>
		public string Key { get { return "desaturated"; } }

		public Bitmap Transform(Bitmap bitmap)
		{
			int width = bitmap.Width;
			int height = bitmap.Height;

			var dstBmp = Bitmap.CreateBitmap(width, height, Bitmap.Config.Argb8888);
			var canvas = new Canvas(dstBmp);
			var paint = new Paint();
			var matrix = new ColorMatrix();

			// Saturation 0 maps every color to its gray level.
			matrix.SetSaturation(0);

			var filter = new ColorMatrixColorFilter(matrix);
			
			paint.SetColorFilter(filter);
			canvas.DrawBitmap(bitmap, 0, 0, paint);
			
			// The source is recycled because a new bitmap is returned, as Picasso requires of
			// transformations.
			bitmap.Recycle();
			
			return dstBmp;
		}
	}
}
