using System;
namespace CyveZo.App.HI
{
    public class HiHijackException : Exception
    {
        public HiHijackException(string message) : base(message)
        {}
    }
}
