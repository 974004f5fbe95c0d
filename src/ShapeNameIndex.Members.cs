using TatukGIS.NDK;
using System.Collections.Generic;

// Old numbered names still used by many callers; each forwards to the member declared in
// ShapeNameIndex.cs in the same declaration order.
internal partial struct ShapeNameIndex
{
	internal int method_0() => this.Count();

	internal Dictionary<string, NamedShapeRef> method_1() => this.EnsureEntries();

	internal void method_5(TGIS_LayerVector tgis_LayerVector_1) => this.ReportUnnamedShapes(tgis_LayerVector_1);

	internal void method_6(bool bool_1 = false) => this.Reset(bool_1);

	internal void method_7(TGIS_Shape tgis_Shape_0, string string_0) => this.Register(tgis_Shape_0, string_0);

	internal void method_8(string string_0, string string_1) => this.Rename(string_0, string_1);

	internal void method_9(string string_0) => this.Unregister(string_0);

	internal long method_10(string string_0) => this.DeleteByName(string_0);

	internal TGIS_Shape method_12(string string_0) => this.GetEditableShape(string_0);

	internal bool method_13(string string_0) => this.Contains(string_0);
}
