namespace DView.Drawing;

/// <summary>
/// End style for open stroked lines.
/// </summary>
public enum DStrokeCap
{
    Butt,
    Round,
    Square
}
