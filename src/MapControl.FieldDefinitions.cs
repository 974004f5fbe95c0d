public partial class MapControl
{
	// The node result fields the map can show (the second of its three field sets).
	internal FieldCatalog.FieldDefinition[] MapFieldDefinitions => gclass38_8;
}
