namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// Used to mark the compiler generated embedded(local) types of nullable attributes
    /// </summary>
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}
