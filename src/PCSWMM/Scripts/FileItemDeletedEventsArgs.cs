/*
 * Event data for a deletion that carries the deleted item's string, set once by the internal
 * constructor.
 */
namespace PCSWMM.Scripts
{
    using System;

    public class FileItemDeletedEventsArgs : EventArgs
    {
        internal FileItemDeletedEventsArgs(string itemDeleted)
        {
            this.DeletedItem = itemDeleted;
        }

        internal string DeletedItem { get; private set; }
    }
}
