/*
 * Groups mutable settings for drawing shapes and lines: color, a grayscale flag, fill or stroke
 * style, stroke width, cap and dash effect.
 */
namespace DView.Drawing;

public class DPaint
{
    public DColor Color { get; set; }

    public bool GrayScale { get; set; }

    public DPaintStyle Style { get; set; }

    public float StrokeWidth { get; set; }

    public DStrokeCap StrokeCap { get; set; }

    public DPathEffect PathEffect { get; set; }
}
