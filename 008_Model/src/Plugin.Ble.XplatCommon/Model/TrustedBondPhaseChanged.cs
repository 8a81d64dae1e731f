/*
 * Callback carrying the new ConnectionManagerTrustedBondPhase value.
 */
namespace Model
{
    public delegate void TrustedBondPhaseChanged(ConnectionManagerTrustedBondPhase trustedBondPhase);
}
