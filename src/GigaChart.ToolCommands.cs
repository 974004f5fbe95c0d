/*
 * Handles the chart window's toolbar and menu commands: copying tab text or tables to the
 * clipboard, enabling commands to match the selected tab and data, importing saved graph
 * favorites, opening tool, property and file popups, and saving the selected time series file.
 * Most command handlers do their work inside a try block that reports failures through
 * AppHelpers.ShowErrorDialog, then call UpdateCommandStates so the toolbar matches the new state.
 * Popups are built on demand with mainForm.CreatePopup and placed under the toolbar button that
 * opened them. The tabControl selection drives which actions are allowed. SaveFile pauses the
 * refresh timer for its whole run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;
using Utility = PCSWMM.Utility;

public partial class GigaChart : UserControl, ITabHost, IListHost, IFavoriteStore
{
	/// <summary>
	/// Sets the bottom title of the given chart to the file name, its last write time, or both.
	/// Which parts appear depends on the IsRefreshing and IsPaused flags.
	/// </summary>
	private void UpdateFileTitles(string filePath, Pesgo chart)
	{
		if(chart == null)
		{
			return;
		}
		// The zoom window is hidden even when the path is empty or the file is missing.
		chart.PePlot.ZoomWindow.Show=(false);
		if(!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
		{
			// With neither flag set, the method returns before the clear below, so the existing
			// bottom title is left as it was.
			if(!IsPaused && !IsRefreshing)
			{
				return;
			}
			chart.PeString.MultiBottomTitles.Clear();
			FileInfo fileInfo=new FileInfo(filePath);
			string title="";
			string editTime=Localizer2.GetLocalizedString("5173") + fileInfo.LastWriteTime.ToString();
			filePath=Path.GetFileName(filePath);
			// The double bar splits the title into a file-name side and an edit-time side.
			// Refreshing and paused shows "name||time"; only refreshing shows "name||"; only
			// paused shows "||time".
			if(IsRefreshing && IsPaused)
			{
				title=string.Format("{0}||{1}", filePath, editTime);
			}
			else
			{
				if(IsRefreshing)
				{
					title=string.Format("{0}||", filePath);
				}
				else
				{
					title=string.Format("||{0}", editTime);
				}
			}
			chart.PeString.MultiBottomTitles[0] = title;
		}
	}

	/// <summary>
	/// Copies the objective text to the clipboard, but only while the objective tab is selected. On
	/// any other tab the clipboard is still cleared.
	/// </summary>
	private void CommandCalibrate_Click(object sender, CommandEventArgs e)
	{
		try
		{
			Clipboard.Clear();
			if(tabControl.SelectedTab == ntpObjective && !string.IsNullOrEmpty(GetObjectiveText()))
			{
				Clipboard.SetText(GetObjectiveText());
			}
			UpdateCommandStates();
		}
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// On the error tab this copies the error text; on the scatter tab it asks the renderer to copy
	/// its trendline text.
	/// </summary>
	private void CommandAnalyze_Click(object sender, CommandEventArgs e)
	{
		try
		{
			Clipboard.Clear();
			if(tabControl.SelectedTab == ntpError)
			{
				if(!string.IsNullOrEmpty(GetErrorText()))
				{
					Clipboard.SetText(GetErrorText());
				}
			}
			else
			{
				if(IsScatterTabSelected() && Renderer != null)
				{
					Renderer.CopyTrendlineText();
				}
			}
			UpdateCommandStates();
		}
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Copy action for three tabs: the events tab copies the events text, the scatter tab copies
	/// the events grid, and the IDF tab copies its table.
	/// </summary>
	private void CommandCompare_Click(object sender, CommandEventArgs e)
	{
		try
		{
			Clipboard.Clear();
			if(tabControl.SelectedTab == ntpEvents)
			{
				if(!string.IsNullOrEmpty(GetEventsText()))
				{
					Clipboard.SetText(GetEventsText());
				}
			}
			else
			{
				if(IsScatterTabSelected())
				{
					CopyEventsToClipboard();
				}
				else
				{
					if(IsIdfTabSelected())
					{
						idfTab.CopyTable();
					}
				}
			}
			UpdateCommandStates();
		}
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Builds tab-separated text from dgvEvents, with the calibration label on top, then a header
	/// row, then one line per row. For example, label "L", headers A and B, and one row (1, null)
	/// give "L\r\n\r\nA\tB\r\n1\tN/A". An empty grid leaves the clipboard untouched.
	/// </summary>
	private void CopyEventsToClipboard()
	{
		if(dgvEvents.Columns.Count > 0 && dgvEvents.Rows.Count > 0)
		{
			string tab="";	
			string end = "";

			string text=lblCalibration.Text + "\r\n";

			for (int i=0; i < dgvEvents.Columns.Count; ++i)
			{
				tab=dgvEvents.Columns[i].HeaderText;
				if(i == 0)
				{
					// Starting the header with a line break, after the label's own, leaves a blank
					// line between the label and the headers.
					text = text + "\r\n" + tab;
				}
				else 
				{
					text = text + "\t" + tab;
				}
			} 
			for (int i=0; i < dgvEvents.Rows.Count; ++i)
			{
				tab = "";

				for (var j=0; j < dgvEvents.Columns.Count; ++j)
				{
					// Empty cells are written as "N/A" so each row keeps one field per column.
					if(dgvEvents.Rows[i].Cells[j].Value == null)
					{
						end = "N/A";
					}
					else
					{
						end=dgvEvents.Rows[i].Cells[j].Value.ToString();
					}
					if(j == 0)
					{
						// tab is reset to start a new line at the first column, then one row's
						// text is appended to the output.
						tab = "\r\n" + end;
					}
					else
					{
						tab = tab + "\t" + end;
					}
				}
				text += tab;
			}
			Clipboard.SetText(text);
		}
	}

	/// <summary>
	/// Sets each command's enabled state just before the dropdown opens. The three copy commands
	/// start disabled and are enabled only when the current tab has something to copy.
	/// </summary>
	private void CommandPrint_Popup(object sender, CommandEventArgs e)
	{
		CommandCalibrate.Enabled=false;
		CommandAnalyze.Enabled=false;
		CommandCompare.Enabled=false;
		bool hasData=HasPlottableData();
		if(IsScatterTabSelected())
		{
			CommandCalibrate.Enabled=false;
			CommandAnalyze.Enabled=(hasData && Renderer != null ? Renderer.HasTrendlineText() : false);
			CommandCompare.Enabled=(hasData && Renderer != null ? Renderer.HasEvents() : false);
		}
		else
		{
			// Off the scatter tab only one copy command is enabled, chosen in this order:
			// objective text, then error text, then events text.
			if(!string.IsNullOrEmpty(GetObjectiveText()))
			{
				CommandCalibrate.Enabled=true;
			}
			else
			{
				if(!string.IsNullOrEmpty(GetErrorText()))
				{
					CommandAnalyze.Enabled=true;
				}
				else
				{
					if(!string.IsNullOrEmpty(GetEventsText()))
					{
						CommandCompare.Enabled=true;
					}
				}
			}
			// The IDF tab always enables the table copy, even if another copy command was enabled
			// above.
			if(IsIdfTabSelected())
			{
				CommandCompare.Enabled=true;
			}
		}
		CommandPause.Enabled=hasData;
		CommandStop.Enabled=hasData;
		CommandRewind.Enabled=hasData;
		CommandForward.Enabled=hasData;
		CommandRestore.Enabled=(tabControl.SelectedTab == dataTab ? treatmentPanel.HasActiveData() : false);
		CommandValidate.Enabled=(IsScatterTabSelected() && Renderer != null ? Renderer.HasSelection() : false);
		// CommandReport and CommandArchive share one value: both are disabled only while idfTab2
		// is selected.
		CommandReport.Enabled=(CommandArchive.Enabled=!(tabControl.SelectedTab == idfTab2));
		return;
	}

	/// <summary>
	/// CommandZoomOut steps forward through the zoom history. UpdateCommandStates enables it
	/// through HasNextZoom.
	/// </summary>
	private void CommandZoomOut_Click(object sender, CommandEventArgs e)
	{
		ZoomForward();
		UpdateCommandStates();
	}

	/// <summary>
	/// CommandZoomIn steps back through the zoom history and is enabled through HasPreviousZoom.
	/// </summary>
	private void CommandZoomIn_Click(object sender, CommandEventArgs e)
	{
		ZoomBack();
		UpdateCommandStates();
	}

	/// <summary>
	/// Lets the user pick graph favorites from a .chi settings file and merge them into the main
	/// form's favorites, asking before each name that already exists.
	/// </summary>
	public void ImportChiFile()
	{
		OpenFileDialog openFileDialog=new OpenFileDialog();
		try
		{
			openFileDialog.Filter=Localizer2.GetLocalizedString("2094");
			openFileDialog.Title=Localizer2.GetLocalizedString("5174");
			openFileDialog.InitialDirectory=mainForm.GetSettings().GetFolder(40);
			if(openFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			Dictionary<string, GraphFavorite> imported=new Dictionary<string, GraphFavorite>(StringComparer.InvariantCultureIgnoreCase);
			string path=openFileDialog.FileName;
			// Whatever file is picked, its extension is changed to .chi. If no such file exists,
			// nothing is loaded and the "5175" message is shown below.
			path=Path.ChangeExtension(path, ".chi");
			if(File.Exists(path))
			{
				LoadGraphSettings(new IniFile(path), imported, false);
			}
			// The last-used folder (setting 40) is saved even when nothing was imported.
			mainForm.GetSettings().SetFolder(40, Path.GetDirectoryName(path));
			Dictionary<string, GraphFavorite> favorites=mainForm.GetFavorites();
			string message;
			if(imported != null && imported.Count != 0)
			{
				List<string> names=new List<string>();
				using(Dictionary<string, GraphFavorite>.KeyCollection.Enumerator enumerator=imported.Keys.GetEnumerator())
				{
					while(enumerator.MoveNext())
					{
						names.Add(enumerator.Current);
					}
				}
				FormImportSaved formImportSaved=new FormImportSaved(names, Path.GetFileName(path), Localizer2.GetLocalizedString("5176"), mainForm);
				if(formImportSaved.ShowDialog() == DialogResult.OK)
				{
					bool overwriteAll=false;
					bool skipAll=false;
					Utility.DlgResult dlgResult=Utility.DlgResult.No;
					int overwritten=0;
					int added=0;

					// Selected indices outside the name list are skipped.
					for (int selection=0; selection < formImportSaved.SelectedIndices.Count; selection++)
					{
						int index=formImportSaved.SelectedIndices[selection];
						if(index >= 0 && index < names.Count)
						{
							string name=names[index];
							GraphFavorite favorite;
							imported.TryGetValue(name, out favorite);
							if(favorite != null)
							{
								// Favorites at stage Value1 have each source's scenario name
								// resolved before they are stored.
								if(favorite.Stage == ProcessStage.Value1)
								{
									for (int i=0; i < favorite.Sources.Count; i++)
									{
										ResolveScenarioName(favorite.Sources[i]);
									}
								}
								if(favorites.ContainsKey(name))
								{
									// overwriteAll and skipAll carry an earlier "to all" answer
									// forward, so later conflicting names are not asked about
									// again. Once skipAll is set, conflicting names are dropped
									// silently, but new names are still added.
									if(overwriteAll)
									{
										favorites.Remove(name);
										favorites.Add(name, favorite);
										overwritten++;
									}
									else
									{
										if(!skipAll)
										{
											string question=Localizer2.GetLocalizedString("5177");
											// Yes2All sets overwriteAll and also overwrites this
											// name. No2All and No skip it. Any other result falls
											// through and overwrites.
											dlgResult=FormMessage.ShowTextWithKindCaption(string.Format(question, name), formImportSaved.Text, MessageButtons.YesNoAll, MessageBoxIcon.Question);
											if(dlgResult == Utility.DlgResult.Yes2All)
											{
												overwriteAll=true;
											}
											else
											{
												if(dlgResult == Utility.DlgResult.No2All)
												{
													skipAll=true;
													continue;
												}
												else
												{
													if(dlgResult == Utility.DlgResult.No)
													{
														continue;
													}
												}
											}
											favorites.Remove(name);
											favorites.Add(name, favorite);
											overwritten++;
										}
									}
								}
								else
								{
									favorites.Add(name, favorite);
									added++;
								}
							}
						}
					}
					// The favorite named in favoriteCombo is reloaded and the favorites are saved
					// only when at least one was added or replaced. The summary joins the added
					// and overwritten counts with a line break; for example, 2 added and 1
					// overwritten gives two lines.
					if(added > 0 || overwritten > 0)
					{
						string current=favoriteCombo.Text;
						LoadFavoriteByName(current);
						message="";
						if(added > 0)
						{
							message=string.Format(Localizer2.GetLocalizedString("5178"), added);
						}
						if(overwritten > 0)
						{
							if(message.Length == 0)
							{
								message=string.Format(Localizer2.GetLocalizedString("5179"), overwritten);
							}
							else
							{
								message=string.Concat(message, "\r\n", string.Format(Localizer2.GetLocalizedString("5179"), overwritten));
							}
						}
						FormMessage.ShowTextWithCaptionAndIcon(message, formImportSaved.Text, MessageBoxIcon.Asterisk);
						mainForm.SaveFavorites(false);
					}
				}
				formImportSaved.Dispose();
				formImportSaved=null;
				return;
			}
			message=string.Format(Localizer2.GetLocalizedString("5175"), Path.GetFileName(path));
			FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
			return;
		}
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			openFileDialog.Dispose();
		}
	}

	private void CommandZoomReset_Click(object sender, CommandEventArgs e)
	{
		UndoZoom2();
	}

	private void CommandPan_Click(object sender, CommandEventArgs e)
	{
		// Opens the tools popup only when the main form is set to the popup style. In menu style,
		// CommandPan's dropdown menu built by BuildToolsMenu is used.
		if(!mainForm.UseToolsPopup)
		{
			return;
		}
		ShowToolsPopup();
	}

	/// <summary>
	/// Shows FormTools in a popup under CommandPan, offset to the button's left edge and 2 pixels
	/// up.
	/// </summary>
	internal void ShowToolsPopup()
	{
		try
		{
			// Nothing opens if another popup cannot be activated yet, or if pending GIS table
			// edits fail to commit.
			if(!MyPopup.CanActivate())
			{
				return;
			}
			if(!mainForm.GIStable.CommitEdits())
			{
				return;
			}
			NPopup nPopup=mainForm.CreatePopup(this);
			FormTools formTools=new FormTools(mainForm);
			formTools.SetPopup(nPopup);
			nPopup.PlacementTarget=CommandPan.Parent;
			nPopup.PlacementInfo.Offset=new NPoint(CommandPan.VisualState.Bounds.Left, -2);
			nPopup.HostedControl=formTools;
			nPopup.Size=new NSize(formTools.Size.Width, formTools.Size.Height);
			// The list inside the popup is resized in the Displayed handler, once the popup has
			// been shown.
			nPopup.Displayed += new EventHandler(OnToolsPopupDisplayed);
			nPopup.Display();
			// lastClickTime records when this popup was opened.
			MyPopup.lastClickTime=DateTime.Now;
			formTools.Dispose();
			formTools=null;
			nPopup.Dispose();
			nPopup=null;
		}
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void OnToolsPopupDisplayed(object sender, EventArgs e)
	{
		FormTools formTools=((NPopup)sender).HostedControl as FormTools;
		if(formTools != null)
		{
			formTools.ResizeToolList();
		}
	}

	/// <summary>
	/// Rebuilds CommandPan's dropdown from scratch, so calling it again does not add duplicate
	/// entries.
	/// </summary>
	internal void BuildToolsMenu()
	{
		if(CommandPan != null && mainForm != null)
		{
			CommandPan.Commands.Clear();
			CommandPan.Properties.ShowArrowStyle=ShowArrowStyle.Always;
			CommandPan.Properties.MenuOptions.Font=mainForm.Font;
			if(mainForm.UseToolsPopup)
			{
				// In popup mode the dropdown is left empty; ShowToolsPopup supplies the content.
				CommandPan.Properties.DropDownBehavior=DropDownBehavior.PopupProperty;
				return;
			}
			CommandPan.Properties.DropDownBehavior=DropDownBehavior.MenuProperty;
			NCommand nCommand=new NCommand();
			nCommand.Properties.Text=Localizer2.GetLocalizedString("799");
			// For language 0 the first entry's caption is converted to title case.
			if((int)Localizer2.GetLanguage() == 0)
			{
				nCommand.Properties.Text=AppHelpers.TitleCaseWords(nCommand.Properties.Text);
			}
			nCommand.Properties.Tag=TToolsType.SelectOrphans;
			nCommand.Click += new CommandEventHandler(OnSaveAllClick);
			CommandPan.Commands.Add(nCommand);


			// One command is added per FormTools entry, tagged with its tool type. A group
			// separator goes before the first entry to set it apart from the leading item.
			for (int i=0; i < FormTools.GetEntries().Length; i++)
			{
				nCommand=new NCommand();
				nCommand.Properties.Text=FormTools.GetEntries()[i].Caption;
				nCommand.Properties.Tag=FormTools.GetEntries()[i].ToolType;
				nCommand.Click += new CommandEventHandler(OnToolCommandClicked);
				if(i == 0)
				{
					nCommand.Properties.BeginGroup=true;
				}
				CommandPan.Commands.Add(nCommand);
			}
			return;
		}
	}

	private void OnToolCommandClicked(object sender, CommandEventArgs e)
	{
		NCommand nCommand=(NCommand)sender;
		if(nCommand != null && nCommand.Properties.Tag != null)
		{
			// The tag is cast to GraphToolsTypes and sent to mainForm.Graph rather than to this
			// instance.
			GraphToolsTypes tag=(GraphToolsTypes)nCommand.Properties.Tag;
			mainForm.Graph.ShowGraphTool(tag);
		}
	}

	/// <summary>
	/// Most tool types just bring a function tab into view. RainfallDisaggregation,
	/// FrequencyAnalysis and CreateTS open dialogs instead, and unknown types are ignored.
	/// </summary>
	internal void ShowGraphTool(GraphToolsTypes toolType)
	{
		switch(toolType)
		{
			case GraphToolsTypes.EditTimeseries:
			{
				ShowTabPage(ntpEdit);
				return;
			}
			case GraphToolsTypes.EventAnalysis:
			{
				ShowTabPage(ntpEvents);
				return;
			}
			case GraphToolsTypes.TimePatternCreator:
			{
				ShowTabPage(ntpPattern);
				return;
			}
			case GraphToolsTypes.ScatterPlots:
			{
				ShowTabPage(ntpScatter);
				return;
			}
			case GraphToolsTypes.RainfallDisaggregation:
			{
				RunRainfallDisaggregation();
				return;
			}
			case GraphToolsTypes.Duration:
			{
				ShowTabPage(ntpDuration);
				return;
			}
			case GraphToolsTypes.FrequencyAnalysis:
			{
				ShowSeriesActionsDialog();
				return;
			}
			case GraphToolsTypes.ObjectiveFn:
			{
				ShowTabPage(ntpObjective);
				return;
			}
			case GraphToolsTypes.ErrorFn:
			{
				ShowTabPage(ntpError);
				return;
			}
			case GraphToolsTypes.StorageFn:
			{
				ShowTabPage(ntpStorage);
				return;
			}
			case GraphToolsTypes.Derive:
			{
				ShowTabPage(deriveTab);
				return;
			}
			case GraphToolsTypes.Audit:
			{
				ShowTabPage(dataTab);
				return;
			}
			case GraphToolsTypes.CreateTS:
			{
				mainForm.CreateTimeSeries();
				return;
			}
			case GraphToolsTypes.Data:
			{
				ShowTabPage(ntpData);
				return;
			}
			case GraphToolsTypes.IDF:
			{
				ShowTabPage(idfTab2);
				return;
			}
			default:
			{
				return;
			}
		}
	}

	/// <summary>
	/// Selects the given tab page and makes sure the functions panel is shown, flashing the tab's
	/// border to draw attention to it.
	/// </summary>
	private void ShowTabPage(NTabPage tabPage)
	{
		if(tabPage == null)
		{
			return;
		}
		try
		{
			// If the hide flag is set but pnlMain reaches more than 2 pixels past the functions
			// panel's top, the flag is cleared so it matches the layout.
			if(GetHideFunctionPanel() && pnlMain.Bounds.Bottom > functionsPanel.Location.Y + 2)
			{
				SetHideFunctionPanel(false);
			}
			bool wasHidden=GetHideFunctionPanel();
			tabControl.SelectedTab=tabPage;
			// If the flag is false after selection, it is set and the method returns. If selecting
			// the tab set the flag itself (it was false before), it also returns.
			if(!GetHideFunctionPanel())
			{
				SetHideFunctionPanel(true);
				return;
			}
			if(!wasHidden)
			{
				return;
			}
			// Only when the flag was already set before and after selection is the border flashed:
			// 4 cycles of 100 ms on and 100 ms off, blocking the UI thread for about 800 ms.
			for(int i=0; i < 4; i++)
			{
				tabPage.BorderStyle=BorderStyle.Fixed3D;
				tabControl.Refresh();
				Thread.Sleep(100);
				tabPage.BorderStyle=BorderStyle.None;
				tabControl.Refresh();
				Thread.Sleep(100);
			}
        }
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Opens the rainfall disaggregation dialog, which needs at least two rainfall locations with
	/// data.
	/// </summary>
	private void RunRainfallDisaggregation()
	{
		try
		{
			// The scatter or IDF tab is reset first, before the dialog runs.
			if(IsScatterTabSelected() || IsIdfTabSelected())
			{
				ResetSelectedTab();
			}
			Dictionary<string, TimeSeriesType> locations=GetRainfallLocations(true);
			// Zero locations and one location each get their own lead message, followed by the
			// same two explanation paragraphs.
			if(locations.Count <= 1)
			{
				string message=string.Empty;
				if(locations.Count == 0)
				{
					message=Localizer2.GetLocalizedString("5180") + "\r\n\r\n";
				}
				else
				{
					message=Localizer2.GetLocalizedString("5181") + "\r\n\r\n";
				}
				message=message + Localizer2.GetLocalizedString("5182") + "\r\n\r\n" + Localizer2.GetLocalizedString("5183");
				FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
				return;
			}
			FormDisaggregation formDisaggregation=new FormDisaggregation(mainForm, locations);
			formDisaggregation.ShowDialog();
			formDisaggregation.Dispose();
			// Node images are refreshed after the dialog closes, since the dialog may have changed
			// files.
			UpdateNodeImages();
        }
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Collects rainfall time series from all project files that do not support scenarios. Keys
	/// have the form "ID (file name)", for example "R1 (rain.dat)", and are compared
	/// case-insensitively; when keys repeat, the first location found is kept.
	/// </summary>
	internal Dictionary<string, TimeSeriesType> GetRainfallLocations(bool onlyWithData)
	{
		Dictionary<string, TimeSeriesType> result=new Dictionary<string, TimeSeriesType>(StringComparer.InvariantCultureIgnoreCase);
		for (int i=0; i < GetProjectModel().Files.Count; i++)
		{
			FileType file=GetProjectModel().Files[i];
			if(file != null && file.Fns != null && !file.SupportScenario)
			{
				for (int j=0; j < file.Fns.Count; j++)
				{
					FunctionType fn=file.Fns[j];
					if(fn.Locations != null && fn.Locations.Count != 0 && fn.IsRainfall)
					{
						for (int k=0; k < fn.Locations.Count; k++)
						{
							TimeSeriesType location=fn.Locations[k];
							// With onlyWithData, a location counts only if it has at least 3 time
							// values.
							if(!onlyWithData || location.Time != null && location.Time.Length >= 3)
							{
								string key=string.Concat(location.ID, " (", file.Name, ")");
								if(!result.ContainsKey(key))
								{
									result.Add(key, location);
								}
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Sets the enabled state of every toolbar command from the open project or model, the selected
	/// tab, the selected file and tree node, and the zoom history. It returns without changes when
	/// mainForm is null.
	/// </summary>
	internal void UpdateCommandStates()
	{
		if(mainForm == null)
		{
			return;
		}
		PropertiesCommand.Enabled=mainForm.IsProjectOpen() || mainForm.IsModelOpen();
		CommandClose.Enabled=true;
		CommandExport.Enabled=CanExport();
		CommandPrint.Enabled=HasPlottableData();
		CommandSave.Enabled=CommandPrint.Enabled;
		if(IsIdfTabSelected())
		{
			CommandRename.Enabled=false;
			CommandShowAll.Enabled=Graph.Visible;
		}
		else
		{
			CommandRename.Enabled=true;
			CommandShowAll.Enabled=functionTypes.Count > 0;
		}
		CommandZoomIn.Enabled=HasPreviousZoom();
		CommandZoomOut.Enabled=HasNextZoom();
		// Zoom reset follows the zoom mode of whichever chart the current tab shows: the secondary
		// chart for duration, graphScatter for scatter, otherwise Graph.
		if(IsDurationTabSelected())
		{
			CommandZoomReset.Enabled=SecondaryChart.PeGrid.Zoom.Mode;
		}
		else
		{
			if(IsScatterTabSelected())
			{
				CommandZoomReset.Enabled=graphScatter.PeGrid.Zoom.Mode;
			}
			else
			{
				CommandZoomReset.Enabled=Graph.PeGrid.Zoom.Mode;
			}
		}
		FileType fileType=GetSelectedFile();
		CommandHelp.Enabled=true;
		AutoRefreshCommand.Enabled=true;
		AutoScrollCommand.Enabled=true;
		CommandCopy.Enabled=true;
		CommandAddFunction.Properties.Text=UnitsHeader();
		if(fileType == null)
		{
			CommandAddFunction.Enabled=false;
		}
		else
		{
			CommandAddFunction.Enabled=true;
		}
		TreeNode selectedNode=fileTree.SelectedNode;
        CommandRemoveFunction.Enabled=selectedNode != null;
		CommandNew.Enabled=(fileTree.Nodes == null ? false : fileTree.Nodes.Count > 0);
		CommandMoveUp.Enabled=CommandNew.Enabled;
		// The filter command needs a selected level-2 tree node that has children.
		CommandFilter.Enabled=(selectedNode == null ? false : selectedNode.Level == 2 && selectedNode.Nodes.Count > 0);
		// It is disabled again when auto refresh is on and the selected file is the project's
		// output file.
		if(mainForm != null && mainForm.Project != null && fileType != null && IsAutoRefreshChecked() && AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, mainForm.Project.OutputPath))
		{
			CommandFilter.Enabled=false;
		}
		CommandSort.Enabled=(selectedNode == null ? false : selectedNode.Nodes.Count > 0);
		CommandLock.Enabled=selectedNode != null && CanMoveSelectedFile(false);
		CommandUngroup.Enabled=selectedNode != null && CanMoveSelectedFile(true);
		// UpdateScenarioCommandText is called on every update, and its result enables both
		// CommandGroup and CommandRefresh.
		CommandGroup.Enabled=(CommandRefresh.Enabled=UpdateScenarioCommandText());
		if(mainForm.GetModel() != null && mainForm.Project != null)
		{
			CommandHideAll.Enabled=this.EventsManager.EventCount() > 0;
			CommandEnableAll.Enabled=functionTypes.Count > 0;
		}
		else
		{
			CommandHideAll.Enabled=false;
			CommandEnableAll.Enabled=false;
		}
		CommandDisableAll.Enabled=mainForm.IsModelOpen();
	}

	private void CommandSave_Click(object sender, CommandEventArgs e)
	{
		ShowTemplateDialog();
	}

	/// <summary>
	/// The export command pastes clipboard text. Its enabled state comes from CanExport.
	/// </summary>
	private void CommandExport_Click(object sender, CommandEventArgs e)
	{
		try
		{
			PasteClipboardText();
		}
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void GraphPropertiesCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if(IsScatterTabSelected())
			{
				ShowScatterPopup();
			}
			else
			{
				ShowGraphProperties();
			}
		}
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Opens the graph properties popup under CommandSelect. It passes a stage chosen from the
	/// selected tab: scatter gives Value1, duration Value2, IDF Value3, and any other tab Value0.
	/// </summary>
	internal void ShowGraphProperties()
	{
		try
		{
			if(!MyPopup.CanActivate())
			{
				return;
			}
			ProcessStage stage=ProcessStage.Value0;
			if(IsScatterTabSelected())
			{
				stage=ProcessStage.Value1;
			}
			else
			{
				if(IsDurationTabSelected())
				{
					stage=ProcessStage.Value2;
				}
				else
				{
					if(IsIdfTabSelected())
					{
						stage=ProcessStage.Value3;
					}
				}
			}
			FormGraphProperties properties=new FormGraphProperties(this, stage, exceedancePlot.Visible);
			// Exceedance settings are copied in only for the duration stage while the exceedance
			// plot is visible.
			if(stage == ProcessStage.Value2 && exceedancePlot.Visible)
			{
				properties.SetExceedanceSettings(exceedancePlot.GetSettings());
			}
			NPopup nPopup=mainForm.CreatePopup(this);
			nPopup.PlacementTarget=CommandSelect.Parent;
			// The form holds a reference to its popup, and AcceptKey is None so a key press does
			// not accept the popup.
			properties.popup=nPopup;
			nPopup.PlacementInfo.Offset=new NPoint(CommandSelect.VisualState.Bounds.Left, -2);
			nPopup.HostedControl=properties;
			nPopup.Size=new NSize(properties.Size);
			nPopup.AcceptKey=Keys.None;
			nPopup.Displayed += new EventHandler(OnGraphPropertiesDisplayed);
			nPopup.Display();
			MyPopup.lastClickTime=DateTime.Now;
			properties.Dispose();
			properties=null;
			nPopup.Dispose();
			nPopup=null;
        }
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	private void OnGraphPropertiesDisplayed(object sender, EventArgs e)
	{
		NPopup nPopup=sender as NPopup;
		if(nPopup != null)
		{
			FormGraphProperties hostedControl=nPopup.HostedControl as FormGraphProperties;
			if(hostedControl != null)
			{
				hostedControl.OnDisplayed();
			}
		}
	}

	private void CommandCopy_Click(object sender, CommandEventArgs e)
	{
		ShowFileBackstage();
	}

	/// <summary>
	/// Builds a three-item file menu (save, export file, export data) in a gallery popup under
	/// CommandCopy. Enabled items are tagged 0, 1 and 2, and disabled items are tagged -1.
	/// </summary>
	internal void ShowFileBackstage()
	{
		try
		{
			FileType fileType=GetSelectedFile();
			string title="";
			string html="";
			string description="";
			bool canSave=false;
			bool isTemporary=IsTemporaryFile(fileType);
			// Saving is offered only for a non-temporary file that has a dirty audit file, or
			// unsaved changes in one of the two time series formats.
			if(fileType != null && !isTemporary)
			{
				if(fileType.AuditFile != null && fileType.AuditFile.isDirty)
				{
					canSave=true;
				}
				else
				{
					if(fileType.HasChanged && (fileType.Format == FileFormat.FileTimeseries || fileType.Format == FileFormat.FileTimeseriesData))
					{
						canSave=true;
					}
				}
			}
			NGalleryPanel galleryPanel=new NGalleryPanel();
			galleryPanel.Size=new Size(388, 160);
			galleryPanel.ItemSize=new NSize(288, 51);
			galleryPanel.ItemLayout=default(GalleryPanelLayout);
			galleryPanel.ShowFocusRect=false;
			galleryPanel.SelectionMode=default(GalleryPanelSelectionMode);
			galleryPanel.ShadowInfo.Draw = false;
			galleryPanel.StrokeInfo.Draw = false;
			int tag;
			// The file name is HTML-encoded because it is inserted into the item's HTML markup.
			string encodedName=HttpUtility.HtmlEncode(fileType?.Name);
			title=Localizer2.GetLocalizedString("177");
			description=Localizer2.GetLocalizedString("8441");
			if(fileType != null)
			{
				description=description + " " + encodedName;
			}
			if(canSave)
			{
				html=TaskDialog.EnabledItem(title, description);
				tag=0;
			}
			else
			{
				html=TaskDialog.DisabledItem(title, description);
				tag=-1;
			}
			Backstage.AddItem(galleryPanel, null, html, tag);
			title=AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("2389"));
			if(isTemporary)
			{
				description=Localizer2.GetLocalizedString("10423");
			}
			else
			{
				description=Localizer2.GetLocalizedString("10424");
			}
			if(fileType != null)
			{
				string fileLabel=encodedName;
				// For an open project, the project's output file and its external scenario file
				// are shown under fixed localized labels instead of their names.
				if(mainForm.IsProjectOpen() || mainForm.IsModelOpen())
				{
					if(mainForm.Project != null)
					{
						if(fileType.IsOutput && AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, mainForm.Project.OutputPath))
						{
							fileLabel=ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("8495"), false);
						}
						else
						{
							if(fileType.Format == FileFormat.FileScenario && AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, mainForm.Project.ExternalPath))
							{
								fileLabel=Localizer2.GetLocalizedString("8496");
							}
						}
					}
				}
				html=TaskDialog.EnabledItem(title, string.Format(description, fileLabel));
				tag=1;
			}
			else
			{
				html=TaskDialog.DisabledItem(title, string.Format(description, string.Empty));
				tag=-1;
			}
			Backstage.AddItem(galleryPanel, null, html, tag);
			title=Localizer2.GetLocalizedString("8443");
			description=Localizer2.GetLocalizedString("8444");
			if(functionTypes != null && functionTypes.Count > 0)
			{
				html=TaskDialog.EnabledItem(title, description);
				tag=2;
			}
			else
			{
				html=TaskDialog.DisabledItem(title, description);
				tag=-1;
			}
			Backstage.AddItem(galleryPanel, null, html, tag);
			galleryPanel.ItemClick += new NGalleryItemEventHandler(OnBackstageItemClicked);
			NPopup nPopup=mainForm.CreatePopup(this);
			nPopup.PlacementTarget=CommandCopy.Parent;
			// The popup is stored in the panel's Tag so OnBackstageItemClicked can close it before
			// running the chosen action.
			galleryPanel.Tag=nPopup;
			nPopup.PlacementInfo.Offset=new NPoint(CommandCopy.VisualState.Bounds.Left, -2);
			nPopup.HostedControl=galleryPanel;
			nPopup.Size=new NSize(galleryPanel.Size);
			nPopup.Display();
			galleryPanel.Dispose();
			galleryPanel=null;
			nPopup.Dispose();
			nPopup=null;
        }
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Runs the action for the clicked gallery item by its tag. Disabled items (-1) do nothing and
	/// leave the popup open.
	/// </summary>
	private void OnBackstageItemClicked(object sender, NGalleryItemEventArgs e)
	{
		try
		{
			NGalleryPanel galleryPanel=(NGalleryPanel)sender;
			int tag=(int)e.Item.Label.Tag;
			if(tag < 0)
			{
				return;
			}
			((NPopup)galleryPanel.Tag).Close();
			if(tag == 0)
			{
				SaveFile();
			}
			else
			{
				if(tag == 1)
				{
					ShowExportOptions();
				}
				else
				{
					if(tag == 2)
					{
						ExportData(true);
					}
				}
			}
        }
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
	}

	/// <summary>
	/// Saves the selected file. The refresh timer is stopped for the whole save and re-enabled in
	/// finally, so every early return also restarts it.
	/// </summary>
	private void SaveFile()
	{
		StopRefreshTimer();
		try
		{
			// While the attribute editor is editing, only its edits are saved and the file itself
			// is not touched.
			if(mainForm.GetAttributeEditor().IsEditing())
			{
				mainForm.GetAttributeEditor().SaveEdits();
				return;
			}
			FileType fileType=GetSelectedFile();
			if(fileType == null)
			{
				return;
			}
			// The audit file is saved first. If the data itself is unchanged, the save is
			// complete.
			if(fileType.AuditFile.isDirty)
			{
				fileType.AuditFile.Save();
				if(!fileType.HasChanged)
				{
					UpdateNodeImages();
					return;
				}
			}
			// FileTimeseries files are written synchronously through BinaryFileStore.
			// FileTimeseriesData files are written by a background worker. Any other format shows
			// the "5185" message.
			FileFormat format=fileType.Format;
			if(format != FileFormat.FileTimeseries)
			{
				if(format != FileFormat.FileTimeseriesData)
				{
					FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5185"), MessageBoxIcon.Hand);
					return;
				}
				IsFileReady(fileType);
				// A file with no path asks for one, starting from setting folder 25. A path
				// already used by another project file is rejected.
				if(string.IsNullOrEmpty(fileType.FilePath))
				{
					SaveFileDialog saveFileDialog=new SaveFileDialog();
					try
					{
						saveFileDialog.Filter=currentGraphTitle;
						saveFileDialog.AddExtension=true;
						saveFileDialog.InitialDirectory=mainForm.GetSettings().GetFolder(25);
						saveFileDialog.FileName=fileType.Name;
						if(saveFileDialog.ShowDialog() != DialogResult.OK)
						{
							return;
						}
						for (int i=0; i < GetProjectModel().Files.Count; i++)
						{
							if(AppHelpers.EqualsIgnoreCaseTrimmed(GetProjectModel().Files[i].FilePath, saveFileDialog.FileName))
							{
								FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("5184"), MessageBoxIcon.Hand);
								return;
							}
						}
						fileType.FilePath=saveFileDialog.FileName;
                    }
					finally
					{
						saveFileDialog.Dispose();
					}
					// When a root tree node is selected, its text is renamed to the new file name.
					if(fileTree.SelectedNode != null && fileTree.SelectedNode.Level == 0)
					{
						fileTree.SelectedNode.Text=Path.GetFileName(fileType.FilePath);
					}
				}
				BackgroundWorker backgroundWorker=new BackgroundWorker();
				backgroundWorker.DoWork += new DoWorkEventHandler(OnExportWorkerDoWork);
				backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnExportWorkerCompleted);
				// The worker gets the file as its argument and runs OnExportWorkerDoWork off the
				// UI thread. CommandCopy is disabled right after the worker starts.
				backgroundWorker.RunWorkerAsync(fileType);
				CommandCopy.Enabled=false;
			}
			else
			{
				if(BinaryFileStore.SaveFile(fileType))
				{
					// The changed flag is cleared only when the binary save reports success.
					fileType.HasChanged=false;
					UpdateNodeImages();
				}
			}
        }
		catch(Exception exception)
		{
			AppHelpers.ShowErrorDialog(exception, null);
		}
		finally
		{
			SetRefreshTimerEnabled(true);
		}
	}
}
