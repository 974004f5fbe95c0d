/*
 * Reads date and time values out of fixed-width text by finding the yyyy, MM, dd, HH, mm and ss
 * tokens in a format string once, at construction, then slicing the same offsets from every input.
 * ParseFormat stores the token offsets and the format length, and TryParse relies on those fields,
 * converting each slice with Convert.ToInt32. Time parts are optional but nested: minutes are
 * looked for only when hours exist, seconds only when minutes exist, and any part not found
 * becomes zero.
 */
using System;

public class DateTimeFormatParser
{
    private readonly string format;
    private readonly bool isValid;
    private int yearPosition;
    private int monthPosition;
    private int dayPosition;
    private int hourPosition;
    private int minutePosition;
    private int secondPosition;
    private int minimumLength;

    public string Format => this.format;

    public bool IsValid => this.isValid;

    internal DateTimeFormatParser(string format)
    {
        this.format = format;
        this.isValid = this.ParseFormat(format);
    }

    /// <summary>
    /// Fails on a null or empty format or when yyyy, MM or dd is absent; the search is
    /// case-sensitive, so MM is the month and mm the minute. For yyyy-MM-dd HH:mm the offsets come
    /// out as 0, 5, 8, 11 and 14, and secondPosition stays -1.
    /// </summary>
    private bool ParseFormat(string format)
    {
        if (format != null && format.Length != 0)
        {
            this.yearPosition = format.IndexOf("yyyy");
            if (this.yearPosition < 0)
            {
                return false;
            }
            this.monthPosition = format.IndexOf("MM");
            if (this.monthPosition < 0)
            {
                return false;
            }
            this.dayPosition = format.IndexOf("dd");
            if (this.dayPosition < 0)
            {
                return false;
            }
            this.secondPosition = -1;
            this.minutePosition = -1;
            this.hourPosition = format.IndexOf("HH");
            if (this.hourPosition >= 0)
            {
                this.minutePosition = format.IndexOf("mm");
                if (this.minutePosition >= 0)
                {
                    this.secondPosition = format.IndexOf("ss");
                }
            }
            // TryParse rejects any input shorter than the whole format, so every slice read from a
            // found token lies inside the text.
            this.minimumLength = format.Length;
            return true;
        }
        return false;
    }

    public bool TryParse(string text, out DateTime dateTime)
    {
        // A non-numeric slice or an impossible date such as month 13 throws, and the empty catch
        // turns that into false with dateTime left at its default.
        dateTime = default(DateTime);
        try
        {
            if (text != null && text.Length >= this.minimumLength)
            {
                int hour = 0;
                int minute = 0;
                int second = 0;
                int year = Convert.ToInt32(text.Substring(this.yearPosition, 4));
                int month = Convert.ToInt32(text.Substring(this.monthPosition, 2));
                int day = Convert.ToInt32(text.Substring(this.dayPosition, 2));
                if (this.hourPosition >= 0)
                {
                    hour = Convert.ToInt32(text.Substring(this.hourPosition, 2));
                    if (this.minutePosition >= 0)
                    {
                        minute = Convert.ToInt32(text.Substring(this.minutePosition, 2));
                        if (this.secondPosition >= 0)
                        {
                            second = Convert.ToInt32(text.Substring(this.secondPosition, 2));
                        }
                    }
                }
                dateTime = new DateTime(year, month, day, hour, minute, second);
                return true;
            }
            return false;
        }
        catch
        {
        }
        return false;
    }
}
