/*
 * Reads and writes the program name as a string, adjusting it before writing for one firmware
 * revision.
 */
using System.Text;
using System.Threading.Tasks;
using CyveZo.App.HI.Platform;
using CyveZo.App.HI.DevInfo;

namespace CyveZo.App.HI.GN
{

    public class GNProgramName : StringProperty
    {
        public GNProgramName() { }

        public string GetProgramName()
        {
            return GetString();
        }

        public async Task SetProgramName(string name)
        {
            var fwRevision = await platform.Get<DevInfoFWRevision>();
            // The firmware revision is fetched on every write, before the name is stored.
            if (fwRevision.GetString().EndsWith("P451"))
            {
                // A name with multi-byte UTF-8 characters gets a trailing null character. "Café"
                // is 4 characters but 5 bytes, so it is sent as "Café\0".
                if ((Encoding.UTF8.GetByteCount(name)) > name.Length)
                    name += '\0';
            }
            await SetString(name);
        }

    }
}
