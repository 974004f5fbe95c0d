/*
 * Converts between pixels and physical units for a given horizontal and vertical DPI, with a
 * shared 96×96 default instance.
 */
using System.Drawing;


  public class DpiScale
  {
    private static DpiScale defaultScale = new DpiScale(96f, 96f);
    private float dpiX;
    private float dpiY;

    public static DpiScale GetDefault()
    {
      return DpiScale.defaultScale;
    }

    public float DpiX()
    {
      return this.dpiX;
    }

    public float DpiY()
    {
      return this.dpiY;
    }

    public DpiScale(float dpiX, float dpiY)
    {
      this.dpiX = dpiX;
      this.dpiY = dpiY;
    }

    public float TwipsToPixels(int twips)
    {
      // An inch is 1440 twips, so 720 twips at 96 dpi give 48 pixels. Only the horizontal DPI is
      // used here.
      return (float) twips / 1440f * this.dpiX;
    }

    public FloatPoint ToInches(float x, float y)
    {
      return new FloatPoint(x / this.dpiX, y / this.dpiY);
    }

    public FloatPoint PointToInches(Point point)
    {
      return new FloatPoint((float) point.X / this.dpiX, (float) point.Y / this.dpiY);
    }

    internal Font ScaleFont(Font font)
    {
      // This value is in inches, not points. For example, 12 pt becomes 12/72 ≈ 0.167 in, and
      // times a vertical DPI of 96 that gives a 16-pixel font.
      float sizeInPoints = font.SizeInPoints / 72f;
      float num = sizeInPoints * this.DpiY();
      return new Font(font.Name, num, font.Style, GraphicsUnit.Pixel);
    }
  }
