// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Controls, the commands, toolbars, context
// menus and shortcuts. Only what the program calls.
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
	}

	public class DrawCommandEventArgs : EventArgs
	{
		public DrawCommandEventArgs(NCommand command, Graphics graphics) { Command = command; Graphics = graphics; }

		public NCommand Command { get; }

		public Graphics Graphics { get; }
	}

	/// <summary>The settable properties of a command.</summary>
	public class NCommandProperties
	{
		public string Text { get; set; }

		public NShortcut Shortcut { get; set; }
	}

	/// <summary>A menu or toolbar command; raises Click when clicked.</summary>
	public class NCommand : Component
	{
		public NCommand() { InitDefault(); }

		public NCommandProperties Properties { get; } = new NCommandProperties();

		public NCommandCollection Commands { get; } = new NCommandCollection();

		public event CommandEventHandler Click;

		protected virtual void InitDefault() { }

		public void PerformClick() => OnClick(new CommandEventArgs(this));

		protected virtual void OnClick(CommandEventArgs e) => Click?.Invoke(this, e);
	}

	public class NCommandCollection : CollectionBase
	{
		public NCommand this[int index] => (NCommand)List[index];

		public int Add(NCommand command) => List.Add(command);

		public void AddRange(NCommand[] commands)
		{
			foreach (NCommand command in commands)
				List.Add(command);
		}
	}

	/// <summary>A control that holds commands (toolbar or context menu).</summary>
	public class NCommandParent : Control
	{
		public NCommandParent() { Commands = CreateCommandsCore(); }

		public NCommandCollection Commands { get; }

		protected virtual NCommandCollection CreateCommandsCore() => new NCommandCollection();
	}

	public class NContextMenu : NCommandParent
	{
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

		protected virtual NCommandRenderer CreateRendererCore() => new NToolbarRenderer(this);

		protected virtual Rectangle GetArrowRect(NCommand command) => Rectangle.Empty;

		protected virtual void MeasureCommand(MeasureCommandEventArgs args) { }

		protected virtual void SetDropped(NCommand command) { }

		public virtual void UpdateCommands(bool measure, bool refresh) { }
	}

	public class NCommandBarsManager : Component { }

	public class NCommandContext { }

	public class NMenuWindow : Form { }

	public class NShortcut
	{
		public NShortcut(Keys key, Keys modifiers) { Key = key; Modifiers = modifiers; }

		public Keys Key { get; set; }

		public Keys Modifiers { get; set; }
	}
}
