namespace SmartApp.Core
{
    public static class SideExtensions
    {
        /// <summary>
        /// The side across the head; an unknown side has none.
        /// </summary>
        public static Side GetOppositeSide(this Side side)
        {
            switch (side)
            {
                case Side.Left:
                    return Side.Right;
                case Side.Right:
                    return Side.Left;
                default:
                    return Side.Unknown;
            }
        }

        /// <summary>
        /// The side of the sound processor that is the given hearing instrument of the model.
        /// </summary>
        public static Side GetSoundProcessorSide(this Model.HearingInstrumentSide side)
        {
            return side == Model.HearingInstrumentSide.Left ? Side.Left : Side.Right;
        }
    }
}
