/*
 * Holds one selectable icon: its image, a preview image, display text, palette and resize mode.
 * IconKey comes from the picture's Tag when one exists, and ToString returns DisplayText.
 */
using System.Drawing;
using PCSWMM.Enums;

public class IconEntry
  {
    public string IconKey;
    public Image Picture;
    public Image PreviewPicture;
    public string DisplayText;
    public IconPalette Palette;
    public TResize ResizeMode;

    public IconEntry(Image picture)
    {
      this.Picture = picture;
      this.ResizeMode = TResize.UpperLeft;
      // ResizeMode defaults to UpperLeft. IconKey stays null when the picture or its Tag is null.
      if (picture == null || picture.Tag == null)
        return;
      this.IconKey = picture.Tag.ToString();
    }

    public override string ToString()
    {
      return this.DisplayText;
    }
  }
