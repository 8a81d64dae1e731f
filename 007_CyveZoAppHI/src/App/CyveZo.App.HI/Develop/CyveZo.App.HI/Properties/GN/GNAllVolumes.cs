/*
 * Formats a cached volume characteristic as three tables, one per streaming mode. Each program
 * takes nine bytes: three triplets of mic, stream and unmute values, one triplet per mode in turn.
 */
namespace CyveZo.App.HI.GN
{
    using System.Text;
    using CyveZo.App.HI.Platform;

    public class GNAllVolumes : PlatformProperty
    {
        private readonly string[] LABELS_FOR_PROGRAMS = new string[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC" };

        public override string ToString()
        {
            if (this.Data == null
                || this.Data.Length == 0)
            {
                return "NoData";
            }
            else
            {
                int nbOfBytes = this.Data.Length;
                StringBuilder sb = new StringBuilder();

                sb.AppendLine("No Streaming:");
                sb.AppendLine($"    Mic | Stream | Unmute");
                // Steps of nine walk program by program, and the start offsets 0, 3 and 6 pick
                // each mode's triplet. i / 9 recovers the program label: in the BTB loop, i = 12
                // gives program 1 ("P2") with bytes 12 to 14.
                for (int i = 0; i < nbOfBytes; i += 9)
                {
                    // The interpolated string turns doubled braces into single ones, so
                    // string.Format receives "{0, 3}" style placeholders that right-align each
                    // value in three characters.
                    sb.AppendLine(
                        string.Format(
                            $"{{0, 3}} {{1,3}} |    {{2, 3}} |    {{3, 3}}",
                            this.LABELS_FOR_PROGRAMS[i / 9] + ":",
                            this.Data[i],
                            this.Data[i + 1],
                            this.Data[i + 2]));
                }

                sb.AppendLine("\nBTB Streaming:");
                sb.AppendLine($"    Mic | Stream | Unmute");
                for (int i = 3; i < nbOfBytes; i += 9)
                {
                    sb.AppendLine(
                        string.Format(
                            $"{{0, 3}} {{1,3}} |    {{2, 3}} |    {{3, 3}}",
                            this.LABELS_FOR_PROGRAMS[i / 9] + ":",
                            this.Data[i],
                            this.Data[i + 1],
                            this.Data[i + 2]));
                }

                sb.AppendLine("\niPhone Streaming:");
                sb.AppendLine($"    Mic | Stream | Unmute");
                for (int i = 6; i < nbOfBytes; i += 9)
                {
                    sb.AppendLine(
                        string.Format(
                            $"{{0, 3}} {{1,3}} |    {{2, 3}} |    {{3, 3}}",
                            this.LABELS_FOR_PROGRAMS[i / 9] + ":",
                            this.Data[i],
                            this.Data[i + 1],
                            this.Data[i + 2]));
                }

                return sb.ToString();
            }
        }
    }
}
