/*
 * Holds a mutable point plus two runtime flags that Newtonsoft.Json skips. It can subtract one
 * point from another to get a RelativeSize, and can move by a size either as a new copy or in
 * place.
 */
using Newtonsoft.Json;

namespace DView.Drawing;

public class RelativeCords
{
    public float X { get; set; }

    public float Y { get; set; }

    public RelativeCords()
    {
    }

    public RelativeCords(float x, float y)
    {
        X = x;
        Y = y;
    }

    [JsonIgnore]
    public bool IsTemporary { get; set; }

    [JsonIgnore]
    public bool IsMouseover { get; set; }

    /// <summary>
    /// Returns a minus b; for example, (5, 3) minus (2, 1) is a size of 3 by 2.
    /// </summary>
    public static RelativeSize Substract(RelativeCords a, RelativeCords b)
    {
        return new RelativeSize
        {
            Width = a.X - b.X,
            Height = a.Y - b.Y
        };
    }

    /// <summary>
    /// Copies both flags onto the new point, unlike the parameterized constructor, which leaves
    /// them false.
    /// </summary>
    public static RelativeCords Move(RelativeCords cords, RelativeSize distance)
    {
        return new RelativeCords
        {
            X = cords.X + distance.Width,
            Y = cords.Y + distance.Height,
            IsMouseover = cords.IsMouseover,
            IsTemporary = cords.IsTemporary
        };
    }

    public void Move(RelativeSize distance)
    {
        X += distance.Width;
        Y += distance.Height;
    }

    public override string? ToString()
    {
        return $"{{{X:0.000}:{Y:0.000}}}";
    }

    /// <summary>
    /// Every field is a float or a bool, so the shallow copy is fully independent.
    /// </summary>
    public RelativeCords Clone()
    {
        return (RelativeCords)MemberwiseClone();
    }
}
