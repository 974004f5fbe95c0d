// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Controls, the commands, toolbars, context
// menus, menu windows and shortcuts. Only what the program calls.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;

namespace Nevron.UI.WinForm.Controls
{
	using Graphics = global::System.Drawing.Graphics;

	public class CommandEventArgs : EventArgs
	{
		public CommandEventArgs(NCommand command) { Command = command; }

		public NCommand Command { get; }
	}

	public delegate void CommandEventHandler(object sender, CommandEventArgs e);

	public class MeasureCommandEventArgs : EventArgs
	{
		public MeasureCommandEventArgs(NCommand command, Graphics graphics) { Command = command; Graphics = graphics; }

		public NCommand Command { get; }

		public Graphics Graphics { get; }

		public Size Size { get; set; }

		public bool Handled { get; set; }
	}

	public delegate void MeasureCommandEventHandler(object sender, MeasureCommandEventArgs e);

	public class DrawCommandEventArgs : EventArgs
	{
		public DrawCommandEventArgs(NCommand command, Graphics graphics) { Command = command; Graphics = graphics; }

		public NCommand Command { get; }

		public Graphics Graphics { get; }

		public bool Handled { get; set; }
	}

	public delegate void DrawCommandEventHandler(object sender, DrawCommandEventArgs e);

	/// <summary>Settings of the menu a command or context menu opens.</summary>
	public class NMenuOptions
	{
		public Font Font { get; set; }

		public bool Shadow { get; set; } = true;

		public Size CommandSize { get; set; } = new Size(22, 22);

		public Size ImageSize { get; set; } = new Size(16, 16);

		public bool ImageSpace { get; set; } = true;

		public bool ColumnOnLeft { get; set; } = true;

		public bool DisplayTooltips { get; set; }

		public bool FitInWorkingArea { get; set; }
	}

	/// <summary>The settable properties of a command.</summary>
	public class NCommandProperties
	{
		public string Text { get; set; }

		public string Name { get; set; }

		public int ID { get; set; }

		public object Tag { get; set; }

		public NShortcut Shortcut { get; set; }

		public NDrawImageInfo ImageInfo { get; } = new NDrawImageInfo();

		public CommandStyle Style { get; set; }

		public bool BeginGroup { get; set; }

		public string TooltipText { get; set; }

		public bool TooltipHeading { get; set; } = true;

		public bool TooltipImage { get; set; } = true;

		public ShowArrowStyle ShowArrowStyle { get; set; }

		public DropDownBehavior DropDownBehavior { get; set; }

		public NMenuOptions MenuOptions { get; } = new NMenuOptions();

		public Type MenuWindowType { get; set; }

		public bool FadeImage { get; set; }

		public bool ImageShadow { get; set; }
	}

	/// <summary>The state and bounds of a command as last shown.</summary>
	public class NCommandVisualState
	{
		public Rectangle Bounds { get; set; }

		public CommandState State { get; set; }
	}

	/// <summary>Something a command collection holds.</summary>
	public class NCommandItem : Component { }

	public class NCommandBase : NCommandItem
	{
		public NCommandProperties Properties { get; } = new NCommandProperties();

		public bool Enabled { get; set; } = true;
	}

	/// <summary>A menu or toolbar command; raises Click when clicked and Popup before its sub-menu opens.</summary>
	public class NCommand : NCommandBase
	{
		private bool isChecked;

		public NCommand()
		{
			Commands = new NCommandCollection(this);
			InitDefault();
		}

		public NCommandCollection Commands { get; }

		public bool Checked
		{
			get => isChecked;
			set => isChecked = value;
		}

		public bool OwnMeasure { get; set; }

		public bool OwnPaint { get; set; }

		public NCommandVisualState VisualState { get; } = new NCommandVisualState();

		/// <summary>The toolbar or menu the command is in.</summary>
		public NCommandParent Parent { get; internal set; }

		/// <summary>The command whose sub-menu holds this one.</summary>
		public NCommand ParentCommand { get; internal set; }

		public object TopLevelParent => ParentCommand != null ? ParentCommand.TopLevelParent : Parent;

		public event CommandEventHandler Click;

		public event CommandEventHandler Popup;

		public event MeasureCommandEventHandler Measure;

		public event DrawCommandEventHandler Paint;

		protected virtual void InitDefault() { }

		public void PerformClick() => OnClick(new CommandEventArgs(this));

		protected virtual void OnClick(CommandEventArgs e) => Click?.Invoke(this, e);

		protected virtual void OnPopup(CommandEventArgs e) => Popup?.Invoke(this, e);

