using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI.GN
{
    // byte 0: SecurityStatus
    // bit 0: ReadAccess
    // bit 1: WriteAccess
    // bit 2: Bond
    // bits 5-7: Role
    //
    // The instrument counts as paired when bits 0 and 2 are set.
    public class GNSecurityStatusP6 : GNSecurityStatus
    {
        public override bool IsPaired 
        {
            get 
            {
                byte status = GetSecurityStatus();
                // Both ReadAccess and Bond must be set. WriteAccess and the Role bits do not
                // affect pairing.
                return (status & 0x05) == 0x05;
            }
        }
    }
}
