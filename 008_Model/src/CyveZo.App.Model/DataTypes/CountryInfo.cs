/*
 * Holds a country's name and code as two freely settable strings.
 */
namespace CyveZo.App.Model.DataTypes
{
    public class CountryInfo
    {
        public string Name { get; set; }
        public string CountryCode { get; set; }
    }
}
