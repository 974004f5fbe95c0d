/// <summary>
/// A command collection tied to a StyledToolbar parent that can add a batch of commands while the
/// toolbar's updates are suspended, so the toolbar is refreshed once rather than after each
/// command.
/// </summary>
class OwnedCommandCollection : Nevron.UI.WinForm.Controls.NCommandCollection {
    private StyledToolbar toolbar;
    public OwnedCommandCollection(Nevron.UI.WinForm.Controls.NCommandParent parent) : base(parent) {
        StyledToolbar styledToolbar = parent as StyledToolbar;
        if (styledToolbar != null) {
            toolbar = styledToolbar;
        }
    }
    /// <summary>
    /// Commands go straight into the base List. With any parent other than a StyledToolbar, they
    /// are added without suspension.
    /// </summary>
    public void AddCommands(Nevron.UI.WinForm.Controls.NCommand[] commands) {
        if (toolbar != null) {
            toolbar.SuspendUpdates();
        }
        for (int i = 0; i < commands.Length; i++) {
            base.List.Add(commands[i]);
        }
        if (toolbar != null) {
            toolbar.ResumeUpdates();
        }
    }
}
