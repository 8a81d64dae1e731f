/*
 * Splits the cached gain characteristic into per-program GainInfoBLE entries, choosing the layout
 * from the byte count alone. Three lengths are parsed through GainDataUtility; null or any other
 * length yields eleven defaults. GetGainInfo and ToString both rebuild the whole array on each
 * call. DeviceDisconnected drops the cached bytes, so later calls fall back to defaults.
 */
namespace CyveZo.App.HI.GN
{
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using CyveZo.App.HI.BaseTypes;
    using CyveZo.App.HI.Platform;

    public class GNAllGainData : PlatformProperty
    {
        const int NB_OF_HI_PROGRAMS = 11;

        /// <summary>
        /// The labels line up with result indexes 0 to 10, and ToString picks the label at each
        /// entry's index.
        /// </summary>
        private readonly string[] LABELS_FOR_PROGRAMS = new string[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC", "IP", "BT" };

        public override Task<byte[]> InternalRead()
        {
            return base.InternalRead();
        }

        internal override void DeviceDisconnected()
        {
            // Clearing Data before the base call means GetGainInfos returns the default entries
            // until a new read or notification arrives.
            this.Data = null;

            base.DeviceDisconnected();
        }

        public virtual GainInfoBLE[] GetGainInfos()
        {
            // 132 is gain info P5 and P6
            if (this.Data?.Length == 132)
            {
                var gainInfos = new GainInfoBLE[NB_OF_HI_PROGRAMS];

                for (int i = 0; i < gainInfos.Length; i++)
                {
                    // Eleven 12-byte blocks fill the 132 bytes exactly; for example, program 3
                    // takes bytes 36 to 47.
                    byte[] singleProgramData = this.Data.Skip(i * 12).Take(12).ToArray();

                    gainInfos[i] = GainDataUtility.CreateGainInfoFromGainDataP6(singleProgramData);
                }

                return gainInfos;
            }
            // Dooku-Gain-Info (see LDL298-000051)
            else if (this.Data?.Length == 117)
            {
                var gainInfos = new GainInfoBLE[NB_OF_HI_PROGRAMS];

                // Nine 13-byte blocks fill all 117 bytes, so only indexes 0 to 8 are parsed and
                // the last two slots get defaults below.
                for (int i = 0; i < gainInfos.Length - 2; i++)
                {
                    byte[] singleProgramData = this.Data.Skip(i * 13).Take(13).ToArray();

                    gainInfos[i] = GainDataUtility.CreateGainInfoFromGainDataDooku(singleProgramData);
                }

                gainInfos[9] = GainInfoBLE.Default(true, false, 10);
                gainInfos[10] = GainInfoBLE.Default(true, false, 10);

                return gainInfos;
            }
            else if(this.Data?.Length == 24 )
            {
                // A 24-byte value is parsed as one program, so the result has a single entry.
                return new[] { GainDataUtility.CreateGainInfoFromGainDataWolverine(this.Data) };
            }
            else
            {
                return new[]
                {
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9),
                    GainInfoBLE.Default(true, false, 9)
                };
            }
        }

        /// <summary>
        /// programIndex must be below the length of the array built from the current data,
        /// otherwise the indexer throws. That length is 11 for most layouts but 1 for the 24-byte
        /// one.
        /// </summary>
        public GainInfoBLE GetGainInfo(byte programIndex)
        {
            return this.GetGainInfos()[programIndex];
        }

        public override string ToString()
        {
            GainInfoBLE[] gainInfos = this.GetGainInfos();
            StringBuilder retVal = new StringBuilder();

            for (int i = 0; i < gainInfos.Length; i++)
            {
                if (retVal.Length > 0)
                {
                    retVal.Append("\n");
                }

                retVal.Append($"{LABELS_FOR_PROGRAMS[i]}: ");

                // Continuation lines of a multi-line GainInfoBLE text get four spaces, so they
                // line up after a four-character prefix such as "P1: ".
                string[] lines =
                    gainInfos[i].ToString().Split('\n');

                for (int j = 0; j < lines.Length; j++)
                {
                    if (j > 0)
                    {
                        retVal.Append("\n");
                    }

                    retVal.Append($"{(j == 0 ? string.Empty : "    ")}{lines[j]}");
                }
            }

            return retVal.ToString();
        }
    }
}
