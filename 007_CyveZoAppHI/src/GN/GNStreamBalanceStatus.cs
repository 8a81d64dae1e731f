/*
 * Maps the first payload byte onto StreamingBalanceStatus, with StreamNotAvailable returned when
 * no data is held. ReadStreamingBalanceStatus calls Read first, so the status it returns reflects
 * that read.
 */
using CyveZo.App.HI.Platform;
using System.Threading.Tasks;

namespace CyveZo.App.HI.GN
{
    public class GNStreamBalanceStatus : PlatformProperty
    {
        public StreamingBalanceStatus StreamingBalanceStatus
        {
            get
            {
                if (Data == null || Data.Length < 1)
                {
                    return StreamingBalanceStatus.StreamNotAvailable;
                }
                else
                {
                    // The cast does not check the value, so a byte with no named member still
                    // becomes that numeric enum value.
                    return (StreamingBalanceStatus)Data[0];
                }
            }
        }

        public async Task<StreamingBalanceStatus> ReadStreamingBalanceStatus()
        {
            await Read();
            return this.StreamingBalanceStatus;
        }

        public override string ToString()
        {
            return string.Format("{0}", this.StreamingBalanceStatus);
        }        
    }
}
