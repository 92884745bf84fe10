/*
 * Holds an ordered list of points. Both constructors copy into a new list, and the parameterless
 * one starts empty.
 */
namespace DView.Drawing;

public class DPath
{
    public List<DPoint> Points { get; set; }

    public DPath()
        : this(Array.Empty<DPoint>())
    {
    }

    public DPath(IEnumerable<DPoint> points)
    {
        Points = new List<DPoint>(points);
    }
}
