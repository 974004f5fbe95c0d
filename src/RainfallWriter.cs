/*
 * Writes per-cell values into the "Rainfall" field of every shape in a vector layer. Apply first
 * looks up, through reflection on the first shape's private mappedFields list, the entry whose
 * FField equals the layer's Rainfall field index, and caches the list field, its position and the
 * entry's FValue field. When that works and canRunParallel agrees, the values are written straight
 * into those entries in parallel. Otherwise the shapes are made editable and written one at a time
 * with progress counting. The shared Instance holds this cached state, so each Apply call
 * overwrites it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using TatukGIS.NDK;

internal class RainfallWriter
{
	internal static RainfallWriter Instance = new RainfallWriter();

	/// <summary>
	/// FieldInfo for TGIS_Shape's mappedFields, read from each shape in turn.
	/// </summary>
	private FieldInfo mappedFieldsField;

	/// <summary>
	/// FieldInfo for the FValue field of the Rainfall entry.
	/// </summary>
	private FieldInfo valueField;

	/// <summary>
	/// Position of the Rainfall entry within mappedFields; the first shape's layout is assumed for
	/// every shape.
	/// </summary>
	private int fieldIndex;

	private bool useReflection;

	internal bool GetUseReflection()
	{
		return useReflection;
	}

	private void SetUseReflection(bool value)
	{
		useReflection = value;
	}

	/// <summary>
	/// Reflection starts off and turns on only when FValue is found; any exception, including one
	/// from a layer with no items, leaves it off.
	/// </summary>
	private void ResolveRainfallField(TGIS_LayerVector layer)
	{
		BindingFlags bindingAttr = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
		Type type = typeof(TGIS_Shape);
		valueField = null;
		fieldIndex = -1;
		mappedFieldsField = null;
		SetUseReflection(false);
		try
		{
			mappedFieldsField = type.GetField("mappedFields", bindingAttr);
			TGIS_Shape tGIS_Shape = layer.Items[0];
			if (mappedFieldsField.GetValue(tGIS_Shape) is List<object> list)
			{
				int rainfallField = layer.FindFieldInternal("Rainfall");
				for (int i = 0; i < list.Count; i++)
				{
					object obj = list[i];
					type = obj.GetType();
					// The entry's FField is compared with the layer's internal index for
					// "Rainfall".
					if (Convert.ToInt32(AppHelpers.GetPrivateFieldValue(obj, "FField", type)) == rainfallField)
					{
						valueField = type.GetField("FValue", bindingAttr);
						fieldIndex = i;
						SetUseReflection(valueField != null);
						break;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
			valueField = null;
		}
	}

	/// <summary>
	/// Out-of-range cell indexes from selector are skipped on both paths.
	/// </summary>
	internal void Apply(TGIS_LayerVector layer, float[] values, Func<TGIS_Shape, int> selector, Func<bool> canRunParallel, ProgressCounter progress)
	{
		ResolveRainfallField(layer);
		if (GetUseReflection() && canRunParallel())
		{
			ApplyParallel(layer, values, selector);
		}
		else
		{
			ApplySequential(layer, values, selector, progress);
		}
	}

	/// <summary>
	/// Writes FValue directly without MakeEditable and does not update progress.
	/// </summary>
	private void ApplyParallel(TGIS_LayerVector layer, float[] values, Func<TGIS_Shape, int> selector)
	{
		Parallel.For(0, layer.Items.Count, delegate(int index)
		{
			TGIS_Shape tGIS_Shape = layer.Items[index];
			int num = selector(tGIS_Shape);
			if (num < 0 || num >= values.Length)
			{
				return;
			}
			object obj = mappedFieldsField.GetValue(tGIS_Shape);
			if (obj is List<object> list)
			{
				obj = list[fieldIndex];
				valueField.SetValue(obj, values[num]);
			}
		});
	}

	/// <summary>
	/// Each shape is made editable first, and the editable copy returned by MakeEditable is the one
	/// written to.
	/// </summary>
	private void ApplySequential(TGIS_LayerVector layer, float[] values, Func<TGIS_Shape, int> selector, ProgressCounter progress)
	{
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tGIS_Shape = layer.GetShape(list[i]);
			// Progress is incremented only for shapes that received a value.
			tGIS_Shape = tGIS_Shape.MakeEditable();
			int num = selector(tGIS_Shape);
			if (num >= 0 && num < values.Length)
			{
				if (GetUseReflection())
				{
					SetFieldValue(tGIS_Shape, values[num]);
				}
				else
				{
					tGIS_Shape.SetField("Rainfall", values[num]);
				}
				progress.Increment(0);
			}
		}
	}

	/// <summary>
	/// A failure turns reflection off, so the remaining shapes in ApplySequential fall back to
	/// SetField.
	/// </summary>
	private void SetFieldValue(TGIS_Shape shape, float value)
	{
		try
		{
			object obj = mappedFieldsField.GetValue(shape);
			if (obj is List<object> list)
			{
				obj = list[fieldIndex];
				valueField.SetValue(obj, value);
			}
		}
		catch
		{
			valueField = null;
			SetUseReflection(false);
		}
	}
}
