namespace DView.View;

/// <summary>
/// Target screen aspect; None means no constraint, and later values are portrait.
/// </summary>
public enum TargetMonitorFormat
{
    None,
    Ratio4_3,
    Ratio16_9,
    Ratio16_10,
    Ratio21_9,
    Ratio3_4,
    Ratio9_16,
    Ratio10_16,
    Ratio9_21
}
