// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): the java.util classes the program uses
// with it.
namespace java.util
{
	/// <summary>A list as NetCDF-Java returns one.</summary>
	public interface List
	{
		int size();

		object get(int index);
	}

	internal class ArrayList : List
	{
		private readonly System.Collections.Generic.List<object> items = new System.Collections.Generic.List<object>();

		internal void Add(object item)
		{
			items.Add(item);
		}

		public int size()
		{
			return items.Count;
		}

		public object get(int index)
		{
			return items[index];
		}
	}

	/// <summary>The error log that NetCDF-Java's open calls take.</summary>
	public class Formatter
	{
	}
}
