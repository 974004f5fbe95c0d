internal partial class LayerGallery
{
    /// <summary>
    /// Docked in the table's side panel the layer list sits under the header with its edges
    /// overlapping the panel border; hosted elsewhere it is laid out inside the border.
    /// </summary>
    internal void SetDocked(bool docked) => this.SetUseHeaderOffset(docked);
}
