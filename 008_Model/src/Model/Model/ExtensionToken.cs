/*
 * Internal enum of fifteen members with implicit values 0 through 14.
 */
namespace Model
{
    enum ExtensionToken
    {
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        I,
        J,
        K,
        L,
        M,
        N,
        O
    }
}
