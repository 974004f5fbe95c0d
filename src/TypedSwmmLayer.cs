/*
 * Base for the SWMM object layers. The object type picks the caption, path and name from
 * AppConstants.ObjectTypeNames. In InitializeFieldIndexes it also picks which slice of which field
 * catalog gets registered. Subclasses call the base first and then add their own indexes.
 */
using PCSWMM.Utility;
using TatukGIS.NDK;

internal class TypedSwmmLayer : PcswmmVectorLayer
{
	internal TypedSwmmLayer(FieldCatalog.FieldDefinition[] fields, int listIndex, int objectType) : base(fields, listIndex, objectType, null)
	{
		// Caption, Path and Name all receive the same type name.
		base.Caption = (base.Path = AppConstants.ObjectTypeNames[objectType]);
		base.Name = base.Caption;
	}

	protected override void InitializeFieldIndexes()
	{
		base.InitializeFieldIndexes();
		int objectType = GetObjectType();
		// Types 0 through 9 each register a fixed range of catalog indexes, and any other type
		// registers nothing beyond the base.
		switch (objectType)
		{
		case 0:
			RegisterSubcatchmentFields();
			break;
		case 1:
			RegisterJunctionFields();
			break;
		case 2:
			RegisterOutfallFields();
			break;
		case 3:
			RegisterDividerFields();
			break;
		case 4:
			RegisterStorageFields();
			break;
		case 5:
			RegisterConduitFields();
			break;
		case 6:
			RegisterPumpFields();
			break;
		case 7:
			RegisterOrificeFields();
			break;
		case 8:
			RegisterWeirFields();
			break;
		default:
			if (objectType == 9)
			{
				RegisterOutletFields();
			}
			break;
		}
	}

	protected override TGIS_Shape CreateShapeFor(PCSWMM.TObject item)
	{
		// Shapes are created by object type through the base helper.
		return base.CreateShapeByType(item);
	}

	private void RegisterSubcatchmentFields()
	{
		// Registers catalog entries 5 through 22 inclusive, 18 in all.
		for (int i = 5; i <= 22; i++)
		{
			RegisterFieldIndex(FieldCatalog.GetSubcatchmentFields(), i);
		}
	}

	private void RegisterJunctionFields()
	{
		for (int i = 7; i <= 11; i++)
		{
			RegisterFieldIndex(FieldCatalog.GetJunctionFields(), i);
		}
	}

	private void RegisterOutfallFields()
	{
		for (int i = 7; i <= 14; i++)
		{
			RegisterFieldIndex(FieldCatalog.OutfallFields(), i);
		}
	}

	private void RegisterStorageFields()
	{
		for (int i = 7; i <= 22; i++)
		{
			RegisterFieldIndex(FieldCatalog.GetStorageUnitFields(), i);
		}
	}

	private void RegisterDividerFields()
	{
		for (int i = 7; i <= 18; i++)
		{
			RegisterFieldIndex(FieldCatalog.GetDividerFields(), i);
		}
	}

	private void RegisterConduitFields()
	{
		// Registers entries 5 through 27 except 25, 22 in all.
		for (int i = 5; i < 28; i++)
		{
			if (i != 25)
			{
				RegisterFieldIndex(FieldCatalog.ConduitFields(), i);
			}
		}
	}

	private void RegisterPumpFields()
	{
		for (int i = 5; i <= 8; i++)
		{
			RegisterFieldIndex(FieldCatalog.PumpFields(), i);
		}
	}

	private void RegisterOrificeFields()
	{
		for (int i = 5; i <= 12; i++)
		{
			RegisterFieldIndex(FieldCatalog.OrificeFields(), i);
		}
	}

	private void RegisterWeirFields()
	{
		for (int i = 5; i <= 17; i++)
		{
			RegisterFieldIndex(FieldCatalog.WeirFields(), i);
		}
	}

	private void RegisterOutletFields()
	{
		for (int i = 5; i <= 10; i++)
		{
			RegisterFieldIndex(FieldCatalog.OutletFields(), i);
		}
	}
}
