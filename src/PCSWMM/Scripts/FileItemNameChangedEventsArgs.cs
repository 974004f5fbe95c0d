/*
 * Event data for a rename that holds the old and new names as strings, both fixed when the object
 * is constructed.
 */
namespace PCSWMM.Scripts
{
    using System;

    public class FileItemNameChangedEventsArgs : EventArgs
    {
        internal FileItemNameChangedEventsArgs(string oldName, string newName)
        {
            this.OldName = oldName;
            this.NewName = newName;
        }

        internal string NewName { get; private set; }

        internal string OldName { get; private set; }
    }
}
