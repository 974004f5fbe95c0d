/*
 * Adds a Refresh overload whose argument is ignored; it only calls RefreshShownValues.
 */
namespace PCSWMM
{
    public partial class AttributesControl
    {
        internal void Refresh(object unused) => this.RefreshShownValues();
    }
}
