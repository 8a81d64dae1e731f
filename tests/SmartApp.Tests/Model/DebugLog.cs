using System;
using System.Linq;
using System.Reflection;
using Common.Logging;
namespace SmartApp.Tests.Model
{
    public class ConsoleLogger : DispatchProxy
    {
        public string Name;
        protected override object Invoke(MethodInfo method, object[] args)
        {
            var message = args.OfType<string>().First();
            var arguments = (object[])args.Last();
            var exception = args.OfType<Exception>().FirstOrDefault();
            string text; try { text = string.Format(message, arguments); } catch { text = message; }
            System.IO.File.AppendAllText("/tmp/testlog.txt", $"{DateTime.Now:HH:mm:ss.fff} {method.Name} {Name}: {text}{(exception == null ? "" : " / " + exception.GetType().Name + " " + exception.Message)}\n");
            return null;
        }
    }
    public class ConsoleLogManager : ILogManager
    {
        public ILogger GetLogger(Type type) { var l = DispatchProxy.Create<ILogger, ConsoleLogger>(); ((ConsoleLogger)(object)l).Name = type.Name; return l; }
        public ILogger GetLogger<T>() => GetLogger(typeof(T));
    }
}
