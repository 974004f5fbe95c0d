/// <summary>
/// Command collection that can add many commands with a single toolbar refresh.
/// </summary>
class OwnedCommandCollection : Nevron.UI.WinForm.Controls.NCommandCollection {
    private StyledToolbar toolbar;
    public OwnedCommandCollection(Nevron.UI.WinForm.Controls.NCommandParent ncommandParent_0) : base(ncommandParent_0) {
        StyledToolbar gClass = ncommandParent_0 as StyledToolbar;
        if (gClass != null) {
            toolbar = gClass;
        }
    }
    /// <summary>
    /// Updates are suspended only when the owner is a StyledToolbar. An exception while adding
    /// skips ResumeUpdates.
    /// </summary>
    public void AddCommands(Nevron.UI.WinForm.Controls.NCommand[] ncommand_0) {
        if (toolbar != null) {
            toolbar.SuspendUpdates();
        }
        for (int i = 0; i < ncommand_0.Length; i++) {
            base.List.Add(ncommand_0[i]);
        }
        if (toolbar != null) {
            toolbar.ResumeUpdates();
        }
    }
}
