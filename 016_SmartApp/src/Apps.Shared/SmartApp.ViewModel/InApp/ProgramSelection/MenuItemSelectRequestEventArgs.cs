/*
 * Carries the id of the program item whose selection ProgramSelector announces.
 */
using System;

namespace SmartApp.ViewModel.InApp.ProgramSelection
{
    class MenuItemSelectRequestEventArgs : EventArgs
    {
        public MenuItemSelectRequestEventArgs(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }
}
