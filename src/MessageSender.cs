/*
 * Sends an email or SMS through a web service on a background thread. SendEmailAsync or
 * SendSmsAsync sets MessageType and calls Send. Send posts a multipart form holding the message as
 * a JSON part, plus one part per attachment file, to a URL carrying encrypted license details. The
 * reply is scanned as text for its success flag and error message, and a failure reported by the
 * service is shown to the user; exceptions during sending open an error dialog.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;

public class MessageSender
{
	private const string EmailType = "email";

	private const string SmsType = "sms";

	/// <summary>
	/// Set only by SendEmail or SendSms, and used in the JSON, the URL path and the error wording.
	/// </summary>
	public string MessageType { get; private set; }

	public string Recipient { get; set; }

	public string Subject { get; set; }

	public string Body { get; set; }

	public List<string> Attachments { get; set; }

	internal string ToJson()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append("{");
		stringBuilder.AppendFormat("\"To\":\"{0}\"", EscapeJson(Recipient));
		stringBuilder.AppendFormat(",\"Subject\":\"{0}\"", EscapeJson(Subject));
		stringBuilder.AppendFormat(",\"Body\":\"{0}\"", EscapeJson(Body));
		// The attachment name list is written only when there is exactly one attachment, while
		// AddAttachments still sends every file as its own part.
		if (Attachments != null && Attachments.Count == 1)
		{
			stringBuilder.AppendFormat(",\"LstAttachment\":[\"{0}\"]", EscapeJson(Attachments[0]));
		}
		stringBuilder.AppendFormat(",\"Type\":\"{0}\"", EscapeJson(MessageType));
		stringBuilder.Append("}");
		return stringBuilder.ToString();
	}

	internal static string EscapeJson(string value)
	{
		return HttpUtility.JavaScriptStringEncode(value);
	}

	public async void SendEmailAsync()
	{
		await Task.Run(new Action(SendEmail));
	}

	public async void SendSmsAsync()
	{
		await Task.Run(new Action(SendSms));
	}

	private void Send()
	{
		try
		{
			// With no recipient, nothing is sent and no message is shown.
			bool flag = string.IsNullOrEmpty(Recipient);
			if (!flag)
			{
				using (HttpClient httpClient = new HttpClient())
				{
					using (MultipartFormDataContent multipartFormDataContent = new MultipartFormDataContent())
					{
						multipartFormDataContent.Add(new StringContent(ToJson()), "json", "json");
						AddAttachments(multipartFormDataContent);
						// Waits synchronously on the request and the body read; Send runs on the
						// thread started by the Async methods.
						HttpResponseMessage response = httpClient.PostAsync(GetServiceUrl(), multipartFormDataContent).Result;
						if (response.Content != null)
						{
							Task<string> task = response.Content.ReadAsStringAsync();
							HandleResponse(task?.Result);
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void HandleResponse(string text)
	{
		try
		{
			ApiResponse response;
			// A message appears only when parsing found both keys, Success is false and an error
			// text is present; replies that cannot be parsed are ignored.
			bool flag = TryParseResponse(text, out response) && !response.Success && !string.IsNullOrEmpty(response.ErrorMessage);
			if (flag)
			{
				bool flag2 = MessageType == "email";
				if (flag2)
				{
					FormMessage.ShowTextWithIcon("Failed sending email: \r\n" + response.ErrorMessage, MessageBoxIcon.Hand);
				}
				else
				{
					FormMessage.ShowTextWithIcon("Failed sending SMS text: \r\n" + response.ErrorMessage, MessageBoxIcon.Hand);
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.Message);
		}
	}

	/// <summary>
	/// Finds each key by plain text search and reads the value that follows it; the offsets 7 and 6
	/// skip past the key names. Returns false when either key is missing or anything throws,
	/// leaving response with its defaults.
	/// </summary>
	private bool TryParseResponse(string text, out ApiResponse response)
	{
		response = new ApiResponse();
		try
		{
			int num = text.IndexOf("Success");
			bool flag = num > 0;
			if (flag)
			{
				string value = ReadJsonValue(num + 7, text);
				response.Success = Convert.ToBoolean(value);
				num = text.IndexOf("ErrMsg");
				bool flag2 = num > 0;
				if (flag2)
				{
					response.ErrorMessage = ReadJsonValue(num + 6, text);
					// An unquoted JSON null arrives as the text null and becomes a real null.
					bool flag3 = response.ErrorMessage == "null";
					if (flag3)
					{
						response.ErrorMessage = null;
					}
					return true;
				}
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Returns the raw text between the first colon after startIndex and the next comma, or the
	/// closing brace when no comma follows. For {"Success":false,"ErrMsg":"x"}, the Success key
	/// gives false. ErrMsg gives "x" with its quotes kept, because no comma follows it and the
	/// brace ends it.
	/// </summary>
	private string ReadJsonValue(int startIndex, string text)
	{
		int num = text.IndexOf(':', startIndex);
		int num2 = text.IndexOf(',', num);
		bool flag = num2 < 0;
		if (flag)
		{
			num2 = text.IndexOf('}', num);
		}
		bool flag2 = num > startIndex && num2 > num;
		string result;
		if (flag2)
		{
			result = text.Substring(num + 1, num2 - num - 1);
		}
		else
		{
			result = null;
		}
		return result;
	}

	private void AddAttachments(MultipartFormDataContent content)
	{
		bool flag = Attachments != null && Attachments.Count != 0;
		if (flag)
		{
			foreach (string text in Attachments)
			{
				byte[] bytes;
				// Each file is read whole into memory before it is added.
				using (FileStream fileStream = new FileStream(text, FileMode.Open, FileAccess.Read))
				{
					bytes = new byte[fileStream.Length];
					fileStream.Read(bytes, 0, bytes.Length);
				}
				HttpContent fileContent = new ByteArrayContent(bytes);
				string text2 = Path.GetFileName(text);
				// The file name is URL-escaped and used as both the part name and the file name,
				// so "my report.pdf" is sent as "my%20report.pdf".
				text2 = Uri.EscapeDataString(text2);
				content.Add(fileContent, text2, text2);
			}
		}
	}

	private string GetServiceUrl()
	{
		// The license identity and the service type are packed into JSON, encrypted by
		// Help.EncryptUrlParam and sent as the id query value; the type also goes in the path.
		LicenseRequest request = new LicenseRequest();
		request.Email = LicenseManager.CurrentLicense.GetUserName();
		request.LicenseNumber = LicenseManager.CurrentLicense.GetLicenseNumber();
		request.InstallationCode = LicenseManager.CurrentLicense.GetInstallationCode();
		request.ServiceType = MessageType;
		string arg = Help.EncryptUrlParam(request.ToJson());
		return string.Format("https://secure.vendor.example/help/api/rest/{0}/?id={1}", MessageType, arg);
	}

	public MessageSender()
	{
	}

	private void SendEmail()
	{
		MessageType = "email";
		Send();
	}

	private void SendSms()
	{
		MessageType = "sms";
		Send();
	}
}
