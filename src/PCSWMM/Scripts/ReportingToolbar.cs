/*
 * Builds a scaled toolbar whose buttons forward file-item actions (new, duplicate, reorder,
 * rename, save, delete) to a FileManager. The constructor creates the commands, adds the bar to
 * the parent control and then moves the manager's Location down by the bar height. Button enabled
 * state is driven from outside: UpdateMenu reads the manager's LastFileItem and CanSave. The
 * arrange drop-down asks the manager's CanMove each time it opens. Save disables itself after
 * saving until EnableSave or UpdateMenu turns it back on.
 */
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;

namespace PCSWMM.Scripts
{
	public class ReportingToolbar
	{
		
		private StyledToolbar barCommands;

		
		private NCommand cmdNew;

		
		private NCommand cmdDuplicate;

		
		private NCommand cmdArrangeFile;

		
		private NCommand cmdRename;

		
		private NCommand cmdSave;

		
		private NCommand cmdDelete;

		
		private NCommand cmdMoveFileTop;

		
		private NCommand cmdMoveFileUp;

		
		private NCommand cmdMoveFileDown;

		
		private NCommand cmdMoveFileBottom;

		
		/// <summary>
		/// Receives every button action and supplies the state (LastFileItem, CanSave, CanMove)
		/// that decides which buttons are enabled.
		/// </summary>
		private FileManager manager;

		
		
		
		/// <summary>
		/// Reads and writes the tooltip stored on the command itself. Headings are turned off in
		/// initToolbar, so only this text is shown.
		/// </summary>
		internal string NewTips
		{
			get
			{
				return this.cmdNew.Properties.TooltipText;
			}
			set
			{
				this.cmdNew.Properties.TooltipText = value;
			}
		}

		
		
		
		internal string DuplicateTips
		{
			get
			{
				return this.cmdDuplicate.Properties.TooltipText;
			}
			set
			{
				this.cmdDuplicate.Properties.TooltipText = value;
			}
		}

		
		
		
		internal string ArrangeTips
		{
			get
			{
				return this.cmdArrangeFile.Properties.TooltipText;
			}
			set
			{
				this.cmdArrangeFile.Properties.TooltipText = value;
			}
		}

		
		
		
		internal string RenameTips
		{
			get
			{
				return this.cmdRename.Properties.TooltipText;
			}
			set
			{
				this.cmdRename.Properties.TooltipText = value;
			}
		}

		
		
		
		internal string SaveTips
		{
			get
			{
				return this.cmdSave.Properties.TooltipText;
			}
			set
			{
				this.cmdSave.Properties.TooltipText = value;
			}
		}

		
		
		
		internal string DeleteTips
		{
			get
			{
				return this.cmdDelete.Properties.TooltipText;
			}
			set
			{
				this.cmdDelete.Properties.TooltipText = value;
			}
		}

		
		/// <summary>
		/// The manager must be assigned and initToolbar run before barCommands is added or
		/// measured, since both are used below.
		/// </summary>
		public ReportingToolbar(Control parent, FileManager manager)
		{
			this.manager = manager;
			this.initToolbar();
			parent.Controls.Add(this.barCommands);
			// Keeps the manager's X and sets its Y to the toolbar height, so with the bar at (0,0)
			// the manager starts just below it.
			this.manager.Location = new System.Drawing.Point(this.manager.Location.X, this.barCommands.Height);
		}

		
		private void initToolbar()
		{
			this.barCommands = new StyledToolbar();
			((NCommandParent)this.barCommands).CommandSize = AppHelpers.ScaleDimensions(24, 24);
			((NCommandParent)this.barCommands).ImageSize = AppHelpers.ScaleDimensions(24, 24);
			this.barCommands.Location = new System.Drawing.Point(0, 0);
			this.cmdNew = new NCommand();
			this.cmdNew.Properties.ImageInfo.Image = Resources._24_addShape;
			this.cmdNew.Click += this.cmdNew_Click;
			this.cmdNew.Properties.TooltipHeading = false;
			this.barCommands.Commands.Add(this.cmdNew);
			this.cmdDuplicate = new NCommand();
			this.cmdDuplicate.Properties.ImageInfo.Image = Resources.copy24;
			this.cmdDuplicate.Click += this.cmdDuplicate_Click;
			this.cmdDuplicate.Properties.TooltipHeading = false;
			this.barCommands.Commands.Add(this.cmdDuplicate);
			this.cmdArrangeFile = new NCommand();
			this.cmdArrangeFile.Properties.MenuOptions.Shadow = false;
			this.cmdArrangeFile.Properties.ImageInfo.Image = Resources.move_up_down24;
			// The arrange button opens a drop-down holding the four move commands, which are added
			// to its own Commands rather than to the bar.
			this.cmdArrangeFile.Properties.DropDownBehavior = DropDownBehavior.Canvas;
			this.cmdArrangeFile.Properties.ShowArrowStyle = ShowArrowStyle.ShowOnHighlight;
			this.cmdArrangeFile.Properties.TooltipHeading = false;
			this.cmdArrangeFile.Popup += this.cmdArrangeFile_Popup;
			this.barCommands.Commands.Add(this.cmdArrangeFile);
			this.cmdMoveFileTop = new NCommand();
			this.cmdMoveFileTop.Click += this.cmdMoveFileTop_Click;
			// Every move command starts disabled and is only enabled by cmdArrangeFile_Popup when
			// the drop-down opens.
			this.cmdMoveFileTop.Enabled = false;
			this.cmdMoveFileTop.Properties.Text = Localizer2.GetLocalizedString("1639");
			this.cmdArrangeFile.Commands.Add(this.cmdMoveFileTop);
			this.cmdMoveFileUp = new NCommand();
			// BeginGroup draws a separator, so Up/Down and Bottom appear as groups apart from Top.
			this.cmdMoveFileUp.Properties.BeginGroup = true;
			this.cmdMoveFileUp.Properties.ImageInfo.Image = Resources.moveUp16;
			this.cmdMoveFileUp.Properties.Text = Localizer2.GetLocalizedString("1397");
			this.cmdMoveFileUp.Click += this.cmdMoveFileUp_Click;
			this.cmdMoveFileUp.Enabled = false;
			this.cmdArrangeFile.Commands.Add(this.cmdMoveFileUp);
			this.cmdMoveFileDown = new NCommand();
			this.cmdMoveFileDown.Properties.ImageInfo.Image = Resources.moveDown16;
			this.cmdMoveFileDown.Properties.Text = Localizer2.GetLocalizedString("1398");
			this.cmdMoveFileDown.Click += this.cmdMoveFileDown_Click;
			this.cmdMoveFileDown.Enabled = false;
			this.cmdArrangeFile.Commands.Add(this.cmdMoveFileDown);
			this.cmdMoveFileBottom = new NCommand();
			this.cmdMoveFileBottom.Properties.BeginGroup = true;
			this.cmdMoveFileBottom.Properties.Text = Localizer2.GetLocalizedString("1640");
			this.cmdMoveFileBottom.Click += this.cmdMoveFileBottom_Click;
			this.cmdMoveFileBottom.Enabled = false;
			this.cmdArrangeFile.Commands.Add(this.cmdMoveFileBottom);
			this.cmdRename = new NCommand();
			this.cmdRename.Properties.ImageInfo.Image = Resources.renameProject24;
			this.cmdRename.Click += this.cmdRename_Click;
			this.cmdRename.Properties.TooltipHeading = false;
			this.barCommands.Commands.Add(this.cmdRename);
			this.cmdSave = new NCommand();
			this.cmdSave.Properties.ImageInfo.Image = Resources.save24;
			this.cmdSave.Click += this.cmdSave_Click;
			this.cmdSave.Properties.TooltipHeading = false;
			this.barCommands.Commands.Add(this.cmdSave);
			this.cmdDelete = new NCommand();
			this.cmdDelete.Properties.ImageInfo.Image = Resources.deleteShape24;
			this.cmdDelete.Click += this.cmdDelete_Click;
			this.cmdDelete.Properties.TooltipHeading = false;
			this.barCommands.Commands.Add(this.cmdDelete);
		}

		
		private void cmdNew_Click(object sender, CommandEventArgs e)
		{
			// The Tag is whatever SetFocusControl last stored. If it is not a Control, including
			// null, New receives null.
			Control control = this.cmdNew.Properties.Tag as Control;
			if (control != null)
			{
				this.manager.New(control);
				return;
			}
			this.manager.New(null);
		}

		
		private void cmdDuplicate_Click(object sender, CommandEventArgs e)
		{
			this.manager.Duplicate();
		}

		
		private void cmdMoveFileTop_Click(object sender, CommandEventArgs e)
		{
			this.manager.MoveTop();
		}

		
		private void cmdMoveFileUp_Click(object sender, CommandEventArgs e)
		{
			this.manager.MoveUp();
		}

		
		private void cmdMoveFileDown_Click(object sender, CommandEventArgs e)
		{
			this.manager.MoveDown();
		}

		
		private void cmdMoveFileBottom_Click(object sender, CommandEventArgs e)
		{
			this.manager.MoveBottom();
		}

		
		private void cmdRename_Click(object sender, CommandEventArgs e)
		{
			this.manager.Rename();
		}

		
		private void cmdSave_Click(object sender, CommandEventArgs e)
		{
			this.manager.Save();
			// Stays disabled after saving until EnableSave is called or UpdateMenu finds CanSave
			// true.
			this.cmdSave.Enabled = false;
		}

		
		private void cmdDelete_Click(object sender, CommandEventArgs e)
		{
			this.manager.Delete();
		}

		
		private void cmdArrangeFile_Popup(object sender, CommandEventArgs e)
		{
			bool flag;
			bool flag2;
			// The first out value enables Top and Up, and the second enables Down and Bottom. For
			// example, false and true leaves only Down and Bottom clickable.
			this.manager.CanMove(out flag, out flag2);
			this.cmdMoveFileTop.Enabled = (this.cmdMoveFileUp.Enabled = flag);
			this.cmdMoveFileDown.Enabled = (this.cmdMoveFileBottom.Enabled = flag2);
		}

		
		internal void UpdateMenu()
		{
			// Duplicate, Rename, Delete and the arrange drop-down are all enabled only while
			// LastFileItem is non-null. The chained assignment on the next lines gives all three
			// of the others the same value.
			this.cmdDuplicate.Enabled = (this.manager.LastFileItem != null);
			NCommand nCommand = this.cmdArrangeFile;
			bool enabled;
			this.cmdRename.Enabled = (enabled = (this.cmdDelete.Enabled = (this.manager.LastFileItem != null)));
			nCommand.Enabled = enabled;
			// Save follows the manager's CanSave instead of the item check, so it can be disabled
			// even while an item is selected.
			this.cmdSave.Enabled = this.manager.CanSave;
		}

		
		internal void EnableSave()
		{
			this.cmdSave.Enabled = true;
		}

		
		/// <summary>
		/// Only stores the control; it is read on the next New click, and passing null makes New
		/// receive null.
		/// </summary>
		internal void SetFocusControl(Control control)
		{
			this.cmdNew.Properties.Tag = control;
		}
	}
}
