/*
 * Holds a mutable 2D point with exact value equality and a hash built from the same two
 * coordinates.
 */
using System.Diagnostics.CodeAnalysis;

namespace DView.Drawing;

public class DPoint
{
    public float X { get; set; }
    public float Y { get; set; }

    public DPoint(float _x, float _y)
    {
        X = _x;
        Y = _y;
    }

    /// <summary>
    /// Leaves both coordinates at 0.
    /// </summary>
    public DPoint()
    {
    }

    public override string ToString()
    {
        return $"DPoint{{{X:0.000}; {Y:0.000}}}";
    }

    public override bool Equals(object? obj)
    {
        if (obj is not DPoint dPoint)
        {
            return false;
        }

        // Uses float ==, so coordinates must match exactly, and a NaN coordinate makes a point
        // unequal even to itself.
        if (X == dPoint.X)
        {
            return Y == dPoint.Y;
        }

        return false;
    }

    public override int GetHashCode()
    {
        return ((unchecked(1861411795 * -1521134295) + X.GetHashCode()) * -1521134295) + Y.GetHashCode();
    }

    /// <summary>
    /// EqualityComparer handles a null on either side before calling Equals.
    /// </summary>
    public static bool operator ==(DPoint left, DPoint right)
    {
        return EqualityComparer<DPoint>.Default.Equals(left, right);
    }

    public static bool operator !=(DPoint left, DPoint right)
    {
        return !(left == right);
    }
}
