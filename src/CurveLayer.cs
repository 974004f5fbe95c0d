/*
 * Builds a point layer for one model object group picked by a list index, and names it after that
 * group. When field indexes are set up, the base indexes are registered first and the list index
 * then selects which group's column list to register. When fields are added, result node columns
 * come first and the type-specific field specs after them. LinkLayer derives from this class and
 * swaps in arc shapes and link columns.
 */
using PCSWMM;

internal class CurveLayer : PcswmmVectorLayer
{
	internal CurveLayer(FieldCatalog.FieldDefinition[] fieldDefinitions, int listIndex)
		: base(fieldDefinitions, listIndex, listIndex)
	{
		base.Name = (base.Caption = (base.Path = ModelConstants.ObjectGroupNames[listIndex]));
		base.SupportedShapes = TatukGIS.NDK.TGIS_ShapeType.Point;
		base.DefaultShapeType = TatukGIS.NDK.TGIS_ShapeType.Point;
	}

	protected override void InitializeFieldIndexes()
	{
		base.InitializeFieldIndexes();
		// Indexes 0 to 5 each select one column list; any other index registers nothing beyond the
		// base indexes.
		switch (GetListIndex())
		{
		case 0:
			RegisterJunctionFields();
			break;
		case 1:
			RegisterReservoirFields();
			break;
		case 2:
			RegisterTankFields();
			break;
		case 3:
			RegisterPipeFields();
			break;
		case 4:
			RegisterPumpFields();
			break;
		case 5:
			RegisterValveFields();
			break;
		}
	}

	protected override void AddSpecificFields()
	{
		AddFieldDefinitions(PcswmmResultUpdater.GetNodeColumns());
		FieldCatalog.FieldDefinition[] fieldSpecs = LayerFieldWriter.SelectFieldSpecs(GetObjectType());
		AddFieldDefinitions(fieldSpecs);
	}

	protected override TatukGIS.NDK.TGIS_Shape CreateShapeFor(TObject obj)
	{
		return CreateShape(obj);
	}

	private void RegisterJunctionFields()
	{
		// Registration starts at column 5 and the upper bound is inclusive, so this loop registers
		// nine junction columns (5 through 13).
		for (int i = 5; i <= 13; i++)
		{
			RegisterFieldIndex(ModelConstants.JunctionColumnList(), i);
		}
	}

	private void RegisterReservoirFields()
	{
		for (int i = 5; i <= 10; i++)
		{
			RegisterFieldIndex(ModelConstants.ReservoirColumnList(), i);
		}
	}

	private void RegisterTankFields()
	{
		for (int i = 5; i <= 19; i++)
		{
			RegisterFieldIndex(ModelConstants.TankColumnList(), i);
		}
	}

	private void RegisterPipeFields()
	{
		for (int i = 5; i <= 13; i++)
		{
			RegisterFieldIndex(ModelConstants.PipeColumnList(), i);
		}
	}

	private void RegisterPumpFields()
	{
		for (int i = 5; i <= 14; i++)
		{
			RegisterFieldIndex(ModelConstants.PumpColumnList(), i);
		}
	}

	private void RegisterValveFields()
	{
		for (int i = 5; i <= 12; i++)
		{
			RegisterFieldIndex(ModelConstants.ValveColumnList(), i);
		}
	}
}
