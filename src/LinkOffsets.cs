/*
 * Holds a link's measurements and flags and works out its two end offsets. LoadOffsets reads each
 * offset from the link's data fields 7 and 8, or from a project node value when the field is "*",
 * then copies both into the private values the getters return.
 */
using System;
using PCSWMM;

public class LinkOffsets
{
	public double GetInletOffset()
	{
		return this.inletOffset;
	}

	private void SetInletOffset(double value)
	{
		this.inletOffset = value;
	}

	public double GetOutletOffset()
	{
		return this.outletOffset;
	}

	private void SetOutletOffset(double value)
	{
		this.outletOffset = value;
	}

	internal void LoadOffsets(bool explicitOnly, TLink link, TProject project)
	{
		// If explicitOnly is true, a "*" field leaves the current offset unchanged.
		if (!explicitOnly && link.Data[7] == "*")
		{
			this.UpstreamOffset = project.GetNodeValue(link.Node1);
		}
		else if (link.Data[7] != "*")
		{
			this.UpstreamOffset = Convert.ToDouble(link.Data[7]);
		}
		if (!explicitOnly && link.Data[8] == "*")
		{
			this.DownstreamOffset = project.GetNodeValue(link.Node2);
		}
		else if (link.Data[8] != "*")
		{
			this.DownstreamOffset = Convert.ToDouble(link.Data[8]);
		}
		// Both copies run after both branches, so the getters return the final offsets.
		this.SetInletOffset(this.UpstreamOffset);
		this.SetOutletOffset(this.DownstreamOffset);
	}

	public string Comment;

	public double Length;

	public double Roughness;

	public double Diameter;

	public double Slope;

	public bool IsEnabled;

	public double UpstreamOffset;

	public double DownstreamOffset;

	private double inletOffset;

	private double outletOffset;

	public double Width;

	public double Height;

	public double MinFlow;

	public double MaxFlow;

	public double Velocity;

	public bool IsLocked;
}
