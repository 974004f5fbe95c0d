/*
 * Supplies the TProject, EPANET project, FileRegistry context and report items by name.
 */
using PCSWMM;

public interface IProjectProvider
{
	TProject GetProject();

	PCSWMM.EPANET.TProject2 GetEpanetProject();

	FileRegistry GetContext();

	void SetContext(FileRegistry registry);

	ReportItem FindItem(string name);
}
