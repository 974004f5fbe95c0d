/*
 * Stores an image as PNG bytes alongside a rectangle, so a fresh Image can be rebuilt later while
 * the original is disposed at once. After ReleaseData, RestoreImage returns null.
 */
using System.Drawing;

public class ImageSnapshot
{
    private Rectangle m_rectangle;
    private byte[] m_arrayImage;

    public ImageSnapshot(System.Drawing.Image p_image, Rectangle p_rectangle)
    {
        this.m_rectangle = p_rectangle;

        System.IO.MemoryStream mStream = new System.IO.MemoryStream();
        System.Drawing.Imaging.ImageFormat format =
            System.Drawing.Imaging.ImageFormat.Png;
        p_image.Save(mStream, format);

        this.m_arrayImage = mStream.ToArray();
        mStream.Close();
        // The caller's image is disposed here and must not be used after construction.
        p_image.Dispose();
    }

    public Rectangle Bounds
    {
        get
        {
            return this.m_rectangle;
        }
    }

    /// <summary>
    /// Each call decodes a new Image for the caller to dispose; any failure yields null.
    /// </summary>
    public System.Drawing.Image RestoreImage()
    {
        System.Drawing.Image retVal = null;
        try
        {
            retVal = System.Drawing.Image.FromStream(new System.IO.MemoryStream(m_arrayImage));
        }
        catch
        {}

        return retVal;
    }

    public void ReleaseData()
    {
        if (m_arrayImage != null) m_arrayImage = null;
    }
}
