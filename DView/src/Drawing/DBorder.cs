/*
 * Holds four mutable edge thicknesses with value equality. Equals, the hash and both operators all
 * compare Left, Top, Right and Bottom exactly.
 */
using System.Diagnostics.CodeAnalysis;

namespace DView.Drawing;

public class DBorder : IEquatable<DBorder>
{
    public float Left { get; set; }
    public float Top { get; set; }
    public float Right { get; set; }
    public float Bottom { get; set; }

    public static readonly DBorder Empty = new DBorder(0f, 0f, 0f, 0f);

    public DBorder(float left, float top, float right, float bottom)
    {
        Left = left;
        Top = top;
        Right = right;
        Bottom = bottom;
    }

    public override string ToString()
    {
        return $"DBorder{{{Left:0.000}; {Top:0.000}; {Right:0.000}; {Bottom:0.000}}}";
    }

    public override bool Equals([NotNullWhen(true)] object? obj)
    {
        return Equals(obj as DBorder);
    }

    public bool Equals([NotNullWhen(true)] DBorder? other)
    {
        return other is not null &&
               Left == other.Left &&
               Top == other.Top &&
               Right == other.Right &&
               Bottom == other.Bottom;
    }

    /// <summary>
    /// Combines the same four fields that Equals compares, so equal borders hash alike. Changing an
    /// edge of a border used as a dictionary key changes its hash.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(Left, Top, Right, Bottom);
    }

    /// <summary>
    /// Goes through EqualityComparer, so two nulls are equal and a single null is unequal, without
    /// calling Equals on a null reference.
    /// </summary>
    public static bool operator ==(DBorder left, DBorder right)
    {
        return EqualityComparer<DBorder>.Default.Equals(left, right);
    }

    public static bool operator !=(DBorder left, DBorder right)
    {
        return !(left == right);
    }
}
