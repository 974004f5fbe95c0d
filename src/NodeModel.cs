/*
 * Holds an editable snapshot of one network node. The constructor takes the node's shape and reads
 * name, invert elevation, depth and rim elevation from its attribute fields, copying each of the
 * three numbers into an original field. The internal setters change only the working values and
 * raise IsDirty when the new value differs, so the originals keep the loaded state for comparison.
 * The node passed in is kept and returned by Node().
 */
using TatukGIS.NDK;

internal class NodeModel
{
	private string name;

	private double originalInvertElevation;

	private double invertElevation;

	/// <summary>
	/// Not loaded from the shape; filled only through SetDescription, which leaves isDirty
	/// unchanged.
	/// </summary>
	private string description;

	/// <summary>
	/// Set to true by any of the three value setters; nothing in this class clears it.
	/// </summary>
	private bool isDirty;

	private double originalDepth;

	private double depth;

	private double originalRimElevation;

	private double rimElevation;

	private PCSWMM.TNode node;

	[System.Runtime.CompilerServices.SpecialName]
	public string Name()
	{
		return this.name;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreName(string value)
	{
		this.name = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double OriginalInvertElevation2()
	{
		return this.originalInvertElevation;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreOriginalInvertElevation(double value)
	{
		this.originalInvertElevation = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public double InvertElevation2()
	{
		return this.invertElevation;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreInvertElevation(double value)
	{
		this.invertElevation = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	public string Description()
	{
		return this.description;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal void SetDescription(string value)
	{
		this.description = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal bool IsDirty2()
	{
		return this.isDirty;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreIsDirty(bool value)
	{
		this.isDirty = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double OriginalDepth2()
	{
		return this.originalDepth;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreOriginalDepth(double value)
	{
		this.originalDepth = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double Depth2()
	{
		return this.depth;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreDepth(double value)
	{
		this.depth = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double OriginalRimElevation2()
	{
		return this.originalRimElevation;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreOriginalRimElevation(double value)
	{
		this.originalRimElevation = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal double RimElevation2()
	{
		return this.rimElevation;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreRimElevation(double value)
	{
		this.rimElevation = value;
	}

	[System.Runtime.CompilerServices.SpecialName]
	internal PCSWMM.TNode Node()
	{
		return this.node;
	}

	[System.Runtime.CompilerServices.SpecialName]
	private void StoreNode(PCSWMM.TNode value)
	{
		this.node = value;
	}

	public NodeModel(PCSWMM.TNode node)
	{
		this.StoreNode(node);
		// The shape is fetched once and every loaded value comes from it; each original is copied
		// right after its working value, so the three pairs start equal.
		TGIS_Shape tGIS_Shape = node.GetShape();
		this.StoreName(ShapeExtensions.GetName(tGIS_Shape));
		this.StoreInvertElevation(AppHelpers.GetShapeFieldDouble(tGIS_Shape, "InvertElev"));
		this.StoreOriginalInvertElevation(this.InvertElevation2());
		this.StoreDepth(AppHelpers.GetShapeFieldDouble(tGIS_Shape, "Depth"));
		this.StoreOriginalDepth(this.Depth2());
		this.StoreRimElevation(AppHelpers.GetShapeFieldDouble(tGIS_Shape, "RimElev"));
		this.StoreOriginalRimElevation(this.RimElevation2());
	}

	/// <summary>
	/// Exact comparison as in the other setters: an equal value is ignored, and NaN always counts
	/// as a change. Invert elevation, depth and rim elevation are set independently, so changing
	/// one does not adjust the others.
	/// </summary>
	internal void SetInvertElevation(double value)
	{
		if (value != this.InvertElevation2())
		{
			this.StoreInvertElevation(value);
			this.StoreIsDirty(true);
		}
	}

	internal void SetDepth(double value)
	{
		if (value != this.Depth2())
		{
			this.StoreDepth(value);
			this.StoreIsDirty(true);
		}
	}

	internal void SetRimElevation(double value)
	{
		if (value != this.RimElevation2())
		{
			this.StoreRimElevation(value);
			this.StoreIsDirty(true);
		}
	}
}
