/*
 * Reads a text report, finds the section whose title line "  Control Actions Taken" follows a line
 * beginning with the asterisk marker, and turns that section's rows into step-shaped time series,
 * one for each label in the fourth field. Import wraps the given file in a new importer.
 * ImportControlActions scans for the section and lets TryDetectDateFormat choose a date layout
 * from the first row. It then parses each row with TryParseDate and TryParseTime. Rows are
 * gathered per label in SeriesBuffer objects and stored as locations of one function on the source
 * file, and rejected rows are collected and written to the main form's log afterwards.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PCSWMM;

internal class ControlActionImporter : FileType
{
	private ControlActionImporter(string filePath) : base(filePath)
	{
	}

	/// <summary>
	/// Returns true only when at least one labelled series was stored; the importer keeps a
	/// reference to the given file, so GetOrAddFunction is called on that file itself.
	/// </summary>
	internal static bool Import(FileType file)
	{
		return new ControlActionImporter(file.FilePath)
		{
			sourceFile = file
		}.ImportControlActions();
	}

	private bool ImportControlActions()
	{
		// Keys ignore case, so labels such as PUMP1 and pump1 fill one shared series.
		Dictionary<string, SeriesBuffer> dictionary = new Dictionary<string, SeriesBuffer>(StringComparer.InvariantCultureIgnoreCase);
		FileStream fileStream = null;
		StreamReader streamReader = null;
		// Lines starting with this marker bound report sections: one comes just before the section
		// title, and the next one ends the row loop.
		string text = "  **************";
		char[] array = new char[]
		{
			' '
		};
		StringBuilder stringBuilder = new StringBuilder();
		string filePath = this.sourceFile?.FilePath;
		if (string.IsNullOrEmpty(filePath))
		{
			return false;
		}
		string str = Localizer2.GetLocalizedString("6323") + "\r\n\t" + filePath + "\r\n\r\n";
		FormMain formMain = AppContext.MainForm;
		bool result;
		try
		{
			AppHelpers.ShowWaitCursor();
			if (!File.Exists(filePath))
			{
				FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("535"), filePath), MessageBoxIcon.Hand);
				result = false;
			}
			else
			{
				FileInfo fileInfo = new FileInfo(filePath);
				// The progress maximum is the file size divided by 100, and a further division by
				// 100 sets the spacing between progress steps; a 1,000,000-byte file gives a
				// maximum of 10,000 and a step every 101 lines.
				int num = (int)(fileInfo.Length / 100L);
				if (formMain != null)
				{
					formMain.SetProgressBar(Localizer2.GetLocalizedString("6324"), num);
				}
				num /= 100;
				int num2 = 0;
				fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read);
				streamReader = new StreamReader(fileStream, AppHelpers.DefaultEncoding());
				string text2 = streamReader.ReadLine();
				int num3 = 1;
				int num4 = 0;
				while (text2 != null)
				{
					if (text2.StartsWith(text))
					{
						text2 = streamReader.ReadLine();
						num3++;
						if (text2 == "  Control Actions Taken")
						{
							text2 = streamReader.ReadLine();
							num3++;
							// num4 holds the line number of the line after the title; it stays 0
							// when the title is never found, and the import then returns false.
							num4 = num3;
							break;
						}
					}
					text2 = streamReader.ReadLine();
					num3++;
					num2++;
					if (num2 > num)
					{
						num2 = 0;
						if (formMain != null)
						{
							formMain.Step(num3);
						}
					}
				}
				if (num4 == 0)
				{
					result = false;
				}
				else
				{
					// One more line is skipped, so the row examined here is two lines below the
					// title; its first field fixes the date layout used for every later row.
					text2 = streamReader.ReadLine();
					num3++;
					string[] array2 = text2.Split(array, StringSplitOptions.RemoveEmptyEntries);
					if (array2 != null && array2.Length != 0)
					{
						ZoomLevel dateFormat;
						if (!this.TryDetectDateFormat(array2[0], out dateFormat))
						{
							FormMessage.ShowTextWithIcon(str + string.Format(Localizer2.GetLocalizedString("6325"), num4, text2, array2[0]), MessageBoxIcon.Hand);
							result = false;
						}
						else
						{
							int num5 = 0;
							int num6 = 0;
							int num7 = 0;
							int num8 = 0;
							int num9 = 0;
							int num10 = 0;
							// num11, num10 and num9 receive year, month and day, and num8, num7
							// and num6 receive hour, minute and second; each successful parse
							// overwrites them.
							int num11 = num5;
							// The row used for date detection is parsed again here as the first
							// data row; the loop stops at the next marker line or at end of file.
							while (text2 != null && !text2.StartsWith(text))
							{
								array2 = text2.Split(array, StringSplitOptions.RemoveEmptyEntries);
								// Only rows that split into exactly 11 fields are used: field 0 is
								// the date, 1 the time, 3 the label and 7 the value; other rows
								// are skipped without a log entry.
								if (array2.Length != 11)
								{
									text2 = streamReader.ReadLine();
									num3++;
								}
								else
								{
									string text3 = array2[3];
									SeriesBuffer buffer;
									if (dictionary.ContainsKey(text3))
									{
										dictionary.TryGetValue(text3, out buffer);
									}
									else
									{
										buffer = new SeriesBuffer();
										buffer.Label = text3;
										dictionary.Add(text3, buffer);
									}
									if (!this.TryParseDate(array2[0], dateFormat, ref num11, ref num10, ref num9))
									{
										stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6325"), num3, text2, array2[0]));
										text2 = streamReader.ReadLine();
										num3++;
									}
									else if (!this.TryParseTime(array2[1], ref num8, ref num7, ref num6))
									{
										stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6326"), num3, text2, array2[1]));
										text2 = streamReader.ReadLine();
										num3++;
									}
									else
									{
										float num12;
										try
										{
											num12 = Convert.ToSingle(array2[7], CultureInfo.InvariantCulture);
										}
										catch
										{
											stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("6327"), num3, text2, array2[7]));
											text2 = streamReader.ReadLine();
											num3++;
											continue;
										}
										DateTime value;
										// DateTime rejects hour 24, so it becomes midnight of the
										// next day: 2020-01-15 at 24:00:00 is stored as 2020-01-16
										// at 00:00:00.
										if (num8 == 24)
										{
											value = new DateTime(num11, num10, num9, 0, num7, num6);
											value = value.AddDays(1.0);
										}
										else
										{
											value = new DateTime(num11, num10, num9, num8, num7, num6);
										}
										// When the value changes, the previous value is repeated
										// at the new time, so the series steps rather than ramps:
										// 1.0 at 10:00 and then 0.5 at 12:00 stores (10:00, 1.0),
										// (12:00, 1.0), (12:00, 0.5). An unchanged value adds a
										// single point.
										if (buffer.Values.Count > 0 && buffer.Values[buffer.Values.Count - 1] != num12)
										{
											buffer.Times.Add(value);
											buffer.Values.Add(buffer.Values[buffer.Values.Count - 1]);
										}
										buffer.Times.Add(value);
										buffer.Values.Add(num12);
										text2 = streamReader.ReadLine();
										num3++;
										num2++;
										if (num2 > num)
										{
											num2 = 0;
											if (formMain != null)
											{
												formMain.Step(num3);
											}
										}
									}
								}
							}
							if (formMain != null)
							{
								formMain.CloseBar();
							}
							if (dictionary.Count > 0)
							{
								// Every label becomes a location under this one function, and its
								// buffered times and values are handed to SetData.
								FunctionType functionType = this.sourceFile.GetOrAddFunction(Localizer2.GetLocalizedString("6328"), Localizer2.GetLocalizedString("6329"), Localizer2.GetLocalizedString("6330"));
								foreach (SeriesBuffer buffer2 in dictionary.Values)
								{
									TimeSeriesType timeSeriesType = functionType.GetOrAddLocation(buffer2.Label);
									timeSeriesType.IsLoaded = true;
									timeSeriesType.SetData(buffer2.Times, buffer2.Values, true);
								}
								result = true;
							}
							else
							{
								result = false;
							}
						}
					}
					else
					{
						result = false;
					}
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			result = false;
		}
		finally
		{
			// Closing the reader also closes its FileStream, so the stream reference is cleared to
			// skip a second close; the stream is closed directly only when the reader was never
			// created.
			if (streamReader != null)
			{
				streamReader.Close();
				fileStream = null;
			}
			if (fileStream != null)
			{
				fileStream.Close();
			}
			AppHelpers.ResetCursor();
			// Messages for rejected rows are logged only when a main form exists, and they are
			// prefixed with the heading text that names the file.
			if (formMain != null)
			{
				formMain.CloseBar();
				string text4 = stringBuilder.ToString();
				if (!string.IsNullOrEmpty(text4))
				{
					text4 = str + text4;
					formMain.WriteLogMessage(text4, AppConstants.ApplicationTitle);
				}
			}
		}
		return result;
	}

	/// <summary>
	/// The last character of the date text is dropped before splitting on '-' or '/'. Of the parts,
	/// year-monthname-day gives Value0, monthname-day-year gives Value1, and a 2-char first part
	/// with a middle part not 3 chars long and a 4-char year gives Value3.
	/// </summary>
	private bool TryDetectDateFormat(string dateText, out ZoomLevel dateFormat)
	{
		char[] array = new char[]
		{
			'-',
			'/'
		};
		// Value2 is the default. It is kept when the middle part has 3 characters and the last
		// part has 4, and TryParseDate reads that layout as day-monthname-year.
		dateFormat = ZoomLevel.Value2;
		bool result;
		try
		{
			// An empty string makes the Substring length negative; that exception and any other is
			// caught and returned as false.
			dateText = dateText.Substring(0, dateText.Length - 1);
			string[] array2 = dateText.Split(array, StringSplitOptions.RemoveEmptyEntries);
			if (array2.Length != 3)
			{
				result = false;
			}
			else
			{
				if (array2[0].Length == 4 && array2[1].Length == 3)
				{
					dateFormat = ZoomLevel.Value0;
				}
				else if (array2[0].Length == 3 && array2[2].Length == 4)
				{
					dateFormat = ZoomLevel.Value1;
				}
				else if (array2[0].Length == 2 && array2[1].Length != 3 && array2[2].Length == 4)
				{
					dateFormat = ZoomLevel.Value3;
				}
				else if (array2[1].Length != 3 || array2[2].Length != 4)
				{
					return false;
				}
				return true;
			}
		}
		catch
		{
			result = false;
		}
		return result;
	}

	private bool TryParseDate(string dateText, ZoomLevel dateFormat, ref int year, ref int month, ref int day)
	{
		char[] array = new char[]
		{
			'-',
			'/'
		};
		bool result;
		try
		{
			// The same final character is dropped as in detection, so the parts line up with the
			// detected layout.
			dateText = dateText.Substring(0, dateText.Length - 1);
			string[] array2 = dateText.Split(array, StringSplitOptions.RemoveEmptyEntries);
			if (array2.Length != 3)
			{
				result = false;
			}
			else
			{
				// Value3 is the only all-numeric layout, read as month/day/year; the other layouts
				// need a month name, so with Value2 the text "15-JAN-2020" plus one trailing
				// character gives day 15, month 1 and year 2020.
				if (dateFormat != ZoomLevel.Value3)
				{
					string text;
					if (dateFormat == ZoomLevel.Value0)
					{
						year = Convert.ToInt32(array2[0]);
						text = array2[1];
						day = Convert.ToInt32(array2[2]);
					}
					else if (dateFormat == ZoomLevel.Value1)
					{
						year = Convert.ToInt32(array2[2]);
						text = array2[0];
						day = Convert.ToInt32(array2[1]);
					}
					else
					{
						year = Convert.ToInt32(array2[2]);
						text = array2[1];
						day = Convert.ToInt32(array2[0]);
					}
					for (int i = 0; i < this.monthNames.Length; i++)
					{
						if (this.monthNames[i] == text)
						{
							month = i + 1;
							return true;
						}
					}
					// An unknown month name returns false, although year and day may already have
					// been written to the ref arguments.
					return false;
				}
				month = Convert.ToInt32(array2[0]);
				day = Convert.ToInt32(array2[1]);
				year = Convert.ToInt32(array2[2]);
				result = true;
			}
		}
		catch
		{
			result = false;
		}
		return result;
	}

	private bool TryParseTime(string timeText, ref int hour, ref int minute, ref int second)
	{
		char[] separator = new char[]
		{
			':'
		};
		bool result;
		try
		{
			// Exactly three colon-separated integers are required, and no range check is made
			// here, which lets hour 24 reach the caller's next-day handling.
			string[] array = timeText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
			if (array.Length != 3)
			{
				result = false;
			}
			else
			{
				hour = Convert.ToInt32(array[0]);
				minute = Convert.ToInt32(array[1]);
				second = Convert.ToInt32(array[2]);
				result = true;
			}
		}
		catch
		{
			result = false;
		}
		return result;
	}

	private FileType sourceFile;

	/// <summary>
	/// A name's index plus one is the month number, and matching is exact and case-sensitive, so
	/// only upper-case three-letter names match.
	/// </summary>
	private string[] monthNames = new string[]
	{
		"JAN",
		"FEB",
		"MAR",
		"APR",
		"MAY",
		"JUN",
		"JUL",
		"AUG",
		"SEP",
		"OCT",
		"NOV",
		"DEC"
	};
}
