/// <summary>
/// Read-only record of one lookup choice, fixed by the constructor; only Tag can change afterwards.
/// The constructor takes code, unit and description before name, unlike the field order. ToString
/// returns Name, so list controls show items by name.
/// </summary>
internal class LookupItem
{
    private readonly int id;
    private readonly string name;
    private readonly string code;
    private readonly string description;
    private readonly string unit;
    private readonly bool isDefault;
    public string Tag;

    public int Id => this.id;

    public string Name => this.name;

    public string Code => this.code;

    public string Description => this.description;

    public string Unit => this.unit;

    public bool IsDefault => this.isDefault;

    public LookupItem(int id, string code, string unit, string description, string name, bool isDefault = false)
    {
        this.id = id;
        this.name = name;
        this.code = code;
        this.description = description;
        this.unit = unit;
        this.isDefault = isDefault;
    }

    public override string ToString() => this.Name;
}
