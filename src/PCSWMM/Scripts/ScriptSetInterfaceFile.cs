/*
 * Script command that adds or removes an interface file entry, a line such as USE RAINFALL "path",
 * in the project's IfaceFiles list. A first argument of "remove" switches to removal mode. In that
 * mode the second argument names the file type, and the optional third narrows matches to USE or
 * SAVE lines. Run parses and checks the inputs, then either appends the entry unless an equal one
 * exists or deletes every matching entry, and refreshes the details panel if the project is the
 * one open in the main form.
 */
using System;

namespace PCSWMM.Scripts
{
	internal class ScriptSetInterfaceFile : ScriptFnBase
	{
		internal ScriptSetInterfaceFile(string fileType, string filePath, string useSave = null)
		{
			this.fileType = fileType;
			this.filePath = filePath;
			this.UseSave = useSave;
			// Each backslash is doubled and each single quote gets a backslash before it, so the
			// values stay valid inside Python single-quoted literals.
			this.arguments = string.Format("'{0}', '{1}'", ScriptSetInterfaceFile.escapePy(fileType), ScriptSetInterfaceFile.escapePy(filePath));
			if (!string.IsNullOrEmpty(useSave))
			{
				this.arguments = this.arguments + ", '" + ScriptSetInterfaceFile.escapePy(useSave) + "'";
			}
			this.checkRemove();
		}

		private static string escapePy(string value)
		{
			if (value == null)
			{
				return value;
			}
			return value.Replace("\\", "\\\\").Replace("'", "\\'");
		}

		private void checkRemove()
		{
			if (this.fileType.ToLower() == "remove")
			{
				this.isRemove = true;
				// In removal mode the second argument carries the type name, so it moves into
				// fileType for parsing.
				this.fileType = this.filePath;
				return;
			}
			this.isRemove = false;
		}

		private bool validateInputs()
		{
			try
			{
				this.type = (InterfaceFileType)Enum.Parse(typeof(InterfaceFileType), this.fileType, true);
			}
			catch
			{
				base.SetError("Invalid interface file type: " + this.fileType);
				return false;
			}
			if (!this.valideUseSave())
			{
				return false;
			}
			// Only added USE entries require an existing file; SAVE entries and removals skip this
			// check.
			if (!this.isRemove && this.UseSave == ScriptSetInterfaceFile.USE && !System.IO.File.Exists(this.filePath))
			{
				base.SetError(string.Format(Localizer2.GetLocalizedString("5801"), this.filePath));
				return false;
			}
			return true;
		}

		private bool valideUseSave()
		{
			if (this.UseSave != null)
			{
				this.UseSave = this.UseSave.ToUpper().Trim();
				if (!this.checkUseSave())
				{
					return false;
				}
			}
			// HOTSTART, RAINFALL, RDII and RUNOFF need an explicit USE or SAVE when adding.
			// INFLOWS is forced to USE and OUTFLOWS to SAVE, overriding any given value, and other
			// types keep whatever was passed.
			if (this.type != InterfaceFileType.HOTSTART && this.type != InterfaceFileType.RAINFALL && this.type != InterfaceFileType.RDII)
			{
				if (this.type != InterfaceFileType.RUNOFF)
				{
					if (this.type == InterfaceFileType.INFLOWS)
					{
						this.UseSave = ScriptSetInterfaceFile.USE;
					}
					else if (this.type == InterfaceFileType.OUTFLOWS)
					{
						this.UseSave = ScriptSetInterfaceFile.SAVE;
					}
				}
				else if (!this.isRemove && !this.checkUseSave())
				{
					return false;
				}
			}
			else if (!this.isRemove && !this.checkUseSave())
			{
				return false;
			}
			return true;
		}

