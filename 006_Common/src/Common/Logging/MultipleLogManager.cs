/*
 * Combines several log managers: each logger request returns one MultipleLogger built from the
 * matching logger of every wrapped manager. The array constructor funnels into the sequence
 * constructor.
 */
using System.Linq;
using System.Collections.Generic;
#nullable enable

namespace Common.Logging
{
    public class MultipleLogManager : ILogManager
    {
        private readonly IEnumerable<ILogManager> _logManagers;

        /// <summary>
        /// The params array is copied with ToList, so later changes to the array have no effect; a
        /// null array makes ToList throw.
        /// </summary>
        public MultipleLogManager(
            params ILogManager[] logManagers) : this(logManagers.ToList())
        {
        }

        public MultipleLogManager(
            IEnumerable<ILogManager> logManagers)
        {
            _logManagers = logManagers;
        }

        public ILogger GetLogger(System.Type type)
        {
            // Select is deferred, so GetLogger on the wrapped managers runs again each time the
            // returned logger enumerates its loggers.
            return new MultipleLogger(_logManagers.Select(e => e.GetLogger(type)));
        }

        public ILogger GetLogger<T>()
        {
            return new MultipleLogger(_logManagers.Select(e => e.GetLogger<T>()));
        }
    }
}
