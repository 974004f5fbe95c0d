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
	/// Finds the next time step at which any profiled node's water level rises above its threshold,
	/// moves the animation there, and pauses the timer while it searches.
	/// </summary>
	private void SeekToNextChange()
	{
		if (this.gclass96_1 == null || this.mainForm.gclass1_0 == null)
		{
			return;
		}
		// Parallel lists: list[k] is a node drawn on some profile and list2[k] is the threshold it
		// is compared against. A node shown on two profiles appears twice.
		List<NodeElevationData> list = new List<NodeElevationData>();
		List<double> list2 = new List<double>();
		for (int i = 0; i < this.gclass96_1.Length; i++)
		{
			if (this.gclass96_1[i] != null && this.gclass96_1[i].Nodes.Count != 0 && this.gclass96_1[i].PointCount != 0)
			{
				for (int j = 0; j < this.gclass96_1[i].PointCount; j++)
				{
					NodeElevationData item = this.gclass96_1[i].Nodes[this.gclass96_1[i].gclass91_0[j].int_0];
					list.Add(item);
					list2.Add(this.gclass96_1[i].gclass91_0[j].double_2);
				}
			}
		}
		// With no profiled nodes there is nothing to watch, so the search is skipped without a
		// message.
		if (list.Count == 0)
		{
			return;
		}
		int num = 0;
		if (!this.TryGetSeriesValue(this.mainForm.gclass1_0.string_108, ref num))
		{
			return;
		}
		this.PlaybackTimer.Enabled = false;
		int num2;
		// When the current step is the last one, the search wraps around to step 1.
		if (num == (int)this.ElapsedTicks)
		{
			num2 = 1;
		}
		else
		{
			num2 = num;
		}
		// Step 0 is never used as a start, so the search always begins at 1 or later.
		if (num2 == 0)
		{
			num2 = 1;
		}
		// Marks nodes that are already at or above their threshold at the start step. Those nodes
		// only count again after they first drop back to or below it. Without this, the search
		// would stop at once on a node that is simply still flooded.
		bool[] array = new bool[list.Count];
		for (int k = 0; k < list.Count; k++)
		{
			NodeElevationData gclass = list[k];
			if (gclass.WaterLevels != null && (double)gclass.WaterLevels[num2] >= list2[k])
			{
				array[k] = true;
			}
		}
		bool flag = false;
		int l = num2;
		// Stops at the first step where a node that was below its threshold goes above it. A node
		// at or below its threshold is disarmed here, so a later rise counts. Note the start test
		// uses >= and this test uses >.
		for (; l < (int)this.ElapsedTicks; l++)
		{
			for (int num3 = 0; num3 < list.Count; num3++)
			{
				NodeElevationData gclass2 = list[num3];
				if (gclass2.WaterLevels != null && (double)gclass2.WaterLevels[l] > list2[num3])
				{
					if (!array[num3])
					{
						flag = true;
						break;
					}
				}
				else
				{
					array[num3] = false;
				}
			}
			if (flag)
			{
				// While playing, the result is moved back two steps. The running timer keeps
				// advancing, so this leaves the rise visible when playback reaches it.
				if (this.IsPlaying)
				{
					l -= 2;
				}
				break;
			}
		}
		if (flag)
		{
			// FrameTimes is indexed by step, but the slider is indexed by Timestamps. The matching
			// timestamp is looked up, and if none is equal the slider does not move.
			DateTime t = this.FrameTimes[l];
			for (int n = 0; n < this.gclass93_0.Timestamps.Length; n++)
			{
				if (this.gclass93_0.Timestamps[n] == t)
				{
					this.AnimateControl.SetCurrentValue(n);
					break;
				}
			}
			// Change-step mode is turned off before the jump, so the profile index follows the new
			// position.
			if (this.ChangeStepToggle.Checked)
			{
				this.ChangeStepToggle.Checked = false;
				this.SyncProfileIndex();
			}
			this.RefreshProfilePanel();
			this.pnlProfile.Focus();
		}
		else if (num2 > 1)
		{
			if (this.FrameTimes != null && num < this.FrameTimes.Length && FormMessage.ShowTextWithKindCaption(string.Format(Localizer2.GetLocalizedString("5888"), this.FrameTimes[num2]) + Localizer2.GetLocalizedString("5889"), AppConstants.WaitCaption, MessageButtons.const_1, MessageBoxIcon.Question) == DlgResult.OK)
			{
				this.AnimateControl.SetCurrentValue(this.gclass93_0.Timestamps.Length - 1);
				this.SeekToNextChange();
			}
		}
		else
		{
			FormMessage.ShowTextWithKindCaption(Localizer2.GetLocalizedString("5890"), AppConstants.WaitCaption, MessageButtons.const_0, MessageBoxIcon.Asterisk);
		}
		// The timer is restarted only if it was playing, which undoes the pause taken before the
		// search.
		if (this.IsPlaying)
		{
			this.PlaybackTimer.Enabled = true;
		}
	}

	/// <summary>
	/// Reads the playback settings from the registry. The defaults are a 1 ms interval, looping on,
	/// no file name or file date in output, and the overview hidden.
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

	/// <summary>
	/// Advances one animation frame per tick. isAnimating blocks re-entry, because
	/// Application.DoEvents can deliver another tick before this one finishes.
	/// </summary>
	private void timer_0_Tick(object sender, EventArgs e)
	{
		try
		{
			if (this.PlaybackTimer.Enabled && !this.isAnimating)
			{
				// Past the end of the range: when recording, playback stops and the stop command
				// runs. Otherwise the range either loops back to its start or playback stops.
				if (this.AnimateControl.GetCurrentValue() > this.AnimateControl.RangeEnd)
				{
					if (this.CommandShare.Checked)
					{
						this.PlaybackTimer.Enabled = false;
						this.ncommand_28_Click(null, null);
						this.ncommand_30_Click(null, null);
						// return is used here so the finished recording does not capture an extra
						// frame.
						return;
					}
					if (this.LoopEnabled)
					{
						this.AnimateControl.SetCurrentValue(this.AnimateControl.RangeStart);
					}
					else
					{
						this.ncommand_30_Click(null, null);
						return;
					}
				}
				this.isAnimating = true;
				int num = this.AnimateControl.GetCurrentValue();
				// Setting the value it already has moves the slider on by one frame, since its
				// increment happens inside SetCurrentValue.
				this.AnimateControl.SetCurrentValue(num);
				Application.DoEvents();
				if (this.CommandShare.Checked)
				{
					this.Recorder.CaptureFrame();
				}
				// Holds the frame for 300 ms and then toggles playback. This is a one-shot pause;
				// TogglePlayback clears RequiresDelay.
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
			if (this.CommandShare.Checked)
			{
				this.CommandShare.Checked = false;
				this.PlaybackTimer.Enabled = false;
			}
		}
	}

	/// <summary>
	/// Stop differs from pause: it also rewinds the slider to the start of its range.
	/// </summary>
	private void ncommand_30_Click(object sender, CommandEventArgs e)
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
	/// Switches between play and pause. It does nothing until frame times and timestamps are both
	/// loaded.
	/// </summary>
	internal void TogglePlayback()
	{
		if (this.FrameTimes != null && this.gclass93_0.Timestamps != null)
		{
			// The slider is rebuilt when its maximum covers fewer steps than there are timestamps,
			// for example after new results have been loaded.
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
					// Starting playback leaves change-step mode, so the frames advance normally.
					if (this.ChangeStepToggle.Checked)
					{
						this.ChangeStepToggle.Checked = false;
						this.SyncProfileIndex();
						this.RefreshProfilePanel();
					}
					this.IsPlaying = true;
					this.AnimatePlayCommand.Properties.ImageInfo.Image = Resources.Pause24;
					this.AnimatePlayCommand.Properties.Text = CaptionAnimate;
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
	/// Loads the profile chosen in the list. It runs only when the selection really changes, and
	/// never while a profile is being loaded.
	/// </summary>
	private void ApplyProfileSelection(object sender, EventArgs e)
	{
		try
		{
			if (this.gcontrol7_0.method_2() >= 0)
			{
				if (this.gcontrol7_0.method_2() != this.LastSelectedIndex)
				{
					string text = this.gcontrol7_0.Text.Trim();
					if (!this.isLoadingProfile)
					{
						this.IsDirty = true;
						if (string.IsNullOrEmpty(text) && this.GetCurrentProfile() != null)
						{
							this.GetCurrentProfile().ResetChart();
							this.RefreshProfilePanel();
							this.AnimatePlayCommand.Enabled = false;
							this.AnimateControl.Enabled = false;
						}
						// The range and the current frame are saved first because loading a
						// profile can reset the slider. They are restored only when the load
						// succeeds.
						int int_ = this.AnimateControl.RangeStart;
						int int_2 = this.AnimateControl.RangeEnd;
						int num = this.AnimateControl.GetCurrentValue();
						this.IsSavingProfile = true;
						// If loading fails, the user may remove the profile. The entry is taken
						// out of the project's profiles and the list is cleared.
						if (!this.mainForm.gclass34_0.method_9(text, false, null))
						{
							string text2 = this.gcontrol7_0.Text.Trim();
							if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("5891"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.Yes)
							{
								this.gcontrol7_0.method_2();
								if (this.mainForm.GetActiveProject().Profiles.ContainsKey(text2))
								{
									this.mainForm.GetActiveProject().Profiles.Remove(text2);
								}
								this.gcontrol7_0.class232_0.method_13(this.gcontrol7_0.Text);
								this.mainForm.RefreshStatusSafe(false);
								this.mainForm.DetailsPanel.method_7(true);
								this.gcontrol7_0.method_3(-1);
								this.gcontrol7_0.Text = null;
								this.gcontrol7_0.Invalidate();
							}
						}
						else
						{
							if (this.AnimateControl.RangeStart != int_ || this.AnimateControl.RangeEnd != int_2)
							{
								this.AnimateControl.SetRange(int_, int_2);
							}
							if (this.AnimateControl.GetCurrentValue() != num)
							{
								this.AnimateControl.SetValueClamped(num);
							}
							this.mainForm.RefreshAttributesAsync();
							this.RefreshProfileView2();
							// LastSelectedIndex is updated only after a successful load, so
							// choosing a failed entry again retries it.
							this.LastSelectedIndex = this.gcontrol7_0.method_2();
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

	private void RefreshProfileView2()
	{
		if (this.mainForm.GIStable.method_5())
		{
			this.mainForm.RefreshStableView();
			return;
		}
		this.mainForm.GIStable.method_78();
	}

	/// <summary>
	/// Maps each comma-separated ID to one of two labels, depending on whether vmethod_12 finds it.
	/// The labels are joined in the same order. Input with fewer than two entries returns an empty
	/// string.
	/// </summary>
	internal string BuildLinkStatusText(string string_27)
	{
		string result = string.Empty;
		char[] separator = new char[]
		{
			','
		};
		string[] array = string_27.Split(separator);
		if (array.Length < 2)
		{
			return result;
		}
		for (int i = 0; i < array.Length; i++)
		{
			if (array[i] != null)
			{
				array[i] = array[i].Trim();
			}
			string text;
			if (this.mainForm.GetActiveProject().vmethod_12(array[i]) != null)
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
			if (!this.CommandShare.Checked)
			{
				this.ResetDragState(e);
				ProfileRenderer gclass = null;
				// The profile under the cursor is chosen as the first whose bounds contain the
				// point. gclass stays null when the click misses them all, and that null is passed
				// to SelectPanel.
				for (int i = 0; i < this.gclass96_1.Length; i++)
				{
					if (this.gclass96_1[i] != null && this.gclass96_1[i].bounds.Contains(e.Location))
					{
						gclass = this.gclass96_1[i];
						break;
					}
				}
				if (gclass != this.GetCurrentProfile())
				{
					this.SelectPanel(gclass);
					this.SyncFavoriteSelection();
				}
				if (e.Button == MouseButtons.Left)
				{
					if (this.CommandPreview.Checked)
					{
						this.BeginElementDrag(e);
					}
					// A click on the overview highlight starts an overview drag. Panning is only
					// tried when the overview drag does not apply.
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
	/// Clears every drag flag and records where the press happened. Move handlers measure their
	/// deltas from MouseDownPoint, so this must run before any drag starts.
	/// </summary>
	private void ResetDragState(MouseEventArgs mouseEventArgs_0)
	{
		this.MouseDownPoint = new Point(mouseEventArgs_0.X, mouseEventArgs_0.Y);
		this.gclass94_0.IsActive = false;
		this.IsDraggingOverview = false;
		this.IsPanning = false;
		this.MouseDownX = (float)mouseEventArgs_0.X;
		this.MouseDownY = (float)mouseEventArgs_0.Y;
		this.LastMouseX = (float)mouseEventArgs_0.X;
		this.LastMouseY = (float)mouseEventArgs_0.Y;
		this.leftButtonDown = (mouseEventArgs_0.Button == MouseButtons.Left);
		this.IsDraggingInStart = false;
		this.IsDraggingOutStart = false;
		this.IsDraggingInElevation = false;
		this.IsDraggingOutOffset = false;
		this.IsDraggingInOffset = false;
		this.IsDraggingOutElevation = false;
	}

	private void BeginElementDrag(MouseEventArgs mouseEventArgs_0)
	{
		if (this.GetCurrentProfile() != null && this.GetCurrentProfile().gclass91_0 != null)
		{
			// Indices interleaves node and conduit entries, offset by startIndex. Node k is at
			// startIndex + 2k and the conduit after it is at startIndex + 2k + 1. Example:
			// startIndex 4 and HotIndex 3 give 10.
			int int_ = (this.GetCurrentProfile().startIndex == 0) ? (this.GetCurrentProfile().HotIndex * 2) : (this.GetCurrentProfile().startIndex + this.GetCurrentProfile().HotIndex * 2);
			if (int_ >= this.GetCurrentProfile().Indices.Count)
			{
				int_ = this.GetCurrentProfile().HotIndex * 2;
			}
			NodeElevationData gclass = null;
			if (int_ >= 0 && int_ < this.GetCurrentProfile().Indices.Count)
			{
				gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_]];
			}
			// A copy of the node or conduit is kept in gclass94_0 before editing starts, or null
			// when nothing is under the cursor.
			this.gclass94_0.gclass89_0 = new NodeElevationData();
			if (gclass != null)
			{
				this.gclass94_0.gclass89_0.CopyFrom(gclass);
			}
			else
			{
				this.gclass94_0.gclass89_0 = null;
			}
			// These hit tests run in order and later matches overwrite genum15_0. When handles
			// overlap, the last matching test decides the mode.
			if (this.GetCurrentProfile().IsOnHotNodeX(mouseEventArgs_0.X, mouseEventArgs_0.Y))
			{
				this.DragStartValue = (float)this.GetCurrentProfile().GetLabelExtent(true);
				this.IsDraggingInStart = true;
				this.gclass94_0.genum15_0 = ViewMode2.Value0;
			}
			if (this.GetCurrentProfile().IsOnHotNodeY(mouseEventArgs_0.X, mouseEventArgs_0.Y))
			{
				this.DragStartValue = (float)this.GetCurrentProfile().GetLabelExtent(false);
				this.IsDraggingOutStart = true;
				this.gclass94_0.genum15_0 = ViewMode2.Value1;
			}
			if (this.GetCurrentProfile().startIndex == 0)
			{
				int_ = this.GetCurrentProfile().ReservedIndex * 2 + 1;
			}
			else
			{
				int_ = this.GetCurrentProfile().ReservedIndex * 2 + this.GetCurrentProfile().startIndex + 1;
			}
			ConduitLink gclass2 = null;
			if (int_ > 0 && int_ < this.GetCurrentProfile().Indices.Count)
			{
				gclass2 = this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[int_]];
				// The node just before the conduit in Indices. BeginOffsetDrag uses it to tell
				// which end of the conduit it is.
				gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_ - 1]];
			}
			this.gclass94_0.gclass87_0 = new ConduitLink();
			if (gclass2 != null)
			{
				this.gclass94_0.gclass87_0.method_10(gclass2);
			}
			else
			{
				this.gclass94_0.gclass87_0 = null;
			}
			if (this.GetCurrentProfile().HitTestMiddleHandle(mouseEventArgs_0.X, mouseEventArgs_0.Y))
			{
				// gclass2 is not null-checked here, unlike in the two tests below.
				this.ElevationAtDragStart = gclass2.method_27();
				this.IsDraggingInElevation = true;
				this.gclass94_0.genum15_0 = ViewMode2.Value4;
			}
			if (this.GetCurrentProfile().HitTestStartHandle(mouseEventArgs_0.X, mouseEventArgs_0.Y))
			{
				this.IsDraggingOutOffset = true;
				this.BeginOffsetDrag(gclass2, gclass, true);
			}
			if (gclass2 != null && gclass != null && this.GetCurrentProfile().HitTestEndHandle(mouseEventArgs_0.X, mouseEventArgs_0.Y))
			{
				this.IsDraggingInOffset = true;
				this.BeginOffsetDrag(gclass2, gclass, false);
			}
			if (gclass2 != null && gclass != null && this.GetCurrentProfile().HitTestCenterHandle(mouseEventArgs_0.X, mouseEventArgs_0.Y))
			{
				this.IsDraggingOutElevation = true;
				this.BeginOffsetDrag(gclass2, gclass, false);
				this.gclass94_0.genum15_0 = ViewMode2.Value5;
			}
		}
	}

	/// <summary>
	/// Decides whether the dragged end is the conduit's inlet or outlet. If the conduit's string_4
	/// names this node, the node lies at segment ReservedIndex. Otherwise the two inverts are read
	/// the other way round. The base offsets are captured once, at drag start.
	/// </summary>
	private void BeginOffsetDrag(ConduitLink gclass87_0, NodeElevationData gclass89_0, bool bool_32)
	{
		if (gclass87_0 != null && gclass89_0 != null)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass87_0.string_4, gclass89_0.string_0))
			{
				this.InvertElevIn = this.ReadInvertElevation("InvertElev", this.GetCurrentProfile().ReservedIndex);
				this.InvertElevOut = this.ReadInvertElevation("InvertElev", this.GetCurrentProfile().ReservedIndex + 1);
				if (bool_32)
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
				if (!bool_32)
				{
					this.gclass94_0.genum15_0 = ViewMode2.Value2;
				}
				else
				{
					this.gclass94_0.genum15_0 = ViewMode2.Value3;
				}
			}
			this.InOffsetBase = gclass87_0.method_28("InOffset");
			this.OutOffsetBase = gclass87_0.method_28("OutOffset");
		}
	}

	/// <summary>
	/// Returns 0 when the node is virtual, its layer or shape is missing, or the field does not
	/// parse.
	/// </summary>
	private float ReadInvertElevation(string string_27, int int_11)
	{
		float result = 0f;
		NodeElevationData gclass = this.GetCurrentProfile().GetNodeOfSegment(int_11);
		if (gclass != null && !gclass.IsLabelHidden())
		{
			TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(gclass.FontName);
			TGIS_Shape tgis_Shape = null;
			if (tgis_LayerVector != null)
			{
				tgis_Shape = tgis_LayerVector.GetShape(gclass.ShapeId);
			}
			if (tgis_Shape == null)
			{
				return result;
			}
			AppHelpers.TryParseFloat(AppHelpers.GetShapeFieldString(tgis_Shape, string_27), out result);
		}
		return result;
	}

	/// <summary>
	/// Snaps a size to the nearest entry in the unit system's diameter table, which must be
	/// ascending. Values outside the table are clamped to its ends. A value exactly halfway rounds
	/// up. Example: for entries 300 and 375 the midpoint is 337.5, so 330 gives 300 and 340 gives
	/// 375. The EPANET engine and a missing project return the input unchanged.
	/// </summary>
	private float SnapToPipeSize(float float_28)
	{
		if (this.mainForm != null && this.mainForm.GetActiveProject() != null)
		{
			if (this.mainForm.IsEpanetEngine())
			{
				return float_28;
			}
			float result = float_28;
			float[] array;
			if (this.mainForm.GetActiveProject().UnitSystem == FieldCatalog.TUnitSystem.US)
			{
				array = FormPipeSizing.ImperialDiameters;
			}
			else
			{
				array = FormPipeSizing.MetricDiameters;
			}
			if (float_28 < array[0])
			{
				result = array[0];
			}
			else if (float_28 > array[array.Length - 1])
			{
				result = array[array.Length - 1];
			}
			else
			{
				int i = 0;
				// The comparison is strict, so a value equal to a table entry matches no interval
				// and is returned as it is.
				while (i < array.Length - 1)
				{
					if (array[i] < float_28 && float_28 < array[i + 1])
					{
						float num = array[i + 1] - array[i];
						num /= 2f;
						num = array[i] + num;
						if (float_28 < num)
						{
							result = array[i];
							break;
						}
						result = array[i + 1];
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
		return float_28;
	}

	private void pnlProfile_MouseMove(object sender, MouseEventArgs e)
	{
		try
		{
			if (!this.CommandShare.Checked)
			{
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
									// The drag cursor appears only after more than 5 px of
									// horizontal movement, so small jitter on a click does not
									// switch it.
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
	/// lays out each profile that changed. With bool_32 set, the current profile is skipped because
	/// it was already updated. Virtual nodes are never changed.
	/// </summary>
	private void PropagateNodeChanges(NodeElevationData gclass89_0, bool bool_32)
	{
		if (gclass89_0 != null && this.gclass96_1 != null)
		{
			for (int i = 0; i < this.gclass96_1.Length; i++)
			{
				if (this.gclass96_1[i] != null)
				{
					if (!bool_32 || this.gclass96_1[i] != this.GetCurrentProfile())
					{
						bool flag = false;
						for (int j = 0; j < this.gclass96_1[i].Nodes.Count; j++)
						{
							NodeElevationData gclass = this.gclass96_1[i].Nodes[j];
							if (gclass != null && !gclass.IsLabelHidden() && gclass.string_0 == gclass89_0.string_0)
							{
								flag = true;
								gclass.TopElevation = gclass89_0.TopElevation;
								gclass.DisplayElevation = gclass89_0.DisplayElevation;
								gclass.InvertElevation = gclass89_0.InvertElevation;
							}
						}
						if (flag)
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
	/// The same as PropagateNodeChanges, but for conduits, matched by string_0.
	/// </summary>
	private void PropagateLinkChanges(ConduitLink gclass87_0, bool bool_32)
	{
		if (gclass87_0 != null && this.gclass96_1 != null)
		{
			for (int i = 0; i < this.gclass96_1.Length; i++)
			{
				if (this.gclass96_1[i] != null)
				{
					if (!bool_32 || this.gclass96_1[i] != this.GetCurrentProfile())
					{
						bool flag = false;
						for (int j = 0; j < this.gclass96_1[i].Conduits.Count; j++)
						{
							ConduitLink gclass = this.gclass96_1[i].Conduits[j];
							if (gclass.string_0 == gclass87_0.string_0)
							{
								flag = true;
								gclass.float_2 = gclass87_0.float_2;
								gclass.float_3 = gclass87_0.float_3;
								gclass.float_4 = gclass87_0.float_4;
								gclass.float_5 = gclass87_0.float_5;
								gclass.float_1 = gclass87_0.float_1;
								gclass.double_0 = gclass87_0.double_0;
							}
						}
						if (flag)
						{
							this.gclass96_1[i].LayoutPoints();
							this.RefreshProfilePanel();
						}
					}
				}
			}
		}
	}

	private void DragElement(MouseEventArgs mouseEventArgs_0)
	{
		if (!this.CanEditProfile())
		{
			return;
		}
		int index;
		// Node drags are accepted only while HotIndex lies within the visible node range, since
		// endIndex / 2 is the last node slot.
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
			NodeElevationData gclass = this.GetCurrentProfile().Nodes[index];
			if (gclass.IsLabelHidden())
			{
				return;
			}
			this.LastNodeId = gclass.string_0;
			if (this.IsDraggingInStart)
			{
				this.SetNodeDepth(gclass, this.GetCurrentProfile().GetValueAtX(mouseEventArgs_0.Y));
				return;
			}
			if (this.IsDraggingOutStart)
			{
				this.SetNodeLeftOffset(gclass, this.GetCurrentProfile().GetValueAtX(mouseEventArgs_0.Y));
				return;
			}
		}
		// Conduit drags need ReservedIndex to be a conduit slot strictly before the last node.
		if (!this.CanDragOutElevation || !this.leftButtonDown || this.GetCurrentProfile().ReservedIndex < 0 || this.GetCurrentProfile().ReservedIndex >= this.GetCurrentProfile().endIndex / 2)
		{
			return;
		}
		index = (this.GetCurrentProfile().startIndex == 0) ? (this.GetCurrentProfile().ReservedIndex * 2 + 1) : (this.GetCurrentProfile().ReservedIndex * 2 + this.GetCurrentProfile().startIndex + 1);
		if (index >= this.GetCurrentProfile().Indices.Count)
		{
			return;
		}
		ConduitLink gclass2 = this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[index]];
		if (gclass2.IsClosed() && !gclass2.method_7() && !gclass2.vmethod_0())
		{
			this.LastElementId = gclass2.string_0;
			// Screen Y grows downward, so the pixel delta is subtracted to raise a value. Dividing
			// by OverbankScale turns pixels into length units, and the > 0 test guards against
			// dividing by zero.
			if (this.GetCurrentProfile().OverbankScale > 0f && this.IsDraggingInElevation)
			{
				this.ResizeSectionWidth(gclass2, this.ElevationAtDragStart - (float)(mouseEventArgs_0.Y - this.MouseDownPoint.Y) / this.GetCurrentProfile().OverbankScale, index);
				return;
			}
			if (this.GetCurrentProfile().OverbankScale > 0f && this.IsDraggingOutElevation)
			{
				this.AdjustSectionOffset(gclass2, (float)(mouseEventArgs_0.Y - this.MouseDownPoint.Y) / this.GetCurrentProfile().OverbankScale, index);
				return;
			}
			if (this.GetCurrentProfile().OverbankScale > 0f && this.IsDraggingOutOffset)
			{
				this.DragOutOffset(gclass2, (float)(mouseEventArgs_0.Y - this.MouseDownPoint.Y) / this.GetCurrentProfile().OverbankScale, index);
				return;
			}
			if (this.GetCurrentProfile().OverbankScale > 0f && this.IsDraggingInOffset)
			{
				this.DragInOffset(gclass2, (float)(mouseEventArgs_0.Y - this.MouseDownPoint.Y) / this.GetCurrentProfile().OverbankScale, index);
				return;
			}
		}
	}

	private bool CanEditProfile()
	{
		if (this.GetCurrentProfile() != null && this.GetCurrentProfile().gclass91_0 != null)
		{
			bool flag = this.CommandPreview.Checked;
			if (this.mainForm.method_6().method_0() || this.mainForm.method_6().method_1())
			{
				flag = false;
			}
			return flag;
		}
		return false;
	}

	/// <summary>
	/// Sets the offset at the conduit end that lies at node int_11 + 1, clamped to 0 or more.
	/// Unless the node's int_0 is 2, offset plus float_1 may not exceed the node's top minus its
	/// invert.
	/// </summary>
	private void DragInOffset(ConduitLink gclass87_0, float float_28, int int_11)
	{
		TGIS_Shape shape;
		if (!gclass87_0.TryGetShape(out shape))
		{
			return;
		}
		bool flag = this.mainForm.HasValidConduits();
		double num = (double)gclass87_0.float_3;
		if (AppHelpers.EqualsIgnoreCaseTrimmed(this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 + 1]].string_0, gclass87_0.string_5))
		{
			// The attribute is written only when the value rounded to 3 decimals changes. This
			// keeps one mouse move per pixel from writing an unchanged value.
			string str = string.Empty + Math.Round((double)gclass87_0.float_3, 3).ToString();
			if (flag)
			{
				gclass87_0.float_3 = this.OutOffsetBase - float_28;
			}
			else
			{
				gclass87_0.float_3 = this.OutOffsetBase - this.InvertElevOut - float_28;
			}
			string string_ = "OutOffset";
			if (gclass87_0.float_3 < 0f)
			{
				gclass87_0.float_3 = 0f;
			}
			NodeElevationData gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 + 1]];
			if (gclass.Priority != 2 && gclass87_0.float_3 + gclass87_0.float_1 > gclass.TopElevation - gclass.InvertElevation)
			{
				gclass87_0.float_3 = gclass.TopElevation - gclass.InvertElevation - gclass87_0.float_1;
			}
			string text = string.Empty + Math.Round((double)gclass87_0.float_3, 3).ToString();
			if (!flag)
			{
				num = (double)gclass87_0.float_3 + (double)gclass.InvertElevation;
			}
			if (str != text)
			{
				this.gclass94_0.IsActive = true;
				if (!flag)
				{
					text = string.Empty + Math.Round(num, 3).ToString();
				}
				this.mainForm.SetShapeAttribute(shape, string_, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, string_), false);
				this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[int_11]] = gclass87_0;
				this.GetCurrentProfile().LayoutPoints();
				this.RefreshProfilePanel();
				this.PropagateLinkChanges(gclass87_0, true);
				return;
			}
		}
		else
		{
			string str2 = string.Empty + Math.Round((double)gclass87_0.float_2, 3).ToString();
			if (flag)
			{
				gclass87_0.float_2 = this.InOffsetBase - float_28;
			}
			else
			{
				gclass87_0.float_2 = this.InOffsetBase - this.InvertElevIn - float_28;
			}
			string string_ = "InOffset";
			if (gclass87_0.float_2 < 0f)
			{
				gclass87_0.float_2 = 0f;
			}
			NodeElevationData gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 + 1]];
			if (gclass.Priority != 2 && gclass87_0.float_2 + gclass87_0.float_1 > gclass.TopElevation - gclass.InvertElevation)
			{
				gclass87_0.float_2 = gclass.TopElevation - gclass.InvertElevation - gclass87_0.float_1;
			}
			string text = string.Empty + Math.Round((double)gclass87_0.float_2, 3).ToString();
			if (!flag)
			{
				num = (double)gclass87_0.float_2 + (double)gclass.InvertElevation;
			}
			if (str2 != text)
			{
				this.gclass94_0.IsActive = true;
				if (!flag)
				{
					text = string.Empty + Math.Round(num, 3).ToString();
				}
				this.mainForm.SetShapeAttribute(shape, string_, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, string_), false);
				this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[int_11]] = gclass87_0;
				this.GetCurrentProfile().LayoutPoints();
				this.RefreshProfilePanel();
				this.PropagateLinkChanges(gclass87_0, true);
			}
		}
	}

	/// <summary>
	/// The mirror of DragInOffset for the node before the conduit (int_11 - 1). In this method the
	/// stored text is always rebuilt from d.
	/// </summary>
	private void DragOutOffset(ConduitLink gclass87_0, float float_28, int int_11)
	{
		TGIS_Shape shape;
		if (!gclass87_0.TryGetShape(out shape))
		{
			return;
		}
		bool flag = this.mainForm.HasValidConduits();
		double d;
		if (AppHelpers.EqualsIgnoreCaseTrimmed(this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 - 1]].string_0, gclass87_0.string_4))
		{
			string str = string.Empty + Math.Round((double)gclass87_0.float_2, 3).ToString();
			if (flag)
			{
				gclass87_0.float_2 = this.InOffsetBase - float_28;
			}
			else
			{
				gclass87_0.float_2 = this.InOffsetBase - this.InvertElevIn - float_28;
			}
			string string_ = "InOffset";
			if (gclass87_0.float_2 < 0f)
			{
				gclass87_0.float_2 = 0f;
			}
			NodeElevationData gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 - 1]];
			if (gclass.Priority != 2 && gclass87_0.float_2 + gclass87_0.float_1 > gclass.TopElevation - gclass.InvertElevation)
			{
				gclass87_0.float_2 = gclass.TopElevation - gclass.InvertElevation - gclass87_0.float_1;
			}
			string text = string.Empty + Math.Round((double)gclass87_0.float_2, 3).ToString();
			if (!flag)
			{
				d = (double)gclass87_0.float_2 + (double)gclass.InvertElevation;
			}
			else
			{
				d = (double)gclass87_0.float_2;
			}
			if (str != text)
			{
				this.gclass94_0.IsActive = true;
				text = string.Empty + Math.Round(d, 3).ToString();
				this.mainForm.SetShapeAttribute(shape, string_, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, string_), false);
				this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[int_11]] = gclass87_0;
				this.GetCurrentProfile().LayoutPoints();
				this.RefreshProfilePanel();
				this.PropagateLinkChanges(gclass87_0, true);
				return;
			}
		}
		else
		{
			string str2 = string.Empty + Math.Round((double)gclass87_0.float_3, 3).ToString();
			if (flag)
			{
				gclass87_0.float_3 = this.OutOffsetBase - float_28;
			}
			else
			{
				gclass87_0.float_3 = this.OutOffsetBase - this.InvertElevOut - float_28;
			}
			string string_ = "OutOffset";
			if (gclass87_0.float_3 < 0f)
			{
				gclass87_0.float_3 = 0f;
			}
			NodeElevationData gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 - 1]];
			if (gclass.Priority != 2 && gclass87_0.float_3 + gclass87_0.float_1 > gclass.TopElevation - gclass.InvertElevation)
			{
				gclass87_0.float_3 = gclass.TopElevation - gclass.InvertElevation - gclass87_0.float_1;
			}
			string text = string.Empty + Math.Round((double)gclass87_0.float_3, 3).ToString();
			if (flag)
			{
				d = (double)gclass87_0.float_3;
			}
			else
			{
				d = (double)gclass87_0.float_3 + (double)gclass.InvertElevation;
			}
			if (str2 != text)
			{
				this.gclass94_0.IsActive = true;
				text = string.Empty + Math.Round(d, 3).ToString();
				this.mainForm.SetShapeAttribute(shape, string_, text, true, LayerFieldConfig.GetFieldsByAttribute(shape.Layer, string_), false);
				this.GetCurrentProfile().Conduits[this.GetCurrentProfile().Indices[int_11]] = gclass87_0;
				this.GetCurrentProfile().LayoutPoints();
				this.RefreshProfilePanel();
				this.PropagateLinkChanges(gclass87_0, true);
			}
		}
	}

	/// <summary>
	/// Adjusts the drag delta so that neither end offset goes below 0 and, for non-virtual nodes,
	/// the conduit top does not rise above either node's depth. Example: with an inlet offset of
	/// 0.3 and a delta of 0.5, the minimum is -0.2, so the delta becomes 0.3.
	/// </summary>
	private void ClampDragOffset(ConduitLink gclass87_0, ref float float_28, int int_11)
	{
		float num;
		float num2;
		if (this.mainForm.HasValidConduits())
		{
			num = this.InOffsetBase - float_28;
			num2 = this.OutOffsetBase - float_28;
		}
		else
		{
			num = (float)Math.Round((double)(this.InOffsetBase - this.InvertElevIn - float_28), 3);
			num2 = (float)Math.Round((double)(this.OutOffsetBase - this.InvertElevOut - float_28), 3);
		}
		float num3 = Math.Min(num, num2);
		if (num3 < 0f)
		{
			float_28 += num3;
		}
		NodeElevationData gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 - 1]];
		float num4 = 0f;
		float num5 = num4;
		float num6 = 0f;
		// Which computed offset belongs to which node depends on whether the conduit starts at the
		// node before it. This is the same orientation rule as in BeginOffsetDrag.
		if (AppHelpers.EqualsIgnoreCaseTrimmed(gclass87_0.string_4, gclass.string_0) && !gclass.IsLabelHidden())
		{
			num5 = Math.Max(num + gclass87_0.float_1 - (gclass.TopElevation - gclass.InvertElevation), num5);
			gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 + 1]];
			num6 = Math.Max(num2 + gclass87_0.float_1 - (gclass.TopElevation - gclass.InvertElevation), num6);
		}
		else if (!gclass.IsLabelHidden())
		{
			num5 = Math.Max(num2 + gclass87_0.float_1 - (gclass.TopElevation - gclass.InvertElevation), num5);
			gclass = this.GetCurrentProfile().Nodes[this.GetCurrentProfile().Indices[int_11 + 1]];
			num6 = Math.Max(num + gclass87_0.float_1 - (gclass.TopElevation - gclass.InvertElevation), num6);
		}
		float num7 = Math.Max(num5, num6);
		if (num7 > 0f)
		{
			float_28 += num7;
		}
	}
}
