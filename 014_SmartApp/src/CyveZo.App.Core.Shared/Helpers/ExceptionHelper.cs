using System;
using System.Text;

namespace SmartApp.Core.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// The exception and each inner exception, with their messages and stack traces, as one text.
        /// </summary>
        public static string FlattenException(this Exception exception)
        {
            var text = new StringBuilder();
            for (var current = exception; current != null; current = current.InnerException)
            {
                text.AppendLine($"{current.GetType().FullName}: {current.Message}");
                text.AppendLine(current.StackTrace);
            }
            return text.ToString();
        }
    }
}
