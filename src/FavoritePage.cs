/*
 * Holds one favorite data-source page: an int id, a Win32 colour code, a title and a description,
 * plus two grid cell styles whose back colour follows the page colour. Setting Color keeps
 * ColorCode and both styles in step. ToRecord2 writes a page as a tab-separated line, and
 * ParseLine and FromFields read it back, returning null for anything malformed.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

using Nevron.UI.WinForm.Controls;
using PCSWMM;

internal class FavoritePage : BaseFavorite
{
    private int favoriteId;
    private int colorCode;
    private string title;
    private string description;
    private Color color;
    private DataGridViewCellStyle generalStyle;
    private DataGridViewCellStyle numericStyle;
    internal int FavoriteId
    {
        get
        {
            return this.favoriteId;
        }
        set
        {
            this.favoriteId = value;
        }
    }
    /// <summary>
    /// Setting this alone does not change Color or the styles; only the Color setter updates all
    /// three.
    /// </summary>
    internal int ColorCode
    {
        get
        {
            return this.colorCode;
        }
        set
        {
            this.colorCode = value;
        }
    }
    internal string Title
    {
        get
        {
            return this.title;
        }
        set
        {
            this.title = value;
        }
    }
    internal string Description
    {
        get
        {
            return this.description;
        }
        set
        {
            this.description = value;
        }
    }
    /// <summary>
    /// Keeps ColorCode and both style back colours in step. The styles must exist before this is
    /// set, which is why both constructors create them first.
    /// </summary>
    internal Color Color
    {
        get
        {
            return this.color;
        }
        set
        {
            this.color = value;
            this.ColorCode = ColorTranslator.ToWin32(this.color);
            this.generalStyle.BackColor = this.Color;
            this.numericStyle.BackColor = this.Color;
        }
    }

    public DataGridViewCellStyle GeneralStyle {
        get
        {
            return this.generalStyle;
        }
        private set
        {
            this.generalStyle = value;
            this.generalStyle.BackColor = this.Color;
        }
    }
    public DataGridViewCellStyle NumericStyle
    {
        get
        {
            return this.numericStyle;
        }
        // Numeric cells are right-aligned; both styles take the current Color when assigned.
        private set
        {
            this.numericStyle = value;
            this.numericStyle.BackColor = this.Color;
            this.numericStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }
    }


    /// <summary>
    /// Leaves id, colour code and description at their defaults, so Color stays Color.Empty.
    /// </summary>
    internal FavoritePage(string title)
        : base(title)
    {
        GeneralStyle = this.CreateStyle();
        NumericStyle = this.CreateStyle();
        Title = title;
    }
    /// <summary>
    /// The styles are built before Color is assigned, because its setter writes to them; that
    /// setter also recomputes ColorCode from the converted colour.
    /// </summary>
    internal FavoritePage(int id, int colorCode, string title, string description)
        : base(title)
    {
        GeneralStyle = this.CreateStyle();
        NumericStyle = this.CreateStyle();
        FavoriteId = id;
        ColorCode = colorCode;
        Title = title;
        Description = description;
        Color = ColorTranslator.FromWin32(colorCode);
    }
    /// <summary>
    /// Clones the main GIS table's default style and tags it with this page, so a cell's style
    /// leads back to its page.
    /// </summary>
    private DataGridViewCellStyle CreateStyle()
    {
        DataGridViewCellStyle dataGridViewCellStyle = AppContext.MainForm.GIStable.CloneDefaultCellStyle();
        dataGridViewCellStyle.Tag = this;
        return dataGridViewCellStyle;
    }
    /// <summary>
    /// A null favorite is never a duplicate; otherwise Title is compared with the other favorite's
    /// display name using AppHelpers.EqualsIgnoreCaseTrimmed.
    /// </summary>
    internal override bool IsDuplicateOf(BaseFavorite favorite)
    {
        return favorite != null && AppHelpers.EqualsIgnoreCaseTrimmed(Title, favorite.GetDisplayName());
    }
    internal override string GetDisplayName()
    {
        return Title;
    }
    internal override string GetDetails()
    {
        return Description;
    }
    public override string ToString()
    {
        return string.Format("{0} ({1})", Title, FavoriteId);
    }
    /// <summary>
    /// Joins id, colour code, title and description with tabs, so 7, 255, Roads and Main give
    /// "7\t255\tRoads\tMain". A tab inside Title or Description produces more than four fields, so
    /// that line reads back as null.
    /// </summary>
    public string ToRecord2()
    {
        return string.Format("{0}\t{1}\t{2}\t{3}", FavoriteId, ColorCode, Title, Description);
    }
    internal static FavoritePage ParseLine(string line)
    {
        char[] separator = new char[] { '\t' };
        return FavoritePage.FromFields(line?.Split(separator));
    }
    /// <summary>
    /// Needs exactly four fields. A non-numeric or out-of-range id or colour code makes
    /// Convert.ToInt32 throw, which is caught and turned into null.
    /// </summary>
    internal static FavoritePage FromFields(string[] fields)
    {
        if (fields == null || fields.Length != 4)
        {
            return null;
        }
        try
        {
            int id = Convert.ToInt32(fields[0]);
            int colorCode = Convert.ToInt32(fields[1]);

            return new FavoritePage(id, colorCode, fields[2], fields[3]);

        }
        catch (Exception)
        {
        }
        return null;
    }
    /// <summary>
    /// Unlike GeneralStyle, this style is cloned from the given grid and is not kept by the page.
    /// </summary>
    internal DataGridViewCellStyle CreateStyleFor(ScrollableDataGridView grid)
    {
        DataGridViewCellStyle dataGridViewCellStyle = grid.DefaultCellStyle.Clone();
        dataGridViewCellStyle.BackColor = Color;
        dataGridViewCellStyle.Tag = this;
        return dataGridViewCellStyle;
    }
    /// <summary>
    /// Returns a 16x16 bitmap filled with Color and outlined in the palette's ControlBorder;
    /// drawing the rectangle to 15,15 covers pixels 0 to 15, so the outline sits on the outer edge.
    /// The caller owns the bitmap.
    /// </summary>
    internal Image CreateSwatchImage()
    {
        Bitmap bitmap = new Bitmap(16, 16);
        Graphics graphics = Graphics.FromImage(bitmap);
        graphics.Clear(Color);
        Pen pen = new Pen(NUIManager.Palette.ControlBorder);
        graphics.DrawRectangle(pen, 0, 0, 15, 15);
        pen.Dispose();
        return bitmap;
    }
}
