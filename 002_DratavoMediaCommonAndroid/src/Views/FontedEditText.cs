/*
 * An EditText that applies the typeface named by its "font" XML attribute during construction.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Dratavo.Media.Common.Android.Views
{
	public class FontedEditText : EditText
	{
		private const string Tag = "EditText";

		protected FontedEditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{ }

		/// <summary>
		/// Null attributes are passed down the chain, so no font attribute is found and the default
		/// typeface stays.
		/// </summary>
		public FontedEditText(Context context) : this(context, null)
		{ }

		public FontedEditText(Context context, IAttributeSet attrs) : this(context, attrs, 0)
		{
			CustomFontHelper.SetCustomFont(this, context, attrs);
		}

		public FontedEditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
		{
			CustomFontHelper.SetCustomFont(this, context, attrs);
		}
	}
}
