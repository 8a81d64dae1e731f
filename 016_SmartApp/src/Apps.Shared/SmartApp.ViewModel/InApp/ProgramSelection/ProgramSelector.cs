/*
 * Keeps the list of program items and tracks which one is selected. SelectItem marks the matching
 * item as selected, clears the rest, then raises MenuItemSelectRequested with the id. Adding and
 * removing items raise no event, so after changing the list the caller calls RefreshProgramItems
 * to raise RefreshProgramItemsRequested; RemoveAllProgramItems does this itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SmartApp.ViewModel.InApp.ProgramSelection
{
    public class ProgramSelector
    {
        internal event EventHandler<MenuItemSelectRequestEventArgs> MenuItemSelectRequested;
        public event EventHandler<EventArgs> RefreshProgramItemsRequested;

        public ProgramSelector()
        {
            ProgramItems = new List<ProgramItem>();
        }

        public IList<ProgramItem> ProgramItems { get; }

        public void SelectItem(string itemId)
        {
            foreach (var programItem in ProgramItems)
            {
                // An id that matches no item leaves every item unselected, and the event is still
                // raised.
                programItem.Selected = programItem.Id == itemId;
            }
            MenuItemSelectRequested?.Invoke(this, new MenuItemSelectRequestEventArgs(itemId));
        }

        
        internal void AddProgramItem(ProgramItem programItem)
        {
            // An item whose id is already in the list is ignored, which keeps ids unique.
            if (ProgramItems.All(item => item.Id != programItem.Id))
            {
                ProgramItems.Add(programItem);
            }
        }

        internal void RemoveProgramItem(string programItemId)
        {
            var programItemToRemove = ProgramItems.FirstOrDefault(programItem => programItem.Id == programItemId);
            if (programItemToRemove != null)
            {
                ProgramItems.Remove(programItemToRemove);
            }
        }

        internal void RemoveAllProgramItems()
        {
            ProgramItems.Clear();
            RefreshProgramItems();
        }

        internal void RefreshProgramItems()
        {
            RefreshProgramItemsRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
