/*
 * Bundles mutable text settings: color, size, weight, name, alignment and horizontal scale.
 * Equality compares every field, and Clone gives the copy its own color object.
 */
using System.Diagnostics.CodeAnalysis;

namespace DView.Drawing;

public class DFont : IEquatable<DFont>
{
    public DColor Color { get; set; }

    public float Size { get; set; }

    public DFontWeight Weight { get; set; }

    public string Name { get; set; }

    public DTextAlign TextAlign { get; set; }

    public DVerticalAlign VerticalAlign { get; set; }

    public float TextScaleX { get; set; } = 1f;

    public DFont Clone()
    {
        // MemberwiseClone copies fields shallowly, so the color is rebuilt below. Color must be
        // non-null here and in Equals. A color whose four channels are all zero comes back with
        // IsEmpty true, because its packed value is zero.
        DFont dFont = (DFont)MemberwiseClone();
        dFont.Color = new DColor(Color.ToARGB());
        return dFont;
    }

    public override bool Equals(object? obj)
    {
        DFont other = obj as DFont;
        return other != null && Equals(other);
    }

    public bool Equals(DFont? font)
    {
        if (font == null)
        {
            return false;
        }

        // Color is compared by channels and Name by ordinal string equality. TextScaleX defaults
        // to 1, so an unset scale still matches a font created with 1.
        return Color.Equals(font.Color)
               && Size == font.Size
               && Weight == font.Weight
               && Name == font.Name
               && TextAlign == font.TextAlign
               && VerticalAlign == font.VerticalAlign
               && TextScaleX == font.TextScaleX;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(
            Color, Size, Weight, Name, TextAlign, VerticalAlign, TextScaleX);
    }
}
