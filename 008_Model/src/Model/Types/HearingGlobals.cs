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
            // The cast keeps the number, so P1 to P4 must hold the same values in PresetIndex as
            // in ProgramIndex.
            switch (programIndex)
            {
                case ProgramIndex.P1:
                case ProgramIndex.P2:
                case ProgramIndex.P3:
                case ProgramIndex.P4:
                    return (PresetIndex)programIndex;
                case ProgramIndex.AutoPhone:
                    return PresetIndex.AutoPhone;
                case ProgramIndex.StreamerA:
                case ProgramIndex.StreamerB:
                case ProgramIndex.StreamerC:
                    return PresetIndex.Streamer;
                // Any program not listed above, including ones added later, falls to IPhoneBTB.
                default:
                    return PresetIndex.IPhoneBTB;
            }
        }
    }
}
