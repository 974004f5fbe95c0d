// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): the data read from a variable, held in
// memory in row-major order.
using System;

namespace ucar.ma2
{
	public class Array
	{
		private readonly int[] shape;
		private readonly double[] numbers;
		private readonly object[] objects;

		internal Array(int[] shape, double[] numbers)
		{
			this.shape = shape;
			this.numbers = numbers;
		}

		internal Array(int[] shape, object[] objects)
		{
			this.shape = shape;
			this.objects = objects;
		}

		public long getSize()
		{
			return numbers != null ? numbers.Length : objects.Length;
		}

		public int[] getShape()
		{
			return (int[])shape.Clone();
		}

		public Index getIndex()
		{
			return new Index(shape);
		}

		public double getDouble(int element)
		{
			return numbers != null ? numbers[element] : Convert.ToDouble(objects[element]);
		}

		public float getFloat(int element)
		{
			return (float)getDouble(element);
		}

		/// <summary>The element at the index: a double for numbers, a string for text.</summary>
		public object getObject(Index index)
		{
			int element = index.Element;
			return numbers != null ? (object)numbers[element] : objects[element];
		}
	}

	/// <summary>A position in an array; set(i) moves along the first dimension.</summary>
	public class Index
	{
		private readonly int[] stride;
		private readonly int[] current;

		internal Index(int[] shape)
		{
			stride = new int[shape.Length];
			current = new int[shape.Length];
			int product = 1;
			for (int i = shape.Length - 1; i >= 0; i--)
			{
				stride[i] = product;
				product *= shape[i];
			}
		}

		internal int Element
		{
			get
			{
				int element = 0;
				for (int i = 0; i < current.Length; i++)
				{
					element += current[i] * stride[i];
				}
				return element;
			}
		}

		public Index set(int index0)
		{
			current[0] = index0;
			return this;
		}
	}
}
