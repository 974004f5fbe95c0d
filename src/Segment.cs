/*
 * Holds an integer interval from Start to End, with Length as End minus Start; Merge widens this
 * interval to cover another.
 */
using System;

class Segment
{
	internal int Start;
	internal int End;

	public Segment()
	{
	}
	internal int Length { get { return End - Start; } }
	public bool Overlaps(Segment c)
	{
		if (c != null)
		{
			// Endpoints are inclusive, so [0,5] and [5,9] overlap.
			if ((this.Start <= c.End && c.Start <= this.End))
			{
				return true;
			}
		}
		return false;
	}

	public void Merge(Segment c)
	{
		if (c == null)
			throw new Exception();

		if (c.Start < this.Start)
			this.Start = c.Start;

		if (c.End > this.End)
			this.End = c.End;
	}

	public override string ToString()
	{
		return string.Format("{0} - {1}", Start, End);
	}
}
