/*
 * Breaks text into lines that fit a maximum width when measured in a given font, and collects the
 * results in lines. Each source line is kept whole if it fits; otherwise it is cut into
 * equal-length chunks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

internal class PdfTextWrapper
{
	internal PdfTextWrapper(string text, Font font, double maxWidth)
	{
		this.font = font;
		this.maxWidth = maxWidth;
		this.lines = new List<string>();
		this.SplitLines(text);
	}

	private void SplitLines(string text)
	{
		char[] separator = new char[]
		{
			'\r',
			'\n'
		};
		try
		{
			// CRLF is reduced to CR so that splitting on both characters does not create an extra
			// empty line for each line break.
			text = text.Replace("\r\n", "\r");
			foreach (string line in text.Split(separator))
			{
				this.WrapLine(line);
			}
		}
		catch (Exception ex)
		{
			// A failure is only written to the console, leaving lines holding whatever was wrapped
			// before it.
			Console.Write(ex.Message);
		}
	}

	private void WrapLine(string line)
	{
		int num = AppHelpers.MeasureTextWidth(line, this.font);
		if ((double)num <= this.maxWidth)
		{
			this.lines.Add(line);
			return;
		}
		// Chunk length comes from the average character width: a width of 300 over 60 characters
		// is 5 per character, so a maxWidth of 100 gives chunks of 20; at least 1 keeps the loop
		// moving.
		double num2 = (double)num * 1.0 / (double)line.Length;
		int startIndex = Math.Max(1, (int)(this.maxWidth / num2));
		while (startIndex < line.Length)
		{
			this.lines.Add(line.Substring(0, startIndex));
			line = line.Substring(startIndex);
		}
		if (line.Length > 0)
		{
			this.lines.Add(line);
		}
	}

	private Font font;

	private double maxWidth;

	internal List<string> lines;
}
