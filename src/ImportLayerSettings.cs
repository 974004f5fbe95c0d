using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Enums;
using TatukGIS.NDK;

internal class ImportLayerSettings : BaseFavorite
{
	private const string ImportLayersFolder = "Import Layers";

	private const string ImportDatafileFolder = "Import Datafile";

	private const string ImportDatabaseFolder = "Import Database";

	private const string TypePrefix = "Type=";

	private const string ConnectionPrefix = "Connection=";

	private const string NamePrefix = "Name=";

	private bool isLoaded;

	private ImportToLayerType importType;

	private string connectionString;

	internal List<LayerImportEntry> Entries = [];

	private bool IsLoaded()
	{
		return isLoaded;
	}

	private void SetLoaded(bool loaded)
	{
		isLoaded = loaded;
	}

	internal ImportToLayerType GetImportType()
	{
		return importType;
	}

	internal void SetImportType(ImportToLayerType type)
	{
		importType = type;
	}

	internal string GetConnectionString()
	{
		return connectionString;
	}

	internal void SetConnectionString(string connection)
	{
		connectionString = connection;
	}

	internal ImportLayerSettings(string name)
		: base(name)
	{
		Name = name;
		SetImportType(ImportToLayerType.FromGIS);
	}

	internal override bool AllowsGroup(string name)
	{
		string text = GetFilePath(name);
		if (File.Exists(text) && FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.smethod_2(Path.GetFileName(text)), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
		{
			return false;
		}
		SaveFile(text);
		return true;
	}

	internal override void OnLoaded()
	{
		base.OnLoaded();
		string text = GetFilePath(Name);
		try
		{
			File.Delete(text);
		}
		catch
		{
		}
	}

	internal override void Rename(string name)
	{
		if (AppHelpers.EqualsIgnoreCaseTrimmed(Name, name))
		{
			return;
		}
		string text = GetFilePath(Name);
		base.Rename(name);
		string text2 = GetFilePath(Name);
		try
		{
			if (File.Exists(text2))
			{
				File.Delete(text2);
			}
			File.Move(text, text2);
		}
		catch
		{
		}
	}

	internal void LoadFile(string path)
	{
		using StreamReader streamReader = new StreamReader(path, AppHelpers.DefaultEncoding());
		ReadFrom(streamReader);
	}

	internal void ReadFrom(StreamReader reader)
	{
		try
		{
			_ = reader.ReadLine();
			_ = reader.ReadLine();
			_ = reader.ReadLine();
			LayerImportEntry entry = null;
			string text;
			while ((text = reader.ReadLine()) != null)
			{
				if (text.StartsWith(TypePrefix))
				{
					ReadTypeLine(text);
				}
				else if (text.StartsWith(NamePrefix))
				{
					Name = text.Substring(NamePrefix.Length);
				}
				else if (text.StartsWith(ConnectionPrefix))
				{
					ReadConnectionLine(text);
				}
				else if (text.Length > 0 && text[0] == '[')
				{
					entry = AddEntryFromHeader(text);
				}
				else
				{
					entry?.ReadSettingLine(text);
				}
			}
			SetLoaded(true);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void ReadTypeLine(string line)
	{
		try
		{
			SetImportType((ImportToLayerType)Enum.Parse(typeof(ImportToLayerType), line.Substring(TypePrefix.Length)));
		}
		catch
		{
		}
	}

	private void ReadConnectionLine(string line)
	{
		SetConnectionString(line.Substring(ConnectionPrefix.Length));
	}

	private LayerImportEntry AddEntryFromHeader(string line)
	{
		line = line.Substring(1, line.Length - 2);
		LayerImportEntry entry = new LayerImportEntry(this);
		entry.SetName(line);
		Entries.Add(entry);
		return entry;
	}

	private void SaveFile(string path)
	{
		using StreamWriter streamWriter = new StreamWriter(path, append: false, AppHelpers.DefaultEncoding());
		WriteTo(streamWriter);
	}

	internal void WriteTo(StreamWriter writer)
	{
		try
		{
			writer.WriteLine("#PCSWMM import file");
			writer.WriteLine("#Please do not edit");
			writer.WriteLine("[General]");
			writer.WriteLine(TypePrefix + GetImportType().ToString());
			if (!string.IsNullOrEmpty(Name))
			{
				writer.WriteLine(NamePrefix + Name);
			}
			if (!string.IsNullOrEmpty(GetConnectionString()))
			{
				writer.WriteLine(ConnectionPrefix + GetConnectionString());
			}
			for (int i = 0; i < Entries.Count; i++)
			{
				Entries[i].WriteTo(writer);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal void UpdateFromLayers(List<LayerImportItem> items)
	{
		FormMain.ResetMessageBuffer();
		for (int i = 0; i < items.Count; i++)
		{
			LayerImportEntry entry = FindEntry(items[i]);
			if (entry == null)
			{
				items[i].ResetImport();
			}
			else
			{
				entry.ApplyTo(items[i]);
			}
		}
		FormMain.FlushMessages("");
	}

	private LayerImportEntry FindEntry(LayerImportItem item)
	{
		LayerImportEntry result = null;
		if (item != null && item.tgis_LayerVector_0 is not null)
		{
			for (int j = 0; j < Entries.Count; j++)
			{
				if (Entries[j].GetName() == ((TGIS_Layer)item.tgis_LayerVector_0).Name)
				{
					result = Entries[j];
					break;
				}
			}
		}
		return result;
	}

	internal void LoadSettings()
	{
		if (!IsLoaded())
		{
			string path = GetFilePath(Name);
			LoadFile(path);
		}
	}

	private string GetFilePath(string name)
	{
		return GetFolderPath(GetImportType()) + "\\" + name + ".ini";
	}

	internal static string GetFolderPath(ImportToLayerType type)
	{
		string text = AppHelpers.GetAppDataDirectory();
		switch (type)
		{
		case ImportToLayerType.FromGIS:
			text += "Import Layers";
			break;
		case ImportToLayerType.FromDataFile:
			text += "Import Datafile";
			break;
		case ImportToLayerType.FromDatabase:
			text += "Import Database";
			break;
		}
		ProjectFile.EnsureDirectory(text, true);
		return text;
	}

	internal void AddLayers(List<LayerImportItem> items)
	{
		for (int i = 0; i < items.Count; i++)
		{
			LayerImportEntry item = CreateEntry(items[i]);
			if (item != null)
			{
				Entries.Add(item);
			}
		}
	}

	private LayerImportEntry CreateEntry(LayerImportItem item)
	{
		if (item.CanImport())
		{
			LayerImportEntry entry = new LayerImportEntry(this);
			entry.SetSourceLayer(((TGIS_Layer)item.tgis_LayerVector_1)?.Name);
			if (item.tgis_LayerVector_1 is TGIS_LayerSqlGpkgSqlite gpkgLayer && ((TGIS_Layer)gpkgLayer).CustomData.Count >= 2)
			{
				int num = entry.GetSourceLayer().LastIndexOf(((TGIS_Layer)gpkgLayer).CustomData[1]);
				if (num > 0)
				{
					entry.SetLayerPrefix(entry.GetSourceLayer().Substring(0, num));
				}
				entry.SetLayerPath(((TGIS_Layer)gpkgLayer).CustomData[0]);
			}
			else
			{
				entry.SetLayerPath(((TGIS_Layer)item.tgis_LayerVector_1)?.Path);
			}
			entry.SetName(((TGIS_Layer)item.tgis_LayerVector_0).Name);
			entry.SetDataFile(item.SourceXColumn);
			entry.SetTable(item.SourceYColumn);
			entry.Options.CopyFrom(item.Options);
			entry.LoadFieldMappings(item.GetFieldMappings());
			return entry;
		}
		return null;
	}
}