		private bool checkUseSave()
		{
			if (this.UseSave != ScriptSetInterfaceFile.USE && this.UseSave != ScriptSetInterfaceFile.SAVE)
			{
				base.SetError("USE/SAVE is required" + ((!string.IsNullOrEmpty(this.UseSave)) ? (AppConstants.ColonSeparator() + this.UseSave) : AppConstants.SentenceEnd()));
				return false;
			}
			return true;
		}

		internal override void Run(TProject project)
		{
			if (!base.ValidateSWMM5Project(project) || !this.validateInputs())
			{
				return;
			}
			if (this.isRemove)
			{
				this.removeInterfaceFile(project);
			}
			else
			{
				this.setInterfaceFile(project);
			}
			FormMain formMain = AppContext.MainForm;
			if (formMain != null && formMain.GetProject() == project)
			{
				formMain.DetailsPanel.SetPendingRefresh(true);
			}
		}

		private void setInterfaceFile(TProject project)
		{
			string ifaceFile = this.getIfaceFile();
			for (int i = 0; i < project.IfaceFiles.Count; i++)
			{
				// If EqualsIgnoreCaseTrimmed finds an existing equal entry, the call does nothing
				// and the change flag stays untouched.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(ifaceFile, project.IfaceFiles[i]))
				{
					return;
				}
			}
			project.IfaceFiles.Add(ifaceFile);
			project.SetHasChanged(false);
		}

		private string getIfaceFile()
		{
			if (this.type == InterfaceFileType.INFLOWS)
			{
				return string.Format("USE INFLOWS \"{0}\"", this.filePath);
			}
			if (this.type == InterfaceFileType.OUTFLOWS)
			{
				return string.Format("SAVE OUTFLOWS \"{0}\"", this.filePath);
			}
			// Example: SAVE with HOTSTART and path run.hsf gives SAVE HOTSTART "run.hsf".
			return string.Format("{1} {2} \"{0}\"", this.filePath, this.UseSave, this.type);
		}

		private void removeInterfaceFile(TProject project)
		{
			var list = this.getInterfaceFileIndexToRemove(project);
			if (list.Count > 0)
			{
				foreach (int index in list)
				{
					project.IfaceFiles.RemoveAt(index);
				}
				project.SetHasChanged(false);
			}
		}

		private System.Collections.Generic.List<int> getInterfaceFileIndexToRemove(TProject project)
		{
			var list = new System.Collections.Generic.List<int>();
			for (int i = 0; i < project.IfaceFiles.Count; i++)
			{
				if (this.needRemove(project.IfaceFiles[i]))
				{
					// Inserting at the front yields indexes in descending order, so each removal
					// leaves the remaining indexes valid: matches at 1 and 3 give [3, 1].
					list.Insert(0, i);
				}
			}
			return list;
		}

		private bool needRemove(string ifaceFile)
		{
			try
			{
				int num = ifaceFile.IndexOf(' ');
				if (num > 0)
				{
					string text = ifaceFile.Substring(0, num).Trim().ToUpper();
					// When UseSave is null, any first word matches, so removal takes both the USE
					// and the SAVE lines of the type.
					if (this.UseSave != null && this.UseSave != text)
					{
						return false;
					}
					ifaceFile = ifaceFile.Substring(num).Trim();
					num = ifaceFile.IndexOf(' ');
					if (num > 0)
					{
						text = ifaceFile.Substring(0, num).Trim();
						// A second word that is not a known type throws inside Enum.Parse and is
						// caught, so that line is kept.
						if ((InterfaceFileType)Enum.Parse(typeof(InterfaceFileType), text, true) == this.type)
						{
							return true;
						}
					}
				}
			}
			catch
			{
			}
			return false;
		}

		internal override string GetMethodBody()
		{
			return string.Format("pcpy.SWMM.set_interface_file({0})", this.arguments);
		}

		private const string USE = "USE";

		private const string SAVE = "SAVE";

		private string arguments;

		private string fileType;

		private string filePath;

		private string UseSave;

		private bool isRemove;

		private InterfaceFileType type;
	}
}
