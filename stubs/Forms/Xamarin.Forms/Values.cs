// Stand-in for Xamarin.Forms: value types and enums.
using System;
using System.Globalization;

namespace Xamarin.Forms
{
    public struct Color
    {
        public Color(double r, double g, double b, double a = 1) { R = r; G = g; B = b; A = a; }
        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static readonly Color Black = new Color(0, 0, 0), White = new Color(1, 1, 1), Transparent = new Color(1, 1, 1, 0),
            Red = new Color(1, 0, 0), Yellow = new Color(1, 1, 0), Gray = FromHex("#808080"), Default = new Color(-1, -1, -1, -1);

        /// <summary>
        /// Fewer than three digits give Color.Default in Xamarin; here an empty string, null or
        /// non-hex text throws. Shorthand doubles each digit: "#F0C" becomes FF00CC, and six digits
        /// then get alpha FF.
        /// </summary>
        public static Color FromHex(string hex)
        {
            hex = hex.Trim().TrimStart('#');
            if (hex.Length == 3 || hex.Length == 4)
                hex = string.Concat(Array.ConvertAll(hex.ToCharArray(), c => new string(c, 2)));
            var v = uint.Parse(hex, NumberStyles.HexNumber);
            if (hex.Length == 6)
                v |= 0xFF000000;
            return new Color(((v >> 16) & 0xFF) / 255.0, ((v >> 8) & 0xFF) / 255.0, (v & 0xFF) / 255.0, (v >> 24) / 255.0);
        }

        /// <summary>
        /// Opaque colors give six digits here (Gray gives "#808080") and others eight with alpha
        /// first; Xamarin's ToHex always writes eight.
        /// </summary>
        public string ToHex() => A >= 1 ? $"#{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}"
            : $"#{(int)Math.Round(A * 255):X2}{(int)Math.Round(R * 255):X2}{(int)Math.Round(G * 255):X2}{(int)Math.Round(B * 255):X2}";

        /// <summary>
        /// Xamarin's ToString lists A, R, G, B, hue, saturation and luminosity rather than a hex
        /// string.
        /// </summary>
        public override string ToString() => this.Equals(Default) ? "Default" : ToHex();

        public static implicit operator System.Drawing.Color(Color c)
            => System.Drawing.Color.FromArgb((int)(c.A * 255), (int)(c.R * 255), (int)(c.G * 255), (int)(c.B * 255));

        public static implicit operator Color(System.Drawing.Color c) => new Color(c.R / 255.0, c.G / 255.0, c.B / 255.0, c.A / 255.0);
    }

    public struct Thickness
    {
        public Thickness(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public Thickness(double horizontal, double vertical) : this(horizontal, vertical, horizontal, vertical) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }
        public static implicit operator Thickness(double uniform) => new Thickness(uniform);
        public override string ToString() => $"{Left},{Top},{Right},{Bottom}";
    }

    public struct CornerRadius
    {
        public CornerRadius(double uniform) : this(uniform, uniform, uniform, uniform) { }
        public CornerRadius(double topLeft, double topRight, double bottomLeft, double bottomRight) { TopLeft = topLeft; TopRight = topRight; BottomLeft = bottomLeft; BottomRight = bottomRight; }
        public double TopLeft { get; }
        public double TopRight { get; }
        public double BottomLeft { get; }
        public double BottomRight { get; }
        public static implicit operator CornerRadius(double uniform) => new CornerRadius(uniform);
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }
        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }
        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false), Center = new LayoutOptions(LayoutAlignment.Center, false),
            End = new LayoutOptions(LayoutAlignment.End, false), Fill = new LayoutOptions(LayoutAlignment.Fill, false),
            StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true), CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true),
            EndAndExpand = new LayoutOptions(LayoutAlignment.End, true), FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type = GridUnitType.Absolute) { Value = value; GridUnitType = type; }
        public double Value { get; }
        public GridUnitType GridUnitType { get; }
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto), Star = new GridLength(1, GridUnitType.Star);
        public static implicit operator GridLength(double value) => new GridLength(value);
    }

    public enum TextAlignment { Start, Center, End }
    [Flags] public enum FontAttributes { None = 0, Bold = 1 }
    public enum LineBreakMode { NoWrap, WordWrap, TailTruncation }
    [Flags] public enum TextDecorations { None = 0, Underline = 1, Strikethrough = 2 }
    public enum StackOrientation { Vertical, Horizontal }
    public enum ScrollOrientation { Vertical, Horizontal }
    public enum ScrollBarVisibility { Default, Never }
    public enum Aspect { AspectFit, AspectFill, Fill }
    public enum NamedSize { Default, Micro, Small, Medium, Large }
    public enum SelectionMode { None }
    public enum ItemsLayoutOrientation { Vertical, Horizontal }
    public enum SwipeDirection { Right = 1, Down = 8 }
    public enum ReturnType { Default, Next }
    public enum EditorAutoSizeOption { Disabled, TextChanges }
    public enum FlexDirection { Column, Row }
    public enum FlexWrap { NoWrap, Wrap }
    public enum FlexJustify { Start = 1 }
    public enum FlexAlignItems { Stretch, Start }
    public enum FlexAlignContent { Stretch, Start }
    public enum SnapPointsType { None, MandatorySingle }
    public enum SnapPointsAlignment { Start, Center }
    public enum IndicatorShape { Circle }

    public class Keyboard
    {
        public static Keyboard Numeric { get; } = new Keyboard();
    }

    public class Easing
    {
        /// <summary>
        /// These carry no curve and have no Ease method, unlike Xamarin's Easing.
        /// </summary>
        public static readonly Easing CubicIn = new Easing(), CubicOut = new Easing(), SinInOut = new Easing();
    }
}
