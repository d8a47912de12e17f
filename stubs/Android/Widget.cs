// Stand-in for Android.Widget: text views with their text, typeface, text-changed and editor-action
// events; image views showing a drawable name or an image's URL; the plain layouts; toasts.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using AndroidStub;

namespace Android.Widget
{
    public class TextView : View
    {
        string _text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public TextView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            if (!(attrs is XmlAttrs a))
                return;
            _text = Table.Text(a["text"]) ?? "";
            var style = a["textStyle"];
            if (style != null)
                Typeface = Typeface.Create(null, style.Contains("bold") ? style.Contains("italic") ? TypefaceStyle.BoldItalic : TypefaceStyle.Bold
                    : style.Contains("italic") ? TypefaceStyle.Italic : TypefaceStyle.Normal);
        }

        protected TextView(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs());
            }
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            // Returns a fresh SpannedString of the plain text, so spans set earlier are lost;
            // Android returns the stored text with its spans.
            get => new Android.Text.SpannedString(Text);
            set => Text = value?.ToString();
        }

        public Typeface Typeface { get; private set; }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>
        /// The buffer type is ignored here; Android uses it to choose a spannable or editable
        /// buffer.
        /// </summary>
        public void SetText(string text, BufferType type) => Text = text;
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);

        // The keyboard's action key.
        internal void PressActionKey()
        {
            EditorAction?.Invoke(this, new EditorActionEventArgs());
        }

        internal override string Summary => Text;

        public enum BufferType { Normal, Spannable, Editable }

        public class EditorActionEventArgs : EventArgs
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public EditText(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected EditText(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
        protected Button(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }
    }

    public class ImageView : View
    {
        internal string Source;
        internal object Load;

        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : this(context, attrs, 0) { }

        public ImageView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            var src = (attrs as XmlAttrs)?["src"] ?? (attrs as XmlAttrs)?["srcCompat"];
            Source = src?.Substring(src.IndexOf('/') + 1);
        }

        public void SetImageResource(int resId) => Source = Table.EntryName(resId);
        public void SetImageDrawable(Drawable drawable) => Source = drawable?.Source;
        /// <summary>
        /// Does nothing in this stub; Android tints the image with the color.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }

        internal override string Summary => Source;
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) { }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;

        Toast(string text) { _text = text; }

        /// <summary>
        /// The context and duration are ignored, and Show only passes the text to Host.Log and adds
        /// it to Host.Toasts instead of showing anything on screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show()
        {
            Host.Log("Toast", _text);
            lock (Host.Toasts)
                Host.Toasts.Add(_text);
        }
    }
}
