/*
 * Drives a project side panel made of a gallery of keyed items, each showing a label and a count,
 * and a command bar whose command set and image size depend on mode. PopulateGallery builds the
 * items from BuildGalleryEntries and stores each entry's key string in the label Tag.
 * FindGalleryItem, RemoveGalleryItem, AddGalleryItem and HandleItemClick all locate items by
 * comparing against that Tag. A click goes through HandleItemClick, which opens the editor for the
 * key and counts the key's items before and after, then passes both counts to UpdateItemState to
 * relabel or drop the item and update GIStable. The isCompactView flag is shared: PopulateGallery
 * sets it, BuildGalleryEntries filters on it, and UpdateItemState removes items only when it is
 * set.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

public partial class ProjectControl : UserControl, ITabHost
{
	/// <summary>
	/// Acts only when the popup hosts a ScenarioManager, which gets focus and starts its file
	/// check; any other hosted control is ignored.
	/// </summary>
	private void OnPopupOpened(object sender, EventArgs e)
	{
		// The cast to NPopup throws if another sender type raises the event, while the as-cast
		// simply yields null for other hosted controls.
		ScenarioManager scenarioManager = ((NPopup)sender).HostedControl as ScenarioManager;
		if (scenarioManager != null)
		{
			scenarioManager.Focus();
			scenarioManager.StartFileCheck();
		}
	}

	/// <summary>
	/// The finally block restores the commands even when SaveProject throws, but only if this call
	/// disabled at least one of them. A successful save leaves Save disabled through
	/// SetCommandsEnabled(!saved). saved starts true, so an exception thrown by SaveProject also
	/// leaves Save disabled.
	/// </summary>
	private void currentCommand_Click(object sender, CommandEventArgs e)
	{
		bool disabled = false;
		bool saved = true;
		try
		{
			disabled = this.DisableCommandsTemporarily();
			saved = this.mainForm.SaveProject();
		}
		finally
		{
			if (disabled)
			{
				this.SetCommandsEnabled(!saved);
			}
		}
	}

	public void SetGalleryMode(bool showRadar)
	{
		// The radar panel and the gallery are mutually exclusive; exactly one of them is visible.
		this.pnlRadarProject.Visible = showRadar;
		this.GalleryPanel.Visible = !showRadar;
	}

	public void ClearGallery()
	{
		this.GalleryPanel.Items.Clear();
	}

	/// <summary>
	/// Records the Tag in lastSelectedKey even when it is null or empty, then converts it with
	/// GetItemCode. It returns -1 for a null item, for an empty key, and for the toggle item, whose
	/// Tag is a bool that the as-cast turns into null.
	/// </summary>
	private int GetItemKeyIndex(NGalleryItem item)
	{
		string text = null;
		if (item != null)
		{
			text = (item.Label.Tag as string);
		}
		this.lastSelectedKey = text;
		if (string.IsNullOrEmpty(text))
		{
			return -1;
		}
		return this.GetItemCode(text);
	}

	/// <summary>
	/// Linear search that returns the first item whose Tag equals key, or null. The toggle item's
	/// bool Tag reads as null here, so it can only match a null key.
	/// </summary>
	internal NGalleryItem FindGalleryItem(string key)
	{
		NGalleryItem result = null;
		for (int i = 0; i < this.GalleryPanel.Items.Count; i++)
		{
			if (this.GalleryPanel.Items[i].Label.Tag as string == key)
			{
				result = this.GalleryPanel.Items[i];
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Rebuilds the command bar only when its first command differs from the first command of the
	/// set wanted for the current mode, so repeated calls keep the existing commands. When
	/// radarDataManager has a shape file, the set is options, current, data and GridToggle;
	/// otherwise it is scenario, current, pack and Menu. Layout is suspended around the changes.
	/// </summary>
	private void ApplyLargeCommandSet()
	{
		this.commandHost.SuspendLayout();
		if (this.mainForm.radarDataManager != null && this.mainForm.radarDataManager.HasShapeFile())
		{
			// Checking index 0 is enough because the two sets start with different commands.
			if (this.commandBar.Commands.Count == 0 || this.commandBar.Commands[0] != this.optionsCommand)
			{
				this.commandBar.Commands.Clear();
				ListBoxExtensions.AddCommands(this.commandBar.Commands, new NCommand[]
				{
					this.optionsCommand,
					this.currentCommand,
					this.dataCommand,
					this.GridToggleCommand
				});
			}
		}
		else if (this.commandBar.Commands.Count == 0 || this.commandBar.Commands[0] != this.scenarioCommand)
		{
			this.commandBar.Commands.Clear();
			ListBoxExtensions.AddCommands(this.commandBar.Commands, new NCommand[]
			{
				this.scenarioCommand,
				this.currentCommand,
				this.packCommand,
				this.MenuCommand
			});
		}
		ControlExtensions.ApplyLargeImageSize(this.commandBar);
		for (int i = 0; i < this.commandBar.Commands.Count; i++)
		{
			// Every command in the bar gets the Tile style, whichever set was chosen.
			this.commandBar.Commands[i].Properties.Style = CommandStyle.Tile;
		}
		// Images are assigned to all seven commands, including those outside the current set, so a
		// later switch of sets already shows the large images.
		this.scenarioCommand.Properties.ImageInfo.Image = Resources._32_scenario;
		this.packCommand.Properties.ImageInfo.Image = Resources._32_package;
		this.currentCommand.Properties.ImageInfo.Image = Resources._32_save;
		this.MenuCommand.Properties.ImageInfo.Image = Resources._32_run;
		this.optionsCommand.Properties.ImageInfo.Image = Resources._32_options;
		this.dataCommand.Properties.ImageInfo.Image = Resources.date32;
		this.GridToggleCommand.Properties.ImageInfo.Image = Resources.download32;
		this.commandHost.ResumeLayout();
	}

	/// <summary>
	/// Uses the same set selection as ApplyLargeCommandSet, but with a fixed 16x16 image size, the
	/// ImageAndText style and the small resources. Keep the two command lists identical when
	/// editing either method.
	/// </summary>
	private void ApplySmallCommandSet()
	{
		this.commandHost.SuspendLayout();
		if (this.mainForm.radarDataManager != null && this.mainForm.radarDataManager.HasShapeFile())
		{
			if (this.commandBar.Commands.Count == 0 || this.commandBar.Commands[0] != this.optionsCommand)
			{
				this.commandBar.Commands.Clear();
				ListBoxExtensions.AddCommands(this.commandBar.Commands, new NCommand[]
				{
					this.optionsCommand,
					this.currentCommand,
					this.dataCommand,
					this.GridToggleCommand
				});
			}
		}
		else if (this.commandBar.Commands.Count == 0 || this.commandBar.Commands[0] != this.scenarioCommand)
		{
			this.commandBar.Commands.Clear();
			ListBoxExtensions.AddCommands(this.commandBar.Commands, new NCommand[]
			{
				this.scenarioCommand,
				this.currentCommand,
				this.packCommand,
				this.MenuCommand
			});
		}
		this.commandBar.ImageSize = new Size(16, 16);
		for (int i = 0; i < this.commandBar.Commands.Count; i++)
		{
			this.commandBar.Commands[i].Properties.Style = CommandStyle.ImageAndText;
		}
		this.scenarioCommand.Properties.ImageInfo.Image = Resources._16_scenario;
		this.packCommand.Properties.ImageInfo.Image = Resources._16_package;
		this.currentCommand.Properties.ImageInfo.Image = Resources._16_save;
		this.MenuCommand.Properties.ImageInfo.Image = Resources._16_run;
		this.optionsCommand.Properties.ImageInfo.Image = Resources._16_options;
		this.dataCommand.Properties.ImageInfo.Image = Resources.date16;
		this.GridToggleCommand.Properties.ImageInfo.Image = Resources.download16;
		this.commandHost.ResumeLayout();
	}

	/// <summary>
	/// Opens the editor tied to the clicked item's key. For keys that track a count, it reads that
	/// count before and after the editor so UpdateItemState can react to a change between zero and
	/// non-zero. Nothing happens while mainForm.IsBusy is set or when item is null, and any
	/// exception is shown in an error dialog.
	/// </summary>
	internal void HandleItemClick(NGalleryItem item)
	{
		string key = null;
		// Callback handed to ShowControlRulesForm and ShowSimpleControlsDialog. When listCode maps
		// to a gallery key through GetKeyForCode, it clicks that item again, and in every case it
		// refreshes the radar panel.
		Action<int, int> onCompleted = delegate(int previousCode, int listCode)
		{
			// listCode must be positive and the gallery non-empty. Example: listCode 22 maps to
			// KeyRainGages, so the item tagged KeyRainGages is re-run and its form opens.
			if (this.GalleryPanel.Items.Count > 0 && listCode > 0)
			{
				NGalleryItem target = null;
				for (int i = 0; i < this.GalleryPanel.Items.Count; i++)
				{
					string left = this.GalleryPanel.Items[i].Label.Tag as string;
					if (ProjectControl.GetKeyForCode(listCode) == left)
					{
						target = this.GalleryPanel.Items[i];
						break;
					}
				}
				if (target != null)
				{
					// Re-enters HandleItemClick, which takes fresh before and after counts for the
					// target item.
					this.HandleItemClick(target);
				}
			}
			this.RefreshRadarPanel();
		};
		// Both stay 0 for keys that open a form without counting, such as ShowOptionsEditor,
		// ShowClimatologyForm and ShowControlRulesForm. UpdateItemState then sees no change and
		// only refreshes the view.
		int before = 0;
		int after = 0;
		try
		{
			if (!this.mainForm.IsBusy)
			{
				if (item != null)
				{
					key = (item.Label.Tag as string);
					this.lastSelectedKey = key;
					// If GetProject() is null or the key is empty, control falls to the
					// IsEpanetEngine branch instead.
					if (this.mainForm.GetProject() != null && !string.IsNullOrEmpty(key))
					{
						if (key == ProjectControl.KeyNone)
						{
							this.mainForm.gclass27_0.ShowOptionsEditor(-1, false);
						}
						else if (key == ProjectControl.KeyReset)
						{
							this.mainForm.gclass27_0.ShowClimatologyForm();
						}
						else if (key == ProjectControl.FileExtension)
						{
							// Each counting branch reads the same Lists index that
							// BuildGalleryEntries and GetItemCode pair with this key (2 here), so
							// a change to one of these tables must be made in all three.
							before = this.mainForm.GetProject().Lists[2].Count;
							this.mainForm.gclass27_0.ShowRaingageForm(string.Empty);
							after = this.mainForm.GetProject().Lists[2].Count;
						}
						else if (key == ProjectControl.FileNameColumn)
						{
							before = this.mainForm.GetProject().Lists[28].Count;
							this.mainForm.gclass27_0.ShowAquiferForm(string.Empty);
							after = this.mainForm.GetProject().Lists[28].Count;
						}
						else if (key == ProjectControl.DateColumn)
						{
							before = this.mainForm.GetProject().Lists[31].Count;
							this.mainForm.gclass27_0.ShowSnowPackForm(string.Empty);
							after = this.mainForm.GetProject().Lists[31].Count;
						}
						else if (key == ProjectControl.KeyJunctions)
						{
							before = this.mainForm.GetProject().Lists[25].Count;
							this.mainForm.gclass27_0.ShowHydrographForm(string.Empty, 0);
							after = this.mainForm.GetProject().Lists[25].Count;
						}
						else if (key == ProjectControl.DurationColumn)
						{
							before = this.mainForm.GetProject().Lists[32].Count;
							this.mainForm.gclass27_0.ShowLidForm(string.Empty);
							after = this.mainForm.GetProject().Lists[32].Count;
						}
						else if (key == ProjectControl.KeyStorage)
						{
							before = this.mainForm.GetProject().Lists[24].Count;
							this.mainForm.gclass27_0.ShowTransectForm(string.Empty);
							after = this.mainForm.GetProject().Lists[24].Count;
						}
						else if (key == ProjectControl.ExportFileFilter)
						{
							before = this.mainForm.GetProject().Lists[35].Count;
							this.mainForm.gclass27_0.ShowStreetForm(string.Empty);
							after = this.mainForm.GetProject().Lists[35].Count;
						}
						else if (key == ProjectControl.ExportFolderLabel)
						{
							before = this.mainForm.GetProject().Lists[36].Count;
							this.mainForm.gclass27_0.ShowInletForm(string.Empty);
							after = this.mainForm.GetProject().Lists[36].Count;
						}
						else if (key == ProjectControl.DataFolderPath)
						{
							this.mainForm.gclass27_0.ShowControlRulesForm(onCompleted);
						}
						else if (key == ProjectControl.KeyPatterns)
						{
							before = this.mainForm.GetProject().Lists[26].Count;
							this.mainForm.gclass27_0.ShowPollutantForm(string.Empty);
							after = this.mainForm.GetProject().Lists[26].Count;
						}
						else if (key == ProjectControl.EndDateLabel)
						{
							before = this.mainForm.GetProject().Lists[27].Count;
							this.mainForm.gclass27_0.ShowLanduseForm(string.Empty);
							after = this.mainForm.GetProject().Lists[27].Count;
						}
						else if (key == ProjectControl.KeyCalibration)
						{
							// Curve keys are counted with CountCurveEntries rather than one list,
							// which matches the code 14 filter in BuildGalleryEntries.
							before = this.mainForm.GetProject().CountCurveEntries();
							this.mainForm.gclass27_0.ShowCurveForm();
							after = this.mainForm.GetProject().CountCurveEntries();
						}
						else if (key == ProjectControl.KeyRainGages)
						{
							before = this.mainForm.GetProject().Lists[22].Count;
							this.mainForm.gclass27_0.ShowTimeSeriesForm(string.Empty);
							after = this.mainForm.GetProject().Lists[22].Count;
						}
						else if (key == ProjectControl.KeyMapBackdrop)
						{
							before = this.mainForm.GetProject().Lists[23].Count;
							this.mainForm.gclass27_0.ShowPatternForm(string.Empty);
							after = this.mainForm.GetProject().Lists[23].Count;
						}
						// Runs for every key in this branch, including keys with no count, where
						// it only refreshes the view.
						this.UpdateItemState(item, key, before, after);
					}
					else if (this.mainForm.IsEpanetEngine())
					{
						// CountItems returns 0 for keys it does not track, so those keys never
						// change the gallery.
						before = this.CountItems(key);
						this.RunItemAction(key, onCompleted);
						after = this.CountItems(key);
						this.UpdateItemState(item, key, before, after);
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Maps a key from the IsEpanetEngine gallery to its editor. Each branch makes one call and
	/// returns, and an unmatched key does nothing. Only KeySimpleControls and DataFolderPath
	/// receive onCompleted.
	/// </summary>
	private void RunItemAction(string key, Action<int, int> onCompleted)
	{
		if (key == ProjectControl.KeyDefault)
		{
			this.mainForm.gclass27_0.EditProjectTitle();
			return;
		}
		if (key == ProjectControl.KeyNone)
		{
			this.mainForm.gclass27_0.ShowOptionsEditor(-1, false);
			return;
		}
		if (key == ProjectControl.KeySimpleControls)
		{
			this.mainForm.GetEpanetProject().ShowSimpleControlsDialog(onCompleted);
			return;
		}
		if (key == ProjectControl.DataFolderPath)
		{
			this.mainForm.gclass27_0.ShowControlRulesForm(onCompleted);
			return;
		}
		if (key == ProjectControl.KeyCalibration)
		{
			this.mainForm.gclass27_0.ShowCurveForm();
			return;
		}
		if (key == ProjectControl.KeyLegend)
		{
			this.mainForm.gclass27_0.ShowPatternForm(string.Empty);
			return;
		}
		if (key == ProjectControl.KeyAdvanced)
		{
			this.mainForm.gclass27_0.ShowDemandsForm(string.Empty);
		}
	}

	/// <summary>
	/// Returns the count behind a key in the GetEpanetProject model. Every key not listed here
	/// gives 0, including KeyDefault, KeyNone and KeyAdvanced.
	/// </summary>
	private int CountItems(string key)
	{
		int result = 0;
		if (key == ProjectControl.KeyCalibration)
		{
			result = this.mainForm.GetEpanetProject().Lists[7].Count;
		}
		else if (key == ProjectControl.KeyLegend)
		{
			result = this.mainForm.GetEpanetProject().Lists[6].Count;
		}
		else if (key == ProjectControl.KeySimpleControls)
		{
			result = this.mainForm.GetEpanetProject().SimpleControls.Count;
		}
		else if (key == ProjectControl.DataFolderPath)
		{
			result = this.mainForm.GetEpanetProject().ControlRules.Count;
		}
		return result;
	}

	/// <summary>
	/// Reacts only when a count crosses zero, that is, when the two counts differ and one of them
	/// is 0. Example: before 3 and after 0 removes the item in compact view or greys its label
	/// otherwise. Before 0 and after 2 redraws the label in normal colour. A change such as 3 to 5
	/// alters nothing here, but the main view is still refreshed.
	/// </summary>
	private void UpdateItemState(NGalleryItem item, string key, int before, int after)
	{
		if (item == null)
		{
			return;
		}
		if ((before == 0 || after == 0) && before != after)
		{
			if (after == 0)
			{
				if (this.isCompactView)
				{
					// Compact view lists only entries with a count, so an item that drops to 0 is
					// removed; item.Index must still point at this item.
					this.GalleryPanel.Items.RemoveAt(item.Index);
					this.RefreshRadarPanel();
				}
				else
				{
					this.ApplyItemLabel(item.Label, key, after);
				}
				// With GIStable filtered, the key is removed there; otherwise GIStable's count for
				// the key is set to 0.
				if (this.mainForm.GIStable.IsFiltered())
				{
					this.mainForm.GIStable.RemoveGalleryItem(key);
				}
				else
				{
					this.mainForm.GIStable.UpdateGalleryItemCount(key, after);
				}
			}
			else if (before == 0)
			{
				this.ApplyItemLabel(item.Label, key, after);
				if (this.mainForm.GIStable.IsFiltered())
				{
					// A filtered GIStable is rebuilt through RefreshGallery(true) instead of being
					// updated in place.
					this.mainForm.GIStable.RefreshGallery(true);
				}
				else
				{
					this.mainForm.GIStable.UpdateGalleryItemCount(key, after);
				}
			}
		}
		this.mainForm.RefreshCurrentView();
	}

	/// <summary>
	/// Removes the first item tagged with key and refreshes the radar panel. The is-check skips the
	/// toggle item, whose Tag is a bool. When no item matches, nothing changes and no refresh
	/// happens.
	/// </summary>
	internal void RemoveGalleryItem(string key)
	{
		for (int i = 0; i < this.GalleryPanel.Items.Count; i++)
		{
			NLabelElement label = this.GalleryPanel.Items[i].Label;
			if ((label.Tag is string) && (string)label.Tag == key)
			{
				this.GalleryPanel.Items.RemoveAt(i);
				this.RefreshRadarPanel();
				return;
			}
		}
	}

	/// <summary>
	/// Only relabels an existing item with the given count, greyed when the count is 0. No item is
	/// created when the key is absent.
	/// </summary>
	internal void AddGalleryItem(string key, int count)
	{
		for (int i = 0; i < this.GalleryPanel.Items.Count; i++)
		{
			NLabelElement label = this.GalleryPanel.Items[i].Label;
			if (label.Tag as string == key)
			{
				this.ApplyItemLabel(label, key, count);
				return;
			}
		}
	}

	internal void RefreshGallery()
	{
		// From another thread the rebuild is queued with BeginInvoke and runs later, so the
		// gallery may not be updated yet when this returns.
		if (base.InvokeRequired)
		{
			Action method = new Action(this.RebuildGalleryCompact);
			base.BeginInvoke(method);
			return;
		}
		this.RebuildGalleryCompact();
	}

	private void RebuildGalleryCompact()
	{
		// The count includes the toggle item when it is present. Example: 16 items shown rebuilds
		// in normal mode, and 6 items rebuilds in compact mode.
		bool compact = this.GalleryPanel.Items.Count < 15;
		this.PopulateGallery(compact);
	}

	internal void ResizeGalleryItems()
	{
		// Item width is the panel width less 4 pixels; the height is taken from mainForm.int_16.
		int width = this.GalleryPanel.Width - 4;
		this.GalleryPanel.ItemSize = new NSize((float)width, (float)this.mainForm.int_16);
	}

	internal bool CompactMode
	{
		get
		{
			return this.isCompactView;
		}
	}

	/// <summary>
	/// Clears and rebuilds every item. isCompactView is set before BuildGalleryEntries because that
	/// method filters on it, and under IsEpanetEngine it also forces the flag to false. Each
	/// entry's key becomes both the label text and the Tag, greyed when the count is 0. Outside
	/// IsEpanetEngine, an arrow item is appended last.
	/// </summary>
	internal void PopulateGallery(bool compact)
	{
		this.GalleryPanel.Items.Clear();
		this.isCompactView = compact;
		List<GalleryItemInfo> list = this.BuildGalleryEntries();
		this.ResizeGalleryItems();
		for (int i = 0; i < list.Count; i++)
		{
			NGalleryItem ngalleryItem;
			if (list[i].IsVisible)
			{
				ngalleryItem = new TableGalleryItem(true);
			}
			else
			{
				ngalleryItem = new TableGalleryItem(false);
			}
			NLabelElement label = ngalleryItem.Label;
			((NUINode)label).Suspend();
			LayerGalleryPanel.ConfigureLabel(label);
			int count = list[i].GetCount();
			ProjectControl.FormatItemLabel(label, list[i].Label, count, ProjectControl.GetItemColorHex(), this.Font);
			((NUIFrameworkElement)label).Tag = list[i].Label;
			((NUINode)label).Resume(false);
			this.GalleryPanel.Items.Add(ngalleryItem);
		}
		this.GalleryPanel.ShowFocusRect = false;
		if (!this.mainForm.IsEpanetEngine())
		{
			NGalleryItem ngalleryItem = ProjectControl.CreateToggleItem(compact);
			this.GalleryPanel.Items.Add(ngalleryItem);
		}
		this.GalleryPanel.Refresh();
		this.RefreshRadarPanel();
	}

	/// <summary>
	/// Returns entries in display order. Under IsEpanetEngine this is a fixed list of seven
	/// entries. Otherwise the result is empty when GetProject() is null, and the two entries gated
	/// by IsSwmmVersionAtLeast appear only when it returns true. In compact view, the first two
	/// entries always stay and the rest stay only when their count is above 0.
	/// </summary>
	private List<GalleryItemInfo> BuildGalleryEntries()
	{
		List<GalleryItemInfo> list = new List<GalleryItemInfo>();
		List<GalleryItemInfo> entries;
		if (this.mainForm.IsEpanetEngine())
		{
			entries = new List<GalleryItemInfo>
			{
				new GalleryItemInfo(ProjectControl.KeyDefault, 12, false),
				new GalleryItemInfo(ProjectControl.KeyNone, 8, false),
				new GalleryItemInfo(ProjectControl.KeySimpleControls, 9, false),
				new GalleryItemInfo(ProjectControl.DataFolderPath, 10, false),
				new GalleryItemInfo(ProjectControl.KeyAdvanced, 13, true),
				new GalleryItemInfo(ProjectControl.KeyLegend, 6, true),
				new GalleryItemInfo(ProjectControl.KeyCalibration, 7, true)
			};
			list.AddRange(entries);
			this.isCompactView = false;
		}
		else
		{
			if (this.mainForm.GetProject() == null)
			{
				return list;
			}
			entries = new List<GalleryItemInfo>
			{
				new GalleryItemInfo(ProjectControl.KeyNone, 1, false),
				new GalleryItemInfo(ProjectControl.KeyReset, 30, false),
				new GalleryItemInfo(ProjectControl.FileExtension, 2, true),
				new GalleryItemInfo(ProjectControl.FileNameColumn, 28, true),
				new GalleryItemInfo(ProjectControl.DateColumn, 31, true),
				new GalleryItemInfo(ProjectControl.KeyJunctions, 25, true),
				new GalleryItemInfo(ProjectControl.DurationColumn, 32, true),
				new GalleryItemInfo(ProjectControl.KeyStorage, 24, true)
			};
			if (this.mainForm.IsSwmmVersionAtLeast())
			{
				entries.Add(new GalleryItemInfo(ProjectControl.ExportFileFilter, 35, true));
				entries.Add(new GalleryItemInfo(ProjectControl.ExportFolderLabel, 36, true));
			}
			entries.AddRange(new GalleryItemInfo[]
			{
				new GalleryItemInfo(ProjectControl.DataFolderPath, 29, false),
				new GalleryItemInfo(ProjectControl.KeyPatterns, 26, true),
				new GalleryItemInfo(ProjectControl.EndDateLabel, 27, true),
				new GalleryItemInfo(ProjectControl.KeyCalibration, 14, true),
				new GalleryItemInfo(ProjectControl.KeyRainGages, 22, true),
				new GalleryItemInfo(ProjectControl.KeyMapBackdrop, 23, true)
			});
			if (this.isCompactView)
			{
				for (int i = 0; i < entries.Count; i++)
				{
					// The first two entries are kept whatever their counts.
					if (i < 2)
					{
						list.Add(entries[i]);
					}
					else if (entries[i].ListKind == 29)
					{
						if (this.mainForm.GetProject().ControlRules.Count > 0)
						{
							list.Add(entries[i]);
						}
					}
					else if (entries[i].ListKind == 14)
					{
						if (this.mainForm.GetProject().CountCurveEntries() > 0)
						{
							list.Add(entries[i]);
						}
					}
					else if (this.mainForm.GetProject().Lists[entries[i].ListKind].Count > 0)
					{
						list.Add(entries[i]);
					}
				}
			}
			else
			{
				list.AddRange(entries);
			}
		}
		return list;
	}

	internal static string GetItemColorHex()
	{
		// Hex form of FormMain.darkGrayColor, used by FormatItemLabel to grey labels whose count
		// is 0.
		return AppHelpers.ColorToHex(FormMain.darkGrayColor);
	}

	/// <summary>
	/// Builds the arrow item that PopulateGallery appends after the entries. expanded selects a
	/// down arrow when true and an up arrow when false, and it is stored in the Tag as a bool,
	/// which is how string-key lookups pass over this item.
	/// </summary>
	internal static NGalleryItem CreateToggleItem(bool expanded)
	{
		NGalleryItem ngalleryItem = new NGalleryItem();
		NLabelElement label = ngalleryItem.Label;
		label.ImageAlign = ContentAlignment.MiddleCenter;
		NSize imageSize;
		label.Image = ProjectControl.CreateArrowIcon(expanded, out imageSize);
		label.ImageSize = imageSize;
		label.ItemStyle = ItemStyle.TextOnImage;
		label.ImageSizeMode = 0;
		label.ContentAlign = ContentAlignment.MiddleCenter;
		((NUIFrameworkElement)label).Tag = expanded;
		return ngalleryItem;
	}

	/// <summary>
	/// For the Chinese UI, wraps the text in a font tag carrying the localized font name and size.
	/// A count of 0 then wraps the result again in a colour tag, so count 0 on "X" gives &lt;font
	/// color='...'&gt;X&lt;/font&gt;. The label style always takes the given font's name and size
	/// in regular weight.
	/// </summary>
	internal static void FormatItemLabel(NLabelElement label, string text, int count, string colorHex, Font font)
	{
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			((NImageAndTextItem)label).Text = string.Format("<font face='{0}' size='{1}'>{2}</font>", Localizer2.GetFontName(), Localizer2.GetUiFont().Size, text);
		}
		else
		{
			((NImageAndTextItem)label).Text = text;
		}
		if (count == 0)
		{
			((NImageAndTextItem)label).Text = string.Format("<font color='{0}'>{1}</font>", colorHex, ((NImageAndTextItem)label).Text);
		}
		((NThemableElement)label).Style.FontInfo = new NThemeFontInfo(font.Name, (float)font.Size, FontStyleEx.Regular);
	}

	private void ApplyItemLabel(NLabelElement label, string key, int count)
	{
		string colorHex = ProjectControl.GetItemColorHex();
		ProjectControl.FormatItemLabel(label, key, count, colorHex, this.Font);
	}

	internal static Image CreateArrowIcon(bool down, out NSize imageSize)
	{
		// Side is 16 scaled horizontally, never below 16. The arrow is 7/16 of the side, reduced
		// to an odd width and half as tall, and centred. Example: side 16 gives width 7, height 3,
		// bounds (4, 6, 7, 3). Side 24 gives 10, made odd as 9, height 4, bounds (7, 10, 9, 4).
		// The caller owns the returned bitmap.
		int side = Math.Max(16, AppHelpers.ScaleHorizontal(16));
		imageSize = new NSize((float)side, (float)side);
		Bitmap bitmap = new Bitmap(side, side);
		Graphics graphics = Graphics.FromImage(bitmap);
		side = 7 * side / 16;
		if (side % 2 == 0)
		{
			side--;
		}
		int height = side / 2;
		Rectangle bounds = new Rectangle((bitmap.Width - side) / 2, (bitmap.Height - height) / 2, side, height);
		if (down)
		{
			NUIRenderer.DrawArrow(graphics, bounds, Direction.Down, Color.Black, true);
		}
		else
		{
			NUIRenderer.DrawArrow(graphics, bounds, Direction.Up, Color.Black, true);
		}
		graphics.Dispose();
		return bitmap;
	}

	/// <summary>
	/// Matches by the displayed label Text, not the Tag, so text must equal the full label text,
	/// including any markup added by FormatItemLabel. Empty text clears the selection through
	/// DeselectAllButOne(null).
	/// </summary>
	internal void SelectGalleryItem(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			if (this.GalleryPanel.SelectedItems != null && this.GalleryPanel.SelectedItems.Length != 0)
			{
				this.GalleryPanel.DeselectAllButOne(null);
			}
			return;
		}
		for (int i = 0; i < this.GalleryPanel.Items.Count; i++)
		{
			if (this.GalleryPanel.Items[i].Label.Text == text)
			{
				this.GalleryPanel.Items[i].Selected = true;
			}
			else
			{
				this.GalleryPanel.Items[i].Selected = false;
			}
		}
	}

	/// <summary>
	/// Reverses GetItemCode for onCompleted. Codes 14 through 21 all map to KeyCalibration,
	/// matching 14 plus the curve kind index. Unlisted codes, including 29 and 30, give null, so
	/// onCompleted finds no item for them.
	/// </summary>
	internal static string GetKeyForCode(int code)
	{
		string result;
		switch (code)
		{
		case 2:
			result = ProjectControl.FileExtension;
			break;
		case 14:
		case 15:
		case 16:
		case 17:
		case 18:
		case 19:
		case 20:
		case 21:
			result = ProjectControl.KeyCalibration;
			break;
		case 22:
			result = ProjectControl.KeyRainGages;
			break;
		case 23:
			result = ProjectControl.KeyMapBackdrop;
			break;
		case 24:
			result = ProjectControl.KeyStorage;
			break;
		case 25:
			result = ProjectControl.KeyJunctions;
			break;
		case 26:
			result = ProjectControl.KeyPatterns;
			break;
		case 27:
			result = ProjectControl.EndDateLabel;
			break;
		case 28:
			result = ProjectControl.FileNameColumn;
			break;
		case 31:
			result = ProjectControl.DateColumn;
			break;
		case 32:
			result = ProjectControl.DurationColumn;
			break;
		default:
			result = null;
			break;
		case 35:
			result = ProjectControl.ExportFileFilter;
			break;
		case 36:
			result = ProjectControl.ExportFolderLabel;
			break;
		}
		return result;
	}

	/// <summary>
	/// Converts a key to its list code, or -1 when unknown. Under IsEpanetEngine, seven keys have
	/// fixed codes and other keys take their index in OutletLabelList or ObjectGroupNames.
	/// Otherwise fixed codes are tried first, then 3 plus the index in ToolbarLabels, then 14 plus
	/// the index in LocalizedCurveKindNames. Example: the second toolbar label gives 4.
	/// </summary>
	internal int GetItemCode(string key)
	{
		int result = -1;
		if (this.mainForm.IsEpanetEngine())
		{
			if (key == ProjectControl.KeyCalibration)
			{
				result = 7;
			}
			else if (key == ProjectControl.KeyLegend)
			{
				result = 6;
			}
			else if (key == ProjectControl.DataFolderPath)
			{
				result = 10;
			}
			else if (key == ProjectControl.KeySimpleControls)
			{
				result = 9;
			}
			else if (key == ProjectControl.KeyDefault)
			{
				result = 12;
			}
			else if (key == ProjectControl.KeyNone)
			{
				result = 8;
			}
			else if (key == ProjectControl.KeyAdvanced)
			{
				result = 13;
			}
			if (result < 0)
			{
				for (int i = 0; i < ModelConstants.OutletLabelList().Length; i++)
				{
					// ObjectGroupNames is indexed with the same i, so it must be at least as long
					// as OutletLabelList.
					if (ModelConstants.OutletLabelList()[i] == key || ModelConstants.ObjectGroupNames[i] == key)
					{
						result = i;
						break;
					}
				}
			}
			return result;
		}
		if (key == ProjectControl.KeyDefault)
		{
			return 0;
		}
		if (key == ProjectControl.KeyNone)
		{
			return 1;
		}
		if (key == ProjectControl.KeyReset)
		{
			return 30;
		}
		if (key == ProjectControl.FileExtension)
		{
			return 2;
		}
		if (key == ProjectControl.FileNameColumn)
		{
			return 28;
		}
		if (key == ProjectControl.DateColumn)
		{
			return 31;
		}
		if (key == ProjectControl.KeyJunctions)
		{
			return 25;
		}
		if (key == ProjectControl.DurationColumn)
		{
			return 32;
		}
		if (key == ProjectControl.KeyStorage)
		{
			return 24;
		}
		if (key == ProjectControl.ExportFileFilter)
		{
			return 35;
		}
		if (key == ProjectControl.ExportFolderLabel)
		{
			return 36;
		}
		if (key == ProjectControl.DataFolderPath)
		{
			return 29;
		}
		if (key == ProjectControl.KeyPatterns)
		{
			return 26;
		}
		if (key == ProjectControl.EndDateLabel)
		{
			return 27;
		}
		if (key == ProjectControl.KeyCalibration)
		{
			return 14;
		}
		if (key == ProjectControl.KeyRainGages)
		{
			return 22;
		}
		if (key == ProjectControl.KeyMapBackdrop)
		{
			return 23;
		}
		result = -1;
		for (int i = 0; i < AppConstants.ToolbarLabels().Length; i++)
		{
			if (AppConstants.ToolbarLabels()[i] == key)
			{
				result = 3 + i;
				break;
			}
		}
		if (result < 0)
		{
			for (int i = 0; i < FormCurve.LocalizedCurveKindNames().Length; i++)
			{
				if (FormCurve.LocalizedCurveKindNames()[i] == key)
				{
					result = 14 + i;
					break;
				}
			}
		}
		return result;
	}

	private void MenuCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			// The click position decides the action. Left of the drop arrow, the simulation runs;
			// on the arrow, the run popup opens at the command's left edge. Example: bounds X 100,
			// Right 180 and ArrowWidth 12 give arrowStart 168, so a click at 150 runs and a click
			// at 170 opens the popup.
			Point point = this.commandBar.PointToClient(Control.MousePosition);
			int x = point.X;
			int left = this.MenuCommand.VisualState.Bounds.X;
			int arrowStart = this.MenuCommand.VisualState.Bounds.Right - StyledToolbar.ArrowWidth;
			if (x < arrowStart)
			{
				this.mainForm.RunSimulation(false, false, true, null);
			}
			else if (x >= arrowStart)
			{
				// While any owned FormSensitivity is open, the popup is refused with a localized
				// message.
				for (int i = 0; i < this.mainForm.OwnedForms.Length; i++)
				{
					if (this.mainForm.OwnedForms[i] is FormSensitivity)
					{
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("741"), MessageBoxIcon.Hand);
						return;
					}
				}
				this.ShowRunPopup(left);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Shows RunScenario in a popup placed on the command bar at offsetX, 2 pixels up. This happens
	/// only when GIStable commits any pending grid edit, gclass1_0 and an active project exist, and
	/// MyPopup.CanActivate allows it. lastClickTime is stamped after Display, and both objects are
	/// disposed as soon as Display returns.
	/// </summary>
	private void ShowRunPopup(int offsetX)
	{
		try
		{
			if (this.mainForm.GIStable.TryCommitGridEdit())
			{
				if (this.mainForm.gclass1_0 != null && this.mainForm.GetActiveProject() != null)
				{
					if (MyPopup.CanActivate())
					{
						NPopup popup = this.mainForm.CreatePopup(this);
						RunScenario runScenario = new RunScenario(this.mainForm);
						runScenario.popup = popup;
						popup.PlacementTarget = this.commandBar;
						popup.PlacementInfo.Offset = new NPoint((float)offsetX, -2f);
						popup.HostedControl = runScenario;
						popup.Size = new NSize((float)runScenario.Size.Width, (float)runScenario.Size.Height);
						popup.Display();
						MyPopup.lastClickTime = DateTime.Now;
						runScenario.Dispose();
						runScenario = null;
						popup.Dispose();
						popup = null;
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Save follows saveEnabled, while the other three commands are enabled only under IsSwmmEngine
	/// or IsEpanetEngine. Nothing changes when mainForm or currentCommand is null.
	/// </summary>
	internal void SetCommandsEnabled(bool saveEnabled)
	{
		if (this.mainForm != null && this.currentCommand != null)
		{
			this.currentCommand.Enabled = saveEnabled;
			this.packCommand.Enabled = (this.mainForm.IsSwmmEngine() || this.mainForm.IsEpanetEngine());
			this.MenuCommand.Enabled = (this.mainForm.IsSwmmEngine() || this.mainForm.IsEpanetEngine());
			this.scenarioCommand.Enabled = (this.mainForm.IsSwmmEngine() || this.mainForm.IsEpanetEngine());
		}
	}

	/// <summary>
	/// Disables the four commands and returns true if any of them was enabled. Application.DoEvents
	/// then processes pending messages, including repaint, before the caller's work starts. A false
	/// result tells currentCommand_Click not to re-enable anything.
	/// </summary>
	internal bool DisableCommandsTemporarily()
	{
		bool result = false;
		if (this.scenarioCommand.Enabled)
		{
			this.scenarioCommand.Enabled = false;
			result = true;
		}
		if (this.MenuCommand.Enabled)
		{
			this.MenuCommand.Enabled = false;
			result = true;
		}
		if (this.packCommand.Enabled)
		{
			this.packCommand.Enabled = false;
			result = true;
		}
		if (this.currentCommand.Enabled)
		{
			this.currentCommand.Enabled = false;
			result = true;
		}
		if (result)
		{
			Application.DoEvents();
		}
		return result;
	}

	internal bool SaveEnabled
	{
		get
		{
			return this.currentCommand.Enabled;
		}
	}

	internal void EnableSaveSafe()
	{
		// Off the UI thread, this waits on Invoke of EnableLoadCommand; on the UI thread, it
		// enables currentCommand directly.
		if (this.mainForm.InvokeRequired)
		{
			this.mainForm.Invoke(new Action(this.EnableLoadCommand));
			return;
		}
		this.currentCommand.Enabled = true;
	}

	internal int GetProductRightEdge()
	{
		// Right edge of cmbProduct plus a 15-pixel margin.
		return this.cmbProduct.Bounds.Right + 15;
	}
}
