using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// This class holds multiple disjointed value sets
/// and gives the index of the merged set.
/// </summary>
class SegmentSet
{
	internal SegmentSet()
	{
		m_nTotalArea = 0;
		m_cRange = new List<Segment>();
	}

	int m_nTotalArea;
	internal int TotalLength { get { return m_nTotalArea; } }

	List<Segment> m_cRange;

	/// <summary>
	/// Maps a position in the merged sequence to its curve index, or -1 when past the end. With
	/// ranges [10,13) and [20,25), index 4 gives 21.
	/// </summary>
	internal int this[int nInput]
	{
		get
		{
			int nStart = 0, nTempStart = 0;
			int nEnd;
			for (nEnd = 0; nEnd < m_cRange.Count; ++nEnd)
			{
				nStart = nTempStart;
				nTempStart += m_cRange[nEnd].Length;

				// Ranges are walked in list order, so the result depends on that order, not on
				// Start.
				if (nInput >= nStart && nInput < nTempStart)
				{
					break;
				}
			}

			if (nEnd >= m_cRange.Count)
				return -1;


			//Our shift within this range
			int nOutput = nInput - nStart;
			//transform range into curve index.
			nOutput = m_cRange[nEnd].Start + nOutput;

			return nOutput;
		}

	}

	/// <summary>
	/// Takes the list itself, so later changes to it are not reflected in TotalLength.
	/// </summary>
	internal void Assign(List<Segment> cRange)
	{
		m_cRange = cRange;

		{
			m_nTotalArea = 0;
			for (int i = 0; i < m_cRange.Count; ++i)
			{
				m_nTotalArea += m_cRange[i].Length;
			}
		}
	}

	//Is the point in this curve?
	internal bool Contains(int i)
	{
		// End is exclusive, matching Length = End - Start.
		for (int j = 0; j < m_cRange.Count; ++j)
		{
			if (i >= m_cRange[j].Start && i < m_cRange[j].End)
			{
				return true;
			}
		}
		return false;
	}

	//After merging two curves, what index is this point in the new one?
	internal int OffsetOf(int i)
	{
		int nIndex = -1;
		int nShift = 0, nPos = 0;
		for (int j = 0; j < m_cRange.Count; ++j)
		{
			nPos = nShift;
			nShift += m_cRange[j].Length;
			if (i >= m_cRange[j].Start && i < m_cRange[j].End)
			{
				nIndex = nPos + (i - m_cRange[j].Start);
				break;
			}
		}
		return nIndex;
	}
}
