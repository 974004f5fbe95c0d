public partial class FormOptionsEditor : HelpAwareForm
{
    private static int defaultPageIndex = 0;
    /// <summary>
    /// Static, so every editor shares it; -1 matches no zero-based page index.
    /// </summary>
    private static int lastSelectedIndex = -1;
    private static class KeyPressHandlers
    {
        /// <summary>
        /// Static delegate shared by all instances; null until something assigns it.
        /// </summary>
        public static System.Windows.Forms.KeyPressEventHandler KeyPressCallback;
    }
}
