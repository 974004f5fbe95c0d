using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization.Formatters.Binary;
using TatukGIS.NDK;
using PCSWMM.Utility;

/// <summary>
/// Name-to-shape index for one layer; names compare case-insensitively. Being a struct, copies hold
/// separate layer and flag fields.
/// </summary>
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

	internal void Load(TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector_1)
	{
		this.layer = tgis_LayerVector_1;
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
		// If names are missing or repeated the user may go on; otherwise loading stops with the
		// index left empty.
		if (this.HasMissingOrDuplicateNames(tgis_LayerVector_1))
		{
			if (this.AskNameConflictAction() != 1)
			{
				formMain.method_11().SetEnabled(false);
				return;
			}
		}
		this.Modified = false;
		List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector_1);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape shape = tgis_LayerVector_1.GetShape(list[i]);
			shape = shape.MakeEditable();
			if (!shape.IsDeleted)
			{
				string text = (shape != null) ? ShapeExtensions.GetName(shape) : null;
				// Empty or repeated names get a generated name written back to the shape, so every
				// entry key is unique.
				if (string.IsNullOrEmpty(text) || this.Contains(text))
				{
					text = formMain.method_11().method_38();
					shape.SetField("Name", text);
				}
				NamedShapeRef value = new NamedShapeRef(shape, text);
				try
				{
					// A failed add is ignored and that shape stays out of the index.
					this.entries.Add(text, value);
				}
				catch
				{
				}
			}
		}
	}

	private int AskNameConflictAction()
	{
		TaskDialog gClass = new TaskDialog(AppContext.MainForm);
		string string_= Localizer2.GetLocalizedString("9664");
		gClass.method_8(1, null, Localizer2.GetLocalizedString("604"), string_);
		string_= Localizer2.GetLocalizedString("9665");
		gClass.method_8(2, null, Localizer2.GetLocalizedString("32"), string_);
		string string_2 = Localizer2.GetLocalizedString("9666");
		string string_3 = Localizer2.GetLocalizedString("9667");
		gClass.method_10(null, string_2, string_3, default(Nevron.UI.WinForm.Controls.TaskDialogButtons), 2);
		return gClass.method_11();
	}

	/// <summary>
	/// Uses a case-sensitive dictionary, so names differing only in case are not reported here
	/// though the index treats them as equal.
	/// </summary>
	private bool HasMissingOrDuplicateNames(TGIS_LayerVector tgis_LayerVector_1)
	{
		Dictionary<string, int> dictionary_ = new Dictionary<string, int>();
		List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector_1);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape shape = tgis_LayerVector_1.GetShape(list[i]);
			shape = shape.MakeEditable();
			if (!shape.IsDeleted)
			{
				string text = (shape != null) ? ShapeExtensions.GetName(shape) : null;
				if (string.IsNullOrEmpty(text) || dictionary_.ContainsKey(text))
				{
					return true;
				}
				dictionary_.Add(text, i);
			}
		}
		return false;
	}

	/// <summary>
	/// Loads the index without renaming; shapes with empty or repeated names are cleared and
	/// offered to the user to keep or delete.
	/// </summary>
	internal void ReportUnnamedShapes(TGIS_LayerVector tgis_LayerVector_1)
	{
		this.layer = tgis_LayerVector_1;
		this.layerType = AppContext.MainForm.GetLayerTypeIndex(tgis_LayerVector_1);
		if (this.entries == null)
		{
			this.entries = new Dictionary<string, NamedShapeRef>(StringComparer.InvariantCultureIgnoreCase);
		}
		else
		{
			this.entries.Clear();
		}
		FormMain formMain = AppContext.MainForm;
		List<long> list = new List<long>();
		Modified = false;
		List<long> list2 = AppHelpers.GetAllShapeIds(tgis_LayerVector_1);
		for (int i = 0; i < list2.Count; i++)
		{
			TGIS_Shape shape = tgis_LayerVector_1.GetShape(list2[i]);
			shape = shape.MakeEditable();
			if (!shape.IsDeleted)
			{
				string text = (shape != null) ? ShapeExtensions.GetName(shape) : null;
				if (text == "")
				{
					list.Add(shape.Uid);
				}
				else
				{
					NamedShapeRef value = new NamedShapeRef(shape, text);
					try
					{
						this.entries.Add(text, value);
					}
					catch
					{
						// A duplicate name is blanked so the shape is handled with the unnamed
						// ones.
						formMain.SetShapeAttribute(shape, "Name", "", false, null, false);
						list.Add(shape.Uid);
					}
				}
			}
		}
		bool flag = false;
		if (list.Count > 0)
		{
			string text2;
			if (list.Count == 1)
			{
				text2 = string.Format(Localizer2.GetLocalizedString("762"), list.Count, ((TGIS_Layer)tgis_LayerVector_1).Name);
			}
			else
			{
				text2 = string.Format(Localizer2.GetLocalizedString("763"), list.Count, ((TGIS_Layer)tgis_LayerVector_1).Name);
			}
			// Yes keeps the unnamed shapes and passes each to the main form; No deletes them from
			// the layer.
			if (FormMessage.ShowTextWithKindAndIcon(text2, MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int j = 0; j < list.Count; j++)
				{
					TGIS_Shape shape3 = tgis_LayerVector_1.GetShape(list[j]);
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
				for (int k = 0; k < list.Count; k++)
				{
					tgis_LayerVector_1.Delete(list[k]);
					flag = true;
				}
				formMain.RefreshStatusSafe(true);
			}
		}
		if (flag)
		{
			formMain.RefreshViewer();
		}
	}

	internal void Reset(bool bool_1 = false)
	{
		if (this.entries != null)
		{
			this.entries.Clear();
		}
		this.Modified = false;
		if (bool_1)
		{
			this.layer = null;
		}
	}

	/// <summary>
	/// An existing entry with the same name is replaced, so the add normally cannot fail.
	/// </summary>
	internal void Register(TGIS_Shape tgis_Shape_0, string string_0)
	{
		this.EnsureEntries();
		if (this.entries.ContainsKey(string_0))
		{
			this.entries.Remove(string_0);
		}
		NamedShapeRef value = new NamedShapeRef(tgis_Shape_0, string_0);
		try
		{
			this.entries.Add(string_0, value);
		}
		catch
		{
			FormMessage.ShowTextWithIcon(string_0 + Localizer2.GetLocalizedString("746"), MessageBoxIcon.Asterisk);
		}
		this.Modified = true;
	}

	/// <summary>
	/// The old key is removed even when absent; nothing is added unless an entry existed.
	/// </summary>
	internal void Rename(string string_0, string string_1)
	{
		this.EnsureEntries();
		NamedShapeRef gclass;
		this.entries.TryGetValue(string_0, out gclass);
		this.entries.Remove(string_0);
		if (gclass != null)
		{
			gclass.Name = string_1;
			this.entries.Add(string_1, gclass);
			FormMain formMain = AppContext.MainForm;
			if (formMain.IsSwmmEngine())
			{
				// Layer type 5 renames are also passed to the engine side when the SWMM engine is
				// active.
				if (this.layerType == 5)
				{
					formMain.method_7().method_63(string_0, string_1);
				}
			}
		}
	}

	internal void Unregister(string string_0)
	{
		this.EnsureEntries();
		if (this.entries.ContainsKey(string_0))
		{
			this.entries.Remove(string_0);
		}
		this.Modified = true;
	}

	/// <summary>
	/// Deletes the shape from the layer as well as the index; returns its uid, or -1 if the name is
	/// unknown.
	/// </summary>
	internal long DeleteByName(string string_0)
	{
		long result = -1L;
		this.EnsureEntries();
		if (this.entries.ContainsKey(string_0))
		{
			NamedShapeRef gclass;
			this.entries.TryGetValue(string_0, out gclass);
			if (gclass != null)
			{
				result = gclass.Uid;
				this.layer.Delete(gclass.Uid);
			}
			this.entries.Remove(string_0);
		}
		return result;
	}

	internal long GetUid(string string_0)
	{
		long result = -1L;
		this.EnsureEntries();
		if (this.entries.ContainsKey(string_0))
		{
			NamedShapeRef gclass;
			this.entries.TryGetValue(string_0, out gclass);
			if (gclass != null)
			{
				result = gclass.Uid;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns null when the name is unknown, no layer is set, or the uid no longer resolves.
	/// </summary>
	internal TatukGIS.NDK.TGIS_Shape GetEditableShape(string string_0)
	{
		this.EnsureEntries();
		if (!this.entries.ContainsKey(string_0))
		{
			return null;
		}
		NamedShapeRef gclass;
		this.entries.TryGetValue(string_0, out gclass);
		TGIS_LayerVector tgis_LayerVector = this.layer;
		TGIS_Shape tgis_Shape;
		if (tgis_LayerVector == null)
		{
			return null;
		}
		else
		{
			tgis_Shape = tgis_LayerVector.GetShape(gclass.Uid);
			if (tgis_Shape == null)
			{
				return null;
			}
		}
		return tgis_Shape.MakeEditable();
	}

	internal bool Contains(string string_0)
	{
		return this.entries != null && this.entries.ContainsKey(string_0);
	}
}
