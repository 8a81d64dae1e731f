/*
 * Checks a device name against length limits before storing it through the inherited string
 * support.
 */
namespace CyveZo.App.HI.GN
{
    using System;
    using System.Text;
    using System.Threading.Tasks;

    public class GNDeviceName : StringProperty
    {
        public Task SetDeviceName(string name)
        {
            // Both limits must hold: 22 ASCII letters take 22 bytes and pass, while 22 two-byte
            // characters take 44 bytes and are rejected.
            if (name.Length <= 22 &&
                Encoding.UTF8.GetByteCount(name) < 44)
            {
                return this.SetString(name);
            }
            throw new ArgumentException(
                "Name " + name + " is not a valid name. It has to be less than 44 bytes and less than 22 characters");
        }

        public Task<string> GetDeviceName()
        {
            return this.ReadString();
        }
    }
}
