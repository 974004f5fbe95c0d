/*
 * Exposes one washoff entry of a land use to scripts as properties over the entry's WashoffData
 * array, where slot 0 holds the function type and slots 1 to 4 hold numbers stored as text. Each
 * setter validates before it writes, so a rejected value throws without changing the array. After
 * a successful write, the setter calls Changed on the owning land use.
 */
namespace PCSWMM.Scripts
{
	public class PyWashoff
	{
		internal PyWashoff(PyLandUse landuse, TNonpointSource NPS)
		{
			this.landuse = landuse;
			this.NPS = NPS;
		}

		public string Pollutant
		{
			get
			{
				return this.NPS.ID;
			}
		}

		public string FunctionType
		{
			get
			{
				return this.NPS.WashoffData[0];
			}
			set
			{
				this.NPS.WashoffData[0] = PyValidate.CheckList(FormLanduse.WashoffFunctionNames, value, null);
				this.landuse.Changed();
			}
		}

		public object Coeff
		{
			get
			{
				return this.NPS.WashoffData[1];
			}
			set
			{
				this.setWashoff(1, value);
			}
		}

		public object Exp
		{
			get
			{
				return this.NPS.WashoffData[2];
			}
			set
			{
				this.setWashoff(2, value);
			}
		}

		public object CleaningEfficiency
		{
			get
			{
				return this.NPS.WashoffData[3];
			}
			set
			{
				this.setWashoff(3, value);
			}
		}

		public object BMPEfficiency
		{
			get
			{
				return this.NPS.WashoffData[4];
			}
			set
			{
				this.setWashoff(4, value);
			}
		}

		private void setWashoff(int attr_Index, object value)
		{
			this.NPS.WashoffData[attr_Index] = PyValidate.CheckNumber(value);
			this.landuse.Changed();
		}

		private PyLandUse landuse;

		private TNonpointSource NPS;
	}
}
