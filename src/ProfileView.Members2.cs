using Nevron.UI.WinForm.Controls;

public partial class ProfileView
{
  // Context menu commands: 7 syncs to the current output time (needs no profile links), 8 reverses
  // the profile's links, 11 seeks the next time step where a profiled node rises above its
  // threshold (SWMM results only).
  private void ncommand_7_Click(object sender, CommandEventArgs e) { this.SyncCommand_Click(sender, e); }
  private void ncommand_8_Click(object sender, CommandEventArgs e) { this.RefreshCommand_Click(sender, e); }
  private void ncommand_11_Click(object sender, CommandEventArgs e) { this.RedrawCommand_Click(sender, e); }
}
