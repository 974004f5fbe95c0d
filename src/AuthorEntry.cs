using System;

/// <summary>
/// One user who saved the project, kept in the "[Authors]" section of the project's ini file as
/// "name,OA date": userName is the name, savedAt the time of the save.
/// </summary>
internal class AuthorEntry
{
	public string userName;

	public DateTime savedAt;

	public string Name
	{
		get
		{
			return this.userName;
		}
	}

	/// <summary>The entry as it is saved: the name, a comma and the time as an OLE Automation date.</summary>
	public string ToIniEntry()
	{
		return this.userName + "," + this.savedAt.ToOADate().ToString();
	}
}
