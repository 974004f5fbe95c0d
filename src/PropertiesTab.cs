/*
 * Adds a property-grid tab named "Properties" that lists only the component properties marked both
 * Browsable(false) and PropertyFilter(true). It ignores the filter attributes the grid passes in.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms.Design;

public class PropertiesTab : PropertyTab
{
    public PropertiesTab()
    {
    }

    public override PropertyDescriptorCollection GetProperties(object component, Attribute[] attrs)
    {
        // A property is kept only if it matches both attributes, which selects exactly the
        // hidden-but-flagged properties.
        return TypeDescriptor.GetProperties(component, new Attribute[]
        {
            new BrowsableAttribute(false),
            new PropertyFilterAttribute(true)
        });
    }

    public override PropertyDescriptorCollection GetProperties(object component)
    {
        return this.GetProperties(component, null);
    }

    public override string TabName => "Properties";

    /// <summary>
    /// A new blank 16 by 16 image is returned on every access.
    /// </summary>
    public override Bitmap Bitmap => new Bitmap(16, 16);
}
