using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PCSWMM;
using PCSWMM.Profile;
using PCSWMM.User_Controls;

#nullable disable

public partial class ProfileView : UserControl, ITabHost, IListHost, IFavoriteStore, INamedLayer
{
	private struct DragSnapshot
	{
		public int First;

		public int Second;

		public DragSnapshot(int first, int second)
		{
			this.First = first;
			this.Second = second;
		}
	}

	private sealed class ProcessingContext
	{
		public ProfileView Owner;

		public List<ConduitLink> Nodes;

		public List<NodeElevationData> Segments;

		public List<ProfileObject> Items;

		internal void Run()
		{
			Owner.RenderSeries(Nodes, Segments, Items);
		}
	}

	private sealed class FavoriteMatchContext
	{
		public ProfileView Owner;

		public bool Overwrite;

		public List<BaseFavorite> Favorites;

		/// <summary>
		/// Returns one entry per profile in gclass96_1: the index of the first TProfileFavorite
		/// whose name and properties both match, or -1 when none does or the profile has no
		/// properties.
		/// </summary>
		internal int[] FindFavoriteIndices()
		{
			int[] indices = new int[Owner.gclass96_1.Length];
			for (int i = 0; i < Owner.gclass96_1.Length; i++)
			{
				indices[i] = -1;
				ProfileProperties properties = Owner.gclass96_1[i]?.method_8();
				if (properties == null)
				{
					continue;
				}
				for (int j = 0; j < Favorites.Count; j++)
				{
					TProfileFavorite favorite = Favorites[j] as TProfileFavorite;
					if (favorite != null && favorite.Name == Owner.gclass96_1[i].method_11() && favorite.Properties.Equals(properties))
					{
						indices[i] = j;
						break;
					}
				}
			}
			return indices;
		}
	}

	private sealed class FavoriteApplier
	{
		public int[] MatchIndices;

		public FavoriteMatchContext FavoriteContext;

		/// <summary>
		/// Updates only the profiles that FindFavoriteIndices matched; MatchIndices must have been
		/// built from the same gclass96_1, since entries are paired by position.
		/// </summary>
		internal void ApplyProperties(ProfileProperties properties)
		{
			for (int i = 0; i < MatchIndices.Length; i++)
			{
				if (MatchIndices[i] >= 0)
				{
					// The third argument is the inverse of Overwrite, so a non-overwriting apply
					// passes true here.
					FavoriteContext.Owner.gclass96_1[i].method_8().CopySettingsFrom(properties, false, !FavoriteContext.Overwrite);
					FavoriteContext.Owner.gclass96_1[i].method_8().OnTitlesChanged();
				}
			}
		}
	}

	private delegate void BoolCallback(bool value);

	string INamedLayer.Name => Name;

