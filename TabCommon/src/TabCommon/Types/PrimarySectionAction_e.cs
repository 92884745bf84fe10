/*
 * Moves among primary sections: first, previous or next, with First as zero.
 */
namespace TabCommon.Types
{
    public enum PrimarySectionAction_e
    {
        First,
        Prev,
        Next
    }
}
