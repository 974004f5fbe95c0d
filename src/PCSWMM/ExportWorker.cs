/*
 * Writes one ExportJob into the package file and builds a text report of what was added. A full
 * export creates or overwrites the package and adds configuration, lookup files, IDF files, map
 * extents and pages. A partial export opens the existing package and appends to it, so the full
 * export must run first. Each category is copied in a fixed order through the job's TryGet methods
 * and the packager's AddPackageFile, and the progress bar is stepped once per item.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Text;

namespace PCSWMM;

internal class ExportWorker
{
	private FormMain mainForm;

	private ProjectPackager packager;

	internal StringBuilder report = new StringBuilder();

	internal ExportWorker(ProjectPackager owner)
	{
		packager = owner;
		mainForm = AppContext.MainForm;
	}

	internal void Export(ExportJob job)
	{
		try
		{
			// Relative project paths resolve against the project folder.
			Environment.CurrentDirectory = job.projectFile.BaseDirectory;
			bool flag = job.IsFullExport;
			int count = 0;
			count = job.Progress;
			// Extents and pages add to the step count only for full exports, and their flags are
			// turned off when there is nothing to add, which also skips them for later jobs.
			if (packager.includeExtents && flag)
			{
				if (packager.mapExtents != null && packager.mapExtents.Count > 0)
				{
					count++;
				}
				else
				{
					packager.includeExtents = false;
				}
			}
			if (packager.includePages && flag)
			{
				if (mainForm.GetRecentFiles().Count > 0)
				{
					count += mainForm.GetRecentFiles().Count;
				}
				else
				{
					packager.includePages = false;
				}
			}
			int num = 0;
			mainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2807"), job.projectFile.ProjectName), count);
			report.AppendLine(Localizer2.GetLocalizedString("2808"));
			FileMode mode = (flag ? FileMode.Create : FileMode.Open);
			using (Package package = Package.Open(packager.filePath, mode, FileAccess.ReadWrite))
			{
				if (flag)
				{
					packager.OnSaveCompleted();
					packager.WriteConfig(package, job);
				}
				if (job.exportedFiles.Count > 0)
				{
					report.AppendLine(Localizer2.GetLocalizedString("2818"));
				}
				// The step counter moves on even when a file is not added, so the bar still
				// reaches its total.
				for (int i = 0; i < job.exportedFiles.Count; i++)
				{
					if (packager.AddPackageFile(package, job.exportedFiles[i], job.TargetFolder, false))
					{
						report.AppendLine("\t" + job.exportedFiles[i]);
					}
					num++;
					mainForm.Step(num);
				}
				if (packager.includeBgLayers && job.layerFiles.Count > 0)
				{
					string text = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("2819"), false);
					report.AppendLine(text);
					for (int j = 0; j < job.layerFiles.Count; j++)
					{
						// A shared file that an earlier job already copied returns false here and
						// is neither added nor reported.
						if (job.TryGetTargetPath(job.layerFiles[j], out var target) && packager.AddPackageFile(package, job.layerFiles[j], target, false))
						{
							report.AppendLine("\t" + job.layerFiles[j]);
						}
						num++;
						mainForm.Step(num);
					}
				}
				if (packager.includeFiles && job.projectItems.Count > 0)
				{
					string text2 = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("2820"), false);
					report.AppendLine(text2);
					for (int k = 0; k < job.projectItems.Count; k++)
					{
						if (job.TryGetTargetPath(job.projectItems[k], out var target) && packager.AddPackageFile(package, job.projectItems[k], target, false))
						{
							report.AppendLine("\t" + job.projectItems[k]);
						}
						num++;
						mainForm.Step(num);
					}
				}
				if (packager.includePoi && !string.IsNullOrEmpty(job.poiFile))
				{
					report.AppendLine(Localizer2.GetLocalizedString("2821"));
					string poiPath;
					string commonTarget;
					if (job.TryGetPoiFile(out poiPath))
					{
						if (packager.AddPackageFile(package, poiPath, job.TargetFolder, false))
						{
							report.AppendLine("\t" + job.poiFile);
						}
						num++;
						mainForm.Step(num);
					}
					if (job.poiFiles.Count > 0)
					{
						for (int l = 0; l < job.poiFiles.Count; l++)
						{
							if (job.TryGetCommonTargetPath(job.poiFiles[l], out commonTarget) && packager.AddPackageFile(package, job.poiFiles[l], commonTarget, true))
							{
								report.AppendLine("\t" + job.poiFiles[l]);
							}
							num++;
							mainForm.Step(num);
						}
					}
				}
				if (packager.includeTimeseries && job.graphFiles.Count > 0)
				{
					report.AppendLine(Localizer2.GetLocalizedString("2822"));
					for (int m = 0; m < job.graphFiles.Count; m++)
					{
						if (job.TryGetTargetPath(job.graphFiles[m], out var target) && packager.AddPackageFile(package, job.graphFiles[m], target, false))
						{
							report.AppendLine("\t" + job.graphFiles[m]);
						}
						num++;
						mainForm.Step(num);
					}
				}
				// The rewritten settings copy is added after all the files it refers to.
				if (packager.AddPackageFile(package, job.OutputPackage, job.TargetFolder, false))
				{
					report.AppendLine(Localizer2.GetLocalizedString("2823") + "\r\n\r\n\t" + Path.GetFileName(job.OutputPackage));
				}
				if (packager.includeEvents)
				{
					string text3 = job.EventFilePath;
					if (File.Exists(text3) && job.TryGetTargetPath(text3, out var eventTarget))
					{
						if (packager.AddPackageFile(package, text3, eventTarget, false))
						{
							report.AppendLine("\r\n" + Localizer2.GetLocalizedString("5104") + AppConstants.ColonSeparator() + "\r\n");
							report.AppendLine("\t" + Path.GetFileName(text3));
						}
						num++;
						mainForm.Step(num);
					}
				}
				// Package-wide items are added only once, with the full export.
				if (flag)
				{
					packager.AddLookupFiles(package, report);
					packager.AddIdfFiles(package, report);
					packager.AddMapExtents(package, report, num);
					if (packager.includePages)
					{
						string text4 = job.projectFile.ProjectName + "_pages\\";
						report.AppendLine("\r\n" + Localizer2.GetLocalizedString("5627") + AppConstants.ColonSeparator() + "\r\n");
						for (int n = 0; n < mainForm.GetRecentFiles().Count; n++)
						{
							string pagePath = PrintPage.GetPagesFolder() + mainForm.GetRecentFiles()[n] + ".tpl";
							if (File.Exists(pagePath))
							{
								if (packager.AddPackageFile(package, pagePath, text4, false))
								{
									report.AppendLine("\t" + Path.GetFileName(pagePath));
								}
								num++;
								mainForm.Step(num);
							}
							// The matching theme file goes into the same pages folder, but it is
							// not reported or counted as a step.
							pagePath = Path.ChangeExtension(pagePath, ".thm");
							if (File.Exists(pagePath))
							{
								packager.AddPackageFile(package, pagePath, text4, false);
							}
						}
					}
				}
			}
			mainForm.CloseBar();
		}
		catch (Exception ex)
		{
			packager.AppendLog(Localizer2.GetLocalizedString("2810") + AppHelpers.GetExceptionDetails(ex));
		}
	}
}
