/*
 * Resource scopes numbered from Connected at one, so zero names no member.
 */
namespace TabCommon {

    public enum ResourceScope {
        Connected = 1,
        GlobalNetwork,
        Remembered,
        Recent,
        Context
    }
}
