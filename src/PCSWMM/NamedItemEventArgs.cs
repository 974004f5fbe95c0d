/*
 * Event data pairing a name with a draggable tab; both public fields start null.
 */
using System;

namespace PCSWMM
{
    public class NamedItemEventArgs : EventArgs
    {
        public NamedItemEventArgs()
        {

        }




        public string name;

        public DraggableTab tab;
    }
}
