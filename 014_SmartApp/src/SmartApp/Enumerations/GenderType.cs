/*
 * Byte-backed gender codes. NotApplicable is 9, and values 3 to 8 have no name.
 */
namespace SmartApp.Core.Enumerations
{
    public enum GenderType : byte
    {
        Unknown,
        Male,
        Female,
        NotApplicable = 9
    }
}
