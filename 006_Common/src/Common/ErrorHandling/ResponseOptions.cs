/*
 * Factory for the two stock response options, Ok and Cancel. Each call returns a new instance
 * whose setters are reachable only inside this class, so callers see the read-only
 * IResponseOption.
 */
using System;

namespace Common.ErrorHandling
{
    public static class ResponseOptions
    {
        private static readonly string OkCaption = "Ok";
        private static readonly string CancelCaption = "Cancel";

        public static IResponseOption CreateOKResponseOption(Action<object> action = null, bool isDestructive = false)
        {
            // Ok may be flagged destructive but is never marked as cancel; with no action passed,
            // Action is null.
            return new ResponseOptionImpl() { Action = action, Caption = OkCaption, IsDestructive = isDestructive };
        }

        public static IResponseOption CreateCancelResponseOption(Action<object> action = null)
        {
            // Cancel is always marked as cancel and never as destructive.
            return new ResponseOptionImpl() { Action = action, Caption = CancelCaption, IsCancel = true };
        }

        private class ResponseOptionImpl : IResponseOption
        {
            public string Caption { get; set; }
            public Action<object> Action { get; set; }
            public bool IsDestructive { get; set; }
            public bool IsCancel { get; set; }
        }
    }
}
