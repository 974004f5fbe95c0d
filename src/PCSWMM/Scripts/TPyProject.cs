/*
 * Manages a Python project stored as an MSBuild-style .pyproj XML file inside a project folder:
 * the startup script, module scripts in PyFiles (keyed by file name, case-insensitive), other
 * content file names, and interpreter settings. Open reads the XML into these fields, and
 * Save(string) writes them back. Most mutators call the parameterless Save, which writes to a
 * temporary file, copies it over ProjectFilepath and ignores errors. CreatePyi packs the project
 * into a zip at PyiFilepath, optionally replacing the scripts with one .pyb built by CreatePYB.
 * The XML holds bare file names, which GetFilePath resolves against ProjectFolder.
 */
using Microsoft.VisualBasic.FileIO;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;

namespace PCSWMM.Scripts
{
	internal class TPyProject : ScriptFile
	{
		/// <summary>
		/// With display name "Tool", Name "proj" and startup "C:\s\proj\main.py" this gives "Tool
		/// (proj \ main)". With no startup but folder "C:\s\proj" it gives "Tool (proj\proj)", and
		/// with neither it falls back to the base name.
		/// </summary>
		public override string ToolName
		{
			get
			{
				if (this.StartupFilepath != null)
				{
					return string.Format("{0} ({1} \\ {2})", this.GetDisplayName(), base.Name, Path.GetFileNameWithoutExtension(this.StartupFilepath));
				}
				if (this.ProjectFolder == null)
				{
					return base.ToolName;
				}
				return string.Format("{0} ({1})", this.GetDisplayName(), Path.GetFileName(this.ProjectFolder) + "\\" + base.Name);
			}
		}

		internal string ProjectFolder { get; private set; }

		internal string ProjectFilepath { get; private set; }

		internal string StartupFilepath { get; private set; }

		/// <summary>
		/// A .py path puts the project file, named after base Name, in the same folder. A .pyproj
		/// path points startup at the .py with the same base name, so "C:\s\p\p.pyproj" gives
		/// startup "C:\s\p\p.py". Any other extension leaves all three paths null.
		/// </summary>
		internal TPyProject(string startupPy) : base(startupPy, null)
		{
			if (startupPy.EndsWith(".py"))
			{
				this.StartupFilepath = startupPy;
				this.ProjectFolder = Path.GetDirectoryName(startupPy);
				this.ProjectFilepath = Path.Combine(this.ProjectFolder, base.Name + ".pyproj");
			}
			else if (startupPy.EndsWith(".pyproj"))
			{
				this.ProjectFilepath = startupPy;
				this.ProjectFolder = Path.GetDirectoryName(this.ProjectFilepath);
				this.StartupFilepath = Path.ChangeExtension(this.ProjectFilepath, ".py");
			}
			this.PyFiles = new Dictionary<string, ScriptFile>(StringComparer.OrdinalIgnoreCase);
			this.OtherFileNames = new List<string>();
		}

		/// <summary>
		/// The lookup is by file name, ignoring case; null or empty input and unknown names both
		/// return null.
		/// </summary>
		internal ScriptFile GetPythonFile(string filename)
		{
			ScriptFile result = null;
			if (string.IsNullOrEmpty(filename))
			{
				return null;
			}
			if (this.PyFiles.ContainsKey(filename))
			{
				this.PyFiles.TryGetValue(filename, out result);
			}
			return result;
		}

		/// <summary>
		/// Skips names already registered, .pyb files, and names with no matching file in
		/// ProjectFolder. The key is the name as passed, while the path uses only its file-name
		/// part.
		/// </summary>
		internal void AddPythonFile(string filename, bool saveProject = false)
		{
			if (string.IsNullOrEmpty(filename))
			{
				return;
			}
			if (!this.PyFiles.ContainsKey(filename) && !PybFile.Instance.IsPyb(filename))
			{
				string filePath = this.GetFilePath(filename);
				if (!File.Exists(filePath))
				{
					return;
				}
				ScriptFile value = new ScriptFile(filePath, this);
				this.PyFiles.Add(filename, value);
				if (saveProject)
				{
					this.Save();
					return;
				}
			}
		}

