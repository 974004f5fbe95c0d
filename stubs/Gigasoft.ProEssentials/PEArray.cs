// Stand-in for the ProEssentials chart library (Gigasoft.ProEssentials): the property arrays of
// the chart controls. They keep what is written and hand it back, growing as indexes are set;
// an index never written reads as the default value; index -1 replaces the array with a single
// entry. Only what the program calls.
using System.Collections.Generic;

namespace Gigasoft.ProEssentials
{
	/// <summary>A one-index property array (subset colours, labels, annotation values, ...).</summary>
	public class PEArray<T>
	{
		private readonly List<T> items = new List<T>();

		public T this[int index]
		{
			get { return index >= 0 && index < items.Count ? items[index] : default(T); }
			set
			{
				if (index < 0)
				{
					items.Clear();
					index = 0;
				}
				while (items.Count <= index)
				{
					items.Add(default(T));
				}
				items[index] = value;
			}
		}

		public void Clear()
		{
			items.Clear();
		}
	}

	/// <summary>
	/// A two-index property array, such as the table annotation cells [row, column] or the point
	/// colours [subset, point]. Each row grows on its own.
	/// </summary>
	public class PEArray2D<T>
	{
		private readonly List<List<T>> rows = new List<List<T>>();

		public T this[int row, int column]
		{
			get
			{
				if (row < 0 || row >= rows.Count || column < 0 || column >= rows[row].Count)
				{
					return default(T);
				}
				return rows[row][column];
			}
			set
			{
				while (rows.Count <= row)
				{
					rows.Add(new List<T>());
				}
				List<T> cells = rows[row];
				while (cells.Count <= column)
				{
					cells.Add(default(T));
				}
				cells[column] = value;
			}
		}

		public void Clear()
		{
			rows.Clear();
		}
	}

	/// <summary>
	/// A data array of the chart (PeData.X, Y, Xii): the values of all subsets in one flat run,
	/// Points values a subset, so [subset, point] is the value at subset * Points + point. It
	/// grows as values are set; its lengths are the chart's Subsets and Points.
	/// </summary>
	public class PEDataArray<T>
	{
		private readonly List<T> values = new List<T>();

		private readonly DataItems data;

		internal PEDataArray(DataItems data)
		{
			this.data = data;
		}

		public T this[int subset, int point]
		{
			get
			{
				int index = subset * data.Points + point;
				return index >= 0 && index < values.Count ? values[index] : default(T);
			}
			set { Set(subset * data.Points + point, value); }
		}

		/// <summary>Subsets for dimension 0, Points for dimension 1.</summary>
		public int GetLength(int dimension)
		{
			return dimension == 0 ? data.Subsets : data.Points;
		}

		public int GetUpperBound(int dimension)
		{
			return GetLength(dimension) - 1;
		}

		/// <summary>The number of values held, all subsets together.</summary>
		public int Length()
		{
			return values.Count;
		}

		public void Clear()
		{
			values.Clear();
		}

		/// <summary>Bulk copy of the native API: count values into the flat run from index start on.</summary>
		internal void CopyFrom(T[] source, int start, int count)
		{
			count = System.Math.Min(count, source.Length);
			for (int i = count - 1; i >= 0; i--)
			{
				Set(start + i, source[i]);
			}
		}

		private void Set(int index, T value)
		{
			if (index < 0)
			{
				return;
			}
			while (values.Count <= index)
			{
				values.Add(default(T));
			}
			values[index] = value;
		}
	}
}
