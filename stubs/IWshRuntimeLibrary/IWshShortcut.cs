// Stand-in for the Windows Script Host object library (IWshRuntimeLibrary): shortcuts are a Windows
// shell feature. The program makes its shell object from a class ID at run time, which fails here
// (Marshal.GetTypeFromCLSID throws PlatformNotSupportedException under Mono), so its own catch shows
// the could-not-create message and no shortcut is written. Only what the program calls.
namespace IWshRuntimeLibrary
{
	public interface IWshShortcut
	{
		string TargetPath { get; set; }

		string Arguments { get; set; }

		string WorkingDirectory { get; set; }

		void Save();
	}
}
