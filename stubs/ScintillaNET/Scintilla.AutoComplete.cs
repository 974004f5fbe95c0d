// Stand-in for the ScintillaNET auto-completion list: a list box below the word being typed. Typing
// moves to the first matching word (closing the list when none matches), Up/Down/PageUp/PageDown
// move, Enter, Tab or a click completes, Escape cancels; moving the caret off the word or clicking
// in the text cancels too. Only what the program calls.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ScintillaNET
{
	public partial class Scintilla
	{
		private ListBox autoCList;

		/// <summary>Where the word being completed starts.</summary>
		private int autoCStart;

		/// <summary>Raised after a completion was inserted.</summary>
		public event EventHandler<AutoCSelectionEventArgs> AutoCCompleted;

		/// <summary>Raised when the list was closed without completing.</summary>
		public event EventHandler<EventArgs> AutoCCancelled;

		public bool AutoCActive => autoCList != null && autoCList.Visible;

		/// <summary>
		/// Shows the words of a list, split at AutoCSeparator, for the word that started lengthEntered
		/// characters before the caret.
		/// </summary>
		public void AutoCShow(int lengthEntered, string list)
		{
			string[] items = (list ?? string.Empty).Split(new char[] { AutoCSeparator }, StringSplitOptions.RemoveEmptyEntries);
			if (items.Length == 0)
			{
				HideAutoCList();
				return;
			}
			if (autoCList == null)
			{
				autoCList = new ListBox
				{
					TabStop = false,
					IntegralHeight = false,
					Visible = false
				};
				autoCList.MouseClick += AutoCList_MouseClick;
			}
			autoCStart = ClampPosition(CurrentPosition - Math.Max(0, lengthEntered));
			autoCList.Font = Font;
			autoCList.BeginUpdate();
			autoCList.Items.Clear();
			autoCList.Items.AddRange(items);
			autoCList.EndUpdate();

			Control host = (Control)FindForm() ?? this;
			if (autoCList.Parent != host)
			{
				host.Controls.Add(autoCList);
			}
			Point point = PointBelowPosition(autoCStart);
			if (host != this)
			{
				point = host.PointToClient(PointToScreen(point));
			}
			int width = 0;
			foreach (string item in items)
			{
				width = Math.Max(width, TextRenderer.MeasureText(item, Font).Width);
			}
			int rows = Math.Min(items.Length, Math.Max(1, AutoCMaxHeight));
			int scrollWidth = items.Length > rows ? SystemInformation.VerticalScrollBarWidth : 0;
			autoCList.SetBounds(point.X, point.Y, width + scrollWidth + 8, autoCList.ItemHeight * rows + 4);
			autoCList.Visible = true;
			autoCList.BringToFront();
			SelectAutoCWord();
		}

		/// <summary>Replaces the word being completed with the chosen one, then raises AutoCCompleted.</summary>
		public void AutoCComplete()
		{
			if (!AutoCActive)
			{
				return;
			}
			string text = autoCList.SelectedItem as string;
			int start = autoCStart;
			HideAutoCList();
			if (text == null)
			{
				return;
			}
			int end = Math.Max(start, CurrentPosition);
			if (AutoCDropRestOfWord)
			{
				end = WordEndPosition(end, true);
			}
			ReplaceRange(start, end - start, text, true);
			ScrollToCaret();
			AutoCCompleted?.Invoke(this, new AutoCSelectionEventArgs(start, text));
		}

		private void AutoCCancel()
		{
			if (AutoCActive)
			{
				HideAutoCList();
				AutoCCancelled?.Invoke(this, EventArgs.Empty);
			}
		}

		private void HideAutoCList()
		{
			if (autoCList != null)
			{
				autoCList.Visible = false;
			}
		}

		/// <summary>Selects the first word starting as typed so far; closes the list when none does.</summary>
		private void SelectAutoCWord()
		{
			string typed = GetTextRange(autoCStart, CurrentPosition - autoCStart);
			StringComparison comparison = AutoCIgnoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			for (int i = 0; i < autoCList.Items.Count; i++)
			{
				if (((string)autoCList.Items[i]).StartsWith(typed, comparison))
				{
					autoCList.SelectedIndex = i;
					return;
				}
			}
			HideAutoCList();
		}

		/// <summary>The list keys, while the list is showing. Returns whether the key was used.</summary>
		private bool HandleAutoCKey(Keys keyData)
		{
			int count = autoCList.Items.Count;
			int page = Math.Max(1, Math.Min(count, Math.Max(1, AutoCMaxHeight)) - 1);
			switch (keyData)
			{
			case Keys.Up:
				autoCList.SelectedIndex = Math.Max(0, autoCList.SelectedIndex - 1);
				return true;
			case Keys.Down:
				autoCList.SelectedIndex = Math.Min(count - 1, autoCList.SelectedIndex + 1);
				return true;
			case Keys.PageUp:
				autoCList.SelectedIndex = Math.Max(0, autoCList.SelectedIndex - page);
				return true;
			case Keys.PageDown:
				autoCList.SelectedIndex = Math.Min(count - 1, autoCList.SelectedIndex + page);
				return true;
			case Keys.Enter:
			case Keys.Tab:
				AutoCComplete();
				return true;
			case Keys.Escape:
				AutoCCancel();
				return true;
			default:
				return false;
			}
		}

		/// <summary>After a typed or deleted character: follows the word, or cancels once the caret left it.</summary>
		private void AutoCAfterEdit()
		{
			if (AutoCActive)
			{
				if (CurrentPosition < autoCStart)
				{
					AutoCCancel();
				}
				else
				{
					SelectAutoCWord();
				}
			}
		}

		/// <summary>Cancels the list once the caret is before the word or on another line.</summary>
		private void AutoCCheckCaret()
		{
			if (AutoCActive)
			{
				int current = CurrentPosition;
				if (current < autoCStart || LineFromPosition(current) != LineFromPosition(autoCStart))
				{
					AutoCCancel();
				}
			}
		}

		private void AutoCList_MouseClick(object sender, MouseEventArgs e)
		{
			int index = autoCList.IndexFromPoint(e.Location);
			if (index >= 0)
			{
				autoCList.SelectedIndex = index;
				AutoCComplete();
			}
			Focus();
		}
	}
}
