/*
 * Converts one input file to a shapefile. It picks a reader for the CopyMode, branches on the code
 * returned by the reader's ReadCount, and for supported codes loads a RadarImporter into an
 * OutputTarget before exporting to the output path. The main-form progress bar, when present, is
 * closed only on the normal return.
 */
using System;
using System.IO;
using PCSWMM;

internal class FileCopier
{
	public enum ConvertMode
	{
		Mode0,
		Mode1,
		Mode2,
		Mode3,
		Mode4,
		Mode5,
		Mode6,
		Mode7,
		Mode8,
		Mode9,
		Mode10,
		Mode11,
		Mode12,
		Mode13
	}

	public enum CopyMode
	{
		Format0,
		Format1,
		Format2,
		Format3,
		Format4,
		Format5,
		Format6,
		Format7,
		Format8,
		Format9
	}

	internal static bool ConvertToShapefile(string inputPath, string outputPath, CopyMode copyMode)
	{
		bool result = false;
		IBinaryRecord record = null;
		RadarImporter importer = null;
		// mode is fixed at Mode2, so the Mode2 branches below are the ones taken.
		ConvertMode mode = ConvertMode.Mode2;
		if (string.IsNullOrEmpty(outputPath))
		{
			throw new Exception("No output file provided");
		}
		AppContext.MainForm?.SetProgressBar($"Converting {Path.GetFileName(inputPath)} to shape file...", 362);
		// Format3 and Format4 share the header reader, which also writes a title; any other format
		// throws before a code is read.
		switch (copyMode)
		{
		case CopyMode.Format3:
		case CopyMode.Format4:
			record = new WmoHeaderReader(inputPath);
			record.WriteTitle(inputPath);
			break;
		case CopyMode.Format2:
			record = new NetCdfGridReader(inputPath);
			break;
		default:
			throw new Exception("This data type is not supported with the Weather and Climate Toolkit.");
		}
		AppContext.MainForm?.imethod_15(1, 1);
		INameProvider provider = null;
		IIndexedNameProvider productInfo = null;
		// The importer built for the listed codes is both the provider loaded below and the
		// exporter.
		switch (record.ReadCount())
		{
		case 88:
		case -39:
		case -38:
		case -34:
		case -31:
		case -32:
		case -21:
			importer = new RadarImporter(record);
			provider = importer;
			break;
		case -35:
		case -33:
		{
			int productCode = record.ReadFlags();
			// Code 58 runs the supplement writers with an empty product info and returns false
			// without exporting.
			if (productCode == 58)
			{
				productInfo = new NullProductInfo();
				SupplementWriter.WriteSupplement(outputPath, productInfo);
				if (mode == ConvertMode.Mode2)
				{
					SupplementWriter.WriteProductInfo(outputPath, productInfo);
					if (productCode == 58)
					{
						SupplementWriter.WriteProductDetails(outputPath, productInfo);
					}
					return false;
				}
				throw new Exception("UNKNOWN ERROR");
			}
			throw new Exception("This product (code=" + productCode + ") is not yet supported!");
		}
		default:
			throw new Exception("This Level-III NEXRAD Product is not supported with the Weather and Climate Toolkit: " + inputPath);
		}
		if (mode == ConvertMode.Mode2)
		{
			OutputTarget target = new OutputTarget(outputPath);
			provider.Load(target);
			result = importer.ExportToShapefile(target.FilePath);
		}
		AppContext.MainForm?.CloseBar();
		return result;
	}
}
