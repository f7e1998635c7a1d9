// Stand-in for Mono.Android's Android.Graphics (not to be had here): colours, paints and shapes as
// plain data; a Canvas keeps what was drawn on it as a list of drawing operations.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Android.Graphics
{
    public struct Color
    {
        readonly int argb;

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a) : this(Argb(a, r, g, b))
        {
        }

        public Color(int argb)
        {
            this.argb = argb;
        }

        public byte A => (byte)(argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;

        public static Color White => new Color(-1);
        public static Color Black => new Color(0, 0, 0);
        public static Color Transparent => new Color(0);
        public static Color LightGray => new Color(211, 211, 211);
        public static Color Silver => new Color(192, 192, 192);
        public static Color Orange => new Color(255, 165, 0);

        public static Color ParseColor(string colorString)
        {
            // Only #RRGGBB gets an opaque alpha and any other length is read as raw hex, while
            // Android accepts just #RRGGBB, #AARRGGBB and a set of colour names and throws on
            // anything else; a colour name here fails in uint.Parse.
            var hex = uint.Parse(colorString.TrimStart('#'), NumberStyles.HexNumber);
            return new Color((int)(colorString.Length == 7 ? hex | 0xFF000000 : hex));
        }

        public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;
        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
        public static int GetBlueComponent(int color) => color & 0xFF;

        public static int Argb(int alpha, int red, int green, int blue) => (alpha & 0xFF) << 24 | (red & 0xFF) << 16 | (green & 0xFF) << 8 | (blue & 0xFF);


        public static implicit operator int(Color color) => color.argb;

        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;

        public override string ToString() => "#" + ((uint)argb).ToString("X8");
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public Rect(Rect r) : this(r.Left, r.Top, r.Right, r.Bottom)
        {
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;

        internal void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public override string ToString() => $"({Left},{Top},{Right},{Bottom})";
    }

    public class RectF : Java.Lang.Object
    {
        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public override string ToString() => FormattableString.Invariant($"({Left:0.#},{Top:0.#},{Right:0.#},{Bottom:0.#})");
    }

    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }
        public int Y { get; set; }
    }

    public class Path : Java.Lang.Object
    {
        readonly List<string> segments = new List<string>();

        public Path()
        {
        }

        public Path(Path src)
        {
            segments.AddRange(src.segments);
        }

        public void MoveTo(float x, float y) => segments.Add(FormattableString.Invariant($"M{x:0.#},{y:0.#}"));
        public void LineTo(float x, float y) => segments.Add(FormattableString.Invariant($"L{x:0.#},{y:0.#}"));
        public void QuadTo(float x1, float y1, float x2, float y2) => segments.Add(FormattableString.Invariant($"Q{x1:0.#},{y1:0.#} {x2:0.#},{y2:0.#}"));

        public override string ToString() => string.Join(" ", segments);
    }

    public class PathEffect : Java.Lang.Object
    {
    }

    public class DashPathEffect : PathEffect
    {
        public DashPathEffect(float[] intervals, float phase)
        {
        }
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode
        {
            public static readonly TileMode Clamp = new TileMode();
        }
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, Color color0, Color color1, TileMode tile)
        {
            Colors = new[] { color0, color1 };
        }

        public Color[] Colors { get; }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1
    }

    public class Typeface : Java.Lang.Object
    {
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface();
    }

    public static class PorterDuff
    {
        public sealed class Mode
        {
            public static readonly Mode SrcAtop = new Mode();
        }
    }

    public class Paint : Java.Lang.Object
    {
        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; }
        public bool AntiAlias { get; set; }
        public bool Dither { get; set; }
        public Cap StrokeCap { get; set; }
        public Join StrokeJoin { get; set; }
        public float TextSize { get; set; } = 12;
        public Align TextAlign { get; set; }
        public Style PaintStyle { get; private set; } = Style.Fill;
        public Shader Shader { get; private set; }

        public void SetStyle(Style style) => PaintStyle = style;
        /// <summary>
        /// The typeface and path effect are ignored in this stub, unlike Android, which uses them
        /// when drawing.
        /// </summary>
        public void SetTypeface(Typeface typeface) { }
        public void SetPathEffect(PathEffect effect) { }
        public void SetShader(Shader shader) => Shader = shader;

        // Text is measured as if each character were 0.55 of the text size wide.
        public void GetTextBounds(string text, int start, int end, Rect bounds) =>
            bounds.Set(0, (int)-Math.Ceiling(TextSize * 0.7), (int)Math.Ceiling((end - start) * TextSize * 0.55), 0);

        /// <summary>
        /// Ascent and descent are fixed fractions of the text size here, while Android takes them
        /// from the font.
        /// </summary>
        public float Ascent() => -TextSize * 0.9f;
        public float Descent() => TextSize * 0.25f;

        internal string Describe() => PaintStyle == Style.Stroke ? $"stroke {Color} {StrokeWidth:0.#}" : $"fill {Color}{(Shader != null ? " gradient" : "")}";

        public sealed class Style
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
        }

        public sealed class Cap
        {
            public static readonly Cap Round = new Cap();
        }

        public sealed class Join
        {
            public static readonly Join Round = new Join();
        }

        public sealed class Align
        {
            public static readonly Align Center = new Align();
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }
        /// <summary>
        /// Stands in for the pixels: a Canvas on this bitmap appends its drawing operations here
        /// instead of changing pixels.
        /// </summary>
        public List<string> Drawn { get; } = new List<string>();

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        public sealed class Config
        {
            public static readonly Config Argb8888 = new Config();
        }
    }

    // Keeps each drawing operation as a line of text, e.g. "circle (50,50) r=20 fill #FF00FF00".
    public class Canvas : Java.Lang.Object
    {
        readonly Stack<(float, float)> saved = new Stack<(float, float)>();
        float dx, dy;

        public Canvas(Bitmap bitmap) : this(bitmap.Width, bitmap.Height, bitmap.Drawn)
        {
        }

        internal Canvas(int width, int height, List<string> ops)
        {
            Width = width;
            Height = height;
            Ops = ops;
        }

        public int Width { get; }
        public int Height { get; }
        public List<string> Ops { get; }
        /// <summary>
        /// Always the whole canvas, ignoring Translate, unlike Android, which returns the clip in
        /// the current local coordinates.
        /// </summary>
        public Rect ClipBounds => new Rect(0, 0, Width, Height);


        void Add(FormattableString op) => Ops.Add(FormattableString.Invariant(op));

        public void DrawColor(Color color) => Add($"color {color}");
        /// <summary>
        /// Only DrawCircle and DrawText add the Translate offset; arcs, paths, ovals and round
        /// rects are recorded untranslated, and DrawRoundRect drops rx and ry, unlike Android,
        /// which applies the current matrix to every draw.
        /// </summary>
        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) => Add($"arc {oval} from {startAngle:0.#} sweep {sweepAngle:0.#} {paint.Describe()}");
        public void DrawCircle(float cx, float cy, float radius, Paint paint) => Add($"circle ({cx + dx:0.#},{cy + dy:0.#}) r={radius:0.#} {paint.Describe()}");
        public void DrawText(string text, float x, float y, Paint paint) => Add($"text {text} @({x + dx:0.#},{y + dy:0.#}) {paint.Color}");
        public void DrawPath(Path path, Paint paint) => Add($"path {path} {paint.Describe()}");
        public void DrawOval(RectF oval, Paint paint) => Add($"oval {oval} {paint.Describe()}");
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) => Add($"roundrect {rect} {paint.Describe()}");

        public int Save()
        {
            saved.Push((dx, dy));
            return saved.Count;
        }

        public void Translate(float x, float y)
        {
            dx += x;
            dy += y;
        }

        public void Restore() => (dx, dy) = saved.Pop();
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Color? ColorFilter { get; private set; }

        /// <summary>
        /// The mode is ignored and only the colour is kept.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = color;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shapes.Shape shape)
        {
        }

        public Paint Paint { get; } = new Paint();

        public void SetIntrinsicWidth(int width) { }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }
}
