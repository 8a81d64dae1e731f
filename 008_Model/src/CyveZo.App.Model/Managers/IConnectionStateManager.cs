namespace CyveZo.App.Model.Managers
{
    /// <summary>
    /// Keeps the instruments connected as the app and Bluetooth come and go.
    /// </summary>
    public interface IConnectionStateManager
    {
    }
}
