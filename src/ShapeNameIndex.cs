/*
 * Keeps a case-insensitive map from shape name to NamedShapeRef for one vector layer, so shapes
 * can be found, renamed or deleted by name. Load or ReportUnnamedShapes fills the map and sets the
 * layer that DeleteByName and GetEditableShape use. Being a struct, copies share the dictionary
 * only once it exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using TatukGIS.NDK;
using PCSWMM.Utility;

internal partial struct ShapeNameIndex
{
	private TGIS_LayerVector layer;

	private int layerType;

	private Dictionary<string, NamedShapeRef> entries;

	public bool Modified;

	internal int Count()
	{
		if (this.entries == null)
		{
			return 0;
		}
		return this.entries.Count;
	}

	internal Dictionary<string, NamedShapeRef> EnsureEntries()
	{
		if (this.entries == null)
		{
			this.entries = new Dictionary<string, NamedShapeRef>(StringComparer.InvariantCultureIgnoreCase);
		}
		return this.entries;
	}

	/// <summary>
	/// Fills the map from every non-deleted shape of vectorLayer; layerType is set to -1 so Rename
	/// never reaches the transect branch.
	/// </summary>
	internal void Load(TatukGIS.NDK.TGIS_LayerVector vectorLayer)
	{
		this.layer = vectorLayer;
		this.layerType = -1;
		if (this.entries == null)
		{
			this.entries = new Dictionary<string, NamedShapeRef>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			this.entries.Clear();
		}
		FormMain formMain = AppContext.MainForm;
		// If any name is empty or repeated, the user is asked first; any answer but button 1
		// disables the runoff settings and leaves the map empty.
		if (this.HasMissingOrDuplicateNames(vectorLayer))
		{
			if (this.AskNameConflictAction() != 1)
			{
				formMain.GetRunoffSettings().SetEnabled(false);
				return;
			}
		}
		this.Modified = false;
		List<long> shapeIds = AppHelpers.GetAllShapeIds(vectorLayer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = vectorLayer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			if (!shape.IsDeleted)
			{
				string name = (shape != null) ? ShapeExtensions.GetName(shape) : null;
				// Empty names and names already taken, compared case-insensitively, are replaced
				// by a generated id written back to the shape's Name field; a failing Add is
				// ignored, so that shape stays out of the map.
				if (string.IsNullOrEmpty(name) || this.Contains(name))
				{
					name = formMain.GetRunoffSettings().GenerateId();
					shape.SetField("Name", name);
				}
				NamedShapeRef value = new NamedShapeRef(shape, name);
				try
				{
					this.entries.Add(name, value);
				}
				catch
				{
				}
			}
		}
	}

	/// <summary>
	/// Offers two buttons with ids 1 and 2 and returns ShowDialog's result, which Load compares
	/// with 1.
	/// </summary>
	private int AskNameConflictAction()
	{
		TaskDialog dialog = new TaskDialog(AppContext.MainForm);
		string optionText= Localizer2.GetLocalizedString("9664");
		dialog.AddButtonWithDetail(1, null, Localizer2.GetLocalizedString("604"), optionText);
		optionText= Localizer2.GetLocalizedString("9665");
		dialog.AddButtonWithDetail(2, null, Localizer2.GetLocalizedString("32"), optionText);
		string heading = Localizer2.GetLocalizedString("9666");
		string details = Localizer2.GetLocalizedString("9667");
		dialog.ConfigureDialogWithDetails(null, heading, details, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 2);
		return dialog.ShowDialog();
	}

	/// <summary>
	/// Returns true at the first non-deleted shape whose name is empty or already seen; unlike the
	/// map, this check is case-sensitive, so "A1" and "a1" pass here yet Load renames the second.
	/// </summary>
	private bool HasMissingOrDuplicateNames(TGIS_LayerVector vectorLayer)
	{
		Dictionary<string, int> seenNames = new Dictionary<string, int>();
		List<long> shapeIds = AppHelpers.GetAllShapeIds(vectorLayer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = vectorLayer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			if (!shape.IsDeleted)
			{
				string name = (shape != null) ? ShapeExtensions.GetName(shape) : null;
				if (string.IsNullOrEmpty(name) || seenNames.ContainsKey(name))
				{
					return true;
				}
				seenNames.Add(name, i);
			}
		}
		return false;
	}

	/// <summary>
	/// Fills the map like Load but keeps names as found and records the layer's type index;
	/// empty-named shapes, and later shapes whose name is already mapped, are listed, the latter
	/// after their Name is cleared.
	/// </summary>
	internal void ReportUnnamedShapes(TGIS_LayerVector vectorLayer)
	{
		this.layer = vectorLayer;
		this.layerType = AppContext.MainForm.GetLayerTypeIndex(vectorLayer);
		if (this.entries == null)
		{
			this.entries = new Dictionary<string, NamedShapeRef>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			this.entries.Clear();
		}
		FormMain formMain = AppContext.MainForm;
		List<long> unnamedIds = new List<long>();
		Modified = false;
		List<long> shapeIds = AppHelpers.GetAllShapeIds(vectorLayer);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = vectorLayer.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			if (!shape.IsDeleted)
			{
				string name = (shape != null) ? ShapeExtensions.GetName(shape) : null;
				if (name == "")
				{
					unnamedIds.Add(shape.Uid);
				}
				else
				{
					NamedShapeRef value = new NamedShapeRef(shape, name);
					try
					{
						this.entries.Add(name, value);
					}
					catch
					{
						formMain.SetShapeAttribute(shape, "Name", "", false, null, false);
						unnamedIds.Add(shape.Uid);
					}
				}
			}
		}
		bool deleted = false;
		if (unnamedIds.Count > 0)
		{
			string prompt;
			if (unnamedIds.Count == 1)
			{
				prompt = string.Format(Localizer2.GetLocalizedString("762"), unnamedIds.Count, ((TGIS_Layer)vectorLayer).Name);
			}
			else
			{
				prompt = string.Format(Localizer2.GetLocalizedString("763"), unnamedIds.Count, ((TGIS_Layer)vectorLayer).Name);
			}
			// Yes passes each listed shape to gclass27_0.method_13 and logs any text it writes; No
			// deletes them from the layer, and only then is the viewer refreshed.
			if (FormMessage.ShowTextWithKindAndIcon(prompt, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int j = 0; j < unnamedIds.Count; j++)
				{
					TGIS_Shape shape3 = vectorLayer.GetShape(unnamedIds[j]);
					formMain.gclass27_0.method_13(shape3, true, stringBuilder, null);
				}
				if (stringBuilder.Length > 0)
				{
					formMain.WriteLogMessage(stringBuilder.ToString(), AppConstants.ApplicationTitle);
				}
				formMain.RefreshStatusSafe(true);
			}
			else
			{
				for (int k = 0; k < unnamedIds.Count; k++)
				{
					vectorLayer.Delete(unnamedIds[k]);
					deleted = true;
				}
				formMain.RefreshStatusSafe(true);
			}
		}
		if (deleted)
		{
			formMain.RefreshViewer();
		}
	}

	internal void Reset(bool clearLayer = false)
	{
		if (this.entries != null)
		{
			this.entries.Clear();
		}
		this.Modified = false;
		if (clearLayer)
		{
			this.layer = null;
		}
	}

	/// <summary>
	/// Replaces any entry under the same name, and sets Modified even if the Add fails.
	/// </summary>
	internal void Register(TGIS_Shape shape, string name)
	{
		this.EnsureEntries();
		if (this.entries.ContainsKey(name))
		{
			this.entries.Remove(name);
		}
		NamedShapeRef value = new NamedShapeRef(shape, name);
		try
		{
			this.entries.Add(name, value);
		}
		catch
		{
			FormMessage.ShowTextWithIcon(name + Localizer2.GetLocalizedString("746"), MessageBoxIcon.Asterisk);
		}
		this.Modified = true;
	}

	/// <summary>
	/// An unknown oldName changes nothing; otherwise the same entry moves to newName, and with the
	/// SWMM engine and layerType 5 the transect manager gets both names. Modified is not set.
	/// </summary>
	internal void Rename(string oldName, string newName)
	{
		this.EnsureEntries();
		NamedShapeRef entry;
		this.entries.TryGetValue(oldName, out entry);
		this.entries.Remove(oldName);
		if (entry != null)
		{
			entry.Name = newName;
			this.entries.Add(newName, entry);
			FormMain formMain = AppContext.MainForm;
			if (formMain.IsSwmmEngine())
			{
				if (this.layerType == 5)
				{
					formMain.GetTransectManager().method_63(oldName, newName);
				}
			}
		}
	}

	internal void Unregister(string name)
	{
		this.EnsureEntries();
		if (this.entries.ContainsKey(name))
		{
			this.entries.Remove(name);
		}
		this.Modified = true;
	}

	/// <summary>
	/// Deletes the named shape from the layer and returns its Uid, or -1 if the name is unknown;
	/// Modified is not set.
	/// </summary>
	internal long DeleteByName(string name)
	{
		long result = -1L;
		this.EnsureEntries();
		if (this.entries.ContainsKey(name))
		{
			NamedShapeRef entry;
			this.entries.TryGetValue(name, out entry);
			if (entry != null)
			{
				result = entry.Uid;
				this.layer.Delete(entry.Uid);
			}
			this.entries.Remove(name);
		}
		return result;
	}

	internal long GetUid(string name)
	{
		long result = -1L;
		this.EnsureEntries();
		if (this.entries.ContainsKey(name))
		{
			NamedShapeRef entry;
			this.entries.TryGetValue(name, out entry);
			if (entry != null)
			{
				result = entry.Uid;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns null when the name is unknown, no layer is set, or the layer has no shape with the
	/// stored Uid; otherwise the result of MakeEditable on that shape.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape GetEditableShape(string name)
	{
		this.EnsureEntries();
		if (!this.entries.ContainsKey(name))
		{
			return null;
		}
		NamedShapeRef entry;
		this.entries.TryGetValue(name, out entry);
		TGIS_LayerVector tgis_LayerVector = this.layer;
		TGIS_Shape tgis_Shape;
		if (tgis_LayerVector == null)
		{
			return null;
		}
		else
		{
			tgis_Shape = tgis_LayerVector.GetShape(entry.Uid);
			if (tgis_Shape == null)
			{
				return null;
			}
		}
		return tgis_Shape.MakeEditable();
	}

	internal bool Contains(string name)
	{
		return this.entries != null && this.entries.ContainsKey(name);
	}
}
