/*
 * Locks a viewer for a piece of work and unlocks it afterwards, but only when this instance took
 * the lock. If the viewer was already locked, ReleaseLock leaves it locked, so a nested user
 * cannot unlock an outer one.
 */
using System;
using TatukGIS.NDK;

internal class ViewerLock
{
    // Fields
    private bool lockAcquired;
    private IGIS_Viewer viewer;

    // Methods
    internal ViewerLock(IGIS_Viewer targetViewer)
    {
        // A null target falls back to the main form's viewer.
        if (targetViewer == null)
        {
            viewer = AppContext.MainForm.tgis_ViewerWnd_0;
        }
        else
        {
            viewer = targetViewer;
        }
        if (viewer != null)
        {
            if (viewer.IsLocked)
            {
                lockAcquired = false;
            }
            else
            {
                lockAcquired = true;
                viewer.Lock();
            }
        }
    }

    internal void ReleaseLock()
    {
        if (lockAcquired)
        {
            viewer.Unlock();
        }
    }
}
