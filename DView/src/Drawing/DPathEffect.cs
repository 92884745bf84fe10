/*
 * Carries dash settings for a stroke: an interval array and a phase offset.
 */
namespace DView.Drawing;

public class DPathEffect
{
    public float[] Intervals { get; set; }

    public float Phase { get; set; }
}
