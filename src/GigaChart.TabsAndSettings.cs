/*
 * Refreshes the chart control's localized captions, tooltips, combo lists and toolbar layout, and
 * can reload output files into the file tree. It also dispatches redraws for the selected tab and
 * loads persisted graph settings, palette colours and the fixed tab order. Scrolls and mouse
 * releases lead into UpdateActiveTab, which first narrows the shared timeRange through
 * ClampDateRange and then refreshes only the selected tab's content. It redraws at once, or, while
 * the left button is held, restarts delayTimer so that delayTimer_Tick draws later. dividerX links
 * MouseDown to MouseUp, and chartStatus links UpdateActiveTab to the timer tick.
 */
using Gigasoft.ProEssentials;
using Gigasoft.ProEssentials.Enums;
using Gigasoft.ProEssentials.EventArg;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Graph chart.
/// </summary>
public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
	/// <summary>
	/// Update resources for this control.
	/// </summary>
	/// <param name="reloadFiles">Reloads the output files and refreshes the tab resources.</param>
	internal void RefreshChartUi(bool reloadFiles)
	{
		// index is reused in turn as the source loop counter, the saved combo selections and a
		// running pixel position and width total.
		int index;
		// Visibility is captured first so the finally block can restore it even when a step below
		// throws.
		bool wasVisible = this.lineControl.Visible;

		try
		{
			// Layout stays suspended while the many captions change, and each container is resumed
			// in the finally block.
			this.headerPanel.SuspendLayout();
			this.toolbarMain.SuspendLayout();
			this.toolbarLeft.SuspendLayout();
			this.toolbarRight.SuspendLayout();

			this.lineControl.Visible = false;

			// Builds a filter string of "name (ext)|ext" pairs joined by '|'. For example, sources
			// A and B with extensions .out and .txt give "A (.out)|.out|B (.txt)|.txt".
			// FilterExtensions is indexed in step with SourceNames(), so it needs at least as many
			// entries. With no sources, currentGraphTitle keeps its old value.
			for (index = 0; index < SourceNames().Length; index++)
			{
				// The first pair is assigned rather than appended, so the text from any earlier
				// call is replaced.
				if (index == 0)
					currentGraphTitle = string.Format("{0} ({1})|{1}", SourceNames()[index], FilterExtensions[index]);
				else
					currentGraphTitle += string.Format("|{0} ({1})|{1}", SourceNames()[index], FilterExtensions[index]);
			}

			this.lblScatterType.Text = Localizer2.GetLocalizedString("5102");
			this.lblScatter.Text = Localizer2.GetLocalizedString("5103");

			this.lblCalibration.Text = Localizer2.GetLocalizedString("4978") + AppConstants.ColonSeparator();
			this.label22.Text = Localizer2.GetLocalizedString("5116");
			this.ntpData.Text = Localizer2.GetLocalizedString("6738");
			this.ntpObjective.Text = Localizer2.GetLocalizedString("5117");
			this.ntpError.Text = Localizer2.GetLocalizedString("182");
			this.ntpStorage.Text = Localizer2.GetLocalizedString("2785");
			this.ntpEdit.Text = Localizer2.GetLocalizedString("599");
			this.ntpEvents.Text = Localizer2.GetLocalizedString("5104");
			this.ntpPattern.Text = Localizer2.GetLocalizedString("5118");
			this.ntpScatter.Text = Localizer2.GetLocalizedString("5119");
			this.ntpDuration.Text = Localizer2.GetLocalizedString("4301");
			this.deriveTab.Text = Localizer2.GetLocalizedString("8455");
			this.dataTab.Text = Localizer2.GetLocalizedString("5121");
			this.idfTab2.Text = Localizer2.GetLocalizedString("4894");

			this.deltaUnitsLabel.Text = Localizer2.GetLocalizedString("904") + AppConstants.ColonSeparator();
			this.CommandSrtcRun.Properties.Text = Localizer2.GetLocalizedString("215");
			// The tooltip inserts the scatter tab caption into a localized format, so
			// ntpScatter.Text must already be set, which happens above.
			this.CommandSrtcRun.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.CommandSrtcRun.Properties.Text) + string.Format(Localizer2.GetLocalizedString("9612"), this.ntpScatter.Text);

			this.CommandEventsRefresh.Properties.Text = Localizer2.GetLocalizedString("215");

			this.CommandDataImport.Properties.Text = Localizer2.GetLocalizedString("218");
			this.CommandDataImport.Properties.TooltipText = TaskDialog.FormatTooltip(Localizer2.GetLocalizedString("4746"));

			this.CommandDataExport.Properties.Text = Localizer2.GetLocalizedString("1163");
			this.CommandDataExport.Properties.TooltipText = TaskDialog.FormatTooltip(Localizer2.GetLocalizedString("4748"));

			this.CommandDataClear.Properties.Text = Localizer2.GetLocalizedString("244");
			this.CommandDataClear.Properties.TooltipText = TaskDialog.FormatTooltip(Localizer2.GetLocalizedString("4747"));

			this.CommandDataRefresh.Properties.Text = Localizer2.GetLocalizedString("599");
			this.CommandDataRefresh.Properties.TooltipText = TaskDialog.FormatTooltip(Localizer2.GetLocalizedString("4750"));

			// These two tab captions are title-cased only for French and Spanish, so this must
			// follow the assignments that set them.
			if (Localizer2.GetLanguage() == Localizer2.Languages.French || Localizer2.GetLanguage() == Localizer2.Languages.Spanish)
			{
				this.ntpError.Text = AppHelpers.TitleCaseWords(this.ntpError.Text);
				this.ntpEdit.Text = AppHelpers.TitleCaseWords(this.ntpEdit.Text);
			}

			this.CommandOpen.Properties.Text = Localizer2.GetLocalizedString("1619");
			// Tooltips follow one pattern: a bold title, two line breaks, then a description,
			// passed through FormatTooltip. Where the title is the command's own text, that text
			// must be assigned first.
			this.CommandOpen.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", this.CommandOpen.Properties.Text) + Localizer2.GetLocalizedString("5138"));

			this.CommandSave.Properties.Text = Localizer2.GetLocalizedString("2242");
			this.CommandSave.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", this.CommandSave.Properties.Text) + Localizer2.GetLocalizedString("5139"));

			this.CommandClose.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("5142")) + Localizer2.GetLocalizedString("5143"));
			this.CommandClose.Properties.Text = Localizer2.GetLocalizedString("218");

			this.CommandCopy.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2589")) + Localizer2.GetLocalizedString("5144"));
			this.CommandCopy.Properties.Text = Localizer2.GetLocalizedString("1163");

			this.CommandPaste.Properties.Text = Localizer2.GetLocalizedString("37");
			this.CommandPaste.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", this.CommandPaste.Properties.Text) + Localizer2.GetLocalizedString("8439"));
			this.CommandPrint.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("5145")) + Localizer2.GetLocalizedString("5146"));
			this.CommandPrint.Properties.Text = Localizer2.GetLocalizedString("451");
			this.CommandExport.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("5147")) + Localizer2.GetLocalizedString("5148"));
			this.CommandExport.Properties.Text = Localizer2.GetLocalizedString("993");
			this.CommandRefresh.Properties.Text = Localizer2.GetLocalizedString("35");
			this.CommandRefresh.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", this.CommandRefresh.Properties.Text) + Localizer2.GetLocalizedString("5149"));
			// In French the refresh caption is cut to its first four characters plus a period, so
			// a ten-letter word becomes four letters and ".".
			if (Localizer2.GetLanguage() == Localizer2.Languages.French)
			{
				this.CommandRefresh.Properties.Text = this.CommandRefresh.Properties.Text.Substring(0, 4) + ".";
			}

			this.CommandZoomIn.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2278")) + Localizer2.GetLocalizedString("2279"));
			this.CommandZoomIn.Properties.Text = Localizer2.GetLocalizedString("2280");
			this.CommandZoomOut.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2281")) + Localizer2.GetLocalizedString("2282"));
			this.CommandZoomOut.Properties.Text = Localizer2.GetLocalizedString("312");
			this.CommandZoomReset.Properties.Text = Localizer2.GetLocalizedString("84");
			this.CommandZoomReset.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("5150")) + Localizer2.GetLocalizedString("5151"));

			this.CommandNew.Properties.Text = Localizer2.GetLocalizedString("2052");
			this.CommandNew.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("5152")) + Localizer2.GetLocalizedString("5153"));

			this.CommandPan.Properties.Text = Localizer2.GetLocalizedString("2268");
			this.CommandPan.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", this.CommandPan.Properties.Text) + Localizer2.GetLocalizedString("5154"));

			this.CommandSelect.Properties.Text = Localizer2.GetLocalizedString("2716");
			this.CommandSelect.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", this.CommandSelect.Properties.Text) + Localizer2.GetLocalizedString("5155"));

			this.PropertiesCommand.Properties.Text = Localizer2.GetLocalizedString("2500");
			this.PropertiesCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", SectionLabelA()) + SectionLabelB());

			this.CommandOptions.Properties.Text = Localizer2.GetLocalizedString("5156");

			this.CommandHelp.Properties.Text = Localizer2.GetLocalizedString("5157");

			this.AutoRefreshCommand.Properties.Text = Localizer2.GetLocalizedString("5158");

			this.CommandAddFunction.Properties.Text = UnitsHeader();

			this.CommandRemoveFunction.Properties.Text = Localizer2.GetLocalizedString("5159");

			// The move-down caption is built from the remove-function caption. In English "X"
			// becomes "Xs...", and in other languages it becomes "X...".
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
				CommandMoveDown.Properties.Text = this.CommandRemoveFunction.Properties.Text + "s";
			else
				CommandMoveDown.Properties.Text = this.CommandRemoveFunction.Properties.Text;
			this.CommandMoveDown.Properties.Text += "...";

			this.CommandMoveUp.Properties.Text = Localizer2.GetLocalizedString("8458") + "...";

			this.CommandShowAll.Properties.Text = Localizer2.GetLocalizedString("2295");

			this.CommandEnableAll.Properties.Text = Localizer2.GetLocalizedString("5161");

			this.CommandDisableAll.Properties.Text = Localizer2.GetLocalizedString("9671");

			this.CommandHideAll.Properties.Text = Localizer2.GetLocalizedString("9278");

			this.CommandRename.Properties.Text = Localizer2.GetLocalizedString("8594") + "...";

			this.AutoScrollCommand.Properties.Text = Localizer2.GetLocalizedString("5163");

			this.CommandFilter.Properties.Text = Localizer2.GetLocalizedString("13");

			this.CommandPlay.Properties.Text = Localizer2.GetLocalizedString("8132") + "...";

			this.CommandSort.Properties.Text = Localizer2.GetLocalizedString("2308");

			this.CommandGroup.Properties.Text = Localizer2.GetLocalizedString("35");

			this.CommandUngroup.Properties.Text = Localizer2.GetLocalizedString("1397");

			this.CommandLock.Properties.Text = Localizer2.GetLocalizedString("1398");

			this.CommandUnlock.Properties.Text = Localizer2.GetLocalizedString("2716") + "...";

			this.titleLabel.Text = Localizer2.GetLocalizedString("5166");

			this.CommandImport.Properties.Text = Localizer2.GetLocalizedString("2483");
			this.CommandExportData.Properties.Text = Localizer2.GetLocalizedString("8927");

			this.CommandPause.Properties.Text = Localizer2.GetLocalizedString("5168");

			this.CommandStop.Properties.Text = Localizer2.GetLocalizedString("5169");

			this.CommandRewind.Properties.Text = Localizer2.GetLocalizedString("5170");

			this.CommandForward.Properties.Text = Localizer2.GetLocalizedString("9182");

			this.CommandCalibrate.Properties.Text = Localizer2.GetLocalizedString("5091");

			this.CommandAnalyze.Properties.Text = Localizer2.GetLocalizedString("5092");

			this.CommandCompare.Properties.Text = Localizer2.GetLocalizedString("4978");

			this.CommandRestore.Properties.Text = Localizer2.GetLocalizedString("8375");

			this.CommandReport.Properties.Text = Localizer2.GetLocalizedString("5171");

			this.CommandArchive.Properties.Text = Localizer2.GetLocalizedString("5172");

			this.CommandValidate.Properties.Text = Localizer2.GetLocalizedString("8928");

			this.CommandFavoriteNew.Properties.Text = Localizer2.GetLocalizedString("4698");

			this.CommandFavoriteOpen.Properties.Text = Localizer2.GetLocalizedString("5199");

			this.CommandFavoriteSave.Properties.Text = Localizer2.GetLocalizedString("5200");

			this.CommandFavoriteDelete.Properties.Text = Localizer2.GetLocalizedString("5201");

			this.CommandFavoriteRename.Properties.Text = Localizer2.GetLocalizedString("5202");

			this.CommandFavoriteCopy.Properties.Text = Localizer2.GetLocalizedString("5203");

			this.CommandFavoriteMove.Properties.Text = Localizer2.GetLocalizedString("5204");

			// text is reused for several captions and is title-cased only in English.
			string text = Localizer2.GetLocalizedString("5206");
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
				text = AppHelpers.TitleCaseWords(text);
			this.CommandFavoriteHelp.Properties.Text = text;

			this.CommandFavoriteGroup.Properties.Text = Localizer2.GetLocalizedString("8929");

			this.CommandFavoriteUngroup.Properties.Text = Localizer2.GetLocalizedString("202");

			text = Localizer2.GetLocalizedString("5322");
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
				text = AppHelpers.TitleCaseWords(text);
			this.CommandFavoriteReset.Properties.Text = text;

			this.CommandFavoriteApply.Properties.Text = Localizer2.GetLocalizedString("8930");

			this.CommandFavoriteCancel.Properties.Text = Localizer2.GetLocalizedString("8340");

			this.CommandFavoriteDefault.Properties.Text = Localizer2.GetLocalizedString("8931");

			this.listPanel.SetHeaderText(Localizer2.GetLocalizedString("5141"));

			this.lblScatter.Text = Localizer2.GetLocalizedString("8932");

			this.lblScatterType.Text = Localizer2.GetLocalizedString("1158") + AppConstants.ColonSeparator();

			// Selection survives repopulation: the index is read before clearing, falls back to 0
			// when nothing is selected (-1), and is restored after the six items are added.
			index = this.cmbScatterType.GetSelectedIndex();
			if (index < 0)
				index = 0;
			this.cmbScatterType.itemList.Clear();
			string itemText = Localizer2.GetLocalizedString("8933");
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
				itemText = AppHelpers.TitleCaseWords(itemText);
			this.cmbScatterType.itemList.Add(itemText);
			itemText = Localizer2.GetLocalizedString("8934");
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
				itemText = AppHelpers.TitleCaseWords(itemText);
			this.cmbScatterType.itemList.Add(itemText);
			this.cmbScatterType.itemList.Add(Localizer2.GetLocalizedString("8935"));
			this.cmbScatterType.itemList.Add(Localizer2.GetLocalizedString("8936"));
			this.cmbScatterType.itemList.Add(Localizer2.GetLocalizedString("8937"));
			this.cmbScatterType.itemList.Add(Localizer2.GetLocalizedString("8938"));
			this.cmbScatterType.SetSelectedIndex(index);

			// The suffix is the word spacing followed by "(...)". It is appended to a base
			// caption, so "Base" with a suffix "S" gives "Base (S)" when the spacing is a space.
			string suffixFormat = AppConstants.WordSpacing() + "({0})";
			this.CommandFavoriteExport.Properties.Text = Localizer2.GetLocalizedString("8939");
			this.CommandFavoriteImport.Properties.Text = Localizer2.GetLocalizedString("202");
			string caption = Localizer2.GetLocalizedString("5100");
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
				caption = AppHelpers.TitleCaseWords(caption);
			this.CommandFavoriteShare.Properties.Text = caption;
			// The lock caption reuses the share caption as its base and adds its own suffix.
			this.CommandFavoriteLock.Properties.Text = caption + string.Format(suffixFormat, Localizer2.GetLocalizedString("8940"));
			caption = Localizer2.GetLocalizedString("5099");
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
				caption = AppHelpers.TitleCaseWords(caption);
			// These three captions share one title-cased base and differ only in their bracketed
			// suffix.
			this.CommandFavoriteUnlock.Properties.Text = caption + string.Format(suffixFormat, Localizer2.GetLocalizedString("8941"));
			this.CommandFavoriteSort.Properties.Text = caption + string.Format(suffixFormat, Localizer2.GetLocalizedString("8942"));
			this.CommandFavoriteFilter.Properties.Text = caption + string.Format(suffixFormat, Localizer2.GetLocalizedString("8943"));

			this.lblDelta.Text = Localizer2.GetLocalizedString("8344") + AppConstants.ColonSeparator();

			// The same keep-selection pattern as the scatter-type combo applies here, with three
			// items. The third item is the second plus "(%)".
			index = this.cmbDelta.GetSelectedIndex();
			if (index < 0)
				index = 0;
			this.cmbDelta.itemList.Clear();
			string deltaText = Localizer2.GetLocalizedString("9183");
			this.cmbDelta.itemList.Add(deltaText);
			deltaText = Localizer2.GetLocalizedString("6625");
			this.cmbDelta.itemList.Add(deltaText);
			// deltaText still holds the second item's text here, so the third item repeats it with
			// the percent suffix.
			deltaText = deltaText + AppConstants.WordSpacing() + "(%)";
			this.cmbDelta.itemList.Add(deltaText);
			this.cmbDelta.SetSelectedIndex(index);

			// Places the controls left to right with 6-pixel gaps, using the current bounds. For
			// example, if lblScatter ends at x=100 and cmbScatter is 120 wide, cmbScatter goes to
			// 106 and lblScatterType to 232.
			index = this.lblScatter.Bounds.Right + 6;
			this.cmbScatter.Location = new Point(index, this.cmbScatter.Location.Y);
			index = index + this.cmbScatter.Width + 6;

			this.lblScatterType.Location = new Point(index, this.lblScatterType.Location.Y);
			index = this.lblScatterType.Bounds.Right + 6;

			// The combos take cmbScatter's Y and the label takes lblScatter's Y, so combos line up
			// with combos and labels with labels.
			this.cmbScatterType.Location = new Point(index, this.cmbScatter.Location.Y);
			index = this.cmbScatterType.Bounds.Right + 6;

			this.deltaUnitsLabel.Location = new Point(index, this.lblScatter.Location.Y);
			this.groupList.Location = new Point(this.deltaUnitsLabel.Bounds.Right + 6, this.cmbScatter.Location.Y);

			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
			{
				this.CommandCompare.Properties.Text = AppHelpers.TitleCaseWords(this.CommandCompare.Properties.Text);
				this.CommandValidate.Properties.Text = AppHelpers.TitleCaseWords(this.CommandValidate.Properties.Text);
			}

			// The main form is taken from AppContext when AttachMainForm has not set it. Menu
			// fonts are copied only if one is found.
			if (this.mainForm == null)
				this.mainForm = AppContext.MainForm;

			if (this.mainForm != null)
			{
				this.CommandOpen.Properties.MenuOptions.Font = this.mainForm.Font;
				this.CommandPrint.Properties.MenuOptions.Font = this.mainForm.Font;
				this.CommandSrtcRun.Properties.MenuOptions.Font = this.mainForm.Font;
				this.CommandFavoriteOpen.Properties.MenuOptions.Font = this.mainForm.Font;
				this.CommandFavoriteExport.Properties.MenuOptions.Font = this.mainForm.Font;
				this.CommandFavoriteGroup.Properties.MenuOptions.Font = this.mainForm.Font;
			}

			// Estimates the main toolbar width from the 13 command captions in the current
			// language, starting at 21. With every caption 32 px wide or less, this gives 21 + 13
			// × 40 = 541, and the threshold becomes 541 + 126 = 667.
			index = 21;
			NCommand[] widthCommands = new NCommand[] { this.CommandOpen, this.CommandSave, this.CommandClose, this.CommandCopy, this.CommandPaste, this.CommandPrint, this.CommandExport, this.CommandRefresh, this.CommandZoomReset, this.CommandNew, this.CommandPan, this.CommandSelect, this.PropertiesCommand };
			for (int i = 0; i < widthCommands.Length; i++)
			{
				float textWidth = AppHelpers.MeasureTextWidth(widthCommands[i].Properties.Text, this.toolbarMain.Font);
				// Wider captions add their width plus 12, truncated to an int. For example, 50.7
				// adds 62. Narrower captions add a flat 40.
				if (textWidth > 32f)
					index += (int)(textWidth + 12f);
				else
					index += 40;
			}
			this.narrowWidthThreshold = index + 26 + 12 + 88;

			if (reloadFiles)
			{
				FileType fileType;
				bool changed = false;
				if (this.mainForm != null && this.mainForm.GetContext() != null && this.mainForm.GetContext().Files != null)
				{
					// Each output file in the context is loaded again through TryLoadFile. Its
					// IsScenario flag is saved first because the out parameter replaces fileType
					// with the newly loaded object. Only non-scenario files are re-added to the
					// tree.
					for (int i = 0; i < this.mainForm.GetContext().Files.Count; i++)
					{
						fileType = this.mainForm.GetContext().Files[i];
						if (fileType.IsOutput)
						{
							bool isScenario = fileType.IsScenario;
							if (this.mainForm.GetContext().TryLoadFile(fileType.FilePath, true, false, out fileType))
							{
								fileType.IsScenario = isScenario;

								if (!fileType.IsScenario)
								{
									this.AddFileNode(this.fileTree, fileType, true);
									changed = true;
								}
							}
						}
					}
				}

				// Each top-level node's Tag is cast to FileType. For non-output files, every
				// rainfall function gets the DefaultFileLabel type, and the node is re-added if
				// any did.
				foreach (TreeNode treeNode in this.fileTree.Nodes)
				{
					fileType = (FileType)treeNode.Tag;
					if (!fileType.IsOutput && fileType.Fns != null)
					{
						bool hasRainfall = false;
						for (int i = 0; i < fileType.Fns.Count; i++)
						{
							if (fileType.Fns[i].IsRainfall)
							{
								fileType.Fns[i].Type = DefaultFileLabel();
								hasRainfall = true;
							}
						}
						if (hasRainfall)
						{
							this.AddFileNode(this.fileTree, fileType, true);
							changed = true;
						}
					}
				}
				// The view is rebuilt only when at least one node was re-added above.
				if (changed)
					this.RefreshView(true);

				this.profileSelector.UpdateFavorite(Localizer2.GetLocalizedString("5165"), Localizer2.GetLocalizedString("473"));

				// Each child panel applies its own localized text. This happens only when files
				// are reloaded.
				this.data.ApplyLabelText();
				this.objFn.RefreshLabels();
				this.errFn.ApplyLocalizedText();
				this.storageFn.RefreshLabelLayout();
				this.editControl.ApplyLocalizedText();
				this.patternCreator.ApplyLocalizedText();
				this.EventsManager.RefreshCaptions();
				this.exceedancePlot.ApplyLocalizedText();
				this.treatmentPanel.RefreshLabels();
				this.derivePanel.RefreshLabels();
				this.idfTab.UpdateResources();

				// The first two group items are renamed only if they exist, so a short list does
				// not throw.
				if (this.groupList.Items.Count > 0)
					this.groupList.Items[0].Text = global::EventsManager.AllGroupsLabel();
				if (this.groupList.Items.Count > 1)
					this.groupList.Items[1].Text = global::EventsManager.GroupedByLabel();

				// Calling the tab-changed handler with null arguments refreshes the current tab's
				// state, so that handler must accept null sender and args.
				this.tabControl_SelectedTabChanged(null, null);
			}

			// Font scaling, panel layout and mnemonic underlines run after all text changes so
			// they use the final captions.
			FormMain.ScaleControlFonts(this);
			this.LayoutPanels();
			AppHelpers.AddMnemonicUnderlines(this.CommandOpen);
		}
		catch { }
		finally
		{
			// This runs even when a step above throws. The empty catch ends the try block early
			// without reporting, but layout is still resumed, visibility restored and the chart
			// language applied.
			this.toolbarMain.ResumeLayout();
			this.toolbarLeft.ResumeLayout();
			this.toolbarRight.ResumeLayout();
			this.lineControl.Visible = wasVisible;
			this.headerPanel.ResumeLayout();
			// All three charts get the current language's resources on every call, whatever
			// happened in the try block.
			GigaChart.ApplyPesgoLanguage(this.Graph);
			GigaChart.ApplyPesgoLanguage(this.graphScatter);
			GigaChart.ApplyPesgoLanguage(this.SecondaryChart);
		}
	}

	/// <summary>
	/// Update resources for Gigasoft chart.
	/// </summary>
	/// <param name="chart"></param>
	internal static void ApplyPesgoLanguage(Pesgo chart)
	{
		try
		{
			// Picks a resource DLL name and number for each language. English and any unlisted
			// language make the same call. Any exception is ignored and the chart is left as it
			// was.
			switch (Localizer2.GetLanguage())
			{
				default:
					chart.PeFunction.ChangeResoureces("PEGRPG.DLL", 0, true, true);
					break;
				case Localizer2.Languages.English:
					chart.PeFunction.ChangeResoureces("PEGRPG.DLL", 0, true, true);
					break;
				case Localizer2.Languages.French:
					chart.PeFunction.ChangeResoureces("PEGRC32D_FR.dll", 32, true, true);
					break;
				case Localizer2.Languages.Spanish:
					chart.PeFunction.ChangeResoureces("PEGRC32D_ES.dll", 32, true, true);
					break;
				case Localizer2.Languages.Chinese:
					chart.PeFunction.ChangeResoureces("PE936D.dll", 936, true, true);
					break;
				case Localizer2.Languages.Korean:
					chart.PeFunction.ChangeResoureces("PEGRC32D.dll", 936, true, true);
					break;
			}
		}
		catch { }
	}

	#region Hydrograph mouse and key methods
	/// <summary>
	/// <see cref="Control.MouseDown"/> handler. Records the x position of the click so the MouseUp
	/// handler can distinguish a plain click (or a small jitter) from a drag.
	/// </summary>
	private void SecondaryChart_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		// Stores the press position in the chart's pixel coordinates for the release check in
		// MouseUp.
		this.dividerX = e.X;
	}

	/// <summary>
	/// <see cref="Control.MouseUp"/> handler. Updates the command states and, for left clicks, refreshes
	/// the exceedance plot when the mouse has moved more than 3 pixels since the button was pressed.
	/// </summary>
	private void SecondaryChart_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
	{
		// Command states update on every button release, whichever button was used.
		this.UpdateCommandStates();
		if (e.Button == MouseButtons.Left)
		{
			// The plot renders only when the release is more than 3 px from the press. Pressed at
			// 100, a release at 104 renders, while 103 or 97 does not.
			if (e.X > this.dividerX + 3 || e.X < this.dividerX - 3)
			{
				this.exceedancePlot.RenderPlot();
			}
		}
	}

	/// <summary>
	/// Handler for <see cref="Pesgo.PeGraphAnnotHotSpot"/>. Resets the zoom window back colour.
	/// </summary>
	private void Graph_PeGraphAnnotHotSpot(object sender, GraphAnnotHotSpotEventArgs e)
	{
		// Uses the same palette colour that ApplyPaletteColors gives the zoom window.
		this.Graph.PePlot.ZoomWindow.BackColor = NUIManager.Palette.Control;
	}

	/// <summary>
	/// Scroll handler. Updates the data treatment plot when scrolling from the data treatment tab,
	/// otherwise updates the active tab, then refreshes the graph.
	/// </summary>
	private void Graph_PeHorzScroll(object sender, Gigasoft.ProEssentials.EventArg.ScrollEventArgs e)
	{
		// On the data treatment tab only the treatment plot updates. Other tabs recompute through
		// UpdateActiveTab without forcing event grid refresh, and the cached graph image is always dropped.
		if (this.tabControl.SelectedTab == this.dataTab)
		{
			this.treatmentPanel.RefreshChart(null);
		}
		else
		{
			this.UpdateActiveTab(false, false);
		}
		this.Graph.ImageDirty = true;
	}
	#endregion

	/// <summary>
	/// Occurs when a key is released.
	/// </summary>
	private void fileTree_KeyUp(object sender, KeyEventArgs e)
	{
		// Only nodes at Level 3 (root nodes are Level 0) react. Space toggles that node's
		// selection and then returns focus to the tree.
		if (this.fileTree.SelectedNode != null && this.fileTree.SelectedNode.Level == 3)
		{
			TreeNode treeNode = this.fileTree.SelectedNode;
			if (e.KeyCode == Keys.Space)
			{
				this.ToggleNodeSelection(treeNode);
				this.fileTree.Focus();
			}
		}
	}

	/// <summary>
	/// Method that updates the graphs.
	/// </summary>
	/// <param name="refreshEvents">Refreshes the event grid when the events tab is selected.</param>
	/// <param name="skipRedraw">Skips redrawing the graph.</param>
	private void UpdateActiveTab(bool refreshEvents, bool skipRedraw)
	{
		try
		{
			// The finally block always resets the cursor. There is no catch, so exceptions reach
			// the caller.
			AppHelpers.ShowWaitCursor();
			bool rangeChanged;
			// May set timeRange to null and reports whether a redraw is needed, either because the
			// range left the axis window or because events are selected.
			GigaChart.ClampDateRange(this.Graph, ref this.timeRange, out rangeChanged);

			// Only the selected tab's content is recomputed. The events grid refreshes only when
			// refreshEvents is true.
			if (this.tabControl.SelectedTab == this.ntpObjective)
			{
				this.RefreshObjectiveFunction();
			}
			else if (this.tabControl.SelectedTab == this.ntpStorage)
			{
				this.RefreshStorageFunction();
			}
			else if (this.tabControl.SelectedTab == this.ntpError)
			{
				this.RefreshErrorFunction();
			}
			else if (this.tabControl.SelectedTab == this.dataTab)
			{
				this.treatmentPanel.ReloadSelectedSeries();
			}
			else if (this.tabControl.SelectedTab == this.ntpEvents && refreshEvents)
			{
				this.EventsManager.RefreshEventGrid();
			}

			if (!skipRedraw)
			{
				// '|' binds tighter than '||', so GetIsDeriveEnabled() is always called. A redraw
				// needs a tab other than storage and a derive, range or ForceRedraw reason.
				if (this.tabControl.SelectedTab != this.ntpStorage && (this.GetIsDeriveEnabled() | rangeChanged || this.ForceRedraw))
				{
					// While the left button is held, as during a scroll drag, Stop then Start
					// restarts the countdown. Drawing then waits until updates stop for a full
					// interval.
					if (MouseButtons == MouseButtons.Left)
					{
						this.chartStatus = GigaChart.ChartStatus.Loaded;
						this.delayTimer.Stop();
						this.delayTimer.Start();
					}
					else
						this.Redraw(false);
				}
			}
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Draws the graph after the timer finishes. This is done so the graph is not drawn if the
	/// mouse is moving.
	/// </summary>
	private void delayTimer_Tick(object sender, EventArgs e)
	{
		// Disabling the timer makes each start produce a single tick.
		this.delayTimer.Enabled = false;

		// Scatter draws only when the scatter graph is visible and a renderer exists. The IDF tab
		// draws nothing, and tabs not named here fall through to Redraw.
		if (this.IsScatterTabSelected())
		{
			if (this.graphScatter.Visible && this.Renderer != null)
				this.Renderer.DrawChart(false, false);
		}
		else if (this.tabControl.SelectedTab == this.dataTab)
		{
			treatmentPanel.RefreshChart(null);
		}
		else if (this.IsDurationTabSelected())
		{
			this.exceedancePlot.RenderPlot();
		}
		else if (!this.IsIdfTabSelected())
		{
			this.Redraw(false);
		}

		// If the status is Loading at tick time, the active tab is updated again. This can restart
		// the timer if the left button is still down.
		if (this.chartStatus == ChartStatus.Loading)
		{
			if (this.tabControl.SelectedTab == this.dataTab)
			{
				treatmentPanel.RefreshChart(null);
			}
			else
			{
				this.UpdateActiveTab(false, false);
			}
		}
	}


	/// <summary>
	/// Clears the selected time range when it no longer falls within the visible Gigasoft chart x-axis window.
	/// The flag is also set when events are shown and selected.
	/// </summary>
	internal static void ClampDateRange(Pesgo chart, ref TimeRange range, out bool changed)
	{
		// changed stays false unless the range is cleared or events are selected. A null range
		// skips straight to the events check.
		changed = false;
		if (range != null)
		{
			DateTime rangeStart;
			DateTime rangeEnd;
			// A range whose start is later than its end is compared with its ends swapped, and the
			// stored range itself is not altered.
			if (range.StartTime > range.EndTime)
			{
				rangeStart = range.EndTime;
				rangeEnd = range.StartTime;
			}
			else
			{
				rangeStart = range.StartTime;
				rangeEnd = range.EndTime;
			}
			DateTime axisMin;
			DateTime axisMax;
			// The window comes from the manual X limits when not zoomed and from the zoom limits
			// otherwise. Both are OLE Automation dates converted with FromOADate.
			if (!chart.PeGrid.Zoom.Mode)
			{
				axisMin = DateTime.FromOADate(chart.PeGrid.Configure.ManualMinX);
				axisMax = DateTime.FromOADate(chart.PeGrid.Configure.ManualMaxX);
			}
			else
			{
				axisMin = DateTime.FromOADate(chart.PeGrid.Zoom.MinX);
				axisMax = DateTime.FromOADate(chart.PeGrid.Zoom.MaxX);
			}
			// The range is cleared only when it shares no time with the window. Against a window
			// of days 10–20, a range of 18–25 is kept and 21–25 is cleared. IsValid is set on the
			// object before the reference is nulled, so other holders of the object also see it as
			// invalid.
			if (rangeEnd < axisMin || rangeStart > axisMax)
			{
				range.IsValid = false;
				range = null;
				changed = true;
			}
		}

		// This checks the main form's chart from AppContext, not the chart parameter, so
		// AppContext.MainForm must be set.
		GigaChart graph = AppContext.MainForm.Graph;
		if (graph.HasEvents && graph.EventsManager.selectedEvents.Count > 0)
			changed = true;
	}

	/// <summary>
	/// Form main pointer.
	/// </summary>
	/// <param name="formMain"></param>
	public void AttachMainForm(FormMain formMain)
	{
		// The same form is passed on to the objective, error and events components, so call this
		// before they need it.
		this.mainForm = formMain;
		this.objFn.AttachToMainForm(formMain);
		this.errFn.BindMainForm(formMain, true);
		this.EventsManager.AttachMainForm(formMain);
	}

	/// <summary>
	/// Copies all time series into the extra series list.
	/// </summary>
	public void ResetSelectedSeries()
	{
		// The extra list is cleared and refilled in the current order of timeSeriesTypes. An empty
		// source leaves it empty.
		this.ExtraSeries.Clear();
		foreach (TimeSeriesType timeSeriesType in this.timeSeriesTypes)
		{
			this.ExtraSeries.Add(timeSeriesType);
		}
	}

	/// <summary>
	/// Marks all extra series as selected.
	/// </summary>
	public void SelectAllSeries()
	{
		// Sets the flag on every extra series. Nothing happens when the list is empty.
		for (int i = 0; i < this.ExtraSeries.Count; i++)
		{
			this.ExtraSeries[i].IsSelected = true;
		}
	}

	/// <summary>
	/// Remove all data in the graph.
	/// </summary>
	private void ClearChartData()
	{
		// Clears the three function displays, then the function list, scroll flag and series list.
		this.objFn.ClearDisplay();
		this.errFn.ClearDisplay();
		this.storageFn.ClearResults();
		this.functionTypes.Clear();
		this.ScrollFlag = false;
		this.timeSeriesTypes.Clear();
	}

	/// <summary>
	/// Selects the colors to use based on whether the program is in light or dark mode.
	/// </summary>
	public void ApplyPaletteColors()
	{
		// The event colour follows the palette's control colour, except that pure white (alpha
		// ignored) is replaced with RGB 216, 231, 252.
		this.EventColor = NUIManager.Palette.Control;
		if (this.EventColor.R == 255 && this.EventColor.G == 255 && this.EventColor.B == 255)
			this.EventColor = Color.FromArgb(216, 231, 252);

		this.Graph.PePlot.ZoomWindow.GradientEnd = NUIManager.Palette.ControlDark;
		this.Graph.PePlot.ZoomWindow.GradientStart = NUIManager.Palette.ControlLight;
		this.Graph.PePlot.ZoomWindow.ForeColor = NUIManager.Palette.ControlText;

		this.Graph.PePlot.ZoomWindow.BackColor = NUIManager.Palette.Control;
		// The graph repaints with the new zoom-window colours before the edit and derive panels
		// are themed.
		this.Graph.Refresh();
		this.editControl.ApplyTheme();
		this.derivePanel.ApplyTheme();

		this.BackColor = NUIManager.Palette.ControlDark;
		// Reads PanelColor from mainForm, so AttachMainForm or RefreshChartUi must have set it
		// first.
		this.fileTree.BackColor = this.mainForm.PanelColor;
		this.profileSelector.GetManager().ApplyPalette();
		this.fileTree.ForeColor = NUIManager.Palette.ControlText;
		this.listSeparator.SetLineColor(NUIManager.Palette.ControlBorder);

		// Reloading everything comes last so it uses the colours set above.
		this.ReloadAll();
	}

	/// <summary>
	/// Pull the graph properties from the applications settings file.
	/// </summary>
	private void LoadGraphSettings()
	{
		try
		{
			// Defaults load first. Playback set to Show turns playing on, and any other value
			// turns it off.
			FormGraphProperties.LoadDefaults(this.graphSettings);
			this.isPlaying = this.graphSettings.Properties.Playback == FormGraphProperties.HideShowType.Show;

			// Each registry read supplies a default used when the value is absent.
			this.PropertiesCommand.Checked = AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, ShowScenariosSetting, false);

			this.ForceRedraw = AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, ShowObjectiveSetting, false);
			this.SetHideFunctionPanel(AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, ShowFnPanelSetting, true));
			this.HasEvents = AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, ShowEventAnnotationsSetting, true);
			// This toggles rather than sets, so it turns the error flag on only if it starts off.
			if (AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, ShowErrorAnnotationSetting, false))
				this.ToggleErrorFlag();

			// The command's check mark mirrors HasEvents and must follow the read above.
			this.EventsManager.ShowChartCommand.Checked = this.HasEvents;

			bool showTitle = AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, ShowEventTitleSetting, true);
			this.EventsManager.ClearTitleCommand.Checked = showTitle;
			this.AutoRefreshCommand.Checked = AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, AutoRefreshSetting, false);
			// These two flags are read from the file-name and file-date keys, and the Report and
			// Archive check marks mirror them.
			this.IsRefreshing = AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, ShowFileNameKey, false);
			this.IsPaused = AppHelpers.ReadRegistryBool(GraphSection, GeneralGroup, ShowFileDateKey, false);
			this.CommandArchive.Checked = this.IsPaused;
			this.CommandReport.Checked = this.IsRefreshing;
			// Auto-scroll always starts off, whatever was saved.
			this.AutoScrollEnabled = false;
			int editTabIndex = AppHelpers.ReadRegistryInt(GraphSection, GeneralGroup, EditTabName, 0);
			this.editControl.SelectGalleryItem(editTabIndex);

			// An unknown, misspelled or null style name makes Enum.Parse throw, and the catch
			// falls back to the same default as the registry default.
			string styleName = AppHelpers.ReadRegistryString(GraphSection, GeneralGroup, DefaultLineStyleSetting, "MediumThinSolid");
			try
			{
				this.graphSettings.DefaultLineType = (LineType)Enum.Parse(typeof(LineType), styleName);
			}
			catch
			{
				this.graphSettings.DefaultLineType = LineType.MediumThinSolid;
			}
			styleName = AppHelpers.ReadRegistryString(GraphSection, GeneralGroup, DefaultPointStyleSetting, "DotSolid");
			try
			{
				this.graphSettings.DefaultPointType = (PointType)Enum.Parse(typeof(PointType), styleName);
			}
			catch
			{
				this.graphSettings.DefaultPointType = PointType.DotSolid;
			}
			// Storage limits load last. Any exception in the outer try shows an error dialog and
			// skips every read after the one that failed.
			this.storageFn.LoadSavedLimits();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Adds all tab pages in their fixed order and selects the second one.
	/// </summary>
	private void PopulateTabPages()
	{
		// Clearing first avoids duplicates when this is called again. Twelve pages are added in
		// this order, and index 1, the objective tab, is selected and recorded as the active tab.
		this.tabControl.TabPages.Clear();
		this.tabControl.TabPages.Add(this.ntpData);
		this.tabControl.TabPages.Add(this.ntpObjective);
		this.tabControl.TabPages.Add(this.ntpError);
		this.tabControl.TabPages.Add(this.ntpStorage);
		this.tabControl.TabPages.Add(this.ntpPattern);
		this.tabControl.TabPages.Add(this.ntpEdit);
		this.tabControl.TabPages.Add(this.deriveTab);
		this.tabControl.TabPages.Add(this.dataTab);
		this.tabControl.TabPages.Add(this.ntpEvents);
		this.tabControl.TabPages.Add(this.ntpScatter);
		this.tabControl.TabPages.Add(this.ntpDuration);
		this.tabControl.TabPages.Add(this.idfTab2);
		this.tabControl.SelectedIndex = 1;
		this.activeTab = this.tabControl.SelectedTab;
	}
}
