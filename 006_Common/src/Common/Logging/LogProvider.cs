namespace Common.Logging
{
    /// <summary>
    /// The place every class gets its logger from. The application sets <see cref="LogManager"/> at its start;
    /// until then the loggers handed out log nothing.
    /// </summary>
    public static class LogProvider
    {
        public static ILogManager LogManager { get; set; } = new NullLogManager();
    }
}
