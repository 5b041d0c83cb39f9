// Stand-in for Mono.Android's Android.Graphics (colours, colour filters, drawables), which is not served here.
using System;
using System.Globalization;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        private readonly int argb;

        public Color(int argb)
        {
            this.argb = argb;
        }

        public int ToArgb() => argb;

        /// <summary>Reads #RRGGBB or #AARRGGBB, as the platform does.</summary>
        public static Color ParseColor(string colorString)
        {
            // Only #RRGGBB and #AARRGGBB are read here, with the alpha set to FF for six digits.
            // The platform also accepts colour names such as red or gray, which throw here.
            if (colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
                && uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
                return new Color((int)(colorString.Length == 7 ? v | 0xFF000000 : v));
            throw new ArgumentException("Unknown color");
        }

        public static implicit operator int(Color c) => c.argb;
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");

        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));
        public static Color ForestGreen => new Color(unchecked((int)0xFF228B22));
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class PorterDuffColorFilter : ColorFilter
    {
        /// <summary>
        /// The mode is dropped here and only the colour is kept. The platform filter draws with the
        /// mode.
        /// </summary>
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode)
        {
            Color = color;
        }

        public Color Color { get; }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcIn = 5,
            SrcAtop = 9
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        /// <summary>The drawable resource it was made from, 0 if made in code.</summary>
        public int ResourceId { get; set; }
        public ColorFilter ColorFilter { get; private set; }
        public int Alpha { get; set; } = 255;

        public void SetAlpha(int alpha) => Alpha = alpha;
        public void SetColorFilter(Color color, PorterDuff.Mode mode) => ColorFilter = new PorterDuffColorFilter(color, mode);
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; }
    }
}