	private void InitializeComponent()
	{
		this.components = new System.ComponentModel.Container();
		this.barAnimate = new StyledToolbar();
		this.AnimateRewindCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.AnimatePlayCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.AnimateStepCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.AnimateStopCommand = new Nevron.UI.WinForm.Controls.NCommand();
		this.PlaybackTimer = new System.Windows.Forms.Timer(this.components);
		this.lblLocation = new System.Windows.Forms.Label();
		this.spltMain = new System.Windows.Forms.SplitContainer();
		this.GIS = new TatukGIS.NDK.WinForms.TGIS_ViewerWnd();
		this.lblTime = new System.Windows.Forms.Label();
		this.toolbarDecorator = new ToolbarDecorator();
		this.barOptions = new StyledToolbar();
		this.CommandPrint = new Nevron.UI.WinForm.Controls.NCommand();
		this.CommandOverview = new Nevron.UI.WinForm.Controls.NCommand();
		this.CommandSaveAs = new Nevron.UI.WinForm.Controls.NCommand();
		this.CommandOpenFile = new Nevron.UI.WinForm.Controls.NCommand();
		this.CommandPreview = new Nevron.UI.WinForm.Controls.NCommand();
		this.CommandAbout = new Nevron.UI.WinForm.Controls.NCommand();
		this.pnlMain = new Nevron.UI.WinForm.Controls.NUIPanel();
		((System.ComponentModel.ISupportInitialize)(this.spltMain)).BeginInit();
		this.spltMain.Panel1.SuspendLayout();
		this.spltMain.Panel2.SuspendLayout();
		this.spltMain.SuspendLayout();
		((System.ComponentModel.ISupportInitialize)(this.toolbarDecorator)).BeginInit();
		this.toolbarDecorator.SuspendLayout();
		this.pnlMain.SuspendLayout();
		this.SuspendLayout();
		this.barAnimate.BackgroundType = (Nevron.UI.WinForm.Controls.BackgroundType)2;
		this.barAnimate.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[]
		{
			this.AnimateRewindCommand,
			this.AnimatePlayCommand,
			this.AnimateStepCommand,
			this.AnimateStopCommand
		});
		this.barAnimate.CommandSize = new System.Drawing.Size(24, 24);
		this.barAnimate.HasGripper = false;
		this.barAnimate.ImageSize = new System.Drawing.Size(24, 24);
		this.barAnimate.Location = new System.Drawing.Point(20, 20);
		this.barAnimate.Name = "barAnimate";
		this.barAnimate.Size = new System.Drawing.Size(124, 34);
		this.AnimatePlayCommand.Properties.TooltipText = "";
		this.AnimateStopCommand.Properties.TooltipText = "";
		this.PlaybackTimer.Interval = 1;
		this.PlaybackTimer.Tick += new EventHandler(PlaybackTimer_Tick);
		this.lblLocation.AutoSize = true;
		this.lblLocation.BackColor = System.Drawing.Color.Transparent;
		this.lblLocation.Location = new System.Drawing.Point(484, 20);
		this.lblLocation.Name = "lblLocation";
		this.lblLocation.Size = new System.Drawing.Size(33, 13);
		this.lblLocation.TabIndex = 149;
		this.lblLocation.Text = "Time:";
		this.spltMain.IsSplitterFixed = true;
		this.spltMain.Location = new System.Drawing.Point(20, 16);
		this.spltMain.Name = "spltMain";
		this.spltMain.Orientation = System.Windows.Forms.Orientation.Horizontal;
		this.spltMain.Panel1.Controls.Add(this.GIS);
		this.spltMain.Panel2.Controls.Add(this.lblTime);
		this.spltMain.Panel2.Controls.Add(this.lblLocation);
		this.spltMain.Panel2.Controls.Add(this.barAnimate);
		this.spltMain.Size = new System.Drawing.Size(574, 292);
		this.spltMain.SplitterDistance = 215;
		this.spltMain.SplitterWidth = 1;
		this.spltMain.TabIndex = 16;
		this.GIS.Cursor = System.Windows.Forms.Cursors.Default;
		this.GIS.Location = new System.Drawing.Point(0, 0);
		this.GIS.Name = "GIS";
		this.GIS.SelectionColor = System.Drawing.Color.FromArgb(255, 255, 255);
		this.GIS.Size = new System.Drawing.Size(445, 281);
		this.GIS.TabIndex = 16;
		this.lblTime.AutoSize = true;
		this.lblTime.BackColor = System.Drawing.Color.Transparent;
		this.lblTime.Location = new System.Drawing.Point(523, 20);
		this.lblTime.Name = "lblTime";
		this.lblTime.Size = new System.Drawing.Size(33, 13);
		this.lblTime.TabIndex = 151;
		this.lblTime.Text = "Time:";
		this.toolbarDecorator.Controls.Add(this.barOptions);
		this.toolbarDecorator.Dock = System.Windows.Forms.DockStyle.Top;
		this.toolbarDecorator.FillInfo.FillStyle = (Nevron.UI.WinForm.Controls.FillStyle)2;
		this.toolbarDecorator.Location = new System.Drawing.Point(0, 0);
		this.toolbarDecorator.Name = "toolbarDecorator";
		this.toolbarDecorator.SetRowCount(1);
		this.toolbarDecorator.Size = new System.Drawing.Size(972, 35);
		this.toolbarDecorator.StrokeInfo.Draw = false;
		this.toolbarDecorator.TabIndex = 17;
		this.toolbarDecorator.Text = "toolbarDecorator1";
		this.barOptions.BackgroundType = (Nevron.UI.WinForm.Controls.BackgroundType)2;
		this.barOptions.Commands.AddRange(new Nevron.UI.WinForm.Controls.NCommand[]
		{
			this.CommandPrint,
			this.CommandOverview,
			this.CommandSaveAs,
			this.CommandOpenFile,
			this.CommandPreview,
			this.CommandAbout
		});
		this.barOptions.Dock = System.Windows.Forms.DockStyle.Left;
		this.barOptions.HasGripper = false;
		this.barOptions.ImageSize = new System.Drawing.Size(24, 24);
		this.barOptions.Location = new System.Drawing.Point(0, 0);
		this.barOptions.Name = "barOptions";
		this.barOptions.Size = new System.Drawing.Size(190, 34);
		this.barOptions.Text = "DHGL Options";
		this.CommandOverview.Properties.BeginGroup = true;
		this.CommandOverview.Properties.ImageInfo.DrawMode = (Nevron.UI.WinForm.Controls.ImageDrawMode)3;
		this.CommandOverview.Properties.ShowArrowStyle = (Nevron.UI.WinForm.Controls.ShowArrowStyle)2;
		this.CommandOverview.Properties.Style = (Nevron.UI.WinForm.Controls.CommandStyle)3;
		this.CommandOverview.Properties.TooltipText = "Turns the scenario HGL lines on or off";
		this.CommandAbout.Properties.ShowArrowStyle = (Nevron.UI.WinForm.Controls.ShowArrowStyle)2;
		this.CommandAbout.Properties.Style = (Nevron.UI.WinForm.Controls.CommandStyle)3;
		this.pnlMain.Controls.Add(this.spltMain);
		this.pnlMain.FillInfo.Draw = false;
		this.pnlMain.Location = new System.Drawing.Point(3, 67);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new System.Drawing.Size(614, 331);
		this.pnlMain.TabIndex = 18;
		this.pnlMain.Text = "nuiPanel1";
		this.pnlMain.UseCustomScrollBars = true;
		base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		base.Controls.Add(this.pnlMain);
		base.Controls.Add(this.toolbarDecorator);
		base.MinimumSize = new System.Drawing.Size(300, 200);
		base.Name = "DHGL";
		base.Size = new System.Drawing.Size(972, 469);
		base.Load += new System.EventHandler(DHGL_Load);
		base.Resize += new System.EventHandler(DHGL_Resize);
		this.spltMain.Panel1.ResumeLayout(false);
		this.spltMain.Panel2.ResumeLayout(false);
		this.spltMain.Panel2.PerformLayout();
		((System.ComponentModel.ISupportInitialize)(this.spltMain)).EndInit();
		this.spltMain.ResumeLayout(false);
		((System.ComponentModel.ISupportInitialize)(this.toolbarDecorator)).EndInit();
		this.toolbarDecorator.ResumeLayout(false);
		this.toolbarDecorator.PerformLayout();
		this.pnlMain.ResumeLayout(false);
		this.ResumeLayout(false);
	}

	/// <summary>
	/// The slider value is used directly as the timer interval in milliseconds, so a larger value
	/// plays more slowly. It is also persisted so the speed survives restarts.
	/// </summary>
	private void sldSpeed_Scroll(object sender, EventArgs e)
	{
		PlaybackSpeed = sldSpeed.Value;
		PlaybackTimer.Interval = PlaybackSpeed;
		AppHelpers.WriteRegistryInt("Profile", "General", "PlayBackSpeed", PlaybackSpeed);
	}

	/// <summary>
	/// Persisted alongside the playback speed under the same registry section.
	/// </summary>
	private void chkLoop_CheckedChanged(object sender, EventArgs e)
	{
		LoopEnabled = ((CheckBox)chkLoop).Checked;
		AppHelpers.WriteRegistryObject("Profile", "General", "LoopOn", LoopEnabled);
	}
}
