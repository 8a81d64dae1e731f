/*
 * Returns the first data byte as a StreamType, or NoMixIn when no data has been read or it is
 * empty. ReadStreamType first refreshes the data through Read and then decodes it, so the cached
 * property reflects the latest read.
 */
using CyveZo.App.HI.Platform;
using System.Threading.Tasks;

namespace CyveZo.App.HI.GN
{
    public class GNStreamType : PlatformProperty
    {
        public StreamType StreamType
        {
            get
            {
                if (Data == null || Data.Length < 1)
                {
                    return StreamType.NoMixIn;
                }
                else
                {
                    return (StreamType)Data[0];
                }
            }
        }

        public async Task<StreamType> ReadStreamType()
        {
            await Read();
            return this.StreamType;
        }

        public override string ToString()
        {
            return string.Format("{0}", this.StreamType);
        }
    }
}
