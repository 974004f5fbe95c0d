/*
 * Shows a folder path as a row of clickable crumb buttons, with a root icon, a hidden text box for
 * typing a path, and a history arrow that lists recent project folders. NavigateTo does the main
 * work: it normalizes the path, picks the root icon, and builds buttons from the deepest folder
 * outward to a desktop, documents, drive, server, network or computer root. It then places as many
 * buttons as fit and puts the rest behind an overflow arrow. currentPath holds the shown path and
 * also acts as a guard, since handlers clear it before calling NavigateTo to force a rebuild or to
 * detect failure. Recent folders load from the registry on a background worker started by the
 * constructor.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public class BreadCrumb : UserControl
{
	/// <summary>
	/// Localized text set by LoadLabels; NavigateTo compares incoming paths to it, so a path equal
	/// to this text shows the computer root instead of a folder.
	/// </summary>
	internal static string ComputerLabel;

	/// <summary>
	/// Localized text set by LoadLabels; a path equal to it shows the network root.
	/// </summary>
	internal static string NetworkLabel;

	/// <summary>
	/// Shared by all instances; Resize raises it to the history button's height when that is
	/// taller, and each instance adopts it as its Height on resize.
	/// </summary>
	public static int BarHeight = AppHelpers.ScaleVertical(22);

	private const int MinWidth = 170;

	/// <summary>
	/// Icon for items in the history popup and the initial root icon; LoadRecentFolders swaps it
	/// for another resource once the list is loaded.
	/// </summary>
	public Image FolderIcon;

	/// <summary>
	/// Parent directories of recent project files, without duplicates; filled by the background
	/// worker and read when the history arrow is clicked.
	/// </summary>
	private List<string> recentFolders;

	/// <summary>
	/// Path currently shown, or null or empty for none. Handlers blank it before calling NavigateTo
	/// so its same-path early return does not skip the rebuild.
	/// </summary>
	private string currentPath;

	private string desktopPath;

	private string documentsPath;

	/// <summary>
	/// Strip to the right of the last crumb; a left click inside it switches to edit mode. It is
	/// recomputed after each layout.
	/// </summary>
	private Rectangle editArea;

	/// <summary>
	/// When set, NavigateTo calls SetState(false) on it after navigation unless suppressToggle is
	/// true.
	/// </summary>
	internal IToggle ToggleTarget;

	/// <summary>
	/// Single root button reused by every navigation; its Tag is expected to hold the
	/// List&lt;ItemBatch&gt; that AddNetworkButton searches.
	/// </summary>
	internal MyButton NetworkButton;

	internal MyButton ComputerButton;

	private TimedContextMenu contextMenu;

	private NCommand copyCommand;

	private NCommand pasteCommand;

	private NCommand selectAllCommand;

	private NCommand openInExplorerCommand;

	/// <summary>
	/// Deepest crumb of the last layout (list[0]); NavigateTo resets it to null before rebuilding.
	/// </summary>
	public MyButton ActiveButton;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.RichTextBox txtEdit;

	private System.Windows.Forms.PictureBox picRoot;

	private BreadCrumbArrowDecorator btnHistory;

	static BreadCrumb()
	{
		BreadCrumb.LoadLabels();
	}

	public static void LoadLabels()
	{
		BreadCrumb.ComputerLabel = Localizer2.GetLocalizedString("2710");
		BreadCrumb.NetworkLabel = Localizer2.GetLocalizedString("2711");
	}

	internal string GetCurrentPath()
	{
		return this.currentPath;
	}

	public BreadCrumb()
	{
		this.InitializeComponent();
		this.BackColor = Color.White;
		this.Height = BreadCrumb.BarHeight;
		this.Width = 170;
		this.txtEdit.Visible = false;
		this.picRoot.BackgroundImageLayout = ImageLayout.Center;
		this.btnHistory.Click += new EventHandler(this.btnHistory_Click);
		// The field has no initializer, so the default resource is assigned here before it is used
		// as the root icon.
		if (this.FolderIcon == null)
		{
			this.FolderIcon = PCSWMM.Properties.Resources._16_openProject;
		}
		this.picRoot.BackgroundImage = this.FolderIcon;
		this.desktopPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
		this.documentsPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		// Until the first layout, a click anywhere enters edit mode, provided a path is already
		// set.
		this.editArea = base.ClientRectangle;
		this.MouseClick += new MouseEventHandler(this.BreadCrumb_MouseClick);
		this.txtEdit.KeyPress += new KeyPressEventHandler(this.txtEdit_KeyPress);
		base.DoubleBuffered = true;
		this.picRoot.MouseClick += new MouseEventHandler(this.picRoot_MouseClick);
		this.txtEdit.Leave += new EventHandler(this.txtEdit_Leave);
		this.txtEdit.MouseUp += new MouseEventHandler(this.txtEdit_MouseUp);
		this.contextMenu = new TimedContextMenu();
		this.copyCommand = new NCommand();
		this.copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		this.copyCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_copy;
		this.copyCommand.Click += new CommandEventHandler(this.copyCommand_Click);
		this.contextMenu.Commands.Add(this.copyCommand);
		this.pasteCommand = new NCommand();
		this.pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
		this.pasteCommand.Properties.ImageInfo.Image = PCSWMM.Properties.Resources._16_paste;
		this.pasteCommand.Click += new CommandEventHandler(this.pasteCommand_Click);
		this.contextMenu.Commands.Add(this.pasteCommand);
		this.selectAllCommand = new NCommand();
		this.selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("13");
		this.selectAllCommand.Click += new CommandEventHandler(this.selectAllCommand_Click);
		this.selectAllCommand.Properties.BeginGroup = true;
		this.contextMenu.Commands.Add(this.selectAllCommand);
		this.openInExplorerCommand = new NCommand();
		this.openInExplorerCommand.Properties.BeginGroup = true;
		this.openInExplorerCommand.Properties.Text = Localizer2.GetLocalizedString("2546");
		this.openInExplorerCommand.Click += new CommandEventHandler(this.openInExplorerCommand_Click);
		this.contextMenu.Commands.Add(this.openInExplorerCommand);
		// The root buttons take their text from the static labels, which the static constructor
		// has already loaded.
		this.NetworkButton = new MyButton();
		this.NetworkButton.Owner = this;
		this.NetworkButton.Text = BreadCrumb.NetworkLabel;
		this.ComputerButton = new MyButton();
		this.ComputerButton.Owner = this;
		this.ComputerButton.Text = BreadCrumb.ComputerLabel;
		this.Resize += new EventHandler(this.BreadCrumb_Resize);
		// The list must exist before the worker starts, because LoadRecentFolders clears and fills
		// it.
		this.recentFolders = new List<string>();
		BackgroundWorker backgroundWorker = new BackgroundWorker();
		backgroundWorker.DoWork += new DoWorkEventHandler(this.RecentFoldersWorker_DoWork);
		backgroundWorker.RunWorkerAsync();
	}

	/// <summary>
	/// Reapplies localized text. The root buttons read the static labels, so LoadLabels must run
	/// first for their text to change.
	/// </summary>
	internal void RefreshLabels()
	{
		this.copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		this.pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
		this.selectAllCommand.Properties.Text = Localizer2.GetLocalizedString("13");
		this.openInExplorerCommand.Properties.Text = Localizer2.GetLocalizedString("2546");
		this.NetworkButton.Text = BreadCrumb.NetworkLabel;
		this.ComputerButton.Text = BreadCrumb.ComputerLabel;
	}

	private void RecentFoldersWorker_DoWork(object sender, DoWorkEventArgs e)
	{
		this.LoadRecentFolders();
	}

	private void openInExplorerCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			// Uses the edit box text rather than currentPath, so a path that was typed but not yet
			// navigated to is the one opened.
			AppHelpers.OpenPathWithArguments("explorer", this.txtEdit.Text);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void selectAllCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			this.txtEdit.SelectAll();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void pasteCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			// Replaces the whole edit text instead of inserting at the caret, then moves the caret
			// to the end.
			this.txtEdit.Text = Clipboard.GetText();
			if (this.txtEdit.Text != null)
			{
				this.txtEdit.SelectionStart = this.txtEdit.Text.Length;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void copyCommand_Click(object sender, CommandEventArgs e)
	{
		try
		{
			if (!this.txtEdit.IsDisposed)
			{
				Clipboard.SetText(this.txtEdit.SelectedText);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void txtEdit_MouseUp(object sender, MouseEventArgs e)
	{
		try
		{
			if (e.Button == MouseButtons.Right)
			{
				this.ShowContextMenu();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void ShowContextMenu()
	{
		// Each command is enabled from the state at the moment the menu opens.
		this.copyCommand.Enabled = !string.IsNullOrEmpty(this.txtEdit.SelectedText);
		this.pasteCommand.Enabled = AppHelpers.ClipboardHasText();
		this.selectAllCommand.Enabled = !string.IsNullOrEmpty(this.txtEdit.Text);
		this.openInExplorerCommand.Enabled = !string.IsNullOrEmpty(this.txtEdit.Text);
		this.contextMenu.Show(Control.MousePosition);
	}

	private void txtEdit_Leave(object sender, EventArgs e)
	{
		try
		{
			// Clearing currentPath defeats NavigateTo's same-path return, so the crumbs are
			// rebuilt for the unchanged path and the edit box hides; any typed text is discarded.
			string text = this.currentPath;
			this.currentPath = null;
			this.NavigateTo(text, true);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void picRoot_MouseClick(object sender, MouseEventArgs e)
	{
		try
		{
			if (e.Button == MouseButtons.Left && !string.IsNullOrEmpty(this.currentPath))
			{
				// Acts as a toggle: while editing it restores the crumbs for the current path,
				// otherwise it switches to edit mode showing that path.
				if (this.txtEdit.Visible)
				{
					string text = this.currentPath;
					this.currentPath = null;
					this.NavigateTo(text, true);
				}
				else
				{
					this.RemoveCrumbButtons();
					this.txtEdit.Text = this.currentPath;
					this.txtEdit.Visible = true;
					this.txtEdit.Focus();
					this.txtEdit.SelectAll();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void BreadCrumb_MouseClick(object sender, MouseEventArgs e)
	{
		try
		{
			// Only a click inside the strip after the crumbs enters edit mode, and only when there
			// is a path to edit.
			if (e.Button == MouseButtons.Left && !string.IsNullOrEmpty(this.currentPath) && this.editArea.Contains(new Point(e.X, e.Y)))
			{
				this.RemoveCrumbButtons();
				this.txtEdit.Text = this.currentPath;
				this.txtEdit.Visible = true;
				this.txtEdit.Focus();
				this.txtEdit.SelectAll();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void BreadCrumb_Resize(object sender, EventArgs e)
	{
		try
		{
			if (BreadCrumb.BarHeight < this.btnHistory.Height)
			{
				BreadCrumb.BarHeight = this.btnHistory.Height;
			}
			if (this.Height != BreadCrumb.BarHeight)
			{
				this.Height = BreadCrumb.BarHeight;
			}
			// Keeps the control at least 170 pixels wide.
			if (this.Width < 170)
			{
				this.Width = 170;
			}
			// The edit box stretches to 20 scaled pixels short of the right edge, and the history
			// arrow is pinned to that edge.
			this.txtEdit.Width = this.Width - this.txtEdit.Location.X - AppHelpers.ScaleHorizontal(20);
			this.btnHistory.Location = new Point(this.Width - this.btnHistory.Width, 0);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void txtEdit_KeyPress(object sender, KeyPressEventArgs e)
	{
		try
		{
			// Enter and Escape both commit the typed text.
			if (e.KeyChar == '\r' || e.KeyChar == '\u001b')
			{
				if (!string.IsNullOrEmpty(this.txtEdit.Text))
				{
					string previousPath = this.currentPath;
					// Empty string is a sentinel. NavigateTo overwrites currentPath on success, so
					// if it is still empty afterwards the navigation failed (missing folder or
					// exception) and the previous path is restored.
					this.currentPath = string.Empty;
					this.NavigateTo(this.txtEdit.Text, false);
					if (this.currentPath == string.Empty)
					{
						this.currentPath = previousPath;
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	protected override void OnPaintBackground(PaintEventArgs pevent)
	{
		base.OnPaintBackground(pevent);
		Pen pen = new Pen(NUIManager.Palette.ControlBorder);
		// The rectangle is inset by one pixel so the right and bottom edges fall inside the client
		// area.
		pevent.Graphics.DrawRectangle(pen, new Rectangle(0, 0, this.Width - 1, this.Height - 1));
	}

	private void LoadRecentFolders()
	{
		try
		{
			// Each value under this key is read as a project file path; only files that still
			// exist count, and each is reduced to its folder.
			string[] array = AppHelpers.ListRegistryValueNames(null, "Recent Projects");
			// A case-insensitive key removes duplicates: "C:\A\x.inp" and "c:\a\y.inp" give one
			// entry. The int records the index of the first occurrence and is not read here.
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			if (array != null)
			{
				for (int i = 0; i < array.Length; i++)
				{
					string text = AppHelpers.ReadRegistryString(null, "Recent Projects", array[i], "");
					if (!string.IsNullOrEmpty(text) && File.Exists(text))
					{
						text = Path.GetDirectoryName(text);
						if (!dictionary.ContainsKey(text))
						{
							dictionary.Add(text, i);
						}
					}
				}
			}
			// The list is cleared only after the registry scan succeeds; if an exception occurs
			// earlier, the old contents are kept and the error goes to the console.
			this.recentFolders.Clear();
			Dictionary<string, int>.KeyCollection keys = dictionary.Keys;
			foreach (string current in keys)
			{
				this.recentFolders.Add(current);
			}
			this.FolderIcon = PCSWMM.Properties.Resources.folderIcon;
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	private void btnHistory_Click(object sender, EventArgs e)
	{
		NGalleryPanel nGalleryPanel = new NGalleryPanel();
		int num = 15;
		try
		{
			// The popup grows to at most 15 rows. At 15 or more items, the item width is narrowed
			// by 19 pixels. Example: 4 folders give a height of 4 × ItemHeight + 10.
			if (this.recentFolders.Count < 15)
			{
				num = this.recentFolders.Count;
				nGalleryPanel.ItemSize = new NSize(this.Width, MyButton.ItemHeight);
			}
			else
			{
				nGalleryPanel.ItemSize = new NSize(this.Width - 19, MyButton.ItemHeight);
			}
			nGalleryPanel.Size = new Size(this.Width, num * nGalleryPanel.ItemSize.Height + 10);
			nGalleryPanel.ItemLayout = GalleryPanelLayout.SingleColumn;
			nGalleryPanel.ShadowInfo.Draw = false;
			for (int i = 0; i < this.recentFolders.Count; i++)
			{
				NGalleryItem nGalleryItem = new NGalleryItem();
				NLabelElement label = nGalleryItem.Label;
				label.Suspend();
				label.Image = this.FolderIcon;
				label.ImageSize = new NSize(18, 18);
				label.ImageSizeMode = ImageSizeMode.Normal;
				label.ImageTextSpacing = 6;
				label.ContentAlign = ContentAlignment.MiddleLeft;
				label.TreatAsOneEntity = true;
				label.ImageAlign = ContentAlignment.MiddleLeft;
				label.TextAlign = ContentAlignment.MiddleLeft;
				label.Text = this.recentFolders[i];
				label.ClipText = false;
				label.Animatable = false;
				label.Resume(false);
				nGalleryPanel.Items.Add(nGalleryItem);
			}
			NPopup nPopup = new NPopup();
			nPopup.PlacementTarget = this;
			nPopup.HostedControl = nGalleryPanel;
			nPopup.Size = new NSize(nGalleryPanel.Size);
			NPopupAnimationInfo animationInfo = nPopup.AnimationInfo;
			animationInfo.FadeOut = false;
			nPopup.AnimationInfo = animationInfo;
			// The panel carries its popup so GalleryPanel_ItemClick can close it.
			nGalleryPanel.Tag = nPopup;
			nGalleryPanel.ItemClick += new NGalleryItemEventHandler(this.GalleryPanel_ItemClick);
			nPopup.Display();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void GalleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		try
		{
			// History items show the full path as text. Overflow items show only the folder name
			// and store the full path in Tag, so Tag wins when present.
			string text = ((NImageAndTextItem)e.Item.Label).Text;
			NGalleryPanel nGalleryPanel = sender as NGalleryPanel;
			if (nGalleryPanel != null)
			{
				((NPopup)nGalleryPanel.Tag).Close();
			}
			if (e.Item.Label.Tag is string)
			{
				text = (string)e.Item.Label.Tag;
			}
			this.NavigateTo(text, false);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	public void NavigateTo(string path, bool suppressToggle)
	{
		try
		{
			this.ActiveButton = null;
			string name;
			DirectoryInfo parent;
			List<MyButton> list = new List<MyButton>();
			// Trims the path and drops one trailing backslash, so "C:\Data\" matches "C:\Data",
			// and "C:\" becomes "C:".
			path = path.Trim();
			if (path.EndsWith("\\"))
			{
				path = path.Substring(0, path.Length - 1);
			}
			// Same path as shown: nothing is rebuilt, which is why callers blank currentPath to
			// force a refresh.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(path, this.currentPath))
			{
				return;
			}
			if (path == BreadCrumb.NetworkLabel)
			{
				this.picRoot.BackgroundImage = PCSWMM.Properties.Resources.network16;
				this.currentPath = path;
				if (this.NetworkButton != null)
				{
					list.Add(this.NetworkButton);
				}
			}
			else if (path == BreadCrumb.ComputerLabel)
			{
				this.picRoot.BackgroundImage = PCSWMM.Properties.Resources.computer16;
				this.currentPath = path;
				if (this.ComputerButton != null)
				{
					list.Add(this.ComputerButton);
				}
			}
			else if (path.StartsWith("\\\\"))
			{
				this.picRoot.BackgroundImage = PCSWMM.Properties.Resources.network16;
				this.currentPath = path;
				int num = path.IndexOf('\\', 2);
				if (num > 2)
				{
					DirectoryInfo directoryInfo = new DirectoryInfo(path);
					name = directoryInfo.FullName;
					this.AddDirectoryButton(directoryInfo, list);
					// Adds each level up to the share root, deepest first, matching the order used
					// for layout.
					while (directoryInfo.Parent != null)
					{
						directoryInfo = directoryInfo.Parent;
						this.AddDirectoryButton(directoryInfo, list);
					}
					// Recomputed on FullName to extract the server name between the leading
					// slashes and the next backslash.
					num = name.IndexOf('\\', 2);
					if (num > 2)
					{
						name = name.Substring(2, num - 2);
					}
				}
				else
				{
					name = path.Substring(2);
				}
				// The server crumb and then the shared network button become the outermost crumbs.
				this.AddNetworkButton(name, list);
				list.Add(this.NetworkButton);
			}
			else
			{
				// Local paths must exist. Otherwise a message appears and the typed text returns
				// to the edit box, leaving currentPath untouched.
				if (!Directory.Exists(path))
				{
					FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("986"), path), MessageBoxIcon.Hand);
					this.ShowEditBox(path);
					return;
				}
				this.currentPath = path;
				parent = new DirectoryInfo(path);
				// The desktop or documents folder itself shows as a single crumb under its own
				// root icon.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(path, this.desktopPath))
				{
					this.picRoot.BackgroundImage = PCSWMM.Properties.Resources.desktop;
					this.AddDirectoryButton(parent, list);
				}
				else if (AppHelpers.EqualsIgnoreCaseTrimmed(path, this.documentsPath))
				{
					this.picRoot.BackgroundImage = PCSWMM.Properties.Resources.documents;
					this.AddDirectoryButton(parent, list);
				}
				else if (path.StartsWith(this.desktopPath, StringComparison.InvariantCultureIgnoreCase))
				{
					this.picRoot.BackgroundImage = PCSWMM.Properties.Resources.desktop;
					this.AddDirectoryButton(parent, list);
					parent = parent.Parent;
					while (parent != null)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(parent.FullName, this.desktopPath))
						{
							this.AddDirectoryButton(parent, list);
							break;
						}
						this.AddDirectoryButton(parent, list);
						parent = parent.Parent;
					}
				}
				else if (path.StartsWith(this.documentsPath, StringComparison.InvariantCultureIgnoreCase))
				{
					this.picRoot.BackgroundImage = PCSWMM.Properties.Resources.documents;
					this.AddDirectoryButton(parent, list);
					parent = parent.Parent;
					while (parent != null)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(parent.FullName, this.documentsPath))
						{
							this.AddDirectoryButton(parent, list);
							break;
						}
						this.AddDirectoryButton(parent, list);
						parent = parent.Parent;
					}
				}
				else
				{
					this.picRoot.BackgroundImage = PCSWMM.Properties.Resources.computer16;
					if (path.Length > 1)
					{
						// The first two characters form the drive name, such as "C:".
						name = path.Substring(0, 2);
						MyButton myButton = this.CreateDriveButton(name);
						int num2 = -1;
						if (path.Length > 2)
						{
							// Looks for a backslash after the first folder. "C:\Data\Run" gives 7,
							// so Run and Data are added and the walk stops at the drive root
							// (FullName of 3 characters or fewer), which the drive crumb
							// represents. "C:\Data" gives -1 and adds only Data; "C:" adds no
							// folder crumb.
							num2 = path.IndexOf('\\', 3);
						}
						if (num2 > 3)
						{
							parent = new DirectoryInfo(path);
							this.AddDirectoryButton(parent, list);
							while (parent.Parent != null)
							{
								parent = parent.Parent;
								if (parent.FullName.Length <= 3)
								{
									break;
								}
								this.AddDirectoryButton(parent, list);
							}
						}
						else if (path.Length > 3)
						{
							parent = new DirectoryInfo(path);
							this.AddDirectoryButton(parent, list);
						}
						// CreateDriveButton returns null on failure, in which case the drive crumb
						// is omitted.
						if (myButton != null)
						{
							list.Add(myButton);
						}
					}
					list.Add(this.ComputerButton);
				}
			}
			// Width budget for crumbs: the edit box width minus 39.
			int num3 = this.txtEdit.Width - 39;
			MyButton myButton2 = null;
			int num4 = -1;
			this.RemoveCrumbButtons();
			if (list.Count > 0)
			{
				// The list runs deepest first, so list[0] is always shown. If it alone is too
				// wide, its text is fitted and every other crumb goes to overflow.
				myButton2 = list[0];
				this.ActiveButton = list[0];
				num4 = 0;
				if (myButton2.Width > num3 && myButton2 is MyButton)
				{
					((MyButton)myButton2).FitTextToWidth(num3);
				}
				else
				{
					// Sums widths with a 1-pixel overlap each and stops at the first crumb that
					// overflows. Example: budget 300 and widths 100, 120, 90 give 99, 218, then
					// 307 > 300, so num4 = 1 and the third crumb is hidden.
					int num5 = 0;
					for (int i = 0; i <= num4; i++)
					{
						num5 = num5 + list[i].Width - 1;
					}
					int j;
					for (j = num4 + 1; j < list.Count; j++)
					{
						num5 = num5 + list[j].Width - 1;
						if (num5 > num3)
						{
							num4 = j - 1;
							break;
						}
					}
					// The loop ran out without overflowing, so every crumb fits.
					if (j >= list.Count)
					{
						num4 = list.Count - 1;
					}
				}
				List<DirectoryInfo> hiddenFolders = new List<DirectoryInfo>();
				// Hidden crumbs that carry a Directory go into the overflow popup; those without
				// one are left out.
				for (int k = num4 + 1; k < list.Count; k++)
				{
					DirectoryInfo directory = list[k].Directory;
					if (directory != null)
					{
						hiddenFolders.Add(directory);
					}
				}
				int left = this.picRoot.Location.X + this.picRoot.Width + 2;
				if (hiddenFolders.Count > 0)
				{
					BreadCrumbArrowDecorator overflowButton = new BreadCrumbArrowDecorator();
					overflowButton.SetArrowKind(ConnectionType.Value0);
					overflowButton.Tag = hiddenFolders;
					overflowButton.Location = new Point(left, 0);
					overflowButton.Click += new EventHandler(this.OverflowButton_Click);
					this.Controls.Add(overflowButton);
					left += overflowButton.Width;
				}
				MyButton myButton3 = null;
				// Crumbs are placed outermost first from the left so the path reads from root to
				// leaf. Each button's SelectedCrumb is set to the next deeper crumb on its right.
				for (int k = num4; k >= 0; k--)
				{
					list[k].Location = new Point(left, 0);
					this.Controls.Add(list[k]);
					left += list[k].Width;
					if (myButton3 != null)
					{
						myButton3.SelectedCrumb = list[k];
					}
					myButton3 = list[k];
					list[k].Height = this.Height;
				}
				// The edit strip runs from the last crumb to the edit box's right edge, with a
				// minimum of 5 pixels so it is never empty.
				int width = this.txtEdit.Location.X + this.txtEdit.Width - left;
				if (width <= 0)
				{
					width = 5;
				}
				this.editArea = new Rectangle(left, 0, width, this.Height);
				this.txtEdit.Visible = false;
			}
			if (!suppressToggle && this.ToggleTarget != null)
			{
				this.ToggleTarget.SetState(false);
			}
		}
		catch (Exception ex2)
		{
			// Errors are only reported, and currentPath may already hold the new path.
			FormMessage.ShowTextWithIcon(ex2.Message, MessageBoxIcon.Hand);
		}
	}

	private void OverflowButton_Click(object sender, EventArgs e)
	{
		try
		{
			BreadCrumbArrowDecorator overflowButton = sender as BreadCrumbArrowDecorator;
			if (overflowButton != null && overflowButton.Tag is List<DirectoryInfo>)
			{
				List<DirectoryInfo> directories = (List<DirectoryInfo>)overflowButton.Tag;
				this.ShowFolderPopup(directories);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void ShowFolderPopup(List<DirectoryInfo> directories)
	{
		DirectoryInfo[] array = directories.ToArray();
		NGalleryPanel nGalleryPanel = new NGalleryPanel();
		int num = 15;
		// Uses a fixed width of 300 and the same 15-row limit and 19-pixel narrowing as the
		// history popup.
		int width = 300;
		if (array.Length < 15)
		{
			num = array.Length;
			nGalleryPanel.ItemSize = new NSize(width, MyButton.ItemHeight);
		}
		else
		{
			nGalleryPanel.ItemSize = new NSize(width - 19, MyButton.ItemHeight);
		}
		nGalleryPanel.Size = new Size(300, num * nGalleryPanel.ItemSize.Height + 10);
		nGalleryPanel.Items.Clear();
		nGalleryPanel.ItemLayout = GalleryPanelLayout.SingleColumn;
		nGalleryPanel.ShadowInfo.Draw = false;
		for (int i = 0; i < array.Length; i++)
		{
			NGalleryItem nGalleryItem = new NGalleryItem();
			NLabelElement label = nGalleryItem.Label;
			label.Suspend();
			// The shell icon is looked up per folder; it may be null on failure, and then the item
			// shows no image.
			label.Image = BreadCrumb.GetFileIcon(array[i].FullName);
			label.ImageSize = new NSize(16, 16);
			label.ImageSizeMode = ImageSizeMode.Normal;
			label.ImageTextSpacing = 6;
			label.ContentAlign = ContentAlignment.MiddleLeft;
			label.TreatAsOneEntity = true;
			label.ImageAlign = ContentAlignment.MiddleLeft;
			label.TextAlign = ContentAlignment.MiddleLeft;
			label.Text = array[i].Name;
			// The full path goes in Tag because the text holds only the folder name;
			// GalleryPanel_ItemClick navigates to Tag.
			label.Tag = array[i].FullName;
			label.ClipText = false;
			label.Animatable = false;
			label.Resume(false);
			nGalleryPanel.Items.Add(nGalleryItem);
		}
		NPopup nPopup = new NPopup();
		nPopup.PlacementTarget = this;
		nPopup.HostedControl = nGalleryPanel;
		nPopup.TopMost = true;
		nPopup.Size = new NSize(nGalleryPanel.Size);
		nGalleryPanel.Tag = nPopup;
		nGalleryPanel.ItemClick += new NGalleryItemEventHandler(this.GalleryPanel_ItemClick);
		nPopup.Display();
	}

	public static Image GetFileIcon(string path)
	{
		try
		{
			NativeMethods.ShellFileInfo fileInfo = default(NativeMethods.ShellFileInfo);
			// The shell fills the structure with an icon handle, which is then converted to a
			// bitmap. Any exception is written to the console and null is returned.
			NativeMethods.SHGetFileInfo(path, 0u, ref fileInfo, (uint)Marshal.SizeOf<NativeMethods.ShellFileInfo>(fileInfo), 257u);
			return Icon.FromHandle(fileInfo.hIcon).ToBitmap();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		return null;
	}

	internal string FormatDriveName(DriveInfo drive)
	{
		// Builds "label (letter)". For example, a fixed drive "C:\" labelled "Data" gives "Data
		// (C:)".
		string text2 = drive.Name.Replace("\\", "");
		string text;
		if (drive.DriveType == DriveType.Fixed)
		{
			text = drive.VolumeLabel;
		}
		else if (drive.DriveType == DriveType.Removable)
		{
			text = Localizer2.GetLocalizedString("2547");
		}
		else if (drive.DriveType == DriveType.CDRom)
		{
			text = drive.DriveType.ToString();
		}
		else if (drive.DriveType == DriveType.Network)
		{
			// Reading a network drive's label can throw; the drive type name is used instead.
			try
			{
				text = drive.VolumeLabel;
			}
			catch
			{
				text = drive.DriveType.ToString();
			}
		}
		else
		{
			text = drive.DriveType.ToString();
		}
		return string.Format("{0} ({1})", text, text2);
	}

	private void AddDirectoryButton(DirectoryInfo directory, List<MyButton> buttons)
	{
		MyButton myButton = new MyButton();
		myButton.Directory = directory;
		myButton.Text = directory.Name;
		myButton.Owner = this;
		buttons.Add(myButton);
	}

	private void AddNetworkButton(string name, List<MyButton> buttons)
	{
		MyButton myButton = new MyButton();
		myButton.Owner = this;
		// Finds or adds a case-insensitive ItemBatch by server name in NetworkButton's list, so
		// repeat visits to one server share one entry. If the Tag is null, no server crumb is
		// added.
		List<ItemBatch> list = (List<ItemBatch>)this.NetworkButton.Tag;
		if (list == null)
		{
			return;
		}
		int i;
		for (i = 0; i < list.Count; i++)
		{
			if (AppHelpers.EqualsIgnoreCaseTrimmed(list[i].Name, name))
			{
				break;
			}
		}
		if (i >= list.Count)
		{
			ItemBatch batch = new ItemBatch();
			batch.Name = name;
			list.Add(batch);
		}
		myButton.Tag = list[i];
		myButton.Text = list[i].Name;
		buttons.Add(myButton);
	}

	private MyButton CreateDriveButton(string driveName)
	{
		MyButton result = null;
		// Any failure, such as an invalid drive name, leaves the result null and the caller skips
		// the drive crumb.
		try
		{
			DriveInfo driveInfo = new DriveInfo(driveName);
			result = new MyButton();
			result.Owner = this;
			result.Directory = driveInfo.RootDirectory;
			result.Text = this.FormatDriveName(driveInfo);
		}
		catch
		{
		}
		return result;
	}

	private void RemoveCrumbButtons()
	{
		// Removes every control except the three permanent ones; i-- compensates for the index
		// shift after each removal.
		for (int i = 0; i < this.Controls.Count; i++)
		{
			if (this.Controls[i] != this.picRoot && this.Controls[i] != this.txtEdit && this.Controls[i] != this.btnHistory)
			{
				this.Controls.RemoveAt(i);
				i--;
			}
		}
	}

	/// <summary>
	/// Shows the edit box without giving it focus, unlike the click handlers.
	/// </summary>
	private void ShowEditBox(string path)
	{
		this.RemoveCrumbButtons();
		this.txtEdit.Text = path;
		this.txtEdit.SelectAll();
		this.txtEdit.Visible = true;
	}

	protected override void Dispose(bool disposing)
	{
		// The context menu is released whether or not disposing is true.
		AppHelpers.DisposeContextMenu(this.contextMenu);
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Designer layout. At run time the constructor sets Height to BarHeight and Width to 170, and
	/// Resize repositions btnHistory and resizes txtEdit.
	/// </summary>
	private void InitializeComponent()
	{
		this.txtEdit = new RichTextBox();
		this.picRoot = new PictureBox();
		this.btnHistory = new BreadCrumbArrowDecorator();
		((System.ComponentModel.ISupportInitialize)this.picRoot).BeginInit();
		((System.ComponentModel.ISupportInitialize)this.btnHistory).BeginInit();
		this.SuspendLayout();
		this.txtEdit.BackColor = SystemColors.Window;
		this.txtEdit.BorderStyle = BorderStyle.None;
		this.txtEdit.Location = new Point(28, 4);
		this.txtEdit.Multiline = false;
		this.txtEdit.Name = "txtEdit";
		this.txtEdit.Size = new Size(331, 13);
		this.txtEdit.TabIndex = 0;
		this.txtEdit.Text = "";
		this.picRoot.Location = new Point(3, 3);
		this.picRoot.Name = "picRoot";
		this.picRoot.Size = new Size(16, 16);
		this.picRoot.TabIndex = 1;
		this.picRoot.TabStop = false;
		this.btnHistory.SetArrowKind(ConnectionType.Value2);
		this.btnHistory.FillInfo.Draw = false;
		this.btnHistory.FillInfo.GradientStyle = GradientStyle.Vertical;
		this.btnHistory.Location = new Point(365, 0);
		this.btnHistory.Name = "btnHistory";
		this.btnHistory.Size = new Size(20, 22);
		this.btnHistory.StrokeInfo.Draw = false;
		this.btnHistory.TabIndex = 2;
		this.btnHistory.Text = "nDecorator1";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(this.btnHistory);
		base.Controls.Add(this.picRoot);
		base.Controls.Add(this.txtEdit);
		base.Name = "BreadCrumb";
		base.Size = new Size(652, 64);
		((System.ComponentModel.ISupportInitialize)this.picRoot).EndInit();
		((System.ComponentModel.ISupportInitialize)this.btnHistory).EndInit();
		this.ResumeLayout(false);
	}
}
