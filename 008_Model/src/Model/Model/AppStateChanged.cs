/*
 * Declares an internal void callback signature that is handed one isActive flag.
 */
namespace Model
{
    internal delegate void AppStateChanged(bool isActive);
}
