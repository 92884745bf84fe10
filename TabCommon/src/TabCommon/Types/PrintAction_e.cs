/*
 * Print choices: oldest, newest, all or test, with Oldest as the zero default.
 */
namespace TabCommon.Types
{
    public enum PrintAction_e
    {
        Oldest,
        Newest,
        All,
        Test
    }
}