		protected virtual void OnMeasure(MeasureCommandEventArgs e) => Measure?.Invoke(this, e);

		protected virtual void OnPaint(DrawCommandEventArgs e) => Paint?.Invoke(this, e);
	}

	public class NCommandCollection : CollectionBase
	{
		public NCommandCollection() { }

		public NCommandCollection(object owner) { Owner = owner; }

		public object Owner { get; }

		public NCommand this[int index] => (NCommand)List[index];

		public int Add(NCommandItem command) => List.Add(command);

		public void AddRange(NCommand[] commands)
		{
			foreach (NCommand command in commands)
				List.Add(command);
		}

		public void Insert(int index, NCommandItem command) => List.Insert(index, command);

		public void Remove(NCommandItem command) => List.Remove(command);

		public bool Contains(NCommandItem command) => List.Contains(command);

		public int IndexOf(NCommandItem command) => List.IndexOf(command);

		protected override void OnInsertComplete(int index, object value)
		{
			base.OnInsertComplete(index, value);
			if (value is NCommand command)
			{
				command.Parent = Owner as NCommandParent;
				command.ParentCommand = Owner as NCommand;
			}
		}
	}

	/// <summary>A control that holds commands (toolbar or context menu).</summary>
	public class NCommandParent : Control
	{
		public NCommandParent() { Commands = CreateCommandsCore(); }

		public NCommandCollection Commands { get; }

		public BackgroundType BackgroundType { get; set; }

		public CommandLayout CommandLayout { get; set; }

		public CommandStyle DefaultCommandStyle { get; set; }

		public Size CommandSize { get; set; } = new Size(22, 22);

		public Size ImageSize { get; set; } = new Size(16, 16);

		public ImageTextRelation ImageTextRelation { get; set; }

		public Size PrefferedSize => PreferredSize;

		protected virtual NCommandCollection CreateCommandsCore() => new NCommandCollection(this);
	}

	public class NMenuWindow : Form
	{
		public NMenuOptions MenuOptions { get; } = new NMenuOptions();
	}

	public class NContextMenu : NCommandParent
	{
		public NMenuOptions MenuOptions { get; } = new NMenuOptions();

		public NMenuWindow MenuWindow { get; } = new NMenuWindow();

		public virtual void Show(Point screenLocation)
		{
			var e = new CancelEventArgs();
			OnShowing(e);
		}

		protected virtual void OnShowing(CancelEventArgs cancelEventArgs) { }

		protected virtual void OnCommandClick(object sender, CommandEventArgs e) { }

		protected virtual void OnMenuClosed(object sender, EventArgs e) { }
	}

	public class NToolbar : NCommandParent
	{
		public NToolbar() { Renderer = CreateRendererCore(); }

		public NCommandRenderer Renderer { get; set; }

		public bool CanFloat { get; set; } = true;

		public bool HasPendantCommand { get; set; } = true;

		public bool AllowDelete { get; set; } = true;

		public bool AllowHide { get; set; } = true;

		public bool AllowRename { get; set; } = true;

		protected virtual NCommandRenderer CreateRendererCore() => new NToolbarRenderer(this);

		protected virtual Rectangle GetArrowRect(NCommand command) => Rectangle.Empty;

		protected virtual void MeasureCommand(MeasureCommandEventArgs args) { }

		protected virtual void SetDropped(NCommand command) { }

		public virtual void UpdateCommands(bool measure, bool refresh) { }
	}

	public class NToolbarCollection : CollectionBase
	{
		public NToolbar this[int index] => (NToolbar)List[index];

		public int Add(NToolbar toolbar) => List.Add(toolbar);
	}

	public class NCommandContextCollection : CollectionBase
	{
		public NCommandContext this[int index] => (NCommandContext)List[index];

		public int Add(NCommandContext context) => List.Add(context);
	}

	/// <summary>Manages toolbars and command contexts of a form.</summary>
	public class NCommandBarsManager : Component
	{
		public NToolbarCollection Toolbars { get; } = new NToolbarCollection();

		public NCommandContextCollection Contexts { get; } = new NCommandContextCollection();
	}

	/// <summary>A command definition shared by toolbars.</summary>
	public class NCommandContext
	{
		public NCommandProperties Properties { get; } = new NCommandProperties();

		public int RangeID { get; set; }
	}

	public class NShortcut
	{
		public NShortcut(Keys key, Keys modifiers) { Key = key; Modifiers = modifiers; }

		public Keys Key { get; set; }

		public Keys Modifiers { get; set; }
	}
}
