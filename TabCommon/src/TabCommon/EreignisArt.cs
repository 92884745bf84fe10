/*
 * Two event kinds, kommend and gehend, with kommend as the zero default.
 */
namespace TabCommon {
    public enum EreignisArt {
        kommend,
        gehend
    }
}
