/*
 * Stores a map text label with its coordinates, an optional anchor node name and font settings. It
 * builds a System.Drawing Font from those settings for drawing.
 */
namespace PCSWMM
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    [Serializable]
    public class TMapLabel : TObject
    {
        public string Text;
        public double X;
        public double Y;
        public string AnchorNode;
        public string FontName;
        public int FontSize;
        public bool FontBold;
        public bool FontItalic;

        public TMapLabel()
        {
            this.X = 0.0;
            this.Y = 0.0;
            this.AnchorNode = null;
            this.Text = string.Empty;
            this.FontName = "Arial";
            this.FontSize = 10;
            this.FontBold = false;
            this.FontItalic = false;
        }

        public Font CreateFont()
        {
            // Bold and italic combine as flags, so setting both gives Bold | Italic. Each call
            // returns a new Font, which is IDisposable.
            FontStyle style = FontStyle.Regular;
            if (this.FontBold)
            {
                style = FontStyle.Bold;
            }
            if (this.FontItalic)
            {
                style |= FontStyle.Italic;
            }
            return new Font(this.FontName, (float)this.FontSize, style);
        }
    }
}
