/*
 * Enumerates tile layouts and multi-section panel modes; Custom is fixed at 99, apart from 0-3.
 */
namespace TabConnection.API
{
    public enum TileLayoutMode
    {
        Single,
        TwoHorizontal,
        TwoVertical,
        Quad,
        Custom = 99
    }

    public enum MultiSectionPanelMode
    {
        Always,
        WhenAdditionalViewsAvailable,
        Never
    }
}
