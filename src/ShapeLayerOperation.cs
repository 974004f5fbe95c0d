/*
 * Base for steps that pick shapes from a GIS vector layer by a test on one field, list them in the
 * report and later reset that field. SelectShapes picks the layer by engine type, tests every
 * shape, records the matches in items, registers the step and writes the report. Undo revisits
 * each recorded shape, calls the overridable UpdateShape and reapplies the layer's expression
 * fields. Execute is empty here, so subclasses must call SelectShapes.
 */
using System;
using System.Collections.Generic;
using PCSWMM;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

internal class ShapeLayerOperation : UpgradeStep
{
	internal TGIS_LayerVector layer;

	internal int layerIndex;

	internal string fieldName;

	internal string label;

	internal List<ObjectReference> items;

	/// <summary>
	/// The value that UpdateShape writes into fieldName; a subclass may set it in its constructor.
	/// </summary>
	internal object defaultValue;

	/// <summary>
	/// Candidate values for the Option5 test; they must be set before SelectShapes runs with that
	/// kind, because they are passed to the matcher and joined into the label.
	/// </summary>
	internal string[] tokens;

	internal ShapeLayerOperation(ReportBuilder report) : base(report)
	{
		items = new List<ObjectReference>();
	}

	internal virtual void WriteReport()
	{
		if (Project() == null)
		{
			return;
		}
		// Matches AppendReport except that the format comes from Footer() here instead of
		// Header().
		string elementHeader = GetObjectLabel() + AppConstants.ColonSeparator() + string.Format(Project().Footer(), label, Project().Title());
		Project().WriteTable(elementHeader, items);
	}

	internal void AppendReport()
	{
		if (Project() == null)
		{
			return;
		}
		string elementHeader = GetObjectLabel() + AppConstants.ColonSeparator() + string.Format(Project().Header(), label, Project().Title());
		Project().WriteTable(elementHeader, items);
	}

	private string GetObjectLabel()
	{
		if (AppContext.MainForm.IsEpanetEngine())
		{
			return ModelConstants.InletLabelList()[layerIndex];
		}
		return AppConstants.DisplayLabels()[layerIndex];
	}

	internal void SelectShapes(int objectIndex, string field, KindOfItem kind, string expectedValue = null)
	{
		FormMain formMain = AppContext.MainForm;
		if (formMain.IsEpanetEngine())
		{
			layer = (TGIS_LayerVector)formMain.GisViewer.Get(ModelConstants.ObjectGroupNames[objectIndex]);
		}
		else
		{
			layer = (TGIS_LayerVector)formMain.GisViewer.Get(AppConstants.ObjectTypeNames[objectIndex]);
		}
		List<long> list = AppHelpers.GetAllShapeIds(layer);
		layerIndex = objectIndex;
		fieldName = field;
		for (int i = 0; i < list.Count; i++)
		{
			TGIS_Shape tGIS_Shape = layer.GetShape(list[i]).MakeEditable();
			string text = AppHelpers.GetShapeFieldString(tGIS_Shape, field);
			bool flag = false;
			// Option1 keeps only values above zero, so a field that parses to 0 is dropped;
			// Option2 keeps any value except -99.
			switch (kind)
			{
			case KindOfItem.Option0:
				if (!string.IsNullOrEmpty(text))
				{
					flag = true;
				}
				break;
			case KindOfItem.Option1:
				if (AppHelpers.ParseDoubleOrZero(text) > 0.0)
				{
					flag = true;
				}
				break;
			case KindOfItem.Option2:
				if (AppHelpers.ParseDoubleOrZero(text) != -99.0)
				{
					flag = true;
				}
				break;
			case KindOfItem.Option3:
				if (text.EndsWith("HEAD", StringComparison.InvariantCultureIgnoreCase))
				{
					flag = true;
				}
				break;
			case KindOfItem.Option4:
				if (MatchesValue(text, expectedValue))
				{
					flag = true;
				}
				break;
			case KindOfItem.Option5:
				if (AppHelpers.IndexOfTrimmedMatch(text, tokens) >= 0)
				{
					flag = true;
				}
				break;
			}
			if (flag)
			{
				string name = AppHelpers.GetShapeFieldString(tGIS_Shape, "Name");
				// For Option5 the matched value is added to the name, so a shape named C1 with
				// value ABC is listed as "C1 (ABC)".
				if (kind == KindOfItem.Option5)
				{
					name = name + " (" + text + ")";
				}
				items.Add(new ObjectReference(name, tGIS_Shape.Uid));
			}
		}
		// With no matches the step is neither registered nor reported.
		if (items.Count <= 0)
		{
			return;
		}
		Project()?.AddItem(this);
		if (kind == KindOfItem.Option5)
		{
			// The tokens are added to the label, so tokens A and B give "label (A, B)".
			label = label + " (" + string.Join(", ", tokens) + ")";
			AppendReport();
		}
		else
		{
			WriteReport();
		}
	}

	internal virtual bool MatchesValue(string value, string expectedValue)
	{
		return AppHelpers.EqualsIgnoreCaseTrimmed(value, expectedValue);
	}

	internal override void Execute()
	{
	}

	internal override void Undo()
	{
		// Does nothing unless SelectShapes found a layer, recorded matches and set a field name.
		if (layer == null || items.Count == 0 || string.IsNullOrEmpty(fieldName))
		{
			return;
		}
		List<global::PCSWMM.LyrProp.TField> list = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
		for (int i = 0; i < items.Count; i++)
		{
			TGIS_Shape tGIS_Shape = layer.GetShape(items[i].index).MakeEditable();
			UpdateShape(tGIS_Shape);
			ShapeExtensions.ApplyExpressionFields(tGIS_Shape, list);
		}
	}

	internal virtual void UpdateShape(TGIS_Shape shape)
	{
		shape.SetField(fieldName, defaultValue);
	}
}
