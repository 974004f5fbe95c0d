/*
 * Writes bitmaps as frames of an AVI file through the Video for Windows functions in avifil32. The
 * constructor initialises the library and creates the file; AddFrame must come first, since it
 * reads the bitmap's size and pixel depth, creates the video stream, optionally wraps it in a
 * compressed stream and sets its format before writing. WriteFrame then appends frames at
 * increasing positions to whichever stream exists, and Close releases the streams, the file and
 * the library. Compressor index 1 selects MSVC, other indexes below 2 select CVID, and higher
 * indexes write raw frames.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

public class VideoEncoder
{
    public VideoEncoder(string fileName, int frameRate, int compressor)
    {
        NativeMethods.AVIFileInit();

        // opens a avi file (create new file)
        int result;
        // The file handle is received through a 64-bit or 32-bit variable depending on
        // FormMain.FilledOptionEnabled and then wrapped in an IntPtr; 4097 combines OpenCreate
        // (4096) and OpenWrite (1).
        if (FormMain.FilledOptionEnabled)
        {
            long handle64 = 0L;
            result = NativeMethods.AVIFileOpen(ref handle64, fileName, 4097, 0);
            this.fileHandle = new IntPtr(handle64);
        }
        else
        {
            int handle32 = 0;
            result = NativeMethods.AVIFileOpen(ref handle32, fileName, 4097, 0);
            this.fileHandle = new IntPtr(handle32);
        }

        this.rate = frameRate;
        this.compressorIndex = compressor;
        this.useCompression = (compressor < 2);
        // A zero handle counts as failure even when the result code is 0.
        if (result != 0 || this.fileHandle == IntPtr.Zero)
        {
            throw new Exception("Exception in AVIFileOpen: " + result.ToString());
        }
    }

    /// <summary>
    /// Each call creates a new stream in the file and overwrites the stored handles; WriteFrame
    /// reuses those handles for further frames. With compression the format is set on the
    /// compressed stream, describing the raw frames the compressor receives.
    /// </summary>
    public void AddFrame(Bitmap bitmap)
    {
        this.ReadBitmapInfo(bitmap);
        this.CreateStream();
        if (this.useCompression)
        {
            this.CreateCompressedStream();
            this.SetStreamFormat(this.compressedStreamHandle);
        }
        else
        {
            this.SetStreamFormat(this.streamHandle);
        }
        this.WriteFrame(bitmap, true);
    }

    /// <summary>
    /// The compressed stream is released before the stream it wraps, then the file, and AVIFileExit
    /// balances the AVIFileInit in the constructor.
    /// </summary>
    public void Close()
    {
        // releases the stream
        if (this.compressedStreamHandle != IntPtr.Zero)
        {
            NativeMethods.AVIStreamRelease(this.compressedStreamHandle);
        }
        if (this.streamHandle != IntPtr.Zero)
        {
            NativeMethods.AVIStreamRelease(this.streamHandle);
        }
        // closes the file
        if (this.fileHandle != IntPtr.Zero)
        {
            VideoEncoder.AVIFileRelease(this.fileHandle);
        }
        // release the library
        NativeMethods.AVIFileExit();
    }

    private void ReadBitmapInfo(Bitmap bitmap)
    {
        BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
        // frameSize counts padded rows: Stride is rounded up to a multiple of 4 bytes, so a
        // 101-pixel 24-bit row holds 303 bytes of pixels but has a stride of 304.
        this.frameSize = bitmapData.Stride * bitmapData.Height;
        this.width = bitmap.Width;
        this.height = bitmap.Height;

        // Convert pixelformat to bit depth
        this.bitCount = this.GetBitDepth(bitmap.PixelFormat);
        // clean up
        bitmap.UnlockBits(bitmapData);
    }

    /// <summary>
    /// Parses the depth from the enum name: "Format24bppRgb" yields "24", whose second character is
    /// a digit, so 24; "Format8bppIndexed" yields "8b" and falls back to the first character, 8.
    /// Names not starting with Format throw.
    /// </summary>
    private short GetBitDepth(PixelFormat pixelFormat)
    {
        string text = pixelFormat.ToString();
        if (text.Substring(0, 6) != "Format")
        {
            throw new Exception("Unknown pixel format: " + text);
        }
        text = text.Substring(6, 2);
        if (char.IsNumber(text[1]))
        {
            return short.Parse(text);
        }
        return short.Parse(text[0].ToString());
    }

    /// <summary>
    /// Fills the DeviceInfo passed to AVIFileCreateStream: FOURCC codes "vids" and "CVID", 1 in
    /// Width and the frame rate in Height, the frame size in bytes in Compression, and the bitmap
    /// height and width in Extra.Part3 and Extra.Part2. The new handle lands in streamHandle.
    /// </summary>
    private void CreateStream()
    {
        DeviceInfo streamInfo = default(DeviceInfo);
        streamInfo.Left = NativeMethods.mmioStringToFOURCCA("vids", 0);
        streamInfo.Top = NativeMethods.mmioStringToFOURCCA("CVID", 0);
        streamInfo.Right = 0;
        streamInfo.Bottom = 0;
        streamInfo.Horizontal = 0;
        streamInfo.Vertical = 0;
        streamInfo.Width = 1;
        streamInfo.Height = this.rate;
        streamInfo.Depth = 0;
        streamInfo.Planes = 0;
        streamInfo.Bits = 0;
        streamInfo.Compression = this.frameSize;
        streamInfo.ImageSize = -1;
        streamInfo.Resolution = 0;
        streamInfo.Extra.Part1 = 0u;
        streamInfo.Extra.Part0 = 0u;
        streamInfo.Extra.Part3 = (uint)this.height;
        streamInfo.Extra.Part2 = (uint)this.width;
        streamInfo.ColorsUsed = 0;
        streamInfo.ColorsImportant = 0;
        streamInfo.Palette = new ushort[64];

        // create stream within the avi file
        int num = NativeMethods.AVIFileCreateStream(this.fileHandle, out this.streamHandle, ref streamInfo);
        if (num != 0)
        {
            throw new Exception("Exception in AVIFileCreateStream: " + num.ToString());
        }
    }

    /// <summary>
    /// Stores the options in compressOptions, with stream type "vids" and a codec FOURCC chosen by
    /// compressorIndex, then wraps streamHandle in a compressed stream; CreateStream must have run
    /// first.
    /// </summary>
    private void CreateCompressedStream()
    {
        this.compressOptions = default(HandleInfo);
        this.compressOptions.Flags0 = (uint)NativeMethods.mmioStringToFOURCCA("vids", 0);
        if (this.compressorIndex == 1)
        {
            this.compressOptions.Flags1 = (uint)NativeMethods.mmioStringToFOURCCA("MSVC", 0);
        }
        else
        {
            this.compressOptions.Flags1 = (uint)NativeMethods.mmioStringToFOURCCA("CVID", 0);
        }
        this.compressOptions.Flags2 = 0u;
        this.compressOptions.Flags3 = 7500u;
        this.compressOptions.Flags5 = 0u;
        this.compressOptions.Flags4 = 0u;
        this.compressOptions.Flags6 = 0u;
        this.compressOptions.Flags7 = 0u;
        this.compressOptions.Flags8 = 0u;
        int num = NativeMethods.AVIMakeCompressedStream(out this.compressedStreamHandle, this.streamHandle, ref this.compressOptions, 0);
        if (num != 0)
        {
            throw new Exception("Exception in AVIMakeCompressedStream: " + num.ToString());
        }
    }

    /// <summary>
    /// Rotate180FlipX flips the image top to bottom in place, changing the caller's bitmap; this
    /// matches the positive height in the format header, which marks rows as stored bottom-up,
    /// while LockBits gives the top row first.
    /// </summary>
    public void WriteFrame(Bitmap bitmap, bool flip)
    {
        if (flip)
        {
            bitmap.RotateFlip(RotateFlipType.Rotate180FlipX);
        }
        BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
        int num;
        // Frames go to the compressed stream when one exists, otherwise to the raw stream, at
        // position frameCount, as one sample of Stride × Height bytes.
        if (this.compressedStreamHandle == IntPtr.Zero)
        {
            num = NativeMethods.AVIStreamWrite(this.streamHandle, this.frameCount, 1, bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, 0, 0, 0);
        }
        else
        {
            num = NativeMethods.AVIStreamWrite(this.compressedStreamHandle, this.frameCount, 1, bitmapData.Scan0, bitmapData.Stride * bitmapData.Height, 0, 0, 0);
        }
        if (num != 0)
        {
            throw new Exception("Exception in AddFrame.AVIStreamWrite: " + num.ToString());
        }
        bitmap.UnlockBits(bitmapData);
        // The position advances only after a successful write, since a failed write throws first.
        this.frameCount++;
    }

    /// <summary>
    /// Builds the header from the values ReadBitmapInfo stored: one plane, the parsed bit depth and
    /// frameSize as the image size; Size is the header's own marshalled size.
    /// </summary>
    private void SetStreamFormat(IntPtr stream)
    {
        BitmapInfoHeader header = default(BitmapInfoHeader);
        header.Size = Marshal.SizeOf<BitmapInfoHeader>(header);
        header.Width = this.width;
        header.Height = this.height;
        header.Planes = 1;
        header.BitCount = this.bitCount;
        header.SizeImage = this.frameSize;
        int num = NativeMethods.AVIStreamSetFormat(stream, 0, ref header, header.Size);
        if (num != 0)
        {
            throw new Exception("Error in VideoStreamSetFormat: " + num.ToString());
        }
    }

    /// <summary>
    /// Takes the header from the bitmap saved as a temporary BMP instead of building it. Seeking 14
    /// bytes skips the BMP file header so reading starts at the info header, and SizeImage is then
    /// replaced by frameSize. If reading fails the header is rebuilt as in SetStreamFormat; the
    /// format is set in the finally block either way.
    /// </summary>
    private void SetStreamFormatFromFile(IntPtr stream, Bitmap bitmap)
    {
        string tempFileName = Path.GetTempFileName();
        bitmap.Save(tempFileName, ImageFormat.Bmp);
        BinaryReader binaryReader = null;
        FileStream fileStream = null;
        BitmapInfoHeader header = default(BitmapInfoHeader);
        try
        {
            fileStream = new FileStream(tempFileName, FileMode.Open, FileAccess.Read);
            binaryReader = new BinaryReader(fileStream);
            binaryReader.BaseStream.Seek(14L, SeekOrigin.Begin);
            header.Size = binaryReader.ReadInt32();
            header.Width = binaryReader.ReadInt32();
            header.Height = binaryReader.ReadInt32();
            header.Planes = binaryReader.ReadInt16();
            header.BitCount = binaryReader.ReadInt16();
            header.Compression = binaryReader.ReadInt32();
            header.SizeImage = binaryReader.ReadInt32();
            header.XPelsPerMeter = binaryReader.ReadInt32();
            header.YPelsPerMeter = binaryReader.ReadInt32();
            header.ColorsUsed = binaryReader.ReadInt32();
            header.ColorsImportant = binaryReader.ReadInt32();
            header.SizeImage = this.frameSize;
            binaryReader.Close();
            binaryReader = null;
            fileStream = null;
            try
            {
                System.IO.File.Delete(tempFileName);
            }
            catch
            {
            }
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
            header.Size = Marshal.SizeOf<BitmapInfoHeader>(header);
            header.Width = this.width;
            header.Height = this.height;
            header.Planes = 1;
            header.BitCount = this.bitCount;
            header.SizeImage = this.frameSize;
        }
        finally
        {
            // Closing the reader also closes the file stream beneath it, so the stream is closed
            // directly only when no reader exists.
            if (binaryReader != null)
            {
                binaryReader.Close();
            }
            else if (fileStream != null)
            {
                fileStream.Close();
            }
            int num = NativeMethods.AVIStreamSetFormat(stream, 0, ref header, header.Size);
            if (num != 0)
            {
                throw new Exception("Error in VideoStreamSetFormat: " + num.ToString());
            }
        }
    }

    /// <summary>
    /// Handles stay zero until created; Close releases only the nonzero ones.
    /// </summary>
    private IntPtr fileHandle;

    private IntPtr streamHandle;

    private IntPtr compressedStreamHandle;

    private int frameSize;

    private int rate;

    private int width;

    private int height;

    private short bitCount;

    /// <summary>
    /// Next frame position passed to AVIStreamWrite.
    /// </summary>
    private int frameCount;

    private HandleInfo compressOptions;

    private bool useCompression;

    private int compressorIndex;

    /// <summary>
    /// Combined with OpenCreate as 4097 in the constructor's AVIFileOpen call.
    /// </summary>
    private const int OpenWrite = 1;

    private const int OpenCreate = 4096;

    /// <summary>
    /// Close uses this to release the file handle.
    /// </summary>
    [DllImport("avifil32.dll")]
    private static extern int AVIFileRelease(IntPtr pfile);
}
