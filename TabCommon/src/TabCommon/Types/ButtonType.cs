/*
 * Two button kinds, Taster and Schalter, with Taster as the zero default.
 */
namespace TabCommon.Types
{
    public enum ButtonType
    {
        Taster,
        Schalter
    }
}
