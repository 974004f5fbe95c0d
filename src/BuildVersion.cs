/*
 * Parses a dotted three-part version string into major, minor and build numbers and records
 * whether parsing applied; IsOlderThan compares two parsed versions.
 */
using System;

class BuildVersion
{
	private string source;

	private bool isValid;

	private int major;

	private int minor;

	private int build;

	internal string Source()
	{
		return this.source;
	}

	private void SetSource(string value)
	{
		this.source = value;
	}

	internal bool IsValid()
	{
		return this.isValid;
	}

	private void SetValid(bool value)
	{
		this.isValid = value;
	}

	internal int Major()
	{
		return this.major;
	}

	private void SetMajor(int value)
	{
		this.major = value;
	}

	internal int Minor()
	{
		return this.minor;
	}

	private void SetMinor(int value)
	{
		this.minor = value;
	}

	internal int Build()
	{
		return this.build;
	}

	private void SetBuild(int value)
	{
		this.build = value;
	}

	/// <summary>
	/// The version is valid only when the string splits into exactly three parts, so "1.2" or null
	/// leaves every number at 0 and IsValid false; a non-numeric part makes int.Parse throw.
	/// </summary>
	internal BuildVersion(string version)
	{
		this.SetSource(version);
		this.SetValid(false);
		char[] separator = new char[]
		{
			'.'
		};
		string[] array = (version != null) ? version.Split(separator) : null;
		if (array != null && array.Length == 3)
		{
			this.SetMajor(int.Parse(array[0]));
			this.SetMinor(int.Parse(array[1]));
			this.SetBuild(int.Parse(array[2]));
			this.SetValid(true);
		}
	}

	public override string ToString()
	{
		return this.Source();
	}

	/// <summary>
	/// Build is not compared: 1.2.9 is older than 1.3.0, but 1.2.5 is not older than 1.2.10.
	/// </summary>
	internal bool IsOlderThan(BuildVersion other)
	{
		return this.Major() < other.Major() || (this.Major() == other.Major() && this.Minor() < other.Minor());
	}
}
