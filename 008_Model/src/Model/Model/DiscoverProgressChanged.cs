/*
 * Declares a callback receiving discovery progress as a double, the type of IConnectionManager's
 * DiscoverProgressChanged event.
 */
namespace Model
{
    public delegate void DiscoverProgressChanged(double discoverProgress);
}
