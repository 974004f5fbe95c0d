/*
 * Holds point cloud options as a value type, with a factory for starting values and a mapping from
 * the integer assignment code to the library's assignment enum.
 */
using TatukGIS.NDK;

public struct PointCloudSettings
{
    public int AssignmentCode;
    public double Density;
    public int Levels;
    public double Ratio;
    public int MaxPoints;
    public int MinPoints;
    public double Tolerance;
    public bool Enabled;
    public int Offset;

    /// <summary>
    /// AssignmentCode 5 has no case of its own, so these defaults make Assignment() return
    /// LidarPointCloudScanAngle. A zero-initialised struct instead has code 0, which maps to Lanes.
    /// </summary>
    public static PointCloudSettings Default()
    {
        return new PointCloudSettings
        {
            AssignmentCode = 5,
            Density = 2.0,
            Levels = 3,
            Ratio = 1.0,
            MinPoints = 4,
            MaxPoints = 4,
            Tolerance = 0.001,
            Enabled = false,
            Offset = 0
        };
    }

    internal TGIS_PointCloudAssignment Assignment()
    {
        // Codes 0 to 4 and 6 to 8 have their own enum values. Code 5, negatives and anything above
        // 8 all fall through to the scan angle value.
        switch (this.AssignmentCode)
        {
            case 0:
                return TGIS_PointCloudAssignment.Lanes;
            case 1:
                return TGIS_PointCloudAssignment.LidarPointCloudClassification;
            case 2:
                return TGIS_PointCloudAssignment.LidarPointCloudReturnNumber;
            case 3:
                return TGIS_PointCloudAssignment.LidarPointCloudPoints;
            case 4:
                return TGIS_PointCloudAssignment.IntensityPointCloudPoints;
            case 6:
                return TGIS_PointCloudAssignment.ElevationMinMaxZ;
            case 7:
                return TGIS_PointCloudAssignment.ElevationPercentZIntervals;
            case 8:
                return TGIS_PointCloudAssignment.ElevationMainZZtolerance;
        }
        return TGIS_PointCloudAssignment.LidarPointCloudScanAngle;
    }
}
