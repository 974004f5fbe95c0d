using System;
using System.Windows.Forms;

public class CoordinateLabel
{
	public string Tag;
	public DateTime CreatedAt;
	public string Title;
	public string Source;
	public string Owner;
	public string Coordinates;
	public string Remarks;
	public string Units;
	public string Status;

	public CoordinateLabel() { CreatedAt = DateTime.Now; Coordinates = "n/a"; Units = "n/a"; Status = "n/a"; }	// constructor

	internal string GetLabel()
	{
		//  Given elapsed time like "10:9:6" (compact string with : delimiters)
		string tmp = this.Coordinates;

		try
		{
			int hdigit, mdigit, sdigit;
			char[] colonChar = { ':' };

			// should have three elements in it, e.g. 10:9:6

			if (this.Coordinates != null)
			{
				string[] array = this.Coordinates.Split(colonChar, StringSplitOptions.RemoveEmptyEntries);
				// Only an exact three-part value is reformatted; anything else, including null or
				// "n/a", is returned unchanged. Empty entries are dropped, so "10::6" yields two
				// parts and stays as given.
				if (array.Length == 3)
				{

					hdigit = Convert.ToInt32(array[0]);
					mdigit = Convert.ToInt32(array[1]);
					sdigit = Convert.ToInt32(array[2]);

					// The largest nonzero leading part picks the format, e.g. "10:9:6" shows parts
					// 10 and 9, "0:9:6" shows 9 and 6.
					if (hdigit > 0)
						tmp = String.Format(Localizer2.GetLocalizedString("2522"), hdigit, mdigit);

					else if (mdigit > 0)
						tmp = String.Format(Localizer2.GetLocalizedString("1252"), FormRunSWMM5.FormatMinutes(mdigit), FormRunSWMM5.FormatSeconds(sdigit));
					else
						tmp = FormRunSWMM5.FormatSeconds(sdigit);

				} // end got an array with 3 elements
			} // end not empty string
		} // done parsing and sending back
		catch (Exception e)
		{
			// Non-numeric parts throw here; the raw value is then returned.
			Console.Write(e.ToString());
		}
		return tmp;
	}
} // end class
