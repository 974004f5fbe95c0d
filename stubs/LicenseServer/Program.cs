// Stand-in for the online licence activation server that SoftwareActivator posts its SOAP request to.
// It listens on this machine only and refuses every activation and deactivation: the answer always
// carries a non-zero activation error code and no activation key.
// Usage: LicenseServer.exe [prefix]   (default prefix: http://localhost:8765/)
using System;
using System.IO;
using System.Net;
using System.Text;

internal static class Program
{
	private static void Main(string[] args)
	{
		string prefix = args.Length > 0 ? args[0] : "http://localhost:8765/";
		HttpListener listener = new HttpListener();
		listener.Prefixes.Add(prefix);
		listener.Start();
		Console.WriteLine("licence server stand-in listening on " + prefix);
		while (true)
		{
			HttpListenerContext context = listener.GetContext();
			using (StreamReader reader = new StreamReader(context.Request.InputStream))
			{
				reader.ReadToEnd();
			}
			byte[] answer = Encoding.ASCII.GetBytes("<response><activationerrorcode>1</activationerrorcode>"
				+ "<activationmessage>Activation refused: this server activates no licence.</activationmessage></response>");
			context.Response.ContentType = "text/xml";
			context.Response.ContentLength64 = answer.Length;
			context.Response.OutputStream.Write(answer, 0, answer.Length);
			context.Response.Close();
		}
	}
}
