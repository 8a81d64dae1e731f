/*
 * Parameterless callback with no return value.
 */
namespace Model
{
    public delegate void TrustedBondRequired();
}
