/*
 * Reports the vertex count of the most recently read shape as its value at every position.
 */
using TatukGIS.NDK;

internal class VertexCountField : FieldBase
{
	internal const string VertexCountName = "NumVertices";

	private int vertexCount;

	internal static FunctionDescriptor CreateDescriptor()
	{
		return new FunctionDescriptor(VertexCountName, FormReplace.DoubleTypeName(), Localizer2.GetLocalizedString("9603"));
	}

	internal VertexCountField() : base()
	{
		vertexCount = 0;
	}

	internal override bool ReadShape(TGIS_Shape shape, out string message)
	{
		base.ReadShape(shape, out message);
		// A null shape leaves the previous count in place.
		if (shape != null)
		{
			vertexCount = shape.GetNumPoints();
		}
		return true;
	}

	internal override double GetValueAt(int position)
	{
		return vertexCount;
	}
}
