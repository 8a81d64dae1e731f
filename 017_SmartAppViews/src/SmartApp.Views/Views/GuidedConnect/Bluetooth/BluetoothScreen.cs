namespace SmartApp.Views.Views.GuidedConnect.Bluetooth
{
    /// <summary>
    /// Bluetooth is off: switch it on in the phone's settings.
    /// </summary>
    public class BluetoothScreen : GuidedConnectScreen
    {
        public BluetoothScreen()
        {
            AddText("BluetoothOffText");
            AddButton("GoToAppSettingsText", "GoToAppSettingsCommand");
        }
    }
}
