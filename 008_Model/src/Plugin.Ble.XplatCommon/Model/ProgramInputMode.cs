/*
 * Sparse explicit values. MonoDirectional aliases 7 and TVDirectFM aliases 14.
 */
namespace Model
{
    public enum ProgramInputMode
    {
        NoInputMode = 0,
        InputMode7 = 7,
        Omni = 8,
        AdaptiveDirectionality = 10,
        Softswitching = 11,
        InputMode14 = 14,
        BinauralDirectionality = 15,
        MonoDirectional = InputMode7,
        TVDirectFM = InputMode14
    }
}
