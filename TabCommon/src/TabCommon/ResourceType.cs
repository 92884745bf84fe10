/*
 * Resource type codes: Any is zero and the others are the single-bit values 1, 2 and 8.
 */
namespace TabCommon {

    public enum ResourceType {
        Any = 0,
        Disk = 0x00000001,
        Print = 0x00000002,
        Reserved = 0x00000008
    }
}
