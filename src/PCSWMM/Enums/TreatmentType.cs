/*
 * Treatment kinds numbered 0 to 8; Unknown is zero, so an unset value reads as Unknown.
 */
namespace PCSWMM.Enums
{
    public enum TreatmentType
    {
        Unknown,
        Global,
        SensorPerformance,
        SensorRange,
        LocalRange,
        MaintenanceDelay,
        VariationSpeed,
        MaterialRedundancy,
        MissingData,
    }
}
