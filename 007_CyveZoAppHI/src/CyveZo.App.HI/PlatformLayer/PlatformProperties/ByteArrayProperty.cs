using System;
using CyveZo.App.HI.Platform;

namespace CyveZo.App.HI
{
    /// <summary>
    /// Property whose data is shown as colon separated hexadecimal bytes
    /// </summary>
    public class ByteArrayProperty : PlatformProperty
    {
        public string GetByteArray()
        {
            return Data == null || Data.Length == 0 ? "" : BitConverter.ToString(Data).Replace("-", ":");
        }

        public override string ToString()
        {
            return GetByteArray();
        }

    }
}
