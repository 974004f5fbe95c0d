using System.Collections.Generic;

namespace PCSWMM
{
    public partial class AttributesControl
    {
        /// <summary>
        /// The title and OK button text of a picker opened from a field shown here: the title is
        /// the field caption followed by what is shown (the shape's uid, or the layer and how many
        /// of its shapes are selected); the OK text names the same. With nothing shown, the title
        /// is the caption and the OK text is null, so the button keeps its text.
        /// </summary>
        internal void GetPickerTexts(string caption, out string title, out string okText)
        {
            okText = null;
            if (this.shownShape != null)
            {
                okText = this.shownShape.Layer.Name + " " + AppHelpers.GetShapeLabel(this.shownShape, null);
            }
            else if (this.selectionLayer != null)
            {
                List<long> ids = AppHelpers.GetSelectedShapeIds(this.selectionLayer);
                okText = this.selectionLayer.Name + " (" + ids.Count + ")";
            }
            title = string.IsNullOrEmpty(okText) ? caption : caption + AppConstants.ColonSeparator() + okText;
        }
    }
}
