/*
 * Returns the inherited program mask BitVector under an available-programs getter.
 */
namespace CyveZo.App.HI.GN
{
    using global::Common;

    public class GNAvailablePrograms : ProgramMaskProperty
    {
        public BitVector GetAvailablePrograms()
        {
            return this.GetProgramMask();
        }
    }
}
