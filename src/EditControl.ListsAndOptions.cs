/*
 * Localizes, lays out and wires the edit panels, and fills the source, base-location and operand
 * combos from the graph's functions and their locations. ApplyLocalizedText sets every caption
 * first and then moves inputs next to their labels, because label widths depend on the language.
 * BuildItemList makes the sorted location items. RefreshLocationLists puts them in cmbSource and
 * cmbBaseLocation, restores the earlier picks by text, and then hands off to UpdateEditPanel and
 * SyncSelectionFromTree. PopulateCombos refills the add, sum, subtract, multiply and divide combos
 * from the chosen source. The shared isUpdating flag is raised around programmatic selection
 * changes so handlers such as OnSumComboChanged and SelectTimestepOption ignore them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using Nevron.UI.WinForm.Docking;
using PCSWMM;

public partial class EditControl : UserControl
{
	/// <summary>
	/// Layout is derived from the controls' current widths, so the repositioning below must come
	/// after the captions are set and after ResizeCheckAndRadioButtons has sized the buttons.
	/// </summary>
	internal void ApplyLocalizedText()
	{
		chkSetZero.Text = Localizer2.GetLocalizedString("4612");
		label6.Text = Localizer2.GetLocalizedString("4296");
		optMakeStep.Text = Localizer2.GetLocalizedString("4613");
		label3.Text = Localizer2.GetLocalizedString("4291");
		label2.Text = Localizer2.GetLocalizedString("4291");
		optTimestep4.Text = Localizer2.GetLocalizedString("4614");
		optTimestep3.Text = Localizer2.GetLocalizedString("4615");
		optTimestep2.Text = Localizer2.GetLocalizedString("4616");
		optTimestep1.Text = Localizer2.GetLocalizedString("4617");
		optTimestep0.Text = Localizer2.GetLocalizedString("4618");
		lblSum.Text = Localizer2.GetLocalizedString("4619");
		optAdd0.Text = Localizer2.GetLocalizedString("37");
		chkExtend.Text = Localizer2.GetLocalizedString("4620");
		optAdd1.Text = Localizer2.GetLocalizedString("4621");
		lblAdd.Text = Localizer2.GetLocalizedString("4622");
		lblMultiply.Text = Localizer2.GetLocalizedString("4623");
		lblDivide.Text = Localizer2.GetLocalizedString("4624");
		optSubtract0.Text = Localizer2.GetLocalizedString("1063");
		chkNegativeValues.Text = Localizer2.GetLocalizedString("4625");
		optSubtract1.Text = Localizer2.GetLocalizedString("4626");
		label16.Text = Localizer2.GetLocalizedString("4627");
		// For Chinese, the leading label text is joined in front of the option text and the label
		// is cleared, so the phrase reads as one caption.
		if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
		{
			optSubtract0.Text = label16.Text + optSubtract0.Text;
			label16.Text = null;
		}
		optCropInterpolate.Text = Localizer2.GetLocalizedString("4636");
		optCropExisting.Text = Localizer2.GetLocalizedString("4637");
		label18.Text = Localizer2.GetLocalizedString("4638");
		optSplitByValue.Text = Localizer2.GetLocalizedString("4639");
		label21.Text = Localizer2.GetLocalizedString("4640");
		lblSplit.Text = Localizer2.GetLocalizedString("4641");
		btnEdit.Text = Localizer2.GetLocalizedString("4642");
		label5.Text = Localizer2.GetLocalizedString("4643");
		label7.Text = Localizer2.GetLocalizedString("4640");
		optAddSum.Text = Localizer2.GetLocalizedString("4644");
		optConsolidate.Text = Localizer2.GetLocalizedString("4649");
		lblDuplicate.Text = Localizer2.GetLocalizedString("4650");
		optMin.Text = Localizer2.GetLocalizedString("4628");
		optMax.Text = Localizer2.GetLocalizedString("4629");
		optUSUnits.Text = Localizer2.GetLocalizedString("4632");
		optMetric.Text = Localizer2.GetLocalizedString("4633");
		optRainfallDepth.Text = Localizer2.GetLocalizedString("4630");
		optRainfallPreceeding.Text = Localizer2.GetLocalizedString("4631");
		optRainfallIntensities.Text = Localizer2.GetLocalizedString("4634");
		optRainfallFollowing.Text = Localizer2.GetLocalizedString("4635");
		// The three extend check boxes share chkExtend's caption through chained assignment.
		chkExtendDivide.Text = (chkExtendMultiply.Text = (chkExtendSum.Text = chkExtend.Text));
		lblStitch.Text = string.Empty;
		lblStitchName.Text = label21.Text;
		lblOverlap.Text = Localizer2.GetLocalizedString("10730") + AppConstants.ColonSeparator();
		// Preceding values are the default overlap choice each time captions are applied.
		optUsePreceding.Checked = true;
		optUsePreceding.Text = Localizer2.GetLocalizedString("10731");
		optUseFollowing.Text = Localizer2.GetLocalizedString("10732");
		optUseAverage.Text = Localizer2.GetLocalizedString("10733");
		lblGaps.Text = Localizer2.GetLocalizedString("10734") + AppConstants.ColonSeparator();
		chkGaps2Zeros.Text = Localizer2.GetLocalizedString("1379");
		AppHelpers.ResizeCheckAndRadioButtons(pnlGaps);
		// The multiply and divide option pairs share the same two captions: option 0 pairs with
		// the text box and option 1 with the combo.
		optDivide0.Text = (optMultiply0.Text = Localizer2.GetLocalizedString("109"));
		optDivide1.Text = (optMultiply1.Text = AppHelpers.CapitalizeFirstLetter(Localizer2.GetLocalizedString("299")));
		// The combos start disabled with option 0 checked. The handlers are attached only after
		// Checked is set, so they do not run for this initial state.
		cmbMultiply.Enabled = false;
		cmbDivide.Enabled = false;
		optDivide0.Checked = true;
		optMultiply0.Checked = true;
		optMultiply0.CheckedChanged += optMultiply0_CheckedChanged;
		optDivide0.CheckedChanged += optDivide0_CheckedChanged;
		optSplitByEvents.Text = Localizer2.GetLocalizedString("10925") + AppConstants.ColonSeparator();
		optInterpolate.Text = Localizer2.GetLocalizedString("4636");
		optCrop.Text = Localizer2.GetLocalizedString("4637");
		chkSelectedEventsOnly.Text = Localizer2.GetLocalizedString("10926");
		LoadSplitSettings();
		// Relabels gallery items by index, so lstItems needs at least as many items as there are
		// edit-type names.
		for (int i = 0; i < GetEditTypeNames().Length; i++)
		{
			lstItems.Items[i].Label.Text = GetEditTypeNames()[i];
		}
		lstItems.Refresh();
		for (int j = 0; j < editPanels.Length; j++)
		{
			AppHelpers.ResizeCheckAndRadioButtons(editPanels[j]);
		}
		AppHelpers.ResizeCheckAndRadioButtons(pnlSplitByEvents);
		// x is the running left edge. With optTimestep0 at X=10 and width 80, txtTimestep goes to
		// 96. If txtTimestep is 50 wide, label2 goes to 152.
		int gap = 6;
		int x = optTimestep0.Location.X + optTimestep0.Width + 6;
		txtTimestep.Location = new System.Drawing.Point(x, txtTimestep.Location.Y);
		x += txtTimestep.Width + 6;
		label2.Location = new System.Drawing.Point(x, label2.Location.Y);
		x = optTimestep1.Location.X + optTimestep1.Width + 6;
		cmbBaseLocation.Location = new System.Drawing.Point(x, cmbBaseLocation.Location.Y);
		x = optTimestep2.Location.X + optTimestep2.Width + 6;
		txtShift.Location = new System.Drawing.Point(x, txtShift.Location.Y);
		x += txtShift.Width + 6;
		label3.Location = new System.Drawing.Point(x, label3.Location.Y);
		x = optTimestep3.Location.X + optTimestep3.Width + 6;
		txtShiftDate.Location = new System.Drawing.Point(x, txtShiftDate.Location.Y);
		x += txtShiftDate.Width + 6;
		label4.Location = new System.Drawing.Point(x, label4.Location.Y);
		x = optAdd0.Location.X + optAdd0.Width + 6;
		txtAdd.Location = new System.Drawing.Point(x, txtAdd.Location.Y);
		x += txtAdd.Width + 6;
		lblAdd.Location = new System.Drawing.Point(x, lblAdd.Location.Y);
		x = lblSum.Location.X + lblSum.Width + 6;
		cmbAdd.Location = new System.Drawing.Point(x, cmbAdd.Location.Y);
		// txtSumID and cmbSum share one column, placed after the wider of label7 and label5 so
		// both rows line up.
		x = label7.Location.X + label7.Width + 6;
		if (x < label5.Location.X + label5.Width + 6)
		{
			x = label5.Location.X + label5.Width + gap;
		}
		txtSumID.Location = new System.Drawing.Point(x, txtSumID.Location.Y);
		cmbSum.Location = new System.Drawing.Point(x, cmbSum.Location.Y);
		x = optSubtract0.Location.X + optSubtract0.Width + gap;
		txtSubtract.Location = new System.Drawing.Point(x, txtSubtract.Location.Y);
		x += txtSubtract.Width + gap;
		label16.Location = new System.Drawing.Point(x, label16.Location.Y);
		x = optSubtract1.Location.X + optSubtract1.Width + gap;
		cmbSubtract.Location = new System.Drawing.Point(x, cmbSubtract.Location.Y);
		x = lblMultiply.Location.X + lblMultiply.Width + gap;
		txtMultiply.Location = new System.Drawing.Point(x, txtMultiply.Location.Y);
		x = lblDivide.Location.X + lblDivide.Width + gap;
		txtDivide.Location = new System.Drawing.Point(x, txtDivide.Location.Y);
		// txtMax and txtMin start at the right edge of the wider option button, with no gap added.
		if (optMax.Bounds.Right > optMin.Bounds.Right)
		{
			x = optMax.Bounds.Right;
		}
		else
		{
			x = optMin.Bounds.Right;
		}
		txtMax.Location = new System.Drawing.Point(x, txtMax.Location.Y);
		txtMin.Location = new System.Drawing.Point(x, txtMin.Location.Y);
		x = label21.Location.X + label21.Width + gap;
		if (x < lblSplit.Location.X + lblSplit.Width + gap)
		{
			x = lblSplit.Location.X + lblSplit.Width + gap;
		}
		txtNewSplitID.Location = new System.Drawing.Point(x, txtNewSplitID.Location.Y);
		txtSplit.Location = new System.Drawing.Point(x, txtSplit.Location.Y);
		x = txtSplit.Location.X + txtSplit.Width + gap;
		lblUnits.Location = new System.Drawing.Point(x, lblUnits.Location.Y);
		x = optConsolidate.Location.X + optConsolidate.Width + 6;
		numConsolidate.Location = new System.Drawing.Point(x, numConsolidate.Location.Y);
		x += numConsolidate.Width + 6;
		label6.Location = new System.Drawing.Point(x, label6.Location.Y);
		// This overrides the earlier placement of txtMultiply and txtDivide. All four divide and
		// multiply inputs move to one column, 6 pixels past the widest of the four option buttons.
		x = optDivide0.Bounds.Right;
		if (x < optDivide1.Bounds.Right)
		{
			x = optDivide1.Bounds.Right;
		}
		if (x < optMultiply0.Bounds.Right)
		{
			x = optMultiply0.Bounds.Right;
		}
		if (x < optMultiply1.Bounds.Right)
		{
			x = optMultiply1.Bounds.Right;
		}
		x += 6;
		txtDivide.Location = new System.Drawing.Point(x, txtDivide.Location.Y);
		cmbDivide.Location = new System.Drawing.Point(x, cmbDivide.Location.Y);
		txtMultiply.Location = new System.Drawing.Point(x, txtMultiply.Location.Y);
		cmbMultiply.Location = new System.Drawing.Point(x, cmbMultiply.Location.Y);
		x = optTimestep1.Bounds.Right + 6;
		// Centers the combo vertically on the button: y = buttonY - (comboHeight - buttonHeight) /
		// 2. For a button at Y=40 that is 17 high and a 23-high combo, y = 37.
		int y = optTimestep1.Location.Y - (cmbBaseLocation.Height - optTimestep1.Height) / 2;
		cmbBaseLocation.Location = new System.Drawing.Point(x, y);
		x = lblTitle.Bounds.Right + 6;
		y = lblTitle.Location.Y - (cmbSource.Height - lblTitle.Height) / 2;
		cmbSource.Location = new System.Drawing.Point(x, y);
	}

	/// <summary>
	/// Option 0 enables only the constant text box, and option 1 enables the combo and its extend
	/// check box.
	/// </summary>
	private void optDivide0_CheckedChanged(object sender, EventArgs e)
	{
		txtDivide.Enabled = optDivide0.Checked;
		chkExtendDivide.Enabled = (cmbDivide.Enabled = optDivide1.Checked);
	}

	private void optMultiply0_CheckedChanged(object sender, EventArgs e)
	{
		txtMultiply.Enabled = optMultiply0.Checked;
		chkExtendMultiply.Enabled = (cmbMultiply.Enabled = optMultiply1.Checked);
	}

	/// <summary>
	/// Choosing the sum option moves focus to the new ID box and activates chkExtendSum in place of
	/// chkExtend.
	/// </summary>
	private void optAddSum_Click(object sender, EventArgs e)
	{
		txtSumID.Focus();
		chkExtendSum.Enabled = true;
		chkExtend.Enabled = false;
	}

	private void txtSumID_Enter(object sender, EventArgs e)
	{
		optAddSum.Checked = true;
		chkExtendSum.Enabled = true;
		chkExtend.Enabled = false;
	}

	/// <summary>
	/// Ignores programmatic changes (isUpdating) and cleared selections, so only a user pick of a
	/// series switches to the sum option.
	/// </summary>
	private void OnSumComboChanged(object sender, EventArgs e)
	{
		if (!isUpdating && cmbSum.SelectedIndex() >= 0)
		{
			optAddSum.Checked = true;
			chkExtendSum.Enabled = true;
			chkExtend.Enabled = false;
		}
	}

	/// <summary>
	/// chkSetZero is meaningful only for consolidation, so it follows that option's checked state.
	/// </summary>
	private void optConsolidate_CheckedChanged(object sender, EventArgs e)
	{
		if (optConsolidate.Checked)
		{
			numConsolidate.Focus();
		}
		chkSetZero.Enabled = optConsolidate.Checked;
	}

	/// <summary>
	/// Returns before the panels exist. The main panel fills the client area with a 6-pixel margin,
	/// and every edit panel gets the width of the first panel less a scaled 10 and runs down to 3
	/// pixels above the main panel's bottom.
	/// </summary>
	private void EditControl_Resize(object sender, EventArgs e)
	{
		if (editPanels == null)
		{
			return;
		}
		System.Drawing.Size size = new System.Drawing.Size(ClientRectangle.Width - pnlMain.Location.X - 6, ClientRectangle.Height - pnlMain.Location.Y - 6);
		pnlMain.Size = size;
		size = new System.Drawing.Size(size.Width - AppHelpers.ScaleHorizontal(10), pnlMain.Height - editPanels[0].Location.Y - 3);
		for (int i = 0; i < editPanels.Length; i++)
		{
			editPanels[i].Size = size;
		}
		lstItems.Height = ClientRectangle.Height - lstItems.Location.Y - 6;
		// btnEdit goes 9 pixels right of cmbSource unless that would pass the right margin. With
		// pnlMain 500 wide and the button 80, the limit is 411; if cmbSource ends at 300, the
		// button sits at 309.
		int left = pnlMain.Width - 9 - btnEdit.Width;
		int next = cmbSource.Location.X + cmbSource.Width + 9;
		if (next < left)
		{
			left = next;
		}
		btnEdit.Location = new System.Drawing.Point(left, btnEdit.Location.Y);
	}

	/// <summary>
	/// Only selection events act. Deselection is ignored, and the panel whose index equals the
	/// gallery item's index becomes the only visible one.
	/// </summary>
	private void lstItems_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		if (editPanels == null || e == null || e.Item == null)
		{
			return;
		}
		if (e.Item.Selected)
		{
			// Layout is suspended while visibility flips and UpdateEditPanel fills the shown
			// panel, then applied once.
			SuspendLayout();
			int index = e.Item.Index;
			for (int i = 0; i < editPanels.Length; i++)
			{
				if (i == index)
				{
					editPanels[i].Visible = true;
				}
				else
				{
					editPanels[i].Visible = false;
				}
			}
			UpdateEditPanel();
			ResumeLayout(true);
		}
	}

	/// <summary>
	/// Every entry in labels is recolored with optAdd0's text color after the palette is applied,
	/// so plain labels match the option buttons.
	/// </summary>
	public void ApplyTheme()
	{
		NUIManager.ApplyPalette(this);
		BackColor = NUIManager.Palette.Control;
		header.FillInfo.Gradient1 = NUIManager.Palette.ControlDark;
		System.Drawing.Color foreColor = optAdd0.ForeColor;
		for (int i = 0; i < labels.Count; i++)
		{
			labels[i].ForeColor = foreColor;
		}
		lstItems.FillInfo.Color = mainForm.ListBackColor;
		Refresh();
	}

	/// <summary>
	/// Returns null rather than an empty list when the graph has no functions, and
	/// RefreshLocationLists treats null as nothing to show. Otherwise there is one item per
	/// location of each function, captioned with its display name for that function and sorted by
	/// ListItem's own ordering.
	/// </summary>
	internal List<ListItem> BuildItemList(FormMain form)
	{
		if (form.Graph.Functions.Count == 0)
		{
			return null;
		}
		List<ListItem> list = new List<ListItem>();
		for (int i = 0; i < form.Graph.Functions.Count; i++)
		{
			FunctionType fn = form.Graph.Functions[i];
			foreach (TimeSeriesType ts in fn.Locations)
			{
				ListItem item = new ListItem(ts);
				item.SetText(ts.GetDisplayName(fn));
				list.Add(item);
			}
		}
		list.Sort();
		return list;
	}

	/// <summary>
	/// Does nothing while conversionPending is set. Both combos are cleared and refilled only when
	/// the context has items and itemList is not null; otherwise they stay empty.
	/// </summary>
	internal void RefreshLocationLists(List<ListItem> itemList)
	{
		try
		{
			if (conversionPending)
			{
				return;
			}
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			string text = cmbSource.Text;
			string baseText = cmbBaseLocation.Text;
			cmbSource.items.Clear();
			cmbBaseLocation.items.Clear();
			if (mainForm.GetContext() != null && mainForm.GetContext().Items.Count != 0 && itemList != null)
			{
				// Function entries go only into cmbSource and come first, ahead of the locations;
				// SyncSelectionFromTree relies on that order.
				for (int i = 0; i < mainForm.Graph.Functions.Count; i++)
				{
					ListItem item = new ListItem(mainForm.Graph.Functions[i]);
					item.SetText(string.Format(Localizer2.GetLocalizedString("4651"), mainForm.Graph.Functions[i].Name));
					cmbSource.items.Add(item);
				}
				for (int j = 0; j < itemList.Count; j++)
				{
					if (itemList[j] != null)
					{
						ListItem item = itemList[j];
						// Display texts are compared ignoring case. Items such as "J1 Flow" and
						// "j1 flow" count as duplicates, which shows an error and leaves both
						// combos empty.
						if (dictionary.ContainsKey(item.GetText()))
						{
							ShowError(Localizer2.GetLocalizedString("4652") + item.GetText());
							cmbSource.items.Clear();
							cmbBaseLocation.items.Clear();
							return;
						}
						dictionary.Add(item.GetText(), j);
					}
				}
				cmbSource.items.AddRange(itemList.ToArray());
				cmbBaseLocation.items.AddRange(itemList.ToArray());
				// Restores the previous picks by exact, case-sensitive text. isUpdating is raised
				// so selection handlers skip the change, and it is then set to false rather than
				// to its earlier value.
				if (!string.IsNullOrEmpty(baseText))
				{
					int k;
					for (k = 0; k < cmbBaseLocation.items.Count && !(cmbBaseLocation.items.GetItem(k).GetText() == baseText); k++)
					{
					}
					if (k < cmbBaseLocation.items.Count)
					{
						isUpdating = true;
						cmbBaseLocation.SelectedIndex(k);
						isUpdating = false;
					}
				}
				if (!string.IsNullOrEmpty(text))
				{
					int k;
					for (k = 0; k < cmbSource.items.Count && !(cmbSource.items.GetItem(k).GetText() == text); k++)
					{
					}
					if (k < cmbSource.items.Count)
					{
						isUpdating = true;
						cmbSource.SelectedIndex(k);
						isUpdating = false;
					}
				}
				// After the restore, a level 2 or 3 tree selection can replace the source pick
				// through SyncSelectionFromTree.
				UpdateEditPanel();
				SyncSelectionFromTree();
				cmbSource.Refresh();
				cmbBaseLocation.Refresh();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Tree level 2 nodes carry a FunctionType and level 3 nodes a TimeSeriesType, as their Tag
	/// casts show.
	/// </summary>
	public void SyncSelectionFromTree()
	{
		try
		{
			if (mainForm == null || mainForm.Graph == null)
			{
				return;
			}
			if (mainForm.Graph.SeriesTree != null && !(mainForm.Graph.SeriesTree.SelectedNode == null))
			{
				TreeNode selectedNode = mainForm.Graph.SeriesTree.SelectedNode;
				if (selectedNode.Level == 2)
				{
					FunctionType fn = (FunctionType)selectedNode.Tag;
					// Scans only the leading function entries and stops at the first location
					// entry. It selects the first function whose type and units match the node's
					// function.
					for (int i = 0; i < cmbSource.items.Count; i++)
					{
						if (!(cmbSource.items.GetItem(i).Value is FunctionType))
						{
							if (cmbSource.items.GetItem(i).Value is TimeSeriesType)
							{
								break;
							}
						}
						else if (((FunctionType)cmbSource.items.GetItem(i).Value).MatchesTypeAndUnits(fn))
						{
							isUpdating = true;
							cmbSource.SelectedIndex(i);
							isUpdating = false;
							break;
						}
					}
				}
				else if (selectedNode.Level == 3)
				{
					TimeSeriesType timeSeries = (TimeSeriesType)selectedNode.Tag;
					int j;
					// A series is matched by reference to the same object, with function entries
					// skipped.
					for (j = 0; j < cmbSource.items.Count; j++)
					{
						if (cmbSource.items.GetItem(j).Value is FunctionType)
						{
							continue;
						}
						if (cmbSource.items.GetItem(j).Value is TimeSeriesType && (TimeSeriesType)cmbSource.items.GetItem(j).Value == timeSeries)
						{
							isUpdating = true;
							cmbSource.SelectedIndex(j);
							isUpdating = false;
							break;
						}
					}
					// No match: the graph's current item is appended and selected, or the
					// selection is cleared if there is none. isUpdating covers both paths.
					if (j >= cmbSource.items.Count)
					{
						isUpdating = true;
						ListItem item = mainForm.Graph.GetCurrentItem();
						if (item != null)
						{
							cmbSource.items.Add(item);
							cmbSource.SelectedIndex(cmbSource.items.Count - 1);
						}
						else
						{
							cmbSource.SelectedIndex(-1);
						}
						isUpdating = false;
					}
				}
			}
		}
		catch (Exception ex)
		{
			// Failures here are only written to the console, not shown to the user.
			Console.Write(ex.ToString());
		}
	}

	private void SelectTimestepOption(object sender, EventArgs e)
	{
		// A user change selects optTimestep1; programmatic changes under isUpdating leave the
		// options alone.
		if (!isUpdating)
		{
			optTimestep1.Checked = true;
		}
	}

	private void PopulateCombos(object sender, EventArgs e)
	{
		TimeSeriesType timeSeriesType = null;
		bool isSeries = false;
		// The caller's isUpdating value is kept so the helpers restore it instead of clearing it.
		// The current combo texts are saved before ResetComboBoxes so matching entries can be
		// reselected by text.
		bool wasUpdating = isUpdating;
		int limit = 10;
		try
		{
			if (mainForm == null || mainForm.Graph == null)
			{
				return;
			}
			if (cmbSource.SelectedIndex() < 0 || cmbSource.SelectedIndex() >= cmbSource.items.Count)
			{
				return;
			}
			string addText = cmbAdd.Text;
			string sumText = cmbSum.Text;
			string subtractText = cmbSubtract.Text;
			string multiplyText = cmbMultiply.Text;
			string divideText = cmbDivide.Text;
			ResetComboBoxes();
			if (cmbSource.items.GetItem(cmbSource.SelectedIndex()).Value is FunctionType)
			{
				FunctionType functionType = (FunctionType)cmbSource.items.GetItem(cmbSource.SelectedIndex()).Value;
				for (int i = 0; i < functionType.Locations.Count; i++)
				{
					timeSeriesType = functionType.Locations[i];
					AddLocationItem(timeSeriesType, functionType.Name);
					// For functions with more than 256 locations, the break comes after adding
					// index 11 (11 > 10), so only 12 entries are listed.
					if (functionType.Locations.Count > 256 && i > limit)
					{
						break;
					}
				}
				SelectItemByKey(cmbAdd, addText, wasUpdating);
				SelectItemByKey(cmbSum, sumText, wasUpdating);
				SelectItemByKey(cmbMultiply, multiplyText, wasUpdating);
				SelectItemByKey(cmbDivide, divideText, wasUpdating);
				SelectItemByKey(cmbSubtract, subtractText, wasUpdating);
				FixEmptyComboSelections(wasUpdating);
			}
			else if (cmbSource.items.GetItem(cmbSource.SelectedIndex()).Value is TimeSeriesType)
			{
				// For a single series, operands come from the first graph function matching its
				// type and units. cmbSum is not filled in this branch.
				timeSeriesType = (TimeSeriesType)cmbSource.items.GetItem(cmbSource.SelectedIndex()).Value;
				isSeries = true;
				FunctionType fn = timeSeriesType.Fn;
				int j;
				FunctionType functionType = null;
				for (j = 0; j < mainForm.Graph.Functions.Count; j++)
				{
					functionType = mainForm.Graph.Functions[j];
					if (functionType.MatchesTypeAndUnits(fn))
					{
						break;
					}
				}
				if (j < mainForm.Graph.Functions.Count)
				{
					for (j = 0; j < functionType.Locations.Count; j++)
					{
						// If that function has more than 256 locations, no operands are added at
						// all.
						if (functionType.Locations.Count > 256)
						{
							break;
						}
						ListItem item = new ListItem(functionType.Locations[j])
						{
							Value = functionType.Locations[j]
						};
						item.SetText(string.Format("{0} {1}", functionType.Locations[j].ID, functionType.Name));
						cmbSubtract.items.Add(item);
						cmbAdd.items.Add(item);
						cmbMultiply.items.Add(item);
						cmbDivide.items.Add(item);
					}
					SelectItemByKey(cmbAdd, addText, wasUpdating);
					SelectItemByKey(cmbSubtract, subtractText, wasUpdating);
					SelectItemByKey(cmbMultiply, multiplyText, wasUpdating);
					SelectItemByKey(cmbDivide, divideText, wasUpdating);
					FixEmptyComboSelections(wasUpdating);
					// Summing is not offered for a single series, so a checked sum option falls
					// back to option 0 of the add group.
					if (optAddSum.Checked)
					{
						optAdd0.Checked = true;
						chkExtendSum.Enabled = false;
					}
				}
			}
			// For a function source, timeSeriesType is the last location added, or null if the
			// function has none. Null clears the units label and stops.
			if (timeSeriesType == null)
			{
				lblUnits.Text = string.Empty;
				return;
			}
			// Default names derive from the ID; for example, "J1" gives "J1_sum", "J1_split" and
			// "J1_stitched".
			txtSumID.Text = timeSeriesType.ID + "_sum";
			txtNewSplitID.Text = timeSeriesType.ID + "_split";
			txtStitchName.Text = timeSeriesType.ID + "_stitched";
			lblUnits.Text = timeSeriesType.Fn.DataUnits;
			// Only user-driven source changes select the matching node in the series tree.
			if (isUpdating)
			{
				return;
			}
			TreeNode node;
			if (mainForm.Graph.TryFindNode(mainForm.Graph.SeriesTree, timeSeriesType, isSeries, out node))
			{
				mainForm.Graph.SelectNode(node, true);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void AddLocationItem(TimeSeriesType timeSeries, string functionName)
	{
		// The same ListItem instance goes into all five operand combos.
		ListItem item = new ListItem(timeSeries)
		{
			Value = timeSeries
		};
		item.SetText(string.Format("{0} {1}", timeSeries.ID, functionName));
		cmbAdd.items.Add(item);
		cmbSum.items.Add(item);
		cmbSubtract.items.Add(item);
		cmbMultiply.items.Add(item);
		cmbDivide.items.Add(item);
	}

	private void FixEmptyComboSelections(bool restoreState)
	{
		// Each combo that holds items but has no selection gets its first entry.
		if (cmbAdd.SelectedIndex() < 0 && cmbAdd.items.Count > 0)
		{
			isUpdating = true;
			cmbAdd.SelectedIndex(0);
			isUpdating = restoreState;
		}
		if (cmbSum.SelectedIndex() < 0 && cmbSum.items.Count > 0)
		{
			isUpdating = true;
			cmbSum.SelectedIndex(0);
			isUpdating = restoreState;
		}
		if (cmbSubtract.SelectedIndex() < 0 && cmbSubtract.items.Count > 0)
		{
			isUpdating = true;
			cmbSubtract.SelectedIndex(0);
			isUpdating = restoreState;
		}
		// Divide and multiply are selected without raising isUpdating, so their change handlers
		// see the flag's current value.
		if (cmbDivide.SelectedIndex() < 0 && cmbDivide.items.Count > 0)
		{
			cmbDivide.SelectedIndex(0);
		}
		if (cmbMultiply.SelectedIndex() < 0 && cmbMultiply.items.Count > 0)
		{
			cmbMultiply.SelectedIndex(0);
		}
	}

	/// <summary>
	/// Linear search for an exact text match. An empty key or no match leaves the combo unchanged.
	/// On a match, isUpdating is raised and then set back to restoreState.
	/// </summary>
	private void SelectItemByKey(ItemGridControl combo, string key, bool restoreState)
	{
		if (!string.IsNullOrEmpty(key))
		{
			int i;
			for (i = 0; i < combo.items.Count && !(combo.items.GetItem(i).GetText() == key); i++)
			{
			}
			if (i < combo.items.Count)
			{
				isUpdating = true;
				combo.SelectedIndex(i);
				isUpdating = restoreState;
			}
		}
	}
}
