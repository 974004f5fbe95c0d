/*
 * Script command that turns matching functions from a file into time series and imports them into
 * the main form's project. The constructor builds the file-matching regex once. Run uses the regex
 * to collect functions, builds the series list, and imports only when the build reported no
 * errors, so a single error blocks the whole batch. NumAdded holds the count that the import
 * returned.
 */
using System;

namespace PCSWMM.Scripts
{
	internal class ScriptAddTimeseries : ScriptBase
	{
		internal int NumAdded { get; private set; }

		internal ScriptAddTimeseries(string fileName, string fnName)
		{
			this.NumAdded = 0;
			this.fileName = fileName;
			this.functionName = fnName;
			this.regex = ScriptCloseTimeSeries.GetFileMatchRegex(fileName);
		}

		internal override string GetMethodBody()
		{
			return string.Format(string.Format("pcpy.SWMM.create_timeseries('{0}', '{1}')", this.fileName, this.functionName), Array.Empty<object>());
		}

		internal override void Run()
		{
			try
			{
				if (this.ValidateSWMM5Project())
				{
					FileType fileType = Series.CollectMatchingFunctions(this.regex, this.fileName, this.functionName);
					// No match, or a match with no functions, is reported in a localized message
					// that includes the function name.
					if (fileType != null && fileType.Fns != null && fileType.Fns.Count != 0)
					{
						System.Text.StringBuilder errors = new System.Text.StringBuilder();
						var list = fileType?.BuildTimeseriesList(errors);
						if (errors.Length > 0)
						{
							base.SetError(errors.ToString());
						}
						else
						{
							this.addToTSeditor(list);
						}
					}
					else
					{
						base.SetError(string.Format(Localizer2.GetLocalizedString("3396"), this.functionName));
					}
				}
			}
			catch (Exception ex)
			{
				base.SetError(ex.Message);
			}
		}

		private void addToTSeditor(System.Collections.Generic.List<TTimeseries> lstTimeseries)
		{
			bool replaceAll = true;
			// An empty list leaves NumAdded at 0 and triggers no refresh.
			if (lstTimeseries == null || lstTimeseries.Count == 0)
			{
				return;
			}
			string text;
			this.NumAdded = ScriptBase.mainForm.GetProject().ImportTimeseries(lstTimeseries, replaceAll, out text);
			FormMain formMain = ScriptBase.mainForm as FormMain;
			if (formMain != null)
			{
				formMain.RefreshStatusSafe(true);
				formMain.ProjectCtrl.RefreshGallery();
			}
		}

		private string fileName;

		private string functionName;

		private System.Text.RegularExpressions.Regex regex;
	}
}
