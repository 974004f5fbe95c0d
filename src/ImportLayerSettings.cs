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
		string filePath = GetFilePath(name);
		if (File.Exists(filePath) && FormMessage.ShowTextWithKindAndIcon(FormVideoSetup.FormatOverwriteQuestion(Path.GetFileName(filePath)), MessageButtons.YesNo, MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
		{
			return false;
		}
		SaveFile(filePath);
		return true;
	}

	internal override void OnLoaded()
	{
		base.OnLoaded();
		string filePath = GetFilePath(Name);
		try
		{
			File.Delete(filePath);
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
		string oldPath = GetFilePath(Name);
		base.Rename(name);
		string newPath = GetFilePath(Name);
		try
		{
			if (File.Exists(newPath))
			{
				File.Delete(newPath);
			}
			File.Move(oldPath, newPath);
		}
		catch
		{
		}
	}

	internal void LoadFile(string path)
	{
		using StreamReader reader = new StreamReader(path, AppHelpers.DefaultEncoding());
		ReadFrom(reader);
	}

	internal void ReadFrom(StreamReader reader)
	{
		try
		{
			_ = reader.ReadLine();
			_ = reader.ReadLine();
			_ = reader.ReadLine();
			LayerImportEntry entry = null;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				if (line.StartsWith(TypePrefix))
				{
					ReadTypeLine(line);
				}
				else if (line.StartsWith(NamePrefix))
				{
					Name = line.Substring(NamePrefix.Length);
				}
				else if (line.StartsWith(ConnectionPrefix))
				{
					ReadConnectionLine(line);
				}
				else if (line.Length > 0 && line[0] == '[')
				{
					entry = AddEntryFromHeader(line);
				}
				else
				{
					entry?.ReadSettingLine(line);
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
		string folder = AppHelpers.GetAppDataDirectory();
		switch (type)
		{
		case ImportToLayerType.FromGIS:
			folder += "Import Layers";
			break;
		case ImportToLayerType.FromDataFile:
			folder += "Import Datafile";
			break;
		case ImportToLayerType.FromDatabase:
			folder += "Import Database";
			break;
		}
		ProjectFile.EnsureDirectory(folder, true);
		return folder;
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
				int layerNameIndex = entry.GetSourceLayer().LastIndexOf(((TGIS_Layer)gpkgLayer).CustomData[1]);
				if (layerNameIndex > 0)
				{
					entry.SetLayerPrefix(entry.GetSourceLayer().Substring(0, layerNameIndex));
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
