/*
 * Represents an axis-aligned rectangle by its four edges. Size, corners and center are computed on
 * each read, and every transform returns a new rectangle. Corner and center points are new DPoint
 * objects, so changing them does not move the rectangle.
 */
using System.Diagnostics.CodeAnalysis;

namespace DView.Drawing;

public class DRect
{
    public float Left { get; set; }

    public float Top { get; set; }

    public float Right { get; set; }

    public float Bottom { get; set; }

    /// <summary>
    /// Not clamped: when Right is less than Left, Width is negative.
    /// </summary>
    public float Width => Right - Left;

    public float Height => Bottom - Top;

    public DPoint TopLeft => new DPoint(Left, Top);

    public DPoint TopRight => new DPoint(Right, Top);

    public DPoint BottomLeft => new DPoint(Left, Bottom);

    public DPoint BottomRight => new DPoint(Right, Bottom);

    public DPoint Center => new DPoint((Left + Right) / 2f, (Top + Bottom) / 2f);

    /// <summary>
    /// Only a zero width or height counts as empty. A negative size does not.
    /// </summary>
    public bool IsEmpty => Width == 0f || Height == 0f;

    public static DRect Empty
    {
        get
        {
            return new DRect(0f, 0f, 0f, 0f);
        }
    }

    public DRect()
    {
    }

    public DRect(float _left, float _top, float _right, float _bottom)
    {
        Left = _left;
        Top = _top;
        Right = _right;
        Bottom = _bottom;
    }

    /// <summary>
    /// Math.Round rounds halves to the even neighbor, so 2.5 becomes 2 and 3.5 becomes 4.
    /// </summary>
    public DRect RoundPixels()
    {
        return new DRect((float)Math.Round(Left), (float)Math.Round(Top), (float)Math.Round(Right),
            (float)Math.Round(Bottom));
    }

    /// <summary>
    /// Example: (10, 10, 20, 20) inflated by 2 becomes (8, 8, 22, 22). Deflating by more than half
    /// the size swaps opposite edges and gives a negative size.
    /// </summary>
    public DRect Inflate(float amount)
    {
        return new DRect(Left - amount, Top - amount, Right + amount, Bottom + amount);
    }

    public DRect Deflate(float amount)
    {
        return new DRect(Left + amount, Top + amount, Right - amount, Bottom - amount);
    }

    public bool Contains(DPoint p)
    {
        // Edges count as inside: for (0, 0, 10, 10), the point (10, 10) is contained.
        if (p.X >= Left && p.X <= Right && p.Y >= Top)
        {
            return p.Y <= Bottom;
        }

        return false;
    }

    public override bool Equals(object? obj)
    {
        return obj is DRect dRect && Equals(dRect);
    }

    public bool Equals(DRect other)
    {
        if (Left == other.Left && Top == other.Top && Right == other.Right)
        {
            return Bottom == other.Bottom;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // Equal rectangles hash alike, but the weighted sum collides easily; for example, (0, 0,
        // 1, 0) and (0, 0, 0, 10) both give 10.
        return ((double)(Left * 1000f + Top * 100f + Right * 10f + Bottom)).GetHashCode();
    }

    public override string ToString()
    {
        // Prints width and height after the position, not Right and Bottom.
        return $"DRect{{{Left:0.000}; {Top:0.000}; {Width:0.000}; {Height:0.000}}}";
    }
}
