/*
 * One selectable answer to a presented message: a caption, destructive and cancel flags, and an
 * action taking an object argument.
 */
using System;

namespace Common.ErrorHandling
{
    public interface IResponseOption
    {
        string Caption { get; }
        bool IsDestructive { get; }

        bool IsCancel { get; }
        Action<object> Action { get; }
    }
}