		/// <summary>
		/// Builds the .pyi archive from scratch. It holds the startup script or a bundled .pyb, the
		/// descriptor, optional requirements.txt, the modules and the extra files, all placed under
		/// the project's name folder when the project has more than one file.
		/// </summary>
		internal void CreatePyi()
		{
			TPyProject.PyiBuildState state = new TPyProject.PyiBuildState
			{
				Project = this
			};
			Dictionary<string, ScriptFile> dictionary = null;
			string startupFilepath = this.StartupFilepath;
			try
			{
				// With more than one file the archive entries go under a folder named after the
				// project; a lone script sits at the root.
				if (this.OtherFileNames.Count > 0 || this.PyFiles.Count > 0)
				{
					state.folder = base.Name + Path.DirectorySeparatorChar;
				}
				else
				{
					state.folder = string.Empty;
				}
				// Deleted first so the archive holds only entries from this build.
				if (File.Exists(this.PyiFilepath))
				{
					File.Delete(this.PyiFilepath);
				}
				if (this.CreatePyb && this.createTempPyb(out state.filepath))
				{
					// PyFiles is swapped for an empty set and startup is pointed at the .pyb. This
					// makes the descriptor saved below list only the .pyb and keeps the module
					// loop from adding scripts. The finally block restores both.
					dictionary = this.PyFiles;
					this.PyFiles = new Dictionary<string, ScriptFile>();
					this.StartupFilepath = Path.Combine(this.ProjectFolder, Path.GetFileName(state.filepath));
					ZipHelper.AddFileToZip(this.PyiFilepath, state.filepath, state.folder + Path.GetFileName(state.filepath), true);
					File.Delete(state.filepath);
				}
				else
				{
					state.filepath = ScriptBase.GetScriptPath(base.Name);
					ZipHelper.AddFileToZip(this.PyiFilepath, state.filepath, state.folder + base.Name + ".py", true);
				}
				state.filepath = Path.GetTempFileName();
				this.Save(state.filepath);
				ZipHelper.AddFileToZip(this.PyiFilepath, state.filepath, state.folder + base.Name + ".pyproj", true);
				File.Delete(state.filepath);
				// requirements.txt is added only for a virtual Python.NET environment. It is
				// generated in the temp folder and deleted after zipping.
				if (this.PythonInterpreter != null && this.PythonInterpreter.IsPythonNet && this.PythonInterpreter.IsVirtual)
				{
					state.filepath = Path.Combine(Path.GetTempPath(), "requirements.txt");
					if (this.PythonInterpreter.CreateRequirementsFile(state.filepath, null))
					{
						ZipHelper.AddFileToZip(this.PyiFilepath, state.filepath, state.folder + "requirements.txt", true);
						File.Delete(state.filepath);
					}
				}
				foreach (ScriptFile scriptFile in this.PyFiles.Values)
				{
					state.name = Path.GetFileNameWithoutExtension(scriptFile.FilePath);
					ZipHelper.AddFileToZip(this.PyiFilepath, scriptFile.FilePath, state.folder + state.name + ".py", true);
				}
				this.AddOtherFilesToPyi(ref state);
			}
			finally
			{
				if (dictionary != null)
				{
					this.PyFiles = dictionary;
					this.StartupFilepath = startupFilepath;
				}
			}
		}

