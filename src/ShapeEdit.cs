/*
 * Saves one shape's vertex parts when it is constructed and keeps only its Uid, so every method
 * looks the shape up again in the layer. TransformShape runs the current vertices through a
 * polynomial transform. Apply or RestoreShape writes the saved parts back.
 */
using System.Collections.Generic;
using TatukGIS.NDK;

[System.Diagnostics.DebuggerDisplay("Uid = {Uid} ({Vertex.Length})")]
internal class ShapeEdit : EditOperation
{
	private TGIS_LayerVector layer;

	private long uid;

	private List<TGIS_Point>[] originalParts;

	private List<TGIS_Point>[] transformedParts;

	internal ShapeEdit(TGIS_Shape shape, TGIS_LayerVector vectorLayer)
	{
		layer = vectorLayer;
		uid = shape.Uid;
		originalParts = AppHelpers.GetShapeParts(shape);
	}

	internal void RestoreShape()
	{
		TGIS_Shape shape = layer.GetShape(uid).MakeEditable();
		AppHelpers.SetShapeParts(shape, originalParts);
		ShapeExtensions.HandleNewShape(shape);
	}

	public override bool Apply()
	{
		RestoreShape();
		layer.RecalcExtent();
		return true;
	}

	public override bool HasChanges()
	{
		if (originalParts != null)
		{
			// A saved shape with zero parts counts as having no changes.
			return originalParts.Length != 0;
		}
		return false;
	}

	internal void TransformShape(TGIS_TransformPolynomial transform)
	{
		TGIS_Shape shape = layer.GetShape(uid);
		if (shape == null)
		{
			return;
		}
		shape = shape.MakeEditable();
		// Parts are read from the current shape, not from originalParts, so calling this twice
		// applies the transform twice.
		transformedParts = AppHelpers.GetShapeParts(shape);
		for (int i = 0; i < transformedParts.Length; i++)
		{
			for (int j = 0; j < transformedParts[i].Count; j++)
			{
				transformedParts[i][j] = transform.Transform(transformedParts[i][j]);
			}
		}
		AppHelpers.SetShapeParts(shape, transformedParts);
		ShapeExtensions.HandleNewShape(shape);
	}
}
