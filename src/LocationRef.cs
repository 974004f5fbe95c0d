/// <summary>
/// Pairs a function index with a location index inside that function.
/// </summary>
public class LocationRef
{
    public int FnIndex;

    public int LocationIndex;

    public LocationRef(int fnIndex, int locationIndex)
    {
        FnIndex = fnIndex;
        LocationIndex = locationIndex;
    }
}
