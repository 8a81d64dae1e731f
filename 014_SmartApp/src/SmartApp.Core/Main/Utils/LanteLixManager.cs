using System;
using Common.Logging;

namespace SmartApp.Core
{
    /// <summary>
    /// Provides the access point to the <see cref="GnLogger"/> instances.
    /// See <see cref="GnLogger"/>.
    /// </summary>
    public class LanteLixManager : ILogManager
    {
        public ILogger GetLogger(Type type)
        {
            return new GnLogger(type.FullName);
        }

        public ILogger GetLogger<T>()
        {
            return new GnLogger(typeof(T).FullName);
        }
    }
}
