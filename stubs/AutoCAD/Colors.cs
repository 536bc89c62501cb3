// Stand-in for AutoCAD's colours (Autodesk.AutoCAD.Colors): a colour is by layer, by block, an
// index of the AutoCAD Color Index (ACI) palette or a true colour; the palette's RGB values are
// worked out as AutoCAD lays them out (1-9 named colours, 10-249 hues in 15 degree steps at five
// brightnesses, full and half saturated, 250-255 greys). In a drawing file a colour is written
// as its ToString: "ByLayer", "ByBlock", an index, or "r,g,b".
using System;
using System.Globalization;

namespace Autodesk.AutoCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer = 192,
        ByBlock = 193,
        ByColor = 194,
        ByAci = 195,
        ByPen = 196,
        Foreground = 197,
        LayerOff = 198,
        LayerFrozen = 199,
        None = 200
    }

    public sealed class Color
    {
        private static readonly int[] s_named = { 0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };
        private static readonly double[] s_brightness = { 1.0, 0.8, 0.6, 0.5, 0.3 };

        private Color(ColorMethod method, short index, System.Drawing.Color value)
        {
            ColorMethod = method;
            ColorIndex = index;
            m_value = value;
        }

        private readonly System.Drawing.Color m_value;

        public ColorMethod ColorMethod { get; }

        // The ACI index: 256 by layer, 0 by block, the nearest palette index for a true colour.
        public short ColorIndex { get; }

        public System.Drawing.Color ColorValue => ColorMethod == ColorMethod.ByColor ? m_value : AciToRgb(ColorIndex);

        public byte Red => ColorValue.R;
        public byte Green => ColorValue.G;
        public byte Blue => ColorValue.B;

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer || ColorMethod == ColorMethod.ByAci && ColorIndex == 256;
        public bool IsByBlock => ColorMethod == ColorMethod.ByBlock || ColorMethod == ColorMethod.ByAci && ColorIndex == 0;
        public bool IsByColor => ColorMethod == ColorMethod.ByColor;

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            if (colorIndex == 256 || colorMethod == ColorMethod.ByLayer)
                return new Color(ColorMethod.ByLayer, 256, System.Drawing.Color.Empty);
            if (colorIndex == 0 || colorMethod == ColorMethod.ByBlock)
                return new Color(ColorMethod.ByBlock, 0, System.Drawing.Color.Empty);
            if (colorIndex < 0 || colorIndex > 256)
                throw new Runtime.Exception(Runtime.ErrorStatus.InvalidInput, "No colour index " + colorIndex);
            return new Color(colorMethod, colorIndex, System.Drawing.Color.Empty);
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            var value = System.Drawing.Color.FromArgb(red, green, blue);
            return new Color(ColorMethod.ByColor, NearestIndex(value), value);
        }

        public static Color FromColor(System.Drawing.Color value) { return FromRgb(value.R, value.G, value.B); }

        private static System.Drawing.Color AciToRgb(short index)
        {
            if (index >= 1 && index <= 9)
                return System.Drawing.Color.FromArgb(s_named[index] >> 16, s_named[index] >> 8 & 0xFF, s_named[index] & 0xFF);
            if (index >= 250 && index <= 255)
            {
                var grey = 51 + (int)((index - 250) * 40.8);
                return System.Drawing.Color.FromArgb(grey, grey, grey);
            }
            if (index < 10 || index > 249)
                return System.Drawing.Color.Black;
            var hue = (index / 10 - 1) * 15.0;
            var value = 255 * s_brightness[index % 10 / 2];
            var saturation = index % 2 == 0 ? 1.0 : 0.5;
            Func<double, int> channel = n =>
            {
                var k = (n + hue / 60) % 6;
                return (int)(value - value * saturation * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1)));
            };
            return System.Drawing.Color.FromArgb(channel(5), channel(3), channel(1));
        }

        private static short NearestIndex(System.Drawing.Color value)
        {
            short best = 1;
            var distance = int.MaxValue;
            for (short index = 1; index < 256; index++)
            {
                var c = AciToRgb(index);
                var d = (c.R - value.R) * (c.R - value.R) + (c.G - value.G) * (c.G - value.G) + (c.B - value.B) * (c.B - value.B);
                if (d < distance)
                {
                    distance = d;
                    best = index;
                }
            }
            return best;
        }

        // Reads a colour as ToString writes it.
        internal static Color Parse(string text)
        {
            if (string.Equals(text, "ByLayer", StringComparison.OrdinalIgnoreCase))
                return FromColorIndex(ColorMethod.ByLayer, 256);
            if (string.Equals(text, "ByBlock", StringComparison.OrdinalIgnoreCase))
                return FromColorIndex(ColorMethod.ByBlock, 0);
            var parts = text.Split(',');
            if (parts.Length == 3)
                return FromRgb(byte.Parse(parts[0], CultureInfo.InvariantCulture), byte.Parse(parts[1], CultureInfo.InvariantCulture), byte.Parse(parts[2], CultureInfo.InvariantCulture));
            return FromColorIndex(ColorMethod.ByAci, short.Parse(text, CultureInfo.InvariantCulture));
        }

        public override bool Equals(object obj)
        {
            var other = obj as Color;
            return other != null && other.ColorMethod == ColorMethod && other.ColorIndex == ColorIndex && other.m_value.ToArgb() == m_value.ToArgb();
        }

        public override int GetHashCode() { return (int)ColorMethod ^ ColorIndex << 8 ^ m_value.ToArgb(); }

        public override string ToString()
        {
            if (IsByLayer)
                return "ByLayer";
            if (IsByBlock)
                return "ByBlock";
            if (IsByColor)
                return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", Red, Green, Blue);
            return ColorIndex.ToString(CultureInfo.InvariantCulture);
        }
    }
}
