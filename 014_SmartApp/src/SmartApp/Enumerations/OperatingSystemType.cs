/*
 * Platform kinds starting at iOS = 1, with Unknown = 3. The value 0 has no name.
 */
namespace SmartApp.Core.Enumerations
{
    public enum PlatformType
    {
        iOS = 1,
        Android,
        Unknown
    }
}
