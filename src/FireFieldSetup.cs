/*
 * Keeps a lazily built, cached layer name and set of fire-flow field definitions, and clears
 * legacy fire fields from the first object group layer. TryAddFireFields acts only when all five
 * legacy fields are present. In a task dialog the user picks export-then-continue, continue, or
 * stop. On continue, the legacy fields and any existing fields named like the new definitions are
 * deleted, and a fresh LayerFieldConfig is attached. Reset drops both caches, so the next getter
 * call rebuilds them from localized strings.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

internal class FireFieldSetup
{
    /// <summary>
    /// Cached localized name; null until GetLayerName first runs, or after Reset.
    /// </summary>
    private static string layerName;

	/// <summary>
	/// Cached definitions; null until GetFieldDefinitions first runs, or after Reset.
	/// </summary>
	private static FieldCatalog.FieldDefinition[] fieldDefinitions;

    static FireFieldSetup()
    {
        FireFieldSetup.Reset();
    }

    public static void Reset()
    {
        FireFieldSetup.layerName = null;
        FireFieldSetup.fieldDefinitions = null;
    }

    [SpecialName]
	internal static string GetLayerName()
	{
        if (FireFieldSetup.layerName == null)
		{
            FireFieldSetup.layerName = Localizer2.GetLocalizedString("10270");
		}
		return FireFieldSetup.layerName;
	}

    [SpecialName]
	public static FieldCatalog.FieldDefinition[] GetFieldDefinitions()
	{
        if (FireFieldSetup.fieldDefinitions == null)
		{
			FireFieldSetup.CreateFieldDefinitions();
		}
		return FireFieldSetup.fieldDefinitions;
	}

	private static void CreateFieldDefinitions()
	{
        // Six editable fields: four floats and two strings, with units on three of the floats.
        FireFieldSetup.fieldDefinitions = new FieldCatalog.FieldDefinition[]
		{
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10271"), "ResPresFF", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithHint(Localizer2.GetLocalizedString("9912")).WithUnits(Localizer2.GetLocalizedString("9239"), AppConstants.ApplyLabel),
			new FieldCatalog.FieldDefinition(AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("9913")), "AvailFF", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithHint(Localizer2.GetLocalizedString("9913")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10272"), "AResPresFF", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithHint(Localizer2.GetLocalizedString("9914")).WithUnits(Localizer2.GetLocalizedString("9239"), AppConstants.ApplyLabel),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10273"), "CritPipeFF", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String).WithHint(Localizer2.GetLocalizedString("10274")),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10275"), "MaxVelFF", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float).WithHint(Localizer2.GetLocalizedString("10276")).WithUnits(AppConstants.PrintLabel, AppConstants.ImportLabel),
			new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("10478"), "CritNodeFF", FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String).WithHint(Localizer2.GetLocalizedString("10479"))

		};
		// Every definition is placed in group 1.
		for (int i = 0; i < FireFieldSetup.fieldDefinitions.Length; i++)
		{
            FireFieldSetup.fieldDefinitions[i].Group = 1;
		}
	}

	private static TatukGIS.NDK.TGIS_LayerVector GetLayer()
	{
        string text = ModelConstants.ObjectGroupNames[0];
		// The layer is looked up by the first object group name and cast to a vector layer.
		return (TatukGIS.NDK.TGIS_LayerVector)AppContext.MainForm.GisViewer.Get(text);
	}

	internal static bool TryAddFireFields()
	{
		try
		{
			FormMain formMain = AppContext.MainForm;
			TatukGIS.NDK.TGIS_LayerVector layer = FireFieldSetup.GetLayer();
			// The name-to-index map is taken once, before any deletion, and the later existence
			// checks still use it.
			Dictionary<string, int> dictionary = VectorLayerExtensions.GetFieldIndexMap(layer);
			// Stays true only if all five legacy names are in the layer; one missing name skips
			// the whole cleanup, and the method returns true.
			bool flag = true;
			string[] array = new string[]
			{
				"FireFlow",
				"FirePeriod",
				"FireMinRP",
				"FireMaxVel",
				"FireZone"
			};
			string[] array2 = array;
			for (int i = 0; i < array2.Length; i++)
			{
				string key = array2[i];
				if (!dictionary.ContainsKey(key))
				{
					flag = false;
					break;
				}
			}
			if (flag)
			{
				TaskDialog dialog = new TaskDialog(formMain);
				dialog.SetWidth(AppHelpers.ScaleHorizontal(550));
				string title = Localizer2.GetLocalizedString("10818");
				string content = Localizer2.GetLocalizedString("10819");
				dialog.AddCommand(0, PCSWMM.Properties.Resources.AddFolder48, title, content);
				title = Localizer2.GetLocalizedString("10820");
				content = Localizer2.GetLocalizedString("10821");
				dialog.AddCommand(1, PCSWMM.Properties.Resources.DelFolder48, title, content);
				title = Localizer2.GetLocalizedString("32");
				content = Localizer2.GetLocalizedString("10822");
				dialog.AddCommand(2, PCSWMM.Properties.Resources.deleteShape48, title, content);
				title = Localizer2.GetLocalizedString("10447");
				// File and display names are HTML-encoded because the dialog message is built as
				// markup.
				content = Localizer2.GetLocalizedString("10823") + "<br/><br/>" + System.Web.HttpUtility.HtmlEncode(formMain.ProjectFile.FileName);
				string textColor = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
				// Placeholders: {3} is the bold heading, {0} the message with the file name, {1}
				// the display name in parentheses, {2} the palette's text color.
				title = string.Format("<font size='11' color='{2}'><b>{3}</b></font><br/><br/>{0} ({1})", new object[]
				{
					content,
					System.Web.HttpUtility.HtmlEncode(formMain.ProjectFile.DisplayName),
					textColor,
					title
				});
				content = Localizer2.GetLocalizedString("10446");
				string title2 = Localizer2.GetLocalizedString("10832");
				dialog.SetMessage(content, title, TaskDialogButtons.None, 0);
				dialog.SetHelpLink("https://www.help.example/help.aspx?index=" + 265 + Help.GetHashParameter(), title2);

				// Command 0 exports the layer first and stops if the export fails; command 1
				// continues without exporting; command 2 or any other result returns false with
				// the layer untouched.
				switch (dialog.Run())
				{
					case 0:
						{
							string text;
							// Exports the whole-world extent of the layer.
							if (!formMain.MapPanel.ExportLayer(layer, TGIS_Utils.GisWholeWorld(), string.Empty, false, true, out text))
							{
								bool result = false;
								return result;
							}
							break;
						}
					case 1:
						break;
					default:
						{
							bool result = false;
							return result;
						}
				}
				// The legacy fields are deleted only after the user chose command 0 or 1.
				string[] array3 = array;
				for (int i = 0; i < array3.Length; i++)
				{
					string name = array3[i];
					layer.DeleteField(name);
				}
				FieldCatalog.FieldDefinition[] array4 = FireFieldSetup.GetFieldDefinitions();
				for (int i = 0; i < array4.Length; i++)
				{
					FieldCatalog.FieldDefinition field = array4[i];
					// Any field named like a new definition in the earlier map is removed as well.
					if (dictionary.ContainsKey(field.Name))
					{
						layer.DeleteField(field.Name);
					}
				}
				// A fresh field configuration, trimmed of unknown fields, replaces the layer's
				// UserObject before the status refresh.
				LayerFieldConfig config = new LayerFieldConfig(layer);
				config.RemoveUnknownFields();
				layer.UserObject = config;
				formMain.RefreshStatusSafe(false);
			}
			return true;
		}
		catch (Exception exception)
		{
            // Errors are shown to the user and turn into false.
            AppHelpers.ShowErrorDialog(exception, null);
			bool result = false;
			return result;
		}
	}
}
