/*
 * Property grid that builds every requested tab as a PropertiesTab, whatever tabType is.
 */
using System;
using System.Windows.Forms.Design;

internal class PropertyTabGrid : ExtendedPropertyGrid
{
	protected override PropertyTab CreatePropertyTab(Type tabType)
	{
		return new PropertiesTab();
	}
}
