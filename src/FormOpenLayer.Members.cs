public partial class FormOpenLayer
{
    /// <summary>
    /// True only while the form is visible and has not been disposed.
    /// </summary>
    internal bool IsOpen() => this.Visible && !this.IsDisposed;
}
