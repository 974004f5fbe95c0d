/*
 * Selects the shapes in layer 5 whose field from definition 26 is not empty, and also reports the
 * entry count of project list 35. Undo turns each selected shape's street into a transect, resets
 * the field, then empties list 35.
 */
using PCSWMM;
using TatukGIS.NDK;

internal class StreetTransectImport : ShapeLayerOperation
{
	internal StreetTransectImport(ReportBuilder report) : base(report)
	{
		// The base UpdateShape writes this empty string into the selected field.
		defaultValue = "";
	}

	internal override void Execute()
	{
		if (!(Project().LeftMargin() < 52002.0) || !(Project().TopMargin() >= 52002.0))
		{
			return;
		}
		FieldCatalog.FieldDefinition definition = FieldCatalog.GetFieldDefinitions()[26];
		label = definition.Caption;
		SelectShapes(5, definition.GetFieldName(), KindOfItem.Option0);
		int num = Project().Project().Lists[35].Count;
		if (num > 0)
		{
			string elementHeader = string.Format(Localizer2.GetLocalizedString("10772"), Project().Title(), num) + "\r\n";
			Project().WriteTable(elementHeader, null);
			if (!Project().Contains(this))
			{
				Project().AddItem(this);
			}
		}
	}

	/// <summary>
	/// Always uses the Header() format.
	/// </summary>
	internal override void WriteReport()
	{
		AppendReport();
	}

	internal override void Undo()
	{
		base.Undo();
		Project().Project().Lists[35].Clear();
	}

	internal override void UpdateShape(TGIS_Shape shape)
	{
		string conduitShapeField = AppHelpers.GetShapeFieldString(shape, "STREET");
		TStreet tStreet = Project().Project().FindStreet(conduitShapeField);
		if (tStreet != null)
		{
			TTransect tTransect = tStreet.ToTransect();
			// If the ID is already taken, GetUniqueId supplies a new one, so the Add below does
			// not clash with an existing transect in list 24.
			if (Project().Project().Lists[24].ContainsKey(conduitShapeField))
			{
				conduitShapeField = Project().Project().GetUniqueId(24, conduitShapeField);
			}
			tTransect.ID = conduitShapeField;
			Project().Project().Lists[24].Add(conduitShapeField, tTransect);
			shape.SetField("Transect", conduitShapeField);
		}
		// XSection is set to IRREGULAR even when no street was found; the base call then empties
		// the selected field.
		shape.SetField("XSection", "IRREGULAR");
		base.UpdateShape(shape);
	}
}
