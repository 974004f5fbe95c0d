/// <summary>A form that reports its name (FormTemplate implements it explicitly).</summary>
public interface INamedForm
{
	string Name { get; }
}
