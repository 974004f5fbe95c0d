/*
 * Emails a report's PDF over SMTP, using settings read from the INI file the report names. Send
 * runs LoadConfig first because CreateMessage and CreateClient read only the fields it fills, so
 * that order is required. A missing config file, an empty sender or an empty host throws before
 * any message or client is built. The message is disposed after sending whether or not the send
 * succeeds.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;

internal class CustomEmailSender
{
	internal CustomEmailSender(ReportItem report)
	{
		this.report = report;
	}

	internal void Send()
	{
		this.LoadConfig();
		MailMessage mailMessage = this.CreateMessage();
		SmtpClient smtpClient = this.CreateClient();
		try
		{
			smtpClient.Send(mailMessage);
		}
		finally
		{
			if (mailMessage != null)
			{
				((IDisposable)mailMessage).Dispose();
			}
		}
	}

	private void LoadConfig()
	{
		if (!string.IsNullOrEmpty(this.report.EmailConfig) && System.IO.File.Exists(this.report.EmailConfig))
		{
			IniFile iniFile = new IniFile(this.report.EmailConfig);
			this.smtpHost = iniFile.ReadSetting(SectionName, HostKey, string.Empty);
			// "25" is passed to ReadSetting before the text is converted to an integer port.
			this.smtpPort = AppHelpers.ToIntOrZero(iniFile.ReadSetting(SectionName, PortKey, "25"));
			this.fromAddress = iniFile.ReadSetting(SectionName, FromKey, string.Empty);
			// flagSettingKey holds the User setting and profileSettingKey holds the Password
			// setting; CreateClient uses them as credentials.
			this.flagSettingKey = iniFile.ReadSetting(SectionName, UserKey, string.Empty);
			this.profileSettingKey = iniFile.ReadSetting(SectionName, PasswordKey, string.Empty);
			this.flowUnits = iniFile.ReadSetting(SectionName, SecurityKey, string.Empty);
			// These checks run only after every key has been read, and the sender is checked
			// before the host.
			if (string.IsNullOrEmpty(this.fromAddress))
			{
				throw new Exception("From email not defined.");
			}
			if (string.IsNullOrEmpty(this.smtpHost))
			{
				throw new Exception("SMTP server not defined.");
			}
			return;
		}
		else
		{
			throw new Exception("Custom email config file not found.");
		}
	}

	private SmtpClient CreateClient()
	{
		SmtpClient smtpClient = new SmtpClient();
		smtpClient.Host = this.smtpHost;
		smtpClient.Port = this.smtpPort;
		// SmtpClient.Timeout is in milliseconds, so a send that blocks longer than 10 seconds
		// fails.
		smtpClient.Timeout = 10000;
		// The comparison is exact and case-sensitive, so only the Security value "Ssl" turns on
		// SSL.
		if (this.flowUnits == "Ssl")
		{
			smtpClient.EnableSsl = true;
		}
		// Credentials are set only when both user and password are non-empty; otherwise the client
		// keeps its default.
		if (!string.IsNullOrEmpty(this.flagSettingKey) && !string.IsNullOrEmpty(this.profileSettingKey))
		{
			smtpClient.Credentials = new NetworkCredential(this.flagSettingKey, this.profileSettingKey);
		}
		return smtpClient;
	}

	private MailMessage CreateMessage()
	{
		MailMessage mailMessage = new MailMessage();
		mailMessage.From = new MailAddress(this.fromAddress, "PCSWMM Notification");
		List<string> recipients = new List<string>();
		// Text containing ';' is split, empty entries are dropped and duplicates removed, so
		// "A;B;;A" yields the two recipients A and B.
		if (this.report.EmailTo.Contains(";"))
		{
			recipients = System.Linq.Enumerable.ToList<string>(System.Linq.Enumerable.Distinct<string>(this.report.EmailTo.Split(new char[]
			{
				';'
			}, StringSplitOptions.RemoveEmptyEntries)));
		}
		else
		{
			recipients.Add(this.report.EmailTo);
		}
		foreach (string email in recipients)
		{
			mailMessage.To.Add(email);
		}
		mailMessage.Subject = this.report.EmailSubject;
		mailMessage.IsBodyHtml = false;
		mailMessage.Body = this.report.EmailBody;
		// The report's PDF is attached by path.
		mailMessage.Attachments.Add(new Attachment(this.report.PDFPath));
		return mailMessage;
	}

	private const string SectionName = "Custom Email";

	private const string HostKey = "Host";

	private const string PortKey = "Port";

	private const string FromKey = "From";

	private const string UserKey = "User";

	private const string PasswordKey = "Password";

	private const string SecurityKey = "Security";

	private ReportItem report;

	private string smtpHost;

	private int smtpPort;

	private string fromAddress;

	private string flagSettingKey;

	private string profileSettingKey;

	private string flowUnits;
}
