using PCSWMM;

/// <summary>
/// Merges a river geometry file into the open project as the input-file merge does with another
/// input file: HecRasImporter reads the reaches and cross-sections and lays the reaches out as
/// chains of junctions and conduits; they come in as junctions, outfalls, conduits with irregular
/// sections and transects, for the items ticked in the import window.
/// </summary>
class HecRasMerger : ProjectMerger
{
	internal HecRasMerger(FormImport form)
		: base(form)
	{
	}

	internal static string GeometryFilter()
	{
		return "HEC-RAS geometry files (*.g??)|*.g??|All files (*.*)|*.*";
	}

	protected override void LoadTargetProject()
	{
		HecRasImporter importer = new HecRasImporter(mainForm, false, false);
		if (!importer.ImportFile(filePath))
		{
			return;
		}
		importer.ConvertReaches(true);
		TProject project = new TProject();
		project.Options.Data[0] = targetProject.Options.Data[0];
		project.Options.Data[27] = targetProject.Options.Data[27];
		project.UpdateUnitSystem();
		foreach (HecRasImporter.Junction junction in importer.ExportedJunctions)
		{
			if (!project.Lists[4].ContainsKey(junction.junctionName))
			{
				project.AddNode(junction.CreateNode(project.DefProp[4].Data));
			}
		}
		// The reaches' downstream ends, which no junction of the file joins, are the outfalls.
		foreach (HecRasImporter.Junction junction in importer.OrphanJunctions)
		{
			if (!project.Lists[4].ContainsKey(junction.junctionName) && !project.Lists[5].ContainsKey(junction.junctionName))
			{
				TNode outfall = new TNode(5);
				AppHelpers.CopyStringArray(project.DefProp[5].Data, outfall.Data);
				outfall.ID = junction.junctionName;
				outfall.X = junction.X;
				outfall.Y = junction.Y;
				outfall.Data[3] = junction.comment;
				outfall.Data[7] = junction.InvertElevation.ToString();
				project.AddNode(outfall);
			}
		}
		foreach (HecRasImporter.Conduit conduit in importer.Conduits)
		{
			if (project.Lists[8].ContainsKey(conduit.conduitName))
			{
				continue;
			}
			TLink link = new TLink(8);
			AppHelpers.CopyStringArray(project.DefProp[8].Data, link.Data);
			link.ID = conduit.conduitName;
			link.Node1 = conduit.FromNode;
			link.Node2 = conduit.ToNode;
			link.Data[3] = conduit.comment;
			link.Data[5] = conduit.Length.ToString();
			importer.SetLinkOffsets(link, conduit, 0.0, false);
			link.Data[16] = FormXsect.GetShapeName(5);
			link.Data[17] = conduit.transect.InvertRange.ToString();
			link.Data[22] = conduit.transect.transectName;
			project.AddLink(link);
		}
		foreach (HecRasImporter.Transect section in importer.Transects)
		{
			TTransect transect = new TTransect();
			transect.ID = section.transectName;
			transect.Comment = section.description ?? string.Empty;
			transect.Xdata.AddRange(section.Stations);
			transect.Ydata.AddRange(section.Elevations);
			transect.Data[3] = section.LeftBankStation.ToString();
			transect.Data[4] = section.RightBankStation.ToString();
			transect.Data[5] = transect.Data[6] = transect.Data[7] = "0";
			transect.Data[0] = section.LeftFlowLength.ToString();
			transect.Data[1] = section.FarRightFlowLength.ToString();
			transect.Data[2] = section.RightFlowLength.ToString();
			project.Lists[transect.ObjType].Add(transect.ID, transect);
		}
		sourceProject = project;
	}
}
