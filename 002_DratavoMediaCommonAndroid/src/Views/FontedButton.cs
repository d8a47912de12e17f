/*
 * An AppCompat button that applies the typeface named by its "font" XML attribute when it is
 * inflated with attributes.
 */
using System;

using Android.Content;
using Android.Support.V7.Widget;
using Android.Util;

namespace Dratavo.Media.Common.Android.Views
{
	public class FontedButton : AppCompatButton
	{
		protected FontedButton(IntPtr javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
		{ }

		/// <summary>
		/// With no attribute set, no custom font is applied.
		/// </summary>
		public FontedButton(Context context) : base(context)
		{ }

		public FontedButton(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			CustomFontHelper.SetCustomFont(this, context, attrs);
		}

		public FontedButton(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr)
		{
			CustomFontHelper.SetCustomFont(this, context, attrs);
		}
	}
}
