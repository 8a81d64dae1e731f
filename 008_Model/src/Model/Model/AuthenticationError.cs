/*
 * Declares a void callback receiving an AuthException, the type of IConnectionManager's
 * AuthenticationError event.
 */
using CyveZo.App.HI;

namespace Model
{
    public delegate void AuthenticationError(AuthException authException);
}
