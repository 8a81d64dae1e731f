/*
 * Declares a parameterless void notification callback that carries no payload.
 */
namespace Model
{
    public delegate void DefaultFeatureValuesChanged();
}
