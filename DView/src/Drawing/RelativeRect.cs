/*
 * Models a rectangle as four corner objects. The edge setters keep shared coordinates in step; for
 * example, setting Left writes the X of both left corners. The getters read only TopLeft and
 * BottomRight.
 */
namespace DView.Drawing;

public class RelativeRect
{
    /// <summary>
    /// The corners are settable and exposed as live objects, so replacing one or moving one
    /// directly bypasses the edge syncing.
    /// </summary>
    public RelativeCords TopLeft { get; set; } = new RelativeCords();

    public RelativeCords BottomRight { get; set; } = new RelativeCords();

    public RelativeCords TopRight { get; set; } = new RelativeCords();

    public RelativeCords BottomLeft { get; set; } = new RelativeCords();

    public float Left
    {
        get
        {
            return TopLeft.X;
        }
        set
        {
            TopLeft.X = value;
            BottomLeft.X = value;
        }
    }

    public float Top
    {
        get
        {
            return TopLeft.Y;
        }
        set
        {
            TopLeft.Y = value;
            TopRight.Y = value;
        }
    }

    public float Right
    {
        get
        {
            return BottomRight.X;
        }
        set
        {
            BottomRight.X = value;
            TopRight.X = value;
        }
    }

    public float Bottom
    {
        get
        {
            return BottomRight.Y;
        }
        set
        {
            BottomRight.Y = value;
            BottomLeft.Y = value;
        }
    }

    public float Width => Right - Left;

    public float Height => Bottom - Top;

    /// <summary>
    /// Builds a new object on each call, not linked to the corners.
    /// </summary>
    public RelativeCords Center => new RelativeCords((Left + Right) / 2f, (Top + Bottom) / 2f);

    /// <summary>
    /// Yields the live corner objects in the order top-left, top-right, bottom-right, bottom-left,
    /// so changes made through them alter this rectangle.
    /// </summary>
    public IEnumerable<RelativeCords> Points()
    {
        yield return TopLeft;
        yield return TopRight;
        yield return BottomRight;
        yield return BottomLeft;
    }
}
