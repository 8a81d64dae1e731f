/*
 * Translates the platform BLE library's property flags and adapter state into the contract enums
 * used by the rest of the communication layer.
 */
using CyveZo.XPlatform.RemoteCommunication.Contracts.Ble;

namespace BLE.XPlatform.RemoteCommunication
{
    public static class WrapperExtensions
    {
        /// <summary>
        /// Copies each listed flag one at a time, so bits without a listed counterpart are dropped;
        /// for example, Read|Notify maps to CharProperties.Read|Notify, and no flags gives None.
        /// </summary>
        internal static CharProperties ToCharProperties(this BLEProperty property)
        {
            CharProperties prop = CharProperties.None;
            if(property.HasFlag(BLEProperty.Broadcast)) prop |= CharProperties.Broadcast;
            if(property.HasFlag(BLEProperty.Read)) prop |= CharProperties.Read;
            if(property.HasFlag(BLEProperty.Notify)) prop |= CharProperties.Notify;
            if(property.HasFlag(BLEProperty.ExtendedProperties)) prop |= CharProperties.ExtendedProperties;
            if(property.HasFlag(BLEProperty.Indicate)) prop |= CharProperties.Indicate;
            if(property.HasFlag(BLEProperty.AuthenticatedSignedWrites)) prop |= CharProperties.AuthenticatedSignedWrites;
            if(property.HasFlag(BLEProperty.Write)) prop |= CharProperties.Write;
            if(property.HasFlag(BLEProperty.WriteWithoutResponse)) prop |= CharProperties.WriteWithoutResponse;
            return prop;
        }

        /// <summary>
        /// Only BluetoothOn counts as On; every other state, including values not listed, maps to
        /// Off.
        /// </summary>
        internal static BleManagerState ToBleManagerState(this BLEState state)
        {
            switch(state)
            {
                case BLEState.BluetoothOn: return BleManagerState.On;
            }
            return BleManagerState.Off;
        }
    }
}
