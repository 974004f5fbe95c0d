/*
 * Drives time playback and mouse editing for a set of profile renderers held in gclass96_1.
 * SeekToNextChange and the PlaybackTimer handlers move AnimateControl through time steps, while
 * TogglePlayback and AnimateStopCommand_Click switch the play state and the play button's look. A
 * left press runs ResetDragState and then BeginElementDrag, which records the grabbed handle, the
 * drag mode in gclass94_0 and base offsets and inverts. Later mouse moves read that state in
 * DragElement, which writes the edited values to map shapes, lays out the current profile again
 * and copies conduit changes to the other renderers. Every drag therefore depends on MouseDown
 * having run first for the same press.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM.Properties;
using PCSWMM.Utility;
using Nevron.System;
using Nevron.UI.WinForm.Controls;

public partial class ProfileView : UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{
	/// <summary>
	/// Finds the next time step at which any profile point's water level rises above its Slope
	/// value after having been at or below it, and moves the slider there. Points from every
	/// renderer are flattened into two parallel lists, the state at the start step is recorded, and
	/// the steps are then scanned forward from there.
	/// </summary>
	private void SeekToNextChange()
	{
		if (this.gclass96_1 == null || this.mainForm.gclass1_0 == null)
		{
			return;
		}
		// list[k] is a node and list2[k] is the Slope of the point that produced it. A node that
		// appears in several renderers, or at several points, is added once for each appearance.
		List<NodeElevationData> list = new List<NodeElevationData>();
		List<double> list2 = new List<double>();
		for (int i = 0; i < this.gclass96_1.Length; i++)
		{
			if (this.gclass96_1[i] != null && this.gclass96_1[i].Nodes.Count != 0 && this.gclass96_1[i].PointCount != 0)
			{
				for (int j = 0; j < this.gclass96_1[i].PointCount; j++)
				{
					// Each point finds its node through ItemIndex, so points need not follow the
					// order of Nodes.
					NodeElevationData item = this.gclass96_1[i].Nodes[this.gclass96_1[i].gclass91_0[j].ItemIndex];
					list.Add(item);
					list2.Add(this.gclass96_1[i].gclass91_0[j].Slope);
				}
			}
		}
		if (list.Count == 0)
		{
			return;
		}
		// If TryGetSeriesValue fails, the method returns before the timer is touched, so playback
		// state is left unchanged.
		int currentStep = 0;
		if (!this.TryGetSeriesValue(this.mainForm.gclass1_0.string_108, ref currentStep))
		{
			return;
		}
		// The timer stays off while the search runs and while any dialog is shown. It is turned
		// back on at the end only if IsPlaying is set.
		this.PlaybackTimer.Enabled = false;
		int startStep;
		// At the last step the search wraps to step 1, and step 0 is also raised to 1. Example:
		// with ElapsedTicks 50, a current step of 50 gives startStep 1, while a current step of 12
		// gives startStep 12.
		if (currentStep == (int)this.ElapsedTicks)
		{
			startStep = 1;
		}
		else
		{
			startStep = currentStep;
		}
		if (startStep == 0)
		{
			startStep = 1;
		}
		// At the start step a node counts as above when its level is greater than or equal to its
		// Slope value, while the scan below needs strictly greater. A node that sits exactly on
		// its value at the start is therefore already counted as above. Nodes with no WaterLevels
		// stay false.
		bool[] aboveAtStart = new bool[list.Count];
		for (int k = 0; k < list.Count; k++)
		{
			NodeElevationData node = list[k];
			if (node.WaterLevels != null && (double)node.WaterLevels[startStep] >= list2[k])
			{
				aboveAtStart[k] = true;
			}
		}
		bool found = false;
		int l = startStep;
		// A node whose level falls to or below its value is cleared, so a later rise counts as a
		// change. Example: with a value of 2.0 and levels 2.5, 1.8, 2.1 from startStep, the node
		// starts above, is cleared at the second step and is found at the third.
		for (; l < (int)this.ElapsedTicks; l++)
		{
			for (int nodeIndex = 0; nodeIndex < list.Count; nodeIndex++)
			{
				NodeElevationData otherNode = list[nodeIndex];
				if (otherNode.WaterLevels != null && (double)otherNode.WaterLevels[l] > list2[nodeIndex])
				{
					if (!aboveAtStart[nodeIndex])
					{
						found = true;
						break;
					}
				}
				else
				{
					aboveAtStart[nodeIndex] = false;
				}
			}
			if (found)
			{
				if (this.IsPlaying)
				{
					// While playing, the target is set two steps before the step where the change
					// was found, and the resumed timer continues from there.
					l -= 2;
				}
				break;
			}
		}
		if (found)
		{
			// The step index becomes a DateTime through FrameTimes and is then matched against
			// gclass93_0.Timestamps to get the slider position. If no timestamp matches, the
			// slider stays where it is but the panel is still redrawn.
			DateTime t = this.FrameTimes[l];
			for (int n = 0; n < this.gclass93_0.Timestamps.Length; n++)
			{
				if (this.gclass93_0.Timestamps[n] == t)
				{
					this.AnimateControl.SetCurrentValue(n);
					break;
				}
			}
			if (this.ChangeStepToggle.Checked)
			{
				this.ChangeStepToggle.Checked = false;
				this.SyncProfileIndex();
			}
			this.RefreshProfilePanel();
			this.pnlProfile.Focus();
		}
		else if (startStep > 1)
		{
			// If no change was found after a start later than step 1, the user is asked whether to
			// search again. On OK the slider goes to the last timestamp and the method runs again,
			// so the step it reads can equal ElapsedTicks and the search wraps to step 1.
			if (this.FrameTimes != null && currentStep < this.FrameTimes.Length && FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5888"), this.FrameTimes[startStep]) + Localizer2.GetLocalizedString("5889"), AppConstants.WaitCaption, MessageButtons.const_1, MessageBoxIcon.Question) == DlgResult.OK)
			{
				this.AnimateControl.SetCurrentValue(this.gclass93_0.Timestamps.Length - 1);
				this.SeekToNextChange();
			}
		}
		else
		{
			// A search that began at step 1 and found nothing covered every step, so the user is
			// only told and nothing moves.
			FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("5890"), AppConstants.WaitCaption, MessageButtons.const_0, MessageBoxIcon.Asterisk);
		}
		if (this.IsPlaying)
		{
			this.PlaybackTimer.Enabled = true;
		}
	}

	/// <summary>
	/// Reads the playback options from the registry, each with a fallback: speed 1, which is also
	/// applied at once as the timer interval, looping on, file name and date off, and CommandReset
	/// off under ShowOverviewKey.
	/// </summary>
	private void LoadPlaybackSettings()
	{
		this.PlaybackSpeed = AppHelpers.ReadRegistryInt("Profile", "General", "PlayBackSpeed", 1);
		this.PlaybackTimer.Interval = this.PlaybackSpeed;
		this.LoopEnabled = AppHelpers.ReadRegistryBool("Profile", "General", "LoopOn", true);
		this.IncludeFileName = AppHelpers.ReadRegistryBool("Profile", "General", "IncludeFileName", false);
		this.IncludeFileDate = AppHelpers.ReadRegistryBool("Profile", "General", "IncludeFileDate", false);
		this.CommandReset.Checked = AppHelpers.ReadRegistryBool("Profile", "General", ShowOverviewKey, false);
	}

	private void PlaybackTimer_Tick(object sender, EventArgs e)
	{
		try
		{
			// isAnimating blocks re-entry. Application.DoEvents below handles queued messages,
			// which can include another Tick of this same timer while this one is still running.
			if (this.PlaybackTimer.Enabled && !this.isAnimating)
			{
				// Once the slider passes RangeEnd and CommandShare is checked, playback ends
				// through CommandShare_Click and the stop handler, with no looping. Otherwise
				// LoopEnabled chooses between rewinding to RangeStart and stopping.
				if (this.AnimateControl.GetCurrentValue() > this.AnimateControl.RangeEnd)
				{
					if (this.CommandShare.Checked)
					{
						this.PlaybackTimer.Enabled = false;
						this.CommandShare_Click(null, null);
						this.AnimateStopCommand_Click(null, null);
						return;
					}
					if (this.LoopEnabled)
					{
						this.AnimateControl.SetCurrentValue(this.AnimateControl.RangeStart);
					}
					else
					{
						this.AnimateStopCommand_Click(null, null);
						return;
					}
				}
				this.isAnimating = true;
				int frame = this.AnimateControl.GetCurrentValue();
				// The value read is written back unchanged; this method itself never adds to the
				// slider value.
				this.AnimateControl.SetCurrentValue(frame);
				Application.DoEvents();
				if (this.CommandShare.Checked)
				{
					this.Recorder.CaptureFrame();
				}
				// With RequiresDelay set, the tick waits 300 ms on the UI thread and then toggles
				// playback, which pauses it because IsPlaying is set. TogglePlayback also clears
				// RequiresDelay.
				if (this.RequiresDelay)
				{
					Thread.Sleep(300);
					this.ncommand_29_Click(null, null);
				}
				this.isAnimating = false;
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
			// An error stops the timer only while CommandShare is checked; otherwise playback
			// continues after the dialog.
			if (this.CommandShare.Checked)
			{
				this.CommandShare.Checked = false;
				this.PlaybackTimer.Enabled = false;
			}
		}
	}

	/// <summary>
	/// Stops playback and rewinds to RangeStart, giving the play button the same image, caption and
	/// tooltip as the pause branch of TogglePlayback. Pausing keeps the current frame, while this
	/// handler resets it.
	/// </summary>
	private void AnimateStopCommand_Click(object sender, CommandEventArgs e)
	{
		this.PlaybackTimer.Enabled = false;
		this.IsPlaying = false;
		this.AnimatePlayCommand.Properties.ImageInfo.Image = Resources.Play24;
		this.AnimatePlayCommand.Properties.Text = CaptionOptions;
		this.AnimatePlayCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.AnimatePlayCommand.Properties.Text) + GetTooltipHints()[1];
		this.AnimateControl.SetCurrentValue(this.AnimateControl.RangeStart);
		this.barAnimate.Refresh();
	}

	private void ncommand_29_Click(object sender, CommandEventArgs e)
	{
		this.TogglePlayback();
	}

	/// <summary>
	/// Does nothing until FrameTimes and Timestamps exist. The animation data is rebuilt when the
	/// slider maximum lags the timestamps; for example, 100 timestamps with a maximum of 90 fails
	/// the check 90 &gt;= 98. Every call marks the view dirty and clears RequiresDelay.
	/// </summary>
	internal void TogglePlayback()
	{
		if (this.FrameTimes != null && this.gclass93_0.Timestamps != null)
		{
			if (this.AnimateControl.GetMaximum() < this.gclass93_0.Timestamps.Length - 2)
			{
				this.RefreshAnimationData();
			}
			try
			{
				this.IsDirty = true;
				this.RequiresDelay = false;
				if (this.IsPlaying)
				{
					this.PlaybackTimer.Enabled = false;
					this.IsPlaying = false;
					this.AnimatePlayCommand.Properties.ImageInfo.Image = Resources.Play24;
					this.AnimatePlayCommand.Properties.Text = CaptionOptions;
					this.AnimatePlayCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.AnimatePlayCommand.Properties.Text) + GetTooltipHints()[1];
				}
				else
				{
					// Starting playback first leaves change-step mode, in the same way
					// SeekToNextChange does when it moves the slider.
					if (this.ChangeStepToggle.Checked)
					{
						this.ChangeStepToggle.Checked = false;
						this.SyncProfileIndex();
						this.RefreshProfilePanel();
					}
					this.IsPlaying = true;
					this.AnimatePlayCommand.Properties.ImageInfo.Image = Resources.Pause24;
					this.AnimatePlayCommand.Properties.Text = CaptionAnimate;
					// In the playing state the tooltip ends with CaptionTitle instead of
					// GetTooltipHints()[1], which the paused and stopped states use.
					this.AnimatePlayCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", this.AnimatePlayCommand.Properties.Text) + CaptionTitle;
					this.PlaybackTimer.Enabled = true;
				}
				this.barAnimate.Refresh();
				this.pnlProfile.Focus();
			}
			catch (Exception e)
			{
				AppHelpers.ShowErrorDialog(e, null);
			}
		}
	}

	/// <summary>
	/// Loads the favorite profile chosen in gcontrol7_0. It acts only when the index differs from
	/// LastSelectedIndex and no profile is being loaded. The slider's range and frame are saved
	/// before the load and put back afterwards if they changed.
	/// </summary>
	private void ApplyProfileSelection(object sender, EventArgs e)
	{
		try
		{
			if (this.gcontrol7_0.SelectedIndex() >= 0)
			{
				if (this.gcontrol7_0.SelectedIndex() != this.LastSelectedIndex)
				{
					string text = this.gcontrol7_0.Text.Trim();
					if (!this.isLoadingProfile)
					{
						this.IsDirty = true;
						// An empty name clears the current chart and turns off the animation
						// controls. LoadFavoriteProfile is still called with the empty text.
						if (string.IsNullOrEmpty(text) && this.GetCurrentProfile() != null)
						{
							this.GetCurrentProfile().ResetChart();
							this.RefreshProfilePanel();
							this.AnimatePlayCommand.Enabled = false;
							this.AnimateControl.Enabled = false;
						}
						int rangeStart = this.AnimateControl.RangeStart;
						int rangeEnd = this.AnimateControl.RangeEnd;
						int currentFrame = this.AnimateControl.GetCurrentValue();
						this.IsSavingProfile = true;
						// If the load fails, the user can delete the favorite: on Yes it is
						// removed from the project's Profiles when present and from the list
						// items, and the selection is cleared. LastSelectedIndex is updated only
						// after a successful load.
						if (!this.mainForm.gclass34_0.LoadFavoriteProfile(text, false, null))
						{
							string profileName = this.gcontrol7_0.Text.Trim();
							if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("5891"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
							{
								this.gcontrol7_0.SelectedIndex();
								if (this.mainForm.GetActiveProject().Profiles.ContainsKey(profileName))
								{
									this.mainForm.GetActiveProject().Profiles.Remove(profileName);
								}
								this.gcontrol7_0.items.RemoveText(this.gcontrol7_0.Text);
								this.mainForm.RefreshStatusSafe(false);
								this.mainForm.DetailsPanel.SetPendingRefresh(true);
								this.gcontrol7_0.SelectedIndex(-1);
								this.gcontrol7_0.Text = null;
								this.gcontrol7_0.Invalidate();
							}
						}
						else
						{
							if (this.AnimateControl.RangeStart != rangeStart || this.AnimateControl.RangeEnd != rangeEnd)
							{
								this.AnimateControl.SetRange(rangeStart, rangeEnd);
							}
							if (this.AnimateControl.GetCurrentValue() != currentFrame)
							{
								this.AnimateControl.SetValueClamped(currentFrame);
							}
							this.mainForm.RefreshAttributesAsync();
							this.RefreshProfileView2();
							this.LastSelectedIndex = this.gcontrol7_0.SelectedIndex();
						}
					}
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Refreshes the table view in full when IsCommand5On reports true; otherwise the table
	/// refreshes only through RefreshIfSelected.
	/// </summary>
	private void RefreshProfileView2()
	{
		if (this.mainForm.GIStable.IsCommand5On())
		{
			this.mainForm.RefreshStableView();
			return;
		}
		this.mainForm.GIStable.RefreshIfSelected();
	}

	/// <summary>
	/// Builds one label per comma-separated ID: PrintMenuTitle if the project has a link with that
	/// trimmed ID, SaveMenuLabel if not, joined with commas. A single ID returns an empty string.
	/// Example: "C1, C9" with only C1 found gives PrintMenuTitle + "," + SaveMenuLabel.
	/// </summary>
	internal string BuildLinkStatusText(string ids)
	{
		string result = string.Empty;
		char[] separator = new char[]
		{
			','
		};
		string[] parts = ids.Split(separator);
		if (parts.Length < 2)
		{
			return result;
		}
		for (int i = 0; i < parts.Length; i++)
		{
			if (parts[i] != null)
			{
				parts[i] = parts[i].Trim();
			}
			string text;
			if (this.mainForm.GetActiveProject().FindLinkInAnyList(parts[i]) != null)
			{
				text = AppConstants.PrintMenuTitle;
			}
			else
			{
				text = AppConstants.SaveMenuLabel;
			}
			if (i == 0)
			{
				result = text;
			}
			else
			{
				result = result + "," + text;
			}
		}
		return result;
	}

	private void pnlProfile_MouseDown(object sender, MouseEventArgs e)
	{
		try
		{
			// Presses are ignored while CommandShare is checked, in the same way mouse moves are.
			if (!this.CommandShare.Checked)
			{
				this.ResetDragState(e);
				ProfileRenderer renderer = null;
				// The first renderer whose bounds hold the press wins. A press outside every
				// renderer leaves renderer null, and null is passed to SelectPanel whenever it
				// differs from the current profile.
				for (int i = 0; i < this.gclass96_1.Length; i++)
				{
					if (this.gclass96_1[i] != null && this.gclass96_1[i].bounds.Contains(e.Location))
					{
						renderer = this.gclass96_1[i];
						break;
					}
				}
				if (renderer != this.GetCurrentProfile())
				{
					this.SelectPanel(renderer);
					this.SyncFavoriteSelection();
				}
				if (e.Button == MouseButtons.Left)
				{
					// With CommandPreview checked, an element drag is set up first, and a pan or
					// an overview drag can also start on the same press. The overview drag is
					// tried before panning and needs CommandReset, a pending layout and a press
					// inside HighlightBounds.
					if (this.CommandPreview.Checked)
					{
						this.BeginElementDrag(e);
					}
					if (this.CommandReset.Checked && this.GetCurrentProfile() != null && this.GetCurrentProfile().gclass96_0.HasPendingLayout && this.GetCurrentProfile().gclass96_0.HighlightBounds.Contains(e.Location))
					{
						this.IsDraggingOverview = true;
					}
					else if (this.GetCurrentProfile() != null && this.GetCurrentProfile().HitTest(e.Location))
					{
						this.IsPanning = true;
						this.GetCurrentProfile().BeginDrag(e.Location);
					}
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Must run at the start of every press. It clears all six handle flags, the overview and pan
	/// flags and gclass94_0.IsActive, and it stores the press position both as a Point and as
	/// floats. leftButtonDown records whether the left button began the press, and MouseMove drags
	/// only while it is set.
	/// </summary>
	private void ResetDragState(MouseEventArgs e)
	{
		this.MouseDownPoint = new Point(e.X, e.Y);
		this.gclass94_0.IsActive = false;
		this.IsDraggingOverview = false;
		this.IsPanning = false;
		this.MouseDownX = (float)e.X;
		this.MouseDownY = (float)e.Y;
		// LastMouseX/Y are not updated in this code during moves. The selection check in MouseMove
		// therefore tests where the press began.
		this.LastMouseX = (float)e.X;
		this.LastMouseY = (float)e.Y;
		this.leftButtonDown = (e.Button == MouseButtons.Left);
		this.IsDraggingInStart = false;
		this.IsDraggingOutStart = false;
		this.IsDraggingInElevation = false;
		this.IsDraggingOutOffset = false;
		this.IsDraggingInOffset = false;
		this.IsDraggingOutElevation = false;
	}

	private void BeginElementDrag(MouseEventArgs e)
	{
		if (this.GetCurrentProfile() != null && this.GetCurrentProfile().gclass91_0 != null)
		{
			// Indices alternate node and conduit entries: nodes at even offsets 2*k and the
			// conduit after a node at 2*k+1, both shifted by startIndex. Example: HotIndex 3 gives
			// entry 6 with startIndex 0, or 10 with startIndex 4. An entry past the end falls back
			// to HotIndex*2 without the shift.
			int entryIndex = (this.GetCurrentProfile().startIndex == 0) ? (this.GetCurrentProfile().HotIndex * 2) : (this.GetCurrentProfile().startIndex + this.GetCurrentProfile().HotIndex * 2);
			if (entryIndex >= this.GetCurrentProfile().Indices.Count)
			{
				entryIndex = this.GetCurrentProfile().HotIndex * 2;
			}
			NodeElevationData node = null;
			if (entryIndex >= 0 && entryIndex < this.GetCurrentProfile().Indices.Count)
			{
				node = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[entryIndex]];
			}
			// gclass94_0 keeps copies of the grabbed node and conduit made with CopyFrom, so later
			// edits to the originals do not change them. Each copy is null when no element was
			// found.
			this.gclass94_0.gclass89_0 = new NodeElevationData();
			if (node != null)
			{
				this.gclass94_0.gclass89_0.CopyFrom(node);
			}
			else
			{
				this.gclass94_0.gclass89_0 = null;
			}
			if (this.GetCurrentProfile().IsOnHotNodeX(e.X, e.Y))
			{
				this.DragStartValue = (float)this.GetCurrentProfile().GetLabelExtent(true);
				this.IsDraggingInStart = true;
				this.gclass94_0.genum15_0 = ViewMode2.Value0;
			}
			// If both hot-node tests hit, this later test overwrites DragStartValue and the mode,
			// though both flags stay set.
			if (this.GetCurrentProfile().IsOnHotNodeY(e.X, e.Y))
			{
				this.DragStartValue = (float)this.GetCurrentProfile().GetLabelExtent(false);
				this.IsDraggingOutStart = true;
				this.gclass94_0.genum15_0 = ViewMode2.Value1;
			}
			if (this.GetCurrentProfile().startIndex == 0)
			{
				// The conduit comes from ReservedIndex rather than HotIndex. Example:
				// ReservedIndex 3 with startIndex 0 gives entry 7, whose node is at entry 6.
				entryIndex = this.GetCurrentProfile().ReservedIndex * 2 + 1;
			}
			else
			{
				entryIndex = this.GetCurrentProfile().ReservedIndex * 2 + this.GetCurrentProfile().startIndex + 1;
			}
			ConduitLink conduit = null;
			// The entry must be above 0 because the entry before it is read. This reassigns node
			// to the node just before the conduit, replacing the hot node found earlier.
			if (entryIndex > 0 && entryIndex < this.GetCurrentProfile().Indices.Count)
			{
				conduit = this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[entryIndex]];
				node = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[entryIndex - 1]];
			}
			this.gclass94_0.gclass87_0 = new ConduitLink();
			if (conduit != null)
			{
				this.gclass94_0.gclass87_0.CopyFrom(conduit);
			}
			else
			{
				this.gclass94_0.gclass87_0 = null;
			}
			if (this.GetCurrentProfile().HitTestMiddleHandle(e.X, e.Y))
			{
				// conduit is not null-checked here, unlike in the two tests below.
				this.ElevationAtDragStart = conduit.method_27();
				this.IsDraggingInElevation = true;
				this.gclass94_0.genum15_0 = ViewMode2.Value4;
			}
			// The start handle edits the offset at the node before the conduit, through
			// DragOutOffset. The end and center handles use the node after the conduit. The center
			// handle sets its mode last, overriding the one BeginOffsetDrag chose.
			if (this.GetCurrentProfile().HitTestStartHandle(e.X, e.Y))
			{
				this.IsDraggingOutOffset = true;
				this.BeginOffsetDrag(conduit, node, true);
			}
			if (conduit != null && node != null && this.GetCurrentProfile().HitTestEndHandle(e.X, e.Y))
			{
				this.IsDraggingInOffset = true;
				this.BeginOffsetDrag(conduit, node, false);
			}
			if (conduit != null && node != null && this.GetCurrentProfile().HitTestCenterHandle(e.X, e.Y))
			{
				this.IsDraggingOutElevation = true;
				this.BeginOffsetDrag(conduit, node, false);
				this.gclass94_0.genum15_0 = ViewMode2.Value5;
			}
		}
	}

	/// <summary>
	/// Sets the inverts and base offsets that DragElement's offset drags subtract from. When
	/// conduit.string_4 matches the node before the conduit (case-insensitive, trimmed),
	/// InvertElevIn comes from segment ReservedIndex and InvertElevOut from the next segment;
	/// otherwise they are swapped and the start handle's mode flips from Value2 to Value3. If
	/// either argument is null, nothing changes and the previous bases stay.
	/// </summary>
	private void BeginOffsetDrag(ConduitLink conduit, NodeElevationData node, bool atStartHandle)
	{
		if (conduit != null && node != null)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(conduit.string_4, node.string_0))
			{
				this.InvertElevIn = this.ReadInvertElevation("InvertElev", this.GetCurrentProfile().ReservedIndex);
				this.InvertElevOut = this.ReadInvertElevation("InvertElev", this.GetCurrentProfile().ReservedIndex + 1);
				if (atStartHandle)
				{
					this.gclass94_0.genum15_0 = ViewMode2.Value2;
				}
				else
				{
					this.gclass94_0.genum15_0 = ViewMode2.Value3;
				}
			}
			else
			{
				this.InvertElevIn = this.ReadInvertElevation("InvertElev", this.GetCurrentProfile().ReservedIndex + 1);
				this.InvertElevOut = this.ReadInvertElevation("InvertElev", this.GetCurrentProfile().ReservedIndex);
				if (!atStartHandle)
				{
					this.gclass94_0.genum15_0 = ViewMode2.Value2;
				}
				else
				{
					this.gclass94_0.genum15_0 = ViewMode2.Value3;
				}
			}
			this.InOffsetBase = conduit.method_28("InOffset");
			this.OutOffsetBase = conduit.method_28("OutOffset");
		}
	}

	/// <summary>
	/// Returns 0 when the segment's node is missing or hidden, when no layer is named by its
	/// FontName, or when its shape is missing. The explicit cast to TGIS_LayerVector throws
	/// InvalidCastException if the viewer returns a layer of another kind.
	/// </summary>
	private float ReadInvertElevation(string fieldName, int segmentIndex)
	{
		float result = 0f;
		NodeElevationData node = this.GetCurrentProfile().GetNodeOfSegment(segmentIndex);
		if (node != null && !node.IsLabelHidden())
		{
			TGIS_LayerVector layer = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(node.FontName);
			TGIS_Shape shape = null;
			if (layer != null)
			{
				shape = layer.GetShape(node.ShapeId);
			}
			if (shape == null)
			{
				return result;
			}
			AppHelpers.TryParseFloat(AppHelpers.GetShapeFieldString(shape, fieldName), out result);
		}
		return result;
	}

	/// <summary>
	/// Snaps a size to the nearest diameter in the imperial or metric table, clamping to the
	/// table's ends; a size equal to the midpoint rounds up. Example: with 12, 15, 18, a size of
	/// 13.4 gives 12 and 13.5 gives 15. EPANET projects, and calls with no project, return the size
	/// unchanged.
	/// </summary>
	private float SnapToPipeSize(float size)
	{
		if (this.mainForm != null && this.mainForm.GetActiveProject() != null)
		{
			if (this.mainForm.IsEpanetEngine())
			{
				return size;
			}
			float result = size;
			float[] diameters;
			if (this.mainForm.GetActiveProject().UnitSystem == FieldCatalog.TUnitSystem.US)
			{
				diameters = FormPipeSizing.ImperialDiameters;
			}
			else
			{
				diameters = FormPipeSizing.MetricDiameters;
			}
			if (size < diameters[0])
			{
				result = diameters[0];
			}
			else if (size > diameters[diameters.Length - 1])
			{
				result = diameters[diameters.Length - 1];
			}
			else
			{
				// The search assumes an ascending table. An exact table value never satisfies the
				// strict comparisons, so result keeps that same value.
				int i = 0;
				while (i < diameters.Length - 1)
				{
					if (diameters[i] < size && size < diameters[i + 1])
					{
						float midpoint = diameters[i + 1] - diameters[i];
						midpoint /= 2f;
						midpoint = diameters[i] + midpoint;
						if (size < midpoint)
						{
							result = diameters[i];
							break;
						}
						result = diameters[i + 1];
						break;
					}
					else
					{
						i++;
					}
				}
			}
			return result;
		}
		return size;
	}

	private void pnlProfile_MouseMove(object sender, MouseEventArgs e)
	{
		try
		{
			if (!this.CommandShare.Checked)
			{
				// HasSelection is cleared on every move, including plain hovering.
				this.pnlProfile.HasSelection = false;
				if (e.Button == MouseButtons.Left)
				{
					if (this.leftButtonDown)
					{
						if (this.IsDraggingOverview)
						{
							if (this.GetCurrentProfile() == null || this.GetCurrentProfile().gclass96_0 == null)
							{
								return;
							}
							this.GetCurrentProfile().gclass96_0.ShowPreviewAt(e.Location);
						}
						else if (this.IsPanning)
						{
							if (this.GetCurrentProfile() == null)
							{
								return;
							}
							this.GetCurrentProfile().DragTo(e.Location);
							this.pnlProfile.Refresh();
						}
						else
						{
							// Example for the cursor check below: a press at X 100 and a move to X
							// 106 differ by 6, which is over 5 and shows DragCursor in
							// CommandDescribe mode.
							this.isDragging = true;
							if (this.CommandPreview.Checked)
							{
								this.DragElement(e);
							}
							else if ((this.CommandRefresh.Checked || this.CommandDescribe.Checked) && this.GetCurrentProfile() != null)
							{
								PointF point = new PointF(this.LastMouseX, this.LastMouseY);
								if (this.GetCurrentProfile().bounds.Contains(point))
								{
									if (this.CommandDescribe.Checked && Math.Abs(e.X - this.MouseDownPoint.X) > 5)
									{
										this.pnlProfile.Cursor = this.DragCursor;
									}
									this.UpdateSelectionRect(e);
								}
							}
						}
					}
				}
				else if (e.Button == MouseButtons.None && this.CommandDescribe.Checked)
				{
					this.UpdateHoverCursor(e);
				}
			}
		}
		catch (Exception e2)
		{
			AppHelpers.ShowErrorDialog(e2, null);
		}
	}

	/// <summary>
	/// Copies the edited node's elevations onto every other appearance of the same node ID, then
	/// lays out each profile that changed. With skipCurrent set, the current profile is skipped because
	/// it was already updated. Virtual nodes are never changed.
	/// </summary>
	private void PropagateNodeChanges(NodeElevationData node, bool skipCurrent)
	{
		if (node != null && this.gclass96_1 != null)
		{
			for (int i = 0; i < this.gclass96_1.Length; i++)
			{
				if (this.gclass96_1[i] != null)
				{
					if (!skipCurrent || this.gclass96_1[i] != this.GetCurrentProfile())
					{
						bool changed = false;
						for (int j = 0; j < this.gclass96_1[i].Nodes.Count; j++)
						{
							NodeElevationData other = this.gclass96_1[i].Nodes[j];
							// Nodes are matched by exact, case-sensitive string_0 equality, unlike
							// the case-insensitive match in BeginOffsetDrag. The panel is redrawn
							// once for each renderer that changed.
							if (other != null && !other.IsLabelHidden() && other.string_0 == node.string_0)
							{
								changed = true;
								other.TopElevation = node.TopElevation;
								other.DisplayElevation = node.DisplayElevation;
								other.InvertElevation = node.InvertElevation;
							}
						}
						if (changed)
						{
							this.gclass96_1[i].LayoutPoints();
							this.RefreshProfilePanel();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Works like PropagateNodeChanges for conduits, with the same ID match and skipCurrent rule.
	/// Only float_1 through float_5 and double_0 are copied, and every conduit is checked with no
	/// hidden test.
	/// </summary>
	private void PropagateLinkChanges(ConduitLink conduit, bool skipCurrent)
	{
		if (conduit != null && this.gclass96_1 != null)
		{
			for (int i = 0; i < this.gclass96_1.Length; i++)
			{
				if (this.gclass96_1[i] != null)
				{
					if (!skipCurrent || this.gclass96_1[i] != this.GetCurrentProfile())
					{
						bool changed = false;
						for (int j = 0; j < this.gclass96_1[i].Conduits.Count; j++)
						{
							ConduitLink other = this.gclass96_1[i].Conduits[j];
							if (other.string_0 == conduit.string_0)
							{
								changed = true;
								other.float_2 = conduit.float_2;
								other.float_3 = conduit.float_3;
								other.float_4 = conduit.float_4;
								other.float_5 = conduit.float_5;
								other.float_1 = conduit.float_1;
								other.double_0 = conduit.double_0;
							}
						}
						if (changed)
						{
							this.gclass96_1[i].LayoutPoints();
							this.RefreshProfilePanel();
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Applies one drag step. A hot node in range goes to SetNodeDepth or SetNodeLeftOffset and the
	/// method returns. Otherwise the reserved conduit is edited, but only if IsClosed() is true and
	/// method_7 and vmethod_0 are false. The conduit needs a ReservedIndex from 0 up to but not
	/// including endIndex/2.
	/// </summary>
	private void DragElement(MouseEventArgs e)
	{
		if (!this.CanEditProfile())
		{
			return;
		}
		int index;
		if (this.CanDragInElevation && this.leftButtonDown && this.GetCurrentProfile().HotIndex >= 0 && this.GetCurrentProfile().HotIndex <= this.GetCurrentProfile().endIndex / 2)
		{
			if (this.GetCurrentProfile().startIndex == 0)
			{
				index = this.GetCurrentProfile().Indices[this.GetCurrentProfile().HotIndex * 2];
			}
			else
			{
				index = this.GetCurrentProfile().startIndex + this.GetCurrentProfile().HotIndex * 2;
				if (index >= this.GetCurrentProfile().Indices.Count)
				{
					index = this.GetCurrentProfile().HotIndex * 2;
				}
				index = this.GetCurrentProfile().Indices[index];
			}
			NodeElevationData node = this.GetCurrentProfile().Nodes[index];
			if (node.IsLabelHidden())
			{
				return;
			}
			this.LastNodeId = node.string_0;
			if (this.IsDraggingInStart)
			{
				this.SetNodeDepth(node, this.GetCurrentProfile().GetValueAtX(e.Y));
				return;
			}
			if (this.IsDraggingOutStart)
			{
				this.SetNodeLeftOffset(node, this.GetCurrentProfile().GetValueAtX(e.Y));
				return;
			}
		}
		if (!this.CanDragOutElevation || !this.leftButtonDown || this.GetCurrentProfile().ReservedIndex < 0 || this.GetCurrentProfile().ReservedIndex >= this.GetCurrentProfile().endIndex / 2)
		{
			return;
		}
		index = (this.GetCurrentProfile().startIndex == 0) ? (this.GetCurrentProfile().ReservedIndex * 2 + 1) : (this.GetCurrentProfile().ReservedIndex * 2 + this.GetCurrentProfile().startIndex + 1);
		if (index >= this.GetCurrentProfile().Indices.Count)
		{
			return;
		}
		ConduitLink conduit = this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[index]];
		if (conduit.IsClosed() && !conduit.method_7() && !conduit.vmethod_0())
		{
			this.LastElementId = conduit.string_0;
			if (this.GetCurrentProfile().OverbankScale > 0f && this.IsDraggingInElevation)
			{
				// delta is the vertical pixel movement since the press divided by OverbankScale.
				// Example: a press at Y 200, now at Y 230, with scale 10 gives 3.0. The scale is
				// tested before each division, so a scale of 0 edits nothing.
				this.ResizeSectionWidth(conduit, this.ElevationAtDragStart - (float)(e.Y - this.MouseDownPoint.Y) / this.GetCurrentProfile().OverbankScale, index);
				return;
			}
			if (this.GetCurrentProfile().OverbankScale > 0f && this.IsDraggingOutElevation)
			{
				this.AdjustSectionOffset(conduit, (float)(e.Y - this.MouseDownPoint.Y) / this.GetCurrentProfile().OverbankScale, index);
				return;
			}
			if (this.GetCurrentProfile().OverbankScale > 0f && this.IsDraggingOutOffset)
			{
				this.DragOutOffset(conduit, (float)(e.Y - this.MouseDownPoint.Y) / this.GetCurrentProfile().OverbankScale, index);
				return;
			}
			if (this.GetCurrentProfile().OverbankScale > 0f && this.IsDraggingInOffset)
			{
				this.DragInOffset(conduit, (float)(e.Y - this.MouseDownPoint.Y) / this.GetCurrentProfile().OverbankScale, index);
				return;
			}
		}
	}

	/// <summary>
	/// Editing is allowed only with a current profile whose gclass91_0 is set and CommandPreview
	/// checked, and only while the realtime run manager reports false for both method_0 and
	/// method_1.
	/// </summary>
	private bool CanEditProfile()
	{
		if (this.GetCurrentProfile() != null && this.GetCurrentProfile().gclass91_0 != null)
		{
			bool canEdit = this.CommandPreview.Checked;
			if (this.mainForm.GetRealtimeRunManager().method_0() || this.mainForm.GetRealtimeRunManager().method_1())
			{
				canEdit = false;
			}
			return canEdit;
		}
		return false;
	}

	/// <summary>
	/// Sets the offset at the conduit end that lies at node index + 1, clamped to 0 or more.
	/// Unless the node's int_0 is 2, offset plus float_1 may not exceed the node's top minus its
	/// invert.
	/// </summary>
	private void DragInOffset(ConduitLink conduit, float delta, int index)
	{
		TGIS_Shape shape;
		if (!conduit.TryGetShape(out shape))
		{
			return;
		}
		// When HasValidConduits is true, the fields hold offsets and the new offset is the base
		// minus delta. Otherwise the base is an elevation: the invert is subtracted, and the
		// written text adds the node invert back. Example: base 102.5, invert 100 and delta 0.5
		// give offset 2.0, written as 102.
		bool offsetMode = this.mainForm.HasValidConduits();
		double storedValue = (double)conduit.float_3;
		if (AppHelpers.EqualsIgnoreCaseTrimmed(this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index + 1]].string_0, conduit.string_5))
		{
			// Comparing the values rounded to 3 decimals means moves too small to change that text
			// cause no write, layout or propagation.
			string oldOutText = string.Empty + Math.Round((double)conduit.float_3, 3).ToString();
			if (offsetMode)
			{
				conduit.float_3 = this.OutOffsetBase - delta;
			}
			else
			{
				conduit.float_3 = this.OutOffsetBase - this.InvertElevOut - delta;
			}
			string outOffsetField = "OutOffset";
			if (conduit.float_3 < 0f)
			{
				conduit.float_3 = 0f;
			}
			NodeElevationData outletNode = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index + 1]];
			// Unless Priority is 2, the offset plus float_1 may not rise above the node's top
			// minus its invert. Example: top 105, invert 100 and float_1 1.2 allow an offset of at
			// most 3.8.
			if (outletNode.Priority != 2 && conduit.float_3 + conduit.float_1 > outletNode.TopElevation - outletNode.InvertElevation)
			{
				conduit.float_3 = outletNode.TopElevation - outletNode.InvertElevation - conduit.float_1;
			}
			string text = string.Empty + Math.Round((double)conduit.float_3, 3).ToString();
			if (!offsetMode)
			{
				storedValue = (double)conduit.float_3 + (double)outletNode.InvertElevation;
			}
			if (oldOutText != text)
			{
				this.gclass94_0.IsActive = true;
				if (!offsetMode)
				{
					text = string.Empty + Math.Round(storedValue, 3).ToString();
				}
				// The shape field is written first. The conduit is then stored back at its entry,
				// the current profile is laid out again, and the same values are copied to the
				// other renderers.
				this.mainForm.SetShapeAttribute(shape, outOffsetField, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, outOffsetField), false);
				this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[index]] = conduit;
				this.GetCurrentProfile().LayoutPoints();
				this.RefreshProfilePanel();
				this.PropagateLinkChanges(conduit, true);
				return;
			}
		}
		else
		{
			string oldInText = string.Empty + Math.Round((double)conduit.float_2, 3).ToString();
			if (offsetMode)
			{
				conduit.float_2 = this.InOffsetBase - delta;
			}
			else
			{
				conduit.float_2 = this.InOffsetBase - this.InvertElevIn - delta;
			}
			string inOffsetField = "InOffset";
			if (conduit.float_2 < 0f)
			{
				conduit.float_2 = 0f;
			}
			NodeElevationData inletNode = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index + 1]];
			if (inletNode.Priority != 2 && conduit.float_2 + conduit.float_1 > inletNode.TopElevation - inletNode.InvertElevation)
			{
				conduit.float_2 = inletNode.TopElevation - inletNode.InvertElevation - conduit.float_1;
			}
			string text = string.Empty + Math.Round((double)conduit.float_2, 3).ToString();
			if (!offsetMode)
			{
				storedValue = (double)conduit.float_2 + (double)inletNode.InvertElevation;
			}
			if (oldInText != text)
			{
				this.gclass94_0.IsActive = true;
				if (!offsetMode)
				{
					text = string.Empty + Math.Round(storedValue, 3).ToString();
				}
				this.mainForm.SetShapeAttribute(shape, inOffsetField, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, inOffsetField), false);
				this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[index]] = conduit;
				this.GetCurrentProfile().LayoutPoints();
				this.RefreshProfilePanel();
				this.PropagateLinkChanges(conduit, true);
			}
		}
	}

	/// <summary>
	/// The mirror of DragInOffset for the node before the conduit (index - 1). In this method the
	/// stored text is always rebuilt from d.
	/// </summary>
	private void DragOutOffset(ConduitLink conduit, float delta, int index)
	{
		TGIS_Shape shape;
		if (!conduit.TryGetShape(out shape))
		{
			return;
		}
		bool offsetMode = this.mainForm.HasValidConduits();
		double d;
		// The node before the conduit picks the field. If it matches string_4, the InOffset side
		// (float_2) is edited; otherwise the OutOffset side (float_3) is edited.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index - 1]].string_0, conduit.string_4))
		{
			string oldInText = string.Empty + Math.Round((double)conduit.float_2, 3).ToString();
			if (offsetMode)
			{
				conduit.float_2 = this.InOffsetBase - delta;
			}
			else
			{
				conduit.float_2 = this.InOffsetBase - this.InvertElevIn - delta;
			}
			string inOffsetField = "InOffset";
			if (conduit.float_2 < 0f)
			{
				conduit.float_2 = 0f;
			}
			NodeElevationData inletNode = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index - 1]];
			if (inletNode.Priority != 2 && conduit.float_2 + conduit.float_1 > inletNode.TopElevation - inletNode.InvertElevation)
			{
				conduit.float_2 = inletNode.TopElevation - inletNode.InvertElevation - conduit.float_1;
			}
			string text = string.Empty + Math.Round((double)conduit.float_2, 3).ToString();
			if (!offsetMode)
			{
				d = (double)conduit.float_2 + (double)inletNode.InvertElevation;
			}
			else
			{
				d = (double)conduit.float_2;
			}
			if (oldInText != text)
			{
				this.gclass94_0.IsActive = true;
				text = string.Empty + Math.Round(d, 3).ToString();
				this.mainForm.SetShapeAttribute(shape, inOffsetField, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, inOffsetField), false);
				this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[index]] = conduit;
				this.GetCurrentProfile().LayoutPoints();
				this.RefreshProfilePanel();
				this.PropagateLinkChanges(conduit, true);
				return;
			}
		}
		else
		{
			string oldOutText = string.Empty + Math.Round((double)conduit.float_3, 3).ToString();
			if (offsetMode)
			{
				conduit.float_3 = this.OutOffsetBase - delta;
			}
			else
			{
				conduit.float_3 = this.OutOffsetBase - this.InvertElevOut - delta;
			}
			string outOffsetField = "OutOffset";
			if (conduit.float_3 < 0f)
			{
				conduit.float_3 = 0f;
			}
			NodeElevationData outletNode = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index - 1]];
			if (outletNode.Priority != 2 && conduit.float_3 + conduit.float_1 > outletNode.TopElevation - outletNode.InvertElevation)
			{
				conduit.float_3 = outletNode.TopElevation - outletNode.InvertElevation - conduit.float_1;
			}
			string text = string.Empty + Math.Round((double)conduit.float_3, 3).ToString();
			if (offsetMode)
			{
				d = (double)conduit.float_3;
			}
			else
			{
				d = (double)conduit.float_3 + (double)outletNode.InvertElevation;
			}
			if (oldOutText != text)
			{
				this.gclass94_0.IsActive = true;
				text = string.Empty + Math.Round(d, 3).ToString();
				this.mainForm.SetShapeAttribute(shape, outOffsetField, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, outOffsetField), false);
				this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[index]] = conduit;
				this.GetCurrentProfile().LayoutPoints();
				this.RefreshProfilePanel();
				this.PropagateLinkChanges(conduit, true);
			}
		}
	}

	/// <summary>
	/// Adjusts delta by reference so that both offsets stay at 0 or above and within each end
	/// node's depth. Both checks use offsets computed from the original delta. Example: bases 1.0
	/// and 3.0 with delta 1.5 give -0.5, so delta becomes 1.0.
	/// </summary>
	private void ClampDragOffset(ConduitLink conduit, ref float delta, int index)
	{
		float newInOffset;
		float newOutOffset;
		if (this.mainForm.HasValidConduits())
		{
			newInOffset = this.InOffsetBase - delta;
			newOutOffset = this.OutOffsetBase - delta;
		}
		else
		{
			newInOffset = (float)Math.Round((double)(this.InOffsetBase - this.InvertElevIn - delta), 3);
			newOutOffset = (float)Math.Round((double)(this.OutOffsetBase - this.InvertElevOut - delta), 3);
		}
		float minOffset = Math.Min(newInOffset, newOutOffset);
		if (minOffset < 0f)
		{
			delta += minOffset;
		}
		NodeElevationData endNode = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index - 1]];
		float num4 = 0f;
		float firstExcess = num4;
		float secondExcess = 0f;
		// Unlike the drag methods, Priority is not consulted here. A hidden node before the
		// conduit skips both depth checks, and the node after it is never tested for being hidden.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(conduit.string_4, endNode.string_0) && !endNode.IsLabelHidden())
		{
			firstExcess = Math.Max(newInOffset + conduit.float_1 - (endNode.TopElevation - endNode.InvertElevation), firstExcess);
			endNode = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index + 1]];
			secondExcess = Math.Max(newOutOffset + conduit.float_1 - (endNode.TopElevation - endNode.InvertElevation), secondExcess);
		}
		else if (!endNode.IsLabelHidden())
		{
			firstExcess = Math.Max(newOutOffset + conduit.float_1 - (endNode.TopElevation - endNode.InvertElevation), firstExcess);
			endNode = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[index + 1]];
			secondExcess = Math.Max(newInOffset + conduit.float_1 - (endNode.TopElevation - endNode.InvertElevation), secondExcess);
		}
		float maxExcess = Math.Max(firstExcess, secondExcess);
		// A positive excess adds to delta, which lowers both offsets. Example: an offset of 3.0
		// with float_1 1.2 and depth 4.0 has an excess of 0.2, so delta grows by 0.2 and the
		// offset becomes 2.8.
		if (maxExcess > 0f)
		{
			delta += maxExcess;
		}
	}
}
