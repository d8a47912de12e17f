/*
 * A TextView that applies the typeface named by its "font" XML attribute during construction. A
 * font can also be set by asset name at runtime.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Dratavo.Media.Common.Android.Views
{
	public class FontedTextView : TextView
	{
		private const string Tag = "TextView";

		protected FontedTextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{ }

		public FontedTextView(Context context) : this(context, null)
		{ }

		public FontedTextView(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
			CustomFontHelper.SetCustomFont(this, context, attrs);
		}

		public FontedTextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			CustomFontHelper.SetCustomFont(this, context, attrs);
		}

		/// <summary>
		/// The current bold or italic style is kept. An empty name, or one that fails to load,
		/// leaves the typeface unchanged.
		/// </summary>
		public void SetCustomFont(String font)
		{
			CustomFontHelper.SetCustomFont(this, this.Context, font);
		}
	}
}
