/*
 * Describes a map backdrop image: its file, the corners it spans (default 0,0 to 10000,10000), and
 * display flags.
 */
using System;

namespace PCSWMM
{
	[Serializable]
	public class TMapBackDrop
	{
		public TMapBackDrop()
		{
			this.LowerLeft = new Vertex(0.0, 0.0);
			this.UpperRight = new Vertex(10000.0, 10000.0);
		}

		public string Filename;

		public Vertex LowerLeft;

		public Vertex UpperRight;

		public bool Watermark;

		public bool Visible;
	}
}
