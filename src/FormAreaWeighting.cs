using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using TatukGIS.NDK;

/// <summary>
/// Area-weighting tool. So far only its helpers: the statistics over the values a target shape
/// collects from source shapes or grid cells (the aggregate kinds of FieldSpec and ShapeMetrics
/// are 0 sum, 1 maximum, 2 minimum, 3 most frequent value and 4 mean), the decimals of the
/// fields written, the table of class shares, the overlay that finds which source shapes cover
/// each target polygon and by what share, and the transfer of area-weighted field values.
/// </summary>
public partial class FormAreaWeighting
{
	/// <summary>Sum of the values.</summary>
	internal static float GetSum(List<float> values)
	{
		float sum = 0f;
		foreach (float value in values)
		{
			sum += value;
		}
		return sum;
	}

	/// <summary>Mean of the values (0 for none).</summary>
	internal static float GetMean(List<float> values)
	{
		return values.Count == 0 ? 0f : GetSum(values) / values.Count;
	}

	/// <summary>Smallest value (0 for none).</summary>
	internal static float GetMinimum(List<float> values)
	{
		if (values.Count == 0)
		{
			return 0f;
		}
		float min = values[0];
		foreach (float value in values)
		{
			if (value < min)
			{
				min = value;
			}
		}
		return min;
	}

	/// <summary>Largest value (0 for none).</summary>
	internal static float GetMaximum(List<float> values)
	{
		if (values.Count == 0)
		{
			return 0f;
		}
		float max = values[0];
		foreach (float value in values)
		{
			if (value > max)
			{
				max = value;
			}
		}
		return max;
	}

	/// <summary>Most frequent value; of equally frequent ones the first met (0 for none).</summary>
	internal static float GetMostFrequent(List<float> values)
	{
		Dictionary<float, int> counts = new Dictionary<float, int>();
		foreach (float value in values)
		{
			counts.TryGetValue(value, out int count);
			counts[value] = count + 1;
		}
		return values.Count == 0 ? 0f : GetMostCounted(counts, values[0]);
	}

	/// <summary>The value counted most often; defaultValue when there are no counts.</summary>
	internal static float GetMostCounted(Dictionary<float, int> counts, float defaultValue)
	{
		float result = defaultValue;
		int best = 0;
		foreach (KeyValuePair<float, int> item in counts)
		{
			if (item.Value > best)
			{
				best = item.Value;
				result = item.Key;
			}
		}
		return result;
	}

	/// <summary>Decimals of each field, in the order given.</summary>
	internal static int[] GetDecimalsOfFields(TGIS_LayerVector layer, List<string> fieldNames)
	{
		int[] decimals = new int[fieldNames.Count];
		for (int i = 0; i < decimals.Length; i++)
		{
			decimals[i] = GetDecimals(layer, fieldNames[i]);
		}
		return decimals;
	}

	/// <summary>Decimals a value of the field is rounded to.</summary>
	internal static int GetDecimals(TGIS_LayerVector layer, string fieldName)
	{
		return VectorLayerExtensions.GetFieldDecimals(layer, fieldName);
	}

	/// <summary>Name of the layer as the program shows it, for the log.</summary>
	internal static string GetLayerLabel(TGIS_LayerVector layer)
	{
		return AppContext.MainForm.GetLayerDisplayName(layer);
	}

	/// <summary>Table of class shares: a text column named after the layer for the shape label,
	/// then one number column per class, in the order of the classes.</summary>
	internal static DataTable CreateClassShareTable(Dictionary<string, float[]> classVectors, string layerLabel)
	{
		DataTable table = new DataTable();
		table.Columns.Add(layerLabel, typeof(string));
		foreach (string name in classVectors.Keys)
		{
			table.Columns.Add(name, typeof(double));
		}
		return table;
	}

	/// <summary>The polygons of the layer (all, or the selected ones) that have an area, each
	/// named by the layer's name field.</summary>
	internal static AreaBasedShape[] GetAreaShapes(TGIS_LayerVector layer, bool selectedOnly)
	{
		AppHelpers.TryGetNameField(layer, out string nameField);
		List<long> uids = selectedOnly ? AppHelpers.GetSelectedShapeIds(layer) : AppHelpers.GetAllShapeIds(layer);
		List<AreaBasedShape> shapes = new List<AreaBasedShape>();
		foreach (long uid in uids)
		{
			TGIS_Shape shape = layer.GetShape(uid);
			if (shape == null)
			{
				continue;
			}
			AreaBasedShape item = new AreaBasedShape(shape.MakeEditable(), nameField);
			if (item.IsValid())
			{
				shapes.Add(item);
			}
		}
		return shapes.ToArray();
	}

	/// <summary>
	/// Fills the parts of each target shape with the source shapes overlapping it and their shares;
	/// with normalize the shares are rescaled to sum to 1 over the covered part. Problems go to log.
	/// </summary>
	internal static void FindOverlappingSources(ShapeSplit[] shapes, TGIS_LayerVector sourceLayer, TGIS_LayerVector targetLayer, string nameField, bool normalize, StringBuilder log)
	{
		foreach (ShapeSplit item in shapes)
		{
			TGIS_Shape shape = targetLayer.GetShape(item.Uid);
			if (shape == null)
			{
				continue;
			}
			item.ValidateAgainstLayer(shape.MakeEditable(), sourceLayer, nameField, log);
			if (normalize)
			{
				item.Normalize();
			}
		}
	}

	/// <summary>
	/// Writes into each target shape the area-weighted value of each source field (over the parts
	/// found by FindOverlappingSources), rounded to the target field's decimals; with normalize the weights are
	/// taken over the covered part only. The log lists each shape and field (labelled by labels)
	/// with the old and new value; count is the number of shapes written.
	/// </summary>
	internal static void TransferWeightedValues(ShapeSplit[] shapes, TGIS_LayerVector sourceLayer, TGIS_LayerVector targetLayer, List<string> sourceFields, List<string> targetFields, List<string> labels, string nameField, bool normalize, StringBuilder log, out int count)
	{
		count = 0;
		string layerLabel = GetLayerLabel(targetLayer);
		int[] decimals = GetDecimalsOfFields(targetLayer, targetFields);
		foreach (ShapeSplit item in shapes)
		{
			TGIS_Shape shape = targetLayer.GetShape(item.Uid);
			if (shape == null || item.Parts.Count == 0)
			{
				continue;
			}
			shape = shape.MakeEditable();
			double covered = 0.0;
			foreach (AreaPart part in item.Parts)
			{
				covered += part.Share;
			}
			double scale = normalize && covered > 0.0 ? 1.0 / covered : 1.0;
			count++;
			log.Append(string.Format("\r\n\r\n{0}: \t{1}", layerLabel, AppHelpers.GetShapeLabel(shape, nameField)));
			for (int i = 0; i < sourceFields.Count; i++)
			{
				double value = Math.Round(item.WeightedFieldSum(sourceFields[i]) * scale, decimals[i]);
				log.Append("\r\n      " + AppHelpers.PadWithSpaces(16, labels[i]) + "\t" + AppHelpers.PadWithSpaces(12, AppHelpers.GetShapeFieldString(shape, targetFields[i])) + "\t" + value);
				shape.SetField(targetFields[i], value);
			}
		}
	}
}
