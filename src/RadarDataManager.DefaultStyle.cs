public partial class RadarDataManager
{
    // The colour ramp a new style section starts from.
    internal LayerStyle DefaultStyle => this.RainfallStyle;
}
