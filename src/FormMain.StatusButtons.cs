/*
 * Builds and drives the main window's status bar, where each drop-down status button opens a
 * TimedContextMenu above itself. InitializeMainWindow creates the version, flow-unit, units,
 * offset and coordinate-system buttons before InitializeStatusBar puts their panels in the bar.
 * Menu handlers act only while the owning menu's isRecentlyShown flag is set, and they pick the
 * SWMM or EPANET menu from the active engine. Each change asks for confirmation when existing data
 * would be affected, writes the new setting to the project or to gclass1_0, and then refreshes
 * status, attribute and table views. A few helpers show the welcome form and the progress bar.
 */
#region Using Directives

using System;
using System.IO;
using System.Web;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using TatukGIS.NDK;

using Nevron.Presentation;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.LyrProp;
using PCSWMM.Utility;

#endregion

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
	private void InitializeMainWindow()
	{
		// Any failure during start-up closes the welcome form, reports the exception and closes
		// the main form, so a partly built window is never left open.
		try
		{
			#region GIS

			GIStable.RefreshForProject();

			#endregion GIS

			#region Map
			ProjectCtrl.SetGalleryMode(false);

			this.tgis_ViewerWnd_0.Dock = DockStyle.Fill;

			this.tgis_ViewerWnd_0.Mode = TGIS_ViewerMode.Select;

			// The Create* calls must run before InitializeStatusBar, because CreateMapButton and
			// CreateCfsButton create nstatusBarPanel_1 and nstatusBarPanel_2, and
			// InitializeStatusBar adds those panels and sets tooltips on statusButton_7 and
			// csStatusButton.
			CreateUnitsButton();

			CreateFlowButton();

			CreateCfsButton();

			CreateVersionButton();

			CreateMapButton();

			InitializeStatusBar();

			this.ApplyStatusMode(ReportSection.Value5);

			// The auto-save timer is created and wired here but left disabled; something else must
			// enable it.
			this.AutoSaveTimer = new Timer();
			AutoSaveTimer.Tick += new EventHandler(AutoSaveTimer_Tick);
			AutoSaveTimer.Enabled = false;

			this.CloseWelcomeForm();

			#endregion Map
		}
		catch (Exception objException)
		{
            CloseWelcomeForm();
			AppHelpers.ShowErrorDialog(objException, null);
            Close();
		}
	}

	private void CloseWelcomeForm()
	{
		if (this.formWelcome_0 != null)
		{
			this.formWelcome_0.Close();
			this.formWelcome_0.Dispose();
			this.formWelcome_0 = null;

			// Focus is called only on the thread that owns the form, so calling this method from a
			// worker thread still closes the welcome form without touching the main window's
			// focus.
			if (!this.InvokeRequired)
			{
				this.Focus();
			}
		}
	}

	internal bool IsWelcomeOpen()
	{
		// The check returns true only while a welcome form is held and has not been disposed, so
		// after CloseWelcomeForm it returns false.
		return (this.formWelcome_0 != null && !this.formWelcome_0.IsDisposed);
	}

	private void InitializeStatusBar()
	{
		// Clearing first lets this method rebuild the bar from scratch, with the panels in the
		// order in which they are added below.
		this.statusBar.Panels.Clear();

		this.statusBar.Panels.Add(staAutoLength);
        this.statusBar.Panels.Add(staOffset);
        this.statusBar.Panels.Add(nstatusBarPanel_2);
        this.statusBar.Panels.Add(staSWMMVersion);
		this.statusBar.Panels.Add(nstatusBarPanel_1);
		this.statusBar.Panels.Add(staProgress);
        this.statusBar.Panels.Add(staRadarProgress);
		this.statusBar.Panels.Add(staRadarWait);
		this.statusBar.Panels.Add(statusPanel1);
		this.statusBar.Panels.Add(staRunoff);
		this.statusBar.Panels.Add(staRouting);
		this.statusBar.Panels.Add(staGW);
		this.statusBar.Panels.Add(staRunStatus);

		foreach (NStatusBarPanel objPanel in this.statusBar.Panels)
		{
			// Panels that host a StatusButton get a raised border so they read as clickable. Plain
			// panels and empty panels get no border.
			if (objPanel.Control != null && (objPanel.Control is StatusButton))
			{
                objPanel.BorderStyle = Nevron.UI.BorderStyle3D.Raised;
            }
            else
			{
                objPanel.BorderStyle = Nevron.UI.BorderStyle3D.None;
            }
		}

		UpdateVersionTooltip();

		statusButton_7.Tooltip.InitialDelay = 200;

        // The coordinate-system tooltip is a bold heading, two line breaks, then the body text, as
        // markup built from two localized strings.
        csStatusButton.Tooltip.ContentText = string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("488")) + Localizer2.GetLocalizedString("489");
		csStatusButton.Tooltip.InitialDelay = 200;
		csStatusButton.Tooltip.PlacementInfo.Mode = Nevron.UI.PopupPlacement.ScreenCenter;

		statusButton_7.Tooltip.PlacementInfo.Mode = Nevron.UI.PopupPlacement.ScreenCenter;
	}

	private void UpdateVersionTooltip()
	{
		// EPANET tooltips show a shortened legacy title, while SWMM shows formattedHelpMessage unchanged.
		if (IsEpanetEngine())
		{
			statusButton_7.Tooltip.ContentText = ModelConstants.ToShortTitle(ModelConstants.ToLegacyTitle(formattedHelpMessage, false), false);
		}
		else
		{
			statusButton_7.Tooltip.ContentText = formattedHelpMessage;
		}
	}

	private void CreateVersionButton()
	{
		gclass84_2 = new TimedContextMenu();

		// Each command carries the version name both as display text and as Tag.
		// OnVersionMenuCommand reads the Tag for SWMM.
		for (int intIdx = 0; intIdx < SwmmVersions.versionNames.Length; intIdx++)
		{
			NCommand nccmdSWMMEngine = new NCommand();
			nccmdSWMMEngine.Properties.Text = SwmmVersions.versionNames[intIdx];
			nccmdSWMMEngine.Properties.Tag = SwmmVersions.versionNames[intIdx];
			nccmdSWMMEngine.Click += new CommandEventHandler(OnVersionMenuCommand);

			// BeginGroup on the entry at index 20 places a separator before the 21st command; it
			// has no effect if the list is shorter.
			if (intIdx == 20)
			{
				nccmdSWMMEngine.Properties.BeginGroup = true;
			}

			gclass84_2.Commands.Add(nccmdSWMMEngine);
		}

		// The EPANET version menu comes ready-made from ProjectEditHelper, while the SWMM menu is
		// built from the loop above.
		gclass84_5 = ProjectEditHelper.CreateToolbarCommands();

		this.statusButton_7 = CreateStatusButton();
		this.statusButton_7.BackColor = NUIManager.Palette.Control;

		// The button's text and hover colour are set once here, before the click handler is
		// attached and before the button is placed in the staSWMMVersion panel.
		RefreshVersionButton();

		this.statusButton_7.Click += new EventHandler(statusButton_7_Click);

		this.staSWMMVersion.Control = this.statusButton_7;
	}

	private void statusButton_7_Click(object sender, EventArgs e)
	{
		// With no active project the click does nothing, so the version menu never opens without a
		// model.
		if (this.GetActiveProject() == null)
		{
			return;
		}

		if (IsEpanetEngine())
		{
			ShowCommandMenu(gclass84_5, statusButton_7);
		}
		else
		{
			ShowCommandMenu(gclass84_2, statusButton_7);
		}
	}

	private void ShowCommandMenu(TimedContextMenu menu, StatusButton button)
	{
		NCommandParent nccmdParent = ((NCommandParent)menu.MenuWindow).TopLevelParent;

		// These coordinates right-align the menu with the button's right edge and place its bottom
		// edge one pixel below the button's top edge. Both are in form client space and are
		// converted to screen space below.
		int intX = this.statusBar.Location.X + button.Location.X + button.Width - nccmdParent.PreferredSize.Width;
		int intY = this.statusBar.Location.Y + button.Location.Y - nccmdParent.PreferredSize.Height + 1;

		if (!nccmdParent.IsDisposed)
		{
			// When the two size properties agree, the menu moves six scaled pixels left, and its
			// height is taken from ComputeHeight instead of PreferredSize. Example: bar Y 500,
			// button Y 2, preferred height 120, computed height 100 gives 383, then 403, which is
			// 503 minus 100.
			if (nccmdParent.PreferredSize.Width == nccmdParent.PrefferedSize.Width)
			{
				intX -= AppHelpers.ScaleHorizontal(6);
				intY += nccmdParent.PreferredSize.Height - menu.ComputeHeight();
			}
		}

		Point pntLocation = new Point(intX, intY);
		pntLocation = this.PointToScreen(pntLocation);

        // The button stays locked only while the Show call runs.
        button.Locked = true;

        menu.Show(pntLocation);

		button.Locked = false;
	}

	internal void OnVersionMenuCommand(object sender, CommandEventArgs e)
	{
		// The handler ignores a command unless the current engine's menu has isRecentlyShown set.
		// It clears the flag at once, so a repeat invocation is dropped until the flag is set
		// again.
		if (IsEpanetEngine())
		{
			if (!gclass84_5.isRecentlyShown)
			{
				return;
			}

			gclass84_5.isRecentlyShown = false;
		}
		else
		{
			if (!gclass84_2.isRecentlyShown)
			{
				return;
			}

			gclass84_2.isRecentlyShown = false;
		}

		NCommand nccmdSWMMEngine = (NCommand)sender;

		// EPANET commands are matched by display text and SWMM commands by Tag; both were filled
		// from SwmmVersions.versionNames for SWMM.
		if (IsEpanetEngine())
		{
			ChangeEpanetVersion(nccmdSWMMEngine.Properties.Text);
		}
		else
		{
			ChangeSwmmVersion(nccmdSWMMEngine.Properties.Tag?.ToString());
		}

		// This runs even when the change was cancelled or failed, so the button always shows the
		// version that is actually stored.
		RefreshVersionButton();
	}

	private void ChangeEpanetVersion(string versionText)
	{
		VEPANET vepanet = EngineWrapper.ParseVersion(versionText);

		// Nothing happens without a model object or when the parsed version equals the current
		// one. This keeps a re-selection of the current version from re-running the switch.
		if (gclass1_0 != null && vepanet != gclass1_0.vepanet_0)
		{
			if (!CanChangeVersion())
			{
				return;
			}

			if (!TryApplyEpanetVersion(vepanet))
			{
				return;
			}

			// The new version is stored only after the switcher succeeds. SetHasChanged(false)
			// then clears the project's changed flag.
			this.gclass1_0.vepanet_0 = vepanet;
			this.GetEpanetProject().SetHasChanged(false);

			RefreshStatusSafe(true);
			RefreshStableView();
			RefreshAttributesAsync();
		}
	}

	private bool CanChangeVersion()
	{
		return true;
	}

	private bool TryApplyEpanetVersion(VEPANET version)
	{
		if (GetEpanetProject() == null)
		{
			return false;
		}
					
        EpanetVersionSwitcher objStarterModelConverter = new EpanetVersionSwitcher();

		if (!objStarterModelConverter.SwitchVersion(version))
		{
			return false;
		}

		return true;
	}

	private void ChangeSwmmVersion(string versionText)
	{
		// GetVersionOrNewest also handles a null Tag, which the caller passes when a command has
		// no Tag.
		SwmmVersions.SwmmVersion tswmm = SwmmVersions.GetVersionOrNewest(versionText);

		if (gclass1_0 != null && tswmm != gclass1_0.tswmm_0)
		{
			if (!this.ConfirmSwmmVersionChange(tswmm))
			{
				return;
			}

			if (!this.TryApplySwmmVersion(tswmm))
			{
				return;
			}

			// As with EPANET, the version is stored only after both the confirmation and the
			// switch succeed, and the project's changed flag is cleared.
			this.gclass1_0.tswmm_0 = tswmm;
			this.GetProject().SetHasChanged(false);

			RefreshStatusSafe(true);

			// A SWMM version switch rebuilds more than an EPANET one: map parameter lists, layer
			// view states, the filtered gallery and the project gallery are all redrawn.
			this.MapPanel.RebuildParameterLists();

			GIStable.ClearLayerViewStates();
			GIStable.RefreshGallery(GIStable.IsFiltered());

            ProjectCtrl.PopulateGallery(ProjectCtrl.CompactMode);

			RefreshStableView();
			RefreshAttributesAsync();
		}
	}

	internal bool IsSwmmVersionAtLeast()
	{
		if (this.gclass1_0 == null)
		{
			return false;
		}

		// Without a model object this returns false. Otherwise it compares the numeric form of the
		// stored SWMM version with 52002.
		return (SwmmVersions.GetNumber(this.gclass1_0.tswmm_0) >= 52002);
	}

	internal string GetPolygonFilePath(string fileName)
	{
		// Example: "maps\model.inp" becomes "maps\Polygon_model.inp". A bare "model.inp" has an
		// empty directory, so it becomes "Polygon_model.inp".
		string dir = Path.GetDirectoryName(fileName);
		return Path.Combine(dir, "Polygon_" + Path.GetFileName(fileName));
	}

	private bool ConfirmSwmmVersionChange(SwmmVersions.SwmmVersion version)
	{
        // The first dialog appears only when results exist, the mesh builder's bool_4 is set, and
        // the target's version number is below 51006. Button 0 continues and button 1 cancels. Any
        // result other than 0 refuses the change.
        if(HasResults && this.GetMeshBuilder().bool_4 && SwmmVersions.GetNumber(version) < 51006)
        {
            string strHeading;
			string strDescription;

			string swmm5_2_4version = SwmmVersions.GetName(SwmmVersions.SwmmVersion.SWMM5_2_4);

			string mainText = string.Format(Localizer2.GetLocalizedString("8736"), swmm5_2_4version);

			TaskDialog formCustomDiag = new TaskDialog(this);

			strHeading = string.Format(Localizer2.GetLocalizedString("8737"), SwmmVersions.GetName(version));
			strDescription = string.Format(Localizer2.GetLocalizedString("8738"), SwmmVersions.GetName(version));

			formCustomDiag.AddButtonWithDetail(0, PCSWMM.Properties.Resources.greenCheckMark48, strHeading, strDescription);

			strDescription = string.Format(Localizer2.GetLocalizedString("8739"), SwmmVersions.GetName(this.gclass1_0.tswmm_0));

			formCustomDiag.AddButtonWithDetail(1, PCSWMM.Properties.Resources.CancelOpen, Localizer2.GetLocalizedString("32"), strDescription);

			formCustomDiag.ConfigureDialogWithDetails(this.gclass1_0.string_124, mainText, string.Empty, TaskDialogButtons.None, 0);

			strHeading = Localizer2.GetLocalizedString("8740");
			formCustomDiag.SetFooterLink("https://www.vendor.example/PCSWMMredirect.aspx?item=pcswmm2Dupdate" + Help.GetHashParameter(), strHeading);

            if (formCustomDiag.ShowDialog() != 0)
            {
                return false;
            }
        }

		// A second, separate prompt follows for any target that IsVersion52 accepts. When both
		// conditions hold, the user answers both dialogs in turn, and the change goes ahead only
		// if both return 0.
		if (SwmmVersions.IsVersion52(version))
		{
			TaskDialog formCustomDiag2 = new TaskDialog(this);

			string strCaption = Localizer2.GetLocalizedString("604");
			string swmm_series = GetSwmmVersionText(version);
			formCustomDiag2.AddButtonWithDetail(0, PCSWMM.Properties.Resources.greenCheckMark48, strCaption, Localizer2.GetLocalizedString("8741"));

			strCaption = Localizer2.GetLocalizedString("32");
			formCustomDiag2.AddButtonWithDetail(1, PCSWMM.Properties.Resources.CancelOpen, strCaption, string.Format(Localizer2.GetLocalizedString("8742"), swmm_series));

			formCustomDiag2.ConfigureDialogWithDetails(this.gclass1_0.string_124, string.Format(Localizer2.GetLocalizedString("8743"), swmm_series), string.Empty, TaskDialogButtons.None, 0);

			strCaption = string.Format(Localizer2.GetLocalizedString("8744"), swmm_series);
			formCustomDiag2.SetFooterLink("https://www.vendor.example/PCSWMMredirect.aspx?item=pcswmm" + SwmmVersions.GetName(version), strCaption);

			if (formCustomDiag2.ShowDialog() != 0)
            {
                return false;
            }
        }

		return true;
	}

	private bool TryApplySwmmVersion(SwmmVersions.SwmmVersion version)
	{
		if (GetProject() == null)
        {
            return false;
        }
		
        // Returns true only when a project exists and the switcher reports success. Callers store
        // the new version only in that case.
        SwmmVersionSwitcher objStarterModelConverter = new SwmmVersionSwitcher();

		if (!objStarterModelConverter.ChangeVersion(version))
        {
            return false;
        }

		return true;
	}

	internal void RefreshVersionButton()
	{
        if (IsEpanetEngine())
		{
			// With no model object the button shows a fixed default: EPANET2_2 or SWMM5_2_4. Those
			// defaults are also the versions that get okColor.
			VEPANET ve = (gclass1_0 != null) ? (gclass1_0.vepanet_0) : VEPANET.EPANET2_2;

			this.statusButton_7.Text = GetEpanetVersionText(ve);
			this.statusButton_7.HoverColor = GetEpanetButtonColor(ve);
		}
		else
		{
			SwmmVersions.SwmmVersion ts = (gclass1_0 != null) ? (gclass1_0.tswmm_0) : (SwmmVersions.SwmmVersion.SWMM5_2_4);

			this.statusButton_7.Text = GetSwmmVersionText(ts);
			this.statusButton_7.HoverColor = GetSwmmButtonColor(ts);
		}

		// Hover colouring is always on for this button, so the colour from the Get*ButtonColor
		// methods is what marks the version's status.
		this.statusButton_7.UseHoverColor = true;
		
		this.statusBar.Refresh();
	}

	private Color GetEpanetButtonColor(VEPANET version)
	{
		Color buttonColor;

		// The default version gets okColor, beta and legacy versions share warningColor, and all others
		// get errorColor.
		if (version == VEPANET.EPANET2_2)
		{
			buttonColor = this.okColor;
		}
		else if (EngineWrapper.IsBeta(version))
		{
			buttonColor = this.warningColor;
		}
		else if (EngineWrapper.IsLegacyVersion(version))
		{
			buttonColor = this.warningColor;
		}
		else
		{
			buttonColor = this.errorColor;
		}

		return buttonColor;
	}

	private Color GetSwmmButtonColor(SwmmVersions.SwmmVersion version)
	{
		Color buttonColor;

		// Only SWMM5_2_4 gets okColor. Versions accepted by IsVersion52 or IsVersion51 get
		// warningColor, and any other version gets errorColor.
		if (version == SwmmVersions.SwmmVersion.SWMM5_2_4)
		{
			buttonColor = this.okColor;
		}
        else if (SwmmVersions.IsVersion52(version))
		{
			buttonColor = this.warningColor;
		}
        else if (SwmmVersions.IsVersion51(version))
		{
			buttonColor = this.warningColor;
		}
		else
		{
			buttonColor = this.errorColor;
		}
		
        return buttonColor;
	}

	internal static string GetEpanetVersionText(VEPANET version)
	{
        // The engine name and version name are joined with no separator added here.
        return "EPANET" + EngineWrapper.GetVersionName(version);
	}

	internal static string GetSwmmVersionText(SwmmVersions.SwmmVersion version)
	{
		string text;

		// Versions where smethod_1 is true use the openSwmmName prefix; all others use string_24.
		if (SwmmVersions.IsVersion52(version))
		{
			// As with EPANET, the prefix and the version name are joined with no separator.
			text = openSwmmName + SwmmVersions.GetName(version);
		}
		else
		{
			text = "SWMM" + SwmmVersions.GetName(version);
		}

		return text;
	}

    private void CreateUnitsButton()
	{
		gclass84_0 = new TimedContextMenu();

		// The command showing ImperialLengthLabel has Tag 1 and turns the settings flag on. The
		// one showing ImperialAreaLabel has Tag 0 and turns it off.
		NCommand nccmdSWMMStatus = new NCommand();
		nccmdSWMMStatus.Properties.Text = ImperialLengthLabel;
		nccmdSWMMStatus.Properties.Tag = 1;
		nccmdSWMMStatus.Click += new CommandEventHandler(OnUnitsMenuCommand);

		gclass84_0.Commands.Add(nccmdSWMMStatus);

		nccmdSWMMStatus = new NCommand();
		nccmdSWMMStatus.Properties.Text = ImperialAreaLabel;
		nccmdSWMMStatus.Properties.Tag = 0;
		nccmdSWMMStatus.Click += new CommandEventHandler(OnUnitsMenuCommand);

		gclass84_0.Commands.Add(nccmdSWMMStatus);

		this.projectStatusButton = CreateStatusButton();
		this.projectStatusButton.BackColor = NUIManager.Palette.Control;

		// The button starts with the flag off and the ImperialAreaLabel text. The light-green
		// hover colour is set up front but only shown once ApplyUnitsMode enables UseHoverColor.
		this.SetSettingsFlag(false);

		this.projectStatusButton.Text = ProjectPrefix + ImperialAreaLabel;

		this.projectStatusButton.Click += new EventHandler(projectStatusButton_Click);

		this.projectStatusButton.UseHoverColor = false;
        this.projectStatusButton.HoverColor = Color.FromArgb(144, 238, 144);

        this.staAutoLength.Control = this.projectStatusButton;
	}

	private void OnUnitsMenuCommand(object sender, CommandEventArgs e)
	{
		if (!gclass84_0.isRecentlyShown)
		{
			return;
		}
		this.gclass84_0.isRecentlyShown = false;

		NCommand nccmdSWMMStatus = (NCommand)sender;

		// A shape edit in progress must end first. If EndShapeEdit refuses, the units change is
		// abandoned.
		if (this.tgis_ViewerWnd_0.Editor.CurrentShape != null)
		{
			if(!this.EndShapeEdit())
			{
				return;
			}
		}

		bool enable = ((int)nccmdSWMMStatus.Properties.Tag > 0);

		// Picking the state that is already active does nothing, so no dialogs appear.
		if (enable == GetSettingsFlag())
		{
			return;
		}

		bool convert = false;

		if (enable)
		{
			if (this.IsSwmmEngine() || this.IsEpanetEngine())
			{
				// When the map units are const_3, the user must first set map units in
				// FormMapUnits. Closing that dialog with anything but OK abandons the change.
				if (this.GetActiveProject().MapDimension.Units == FieldCatalog.MapUnitKind.const_3)
				{
					FormMapUnits formMapUnits = new FormMapUnits(this);

					DialogResult dr = formMapUnits.ShowDialog();

					formMapUnits.Dispose();

					if (dr != DialogResult.OK)
					{
						return;
					}
				}
				
				if (this.HasDataToConvert())
				{
					string strQuestion;

					if (IsEpanetEngine())
					{
						strQuestion = Localizer2.GetLocalizedString("9264");
					}
					else
					{
						strQuestion = Localizer2.GetLocalizedString("490");
					}
					
					// This is a three-way question. Yes converts existing data, No switches
					// without converting, and Cancel abandons the change.
					FormMessage objMessageForm = new FormMessage(strQuestion, Localizer2.GetLocalizedString("491"), MessageButtons.const_3, MessageBoxIcon.Question);
					objMessageForm.SetYesText(Localizer2.GetLocalizedString("492"));
					objMessageForm.SetNoText(Localizer2.GetLocalizedString("493"));

					objMessageForm.ShowDialog();
					DlgResult dr = FormMessage.LastResult;

					objMessageForm.Dispose();

					if (dr == DlgResult.Yes)
					{
						convert = true;
					}
					else if (dr == DlgResult.Cancel)
					{
						return;
					}
				}
			}
		}

		// When disabling, no prompts are shown and convert stays false.
		ApplyUnitsMode(enable, convert);
	}

	private bool HasDataToConvert()
	{
		bool hasData;

        if (IsEpanetEngine())
		{
			// For EPANET only collection 3 is checked; for SWMM collections 0 and 5 and GetRunoffSettings
			// are checked.
			hasData = (shapeNameIndexes[3].Count() > 0);
		}
		else
		{
            // Shapes in collections 0 or 5, or a selected vector layer in the runoff settings, are
            // enough to count as data.
            hasData = (shapeNameIndexes[0].Count() > 0) || (shapeNameIndexes[5].Count() > 0) || this.GetRunoffSettings().HasSelectedVectorLayer();
        }

        return hasData;
	}

	internal void SetUnitsMode(bool enable, bool convert)
	{
		// Off the UI thread the call is re-run on the form's thread with Invoke, and the caller
		// waits for it to finish.
		if (InvokeRequired)
		{
			this.Invoke(new Action<bool, bool>(ApplyUnitsMode), new object[] { enable, convert });

			return;
		}

		ApplyUnitsMode(enable, convert);
	}

	private void ApplyUnitsMode(bool enable, bool convert)
	{
		if (enable == GetSettingsFlag())
		{
			return;
		}

		if (enable)
		{
			if (this.IsSwmmEngine() || this.IsEpanetEngine())
			{
				// If the map units are still const_3 at this point, enabling throws a localized
				// exception instead of computing measures with unknown units.
				if (this.GetActiveProject().MapDimension.Units == FieldCatalog.MapUnitKind.const_3)
				{
					throw new Exception(Localizer2.GetLocalizedString("855"));
				}

				// Both operands are always evaluated, and measures are recalculated only when
				// there is data and the caller asked for conversion.
				if (this.HasDataToConvert() & convert)
				{
                    ShapeMeasures.RecalculateAllMeasures();
				}
			}
		}
		
        // The hover colour is on only while the flag is on, so the light-green highlight marks the
        // enabled state.
        this.projectStatusButton.UseHoverColor = enable;
		
        this.SetSettingsFlag(enable);
		this.UpdateAutoLengthButton();

		RefreshStatusSafe(false);
	}

	internal void ResetUnitsButton()
	{
		if (InvokeRequired)
		{
			// Reset is also marshalled to the UI thread with Invoke, like SetUnitsMode.
			this.Invoke(new Action(ResetUnitsButtonState));

			return;
		}

		ResetUnitsButtonState();
	}

	private void ResetUnitsButtonState()
	{
		this.SetSettingsFlag(false);
		// This restores the same text and flag state that CreateUnitsButton sets up, and it skips
		// all prompts and conversions.
		this.projectStatusButton.Text = ProjectPrefix + ImperialAreaLabel;
		this.projectStatusButton.UseHoverColor = false;
        this.projectStatusButton.Refresh();

		RefreshStatusSafe(false);
	}

	private void projectStatusButton_Click(object sender, EventArgs e)
	{
		if (this.GetActiveProject() == null)
		{
			return;
		}

		ShowCommandMenu(gclass84_0, projectStatusButton);
	}
	
    internal static StatusButton CreateStatusButton()
	{
		// The arrow is drawn by hand: rows 6 to 8 get shorter black lines, from 7 pixels wide down
		// to 3, and a single pixel at (8,9) ends the downward-pointing tip.
		Bitmap arrowBitmap = new Bitmap(16, 16);
		Graphics graphics = Graphics.FromImage(arrowBitmap);

		Pen pen = new Pen(Color.Black, 1.0f);
		graphics.DrawLine(pen, 5, 6, 11, 6);
		graphics.DrawLine(pen, 6, 7, 10, 7);
		graphics.DrawLine(pen, 7, 8, 9, 8);

		graphics.FillRectangle(Brushes.Black, 8, 9, 1, 1);

		pen.Dispose();

		graphics.Dispose();

        StatusButton button = new StatusButton();
        // The image size is scaled for the display, so the 16-pixel arrow bitmap is drawn at the
        // scaled size. The arrow sits on the right and the text on the left.
        int image_size = AppHelpers.ScaleHorizontal(16);
        button.ImageSize = new Size(image_size, image_size);
        button.Image = arrowBitmap;
		button.ImageAlignment = ContentAlignment.MiddleRight;
		button.TextAlignment = ContentAlignment.MiddleLeft;

		return button;
	}

	private void CreateFlowButton()
	{
		gclass84_1 = new TimedContextMenu();

		NCommand nccmdSWMMMapOptions = new NCommand();
		// The command showing ModeTextOn has Tag ProjectKind.Off, and the one showing ModeTextOff
		// has Tag ProjectKind.On. GetFlowOptionText and SetFlowOption use the same pairing.
		nccmdSWMMMapOptions.Properties.Text = ModeTextOn;
		nccmdSWMMMapOptions.Properties.Tag = ProjectKind.Off;
		nccmdSWMMMapOptions.Click += new CommandEventHandler(OnFlowMenuCommand);

		gclass84_1.Commands.Add(nccmdSWMMMapOptions);

		nccmdSWMMMapOptions = new NCommand();
		nccmdSWMMMapOptions.Properties.Text = ModeTextOff;
		nccmdSWMMMapOptions.Properties.Tag = ProjectKind.On;
		nccmdSWMMMapOptions.Click += new CommandEventHandler(OnFlowMenuCommand);

		gclass84_1.Commands.Add(nccmdSWMMMapOptions);

		this.StatusButton = CreateStatusButton();
		this.StatusButton.BackColor = NUIManager.Palette.Control;

		this.StatusButton.Text = DefaultFolder + ModeTextOn;

		// enum2_0 holds the current option. It starts as Off to match the initial ModeTextOn text.
		this.enum2_0 = ProjectKind.Off;

		this.StatusButton.Click += new EventHandler(StatusButton_Click);

        this.staOffset.Control = this.StatusButton;
    }

    private string GetFlowOptionText(ProjectKind kind)
	{
		if ((int)kind == (int)ProjectKind.Off)
		{
			return ModeTextOn;
		}
		
        return ModeTextOff;
	}

	private void OnFlowMenuCommand(object sender, CommandEventArgs e)
	{
		if (!gclass84_1.isRecentlyShown)
		{
			return;
		}
		gclass84_1.isRecentlyShown = false;

		NCommand nccmdSWMMMapOptions = (NCommand)sender;

        try
		{
			if (this.tgis_ViewerWnd_0.Editor.CurrentShape != null)
			{
				if(!this.EndShapeEdit())
				{
					return;
				}
			}

			ProjectKind kind = (ProjectKind)nccmdSWMMMapOptions.Properties.Tag;

			if (!this.ApplyFlowOption(kind))
			{
				return;
			}

			// The button text is updated only after ApplyFlowOption accepts the change, so a
			// cancel or a no-op leaves the old text in place.
			this.StatusButton.Text = DefaultFolder + nccmdSWMMMapOptions.Properties.Text;

			RefreshAttributesAsync();
			this.HydraulicPanel.RefreshAllGroups();

			this.DetailsPanel.RefreshAsync(false, false);

			this.RefreshStableView();

			this.RefreshStatusSafe(true);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	internal bool SetFlowOption(string text)
	{
		ProjectKind kind;

		// Text matching ModeTextOff, ignoring case and surrounding whitespace, selects
		// ProjectKind.On. Any other text selects Off.
		if(AppHelpers.EqualsIgnoreCaseTrimmed(text, ModeTextOff))
		{
			kind = ProjectKind.On;
		}
		else
		{
			kind = ProjectKind.Off;
		}

		return ApplyFlowOption(kind);
	}

	private bool ApplyFlowOption(ProjectKind kind)
	{
		string text;

		bool convert = false;

		// Returns false without prompting when the kind is already current. Callers treat false as
		// "nothing applied".
		if (kind == this.enum2_0)
		{
			return false;
		}

		bool hasData = false;

		// The prompt appears only when project list 8, 10, 11 or 12 holds items. Otherwise the
		// option switches without conversion.
		if(this.GetProject().Lists[8].Count > 0)
		{
			hasData = true;
		}
		else if(this.GetProject().Lists[10].Count > 0)
		{
			hasData = true;
		}
		else if(this.GetProject().Lists[11].Count > 0)
		{
			hasData = true;
		}
		else if(this.GetProject().Lists[12].Count > 0)
		{
			hasData = true;
		}

		if (hasData)
		{
			if ((int)kind == (int)ProjectKind.Off)
			{
				text = Localizer2.GetLocalizedString("494");
			}
			else
			{
				text = Localizer2.GetLocalizedString("495");

				// Outside CJK languages the message fragment for the On case is lowercased before
				// it is inserted into the sentence.
				if (!Localizer2.IsCjkLanguage())
				{
					text = text.ToLower();
				}
			}

			// The localized question gets the current option's text, the new option's text and the
			// fragment chosen above. Cancel aborts, Yes converts, and No switches without
			// converting.
			FormMessage objMessageForm = new FormMessage(string.Format(Localizer2.GetLocalizedString("496"), GetFlowOptionText(this.enum2_0), GetFlowOptionText(kind), text), Localizer2.GetLocalizedString("497"), MessageButtons.const_3, MessageBoxIcon.Question);
			objMessageForm.SetYesText(Localizer2.GetLocalizedString("498"));
			objMessageForm.SetNoText(Localizer2.GetLocalizedString("499"));

			objMessageForm.ShowDialog();
			DlgResult dr = FormMessage.LastResult;

			objMessageForm.Dispose();

			if (dr == DlgResult.Cancel)
			{
				return false;
			}

			if (dr == DlgResult.Yes)
			{
				convert = true;
			}
		}

		// enum2_0 changes before the project option is written, so the stored kind and the keyword
		// written below stay in step.
		this.enum2_0 = kind;

		if ((int)kind == (int)ProjectKind.Off)
		{
			text = FieldCatalog.LinkOffsetKeywords[0];
		}
		else
		{
			text = FieldCatalog.LinkOffsetKeywords[1];
		}

		ApplyDataOption(text, convert);

		return true;
	}

	internal void ApplyDataOption(string value, bool refreshOffsets)
	{
		// Writing the value already held in option 27 does nothing, so the shapes and slopes are
		// not recalculated.
		if(GetProject().Options.Data[27] == value)
		{
			return;
		}

		GetProject().Options.Data[27] = value;

		// Offsets are refreshed only when conversion was requested. Default properties and slopes
		// are recomputed on every real change.
		if (refreshOffsets)
		{
            ShapeMeasures.RefreshOffsets();
		}

        ShapeMeasures.ConfigureDefaultProperties();

		ComputeAllSlopes();

		// The stored view states for object types 5, 7, 8 and 9 are removed, so their tables are
		// rebuilt with the new option.
		GIStable.RemoveViewState(AppConstants.ObjectTypeNames[5]);
		GIStable.RemoveViewState(AppConstants.ObjectTypeNames[7]);
		GIStable.RemoveViewState(AppConstants.ObjectTypeNames[8]);
		GIStable.RemoveViewState(AppConstants.ObjectTypeNames[9]);

		UpdateStatusText();
	}

	private void StatusButton_Click(object sender, EventArgs e)
	{
		if (GetProject() == null)
		{
			return;
		}

		ShowCommandMenu(gclass84_1, StatusButton);
	}

	private void CreateMapButton()
	{
		this.nstatusBarPanel_1 = new NStatusBarPanel();

		this.csStatusButton = CreateStatusButton();
		this.csStatusButton.BackColor = NUIManager.Palette.Control;

		this.csStatusButton.TrimText = true;

		this.csStatusButton.Click += new EventHandler(csStatusButton_Click);

		this.nstatusBarPanel_1.Control = this.csStatusButton;
	}

	private void csStatusButton_Click(object sender, EventArgs e)
	{
		// The button is locked while the coordinate-system dialog call runs and unlocked after it
		// returns.
		this.csStatusButton.Locked = true;

		this.MapPanel.ShowCoordinateSystemDialog();

		this.csStatusButton.Locked = false;
	}

	private void CreateCfsButton()
	{
		gclass84_3 = new TimedContextMenu();
		gclass84_6 = new TimedContextMenu();

		for (int intIdx = 0; intIdx < FieldCatalog.FlowUnitValues.Length; intIdx++)
		{
			NCommand nccmdSWMMFlowUnits = new NCommand();
			nccmdSWMMFlowUnits.Properties.Text = FieldCatalog.FlowUnitValues[intIdx];

			// A separator goes before the fourth flow-unit entry, splitting the first three values
			// from the rest.
			if (intIdx == 3)
			{
				nccmdSWMMFlowUnits.Properties.BeginGroup = true;
			}

			nccmdSWMMFlowUnits.Click += new CommandEventHandler(OnCfsMenuCommand);

			gclass84_3.Commands.Add(nccmdSWMMFlowUnits);
		}

		// EPANET gets a ready-made flow-unit menu, while the SWMM menu is built from
		// FieldCatalog.FlowUnitValues above.
		gclass84_4 = ProjectEditHelper.CreateMenuCommands();

        this.statusButton_8 = CreateStatusButton();
		this.statusButton_8.BackColor = NUIManager.Palette.Control;
        // The button starts with the text "CFS". Selecting a command whose text matches the button
        // text, ignoring case and surrounding whitespace, is treated as no change.
        this.statusButton_8.Text = "CFS";

        this.statusButton_8.Click += new EventHandler(statusButton_8_Click);

        this.nstatusBarPanel_2 = new NStatusBarPanel() { Control = this.statusButton_8 };
    }

    internal void OnCfsMenuCommand(object sender, CommandEventArgs e)
	{
		if (IsEpanetEngine())
		{
			if (!gclass84_4.isRecentlyShown)
			{
				return;
			}
			gclass84_4.isRecentlyShown = false;
		}
		else
		{
			if (!gclass84_3.isRecentlyShown)
			{
				return;
			}
			gclass84_3.isRecentlyShown = false;
		}

		// The button text stands for the current units, and a command's display text is passed on
		// as the new units.
		NCommand nccmdSWMMFlowUnits = (NCommand)sender;

        if (AppHelpers.EqualsIgnoreCaseTrimmed(this.statusButton_8.Text, nccmdSWMMFlowUnits.Properties.Text))
		{
			return;
		}

		string units = nccmdSWMMFlowUnits.Properties.Text;

		if (!ConfirmProjectSwitch(units))
		{
			return;
		}

		this.RefreshStatusSafe(true);
	}

	internal bool ConfirmProjectSwitch(string units)
	{
		TBaseProject objMapRefObj = this.GetActiveProject();

		if (objMapRefObj == null)
		{
			return false;
		}

		string currentUnits = objMapRefObj.GetFlowUnitsText();

		// Each unit is sorted into the US group or the other group. Example: a move from a US unit
		// to a non-US one uses message 504 with n set to 502 and s set to 503. A move within one
		// group gets the engine-specific note instead.
		bool isCurrentGroup = objMapRefObj.IsUSFlowUnits(currentUnits);
		bool isNewGroup = objMapRefObj.IsUSFlowUnits(units);

        string n = null;
        string s = null;

		string strMessage = string.Format(Localizer2.GetLocalizedString("501"), currentUnits, units) + "\r\n\r\n";

		if (isCurrentGroup)
		{
			n = Localizer2.GetLocalizedString("502");
			s = Localizer2.GetLocalizedString("503");
		}
		else
		{
			n = Localizer2.GetLocalizedString("503");
			s = Localizer2.GetLocalizedString("502");
		}

		if (isCurrentGroup != isNewGroup)
		{
			strMessage += string.Format(Localizer2.GetLocalizedString("504"), n, s);
		}
		else if (this.IsSwmmEngine())
		{
			strMessage += Localizer2.GetLocalizedString("505");
		}
		else if (this.IsEpanetEngine())
		{
			strMessage += Localizer2.GetLocalizedString("10393");
		}
		
		// This message has only an OK button. Any other result, such as closing the dialog, leaves
		// the units unchanged and returns false.
		FormMessage objMessageForm = new FormMessage(strMessage, Localizer2.GetLocalizedString("506"), MessageButtons.const_1, MessageBoxIcon.Question);
		objMessageForm.SetYesText(Localizer2.GetLocalizedString("507"));

		objMessageForm.ShowDialog();
		DlgResult dr = FormMessage.LastResult;

		objMessageForm.Dispose();

		if (dr != DlgResult.OK)
		{
			return false;
		}

		SwitchProject(units);

		RefreshStableView();
		RefreshAttributesAsync();

		return true;
	}

	internal void SwitchProject(string units)
	{
		TBaseProject objMapRefObj = this.GetActiveProject();

		// The new units are written first and the unit system is recomputed before any layer
		// fields are reloaded, so the reloaded fields use the new units.
		objMapRefObj.SetFlowUnits(units);

		objMapRefObj.UpdateUnitSystem();

		UpdateFlowUnitsButton();

		if (this.IsSwmmEngine())
		{
            // Only SWMM projects rebuild favourites and re-evaluate layer fields.
            LayerFieldConfig.InitFavorites();
			ApplyLayerFields();
		}

		ReloadLayerSettings();

		List<string> layerNames = this.gclass1_0.method_148(false);

		foreach (string s in layerNames)
		{
			// Names that do not resolve to a vector layer, and layers with no LayerFieldConfig as
			// their UserObject, are skipped.
			TGIS_LayerVector objLayer = this.tgis_ViewerWnd_0.Get(s) as TGIS_LayerVector;

			if (objLayer != null)
			{
				LayerFieldConfig fieldData = objLayer.UserObject as LayerFieldConfig;

				if (fieldData != null)
				{
                    fieldData.ReloadFields();
				}
			}
		}

		this.RefreshStatusSafe(true);
	}

	private void ApplyLayerFields()
	{
		try
		{
			TGIS_LayerVector objLayer = this.GetFirstLayer();

			LayerFieldConfig selRows = VectorLayerExtensions.GetOrCreateLayerWrapper(objLayer);

			if (selRows != null)
			{
				selRows.ResetCache();
			}

			List<TField> lstFields = LayerFieldConfig.GetCachedFields(objLayer);

			// With no cached fields, each subcatchment in project list 3 gets its length field
			// written from its own shape. Otherwise every shape in the first layer is re-evaluated
			// against the cached expression fields.
			if (lstFields.Count == 0)
			{
				foreach (TObject objTarget in this.GetProject().Lists[3].Values)
				{
					TSubcatch objSubcatch = objTarget as TSubcatch;

					if (objSubcatch != null)
					{
						objSubcatch.WriteLengthField(objSubcatch.GetShape());
					}
				}
			}
			else
			{
				// Messages from the shape loop are collected in a buffer that is reset before the
				// loop and flushed once after it.
				ResetMessageBuffer();

				List<long> lstStrVals = AppHelpers.GetAllShapeIds(objLayer);

				for (int intIdx = 0; intIdx < lstStrVals.Count; intIdx++)
				{
					ShapeExtensions.ApplyExpressionFields(objLayer.GetShape(lstStrVals[intIdx]).MakeEditable(), lstFields);
				}

				FlushMessages("");
			}
		}
		catch
		{
		}
	}

	internal void ChangeProjectOption(string value, bool recordEdit)
	{
		string oldValue = GetProject().Options.Data[1];

		// Nothing is done when the new value equals option 1, which avoids reapplying the same
		// units option and refreshing for nothing.
		if (value != oldValue)
		{
			GetProject().SetUnitsOption(value);

			if (recordEdit)
			{
				// When recordEdit is set, a ShapeLayerOperation is set up with the new value as
				// defaultValue and the old value passed to SelectShapes, and then its Undo is
				// called.
				ShapeLayerOperation objEditorMapUnitsRefObj = new ShapeLayerOperation(null);
				objEditorMapUnitsRefObj.defaultValue = value;
				objEditorMapUnitsRefObj.SelectShapes(0, FieldCatalog.InfiltrationModelField.ShortName, KindOfItem.Option4, oldValue);
				objEditorMapUnitsRefObj.Undo();
			}

            gclass27_0.UpdateSubcatchmentShapes();

			RefreshStatusSafe(true);
			RefreshAttributesAsync();
			RefreshStableView();
		}
	}

	internal bool ConfirmReplace(string oldName, string newName)
	{
		// Names that are equal, ignoring case and surrounding whitespace, return false without
		// asking. Otherwise only a Yes answer returns true.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(oldName, newName))
		{
			return false;
		}

        if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("10383"), oldName, newName) + "\r\n" + string.Format(Localizer2.GetLocalizedString("10384"), oldName, newName), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
		{
			return true;
		}

		return false;
	}

	private void ReloadLayerSettings()
	{
		// Every view state in the current engine's list of object names is cleared, so all
		// attribute tables are rebuilt.
		if (IsEpanetEngine())
		{
			for (int intIdx = 0; intIdx < ModelConstants.ObjectGroupNames.Length; intIdx++)
			{
				GIStable.RemoveViewState(ModelConstants.ObjectGroupNames[intIdx]);
			}
		}
		else
		{
			for (int intIdx = 0; intIdx < AppConstants.ObjectTypeNames.Length; intIdx++)
			{
				GIStable.RemoveViewState(AppConstants.ObjectTypeNames[intIdx]);
			}
		}
	}

	// CFS button
    private void statusButton_8_Click(object sender, EventArgs e)
    {
        if (GetActiveProject() == null)
        {
            return;
        }

        if (IsEpanetEngine())
        {
            ShowCommandMenu(gclass84_4, statusButton_8);
        }
        else
        {
            ShowCommandMenu(gclass84_3, statusButton_8);
        }
	}
	
	#region Public Methods

	public static void ShowWelcome(FormWelcome welcomeForm)
	{
		// A null or disposed form is replaced by a new FormWelcome that is used only within this
		// method.
		if (welcomeForm == null || welcomeForm.IsDisposed)
		{
			welcomeForm = new FormWelcome();
		}

		welcomeForm.Show();

		Bitmap img = PCSWMM.Properties.Resources.waterMark;

		welcomeForm.DrawLayeredBitmap(img, 255);
	}

	private void ShowProgress(string text, int maximum)
	{
		try
		{
			// The progress bar is created lazily and recreated if it was disposed. It is then
			// placed in the staProgress panel and sized to that panel's width.
			if (this.ProgressBar == null || this.ProgressBar.IsDisposed)
			{
				this.ProgressBar = CreateProgressBar();
			}

			this.staProgress.Control = this.ProgressBar;
			this.ProgressBar.Width = this.staProgress.Width;

			ConfigureProgressBar(this.ProgressBar, text, maximum);

			// The busy flag is set only after the bar has been configured. If any step throws, the
			// error goes to the console and the flag is left unchanged.
			this.SetBusy(true);
		}
		catch(Exception e)
		{
			Console.Write(e.ToString());
		}
	}

	public bool IsRunning()
	{
		// This reports the flag that SetBusy maintains. ShowProgress sets it to true.
		return this.isBusy;
	}

	private void SetBusy(bool busy)
	{
		this.isBusy = busy;
	}
	
	internal static void ConfigureProgressBar(NProgressBar progressBar, string text, int maximum)
	{
		progressBar.Properties.Value = 0;

		progressBar.Properties.Text = text;

		// A maximum of zero or less keeps the bar's previous Maximum, while the value is always
		// reset to 0 and the text is always replaced.
		if (maximum > 0)
		{
			progressBar.Properties.Maximum = maximum;
		}

		progressBar.Visible = true;
		progressBar.Properties.ShowText = true;

		progressBar.Refresh();
	}
	
	#endregion Public Methods
}
