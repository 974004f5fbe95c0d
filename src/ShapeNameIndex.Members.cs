using TatukGIS.NDK;
using System.Collections.Generic;

// Old numbered names still used by many callers; each forwards to the member declared in
// ShapeNameIndex.cs in the same declaration order.
internal partial struct ShapeNameIndex
{
	internal void method_6(bool bool_1 = false) => this.Reset(bool_1);
}