		/// <summary>
		/// Returns false when there are no modules or when anything throws. filepath stays null on
		/// the no-modules path.
		/// </summary>
		private bool createTempPyb(out string filepath)
		{
			filepath = null;
			try
			{
				if (this.PyFiles.Count == 0)
				{
					return false;
				}
				filepath = Path.Combine(AppHelpers.GetTempDirectory(), base.Name + ".pyb");
				return this.CreatePYB(filepath, false);
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Writing to a temp file first means a failed write leaves the existing project file
		/// untouched. Errors are swallowed, so callers cannot tell whether the save worked.
		/// </summary>
		internal void Save()
		{
			try
			{
				string text = Path.GetTempFileName();
				this.Save(text);
				File.Copy(text, this.ProjectFilepath, true);
				File.Delete(text);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Creates an empty __init__.py beside the project file, but only if one is not already
		/// there.
		/// </summary>
		internal void CreateInitFile()
		{
			string path = Path.Combine(Path.GetDirectoryName(this.ProjectFilepath), "__init__.py");
			if (!File.Exists(path))
			{
				File.WriteAllText(path, string.Empty);
			}
		}

		/// <summary>
		/// Overwrites the startup file and registers it as a module, without saving the project.
		/// </summary>
		internal void CreateStartupFile(string script)
		{
			File.WriteAllText(this.StartupFilepath, script);
			this.AddPythonFile(Path.GetFileName(this.StartupFilepath), false);
		}

		/// <summary>
		/// Writes a Project root in the MSBuild 2003 namespace, then the property group, compile
		/// items and content items, in that order.
		/// </summary>
		internal void Save(string filepath)
		{
			TPyProject.XmlWriteState state = new TPyProject.XmlWriteState
			{
				Project = this
			};
			XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
			xmlWriterSettings.CloseOutput = true;
			xmlWriterSettings.Indent = true;
			state.writer = XmlWriter.Create(filepath, xmlWriterSettings);
			state.writer.WriteStartDocument();
			state.writer.WriteStartElement("Project", "http://schemas.microsoft.com/developer/msbuild/2003");
			this.WritePropertyGroup(ref state);
			this.WriteCompileItems(ref state);
			this.WriteContentItems(ref state);
			state.writer.WriteEndElement();
			state.writer.WriteEndDocument();
			state.writer.Close();
		}

		/// <summary>
		/// Clears state first so nothing from an earlier load lingers, and defaults CPythonVersion
		/// to the default interpreter's version until the XML overrides it. Returns false when the
		/// project file is missing or the XML fails, in which case any fields read before the
		/// failure remain.
		/// </summary>
		internal virtual bool Open()
		{
			this.StartupFilepath = null;
			this.PyiFilepath = null;
			this.CPythonVersion = DefaultPythonInterpreter.GetInstance().Version;
			this.PyFiles.Clear();
			this.OtherFileNames.Clear();
			XmlReaderSettings xmlReaderSettings = new XmlReaderSettings();
			xmlReaderSettings.IgnoreComments = true;
			xmlReaderSettings.IgnoreWhitespace = true;
			bool result;
			try
			{
				if (!File.Exists(this.ProjectFilepath))
				{
					result = false;
				}
				else
				{
					using (XmlReader xmlReader = XmlReader.Create(this.ProjectFilepath, xmlReaderSettings))
					{
						while (xmlReader.Read())
						{
							if (xmlReader.NodeType == XmlNodeType.Element)
							{
								// The startup name is resolved inside ProjectFolder, whatever
								// folder the XML recorded.
								if (xmlReader.Name == TPyProject.Key_StartupFile)
								{
									this.StartupFilepath = this.GetFilePath(xmlReader.ReadString());
								}
								else if (xmlReader.Name == TPyProject.Key_PyiPath)
								{
									this.PyiFilepath = xmlReader.ReadString();
								}
								else if (!(xmlReader.Name == TPyProject.Key_Name))
								{
									if (xmlReader.Name == TPyProject.Key_Content)
									{
										string attribute = xmlReader.GetAttribute(TPyProject.Key_Include);
										if (attribute != null)
										{
											this.OtherFileNames.Add(attribute);
										}
									}
									else if (xmlReader.Name == TPyProject.Key_Compile)
									{
										string attribute2 = xmlReader.GetAttribute(TPyProject.Key_Include);
										if (attribute2 != null)
										{
											// Compile entries pass through AddPythonFile, so
											// entries whose file no longer exists are dropped.
											this.AddPythonFile(attribute2, false);
										}
									}
									else if (xmlReader.Name == TPyProject.Key_VE)
									{
										this.VEName = xmlReader.ReadString();
									}
									else if (xmlReader.Name == TPyProject.Key_CPython)
									{
										this.CPythonVersion = xmlReader.ReadString();
									}
								}
							}
						}
					}
					result = true;
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Open's result is ignored. A found startup file is re-rooted in ProjectFolder and becomes
		/// the base script's stored path.
		/// </summary>
		internal void Init()
		{
			this.Open();
			if (!string.IsNullOrEmpty(this.StartupFilepath))
			{
				this.StartupFilepath = Path.Combine(this.ProjectFolder, Path.GetFileName(this.StartupFilepath));
				this.SetStoredFilePath(this.StartupFilepath);
			}
		}

		/// <summary>
		/// Nothing loads without a startup file; otherwise the base path is switched to the startup
		/// file before loading.
		/// </summary>
		internal override void LoadScript()
		{
			if (!string.IsNullOrEmpty(this.StartupFilepath))
			{
				if (base.FilePath != this.StartupFilepath)
				{
					this.SetStoredFilePath(this.StartupFilepath);
				}
				base.LoadScript();
			}
		}

		/// <summary>
		/// Only the file-name part is kept, so "sub\a.py" resolves to ProjectFolder\a.py.
		/// </summary>
		internal string GetFilePath(string filename)
		{
			return Path.Combine(this.ProjectFolder, Path.GetFileName(filename));
		}

		internal bool ScriptExists(string name)
		{
			return File.Exists(Path.Combine(this.ProjectFolder, name + ".py"));
		}

		/// <summary>
		/// Stores only the file name. It ignores the project file itself and names already listed;
		/// that check is case-sensitive.
		/// </summary>
		internal void AddFile(string filepath, bool saveProject)
		{
			if (filepath == this.ProjectFilepath)
			{
				return;
			}
			string fileName = Path.GetFileName(filepath);
			if (this.OtherFileNames.Contains(fileName))
			{
				return;
			}
			this.OtherFileNames.Add(fileName);
			if (saveProject)
			{
				this.Save();
			}
		}

		/// <summary>
		/// "util" becomes "util.py". The file is always written or overwritten, but it is
		/// registered and saved only the first time.
		/// </summary>
		internal void AddScript(string name, string contents)
		{
			name += ".py";
			File.WriteAllText(Path.Combine(this.ProjectFolder, name), contents);
			if (!this.PyFiles.ContainsKey(name))
			{
				this.AddPythonFile(name, false);
				this.Save();
			}
		}

		/// <summary>
		/// Unregisters the script without deleting it from disk. If it was the startup file,
		/// startup is cleared.
		/// </summary>
		internal void RemoveScript(string filePath)
		{
			string fileName = Path.GetFileName(filePath);
			if (this.PyFiles.ContainsKey(fileName))
			{
				this.PyFiles.Remove(fileName);
				if (filePath == this.StartupFilepath)
				{
					this.StartupFilepath = null;
				}
				this.Save();
			}
		}

		/// <summary>
		/// Removes the first listed match and saves. The file is then sent to the Recycle Bin even
		/// if it was not listed.
		/// </summary>
		internal void RemoveFile(string filePath)
		{
			string fileName = Path.GetFileName(filePath);
			for (int i = 0; i < this.OtherFileNames.Count; i++)
			{
				if (this.OtherFileNames[i] == fileName)
				{
					this.OtherFileNames.RemoveAt(i);
					this.Save();
					break;
				}
			}
			if (File.Exists(filePath))
			{
				FileSystem.DeleteFile(filePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
			}
		}

		/// <summary>
		/// The whole project folder goes to the Recycle Bin.
		/// </summary>
		public override bool Delete()
		{
			FileSystem.DeleteDirectory(this.ProjectFolder, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
			return true;
		}

		/// <summary>
		/// Moves the folder to ScriptFolder\newName and deletes the old-named .pyproj inside it.
		/// Save at the end writes newName.pyproj, so ProjectFolder and ProjectFilepath must be
		/// updated before that call, and every module path is re-rooted first.
		/// </summary>
		internal void Rename(string newName)
		{
			string text = Path.Combine(ScriptBase.ScriptFolder, newName);
			FileSystem.MoveDirectory(this.ProjectFolder, text);
			if (this.StartupFilepath != null)
			{
				this.StartupFilepath = Path.Combine(text, Path.GetFileName(this.StartupFilepath));
			}
			string path = Path.Combine(text, Path.GetFileName(this.ProjectFilepath));
			if (File.Exists(path))
			{
				File.Delete(path);
			}
			this.ProjectFilepath = Path.Combine(text, newName + ".pyproj");
			this.ProjectFolder = text;
			base.SetFilePath(this.ProjectFilepath);
			if (this.StartupFilepath != null)
			{
				this.SetStoredFilePath(this.StartupFilepath);
			}
			using (Dictionary<string, ScriptFile>.ValueCollection.Enumerator enumerator = this.PyFiles.Values.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					ScriptFile item = enumerator.Current;
					item.SetFilePath(Path.Combine(text, Path.GetFileName(item.FilePath)));
				}
			}
			this.Save();
		}

		/// <summary>
		/// A null path clears the startup file. Tags are reloaded before saving so the interpreter
		/// settings follow the new script.
		/// </summary>
		internal void SetStartupFile(string filePath)
		{
			this.StartupFilepath = filePath;
			if (filePath != null)
			{
				this.SetStoredFilePath(filePath);
			}
			this.LoadTags();
			this.Save();
		}

		/// <summary>
		/// The interpreter is parsed from GetInterpreter's text; without one, the environment
		/// resets to defaults.
		/// </summary>
		internal override void LoadTags()
		{
			base.LoadTags();
			PyInterpreter pythonEnvironment = null;
			if (this.GetInterpreter() != null)
			{
				pythonEnvironment = ScriptEditor.ParsePythonInterpreter(this.GetInterpreter());
			}
			this.SetPythonEnvironment(pythonEnvironment);
		}

		/// <summary>
		/// Resets to the default version with no environment name, then fills both from a
		/// Python.NET interpreter. It saves only on a change, so switching from virtual "env1" to a
		/// non-virtual interpreter clears VEName and triggers a save.
		/// </summary>
		internal void SetPythonEnvironment(PyInterpreter interpreter)
		{
			string cpythonVersion = this.CPythonVersion;
			string vename = this.VEName;
			this.CPythonVersion = DefaultPythonInterpreter.GetInstance().Version;
			this.VEName = null;
			this.PythonInterpreter = interpreter;
			if (interpreter != null && interpreter.IsPythonNet)
			{
				this.CPythonVersion = interpreter.Version;
				if (interpreter.IsVirtual)
				{
					this.VEName = interpreter.Name;
				}
			}
			if (cpythonVersion != this.CPythonVersion || vename != this.VEName)
			{
				this.Save();
			}
		}

		/// <summary>
		/// Both names are reduced to ".py" file names, so "a.txt" becomes "a.py". A registered old
		/// name moves to the new key with its path updated, though the file on disk is not moved.
		/// Otherwise the new name is registered, which requires that the file exists.
		/// </summary>
		internal void RenameOneScript(string oldName, string newName)
		{
			if (oldName == newName)
			{
				return;
			}
			oldName = Path.GetFileNameWithoutExtension(oldName) + ".py";
			newName = Path.GetFileNameWithoutExtension(newName) + ".py";
			if (this.PyFiles.ContainsKey(oldName))
			{
				ScriptFile scriptFile;
				this.PyFiles.TryGetValue(oldName, out scriptFile);
				this.PyFiles.Remove(oldName);
				scriptFile.SetFilePath(this.GetFilePath(newName));
				this.PyFiles[newName] = scriptFile;
				this.Save();
				return;
			}
			if (!this.PyFiles.ContainsKey(newName))
			{
				this.AddPythonFile(newName, true);
			}
		}

		/// <summary>
		/// AddFile keeps only the file-name part of newName and saves the project.
		/// </summary>
		internal void RenameOneFile(string oldName, string newName)
		{
			if (oldName == newName)
			{
				return;
			}
			if (this.OtherFileNames.Contains(oldName))
			{
				this.OtherFileNames.Remove(oldName);
			}
			this.AddFile(newName, true);
		}

		/// <summary>
		/// Output defaults to a .pyb beside the project file when there are modules, or beside the
		/// startup file when there are none; tempPybFilePath overrides this. A lone startup file is
		/// retyped as a module when startupAsModule is set. Returns false when there is nothing to
		/// pack.
		/// </summary>
		internal bool CreatePYB(string tempPybFilePath = null, bool startupAsModule = false)
		{
			string text;
			PyFile[] pythonFiles = this.getPythonFiles(out text);
			if (pythonFiles != null && pythonFiles.Length != 0)
			{
				if (tempPybFilePath != null)
				{
					text = tempPybFilePath;
				}
				if (startupAsModule && pythonFiles.Length == 1 && pythonFiles[0].Type == PyFileType.Startup)
				{
					pythonFiles[0].SetType(PyFileType.Module);
				}
				return PybFile.Instance.CreatePyb(text, this.getMetadata(), pythonFiles);
			}
			return false;
		}

		/// <summary>
		/// The first line is Key_PythonTag plus the interpreter name and " (version)", for example
		/// the tag followed by "env1 (3.8.10)". The startup script's header lines follow, joined
		/// with CRLF.
		/// </summary>
		private string getMetadata()
		{
			string text = this.PythonInterpreter?.Name;
			string str = PythonNETRunner.Key_PythonTag + text;
			if (this.PythonInterpreter != null)
			{
				str = str + " (" + this.PythonInterpreter.Version + ")";
			}
			if (string.IsNullOrEmpty(this.StartupFilepath))
			{
				return str;
			}
			ScriptFile scriptFile = new ScriptFile(this.StartupFilepath, null);
			List<string> list = scriptFile.GetHeaderLines();
			if (list.Count == 0)
			{
				list.Add(str);
			}
			else
			{
				list.Insert(0, str);
			}
			return string.Join("\r\n", list);
		}

		/// <summary>
		/// When modules exist, only PyFiles entries are packed, and the one whose path equals the
		/// startup path is typed Startup. With no modules, an existing startup file is packed
		/// alone. Exceptions give null.
		/// </summary>
		private PyFile[] getPythonFiles(out string pybFilePath)
		{
			PyFile[] result = null;
			pybFilePath = null;
			PyFile[] result2;
			try
			{
				if (this.PyFiles.Count > 0)
				{
					List<PyFile> list = new List<PyFile>();
					foreach (ScriptFile scriptFile in this.PyFiles.Values)
					{
						if (scriptFile.FilePath == this.StartupFilepath)
						{
							list.Add(new PyFile(scriptFile.FilePath, PyFileType.Startup, 0));
						}
						else
						{
							list.Add(new PyFile(scriptFile.FilePath, PyFileType.Module, 0));
						}
					}
					result = list.ToArray();
					pybFilePath = Path.ChangeExtension(this.ProjectFilepath, ".pyb");
				}
				else if (File.Exists(this.StartupFilepath))
				{
					result = new PyFile[]
					{
						new PyFile(this.StartupFilepath, PyFileType.Startup, 0)
					};
					pybFilePath = Path.ChangeExtension(this.StartupFilepath, ".pyb");
				}
				result2 = result;
			}
			catch
			{
				result2 = null;
			}
			return result2;
		}

		/// <summary>
		/// Bare names resolve against ProjectFolder and entries with a directory are used as they
		/// are. In both cases the zip entry is the file name under the folder prefix.
		/// </summary>
		private void AddOtherFilesToPyi(ref TPyProject.PyiBuildState state)
		{
			if (this.OtherFileNames.Count == 0)
			{
				return;
			}
			for (int i = 0; i < this.OtherFileNames.Count; i++)
			{
				state.filepath = this.OtherFileNames[i];
				state.name = Path.GetFileName(state.filepath);
				if (string.IsNullOrEmpty(Path.GetDirectoryName(state.filepath)))
				{
					state.filepath = Path.Combine(this.ProjectFolder, state.name);
				}
				ZipHelper.AddFileToZip(this.PyiFilepath, state.filepath, state.folder + state.name, true);
			}
		}

		/// <summary>
		/// A non-null CPythonVersion writes CPython, the version and an optional environment name;
		/// null writes IronPython. The startup element is always present, holding only the file
		/// name and left empty when there is none.
		/// </summary>
		private void WritePropertyGroup(ref TPyProject.XmlWriteState state)
		{
			state.writer.WriteStartElement("PropertyGroup");
			state.writer.WriteStartElement("SchemaVersion");
			state.writer.WriteString("2.0");
			state.writer.WriteEndElement();
			state.writer.WriteStartElement("ProjectHome");
			state.writer.WriteString(".");
			state.writer.WriteEndElement();
			state.writer.WriteStartElement(TPyProject.Key_StartupFile);
			if (!string.IsNullOrEmpty(this.StartupFilepath))
			{
				state.writer.WriteString(Path.GetFileName(this.StartupFilepath));
			}
			state.writer.WriteEndElement();
			state.writer.WriteStartElement("WorkingDirectory");
			state.writer.WriteString(".");
			state.writer.WriteEndElement();
			state.writer.WriteStartElement("OutputPath");
			state.writer.WriteString(".");
			state.writer.WriteEndElement();
			state.writer.WriteStartElement(TPyProject.Key_Name);
			state.writer.WriteString(base.Name);
			state.writer.WriteEndElement();
			if (this.CPythonVersion != null)
			{
				state.writer.WriteStartElement(TPyProject.Key_PythonType);
				state.writer.WriteString(TPyProject.CPython);
				state.writer.WriteEndElement();
				state.writer.WriteStartElement(TPyProject.Key_CPython);
				state.writer.WriteString(this.CPythonVersion);
				state.writer.WriteEndElement();
				if (!string.IsNullOrEmpty(this.VEName))
				{
					state.writer.WriteStartElement(TPyProject.Key_VE);
					state.writer.WriteString(this.VEName);
					state.writer.WriteEndElement();
				}
			}
			else
			{
				state.writer.WriteStartElement(TPyProject.Key_PythonType);
				state.writer.WriteString("IronPython");
				state.writer.WriteEndElement();
			}
			if (!string.IsNullOrEmpty(this.PyiFilepath))
			{
				state.writer.WriteStartElement(TPyProject.Key_PyiPath);
				state.writer.WriteString(this.PyiFilepath);
				state.writer.WriteEndElement();
			}
			state.writer.WriteStartElement("RootNamespace");
			state.writer.WriteString(base.Name);
			state.writer.WriteEndElement();
			state.writer.WriteEndElement();
		}

		/// <summary>
		/// Startup is written first, without an existence check, followed by the modules that exist
		/// on disk. The names set, which ignores case, keeps a startup file that is also a module
		/// from being listed twice.
		/// </summary>
		private void WriteCompileItems(ref TPyProject.XmlWriteState state)
		{
			TPyProject.CompileItemState compileState = default(TPyProject.CompileItemState);
			compileState.names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			state.writer.WriteStartElement(TPyProject.Key_ItemGroup);
			this.WriteCompileItem(Path.GetFileName(this.StartupFilepath), ref state, ref compileState);
			foreach (ScriptFile scriptFile in this.PyFiles.Values)
			{
				if (File.Exists(scriptFile.FilePath))
				{
					this.WriteCompileItem(Path.GetFileName(scriptFile.FilePath), ref state, ref compileState);
				}
			}
			state.writer.WriteEndElement();
		}

		private void WriteCompileItem(string name, ref TPyProject.XmlWriteState state, ref TPyProject.CompileItemState compileState)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			if (compileState.names.ContainsKey(name))
			{
				return;
			}
			compileState.names.Add(name, 8);
			state.writer.WriteStartElement(TPyProject.Key_Compile);
			state.writer.WriteAttributeString(TPyProject.Key_Include, name);
			state.writer.WriteStartElement("SubType");
			state.writer.WriteString("Code");
			state.writer.WriteEndElement();
			state.writer.WriteEndElement();
		}

		/// <summary>
		/// The group is omitted when the list is empty. Names with no file in ProjectFolder are not
		/// written, so the next Open loses them.
		/// </summary>
		private void WriteContentItems(ref TPyProject.XmlWriteState state)
		{
			if (this.OtherFileNames.Count == 0)
			{
				return;
			}
			TPyProject.ContentItemState contentState = default(TPyProject.ContentItemState);
			contentState.names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			state.writer.WriteStartElement(TPyProject.Key_ItemGroup);
			foreach (string path in this.OtherFileNames)
			{
				string text = Path.GetFileName(path);
				if (File.Exists(Path.Combine(this.ProjectFolder, text)))
				{
					this.WriteContentItem(text, ref state, ref contentState);
				}
			}
			state.writer.WriteEndElement();
		}

		private void WriteContentItem(string name, ref TPyProject.XmlWriteState state, ref TPyProject.ContentItemState contentState)
		{
			if (string.IsNullOrEmpty(name))
			{
				return;
			}
			if (contentState.names.ContainsKey(name))
			{
				return;
			}
			contentState.names.Add(name, 8);
			state.writer.WriteStartElement(TPyProject.Key_Content);
			state.writer.WriteAttributeString(TPyProject.Key_Include, name);
			state.writer.WriteEndElement();
		}

		internal const string Def_Version = "3.8.10";

		private const string CPython = "CPython";

		internal const string InitName = "__init__.py";

		private const string Key_Name = "Name";

		private const string Key_StartupFile = "StartupFile";

		private const string Key_ItemGroup = "ItemGroup";

		private const string Key_Compile = "Compile";

		private const string Key_Include = "Include";

		private const string Key_Content = "Content";

		private const string Key_PythonType = "PythonType";

		private const string Key_CPython = "PythonVerson";

		private const string Key_VE = "VEName";

		private const string Key_PyiPath = "PyiPath";

		/// <summary>
		/// Null makes Save record IronPython instead of CPython.
		/// </summary>
		internal string CPythonVersion;

		internal string VEName;

		internal string PyiFilepath;

		/// <summary>
		/// When set, CreatePyi packs the modules into one .pyb instead of adding them as separate
		/// scripts.
		/// </summary>
		internal bool CreatePyb;

		internal PyInterpreter PythonInterpreter;

		internal const string CPython_txt = "CPython.txt";

		internal List<string> OtherFileNames;

		/// <summary>
		/// Keys ignore case from the constructor on. CreatePyi replaces this set temporarily while
		/// building.
		/// </summary>
		internal Dictionary<string, ScriptFile> PyFiles;

		/// <summary>
		/// Scratch values shared by CreatePyi and AddOtherFilesToPyi. filepath and name are
		/// overwritten at each step, and folder is the entry prefix.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		private struct PyiBuildState
		{
			public TPyProject Project;

			public string filepath;

			public string name;

			public string folder;
		}

		[StructLayout(LayoutKind.Auto)]
		private struct XmlWriteState
		{
			public XmlWriter writer;

			public TPyProject Project;
		}

		[StructLayout(LayoutKind.Auto)]
		private struct CompileItemState
		{
			public Dictionary<string, int> names;
		}

		[StructLayout(LayoutKind.Auto)]
		private struct ContentItemState
		{
			public Dictionary<string, int> names;
		}
	}
}
