/*
 * Extension that runs an action only when the boolean is true.
 */
using System;

namespace CyveZo.App.Common.Extensions
{
    public static class BooleanExtensions
    {
        public static void OnTrue(this bool value, Action action)
        {
            if (value)
            {
                action();
            }
        }
    }
}
