/*
 * Chooses whether a paint fills a shape, outlines it, or does both.
 */
namespace DView.Drawing;

public enum DPaintStyle
{
    Fill,
    Stroke,
    StrokeAndFill
}
