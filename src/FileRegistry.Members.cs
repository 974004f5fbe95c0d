/*
 * Every member here forwards straight to another member of the same partial class and keeps no
 * state of its own. The list members all evaluate FileTypes on each access. The file getters
 * resolve either to the selected file or to FindProjectFile. The path lookups, removal, index
 * lookups, loading and the two exports each pass their arguments through unchanged. Each therefore
 * behaves exactly like its target, including any prompts, checks or side effects the target has.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using PCSWMM;

/// <summary>
/// Other names under which callers reach the registry's list and its operations.
/// </summary>
public sealed partial class FileRegistry
{
	/// <summary>
	/// All seven list members read FileTypes anew on every access rather than holding a list
	/// themselves.
	/// </summary>
	internal List<FileType> list_0 => FileTypes;

	internal List<FileType> Files => FileTypes;

	internal List<FileType> FileEntries => FileTypes;

	internal List<FileType> Items => FileTypes;

	internal List<FileType> Scenarios => FileTypes;

	internal List<FileType> Comparison => FileTypes;

	internal List<FileType> timeSeriesTypes => FileTypes;

	/// <summary>
	/// Reading or setting int_0 is the same as reading or setting SelectedIndex, with no range
	/// check added here.
	/// </summary>
	internal int int_0
	{
		get { return SelectedIndex; }
		set { SelectedIndex = value; }
	}

	/// <summary>
	/// All five of these getters return the selected file, whatever their names suggest.
	/// </summary>
	public FileType GetOutputFile() => GetSelectedFile();

	public FileType GetResultsFile() => GetSelectedFile();

	public FileType GetOutput() => GetSelectedFile();

	public FileType GetActiveFile() => GetSelectedFile();

	public FileType GetTimeSeriesFile() => GetSelectedFile();

	/// <summary>
	/// Unlike the getters above, this one resolves through FindProjectFile instead of the
	/// selection.
	/// </summary>
	public FileType GetInputFile() => FindProjectFile();

	public FileType FindFile(string path) => FindByPath(path);

	public FileType FindFileType(string path) => FindByPath(path);

	public FileType GetFile(string path) => FindByPath(path);

	public FileType GetFileByPath(string path) => FindByPath(path);

	public FileType GetFileType(string path) => FindByPath(path);

	/// <summary>
	/// The prompt argument defaults to true here and in CloseFile, and reaches RemoveFile as given.
	/// </summary>
	public bool method_6(FileType fileType, bool prompt = true) => RemoveFile(fileType, prompt);

	public bool CloseFile(FileType fileType, bool prompt = true) => RemoveFile(fileType, prompt);

	/// <summary>
	/// Whether index is meaningful on a false result is decided by TryFindIndexByPath, not here.
	/// </summary>
	public bool method_9(string path, out int index) => TryFindIndexByPath(path, out index);

	public bool TryFindFile(string path, out int index) => TryFindIndexByPath(path, out index);

	public bool method_10(FileType fileType, out int index) => TryFindIndex(fileType, out index);

	public bool TryGetFileIndex(FileType fileType, out int index) => TryFindIndex(fileType, out index);

	internal Dictionary<string, int> GetFileIndex() => BuildPathIndex();

	/// <summary>
	/// The five loading names take the same four arguments and hand them on in the same order.
	/// </summary>
	public bool method_12(string path, bool force, bool isScenario, out FileType fileType) => LoadFile(path, force, isScenario, out fileType);

	public bool OpenFile(string path, bool force, bool isScenario, out FileType fileType) => LoadFile(path, force, isScenario, out fileType);

	public bool TryLoadFile(string path, bool force, bool isScenario, out FileType fileType) => LoadFile(path, force, isScenario, out fileType);

	public bool TryOpenFileType(string path, bool force, bool isScenario, out FileType fileType) => LoadFile(path, force, isScenario, out fileType);

	public bool ReloadFile(string path, bool force, bool isScenario, out FileType fileType) => LoadFile(path, force, isScenario, out fileType);

	/// <summary>
	/// These two exports differ only in which export method they reach; the FunctionType and path
	/// pass through unchanged.
	/// </summary>
	public bool WriteNcdcHourly(FunctionType function, string path) => ExportHourlyPrecip(function, path);

	public bool WriteNcdcFifteenMinute(FunctionType function, string path) => Export15MinuteData(function, path);
}
