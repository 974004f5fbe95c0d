using System;
using System.IO;
using System.Text;

/// <summary>
/// The target of a Windows shortcut (.lnk) file, read from the file itself (the Shell Link
/// format's LinkInfo: local base path and common path suffix). FilePath is empty when the
/// shortcut names no local target or cannot be read.
/// </summary>
internal class PathStore
{
	private const int HeaderSize = 0x4C;

	private const int HasLinkTargetIdList = 0x1;

	private const int HasLinkInfo = 0x2;

	private const int VolumeIdAndLocalBasePath = 0x1;

	internal PathStore(string shortcutPath)
	{
		this.FilePath = ReadTarget(shortcutPath);
	}

	internal string FilePath { get; }

	private static string ReadTarget(string shortcutPath)
	{
		try
		{
			byte[] data = File.ReadAllBytes(shortcutPath);
			if (data.Length < HeaderSize || BitConverter.ToInt32(data, 0) != HeaderSize)
			{
				return "";
			}
			int flags = BitConverter.ToInt32(data, 0x14);
			int position = HeaderSize;
			if ((flags & HasLinkTargetIdList) != 0)
			{
				position += 2 + BitConverter.ToUInt16(data, position);
			}
			if ((flags & HasLinkInfo) == 0)
			{
				return "";
			}
			int infoFlags = BitConverter.ToInt32(data, position + 8);
			if ((infoFlags & VolumeIdAndLocalBasePath) == 0)
			{
				return "";
			}
			string basePath = ReadString(data, position + BitConverter.ToInt32(data, position + 16));
			string suffix = ReadString(data, position + BitConverter.ToInt32(data, position + 24));
			return basePath + suffix;
		}
		catch (Exception)
		{
			return "";
		}
	}

	/// <summary>A null-terminated string in the system code page.</summary>
	private static string ReadString(byte[] data, int offset)
	{
		int end = offset;
		while (end < data.Length && data[end] != 0)
		{
			end++;
		}
		return Encoding.Default.GetString(data, offset, end - offset);
	}
}
