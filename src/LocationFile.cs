/*
 * Keeps the treatment entries for one FileType and stores them in a file with the same path but a
 * .dpt extension. Load reads a header, then seeks to an index through a 24-byte trailer, and
 * rebuilds the list by looking up each entry's category, type, units and location ID in the
 * FileType. Save writes each location's settings and records, then the index and the trailer.
 * isDirty is set when entries are added or removed, and cleared after a successful load or save.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

public class LocationFile
{
	internal FileType FileType
	{
		get
		{
			return this.fileType;
		}
	}

	internal string DptPath
	{
		get
		{
			return this.dptPath;
		}
	}

	internal LocationFile(FileType file)
	{
		this.fileType = file;
		this.locations = new List<TimeSeriesTreatment>();
		this.dptPath = System.IO.Path.ChangeExtension(file.FilePath, ".dpt");
	}

	internal void Load()
	{
		System.IO.FileStream fileStream = null;
		System.IO.BinaryReader binaryReader = null;
		try
		{
			this.locations.Clear();
			if (!string.IsNullOrEmpty(this.dptPath) && System.IO.File.Exists(this.dptPath))
			{
				fileStream = new System.IO.FileStream(this.dptPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				// 56 bytes is the smallest size this reader accepts. A shorter file leaves the
				// list empty, and the finally block closes the stream.
				if (fileStream.Length < 56L)
				{
					return;
				}
				binaryReader = new System.IO.BinaryReader(fileStream);
				int num = binaryReader.ReadInt32();
				int encodeValue;
				// Only files whose version field is above 1 carry an encoding field. Older files
				// fall back to mode 0.
				if (binaryReader.ReadInt32() > 1)
				{
					encodeValue = binaryReader.ReadInt32();
				}
				else
				{
					encodeValue = 0;
				}
				this.encodingMode = encodeValue;
				Encoding encoding;
				if (encodeValue == 1)
				{
					encoding = Encoding.Unicode;
				}
				else
				{
					encoding = Encoding.GetEncoding(1252);
				}
				// The trailer is the last 24 bytes: the index offset, an 8-byte value that is
				// skipped, the entry count, and a signature that must match the one at the head.
				binaryReader.BaseStream.Seek(-24L, System.IO.SeekOrigin.End);
				long offset = binaryReader.ReadInt64();
				binaryReader.ReadInt64();
				int entryCount = binaryReader.ReadInt32();
				if (binaryReader.ReadInt32() == num && num == 518528598 && entryCount > 0)
				{
					binaryReader.BaseStream.Seek(offset, System.IO.SeekOrigin.Begin);
					for (encodeValue = 0; encodeValue < entryCount; encodeValue++)
					{
						string category = BinaryFileStore.ReadString(binaryReader, encoding);
						string type = BinaryFileStore.ReadString(binaryReader, encoding);
						string dataUnits = BinaryFileStore.ReadString(binaryReader, encoding);
						string locationId = BinaryFileStore.ReadString(binaryReader, encoding);
						long dataOffset = binaryReader.ReadInt64();
						FunctionType functionType;
						// An entry whose function or location cannot be found in the FileType is
						// skipped. The loaded list can therefore be shorter than entryCount.
						this.fileType.TryGetFunction(category, type, dataUnits, out functionType);
						if (functionType != null)
						{
							TimeSeriesType timeSeriesType;
							functionType.TryGetLocation(locationId, out timeSeriesType);
							if (timeSeriesType != null)
							{
								this.AddLocation(timeSeriesType).FileOffset = dataOffset;
							}
						}
					}
					binaryReader.Close();
					binaryReader = null;
					fileStream = null;
					// AddLocation sets isDirty, so it is reset here once the whole index has been
					// read.
					this.isDirty = false;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (binaryReader != null)
			{
				binaryReader.Close();
				binaryReader = null;
			}
			else if (fileStream != null)
			{
				fileStream.Close();
			}
		}
	}

	internal void Save()
	{
		System.IO.FileStream fileStream = null;
		System.IO.BinaryWriter binaryWriter = null;
		FormMain formMain = AppContext.MainForm;
		try
		{
			if (string.IsNullOrEmpty(this.dptPath))
			{
				return;
			}
			for (int i = 0; i < this.locations.Count; i++)
			{
				// Every location is brought into memory before FileMode.Create below truncates the
				// existing file.
				if (!this.locations[i].get_IsLoaded())
				{
					this.locations[i].LoadFromFile();
				}
			}
			AppHelpers.ShowWaitCursor();
			fileStream = new System.IO.FileStream(this.dptPath, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			binaryWriter = new System.IO.BinaryWriter(fileStream);
			binaryWriter.Write(518528598);
			binaryWriter.Write(2);
			Encoding encoding;
			// The encoding follows the current UI language, not the encodingMode from the last
			// load. The flag written here tells Load which encoding to use.
			if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
			{
				binaryWriter.Write(1);
				encoding = Encoding.Unicode;
			}
			else
			{
				binaryWriter.Write(0);
				encoding = Encoding.GetEncoding(1252);
			}
			// num tracks the write position and starts after the three 4-byte header fields.
			// WriteString advances it by reference.
			long num = 12L;
			for (int j = 0; j < this.locations.Count; j++)
			{
				TimeSeriesTreatment gclass = this.locations[j];
				gclass.FileOffset = num;
				List<string> list = gclass.SerializeSettings();
				binaryWriter.Write(list.Count);
				num += 4L;
				for (int k = 0; k < list.Count; k++)
				{
					BinaryFileStore.WriteString(encoding, list[k], binaryWriter, ref num);
				}
				binaryWriter.Write(gclass.Records.Count);
				num += 4L;
				for (int l = 0; l < gclass.Records.Count; l++)
				{
					binaryWriter.Write(gclass.Records[l].StartTime.ToOADate());
					binaryWriter.Write(gclass.Records[l].EndTime.ToOADate());
					byte b = (byte)gclass.Records[l].Treatment;
					binaryWriter.Write(b);
					b = (byte)gclass.Records[l].DataKind;
					binaryWriter.Write(b);
				}
				// Each record is two 8-byte OLE dates plus two bytes, 18 bytes in all. A location
				// with 3 records therefore adds 54 to num.
				num += (long)(18 * gclass.Records.Count);
			}
			// indexOffset is where the index starts, and the trailer stores it so Load can seek there.
			long indexOffset = num;
			for (int m = 0; m < this.locations.Count; m++)
			{
				TimeSeriesTreatment treatment = this.locations[m];
				TimeSeriesType timeSeriesType = treatment.TimeSeries;
				BinaryFileStore.WriteString(encoding, timeSeriesType.Fn.Category, binaryWriter, ref num);
				BinaryFileStore.WriteString(encoding, timeSeriesType.Fn.Type, binaryWriter, ref num);
				BinaryFileStore.WriteString(encoding, timeSeriesType.Fn.DataUnits, binaryWriter, ref num);
				BinaryFileStore.WriteString(encoding, timeSeriesType.ID, binaryWriter, ref num);
				binaryWriter.Write(treatment.FileOffset);
				num += 8L;
			}
			long value = num;
			binaryWriter.Write(indexOffset);
			binaryWriter.Write(value);
			binaryWriter.Write(this.locations.Count);
			// These four fields make up the 24-byte trailer that Load reads from the end of the
			// file.
			binaryWriter.Write(518528598);
			formMain.CloseBar();
			binaryWriter.Close();
			binaryWriter = null;
			fileStream = null;
			this.isDirty = false;
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			if (binaryWriter != null)
			{
				binaryWriter.Close();
			}
			else if (fileStream != null)
			{
				fileStream.Close();
			}
			AppHelpers.ResetCursor();
		}
	}

	public override string ToString()
	{
		return this.fileType.FilePath + string.Format("({0} locations)", this.locations.Count);
	}

	internal TimeSeriesTreatment FindLocation(TimeSeriesType timeSeries)
	{
		// Both checks run on each element in list order. The first entry that matches by
		// reference, or by this "ID Name" string while unbound, is returned. A name match also
		// binds that entry to timeSeries.
		string text = string.Format("{0} {1}", timeSeries.ID, timeSeries.Fn.Name);
		int i = 0;
		while (i < this.locations.Count)
		{
			if (this.locations[i].TimeSeries == timeSeries)
			{
				return this.locations[i];
			}
			if (this.locations[i].TimeSeries == null && this.locations[i].SeriesName == text)
			{
				this.locations[i].TimeSeries = timeSeries;
				return this.locations[i];
			}
			i++;
		}
		return null;
	}

	internal void RemoveLocation(TimeSeriesType timeSeries)
	{
		string text = string.Format("{0} {1}", timeSeries.ID, timeSeries.Fn.Name);
		// Unlike FindLocation, the whole list is searched for a reference match before any name
		// match is tried. Only the first match is removed, and isDirty is set only when something
		// is removed.
		for (int i = 0; i < this.locations.Count; i++)
		{
			if (this.locations[i].TimeSeries == timeSeries)
			{
				this.locations.RemoveAt(i);
				this.isDirty = true;
				return;
			}
		}
		for (int j = 0; j < this.locations.Count; j++)
		{
			if (this.locations[j].TimeSeries == null && this.locations[j].SeriesName == text)
			{
				this.locations.RemoveAt(j);
				this.isDirty = true;
				return;
			}
		}
	}

	internal TimeSeriesTreatment AddLocation(TimeSeriesType timeSeries)
	{
		// There is no duplicate check. Adding the same series twice creates two entries, and
		// FindLocation returns the earlier one.
		TimeSeriesTreatment gclass = new TimeSeriesTreatment(this);
		this.locations.Add(gclass);
		gclass.TimeSeries = timeSeries;
		// FindLocation and RemoveLocation compare against this string when an entry's TimeSeries
		// is null.
		gclass.SeriesName = string.Format("{0} {1}", timeSeries.ID, timeSeries.Fn.Name);
		this.isDirty = true;
		return gclass;
	}

	internal const int FileSignature = 518528598;

	internal const int FormatVersion = 2;

	internal const int FlagBit4 = 4;

	internal const int FlagBit8 = 8;

	private FileType fileType;

	private string dptPath;

	internal List<TimeSeriesTreatment> locations;

	internal bool isDirty;

	internal int encodingMode;
}
