/*
 * Keeps a list of grid computers, each an IP address and a TCP port, and probes each one over TCP.
 * Load copies formMain.FileEntries into the list view, and Shown then runs CheckComputerStatus,
 * which Add, Edit and Refresh also rerun over every row. A probe connects, sends "STATUS", and on
 * an "OK" reply sends "OK" and shows the number it reads back. Edits stay in the list view until
 * OK rebuilds formMain.FileEntries from the rows and calls SaveGridComputers, so Cancel discards
 * them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;

public class FormGridComputers : HelpAwareForm
{
	private const int ColumnAddress = 0;

	private const int ColumnPort = 1;

	private const int ColumnStatus = 2;

	private const int ColumnInfo = 3;

	private FormMain formMain;

	private IContainer components;

	private Nevron.UI.WinForm.Controls.NButton btnClear;

	private Nevron.UI.WinForm.Controls.NButton btnRemove;

	private Nevron.UI.WinForm.Controls.NButton btnAdd;

	private Nevron.UI.WinForm.Controls.NButton btnCancel;

	private Nevron.UI.WinForm.Controls.NButton btnOK;

	private Nevron.UI.WinForm.Controls.NListView lstComputers;

	private Nevron.UI.WinForm.Controls.NButton btnEdit;

	private Nevron.UI.WinForm.Controls.NButton btnRefresh;

	private readonly string[] columnHeaders = new string[4]
	{
		Localizer2.GetLocalizedString("237"),
		Localizer2.GetLocalizedString("238"),
		Localizer2.GetLocalizedString("239"),
		Localizer2.GetLocalizedString("240")
	};

	private readonly string statusAvailableText = Localizer2.GetLocalizedString("241");

	private readonly string statusUnavailableText = Localizer2.GetLocalizedString("242");

	public FormGridComputers(FormMain mainForm)
	{
		HelpTopic = 160;
		formMain = mainForm;
		InitializeComponent();
		// The captions are set after InitializeComponent, which creates the buttons and gives them
		// their design-time texts.
		btnClear.Text = Localizer2.GetLocalizedString("243");
		btnRemove.Text = Localizer2.GetLocalizedString("244");
		btnAdd.Text = Localizer2.GetLocalizedString("245");
		btnCancel.Text = Localizer2.GetLocalizedString("3");
		btnOK.Text = Localizer2.GetLocalizedString("4");
		btnEdit.Text = Localizer2.GetLocalizedString("599") + "...";
		btnRefresh.Text = Localizer2.GetLocalizedString("198");
		Text = Localizer2.GetLocalizedString("247");
		FormMain.ApplyButtonTheme(this);
	}

	private void FormGridComputers_Load(object sender, EventArgs e)
	{
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
		for (int i = 0; i < columnHeaders.Length; i++)
		{
			string text = columnHeaders[i];
			lstComputers.Columns.Add("col" + i, text);
			// Every column sorts alphanumerically except the port column, which sorts by numeric
			// value so that "80" comes before "443".
			if (i != 1)
			{
				lstComputers.ExtendedColumns.Add(new Nevron.UI.WinForm.Controls.NHeaderColumnExtendedInfo(lstComputers.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, Nevron.UI.ImageTextRelation.TextBeforeImage, null, new Nevron.UI.NPadding(4, 2, 2, 4), true, Nevron.UI.WinForm.Controls.SortMode.AlphaNumeric, true));
			}
			else
			{
				lstComputers.ExtendedColumns.Add(new Nevron.UI.WinForm.Controls.NHeaderColumnExtendedInfo(lstComputers.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, Nevron.UI.ImageTextRelation.TextBeforeImage, null, new Nevron.UI.NPadding(4, 2, 2, 4), true, Nevron.UI.WinForm.Controls.SortMode.FormattedNumericValueFromString, true));
			}
		}
		AppHelpers.StyleListView(lstComputers);
		lstComputers.Columns[0].Width = 90;
		lstComputers.Columns[1].Width = 40;
		lstComputers.Columns[2].Width = 70;
		// The first three columns take 90 + 40 + 70 = 200 pixels and the info column gets the
		// rest, 285 at the designed width of 485.
		lstComputers.Columns[3].Width = lstComputers.Width - 200;
		if (formMain.FileEntries == null)
		{
			return;
		}
		for (int j = 0; j < formMain.FileEntries.Count; j++)
		{
			// A saved entry becomes a row with FileName as the address, Index as the port, and
			// blank status and info cells for the probe to fill.
			ListViewItem listViewItem = new ListViewItem(formMain.FileEntries[j].FileName);
			listViewItem.SubItems.Add(formMain.FileEntries[j].Index.ToString());
			listViewItem.SubItems.Add("");
			listViewItem.SubItems.Add("");
			lstComputers.Items.Add(listViewItem);
		}
	}

	private void FormGridComputers_Shown(object sender, EventArgs e)
	{
		// Refresh paints the form first, because CheckComputerStatus blocks the UI thread while
		// sockets connect.
		Refresh();
		CheckComputerStatus();
	}

	/// <summary>
	/// Probes the rows one at a time on the UI thread, writing their status and info cells and
	/// reporting progress to the main form after each row. The buttons are disabled while it runs
	/// so the list cannot change mid-loop, and the finally block re-enables every control and
	/// resets the cursor even if something throws.
	/// </summary>
	private void CheckComputerStatus()
	{
		Socket socket = null;
		if (lstComputers.Items.Count == 0)
		{
			return;
		}
		try
		{
			foreach (System.Windows.Forms.Control control in Controls)
			{
				if (control is Nevron.UI.WinForm.Controls.NButton)
				{
					control.Enabled = false;
				}
			}
			formMain.SetProgressBar(Localizer2.GetLocalizedString("248"), lstComputers.Items.Count);
			for (int i = 0; i < lstComputers.Items.Count; i++)
			{
				AppHelpers.ShowWaitCursor();
				// The in-progress text is written and the old info cleared before connecting, and
				// lstComputers.Refresh makes this visible while the loop blocks.
				lstComputers.Items[i].SubItems[2].Text = string.Format(Localizer2.GetLocalizedString("3358"), string.Empty);
				lstComputers.Items[i].SubItems[3].Text = null;
				lstComputers.Refresh();
				socket = null;
				bool flag;
				try
				{
					string text = lstComputers.Items[i].SubItems[0].Text;
					int num = AppHelpers.ToIntOrZero(lstComputers.Items[i].SubItems[1].Text);
					// IPAddress.Parse throws on text that is not an IP address; that and any
					// failed connect land in the catch below and mark the row unavailable.
					socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
					socket.Connect(IPAddress.Parse(text), num);
					if (socket == null || !socket.Connected)
					{
						return;
					}
					// Bounds how long each receive waits for a reply, at 2000 ms.
					socket.ReceiveTimeout = 2000;
					FormRunScenario.SendText(socket, "STATUS");
					string text2 = FormRunScenario.ReceiveText(socket);
					// The remote side must answer "STATUS" with exactly "OK"; it is then sent
					// "OK", and its next reply is read as an integer for the info cell. Any other
					// first reply marks the row unavailable and leaves info empty.
					flag = text2 == "OK";
					if (flag)
					{
						FormRunScenario.SendText(socket, "OK");
						text2 = FormRunScenario.ReceiveText(socket);
						int num2 = AppHelpers.ToIntOrZero(text2);
						lstComputers.Items[i].SubItems[3].Text = string.Format(Localizer2.GetLocalizedString("250"), num2);
					}
					socket.Disconnect(reuseSocket: false);
					socket.Close();
				}
				catch (Exception ex)
				{
					Console.Write(ex.ToString());
					flag = false;
					string text3 = Localizer2.GetLocalizedString("251");
					// A SocketException with error code 10060 gets its own message instead of the
					// generic failure text.
					if (ex is SocketException socketException && socketException.ErrorCode == 10060)
					{
						text3 = Localizer2.GetLocalizedString("252");
					}
					lstComputers.Items[i].SubItems[3].Text = text3;
					if (socket != null)
					{
						socket.Close();
					}
				}
				if (flag)
				{
					lstComputers.Items[i].SubItems[2].Text = statusAvailableText;
				}
				else
				{
					lstComputers.Items[i].SubItems[2].Text = statusUnavailableText;
				}
				formMain.SetRange(i + 1, 1);
			}
			formMain.CloseBar();
		}
		finally
		{
			foreach (object control2 in Controls)
			{
				((System.Windows.Forms.Control)control2).Enabled = true;
			}
			AppHelpers.ResetCursor();
		}
	}

	private void btnCancel_Click(object sender, EventArgs e)
	{
		Close();
	}

	/// <summary>
	/// Replaces FileEntries with the rows in list order, creating the list if it was null.
	/// </summary>
	private void btnOK_Click(object sender, EventArgs e)
	{
		if (formMain.FileEntries == null)
		{
			formMain.FileEntries = new List<FormMain.FileEntry>();
		}
		else
		{
			formMain.FileEntries.Clear();
		}
		for (int i = 0; i < lstComputers.Items.Count; i++)
		{
			string text = lstComputers.Items[i].SubItems[0].Text;
			int num = AppHelpers.ToIntOrZero(lstComputers.Items[i].SubItems[1].Text);
			FormMain.FileEntry item = new FormMain.FileEntry(text, num);
			formMain.FileEntries.Add(item);
		}
		formMain.SaveGridComputers();
		Close();
	}

	private void btnAdd_Click(object sender, EventArgs e)
	{
		// IpAddress and Port are read before Dispose; a row is added only on OK, and then every
		// row is probed again, not just the new one.
		FormAddComputer formAddComputer = new FormAddComputer();
		DialogResult dialogResult = formAddComputer.ShowDialog();
		string text = formAddComputer.IpAddress;
		int num = formAddComputer.Port;
		formAddComputer.Dispose();
		if (dialogResult == DialogResult.OK)
		{
			ListViewItem listViewItem = new ListViewItem(text);
			listViewItem.SubItems.Add(num.ToString());
			listViewItem.SubItems.Add("");
			listViewItem.SubItems.Add("");
			lstComputers.Items.Add(listViewItem);
			lstComputers.Refresh();
			CheckComputerStatus();
		}
	}

	private void btnEdit_Click(object sender, EventArgs e)
	{
		// Edit acts only when exactly one row is selected; the dialog opens with that row's
		// values, and on OK the row is overwritten and all rows are reprobed.
		if (lstComputers.SelectedItems.Count == 1)
		{
			string text = lstComputers.SelectedItems[0].SubItems[0].Text;
			int num = AppHelpers.ToIntOrZero(lstComputers.SelectedItems[0].SubItems[1].Text);
			FormAddComputer formAddComputer = new FormAddComputer
			{
				IpAddress = text,
				Port = num
			};
			DialogResult dialogResult = formAddComputer.ShowDialog();
			text = formAddComputer.IpAddress;
			num = formAddComputer.Port;
			formAddComputer.Dispose();
			if (dialogResult == DialogResult.OK)
			{
				lstComputers.SelectedItems[0].SubItems[0].Text = text;
				lstComputers.SelectedItems[0].SubItems[1].Text = num.ToString();
				CheckComputerStatus();
			}
		}
	}

	private void btnRemove_Click(object sender, EventArgs e)
	{
		if (lstComputers.SelectedItems.Count == 0)
		{
			return;
		}
		// Rows are removed from the last index down so that RemoveAt does not shift rows not yet
		// visited; with rows 1 and 2 selected, a forward loop would remove 1, move the old row 2
		// to index 1 and skip it.
		if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("253"), lstComputers.SelectedItems.Count), MessageButtons.const_1, System.Windows.Forms.MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.OK)
		{
			for (int num = lstComputers.Items.Count - 1; num >= 0; num--)
			{
				if (lstComputers.Items[num].Selected)
				{
					lstComputers.Items.RemoveAt(num);
				}
			}
		}
	}

	private void btnClear_Click(object sender, EventArgs e)
	{
		// An empty list skips the confirmation.
		if (lstComputers.Items.Count == 0)
		{
			return;
		}
		if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("254"), MessageButtons.const_1, System.Windows.Forms.MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.OK)
		{
			lstComputers.Items.Clear();
		}
	}

	private void btnRefresh_Click(object sender, EventArgs e)
	{
		CheckComputerStatus();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		btnClear = new Nevron.UI.WinForm.Controls.NButton();
		btnRemove = new Nevron.UI.WinForm.Controls.NButton();
		btnAdd = new Nevron.UI.WinForm.Controls.NButton();
		btnCancel = new Nevron.UI.WinForm.Controls.NButton();
		btnOK = new Nevron.UI.WinForm.Controls.NButton();
		lstComputers = new Nevron.UI.WinForm.Controls.NListView();
		btnEdit = new Nevron.UI.WinForm.Controls.NButton();
		btnRefresh = new Nevron.UI.WinForm.Controls.NButton();
		SuspendLayout();
		btnClear.Location = new Point(503, 109);
		btnClear.Name = "btnClear";
		btnClear.Size = new Size(75, 23);
		btnClear.TabIndex = 5;
		btnClear.Text = "Clear";
		btnClear.UseVisualStyleBackColor = false;
		btnClear.Click += btnClear_Click;
		btnRemove.Location = new Point(503, 80);
		btnRemove.Name = "btnRemove";
		btnRemove.Size = new Size(75, 23);
		btnRemove.TabIndex = 4;
		btnRemove.Text = "Remove";
		btnRemove.UseVisualStyleBackColor = false;
		btnRemove.Click += btnRemove_Click;
		btnAdd.Location = new Point(503, 22);
		btnAdd.Name = "btnAdd";
		btnAdd.Size = new Size(75, 23);
		btnAdd.TabIndex = 2;
		btnAdd.Text = "Add...";
		btnAdd.UseVisualStyleBackColor = false;
		btnAdd.Click += btnAdd_Click;
		btnCancel.DialogResult = DialogResult.Cancel;
		btnCancel.Location = new Point(503, 353);
		btnCancel.Name = "btnCancel";
		btnCancel.Size = new Size(75, 23);
		btnCancel.TabIndex = 8;
		btnCancel.Text = "&Cancel";
		btnCancel.Click += btnCancel_Click;
		btnOK.Location = new Point(503, 324);
		btnOK.Name = "btnOK";
		btnOK.Size = new Size(75, 23);
		btnOK.TabIndex = 7;
		btnOK.Text = "&OK";
		btnOK.Click += btnOK_Click;
		lstComputers.AlternateRowColorBackColor = Color.Empty;
		lstComputers.BackColor = Color.FromArgb(245, 245, 245);
		lstComputers.ForeColor = Color.FromArgb(0, 0, 0);
		lstComputers.Location = new Point(12, 21);
		lstComputers.Name = "lstComputers";
		lstComputers.Size = new Size(485, 355);
		lstComputers.TabIndex = 1;
		lstComputers.UseCompatibleStateImageBehavior = false;
		lstComputers.View = View.Details;
		btnEdit.Location = new Point(503, 51);
		btnEdit.Name = "btnEdit";
		btnEdit.Size = new Size(75, 23);
		btnEdit.TabIndex = 3;
		btnEdit.Text = "Edit...";
		btnEdit.UseVisualStyleBackColor = false;
		btnEdit.Click += btnEdit_Click;
		btnRefresh.Location = new Point(503, 138);
		btnRefresh.Name = "btnRefresh";
		btnRefresh.Size = new Size(75, 23);
		btnRefresh.TabIndex = 6;
		btnRefresh.Text = "Refresh";
		btnRefresh.UseVisualStyleBackColor = false;
		btnRefresh.Click += btnRefresh_Click;
		AutoScaleDimensions = new SizeF(6f, 13f);
		AutoScaleMode = AutoScaleMode.Font;
		CancelButton = btnCancel;
		ClientSize = new Size(590, 388);
		Controls.Add(btnRefresh);
		Controls.Add(btnEdit);
		Controls.Add(lstComputers);
		Controls.Add(btnCancel);
		Controls.Add(btnOK);
		Controls.Add(btnClear);
		Controls.Add(btnRemove);
		Controls.Add(btnAdd);
		FormBorderStyle = FormBorderStyle.Fixed3D;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "FormGridComputers";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterScreen;
		Text = "Grid Computers";
		Load += FormGridComputers_Load;
		Shown += FormGridComputers_Shown;
		ResumeLayout(false);
	}
}
