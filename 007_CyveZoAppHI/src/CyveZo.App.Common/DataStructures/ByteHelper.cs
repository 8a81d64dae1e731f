namespace CyveZo.App.Common.DataStructures
{
    public static class ByteHelper
    {
        /// <summary>
        /// Copies count bytes of data, starting at start, into a new array.
        /// </summary>
        public static byte[] GetRange(byte[] data, int start, int count)
        {
            var range = new byte[count];
            System.Array.Copy(data, start, range, 0, count);
            return range;
        }
    }
}
