/*
 * Log manager that returns one shared, static NullLogger for every type requested, so logging
 * through it has no effect.
 */
#nullable enable

namespace Common.Logging
{
    public class NullLogManager : ILogManager
    {
        /// <summary>
        /// NullLogger holds no state, so a single instance serves every caller.
        /// </summary>
        private static readonly NullLogger NullLogger =
            new NullLogger();
        public ILogger GetLogger(System.Type type)
        {
            return NullLogger;
        }

        public ILogger GetLogger<T>()
        {
            return NullLogger;
        }
    }
}
