// Stand-in for Android.Graphics: colours, bitmaps as plain pixel arrays that a canvas copies through
// a paint's colour matrix, typefaces from the app's Assets/ folder, and the geometry types.
using System;
using Android.Content.Res;
using AndroidStub;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int _argb;

        public Color(int argb) { _argb = argb; }

        public int ToArgb() => _argb;
    }

    public sealed class Rect : Java.Lang.Object
    {
        public int Left, Top, Right, Bottom;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public class Point : Java.Lang.Object
    {
        public int X, Y;
    }

    public sealed class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn }
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface : Java.Lang.Object
    {
        readonly string _family;

        Typeface(string family, TypefaceStyle style)
        {
            _family = family;
            Style = style;
        }

        public TypefaceStyle Style { get; }

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(family?._family ?? "sans-serif", style);

        public static Typeface CreateFromAsset(AssetManager mgr, string path) =>
            Table.Asset(path) != null ? new Typeface(path, TypefaceStyle.Normal) : throw new Java.Lang.RuntimeException("Font asset not found " + path);

        public override string ToString() => _family + " " + Style;
    }

    public sealed class Bitmap : Java.Lang.Object
    {
        readonly int[] _pixels;

        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
            _pixels = new int[width * height];
        }

        public int Width { get; }
        public int Height { get; }
        public bool IsRecycled { get; private set; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public int GetPixel(int x, int y) =>
            IsRecycled ? throw new Java.Lang.IllegalStateException("Can't call getPixel() on a recycled bitmap") : _pixels[y * Width + x];

        /// <summary>
        /// A recycled bitmap is not checked here, unlike Android, which throws
        /// IllegalStateException from setPixel on a recycled bitmap.
        /// </summary>
        public void SetPixel(int x, int y, Color color) => _pixels[y * Width + x] = color.ToArgb();
        public void Recycle() => IsRecycled = true;

        public sealed class Config : Java.Lang.Object
        {
            Config() { }
            public static readonly Config Argb8888 = new Config();
        }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class ColorMatrixColorFilter : ColorFilter
    {
        internal readonly float[] Matrix;
        public ColorMatrixColorFilter(ColorMatrix matrix) { Matrix = (float[])matrix.M.Clone(); }
    }

    // A 4x5 matrix over R, G, B, A and a constant, as Android's.
    public class ColorMatrix : Java.Lang.Object
    {
        internal readonly float[] M = { 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, 0, 1, 0 };

        public void SetSaturation(float sat)
        {
            float inv = 1 - sat, r = 0.213f * inv, g = 0.715f * inv, b = 0.072f * inv;
            new[] { r + sat, g, b, 0, 0, r, g + sat, b, 0, 0, r, g, b + sat, 0, 0, 0, 0, 0, 1, 0 }.CopyTo(M, 0);
        }

        internal static int Apply(float[] m, int argb)
        {
            float a = (argb >> 24) & 255, r = (argb >> 16) & 255, g = (argb >> 8) & 255, b = argb & 255;
            int Row(int i) => Math.Max(0, Math.Min(255, (int)Math.Round(m[i * 5] * r + m[i * 5 + 1] * g + m[i * 5 + 2] * b + m[i * 5 + 3] * a + m[i * 5 + 4])));
            return (Row(3) << 24) | (Row(0) << 16) | (Row(1) << 8) | Row(2);
        }
    }

    public class Paint : Java.Lang.Object
    {
        public ColorFilter ColorFilter { get; private set; }
        public ColorFilter SetColorFilter(ColorFilter filter) => ColorFilter = filter;
    }

    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap _target;

        public Canvas(Bitmap bitmap) { _target = bitmap; }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            var m = (paint?.ColorFilter as ColorMatrixColorFilter)?.Matrix;
            for (var y = 0; y < bitmap.Height; y++)
                for (var x = 0; x < bitmap.Width; x++)
                {
                    int tx = x + (int)left, ty = y + (int)top;
                    // Each source pixel simply replaces the target pixel here, with no alpha
                    // blending, whereas Android draws a bitmap with source-over compositing by
                    // default.
                    if (tx >= 0 && ty >= 0 && tx < _target.Width && ty < _target.Height)
                        _target.SetPixel(tx, ty, new Color(m == null ? bitmap.GetPixel(x, y) : ColorMatrix.Apply(m, bitmap.GetPixel(x, y))));
                }
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        internal Drawable(string source) { Source = source; }
        internal string Source { get; }
    }
}
