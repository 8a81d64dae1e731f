/*
 * Splits the cached standard-feature bytes into one StandardFeaturesBLE per program and writes
 * them back as one packed buffer. GetAllStdFeatures picks the layout from the data length, and
 * IsP5P6 and IsDooku read flags from its first entry. SetAllStdFeatures uses IsP5P6 to choose the
 * packing, so the write layout follows the last cached data rather than the argument.
 */
namespace CyveZo.App.HI.GN
{
    using System;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;
    using CyveZo.App.HI.Platform;

    public class GNAllStdFeatures : PlatformProperty
    {
        public const int NbOfProgramsWithStdFeaturesP5P6 = 4;
        public const int NbOfProgramsWithStdFeaturesDooku = 9;

        private readonly string[] LABELS_FOR_PROGRAMS = new string[] { "P1", "P2", "P3", "P4", "--", "AP", "SA", "SB", "SC" };

        public StandardFeaturesBLE[] GetAllStdFeatures()
        {
            int nbOfPrograms = 0;
            int nbOfStdFeaturesPerProgram = 0;

            if (this.Data != null)
            {
                // 32 bytes is four programs of eight features; 81 bytes is nine programs of nine.
                if (this.Data.Length == 32)
                {
                    // P5P6
                    nbOfPrograms = GNAllStdFeatures.NbOfProgramsWithStdFeaturesP5P6;
                    nbOfStdFeaturesPerProgram = 8;
                }
                else if (this.Data.Length == 81)
                {
                    // Dooku
                    nbOfPrograms = GNAllStdFeatures.NbOfProgramsWithStdFeaturesDooku;
                    nbOfStdFeaturesPerProgram = 9;
                }
            }

            // Null or any other length leaves nbOfPrograms at 0 and returns four defaults of eight
            // features each.
            if (nbOfPrograms == 0)
            {
                return new StandardFeaturesBLE[] { StandardFeaturesBLE.Default(8), StandardFeaturesBLE.Default(8), StandardFeaturesBLE.Default(8), StandardFeaturesBLE.Default(8) };
            }
            else
            {
                StandardFeaturesBLE[] formattedFeatures = new StandardFeaturesBLE[nbOfPrograms];
                for (int i = 0; i < nbOfPrograms; i++)
                {
                    // Each slice starts at i times the per-program size; in the 81-byte layout,
                    // program 2 reads bytes 18 to 26.
                    formattedFeatures[i] = new StandardFeaturesBLE(this.Data.Skip(i * nbOfStdFeaturesPerProgram).Take(nbOfStdFeaturesPerProgram).ToArray());
                }
                return formattedFeatures;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the instrument that returns the given features is a P5 or P6.
        /// </summary>
        public bool IsP5P6 => this.GetAllStdFeatures()[0].IsP5P6;

        /// <summary>
        /// Gets a value indicating whether the instrument that returns the given features is a Dooku.
        /// </summary>
        public bool IsDooku => this.GetAllStdFeatures()[0].IsDooku;

        public override string ToString()
        {
            StandardFeaturesBLE[] allStdFeatures =
                this.GetAllStdFeatures();
            StringBuilder retVal = new StringBuilder();
            retVal.Append("    F1 F2 F3 F4 F5 F6 F7 F8"
                + (this.IsDooku ? " F9" : "")
                + "\n");
            for (byte i = 0; i < allStdFeatures.Length; i++)
            {
                // The label is joined into the format string and only placeholder {1} is used, so
                // the i + 1 argument never appears in the output.
                retVal.AppendFormat(
                    this.LABELS_FOR_PROGRAMS[i] + ": {1}",
                    i + 1,
                    allStdFeatures[i].ToString());
                if (i < allStdFeatures.Length - 1)
                {
                    retVal.Append("\n");
                }
            }

            return retVal.ToString();
        }

        public async Task SetAllStdFeatures(StandardFeaturesBLE[] allStdFeatures)
        {
            // Null input, a count other than four or nine, or any entry with a null array returns
            // without writing and without an error.
            if (allStdFeatures == null
                || allStdFeatures.Length != 4 && allStdFeatures.Length != 9)
            {
                return;
            }
            else
            {
                for (int i = 0; i < allStdFeatures.Length; i++)
                {
                    if (allStdFeatures[i].StandardFeaturesArray == null)
                    {
                        return;
                    }
                }
            }

            // The layout comes from the cached data, not from allStdFeatures.Length, so the
            // property must have been read before writing. For P5P6 the buffer is 4 × 8 = 32
            // bytes.
            int nbOfPrograms = this.IsP5P6 ?
                GNAllStdFeatures.NbOfProgramsWithStdFeaturesP5P6 :
                GNAllStdFeatures.NbOfProgramsWithStdFeaturesDooku;
            int nbOfStdFeaturesPerProgram = (this.IsP5P6 ?
                8 :
                9);
            byte[] data = new byte[nbOfPrograms * nbOfStdFeaturesPerProgram];
            for (byte i = 0; i < nbOfPrograms; i++)
            {
                // Each program's array is copied into its own slice; for example, program 2 in the
                // P5P6 layout lands at offset 16. Each array must hold at least the per-program
                // byte count for BlockCopy to succeed.
                Buffer.BlockCopy(
                    allStdFeatures[i].StandardFeaturesArray,
                    0,
                    data,
                    i * nbOfStdFeaturesPerProgram,
                    nbOfStdFeaturesPerProgram);
            }

            await this.Write(data);
        }
    }
}
