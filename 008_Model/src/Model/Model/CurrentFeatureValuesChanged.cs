/*
 * Declares a parameterless void notification callback with no payload about what changed.
 */
namespace Model
{
    public delegate void CurrentFeatureValuesChanged();
}
