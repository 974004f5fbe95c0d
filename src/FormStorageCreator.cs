/*
 * Runs a two-tab dialog that builds storage polygons from a DEM on one tab and storage curves on
 * the other. Each Create button copies the tab's controls into a settings object, validates the
 * chosen layers and values, then runs that object with the DEM-to-project unit factor found during
 * validation. Four static settings objects, two per tab for SI and non-SI projects, keep choices
 * between openings of the form. They are filled from the controls on Create and on closing, and
 * copied back into the controls on Load.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Drawing;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;

public class FormStorageCreator : HelpAwareForm
{
	public FormStorageCreator()
	{
		// The help topic and owner are set before InitializeComponent so the base form and the
		// designer code see them.
		HelpTopic = 232;
		formMain = AppContext.MainForm;
		Owner = formMain;
		InitializeComponent();
		InitializeCommands();
		setText();
		FormMain.ApplyButtonTheme(this);
		// For Chinese the title labels are rebuilt in the form's own font, bold, in place of the
		// font name fixed in the designer.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			lblTitle1.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
			lblTitle2.Font = new Font(Font.Name, Font.Size, FontStyle.Bold);
		}
		// The client area is sized to the tab control plus a 12-pixel margin. With the designer
		// values (location 12,12, size 678x491) this gives 690+12 by 503+12, that is 702x515.
		ClientSize = new Size(tabControl.Bounds.Right + 12, tabControl.Bounds.Bottom + 12);
		attachEventHandlers();
		UpdateUnitLabels();
		// Localized label text can be wider than the designer text, so the match-by combo is
		// pushed right to keep a gap after its label. It is never moved left.
		int left = lblMatchBy.Right + LayoutHelpers.ControlGap;
		if (left > cmbMatchBy.Location.X)
		{
			cmbMatchBy.Location = new Point(left, cmbMatchBy.Location.Y);
		}
	}

	/// <summary>
	/// Starts from the unit label of the map viewer's coordinate system. When the SWMM engine is
	/// active and a project is open, the project's unit system replaces it: SI gives ApplyLabel and
	/// any other system gives CancelLabel.
	/// </summary>
	internal static string GetCurrentUnitLabel()
	{
		FormMain formMain = AppContext.MainForm;
		string units = formMain.GetUnitsForCs(formMain.tgis_ViewerWnd_0.CS);
		if (formMain.IsSwmmEngine() && formMain.GetProject() != null)
		{
			if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
			{
				units = AppConstants.ApplyLabel;
			}
			else
			{
				units = AppConstants.CancelLabel;
			}
		}
		return units;
	}

	/// <summary>
	/// Sets unitFactor for the coming run and reports whether the DEM's units fit the project.
	/// Without the SWMM engine or a project the factor stays 1.0. For an SI project a CancelLabel
	/// DEM gives 0.3047999902464003. For a non-SI project an ApplyLabel DEM gives 3.28084, roughly
	/// the reciprocal. Matching units keep 1.0. Any other label shows an error and returns false.
	/// </summary>
	private bool CheckDemUnits(TGIS_LayerPixel demLayer)
	{
		string units = formMain.GetUnitsForCs(demLayer.CS);
		// Reset on every check so a factor left over from an earlier DEM is never reused.
		unitFactor = 1.0;
		if (formMain.IsSwmmEngine() && formMain.GetProject() != null)
		{
			if (formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
			{
				if (units == AppConstants.CancelLabel)
				{
					unitFactor = 0.3047999902464003;
				}
				else if (units != AppConstants.ApplyLabel)
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8840"), demLayer.Name, units), MessageBoxIcon.Hand);
					return false;
				}
			}
			else if (units == AppConstants.ApplyLabel)
			{
				unitFactor = 3.28084;
			}
			else if (units != AppConstants.CancelLabel)
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8840"), demLayer.Name, units), MessageBoxIcon.Hand);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Depth, interval and offset labels get the plain unit label. The two area labels get it with
	/// the superscript-2 suffix, for example "X" becomes "X" plus the squared mark.
	/// </summary>
	private void UpdateUnitLabels()
	{
		string units = GetCurrentUnitLabel();
		Label label = lblMinDepthUnits;
		string text;
		lblElevationIntervalUnits.Text = (text = (lblOffsetUnits.Text = units));
		label.Text = text;
		Label label2 = lblMinAreaUnits;
		lblSetToAreaUnits.Text = (text = units + Resources.strSuper2);
		label2.Text = text;
	}

	// Instance Methods
	protected override void setText()
	{
		// storageName and maskName are read back later to format prompts and error text, so they
		// have to be set before any handler runs.
		storageName = Localizer2.GetLocalizedString("10075");
		maskName = Localizer2.GetLocalizedString("10076");
		Text = Localizer2.GetLocalizedString("10077");
		ntpPolygon.Text = Localizer2.GetLocalizedString("10078");
		lblTitle1.Text = Localizer2.GetLocalizedString("10079");
		lblNotes1.Text = Localizer2.GetLocalizedString("10080");
		lblDEM.Text = (lblDEM2.Text = Localizer2.GetLocalizedString("6646"));
		lblMaskLayer.Text = string.Format(Localizer2.GetLocalizedString("6560"), maskName) + AppConstants.ColonSeparator();
		cmbMask.Caption(Localizer2.GetLocalizedString("1730"));
		lblStoragePolygon.Text = (lblStorageLayer.Text = string.Format(Localizer2.GetLocalizedString("6560"), storageName) + AppConstants.ColonSeparator());
		lblMinDepth.Text = Localizer2.GetLocalizedString("10081") + AppConstants.ColonSeparator();
		lblMinArea.Text = Localizer2.GetLocalizedString("10082") + AppConstants.ColonSeparator();
		btnCreatePolygon.Text = (btnCreateCurves.Text = Localizer2.GetLocalizedString("598"));
		btnClose.Text = (btnCancel.Text = Localizer2.GetLocalizedString("199"));
		ntpCurves.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("1473"));
		lblTitle2.Text = Localizer2.GetLocalizedString("10083");
		lblNotes2.Text = Localizer2.GetLocalizedString("10084");
		lblElevationInterval.Text = Localizer2.GetLocalizedString("10085") + AppConstants.ColonSeparator();
		lblOptions.Text = Localizer2.GetLocalizedString("10086");
		lblMatchBy.Text = Localizer2.GetLocalizedString("10087");
		optSetToArea.Text = Localizer2.GetLocalizedString("10088");
		optMatchDEMElev.Text = Localizer2.GetLocalizedString("10089");
		chkCreateWhereMissing.Text = Localizer2.GetLocalizedString("10090");
		chkSelectedOnly.Text = Localizer2.GetLocalizedString("10091");
		optAsPoint.Text = Localizer2.GetLocalizedString("10830");
		optAsPolygon.Text = Localizer2.GetLocalizedString("10831");
		// The match-by combo gets exactly two items here. LoadCurveSettings falls back to index 0
		// when a saved index selects nothing.
		cmbMatchBy.items.AddText(Localizer2.GetLocalizedString("119"));
		cmbMatchBy.items.AddText(Localizer2.GetLocalizedString("10092"));
		lblMaxHeight.Text = Localizer2.GetLocalizedString("10372") + AppConstants.ColonSeparator();
		lblOffset.Text = Localizer2.GetLocalizedString("8317") + AppConstants.ColonSeparator();
		cmbMaxHeight.items.AddText(Localizer2.GetLocalizedString("10373"));
		cmbMaxHeight.items.AddText(Localizer2.GetLocalizedString("10374"));
	}

	/// <summary>
	/// Must run before attachEventHandlers, which subscribes to newMaskCommand and
	/// clearMaskCommand, both created here.
	/// </summary>
	private void InitializeCommands()
	{
		// Several command pairs share text and tooltips: one of each pair sits on the polygon tab
		// and one on the curves tab.
		zoomInCommand.Properties.Text = (pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("218"));
		zoomInCommand.Properties.TooltipText = Localizer2.GetLocalizedString("1748");
		pageCommandTwo.Properties.TooltipText = zoomInCommand.Properties.TooltipText;
		optionsPopupCommand.Properties.Text = (editShapeCommand.Properties.Text = zoomInCommand.Properties.Text);
		optionsPopupCommand.Properties.TooltipText = (editShapeCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10093"));
		pageCommandOne.Properties.Text = (flagCommand.Properties.Text = Localizer2.GetLocalizedString("220"));
		pageCommandOne.Properties.TooltipText = (flagCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10094"));
		pageCommandThree.Properties.Text = zoomInCommand.Properties.Text;
		pageCommandThree.Properties.TooltipText = Localizer2.GetLocalizedString("10095");
		newMaskCommand = new DefaultSizeCommand();
		newMaskCommand.Properties.Text = flagCommand.Properties.Text;
		newMaskCommand.Properties.ImageInfo.Image = pageCommandOne.Properties.ImageInfo.Image;
		newMaskCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10096");
		barMask.Commands.Add(newMaskCommand);
		clearMaskCommand = new DefaultSizeCommand();
		clearMaskCommand.Properties.Text = Localizer2.GetLocalizedString("1731");
		clearMaskCommand.Properties.ImageInfo.Image = Resources._16_remove;
		clearMaskCommand.Properties.TooltipText = Localizer2.GetLocalizedString("10097");
		barMask.Commands.Add(clearMaskCommand);
	}

	/// <summary>
	/// Index -1 removes the mask selection. It does not remove any layer from the list.
	/// </summary>
	private void clearMaskCommand_Click(object sender, CommandEventArgs e)
	{
		cmbMask.SelectedIndex(-1);
	}

	protected override void attachEventHandlers()
	{
		txtMinDepth.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtMinArea.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtElevationInterval.KeyPress += AppHelpers.HandleDecimalKeyPress;
		txtSetToArea.KeyPress += AppHelpers.HandleDecimalKeyPress;
		KeyPressEventHandler keyPressEventHandler;
		// The numeric key handler is cached in a static field, so every instance of this form
		// attaches the same delegate to txtOffset. The other numeric boxes use the decimal
		// handler.
		if ((keyPressEventHandler = KeyPressHandlerCache.SharedKeyPressHandler) == null)
		{
			keyPressEventHandler = (KeyPressHandlerCache.SharedKeyPressHandler = AppHelpers.HandleNumericKeyPress);
		}
		txtOffset.KeyPress += keyPressEventHandler;
		// Each toolbar action is bound twice, once for its button on each tab, so the two tabs
		// behave the same.
		zoomInCommand.Click += browseDem_Click;
		pageCommandTwo.Click += browseDem_Click;
		optionsPopupCommand.Click += openStorageLayer_Click;
		editShapeCommand.Click += openStorageLayer_Click;
		pageCommandOne.Click += newStorageLayer_Click;
		flagCommand.Click += newStorageLayer_Click;
		newMaskCommand.Click += newMaskCommand_Click;
		pageCommandThree.Click += openMaskLayer_Click;
		clearMaskCommand.Click += clearMaskCommand_Click;
		optSetToArea.CheckedChanged += optSetToArea_CheckedChanged;
		btnCreatePolygon.Click += btnCreatePolygon_Click;
		btnCreateCurves.Click += btnCreateCurves_Click;
		Load += FormStorageCreator_Load;
		FormClosing += FormStorageCreator_FormClosing;
		chkCreateWhereMissing.CheckedChanged += chkCreateWhereMissing_CheckedChanged;
	}

	/// <summary>
	/// The point/polygon choice panel is enabled only when the SWMM version check passes and
	/// creating missing storage units is ticked.
	/// </summary>
	private void chkCreateWhereMissing_CheckedChanged(object sender, EventArgs e)
	{
		pnlStorage.Enabled = (formMain.IsSwmmVersionAtLeast() && chkCreateWhereMissing.Checked);
	}

	/// <summary>
	/// The settings are saved before they are validated, so values are kept even when validation
	/// fails. The cursor is reset in finally, also on the early return.
	/// </summary>
	private void btnCreateCurves_Click(object sender, EventArgs e)
	{
		try
		{
			AppHelpers.ShowWaitCursor();
			SaveCurveSettings();
			if (!ValidateCurveSettings(out LayerIdAssigner settings))
			{
				return;
			}

			// unitFactor here is the value CheckDemUnits set during ValidateCurveSettings just
			// above.
			settings.Renumber(unitFactor);
			// Closing raises FormClosing, which saves both settings sets again.
			Close();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Checks in a fixed order: the DEM grid exists, its units fit the project, the storage vector
	/// layer exists, the elevation interval is positive, then the layer is accepted by the settings
	/// object. The first failure ends the check, and most failures put focus on the control at
	/// fault.
	/// </summary>
	private bool ValidateCurveSettings(out LayerIdAssigner settings)
	{
		settings = GetCurveSettings();
		if (!formMain.GetTransectManager().TryGetGridLayer(settings.layerName, out TGIS_LayerPixel demLayer))
		{
			FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetErrorPrefix(), settings.layerName), MessageBoxIcon.Hand);
			cmbDEM2.Focus();
			return false;
		}
		if (!CheckDemUnits(demLayer))
		{
			return false;
		}
		if (!formMain.GetTransectManager().TryGetVectorLayer(settings.prefixText, out TGIS_LayerVector storageLayer))
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6089"), storageName), MessageBoxIcon.Hand);
			cmbStorageLayer2.Focus();
			return false;
		}
		// Text that cannot be parsed is stored as 0 by ParseDoubleOrZero, so it is rejected here
		// along with zero and negative values.
		if (settings.scaleX <= 0.0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8456"), AppHelpers.StripUnitSuffix(lblElevationInterval.Text), txtElevationInterval.Text), MessageBoxIcon.Hand);
			txtElevationInterval.Focus();
			txtElevationInterval.SelectAll();
			return false;
		}
		if (!settings.TrySetSourceLayer(storageLayer))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Chooses the SI set only when a project is open and uses SI. With no project the non-SI set
	/// is used.
	/// </summary>
	private LayerIdAssigner GetCurveSettings()
	{
		if (formMain.GetProject() != null && formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			return metricCurveSettings;
		}
		return imperialCurveSettings;
	}

	/// <summary>
	/// Same save, validate and run order as the curves tab, but with no wait cursor.
	/// </summary>
	private void btnCreatePolygon_Click(object sender, EventArgs e)
	{
		try
		{
			SavePolygonSettings();
			if (!ValidatePolygonSettings(out StorageGenerator settings))
			{
				return;
			}

			settings.GenerateStorages(unitFactor);
			Close();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Same order of checks as ValidateCurveSettings. Here minimum depth must be positive, and the
	/// minimum area is not checked.
	/// </summary>
	private bool ValidatePolygonSettings(out StorageGenerator settings)
	{
		settings = GetPolygonSettings();
		if (!formMain.GetTransectManager().TryGetGridLayer(settings.storageLayerName, out TGIS_LayerPixel demLayer))
		{
			FormMessage.ShowTextWithIcon(string.Format(TransectManager2.GetErrorPrefix(), settings.storageLayerName), MessageBoxIcon.Hand);
			cmbDEM.Focus();
			return false;
		}
		if (!CheckDemUnits(demLayer))
		{
			return false;
		}
		if (!formMain.GetTransectManager().TryGetVectorLayer(settings.extraLayerName, out TGIS_LayerVector storageLayer))
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("6089"), storageName), MessageBoxIcon.Hand);
			cmbStorageLayer.Focus();
			return false;
		}
		if (settings.minDepth <= 0.0)
		{
			FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("8456"), AppHelpers.StripUnitSuffix(lblMinDepth.Text), txtMinDepth.Text), MessageBoxIcon.Hand);
			txtMinDepth.Focus();
			txtMinDepth.SelectAll();
			return false;
		}
		if (!settings.TrySetStorageLayer(storageLayer))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Chooses a set with the same rule as GetCurveSettings.
	/// </summary>
	private StorageGenerator GetPolygonSettings()
	{
		if (formMain.GetProject() != null && formMain.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI)
		{
			return metricPolygonSettings;
		}
		return imperialPolygonSettings;
	}

	/// <summary>
	/// Also called directly from Load with null arguments, so it must not use sender or e.
	/// </summary>
	private void optSetToArea_CheckedChanged(object sender, EventArgs e)
	{
		lblSetToAreaUnits.Enabled = (txtSetToArea.Enabled = optSetToArea.Checked);
	}

	/// <summary>
	/// Keeps the tab that was open, in a static field, so the next instance opens on it.
	/// </summary>
	private void FormStorageCreator_FormClosing(object sender, FormClosingEventArgs e)
	{
		selectedTabIndex = tabControl.SelectedIndex;
		SaveSettings();
	}

	/// <summary>
	/// Load runs after the handles exist, so palette, layout and data are applied here and not in
	/// the constructor.
	/// </summary>
	private void FormStorageCreator_Load(object sender, EventArgs e)
	{
		try
		{
			NUIManager.ApplyPalette(this);
			BackColor = NUIManager.Palette.Control;
			InitializeTabs();
			AppHelpers.ResizeCheckAndRadioButtons(ntpCurves);
			AppHelpers.ResizeCheckAndRadioButtons(pnlStorage);
			// Placed after the radio buttons are resized, so the area box follows the option's new
			// right edge and the unit label follows the box.
			txtSetToArea.Location = new Point(optSetToArea.Bounds.Right, txtSetToArea.Location.Y);
			lblSetToAreaUnits.Location = new Point(txtSetToArea.Bounds.Right + LayoutHelpers.ControlGap, lblSetToAreaUnits.Location.Y);
			LoadLayers();
			LoadSettings();
			// Setting Checked in LoadSettings may not raise CheckedChanged if the value does not
			// change, so the enabled state is synced by hand.
			optSetToArea_CheckedChanged(null, null);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Polygon vector layers fill the mask combo. Polygon layers that are neither kind-zero layers
	/// nor subcatchment layers also fill both storage combos. Grid layers fill both DEM combos.
	/// Vector layers of other shape types are skipped.
	/// </summary>
	private void LoadLayers()
	{
		for (int i = 0; i < formMain.tgis_ViewerWnd_0.Items.Count; i++)
		{
			TGIS_Layer layer = formMain.tgis_ViewerWnd_0.Items[i];
			TGIS_LayerVector vectorLayer = layer as TGIS_LayerVector;
			if (vectorLayer != null)
			{
				if (vectorLayer.DefaultShapeType == TGIS_ShapeType.Polygon)
				{
					cmbMask.LoadLayer(vectorLayer);
					if (!formMain.IsKindZeroLayer(layer.Name) && !formMain.GetRunoffSettings().IsSubcatchmentLayer(layer))
					{
						cmbStorageLayer.items.AddText(layer.Name);
						cmbStorageLayer2.items.AddText(layer.Name);
					}
				}
			}
			else if (TransectManager2.IsGridLayer(layer))
			{
				cmbDEM.items.AddText(layer.Name);
				cmbDEM2.items.AddText(layer.Name);
			}
		}
		// The drop-down height is taken from the mask combo's item count, capped at 12. A count of
		// 20 gives 12 rows and a count of 5 gives 5. The storage combos use the same height.
		int maxRows;
		if (cmbMask.items.method_2() > 12)
		{
			maxRows = 12;
		}
		else
		{
			maxRows = cmbMask.items.method_2();
		}
		cmbMask.SetMaxVisibleRows(maxRows);
		cmbStorageLayer2.SetMaxVisibleRows(maxRows);
		cmbStorageLayer.SetMaxVisibleRows(maxRows);
	}

	/// <summary>
	/// Rebuilds the tab order as polygons then curves, so a saved index of 0 or 1 always means the
	/// same tab. The handler is attached after the index is restored and then called once by hand
	/// to set the Cancel button.
	/// </summary>
	private void InitializeTabs()
	{
		tabControl.TabPages.Clear();
		tabControl.TabPages.Add(ntpPolygon);
		tabControl.TabPages.Add(ntpCurves);
		tabControl.SelectedIndex = selectedTabIndex;
		tabControl.SelectedTabChanged += tabControl_SelectedTabChanged;
		tabControl_SelectedTabChanged(null, null);
	}

	/// <summary>
	/// Each tab has its own Cancel-result button, so Escape is mapped to whichever one is visible.
	/// </summary>
	private void tabControl_SelectedTabChanged(object sender, EventArgs e)
	{
		if (tabControl.SelectedTab == ntpPolygon)
		{
			CancelButton = btnClose;
			return;
		}
		CancelButton = btnCancel;
	}

	/// <summary>
	/// A browsed DEM is added to both tabs' DEM combos.
	/// </summary>
	private void browseDem_Click(object sender, CommandEventArgs e)
	{
		if (FormFloodTransect.BrowseDemLayer(out string layerName))
		{
			cmbDEM.AddItem(layerName);
			cmbDEM2.AddItem(layerName);
		}
	}

	private void openStorageLayer_Click(object sender, CommandEventArgs e)
	{
		try
		{
			string title = string.Format(Localizer2.GetLocalizedString("6035"), storageName);
			string prompt = string.Format(Localizer2.GetLocalizedString("6036"), storageName);
			// The chooser is given the curves-tab combo. The polygon-tab combo gets the name added
			// afterwards, and the chosen layer is offered the storage fields it lacks.
			string layerName = Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Polygon, title, prompt, cmbStorageLayer2);
			if (!string.IsNullOrEmpty(layerName))
			{
				cmbStorageLayer.AddItem(layerName);
				VectorLayerExtensions.AddMissingFieldsWithPrompt((TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(layerName), StorageGenerator.GetFieldDefinitions());
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// The suggested name is only a default for the prompt, which returns the layer it actually
	/// created.
	/// </summary>
	private void newStorageLayer_Click(object sender, CommandEventArgs e)
	{
		try
		{
			string layerName = "Storage polygons";
			string prompt = string.Format(Localizer2.GetLocalizedString("6036"), storageName);
			if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Polygon, layerName, prompt, out TGIS_LayerVector newLayer, true))
			{
				cmbStorageLayer2.AddItem(newLayer.Name);
				cmbStorageLayer.AddItem(newLayer.Name);
				// Missing storage fields are added without asking, because the layer was just
				// created for this purpose.
				VectorLayerExtensions.AddMissingFieldsSilently(newLayer, StorageGenerator.GetFieldDefinitions());
				newLayer.Params.Area.OutlineWidth = 0;
				newLayer.Params.Area.Color = TGIS_Color.Blue;
				newLayer.Transparency = 70;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void openMaskLayer_Click(object sender, CommandEventArgs e)
	{
		string title = string.Format(Localizer2.GetLocalizedString("6035"), maskName);
		string prompt = string.Format(Localizer2.GetLocalizedString("6036"), maskName);
		Form2DSetup.ChooseLayerFile(TGIS_ShapeType.Polygon, title, prompt, cmbMask);
	}

	/// <summary>
	/// The new mask layer is drawn with a clear fill and a 2-pixel outline in a fixed colour, so
	/// the ground under it stays visible.
	/// </summary>
	private void newMaskCommand_Click(object sender, CommandEventArgs e)
	{
		string layerName = "Masking";
		string prompt = string.Format(Localizer2.GetLocalizedString("6036"), maskName);
		if (MeshBuilder.PromptNewLayer(TGIS_ShapeType.Polygon, layerName, prompt, out TGIS_LayerVector newLayer, true))
		{
			cmbMask.AddItem(newLayer.Name);
			newLayer.Params.Area.Pattern = TGIS_BrushStyle.Clear;
			newLayer.Params.Area.OutlineColor = TGIS_Color.FromRGB(204, 102, 0);
			newLayer.Params.Area.OutlineWidth = 2;
		}
	}

	private void SaveSettings()
	{
		SavePolygonSettings();
		SaveCurveSettings();
	}

	/// <summary>
	/// Layer choices go into both unit sets so they carry over if the project's unit system
	/// changes. The numeric values go only into the active set, because they depend on the units.
	/// </summary>
	private void SavePolygonSettings()
	{
		StorePolygonControls(metricPolygonSettings);
		StorePolygonControls(imperialPolygonSettings);
		StorageGenerator settings = GetPolygonSettings();
		settings.minDepth = AppHelpers.ParseDoubleOrZero(txtMinDepth.Text);
		settings.minVolume = AppHelpers.ParseDoubleOrZero(txtMinArea.Text);
	}

	/// <summary>
	/// The names are only copied here. Whether the layers exist is checked later in
	/// ValidatePolygonSettings.
	/// </summary>
	private void StorePolygonControls(StorageGenerator settings)
	{
		settings.storageLayerName = cmbDEM.Text;
		settings.cellLayerName = cmbMask.Text;
		settings.extraLayerName = cmbStorageLayer.Text;
	}

	/// <summary>
	/// Same split as SavePolygonSettings: combos and options go to both sets, and the numbers go
	/// only to the active one.
	/// </summary>
	private void SaveCurveSettings()
	{
		StoreCurveControls(metricCurveSettings);
		StoreCurveControls(imperialCurveSettings);
		LayerIdAssigner settings = GetCurveSettings();
		settings.scaleX = AppHelpers.ParseDoubleOrZero(txtElevationInterval.Text);
		settings.scaleY = AppHelpers.ParseDoubleOrZero(txtSetToArea.Text);
		settings.lengthFactor = AppHelpers.ParseDoubleOrZero(txtOffset.Text);
	}

	private void StoreCurveControls(LayerIdAssigner settings)
	{
		settings.layerName = cmbDEM2.Text;
		settings.prefixText = cmbStorageLayer2.Text;
		settings.idDigits = cmbMatchBy.SelectedIndex();
		settings.snapToGrid = optSetToArea.Checked;
		settings.autoRenumber = chkCreateWhereMissing.Checked;
		settings.useAlternateOrder = chkSelectedOnly.Checked;
		settings.shapeCount = cmbMaxHeight.SelectedIndex();
		// Creating missing shapes as polygons also needs the panel enabled, so it stays false when
		// the version check fails.
		settings.createMissingShapes = (chkCreateWhereMissing.Checked && optAsPolygon.Checked && pnlStorage.Enabled);
	}

	private void LoadSettings()
	{
		LoadPolygonSettings();
		LoadCurveSettings();
	}

	/// <summary>
	/// Only the SI field is checked for null, because CreateDefaultPolygonSettings always creates
	/// both sets together.
	/// </summary>
	private void LoadPolygonSettings()
	{
		if (metricPolygonSettings == null)
		{
			CreateDefaultPolygonSettings();
		}
		StorageGenerator settings = GetPolygonSettings();
		FormDelineation.SelectLayer(cmbDEM, settings.storageLayerName);
		cmbMask.DisplayText(settings.cellLayerName);
		cmbStorageLayer.DisplayText(settings.extraLayerName);
		txtMinDepth.Text = settings.minDepth.ToString();
		txtMinArea.Text = settings.minVolume.ToString();
	}

	/// <summary>
	/// Defaults are in project units: the SI set starts at depth 1 and area 100, the other set at
	/// depth 3 and area 1000.
	/// </summary>
	private void CreateDefaultPolygonSettings()
	{
		metricPolygonSettings = new StorageGenerator();
		metricPolygonSettings.minDepth = 1.0;
		metricPolygonSettings.minVolume = 100.0;
		imperialPolygonSettings = new StorageGenerator();
		imperialPolygonSettings.minDepth = 3.0;
		imperialPolygonSettings.minVolume = 1000.0;
	}

	/// <summary>
	/// Uses the same null check as LoadPolygonSettings. Both curve sets are created together.
	/// </summary>
	private void LoadCurveSettings()
	{
		if (metricCurveSettings == null)
		{
			CreateDefaultCurveSettings();
		}
		LayerIdAssigner settings = GetCurveSettings();
		FormDelineation.SelectLayer(cmbDEM2, settings.layerName);
		cmbStorageLayer2.DisplayText(settings.prefixText);
		txtElevationInterval.Text = settings.scaleX.ToString();
		cmbMatchBy.SelectedIndex(settings.idDigits);
		optSetToArea.Checked = settings.snapToGrid;
		// The two options are set opposite each other so exactly one is checked.
		optMatchDEMElev.Checked = !optSetToArea.Checked;
		txtSetToArea.Text = settings.scaleY.ToString();
		txtOffset.Text = settings.lengthFactor.ToString();
		chkCreateWhereMissing.Checked = settings.autoRenumber;
		chkSelectedOnly.Checked = settings.useAlternateOrder;
		cmbMaxHeight.SelectedIndex(settings.shapeCount);
		if (cmbMatchBy.SelectedIndex() < 0)
		{
			cmbMatchBy.SelectedIndex(0);
		}
		// When the version check fails, the stored flag is cleared as well as the option, so it is
		// not kept in later saves.
		if (!formMain.IsSwmmVersionAtLeast())
		{
			settings.createMissingShapes = false;
		}
		optAsPoint.Checked = !settings.createMissingShapes;
		optAsPolygon.Checked = settings.createMissingShapes;
	}

	/// <summary>
	/// Defaults in project units: SI starts at interval 0.25 and set-to-area 1.167, the other set
	/// at interval 1.0 and set-to-area 12.57.
	/// </summary>
	private void CreateDefaultCurveSettings()
	{
		metricCurveSettings = new LayerIdAssigner();
		metricCurveSettings.scaleY = 1.167;
		metricCurveSettings.scaleX = 0.25;
		imperialCurveSettings = new LayerIdAssigner();
		imperialCurveSettings.scaleY = 12.57;
		imperialCurveSettings.scaleX = 1.0;
	}

	// Dispose
	protected override void Dispose(bool disposing)
	{
		// Disposes the designer component container when the form is disposed, then the base form.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	// Initialize Form Component
	private void InitializeComponent()
	{
		tabControl = new Control4();
		ntpCurves = new NTabPage();
		pnlStorage = new Panel();
		optAsPoint = new NRadioButton();
		optAsPolygon = new NRadioButton();
		lblOffsetUnits = new Label();
		txtOffset = new CaptionTextBox();
		lblOffset = new Label();
		lblMaxHeight = new Label();
		cmbMaxHeight = new ItemGridControl();
		lblElevationIntervalUnits = new Label();
		txtElevationInterval = new CaptionTextBox();
		lblSetToAreaUnits = new Label();
		txtSetToArea = new CaptionTextBox();
		lblOptions = new Label();
		cmbMatchBy = new ItemGridControl();
		chkCreateWhereMissing = new NCheckBox();
		lblMatchBy = new Label();
		optSetToArea = new NRadioButton();
		optMatchDEMElev = new NRadioButton();
		lblElevationInterval = new Label();
		barStorageLayer = new StyledToolbar();
		optionsPopupCommand = new NCommand();
		pageCommandOne = new NCommand();
		lblTitle2 = new Label();
		lblStorageLayer = new Label();
		cmbStorageLayer2 = new ItemGridControl();
		chkSelectedOnly = new NCheckBox();
		lblDEM2 = new Label();
		cmbDEM2 = new ItemGridControl();
		barDEM2 = new StyledToolbar();
		pageCommandTwo = new NCommand();
		lblNotes2 = new Label();
		btnCancel = new NButton();
		btnCreateCurves = new NButton();
		ntpPolygon = new NTabPage();
		lblMinAreaUnits = new Label();
		lblMinArea = new Label();
		txtMinArea = new CaptionTextBox();
		cmbMask = new ItemGridControl();
		barMask = new StyledToolbar();
		pageCommandThree = new NCommand();
		barStoragePolygon = new StyledToolbar();
		editShapeCommand = new NCommand();
		flagCommand = new NCommand();
		lblTitle1 = new Label();
		lblStoragePolygon = new Label();
		lblMaskLayer = new Label();
		cmbStorageLayer = new ItemGridControl();
		lblDEM = new Label();
		cmbDEM = new ItemGridControl();
		lblMinDepthUnits = new Label();
		btnCreatePolygon = new NButton();
		btnClose = new NButton();
		lblMinDepth = new Label();
		txtMinDepth = new CaptionTextBox();
		barDEM = new StyledToolbar();
		zoomInCommand = new NCommand();
		lblNotes1 = new Label();
		tabControl.SuspendLayout();
		ntpCurves.SuspendLayout();
		pnlStorage.SuspendLayout();
		ntpPolygon.SuspendLayout();
		SuspendLayout();
		tabControl.CloseTabOnMiddleClick = false;
		tabControl.Controls.Add(ntpCurves);
		tabControl.Controls.Add(ntpPolygon);
		tabControl.HasArrows = false;
		tabControl.Location = new Point(12, 12);
		tabControl.Name = "ntc";
		tabControl.Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
		tabControl.Selectable = true;
		tabControl.SelectedIndex = 0;
		tabControl.ShowFocusRect = false;
		tabControl.Size = new Size(678, 491);
		tabControl.TabCurveWidth = 0;
		tabControl.TabFitMode = Nevron.UI.WinForm.Controls.TabFitMode.Compress;
		tabControl.TabIndex = 103;
		ntpCurves.Controls.Add(pnlStorage);
		ntpCurves.Controls.Add(lblOffsetUnits);
		ntpCurves.Controls.Add(txtOffset);
		ntpCurves.Controls.Add(lblOffset);
		ntpCurves.Controls.Add(lblMaxHeight);
		ntpCurves.Controls.Add(cmbMaxHeight);
		ntpCurves.Controls.Add(lblElevationIntervalUnits);
		ntpCurves.Controls.Add(txtElevationInterval);
		ntpCurves.Controls.Add(lblSetToAreaUnits);
		ntpCurves.Controls.Add(txtSetToArea);
		ntpCurves.Controls.Add(lblOptions);
		ntpCurves.Controls.Add(cmbMatchBy);
		ntpCurves.Controls.Add(chkCreateWhereMissing);
		ntpCurves.Controls.Add(lblMatchBy);
		ntpCurves.Controls.Add(optSetToArea);
		ntpCurves.Controls.Add(optMatchDEMElev);
		ntpCurves.Controls.Add(lblElevationInterval);
		ntpCurves.Controls.Add(barStorageLayer);
		ntpCurves.Controls.Add(lblTitle2);
		ntpCurves.Controls.Add(lblStorageLayer);
		ntpCurves.Controls.Add(cmbStorageLayer2);
		ntpCurves.Controls.Add(chkSelectedOnly);
		ntpCurves.Controls.Add(lblDEM2);
		ntpCurves.Controls.Add(cmbDEM2);
		ntpCurves.Controls.Add(barDEM2);
		ntpCurves.Controls.Add(lblNotes2);
		ntpCurves.Controls.Add(btnCancel);
		ntpCurves.Controls.Add(btnCreateCurves);
		ntpCurves.Location = new Point(4, 29);
		ntpCurves.Name = "ntpCurves";
		ntpCurves.Size = new Size(670, 458);
		ntpCurves.TabIndex = 1;
		ntpCurves.Text = "Storage curves";
		pnlStorage.Controls.Add(optAsPoint);
		pnlStorage.Controls.Add(optAsPolygon);
		pnlStorage.Location = new Point(87, 343);
		pnlStorage.Name = "pnlStorage";
		pnlStorage.Size = new Size(514, 50);
		pnlStorage.TabIndex = 12;
		optAsPoint.ButtonProperties.BorderOffset = 2;
		optAsPoint.Location = new Point(22, 3);
		optAsPoint.Name = "optAsPoint";
		optAsPoint.Size = new Size(206, 17);
		optAsPoint.TabIndex = 13;
		optAsPoint.Text = "As Point";
		optAsPolygon.ButtonProperties.BorderOffset = 2;
		optAsPolygon.Location = new Point(22, 30);
		optAsPolygon.Name = "optAsPolygon";
		optAsPolygon.Size = new Size(412, 17);
		optAsPolygon.TabIndex = 13;
		optAsPolygon.Text = "As Polygon";
		lblOffsetUnits.AutoSize = true;
		lblOffsetUnits.Location = new Point(339, 184);
		lblOffsetUnits.Name = "lblOffsetUnits";
		lblOffsetUnits.Size = new Size(52, 13);
		lblOffsetUnits.TabIndex = 158;
		lblOffsetUnits.Text = "map units";
		txtOffset.Caption = null;
		txtOffset.SetPasteFilterEnabled(false);
		txtOffset.Location = new Point(256, 183);
		txtOffset.Name = "txtOffset";
		txtOffset.Size = new Size(77, 18);
		txtOffset.TabIndex = 6;
		lblOffset.AutoSize = true;
		lblOffset.Location = new Point(25, 184);
		lblOffset.Name = "lblOffset";
		lblOffset.Size = new Size(91, 13);
		lblOffset.TabIndex = 157;
		lblOffset.Text = "Elevation interval:";
		lblMaxHeight.AutoSize = true;
		lblMaxHeight.Location = new Point(25, 157);
		lblMaxHeight.Name = "lblMaxHeight";
		lblMaxHeight.Size = new Size(61, 13);
		lblMaxHeight.TabIndex = 156;
		lblMaxHeight.Text = "Max Height";
		cmbMaxHeight.IsHighlighted(false);
		cmbMaxHeight.HighlightColor(Color.White);
		cmbMaxHeight.Caption(null);
		cmbMaxHeight.PopupWidth(215);
		cmbMaxHeight.IsActive(true);
		cmbMaxHeight.Location = new Point(256, 154);
		cmbMaxHeight.Name = "cmbMaxHeight";
		cmbMaxHeight.Size = new Size(215, 21);
		cmbMaxHeight.TabIndex = 5;
		lblElevationIntervalUnits.AutoSize = true;
		lblElevationIntervalUnits.Location = new Point(339, 130);
		lblElevationIntervalUnits.Name = "lblElevationIntervalUnits";
		lblElevationIntervalUnits.Size = new Size(52, 13);
		lblElevationIntervalUnits.TabIndex = 151;
		lblElevationIntervalUnits.Text = "map units";
		txtElevationInterval.Caption = null;
		txtElevationInterval.SetPasteFilterEnabled(false);
		txtElevationInterval.Location = new Point(256, 129);
		txtElevationInterval.Name = "txtElevationInterval";
		txtElevationInterval.Size = new Size(77, 18);
		txtElevationInterval.TabIndex = 3;
		lblSetToAreaUnits.AutoSize = true;
		lblSetToAreaUnits.Location = new Point(365, 266);
		lblSetToAreaUnits.Name = "lblSetToAreaUnits";
		lblSetToAreaUnits.Size = new Size(52, 13);
		lblSetToAreaUnits.TabIndex = 149;
		lblSetToAreaUnits.Text = "map units";
		txtSetToArea.Caption = null;
		txtSetToArea.SetPasteFilterEnabled(false);
		txtSetToArea.Location = new Point(282, 265);
		txtSetToArea.Name = "txtSetToArea";
		txtSetToArea.Size = new Size(77, 18);
		txtSetToArea.TabIndex = 9;
		lblOptions.AutoSize = true;
		lblOptions.Location = new Point(25, 211);
		lblOptions.Name = "lblOptions";
		lblOptions.Size = new Size(104, 13);
		lblOptions.TabIndex = 143;
		lblOptions.Text = "Storage unit options:";
		cmbMatchBy.IsHighlighted(false);
		cmbMatchBy.HighlightColor(Color.White);
		cmbMatchBy.Caption(null);
		cmbMatchBy.PopupWidth(135);
		cmbMatchBy.IsActive(true);
		cmbMatchBy.Location = new Point(256, 237);
		cmbMatchBy.Name = "cmbMatchBy";
		cmbMatchBy.Size = new Size(135, 21);
		cmbMatchBy.TabIndex = 7;
		chkCreateWhereMissing.ButtonProperties.BorderOffset = 2;
		chkCreateWhereMissing.Location = new Point(70, 320);
		chkCreateWhereMissing.Name = "chkCreateWhereMissing";
		chkCreateWhereMissing.Size = new Size(274, 17);
		chkCreateWhereMissing.TabIndex = 11;
		chkCreateWhereMissing.Text = "Create storage units where missing";
		lblMatchBy.AutoSize = true;
		lblMatchBy.Location = new Point(70, 238);
		lblMatchBy.Name = "lblMatchBy";
		lblMatchBy.Size = new Size(144, 13);
		lblMatchBy.TabIndex = 134;
		lblMatchBy.Text = "Match to storage polygon by:";
		optSetToArea.ButtonProperties.BorderOffset = 2;
		optSetToArea.Location = new Point(70, 266);
		optSetToArea.Name = "optSetToArea";
		optSetToArea.Size = new Size(206, 17);
		optSetToArea.TabIndex = 8;
		optSetToArea.Text = "Number of transects per conduit";
		optMatchDEMElev.ButtonProperties.BorderOffset = 2;
		optMatchDEMElev.Location = new Point(70, 293);
		optMatchDEMElev.Name = "optMatchDEMElev";
		optMatchDEMElev.Size = new Size(412, 17);
		optMatchDEMElev.TabIndex = 8;
		optMatchDEMElev.Text = "Adjust storage unit invert to match lowest sampled DEM elevation";
		lblElevationInterval.AutoSize = true;
		lblElevationInterval.Location = new Point(25, 130);
		lblElevationInterval.Name = "lblElevationInterval";
		lblElevationInterval.Size = new Size(91, 13);
		lblElevationInterval.TabIndex = 126;
		lblElevationInterval.Text = "Elevation interval:";
		barStorageLayer.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Flat;
		barStorageLayer.Commands.AddRange(new NCommand[]
		{
			optionsPopupCommand,
			pageCommandOne
		});
		barStorageLayer.HasGripper = false;
		barStorageLayer.Location = new Point(474, 98);
		barStorageLayer.Name = "barStorageLayer";
		barStorageLayer.Size = new Size(48, 26);
		barStorageLayer.Tag = "";
		optionsPopupCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		pageCommandOne.Properties.ImageInfo.Image = Resources._16_newProject;
		lblTitle2.AutoSize = true;
		lblTitle2.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lblTitle2.Location = new Point(25, 16);
		lblTitle2.Name = "lblTitle2";
		lblTitle2.Size = new Size(132, 13);
		lblTitle2.TabIndex = 114;
		lblTitle2.Text = "Create storage curves";
		lblStorageLayer.AutoSize = true;
		lblStorageLayer.Location = new Point(25, 103);
		lblStorageLayer.Name = "lblStorageLayer";
		lblStorageLayer.Size = new Size(112, 13);
		lblStorageLayer.TabIndex = 111;
		lblStorageLayer.Text = "Storage polygon layer:";
		cmbStorageLayer2.IsHighlighted(false);
		cmbStorageLayer2.HighlightColor(Color.White);
		cmbStorageLayer2.Caption(null);
		cmbStorageLayer2.PopupWidth(215);
		cmbStorageLayer2.IsActive(true);
		cmbStorageLayer2.Location = new Point(256, 100);
		cmbStorageLayer2.Name = "cmbStorageLayer2";
		cmbStorageLayer2.Size = new Size(215, 21);
		cmbStorageLayer2.TabIndex = 2;
		chkSelectedOnly.ButtonProperties.BorderOffset = 2;
		chkSelectedOnly.Location = new Point(28, 401);
		chkSelectedOnly.Name = "chkSelectedOnly";
		chkSelectedOnly.Size = new Size(274, 17);
		chkSelectedOnly.TabIndex = 15;
		chkSelectedOnly.Text = "Selected storage polygons only";
		lblDEM2.AutoSize = true;
		lblDEM2.Location = new Point(25, 76);
		lblDEM2.Name = "lblDEM2";
		lblDEM2.Size = new Size(176, 13);
		lblDEM2.TabIndex = 112;
		lblDEM2.Text = "Digital Elevation Model (DEM) layer:";
		cmbDEM2.IsHighlighted(false);
		cmbDEM2.HighlightColor(Color.White);
		cmbDEM2.Caption(null);
		cmbDEM2.PopupWidth(215);
		cmbDEM2.IsActive(true);
		cmbDEM2.Location = new Point(256, 73);
		cmbDEM2.Name = "cmbDEM2";
		cmbDEM2.Size = new Size(215, 21);
		cmbDEM2.TabIndex = 1;
		barDEM2.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Flat;
		barDEM2.Commands.AddRange(new NCommand[]
		{
			pageCommandTwo
		});
		barDEM2.HasGripper = false;
		barDEM2.Location = new Point(474, 71);
		barDEM2.Name = "barDEM2";
		barDEM2.Size = new Size(26, 26);
		barDEM2.Tag = "";
		pageCommandTwo.Properties.ImageInfo.Image = Resources._16_openProject;
		lblNotes2.AutoSize = true;
		lblNotes2.Location = new Point(25, 36);
		lblNotes2.Name = "lblNotes2";
		lblNotes2.Size = new Size(65, 13);
		lblNotes2.TabIndex = 113;
		lblNotes2.Text = "place holder";
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(592, 432);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 18;
		btnCancel.Text = "Cancel";
		btnCancel.UseVisualStyleBackColor = false;
		btnCreateCurves.Location = new Point(511, 432);
		btnCreateCurves.Name = "btnCreateCurves";
		btnCreateCurves.Size = new Size(75, 23);
		btnCreateCurves.TabIndex = 17;
		btnCreateCurves.Text = "Create";
		btnCreateCurves.UseVisualStyleBackColor = false;
		ntpPolygon.Controls.Add(lblMinAreaUnits);
		ntpPolygon.Controls.Add(lblMinArea);
		ntpPolygon.Controls.Add(txtMinArea);
		ntpPolygon.Controls.Add(cmbMask);
		ntpPolygon.Controls.Add(barMask);
		ntpPolygon.Controls.Add(barStoragePolygon);
		ntpPolygon.Controls.Add(lblTitle1);
		ntpPolygon.Controls.Add(lblStoragePolygon);
		ntpPolygon.Controls.Add(lblMaskLayer);
		ntpPolygon.Controls.Add(cmbStorageLayer);
		ntpPolygon.Controls.Add(lblDEM);
		ntpPolygon.Controls.Add(cmbDEM);
		ntpPolygon.Controls.Add(lblMinDepthUnits);
		ntpPolygon.Controls.Add(btnCreatePolygon);
		ntpPolygon.Controls.Add(btnClose);
		ntpPolygon.Controls.Add(lblMinDepth);
		ntpPolygon.Controls.Add(txtMinDepth);
		ntpPolygon.Controls.Add(barDEM);
		ntpPolygon.Controls.Add(lblNotes1);
		ntpPolygon.Location = new Point(4, 29);
		ntpPolygon.Name = "ntpPolygon";
		ntpPolygon.Size = new Size(670, 458);
		ntpPolygon.TabIndex = 2;
		ntpPolygon.Text = "Storage polygons";
		lblMinAreaUnits.AutoSize = true;
		lblMinAreaUnits.Location = new Point(339, 184);
		lblMinAreaUnits.Name = "lblMinAreaUnits";
		lblMinAreaUnits.Size = new Size(52, 13);
		lblMinAreaUnits.TabIndex = 100;
		lblMinAreaUnits.Text = "map units";
		lblMinArea.AutoSize = true;
		lblMinArea.Location = new Point(25, 184);
		lblMinArea.Name = "lblMinArea";
		lblMinArea.Size = new Size(75, 13);
		lblMinArea.TabIndex = 99;
		lblMinArea.Text = "Minimum area:";
		txtMinArea.Caption = null;
		txtMinArea.SetPasteFilterEnabled(false);
		txtMinArea.Location = new Point(256, 181);
		txtMinArea.Name = "txtMinArea";
		txtMinArea.Size = new Size(77, 18);
		txtMinArea.TabIndex = 9;
		cmbMask.IsHighlighted(false);
		cmbMask.HighlightColor(Color.White);
		cmbMask.Caption(null);
		cmbMask.PopupWidth(215);
		cmbMask.IsActive(true);
		cmbMask.Location = new Point(256, 100);
		cmbMask.Name = "cmbMask";
		cmbMask.Size = new Size(215, 21);
		cmbMask.TabIndex = 2;
		barMask.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Flat;
		barMask.Commands.AddRange(new NCommand[]
		{
			pageCommandThree
		});
		barMask.HasGripper = false;
		barMask.Location = new Point(474, 98);
		barMask.Name = "barMask";
		barMask.Size = new Size(26, 26);
		barMask.Tag = "";
		pageCommandThree.Properties.ImageInfo.Image = Resources._16_openProject;
		barStoragePolygon.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Flat;
		barStoragePolygon.Commands.AddRange(new NCommand[]
		{
			editShapeCommand,
			flagCommand
		});
		barStoragePolygon.HasGripper = false;
		barStoragePolygon.Location = new Point(474, 125);
		barStoragePolygon.Name = "barStoragePolygon";
		barStoragePolygon.Size = new Size(48, 26);
		barStoragePolygon.Tag = "";
		editShapeCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		flagCommand.Properties.ImageInfo.Image = Resources._16_newProject;
		lblTitle1.AutoSize = true;
		lblTitle1.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
		lblTitle1.Location = new Point(25, 16);
		lblTitle1.Name = "lblTitle1";
		lblTitle1.Size = new Size(144, 13);
		lblTitle1.TabIndex = 85;
		lblTitle1.Text = "Create storage polygons";
		lblStoragePolygon.AutoSize = true;
		lblStoragePolygon.Location = new Point(25, 130);
		lblStoragePolygon.Name = "lblStoragePolygon";
		lblStoragePolygon.Size = new Size(112, 13);
		lblStoragePolygon.TabIndex = 79;
		lblStoragePolygon.Text = "Storage polygon layer:";
		lblMaskLayer.AutoSize = true;
		lblMaskLayer.Location = new Point(25, 103);
		lblMaskLayer.Name = "lblMaskLayer";
		lblMaskLayer.Size = new Size(75, 13);
		lblMaskLayer.TabIndex = 80;
		lblMaskLayer.Text = "Masking layer:";
		cmbStorageLayer.IsHighlighted(false);
		cmbStorageLayer.HighlightColor(Color.White);
		cmbStorageLayer.Caption(null);
		cmbStorageLayer.PopupWidth(215);
		cmbStorageLayer.IsActive(true);
		cmbStorageLayer.Location = new Point(256, 127);
		cmbStorageLayer.Name = "cmbStorageLayer";
		cmbStorageLayer.Size = new Size(215, 21);
		cmbStorageLayer.TabIndex = 3;
		lblDEM.AutoSize = true;
		lblDEM.Location = new Point(25, 76);
		lblDEM.Name = "lblDEM";
		lblDEM.Size = new Size(176, 13);
		lblDEM.TabIndex = 81;
		lblDEM.Text = "Digital Elevation Model (DEM) layer:";
		cmbDEM.IsHighlighted(false);
		cmbDEM.HighlightColor(Color.White);
		cmbDEM.Caption(null);
		cmbDEM.PopupWidth(215);
		cmbDEM.IsActive(true);
		cmbDEM.Location = new Point(256, 73);
		cmbDEM.Name = "cmbDEM";
		cmbDEM.Size = new Size(215, 21);
		cmbDEM.TabIndex = 1;
		lblMinDepthUnits.AutoSize = true;
		lblMinDepthUnits.Location = new Point(339, 157);
		lblMinDepthUnits.Name = "lblMinDepthUnits";
		lblMinDepthUnits.Size = new Size(52, 13);
		lblMinDepthUnits.TabIndex = 91;
		lblMinDepthUnits.Text = "map units";
		btnCreatePolygon.Location = new Point(511, 432);
		btnCreatePolygon.Name = "btnCreatePolygon";
		btnCreatePolygon.Size = new Size(75, 23);
		btnCreatePolygon.TabIndex = 18;
		btnCreatePolygon.Text = "Create";
		btnCreatePolygon.UseVisualStyleBackColor = false;
		btnClose.DialogResult = DialogResult.Cancel;
		btnClose.Location = new Point(592, 432);
		btnClose.Name = "btnClose";
		btnClose.Size = new Size(75, 23);
		btnClose.TabIndex = 19;
		btnClose.Text = "Close";
		btnClose.UseVisualStyleBackColor = false;
		lblMinDepth.AutoSize = true;
		lblMinDepth.Location = new Point(25, 157);
		lblMinDepth.Name = "lblMinDepth";
		lblMinDepth.Size = new Size(81, 13);
		lblMinDepth.TabIndex = 88;
		lblMinDepth.Text = "Minimum depth:";
		txtMinDepth.Caption = null;
		txtMinDepth.SetPasteFilterEnabled(false);
		txtMinDepth.Location = new Point(256, 156);
		txtMinDepth.Name = "txtMinDepth";
		txtMinDepth.Size = new Size(77, 18);
		txtMinDepth.TabIndex = 4;
		barDEM.BackgroundType = Nevron.UI.WinForm.Controls.BackgroundType.Flat;
		barDEM.Commands.AddRange(new NCommand[]
		{
			zoomInCommand
		});
		barDEM.HasGripper = false;
		barDEM.Location = new Point(474, 71);
		barDEM.Name = "barDEM";
		barDEM.Size = new Size(26, 26);
		barDEM.Tag = "";
		zoomInCommand.Properties.ImageInfo.Image = Resources._16_openProject;
		lblNotes1.AutoSize = true;
		lblNotes1.Location = new Point(25, 36);
		lblNotes1.Name = "lblNotes1";
		lblNotes1.Size = new Size(65, 13);
		lblNotes1.TabIndex = 83;
		lblNotes1.Text = "place holder";
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		ClientSize = new Size(838, 515);
		Controls.Add(tabControl);
		Name = "FormStorageCreator";
		Text = "FormStorageCreator";
		tabControl.ResumeLayout(false);
		ntpCurves.ResumeLayout(false);
		ntpCurves.PerformLayout();
		pnlStorage.ResumeLayout(false);
		ntpPolygon.ResumeLayout(false);
		ntpPolygon.PerformLayout();
		ResumeLayout(false);
	}

	// Constants
	internal const int DefaultIndex = 0;
	internal const int AlternateIndex = 1;

	// Fields
	private static int selectedTabIndex;
	/// <summary>
	/// These are static so the values survive after this form closes. They are null until the first
	/// Load creates defaults.
	/// </summary>
	private static StorageGenerator metricPolygonSettings;
	private static StorageGenerator imperialPolygonSettings;
	private static LayerIdAssigner metricCurveSettings;
	private static LayerIdAssigner imperialCurveSettings;
	private FormMain formMain;
	private DefaultSizeCommand newMaskCommand;
	private DefaultSizeCommand clearMaskCommand;
	private string storageName;
	private string maskName;
	/// <summary>
	/// Set only by CheckDemUnits and read right after validation succeeds. It is 1.0 unless the DEM
	/// and project units differ.
	/// </summary>
	private double unitFactor;
	private System.ComponentModel.IContainer components;
	private Control4 tabControl;
	private NTabPage ntpCurves;
	private Label lblOptions;
	private ItemGridControl cmbMatchBy;
	private NCheckBox chkCreateWhereMissing;
	private Label lblMatchBy;
	private NRadioButton optSetToArea;
	private NRadioButton optMatchDEMElev;
	private Label lblElevationInterval;
	private StyledToolbar barStorageLayer;
	private NCommand optionsPopupCommand;
	private NCommand pageCommandOne;
	private Label lblTitle2;
	private Label lblStorageLayer;
	private ItemGridControl cmbStorageLayer2;
	private NCheckBox chkSelectedOnly;
	private Label lblDEM2;
	private ItemGridControl cmbDEM2;
	private StyledToolbar barDEM2;
	private NCommand pageCommandTwo;
	private Label lblNotes2;
	private NButton btnCancel;
	private NButton btnCreateCurves;
	private NTabPage ntpPolygon;
	private Label lblMinAreaUnits;
	private Label lblMinArea;
	private CaptionTextBox txtMinArea;
	private ItemGridControl cmbMask;
	private StyledToolbar barMask;
	private NCommand pageCommandThree;
	private StyledToolbar barStoragePolygon;
	private NCommand editShapeCommand;
	private NCommand flagCommand;
	private Label lblTitle1;
	private Label lblStoragePolygon;
	private Label lblMaskLayer;
	private ItemGridControl cmbStorageLayer;
	private Label lblDEM;
	private ItemGridControl cmbDEM;
	private Label lblMinDepthUnits;
	private NButton btnCreatePolygon;
	private NButton btnClose;
	private Label lblMinDepth;
	private CaptionTextBox txtMinDepth;
	private StyledToolbar barDEM;
	private NCommand zoomInCommand;
	private Label lblNotes1;
	private Label lblSetToAreaUnits;
	private CaptionTextBox txtSetToArea;
	private Label lblElevationIntervalUnits;
	private CaptionTextBox txtElevationInterval;
	private Label lblOffsetUnits;
	private CaptionTextBox txtOffset;
	private Label lblOffset;
	private Label lblMaxHeight;
	private ItemGridControl cmbMaxHeight;
	private Panel pnlStorage;
	private NRadioButton optAsPoint;
	private NRadioButton optAsPolygon;

	// Nested Types
	private static class KeyPressHandlerCache
	{
		/// <summary>
		/// Filled the first time attachEventHandlers runs and reused after that, in every instance.
		/// </summary>
		public static KeyPressEventHandler SharedKeyPressHandler;
	}
}
