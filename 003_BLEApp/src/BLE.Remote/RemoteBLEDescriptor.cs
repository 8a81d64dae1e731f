/*
 * Declares an internal descriptor type that holds no members.
 */
namespace BLE.Remote 
{
    internal class RemoteBLEDescriptor
	{
	}
}
