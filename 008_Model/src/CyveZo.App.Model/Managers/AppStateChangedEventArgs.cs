/*
 * Event data holding the previous and new app state, with flags for whether activity or focus
 * changed between them.
 */
using System;

namespace CyveZo.App.Model.Managers
{
    public class AppStateChangedEventArgs : EventArgs
    {
        public IAppState Old { get; }

        public IAppState New { get; }

        /// <summary>
        /// Both flags dereference Old and New, so reading them throws a NullReferenceException if
        /// either state was passed as null.
        /// </summary>
        public bool IsAppActiveChanged => Old.IsAppActive != New.IsAppActive;

        public bool IsAppFocusedChanged => Old.IsAppFocused != New.IsAppFocused;

        public AppStateChangedEventArgs(IAppState oldState, IAppState newState)
        {
            Old = oldState;
            New = newState;
        }
    }
}
