/*
 * Event data carrying a draggable tab and a handled flag. The tab is fixed at construction through
 * a private setter, while internal code can read it and mark the event handled.
 */
using System;

namespace PCSWMM
{
    public class DockEventArgs : EventArgs
    {
        internal DraggableTab GetTab()
        {
            return tab;
        }

        private void SetTab(DraggableTab value)
        {
            tab = value;
        }

        internal bool GetHandled()
        {
            return handled;
        }

        internal void SetHandled(bool value)
        {
            handled = value;
        }



        internal DockEventArgs(DraggableTab tab)
        {
            SetTab(tab);
        }
        private DraggableTab tab;

        private bool handled;
    }
}
