namespace DView.Drawing;

/// <summary>
/// Horizontal text anchoring relative to the draw point.
/// </summary>
public enum DTextAlign
{
    Left,
    Center,
    Right
}
