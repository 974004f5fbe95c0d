/*
 * Base for saved favorites: a name plus creator, groups and created and last-viewed dates, written
 * as a tab-separated record and read back from four or five fields. The virtual members give
 * defaults that subclasses may override.
 */
using System;
using System.Collections.Generic;

namespace PCSWMM
{
	[Serializable]
	public class BaseFavorite
	{
		public const string Key_BaseAttr = "<ba>";

		public static string Licensee;

		public bool IsShared;

		public string CreateBy;

		public TGroup Group;

		public DateTime LastViewed;

		public DateTime Created;

		public string Name { get; internal set; }

		public BaseFavorite()
		{
			Group = new TGroup();
		}

		public BaseFavorite(string name)
		{
			Name = name;
			Group = new TGroup();
		}

		public override string ToString()
		{
			return Name;
		}

		public virtual void SetShared(bool shared)
		{
			IsShared = shared;
		}

		/// <summary>
		/// Returns null when there is no creator, no groups and both dates convert to 0, as default
		/// dates do; otherwise creator, groups and both dates as OLE Automation numbers.
		/// </summary>
		public string ToRecord()
		{
			double oADate = Created.ToOADate();
			double oADate2 = LastViewed.ToOADate();
			string groupString = Group.GroupString;
			if (string.IsNullOrEmpty(CreateBy) && string.IsNullOrEmpty(groupString) && oADate == 0.0 && oADate2 == 0.0)
			{
				return null;
			}
			return CreateBy + "\t" + groupString + "\t" + oADate + "\t" + oADate2;
		}

		public string ToBaseAttributes()
		{
			// Split by tab this gives five fields, the first being "name=<ba>", which ReadFields
			// skips.
			return Name + "=<ba>\t" + CreateBy + "\t" + Group.GroupString + "\t" + Created.ToOADate() + "\t" + LastViewed.ToOADate();
		}

		public void ReadRecord(string record)
		{
			if (!string.IsNullOrEmpty(record))
			{
				string[] fields = record.Split('\t');
				ReadFields(fields);
			}
		}

		/// <summary>
		/// Four fields come from ToRecord, five from ToBaseAttributes; other counts change nothing,
		/// and a bad number stops reading with earlier fields kept.
		/// </summary>
		public void ReadFields(string[] fields)
		{
			try
			{
				if (fields.Length == 4)
				{
					CreateBy = fields[0];
					Group.ParseGroups(fields[1]);
					Created = DateTime.FromOADate(Convert.ToDouble(fields[2]));
					LastViewed = DateTime.FromOADate(Convert.ToDouble(fields[3]));
				}
				else if (fields.Length == 5)
				{
					CreateBy = fields[1];
					Group.ParseGroups(fields[2]);
					Created = DateTime.FromOADate(Convert.ToDouble(fields[3]));
					LastViewed = DateTime.FromOADate(Convert.ToDouble(fields[4]));
				}
			}
			catch
			{
			}
		}

		internal string GetCreatedByLabel()
		{
			if (string.IsNullOrEmpty(CreateBy))
			{
				return null;
			}
			// The localized template gets the creator and the created date as "MMM d, yyyy".
			return string.Format(Localizer2.GetLocalizedString("8206"), CreateBy, Created.ToString("MMM d, yyyy"));
		}

		internal void CollectGroups(Dictionary<string, bool> target)
		{
			List<string> groups = Group.Groups;
			for (int i = 0; i < groups.Count; i++)
			{
				if (!target.ContainsKey(groups[i]))
				{
					target.Add(groups[i], value: true);
				}
			}
		}

		/// <summary>
		/// The base version passes a favorite only when no filter is given.
		/// </summary>
		internal virtual bool MatchesFilter(Dictionary<string, int> filter)
		{
			if (filter == null)
			{
				return true;
			}
			return false;
		}

		internal virtual bool IsDuplicateOf(BaseFavorite other)
		{
			return false;
		}

		internal virtual bool AllowsGroup(string group)
		{
			return true;
		}

		internal virtual string GetDisplayName()
		{
			return Name;
		}

		internal virtual string GetDetails()
		{
			return string.Empty;
		}

		internal virtual void OnLoaded()
		{
		}

		internal virtual void Rename(string name)
		{
			Name = name;
		}
	}
}
