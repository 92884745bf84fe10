/*
 * Holds a mutable width and height, such as the difference RelativeCords.Substract returns.
 */
namespace DView.Drawing;

public class RelativeSize
{
    public float Width { get; set; }

    public float Height { get; set; }

    public override string? ToString()
    {
        return $"<{Width:0.000}:{Height:0.000}>";
    }
}
