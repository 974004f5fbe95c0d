/*
 * Pairs a treatment type with two segment sets, Primary and Secondary, each created empty;
 * ToString reports only the treatment type.
 */
using PCSWMM.Enums;

class TreatmentPlan
{
    internal TreatmentType TreatmentType;
    internal SegmentSet Primary;
    internal SegmentSet Secondary;
    internal TreatmentPlan(TreatmentType t)
    {
        TreatmentType = t;
        Primary = new SegmentSet();
        Secondary = new SegmentSet();
    }

    public override string ToString()
    {
        return TreatmentType.ToString();
    }
}
