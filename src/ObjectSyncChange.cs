/*
 * Keeps the project's object list for this section in step with the base ObjectImporter. Each
 * added or updated TObject is stored by ID in project.Lists[SectionIndex] before the base call
 * runs. Other items go straight to the base.
 */
using System.Collections.Generic;

class ObjectSyncChange : ObjectImporter
{
	internal ObjectSyncChange(int kind, string name, ProjectMerger merger)
		: base(kind, name, merger)
	{
	}

	protected override TatukGIS.NDK.TGIS_Shape AddObject(IIdentified item)
	{
	    if (item is PCSWMM.TObject tObject)
	    {
	        project.Lists[SectionIndex].Add(tObject.ID, tObject);
	    }

	    return base.AddObject(item);
	}

	protected override TatukGIS.NDK.TGIS_Shape UpdateObject(IIdentified item)
    {
        if (item is PCSWMM.TObject tObject)
        {
            // Removing first lets the re-add replace an existing entry with the same ID.
            if (project.Lists[SectionIndex].ContainsKey(tObject.ID))
            {
                project.Lists[SectionIndex].Remove(tObject.ID);
            }
            project.Lists[SectionIndex].Add(tObject.ID, tObject);
        }
        return base.UpdateObject(item);
	}
}
