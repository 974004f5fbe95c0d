/*
 * Collects report text and a list of runnable items, then lets the user review the text in a log
 * dialog before the items are cancelled. Callers add items with AddItem, write lines or tables of
 * object ids, then call ConfirmAndSave. The header, footer and both projects are read from the
 * main form and the localizer when the builder is created.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

class ReportBuilder
{
	internal const string YesText = "YES";

	internal const string NoText = "NO";

	private double leftMargin;

	private double topMargin;

	private string title;

	private string header;

	private string footer;

	private PCSWMM.TProject project;

	private PCSWMM.EPANET.TProject2 epanetProject;

	private StringBuilder text;

	private List<IRunnable> items;

	internal double LeftMargin()
	{
		return this.leftMargin;
	}

	internal void LeftMargin(double value)
	{
		this.leftMargin = value;
	}

	internal double TopMargin()
	{
		return this.topMargin;
	}

	internal void TopMargin(double value)
	{
		this.topMargin = value;
	}

	internal string Title()
	{
		return this.title;
	}

	internal void Title(string value)
	{
		this.title = value;
	}

	internal string Header()
	{
		return this.header;
	}

	private void SetHeader(string value)
	{
		this.header = value;
	}

	internal string Footer()
	{
		return this.footer;
	}

	private void SetFooter(string value)
	{
		this.footer = value;
	}

	internal PCSWMM.TProject Project()
	{
		return this.project;
	}

	private void SetProject(PCSWMM.TProject value)
	{
		this.project = value;
	}

	internal PCSWMM.EPANET.TProject2 EpanetProject()
	{
		return this.epanetProject;
	}

	private void SetEpanetProject(PCSWMM.EPANET.TProject2 value)
	{
		this.epanetProject = value;
	}

	internal ReportBuilder()
	{
		this.items = new List<IRunnable>();
		this.text = new StringBuilder();
		this.SetHeader(Localizer2.GetLocalizedString("1284") + "\r\n");
		this.SetFooter(Localizer2.GetLocalizedString("801") + "\r\n");
		this.SetProject(AppContext.MainForm.GetProject());
		this.SetEpanetProject(AppContext.MainForm.GetEpanetProject());
	}

	internal void AddItem(IRunnable item)
	{
		this.items.Add(item);
	}

	internal void WriteLine(string line)
	{
		this.text.AppendLine(line);
	}

	/// <summary>
	/// Ids go five to a line after the caption, each preceded by a tab. With seven objects, the
	/// caption line holds the first five ids and the next line holds ids six and seven, followed by
	/// a blank line. With null objects, only the caption and one line break are written.
	/// </summary>
	internal void WriteTable(string caption, List<ObjectReference> objects)
	{
		int perLine = 5;
		this.text.Append(caption);
		if (objects != null)
		{
			for (int i = 0; i < objects.Count; i++)
			{
				if (i > 0 && i % perLine == 0)
				{
					this.text.AppendLine();
				}
				this.text.Append("\t" + objects[i].Id());
			}
			this.text.AppendLine();
		}
		this.text.AppendLine();
	}

	/// <summary>
	/// Empty text needs no confirmation: the items are cancelled and true is returned at once.
	/// Otherwise the items are cancelled only when the dialog returns OK, and any other result
	/// returns false with the items left as they are.
	/// </summary>
	internal bool ConfirmAndSave()
	{
		if (this.text.Length == 0)
		{
			this.CancelItems();
			return true;
		}
		if (this.ShowReport() == DialogResult.OK)
		{
			this.CancelItems();
			return true;
		}
		return false;
	}

	private DialogResult ShowReport()
	{
		FormMain formMain = AppContext.MainForm;
		bool isEpanet = formMain.IsEpanetEngine();
		FormLog formLog = new FormLog(formMain, Localizer2.GetLocalizedString("3623"));
		string message = Localizer2.GetLocalizedString("3624");
		if (isEpanet)
		{
			message = ModelConstants.ToShortTitle(message, false);
		}
		message = string.Format(message, this.Title(), formMain.gclass1_0.string_124);
		formLog.SetLogText(message + this.text.ToString());
		formLog.SetAcceptButtonText(Localizer2.GetLocalizedString("604"));
		message = Localizer2.GetLocalizedString("3625");
		if (isEpanet)
		{
			message = ModelConstants.ToShortTitle(message, false);
		}
		message = string.Format(message, this.Title());
		formLog.SetQuestionText(message);
		// The dialog takes three quarters of the primary screen's working area, capped at 1024 by
		// 700. For example, a 1920 by 1080 area gives 1440 by 810, which is cut to 1024 by 700.
		int width = (int)((double)Screen.PrimaryScreen.WorkingArea.Width * 0.75);
		if (width > 1024)
		{
			width = 1024;
		}
		int height = (int)((double)Screen.PrimaryScreen.WorkingArea.Height * 0.75);
		if (height > 700)
		{
			height = 700;
		}
		formLog.Size = new System.Drawing.Size(width, height);
		DialogResult result = formLog.ShowDialog();
		formLog.Dispose();
		return result;
	}

	private void CancelItems()
	{
		// The try wraps the whole loop, so an exception from one item stops the remaining items
		// and is shown in an error dialog instead of propagating.
		try
		{
			for (int i = 0; i < this.items.Count; i++)
			{
				IRunnable item = this.items[i];
				if (item != null)
				{
					item.Cancel();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// For interface-typed operands, == compares references, so only the same instance matches.
	/// </summary>
	internal bool Contains(IRunnable item)
	{
		for (int i = 0; i < this.items.Count; i++)
		{
			if (this.items[i] == item)
			{
				return true;
			}
		}
		return false;
	}
}
