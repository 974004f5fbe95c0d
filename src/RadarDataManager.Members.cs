/// <summary>
/// Other names under which the program's files call members of the radar data manager.
/// </summary>
public partial class RadarDataManager
{
	internal bool method_8() => this.HasShapeFile();

	internal void method_5() => this.RequestProjectRefresh();

	internal void method_78() => this.RequestCancel();
}
