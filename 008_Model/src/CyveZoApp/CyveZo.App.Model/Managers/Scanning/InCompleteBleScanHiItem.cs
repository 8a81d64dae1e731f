/*
 * Side-only placeholder item; BleScanPair validation treats instances as missing instruments.
 */
using Model;

namespace CyveZo.App.Model.Managers.Scanning
{
    public class InCompleteBleScanHiItem: BleScanHiItem
    {
        public InCompleteBleScanHiItem(HearingInstrumentSide side):base(side)
        {
        }
    }
}
