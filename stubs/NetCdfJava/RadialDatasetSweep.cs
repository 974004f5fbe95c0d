// Part of the stand-in for NetCDF-Java (see NetcdfFile.cs): radial radar datasets, as a plain
// stand-in. None is ever opened (FeatureDatasetFactoryManager.open throws an IOException for a
// radial dataset), so there are no sweeps; these are the shapes the program's code is written
// against.
using ucar.nc2.ft;

namespace ucar.nc2.dt
{
	public abstract class RadialDatasetSweep : FeatureDataset
	{
		public abstract java.util.List getDataVariables();

		public abstract VariableSimpleIF getDataVariable(string shortName);

		public abstract void close();

		public interface RadialVariable
		{
			string getName();

			int getNumSweeps();

			Sweep getSweep(int sweepNumber);
		}

		public interface Sweep
		{
			Variable getsweepVar();

			int getRadialNumber();

			int getGateNumber();

			float getBeamWidth();

			float getGateSize();

			float getRangeToFirstGate();

			float getMeanElevation();

			float getElevation(int radial);

			float getAzimuth(int radial);

			float[] readData(int radial);
		}
	}
}
