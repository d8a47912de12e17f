/*
 * Applies typefaces from the app's assets to text views, by attribute or by name. Loaded typefaces
 * are cached per asset name in a process-wide table guarded by a lock.
 */
using Android.Content;
using Android.Widget;
using Android.Graphics;
using Android.Util;

namespace Dratavo.Media.Common.Android
{
	public class CustomFontHelper
	{
		public static void SetCustomFont(TextView textView, Context context, IAttributeSet attrs)
		{
			var a = context.ObtainStyledAttributes(attrs, Resource.Styleable.CustomFonts);
			string customFont = a.GetString(Resource.Styleable.CustomFonts_font);

			SetCustomFont(textView, context, customFont);
			// The typed array is recycled only after the font has been read and applied.
			a.Recycle();
		}

		public static void SetCustomFont(TextView textView, Context context, string name)
		{
			// A missing name or a font that cannot be loaded leaves the view's current typeface
			// untouched.
			if (string.IsNullOrEmpty(name))
				return;

			var typeface = FontCache.GetFont(name, context);

			if (typeface == null)
				return;

			var typefaceStyle = TypefaceStyle.Normal;

			// The existing style, such as bold, is carried over to the new typeface, and Normal is
			// used when the view has none.
			if (textView.Typeface != null)
				typefaceStyle = textView.Typeface.Style;

			textView.SetTypeface(typeface, typefaceStyle);
		}
	}

	internal class FontCache
	{
		private static System.Collections.Hashtable _cache = new System.Collections.Hashtable();

		public static Typeface GetFont(string name, Context context)
		{
			lock (_cache)
			{
				// Only successful loads are stored, so a bad name is retried and logged on every
				// call.
				if (!_cache.ContainsKey(name))
				{
					try
					{
						var font = Typeface.CreateFromAsset(context.Assets, name);
						_cache.Add(name, font);
					}
					catch (System.Exception ex)
					{
						Logger.Warn(ex);
						return null;
					}
				}

				return (Typeface)_cache[name];
			}
		}
	}
}
