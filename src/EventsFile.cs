using Gigasoft.ProEssentials.Enums;
using PCSWMM.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

internal class EventsFile
{
	private const string EventSectionPrefix = "[Event";

	private const string GroupSectionPrefix = "[Group";

	private string filePath;

	private List<DisaggregationEngine.StormEvent> events;

	private Dictionary<string, SeriesStyle> styles;

	internal static void Save(string path, Dictionary<string, DisaggregationEngine.StormEvent> stormEvents, Dictionary<string, SeriesStyle> seriesStyles)
	{
		using (StreamWriter streamWriter = new StreamWriter(new FileStream(path, FileMode.Create, FileAccess.Write), AppHelpers.DefaultEncoding()))
		{
			streamWriter.WriteLine("; PCSWMM events file. Generated at " + DateTime.Now.ToLocalTime().ToString());
			streamWriter.WriteLine("; Please do not edit. ");
			streamWriter.WriteLine("");
			int num = 0;
			foreach (DisaggregationEngine.StormEvent stormEvent in stormEvents.Values)
			{
				streamWriter.WriteLine($"{EventSectionPrefix}{num}]");
				streamWriter.WriteLine("Name ="+(stormEvent.Label));
				streamWriter.WriteLine("Start ="+(stormEvent.StartTime.ToOADate().ToString()));
				streamWriter.WriteLine("End ="+(stormEvent.EndTime.ToOADate().ToString()));
				string groupString = stormEvent.Group.GroupString;
				if (!string.IsNullOrEmpty(groupString))
				{
					streamWriter.WriteLine("Group ="+(groupString));
				}
				streamWriter.WriteLine("TreatmentType ="+(stormEvent.Treatment.ToString()));
				streamWriter.WriteLine("DataType ="+(stormEvent.DataKind.ToString()));
				streamWriter.WriteLine(string.Empty);
				num++;
			}
			num = 0;
			foreach (SeriesStyle style in seriesStyles.Values)
			{
				streamWriter.WriteLine($"{GroupSectionPrefix}{num}]");
				streamWriter.WriteLine("Name ="+(style.Name));
				streamWriter.WriteLine("Color ="+(style.Color.ToArgb().ToString()));
				streamWriter.WriteLine("Type ="+(style.PointType.ToString()));
				streamWriter.WriteLine("Shown ="+(style.IsHidden.ToString()));
				streamWriter.WriteLine(string.Empty);
				num++;
			}
		}
	}

	internal static List<DisaggregationEngine.StormEvent> Load(string path, Dictionary<string, SeriesStyle> seriesStyles)
	{
		EventsFile file = new EventsFile
		{
			filePath = path,
			styles = seriesStyles,
			events = new List<DisaggregationEngine.StormEvent>()
		};
		file.Read();
		return file.events;
	}

	private void Read()
	{
		DisaggregationEngine.StormEvent stormEvent = null;
		SeriesStyle style = null;
		try
		{
			if (this.styles != null)
			{
				this.styles.Clear();
			}
			if (!string.IsNullOrEmpty(this.filePath) && File.Exists(this.filePath))
			{
				int sectionIndex = -1;
				using (StreamReader streamReader = new StreamReader(this.filePath))
				{
					while (!streamReader.EndOfStream)
					{
						if (streamReader.ReadLine()?.Trim() is string text && !string.IsNullOrEmpty(text))
						{
							if (text.StartsWith(EventSectionPrefix))
							{
								this.AddEvent(stormEvent);
								sectionIndex = 1;
								stormEvent = new DisaggregationEngine.StormEvent();
							}
							else if (text.StartsWith(GroupSectionPrefix))
							{
								this.AddStyle(style);
								sectionIndex = 2;
								style = new SeriesStyle(null);
							}
							else if (sectionIndex == 1)
							{
								this.ParseEventLine(stormEvent, text);
							}
							else if (sectionIndex == 2)
							{
								this.ParseStyleLine(style, text);
							}
						}
					}
				}
				this.AddEvent(stormEvent);
				this.AddStyle(style);
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void ParseEventLine(DisaggregationEngine.StormEvent stormEvent, string line)
	{
		if (stormEvent != null)
		{
			if (line.StartsWith("Name"))
			{
				stormEvent.Label = this.GetValue(line);
			}
			else if (line.StartsWith("Start"))
			{
				string text = this.GetValue(line);
				double num;
				if (!string.IsNullOrEmpty(text) && AppHelpers.TryParseDouble(text, out num))
				{
					stormEvent.StartTime = DateTime.FromOADate(num);
				}
			}
			else if (line.StartsWith("End"))
			{
				string text = this.GetValue(line);
				double num;
				if (!string.IsNullOrEmpty(text) && AppHelpers.TryParseDouble(text, out num))
				{
					stormEvent.EndTime = DateTime.FromOADate(num);
				}
			}
			else if (line.StartsWith("Group"))
			{
				string group = this.GetValue(line);
				stormEvent.Group.SetGroupsFromText(group);
			}
			else if (line.StartsWith("TreatmentType"))
			{
				string text = this.GetValue(line);
				if (!string.IsNullOrEmpty(text))
				{
					try
					{
						stormEvent.Treatment = (TreatmentType)Enum.Parse(typeof(TreatmentType), text);
					}
					catch
					{
					}
				}
			}
			else if (line.StartsWith("DataType"))
			{
				string text = this.GetValue(line);
				if (!string.IsNullOrEmpty(text))
				{
					try
					{
						stormEvent.DataKind = (DataType)Enum.Parse(typeof(DataType), text);
					}
					catch
					{
					}
				}
			}
		}
	}

	private void AddEvent(DisaggregationEngine.StormEvent stormEvent)
	{
		if (stormEvent != null && !string.IsNullOrEmpty(stormEvent.Label))
		{
			if (stormEvent.EndTime < stormEvent.StartTime)
			{
				DateTime startTime = stormEvent.StartTime;
				stormEvent.StartTime = stormEvent.EndTime;
				stormEvent.EndTime = startTime;
			}
			stormEvent.Duration = stormEvent.EndTime - stormEvent.StartTime;
			this.events.Add(stormEvent);
		}
	}

	private void ParseStyleLine(SeriesStyle style, string line)
	{
		if (style != null)
		{
			if (line.StartsWith("Name"))
			{
				style.Name = this.GetValue(line);
			}
			else if (line.StartsWith("Color"))
			{
				string text = this.GetValue(line);
				if (!string.IsNullOrEmpty(text))
				{
					try
					{
						int argb = Convert.ToInt32(text);
						style.Color = Color.FromArgb(argb);
					}
					catch
					{
					}
				}
			}
			else if (line.StartsWith("Type"))
			{
				string text = this.GetValue(line);
				if (!string.IsNullOrEmpty(text))
				{
					try
					{
						style.PointType = (PointType)Enum.Parse(typeof(PointType), text);
					}
					catch
					{
					}
				}
			}
			else if (line.StartsWith("Shown"))
			{
				string text = this.GetValue(line);
				if (!string.IsNullOrEmpty(text))
				{
					style.IsHidden = AppHelpers.ToBoolOrFalse(text);
				}
			}
		}
	}

	private void AddStyle(SeriesStyle style)
	{
		if (this.styles != null && style != null && !string.IsNullOrEmpty(style.Name) && !this.styles.ContainsKey(style.Name))
		{
			this.styles.Add(style.Name, style);
		}
	}

	private string GetValue(string line)
	{
		int num = line.IndexOf('=');
		if (num > 0)
		{
			return line.Substring(num + 1);
		}
		return line;
	}
}
