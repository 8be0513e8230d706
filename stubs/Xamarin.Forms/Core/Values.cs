// Stand-in for Xamarin.Forms: value types (colours, sizes, thicknesses, layout options, fonts).
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color
    {
        readonly bool isDefault;

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public Color(double r, double g, double b, double a)
        {
            isDefault = false;
            R = Clamp(r); G = Clamp(g); B = Clamp(b); A = Clamp(a);
        }

        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        Color(bool isDefault) { this.isDefault = isDefault; R = G = B = A = -1; }

        static double Clamp(double v) => v < 0 ? 0 : v > 1 ? 1 : v;

        public static Color Default => new Color(true);
        public static readonly Color Transparent = new Color(1, 1, 1, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color Gray = FromRgb(128, 128, 128);
        public static readonly Color Red = new Color(1, 0, 0);

        public static Color FromRgb(int r, int g, int b) => FromRgba(r, g, b, 255);
        public static Color FromRgba(int r, int g, int b, int a) => new Color(r / 255.0, g / 255.0, b / 255.0, a / 255.0);

        public Color MultiplyAlpha(double alpha) => new Color(R, G, B, A * alpha);

        public Color WithLuminosity(double luminosity)
        {
            ToHsl(out var h, out var s, out _);
            return FromHsla(h, s, luminosity, A);
        }

        void ToHsl(out double h, out double s, out double l)
        {
            double max = Math.Max(R, Math.Max(G, B)), min = Math.Min(R, Math.Min(G, B));
            l = (max + min) / 2;
            if (max == min) { h = s = 0; return; }
            double d = max - min;
            s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
            if (max == R) h = (G - B) / d + (G < B ? 6 : 0);
            else if (max == G) h = (B - R) / d + 2;
            else h = (R - G) / d + 4;
            h /= 6;
        }

        public static Color FromHsla(double h, double s, double l, double a = 1)
        {
            if (s == 0) return new Color(l, l, l, a);
            double q = l < 0.5 ? l * (1 + s) : l + s - l * s, p = 2 * l - q;
            return new Color(Hue2Rgb(p, q, h + 1.0 / 3), Hue2Rgb(p, q, h), Hue2Rgb(p, q, h - 1.0 / 3), a);
        }

        static double Hue2Rgb(double p, double q, double t)
        {
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1.0 / 6) return p + (q - p) * 6 * t;
            if (t < 0.5) return q;
            if (t < 2.0 / 3) return p + (q - p) * (2.0 / 3 - t) * 6;
            return p;
        }

        public static bool operator ==(Color a, Color b) => a.isDefault == b.isDefault && a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        public static bool operator !=(Color a, Color b) => !(a == b);
        public override bool Equals(object obj) => obj is Color c && c == this;
        public override int GetHashCode() => HashCode.Combine(R, G, B, A, isDefault);

        /// <summary>
        /// In this stub a default colour prints as "Default" and any other as "#AARRGGBB", each
        /// channel multiplied by 255 and truncated (Red gives "#FFFF0000"), unlike Xamarin.Forms,
        /// whose Color.ToString lists A, R, G, B, hue, saturation and luminosity in brackets.
        /// </summary>
        public override string ToString() => isDefault ? "Default"
            : string.Format(CultureInfo.InvariantCulture, "#{0:X2}{1:X2}{2:X2}{3:X2}", (int)(A * 255), (int)(R * 255), (int)(G * 255), (int)(B * 255));
    }

    public struct Point
    {
        public double X { get; set; }
        public double Y { get; set; }
        public Point(double x, double y) { X = x; Y = y; }
        public static Point Zero => new Point();
        public bool IsEmpty => X == 0 && Y == 0;
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1}}}", X, Y);
    }

    public struct Size
    {
        public double Width { get; set; }
        public double Height { get; set; }
        public Size(double width, double height) { Width = width; Height = height; }
        public static readonly Size Zero = new Size();
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{Width={0} Height={1}}}", Width, Height);
    }

    public struct Rectangle
    {
        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }

        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
        public Rectangle(Point loc, Size sz) : this(loc.X, loc.Y, sz.Width, sz.Height) { }

        public double Top { get => Y; set => Y = value; }
        public double Bottom { get => Y + Height; set => Height = value - Y; }
        public double Right { get => X + Width; set => Width = value - X; }
        public Size Size { get => new Size(Width, Height); set { Width = value.Width; Height = value.Height; } }

        public static bool operator ==(Rectangle a, Rectangle b) => a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height;
        public static bool operator !=(Rectangle a, Rectangle b) => !(a == b);
        public override bool Equals(object obj) => obj is Rectangle r && r == this;
        public override int GetHashCode() => HashCode.Combine(X, Y, Width, Height);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{{X={0} Y={1} Width={2} Height={3}}}", X, Y, Width, Height);
    }

    public struct Thickness
    {
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }

        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double HorizontalThickness => Left + Right;
        public double VerticalThickness => Top + Bottom;

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
        public static bool operator ==(Thickness a, Thickness b) => a.Left == b.Left && a.Top == b.Top && a.Right == b.Right && a.Bottom == b.Bottom;
        public static bool operator !=(Thickness a, Thickness b) => !(a == b);
        public override bool Equals(object obj) => obj is Thickness t && t == this;
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
    }

    public enum LayoutAlignment { Start = 0, Center = 1, End = 2, Fill = 3 }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; set; }
        public bool Expands { get; set; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute = 0, Star = 1, Auto = 2 }

    public struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        /// <summary>
        /// This stub accepts any value and unit type, including negative or NaN values, while
        /// Xamarin.Forms throws ArgumentException for a value below zero or not a number and for a
        /// unit type outside Absolute, Star and Auto.
        /// </summary>
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public bool IsAbsolute => GridUnitType == GridUnitType.Absolute;
        public bool IsStar => GridUnitType == GridUnitType.Star;
        public bool IsAuto => GridUnitType == GridUnitType.Auto;
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0}.{1}", Value, GridUnitType);
    }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1 }

    public enum NamedSize { Default = 0, Micro = 1, Small = 2, Medium = 3, Large = 4 }

    public struct Font
    {
        public string FontFamily { get; private set; }
        public double FontSize { get; private set; }
        public NamedSize NamedSize { get; private set; }
        public FontAttributes FontAttributes { get; private set; }
        public bool UseNamedSize => FontSize <= 0;
        public bool IsDefault => FontFamily == null && FontSize == 0 && NamedSize == NamedSize.Default && FontAttributes == FontAttributes.None;

        public static Font OfSize(string name, double size) => new Font { FontFamily = name, FontSize = size };
        public static Font SystemFontOfSize(NamedSize size) => new Font { NamedSize = size };

        public Font WithSize(double size) { var f = this; f.FontSize = size; f.NamedSize = NamedSize.Default; return f; }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "FontFamily: {0}, FontSize: {1}, NamedSize: {2}, FontAttributes: {3}", FontFamily, FontSize, NamedSize, FontAttributes);
    }

    public class Easing
    {
        /// <summary>
        /// The easing function is discarded here, so SinIn, SinInOut, BounceOut and any other
        /// Easing built from this stub carry no curve, unlike Xamarin.Forms, where Easing keeps the
        /// function and Ease applies it to a progress value.
        /// </summary>
        public Easing(Func<double, double> easingFunc) { }

        public static readonly Easing SinIn = new Easing(x => 1.0 - Math.Cos(x * Math.PI * 0.5));
        public static readonly Easing SinInOut = new Easing(x => -Math.Cos(Math.PI * x) / 2.0 + 0.5);
        public static readonly Easing BounceOut = new Easing(p =>
        {
            if (p < 1 / 2.75f) return 7.5625f * p * p;
            if (p < 2 / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + .75f; }
            if (p < 2.5 / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + .9375f; }
            p -= 2.625f / 2.75f;
            return 7.5625f * p * p + .984375f;
        });

    }
}
