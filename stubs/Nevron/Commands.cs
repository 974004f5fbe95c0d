// Stand-in for the Nevron UI library: Nevron.UI.WinForm.Controls, the commands, toolbars, context
// menus, menu windows and shortcuts. Only what the program calls.
using System;
using System.Collections;
using System.Collections.Generic;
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
		private bool enabled = true;

		public NCommandProperties Properties { get; } = new NCommandProperties();

		public bool Enabled
		{
			get => enabled;
			set
			{
				enabled = value;
				OnStateChanged();
			}
		}

		internal virtual void OnStateChanged() { }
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
			set
			{
				isChecked = value;
				OnStateChanged();
			}
		}

		/// <summary>The menu and toolbar items currently showing this command.</summary>
		internal List<ToolStripItem> Views { get; } = new List<ToolStripItem>();

		internal override void OnStateChanged()
		{
			foreach (ToolStripItem view in Views)
			{
				view.Enabled = Enabled;
				if (view is ToolStripMenuItem menuItem)
					menuItem.Checked = Checked;
				else if (view is ToolStripButton button)
					button.Checked = Checked;
			}
		}

		internal void RaisePopup() => OnPopup(new CommandEventArgs(this));

		public bool OwnMeasure { get; set; }

		public bool OwnPaint { get; set; }

		public NCommandVisualState VisualState { get; } = new NCommandVisualState();

		/// <summary>The toolbar or menu the command is in.</summary>
		public NCommandParent Parent { get; internal set; }

		/// <summary>The command whose sub-menu holds this one.</summary>
		public NCommand ParentCommand { get; internal set; }

		public NCommandParent TopLevelParent => ParentCommand != null ? ParentCommand.TopLevelParent : Parent;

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
			(Owner as NCommandParent)?.OnCommandInserted(index);
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			base.OnRemoveComplete(index, value);
			(Owner as NCommandParent)?.OnCommandsChanged();
		}

		protected override void OnClearComplete()
		{
			base.OnClearComplete();
			(Owner as NCommandParent)?.OnCommandsChanged();
		}
	}

	/// <summary>A control that holds commands (toolbar or context menu).</summary>
	public class NCommandParent : Control
	{
		private readonly NCommandCollection m_Commands;

		public NCommandParent()
		{
			m_Commands = CreateCommandsCore();
			// Command bars take a transparent back colour, over their parent's background.
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		public NCommandCollection Commands => m_Commands;

		public BackgroundType BackgroundType { get; set; }

		public CommandLayout CommandLayout { get; set; }

		public CommandStyle DefaultCommandStyle { get; set; }

		public Size CommandSize { get; set; } = new Size(22, 22);

		public Size ImageSize { get; set; } = new Size(16, 16);

		public ImageTextRelation ImageTextRelation { get; set; }

		public Size PrefferedSize => PreferredSize;

		private NCommandParent topLevelParent;

		/// <summary>The outermost command parent this one opened from (itself when it opened from none).</summary>
		public NCommandParent TopLevelParent { get => topLevelParent ?? this; set => topLevelParent = value; }

		protected virtual NCommandCollection CreateCommandsCore() => new NCommandCollection(this);

		internal virtual void OnCommandsChanged() { }

		internal virtual void OnCommandInserted(int index) => OnCommandsChanged();

		/// <summary>Takes the items off and disposes them with their drop-downs: under Mono each
		/// drop-down is a top-level window from its creation, which would stay with the X server.</summary>
		internal static void DisposeItems(ToolStripItemCollection items)
		{
			var old = new ToolStripItem[items.Count];
			items.CopyTo(old, 0);
			items.Clear();
			foreach (ToolStripItem item in old)
			{
				if (item is ToolStripDropDownItem dropDownItem && dropDownItem.HasDropDownItems)
				{
					DisposeItems(dropDownItem.DropDownItems);
					dropDownItem.DropDown.Dispose();
				}
				item.Dispose();
			}
		}

		/// <summary>Menu items for commands: text, image, state, groups and sub-menus; a click
		/// raises the command's Click and then calls back.</summary>
		internal static ToolStripItem[] BuildMenuItems(NCommandCollection commands, Action<NCommand, CommandEventArgs> clicked)
		{
			var items = new List<ToolStripItem>();
			foreach (object entry in commands)
			{
				if (!(entry is NCommand command))
					continue;
				if (command.Properties.BeginGroup && items.Count > 0)
					items.Add(new ToolStripSeparator());
				var item = new ToolStripMenuItem(command.Properties.Text, command.Properties.ImageInfo.Image)
				{
					Enabled = command.Enabled,
					Checked = command.Checked,
					ToolTipText = command.Properties.TooltipText,
				};
				command.Views.Add(item);
				if (command.Commands.Count > 0)
				{
					item.DropDownItems.Add(new ToolStripMenuItem());
					item.DropDownOpening += (s, e) =>
					{
						command.RaisePopup();
						DisposeItems(item.DropDownItems);
						item.DropDownItems.AddRange(BuildMenuItems(command.Commands, clicked));
					};
				}
				else
				{
					item.Click += (s, e) =>
					{
						var args = new CommandEventArgs(command);
						command.PerformClick();
						clicked?.Invoke(command, args);
					};
				}
				item.Disposed += (s, e) => command.Views.Remove(item);
				items.Add(item);
			}
			return items.ToArray();
		}
	}

	/// <summary>The window of an open menu.</summary>
	public class NMenuWindow : NCommandParent
	{
		public NMenuWindow() { Renderer = CreateRendererCore(); }

		public NMenuOptions MenuOptions { get; } = new NMenuOptions();

		public NCommandRenderer Renderer { get; set; }

		protected virtual NCommandRenderer CreateRendererCore() => new NMenuRenderer(this);

		protected virtual Rectangle GetArrowRect(NCommand command) => Rectangle.Empty;

		protected virtual void FitWindowInScreen() { }

		/// <summary>Where the window opens relative to the point it is shown at.</summary>
		public MenuAlignment Alignment { get; set; }

		public event CommandEventHandler CommandClick;

		public event EventHandler Closed;
	}

	/// <summary>Where a menu window opens relative to the point it is shown at.</summary>
	public enum MenuAlignment
	{
		Default,
		Left,
		Top
	}

	/// <summary>The library's context menu window (the program derives from it by this name).</summary>
	public class l11Illl1 : NMenuWindow { }

	public class NContextMenu : NCommandParent
	{
		public event CommandEventHandler CommandClick;

		public NMenuOptions MenuOptions { get; } = new NMenuOptions();

		public NMenuWindow MenuWindow { get; } = new NMenuWindow();

		/// <summary>Opens the commands as a menu at a screen point.</summary>
		public virtual void Show(Point screenLocation)
		{
			var e = new CancelEventArgs();
			OnShowing(e);
			if (e.Cancel)
				return;
			var strip = new ContextMenuStrip { ShowItemToolTips = MenuOptions.DisplayTooltips };
			if (MenuOptions.Font != null)
				strip.Font = MenuOptions.Font;
			strip.Items.AddRange(BuildMenuItems(Commands, (command, args) => OnCommandClick(command, args)));
			strip.Closed += (s, args) =>
			{
				OnMenuClosed(this, EventArgs.Empty);
				strip.BeginInvoke(new Action(() => { DisposeItems(strip.Items); strip.Dispose(); }));
			};
			strip.Show(screenLocation);
		}

		/// <summary>Opens the menu at a screen point on behalf of the control that asked for it.</summary>
		public void Show(object owner, Point screenLocation) => Show(screenLocation);

		protected virtual void OnShowing(CancelEventArgs cancelEventArgs) { }

		protected virtual void OnCommandClick(object sender, CommandEventArgs e) => CommandClick?.Invoke(sender, e);

		protected virtual void OnMenuClosed(object sender, EventArgs e) { }
	}

	/// <summary>A bar of command buttons (shown through a tool strip).</summary>
	public class NToolbar : NCommandParent
	{
		// No overflow button: Mono's renderer throws painting one of zero height.
		private readonly ToolStrip strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, CanOverflow = false };

		public NToolbar()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			Renderer = CreateRendererCore();
			Controls.Add(strip);
		}

		internal override void OnCommandsChanged() => RebuildStrip();

		/// <summary>
		/// A command added at the end takes one more item when the items shown still fit the commands
		/// before it (the earlier items take their commands' current texts and images, as a rebuild
		/// would give them); any other change builds the strip again. Under Mono each drop-down is a
		/// top-level window, so rebuilding for every added command made a long toolbar slow to fill.
		/// </summary>
		internal override void OnCommandInserted(int index)
		{
			if (index != Commands.Count - 1 || shown.Count != index)
			{
				RebuildStrip();
				return;
			}
			bool anyBefore = false;
			for (int i = 0; i < index; i++)
			{
				NCommand command = ((IList)Commands)[i] as NCommand;
				if (command == null || shown[i].Command != command || shown[i].Item is ToolStripDropDownButton != command.Commands.Count > 0
					|| shown[i].Separated != (command.Properties.BeginGroup && anyBefore))
				{
					RebuildStrip();
					return;
				}
				anyBefore = true;
			}
			strip.ShowItemToolTips = ShowTooltips;
			strip.ImageScalingSize = ImageSize;
			foreach (ShownCommand entry in shown)
				ApplyProperties(entry.Item, entry.Command);
			if (((IList)Commands)[index] is NCommand added)
				Append(added);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				DisposeItems(strip.Items);
			base.Dispose(disposing);
		}

		/// <summary>A command shown on the strip, its item and whether a separator goes before it.</summary>
		private struct ShownCommand
		{
			public NCommand Command;
			public ToolStripItem Item;
			public bool Separated;
		}

		private readonly List<ShownCommand> shown = new List<ShownCommand>();

		private void RebuildStrip()
		{
			foreach (ToolStripItem item in strip.Items)
			{
				foreach (NCommand command in Commands)
					command.Views.Remove(item);
			}
			DisposeItems(strip.Items);
			shown.Clear();
			strip.ShowItemToolTips = ShowTooltips;
			strip.ImageScalingSize = ImageSize;
			foreach (object entry in Commands)
			{
				if (entry is NCommand command)
					Append(command);
			}
		}

		private void Append(NCommand command)
		{
			bool separated = command.Properties.BeginGroup && strip.Items.Count > 0;
			if (separated)
				strip.Items.Add(new ToolStripSeparator());
			ToolStripItem item;
			if (command.Commands.Count > 0)
			{
				var dropDown = new ToolStripDropDownButton();
				dropDown.DropDownItems.Add(new ToolStripMenuItem());
				dropDown.DropDownOpening += (s, e) =>
				{
					command.RaisePopup();
					DisposeItems(dropDown.DropDownItems);
					dropDown.DropDownItems.AddRange(BuildMenuItems(command.Commands, null));
				};
				item = dropDown;
			}
			else
			{
				var button = new ToolStripButton { Checked = command.Checked };
				button.Click += (s, e) => command.PerformClick();
				item = button;
			}
			ApplyProperties(item, command);
			command.Views.Add(item);
			strip.Items.Add(item);
			shown.Add(new ShownCommand { Command = command, Item = item, Separated = separated });
		}

		/// <summary>Gives an item its command's text, image, state and tooltip (each set only when it differs).</summary>
		private static void ApplyProperties(ToolStripItem item, NCommand command)
		{
			if (item.Text != command.Properties.Text)
				item.Text = command.Properties.Text;
			if (item.Image != command.Properties.ImageInfo.Image)
				item.Image = command.Properties.ImageInfo.Image;
			item.Enabled = command.Enabled;
			string tooltip = command.Properties.TooltipText ?? command.Properties.Text;
			if (item.ToolTipText != tooltip)
				item.ToolTipText = tooltip;
			CommandStyle style = command.Properties.Style;
			ToolStripItemDisplayStyle display = item.Image == null || style == CommandStyle.Text ? ToolStripItemDisplayStyle.Text
				: style == CommandStyle.Image || style == CommandStyle.Icon ? ToolStripItemDisplayStyle.Image
				: ToolStripItemDisplayStyle.ImageAndText;
			if (item.DisplayStyle != display)
				item.DisplayStyle = display;
		}

		public NCommandRenderer Renderer { get; set; }

		public bool CanFloat { get; set; } = true;

		public bool HasPendantCommand { get; set; } = true;

		public bool HasGripper { get; set; } = true;

		public bool ShowTooltips { get; set; } = true;

		public bool AllowDelete { get; set; } = true;

		public bool AllowHide { get; set; } = true;

		public bool AllowRename { get; set; } = true;

		protected virtual NCommandRenderer CreateRendererCore() => new NToolbarRenderer(this);

		protected virtual Rectangle GetArrowRect(NCommand command) => Rectangle.Empty;

		protected virtual void MeasureCommand(MeasureCommandEventArgs args) { }

		protected virtual void SetDropped(NCommand command) { }

		public virtual void UpdateCommands(bool measure, bool refresh) => RebuildStrip();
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

		public NShortcut(int key, int modifiers) : this((Keys)key, (Keys)modifiers) { }

		public NShortcut(Keys key, ShortcutModifiers modifiers) : this(key, ToKeys((int)modifiers)) { }

		public NShortcut(Keys key, ShortcutModifierKeys modifiers) : this(key, ToKeys((int)modifiers)) { }

		public NShortcut(Keys key, ModifierKeys modifiers) : this(key, ToKeys((int)modifiers)) { }

		// The modifier enumerations carry Control only, as their first flag.
		private static Keys ToKeys(int modifiers) => (modifiers & 1) != 0 ? Keys.Control : Keys.None;

		public Keys Key { get; set; }

		public Keys Modifiers { get; set; }
	}
}
