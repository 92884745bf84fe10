/*
 * Actions a connection can trigger; InfoBox is zero, so it is the default.
 */
namespace TabCommon.Types
{
    public enum ConnectionAction_e
    {
        InfoBox,
        JumpToSection,
        Print,
        PrimarySection,
        None,
        Home,
        CustomButton
    }
}
