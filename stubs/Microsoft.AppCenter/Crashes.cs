// Stand-in for Microsoft.AppCenter.Crashes: an error report goes to the standard error output instead of the
// AppCenter service, with its properties and text attachments.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public sealed class ErrorAttachmentLog
    {
        private ErrorAttachmentLog(string text, string fileName)
        {
            Text = text;
            FileName = fileName;
        }

        internal string Text { get; }
        internal string FileName { get; }

        public static ErrorAttachmentLog AttachmentWithText(string text, string fileName) => new ErrorAttachmentLog(text, fileName);
    }

    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params ErrorAttachmentLog[] attachments)
        {
            var lines = new List<string> { $"[AppCenter.Crashes] {exception?.GetType().FullName}: {exception?.Message}" };
            lines.AddRange((properties ?? new Dictionary<string, string>()).Select(p => $"  {p.Key} = {p.Value}"));
            lines.AddRange((attachments ?? new ErrorAttachmentLog[0]).Where(a => a != null).Select(a => $"  {a.FileName}:{Environment.NewLine}{a.Text}"));
            Console.Error.WriteLine(string.Join(Environment.NewLine, lines));
        }
    }
}
