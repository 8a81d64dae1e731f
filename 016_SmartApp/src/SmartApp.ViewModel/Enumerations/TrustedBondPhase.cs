/*
 * Names the stages a trusted bond passes through, ending in Established or Failed.
 */
namespace SmartApp.ViewModel.Enumerations
{
    public enum TrustedBondPhase
    {
        ShouldStart,
        ShouldStartBilateral,
        Started,
        BootRequested,
        Establishing,
        Established,
        Failed
    }
}
