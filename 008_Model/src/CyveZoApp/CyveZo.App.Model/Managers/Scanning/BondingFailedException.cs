/*
 * Parameterless exception type with no message, data or inner exception of its own.
 */
using System;

namespace CyveZo.App.Model.Managers.Scanning
{
    public class BondingFailedException : Exception
    {
        public BondingFailedException() : base()
        {
        }
    }
}
