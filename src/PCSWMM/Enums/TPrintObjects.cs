namespace PCSWMM.Enums
{
    /// <summary>
    /// Print object kinds, as indexes of TPrintObject.Categories (the property-grid category of
    /// each kind; the layout toolbar lists the kinds in the same order).
    /// </summary>
    public enum TPrintObjects
    {
        pt_Scale = 6,
        pt_Image = 10
    }
}
