/*
 * Logic operators for connections, from AND at zero to ALLWAYS at three.
 */
namespace TabCommon.Types
{
    public enum ConnectionLogic_e
    {
        AND,
        OR,
        NOT,
        ALLWAYS
    }
}
