/*
 * Event data whose only payload is a public draggable tab field, null until assigned.
 */
using System;

namespace PCSWMM
{
    public class DragEventArgs2 : EventArgs
    {
        public DragEventArgs2()
        {

        }




        public DraggableTab tab;
    }
}
