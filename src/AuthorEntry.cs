using System;

/// <summary>
/// One user who saved the project, kept in the "[Authors]" section of the project's ini file as
/// "name,OA date": string_0 is the name, dateTime_0 the time of the save.
/// </summary>
internal class AuthorEntry
{
	public string string_0;

	public DateTime dateTime_0;

	public string Name
	{
		get
		{
			return this.string_0;
		}
	}

	/// <summary>The entry as it is saved: the name, a comma and the time as an OLE Automation date.</summary>
	public string method_0()
	{
		return this.string_0 + "," + this.dateTime_0.ToOADate().ToString();
	}
}
