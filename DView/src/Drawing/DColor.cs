/*
 * Stores an ARGB color as four byte channels with value equality and converts it to and from a
 * packed 0xAARRGGBB integer. Alpha, brightness and gray changes each return a new instance, so a
 * color is never altered after construction. IsEmpty is set only by the constructors, and equality
 * ignores it.
 */
namespace DView.Drawing;

public class DColor
{
    public byte Red { get; }

    public byte Blue { get; }

    public byte Green { get; }

    public byte Alpha { get; }

    /// <summary>
    /// True for the parameterless constructor and for a packed value of zero. A color built from
    /// four bytes is never empty, even when all four are zero.
    /// </summary>
    public bool IsEmpty { get; }

    public static DColor Empty { get; } = new DColor();


    public DColor(byte _red, byte _green, byte _blue, byte _alpha)
    {
        Red = _red;
        Green = _green;
        Blue = _blue;
        Alpha = _alpha;
        IsEmpty = false;
    }

    /// <summary>
    /// Unpacks bits 24-31 as alpha, 16-23 as red, 8-15 as green and 0-7 as blue. This is the
    /// inverse of ToARGB.
    /// </summary>
    public DColor(uint _col)
        : this((byte)((_col >> 16) & 0xFFu), (byte)((_col >> 8) & 0xFFu), (byte)(_col & 0xFFu),
            (byte)((_col >> 24) & 0xFFu))
    {
        IsEmpty = _col == 0u;
    }

    public DColor()
    {
        IsEmpty = true;
    }



    public uint ToARGB()
    {
        return ((uint)Alpha << 24) | ((uint)Red << 16) | ((uint)Green << 8) | (uint)Blue;
    }

    public DColor WithAlpha(byte alpha)
    {
        return new DColor(Red, Green, Blue, alpha);
    }

    public DColor WithLuminance(float factor)
    {
        // A factor below 1 darkens by scaling each channel and keeps alpha; for example, red 100
        // at 0.5 becomes 50.
        if (factor < 1f)
        {
            byte red = (byte)(Red * factor);
            byte green = (byte)(Green * factor);
            byte blue = (byte)(Blue * factor);
            return new DColor(red, green, blue, Alpha);
        }

        // From 1 upward, factor minus 1 is the share of the gap to 255 that is added. For example,
        // red 100 at 1.5 becomes 100 + 155*0.5 = 177.5, truncated to 177. Math.Min holds channels
        // at 255 for factors above 2.
        factor--;
        byte lightRed = (byte)Math.Min(255f, Red + (255 - Red) * factor);
        byte lightGreen = (byte)Math.Min(255f, Green + (255 - Green) * factor);
        byte lightBlue = (byte)Math.Min(255f, Blue + (255 - Blue) * factor);
        return new DColor(lightRed, lightGreen, lightBlue, Alpha);
    }

    /// <summary>
    /// The weighted channels add up to one luminance for all three, which is then brightened by
    /// half toward white.
    /// </summary>
    public DColor AsGrayScale()
    {
        // Each weighted channel is truncated on its own, so the sum is at most 51 + 178 + 25 = 254
        // and fits a byte. For example, (100, 0, 0) gives gray 20, which WithLuminance(1.5) raises
        // to 137.
        byte red = (byte)(Red * 0.2f);
        byte green = (byte)(Green * 0.7f);
        byte blue = (byte)(Blue * 0.1f);
        byte gray = (byte)(red + green + blue);
        return new DColor(gray, gray, gray, Alpha).WithLuminance(1.5f);
    }

    public override string? ToString()
    {
        return $"(R:{Red},G:{Green},B:{Blue},A:{Alpha})";
    }

    public override bool Equals(object? obj)
    {
        DColor color = obj as DColor;
        if (color == null)
        {
            return false;
        }

        return Red == color.Red && Blue == color.Blue && Green == color.Green && Alpha == color.Alpha;
    }

    public override int GetHashCode()
    {
        // Combines the same four channels that Equals compares, so equal colors hash alike.
        return (((unchecked(-814095330 * -1521134295) + Red.GetHashCode()) * -1521134295 + Blue.GetHashCode()) * -1521134295 +
                Green.GetHashCode()) * -1521134295 + Alpha.GetHashCode();
    }

    public static bool operator ==(DColor left, DColor right)
    {
        return EqualityComparer<DColor>.Default.Equals(left, right);
    }

    public static bool operator !=(DColor left, DColor right)
    {
        return !(left == right);
    }
}
