internal partial struct ShapeNameIndex
{
	/// <summary>
	/// Returns whatever the struct's Count method reports.
	/// </summary>
	internal int GetCount() => this.Count();
}
