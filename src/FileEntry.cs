using System;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// One line of an FTP LIST response, in the Unix form
/// ("drwxr-xr-x 1 owner group 4096 Mar 05 12:07 name") or the Windows/IIS form
/// ("03-05-24 12:07PM &lt;DIR&gt; name", "03-05-24 12:07PM 1024 name"), with the directory the
/// listing was taken in.
/// </summary>
public class FileEntry
{
	/// <summary>const_0 a file, const_1 a directory, const_2 anything else (a link).</summary>
	public enum ItemKind
	{
		const_0,
		const_1,
		const_2,
		File = const_0,
		Directory = const_1
	}

	private static readonly Regex UnixLine = new Regex("^(?<type>[-dlcbps])\\S{9}\\S*\\s+\\d+\\s+\\S+\\s+\\S+\\s+(?<size>\\d+)\\s+(?<month>\\w{3})\\s+(?<day>\\d{1,2})\\s+(?<timeOrYear>\\d{1,2}:\\d{2}|\\d{4})\\s+(?<name>.+)$");

	private static readonly Regex WindowsLine = new Regex("^(?<date>\\d{2}-\\d{2}-\\d{2,4})\\s+(?<time>\\d{1,2}:\\d{2}\\s*[AaPp][Mm])\\s+(?<dirOrSize><DIR>|\\d+)\\s+(?<name>.+)$");

	private readonly string name;

	private readonly string directory;

	private readonly ItemKind kind;

	private readonly DateTime time;

	public FileEntry(string line, string directory)
	{
		this.directory = directory ?? "";
		string text = line.Trim();
		Match match = UnixLine.Match(text);
		if (match.Success)
		{
			string type = match.Groups["type"].Value;
			this.kind = type == "-" ? ItemKind.File : type == "d" ? ItemKind.Directory : ItemKind.const_2;
			this.name = match.Groups["name"].Value;
			if (this.kind == ItemKind.const_2)
			{
				// A link is listed as "name -> target".
				int arrow = this.name.IndexOf(" -> ", StringComparison.Ordinal);
				if (arrow > 0)
				{
					this.name = this.name.Substring(0, arrow);
				}
			}
			this.time = ParseUnixTime(match.Groups["month"].Value, match.Groups["day"].Value, match.Groups["timeOrYear"].Value);
			return;
		}
		match = WindowsLine.Match(text);
		if (match.Success)
		{
			string dirOrSize = match.Groups["dirOrSize"].Value;
			this.kind = dirOrSize == "<DIR>" ? ItemKind.Directory : ItemKind.File;
			this.name = match.Groups["name"].Value;
			string stamp = match.Groups["date"].Value + " " + match.Groups["time"].Value.Replace(" ", "");
			DateTime.TryParseExact(stamp, new string[] { "MM-dd-yy hh:mmtt", "MM-dd-yyyy hh:mmtt", "MM-dd-yy h:mmtt", "MM-dd-yyyy h:mmtt" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out this.time);
			return;
		}
		// A bare name list (NLST): only the name is known.
		this.kind = ItemKind.File;
		this.name = text;
	}

	private static DateTime ParseUnixTime(string month, string day, string timeOrYear)
	{
		int monthNumber = DateTime.ParseExact(month, "MMM", CultureInfo.InvariantCulture).Month;
		int dayNumber = int.Parse(day, CultureInfo.InvariantCulture);
		if (timeOrYear.Contains(":"))
		{
			// Without a year the entry is within the last twelve months.
			string[] parts = timeOrYear.Split(':');
			DateTime now = DateTime.Now;
			DateTime result = new DateTime(now.Year, monthNumber, Math.Min(dayNumber, DateTime.DaysInMonth(now.Year, monthNumber)), int.Parse(parts[0], CultureInfo.InvariantCulture), int.Parse(parts[1], CultureInfo.InvariantCulture), 0);
			if (result > now.AddDays(1.0))
			{
				result = result.AddYears(-1);
			}
			return result;
		}
		int year = int.Parse(timeOrYear, CultureInfo.InvariantCulture);
		return new DateTime(year, monthNumber, Math.Min(dayNumber, DateTime.DaysInMonth(year, monthNumber)));
	}

	/// <summary>The remote path: the listing directory and the name.</summary>
	public string method_0()
	{
		return GetPath();
	}

	public string GetPath()
	{
		if (this.directory.Length == 0)
		{
			return this.name;
		}
		return this.directory.EndsWith("/") ? this.directory + this.name : this.directory + "/" + this.name;
	}

	public string method_1()
	{
		return this.name;
	}

	public string GetName()
	{
		return this.name;
	}

	public ItemKind method_3()
	{
		return this.kind;
	}

	public ItemKind GetKind()
	{
		return this.kind;
	}

	public string method_8()
	{
		return this.name;
	}

	public DateTime GetTime()
	{
		return this.time;
	}
}
