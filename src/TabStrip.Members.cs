/*
 * Forwards other names to the tab strip's members. IconMode is reachable as genum4_0, mode and
 * iconSize, but only genum4_0 can write it. The remaining members pass through to SelectedTab,
 * Margin and IsToolbarIconSize.
 */
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Other names under which callers reach the tab strip.
/// </summary>
public partial class TabStrip
{
    internal FormMain.ExportMode genum4_0
    {
        get { return this.IconMode; }
        set { this.IconMode = value; }
    }

    internal FormMain.ExportMode mode => this.IconMode;

    internal FormMain.ExportMode iconSize => this.IconMode;

    internal DraggableTab GetSelectedTab() => this.SelectedTab;

    internal void SetTabOffset(int offset) => this.Margin = offset;

    internal bool MatchesIconSize(NToolbar toolbar, FormMain.ExportMode mode) => this.IsToolbarIconSize(toolbar, mode);
}
