namespace CyveZo.App.HI.GN
{
    using Common;

    public class GNAvailablePrograms : ProgramMaskProperty
    {
        public BitVector GetAvailablePrograms()
        {
            return this.GetProgramMask();
        }
    }
}
