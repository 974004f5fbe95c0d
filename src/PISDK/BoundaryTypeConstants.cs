/*
 * Boundary choices embedded from a COM type library; TypeIdentifier matches them to the library
 * enum by scope and name.
 */
namespace PISDK
{
    [System.Runtime.InteropServices.TypeIdentifier("0ee075ce-8c31-11d1-bd73-0060b0290178", "PISDK.BoundaryTypeConstants")]
    public enum BoundaryTypeConstants
    {
        btInside = 0,
        btOutside = 1,
        btInterp = 2,
        btAuto = 3,
    }
}
