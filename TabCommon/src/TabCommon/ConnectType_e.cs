/*
 * Three connection targets: current, none or other, with Current as the default zero.
 */
namespace TabCommon {

    public enum ConnectType_e {
        Current,
        None,
        Other
    }
}
