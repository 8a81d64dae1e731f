using CyveZo.App.HI.GN;
using System;
using System.Threading.Tasks;

namespace CyveZo.App.HI.GN
{
    public class GNProgramNameSelector : ProgramIndexSelectorProperty
    {
        /// <summary>
        /// Get the current Active Program Name Selector
        /// </summary>
        public byte GetProgramNameSelector()
        {
            return GetProgramIndexSelector();
        }

        /// <summary>
        /// Set the Current Active Program Name Selector
        /// </summary>
        public async Task SetProgramNameSelector(byte programIndex)
        {
            await SetProgramIndexSelector(programIndex);
        }
    }
}
