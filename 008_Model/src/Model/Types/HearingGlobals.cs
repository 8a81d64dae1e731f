namespace Model
{
    public static class HearingGlobals
    {
        /// <summary>
        /// The preset a program belongs to: the manual programs their own, the auto phone program, the streamer programs
        /// and the phone and BTB programs.
        /// </summary>
        public static PresetIndex PresetIndexFromProgramIndex(ProgramIndex programIndex)
        {
            switch ((int)programIndex)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    return (PresetIndex)(int)programIndex;
                case 5:
                    return PresetIndex.AutoPhone;
                case 6:
                case 7:
                case 8:
                    return PresetIndex.Streamer;
                default:
                    return PresetIndex.IPhoneBTB;
            }
        }
    }
}
