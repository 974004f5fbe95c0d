/*
 * Holds a string array that SetData fills by copying. It reallocates only when the length changes
 * and ignores null input.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TDefProp
	{
		public string[] Data
		{
			get
			{
				// Returns the held array itself, not a copy.
				return this.m_data;
			}
		}

		public TDefProp()
		{
		}

		public void SetData(string[] values)
		{
			if (values == null)
			{
				return;
			}
			if (this.m_data == null || this.m_data.Length != values.Length)
			{
				this.m_data = new string[values.Length];
			}
			Array.Copy(values, this.m_data, values.Length);
		}

		private string[] m_data;
	}
}
