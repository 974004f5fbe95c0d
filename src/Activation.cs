using System;
using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Licence activation dialog: the user enters the e-mail and licence number, and the licence is
/// activated through SoftwareActivator and the activation server. method_4 tells whether it was.
/// </summary>
public class Activation : Form
{
	private readonly bool fromProgram;

	private bool activated;

	private TextBox txtEmail;

	private TextBox txtLicense;

	private Label lblMessage;

	private Button btnActivate;

	private Button btnCancel;

	/// <param name="fromProgram">True when opened from the running program (centred on it), false
	/// at start-up.</param>
	public Activation(bool fromProgram)
	{
		this.fromProgram = fromProgram;
		InitializeComponent();
	}

	private void InitializeComponent()
	{
		Label lblEmail = new Label { Text = "E-mail:", AutoSize = true, Location = new Point(12, 15) };
		txtEmail = new TextBox { Location = new Point(110, 12), Width = 260 };
		Label lblLicense = new Label { Text = "Licence number:", AutoSize = true, Location = new Point(12, 45) };
		txtLicense = new TextBox { Location = new Point(110, 42), Width = 260 };
		lblMessage = new Label { Location = new Point(12, 75), Size = new Size(358, 60) };
		btnActivate = new Button { Text = "Activate", Location = new Point(214, 140), Width = 75 };
		btnCancel = new Button { Text = "Cancel", Location = new Point(295, 140), Width = 75, DialogResult = DialogResult.Cancel };
		btnActivate.Click += btnActivate_Click;
		Controls.AddRange(new Control[] { lblEmail, txtEmail, lblLicense, txtLicense, lblMessage, btnActivate, btnCancel });
		Text = "Activation";
		ClientSize = new Size(382, 175);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		ShowInTaskbar = false;
		StartPosition = fromProgram ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
		AcceptButton = btnActivate;
		CancelButton = btnCancel;
	}

	/// <summary>True once the licence was activated in this dialog.</summary>
	public bool method_4()
	{
		return activated;
	}

	private void btnActivate_Click(object sender, EventArgs e)
	{
		Cursor = Cursors.WaitCursor;
		try
		{
			SoftwareActivator activator = new SoftwareActivator();
			activated = activator.ActivateLicense(txtEmail.Text, txtLicense.Text)
				&& activator.ActivateOnline(true, false)
				&& activator.ActivateSoftware();
			lblMessage.Text = activator.GetDisplayMessage();
		}
		catch (Exception ex)
		{
			activated = false;
			lblMessage.Text = ex.Message;
		}
		finally
		{
			Cursor = Cursors.Default;
		}
		if (activated)
		{
			DialogResult = DialogResult.OK;
		}
	}

	/// <summary>Registry value name of this program version (major.minor), so per-version
	/// settings such as "Hide Welcome" start afresh with a new version.</summary>
	public static string smethod_2()
	{
		string version = PCSWMM.FormWelcome.GetFileVersion();
		if (version != null)
		{
			string[] parts = version.Split('.');
			if (parts.Length >= 2)
			{
				return parts[0] + "." + parts[1];
			}
		}
		return version ?? string.Empty;
	}

	public static string GetRegistryPath()
	{
		return smethod_2();
	}

	public static string GetVersionKey()
	{
		return smethod_2();
	}

	public static string GetRegistrySection()
	{
		return smethod_2();
	}

	/// <summary>
	/// Name of the operating system, sent with the activation request. classicTheme is true before
	/// Windows Vista (the plain Windows colour scheme suits it); flatWindows is true from Windows 8.
	/// </summary>
	public static string smethod_3(out bool classicTheme, out bool flatWindows)
	{
		OperatingSystem os = Environment.OSVersion;
		Version version = os.Version;
		classicTheme = os.Platform == PlatformID.Win32NT && version.Major < 6;
		flatWindows = os.Platform == PlatformID.Win32NT && (version.Major > 6 || (version.Major == 6 && version.Minor >= 2));
		if (os.Platform != PlatformID.Win32NT)
		{
			return os.VersionString;
		}
		if (version.Major >= 10)
		{
			return version.Build >= 22000 ? "Windows 11" : "Windows 10";
		}
		if (version.Major == 6)
		{
			switch (version.Minor)
			{
			case 0:
				return "Windows Vista";
			case 1:
				return "Windows 7";
			case 2:
				return "Windows 8";
			default:
				return "Windows 8.1";
			}
		}
		if (version.Major == 5)
		{
			return version.Minor == 0 ? "Windows 2000" : "Windows XP";
		}
		return os.VersionString;
	}
}
