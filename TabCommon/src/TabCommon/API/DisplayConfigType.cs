/*
 * Lists the kinds of display configuration element, with Unknown as the default zero value.
 */
namespace TabCommon.API {
    public enum DisplayConfigType {
        Unknown,
        Circle,
        Polygon,
        Image,
        Path,
        Text,
        Webcam,
        DynamicText,
        Hidden,
        CustomButton,
        Tag,
        Fda
    }
}
