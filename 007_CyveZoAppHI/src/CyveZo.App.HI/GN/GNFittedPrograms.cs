/*
 * Exposes the inherited program mask, unchanged, as the set of fitted programs.
 */
using Common;

namespace CyveZo.App.HI.GN
{
    public class GNFittedPrograms : ProgramMaskProperty
    {
        public GNFittedPrograms() { } 

        public BitVector GetFittedPrograms()
        {
            return GetProgramMask();
        }
    }
}
