using System;

namespace SmartApp.Core
{
    /// <summary>
    /// Side of the head on which a sound processor is fitted.
    /// </summary>
	[Flags]
    public enum Side
    {
        Unknown,
        Right,
        Left,
        Both = Right | Left,
        None = Unknown,
        RIGHT = Right,
        LEFT = Left
    }
}
