using System;

namespace SmartApp.Core.Exceptions
{
    /// <summary>
    /// The files of a firmware update bundle don't match the hash its verification signature gives.
    /// </summary>
    public class ZipBundleHashNotValidException : Exception
    {
        public ZipBundleHashNotValidException(string message)
            : base(message)
        {
        }
    }
}
