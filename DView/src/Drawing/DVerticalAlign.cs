namespace DView.Drawing;

/// <summary>
/// Vertical text placement; Normal is the default position.
/// </summary>
public enum DVerticalAlign
{
    Normal,
    Center
}
