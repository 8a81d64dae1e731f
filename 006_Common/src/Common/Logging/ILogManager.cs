/*
 * Source of loggers, requested either by System.Type or by generic type argument.
 */
namespace Common.Logging
{
    public interface ILogManager
    {
        ILogger GetLogger(System.Type type);
        ILogger GetLogger<T>();
    }
}
