using System.Runtime.InteropServices;

/// <summary>
/// The Windows shell's taskbar list object (CLSID_TaskbarList), created through COM and used
/// through IWindowHandler for the taskbar progress of a run. Where there is no such COM class
/// (Mono), creating it throws, and ServiceLocator then hands out no handler.
/// </summary>
[ComImport]
[Guid("56FDF344-FD6D-11d0-958A-006097C9A090")]
[ClassInterface(ClassInterfaceType.None)]
internal class DefaultInitializer
{
}
