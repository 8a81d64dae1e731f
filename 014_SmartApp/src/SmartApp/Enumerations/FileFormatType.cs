/*
 * Image encodings, where PNG is 0 and JPEG is 1.
 */
namespace SmartApp.Core.Enumerations
{
    public enum FileFormatType
    {
        PNG = 0,
        JPEG = 1,
    }
}
