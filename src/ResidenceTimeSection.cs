/*
 * Holds upstream/downstream element pairs and derives, for each pair, a series of downstream minus
 * upstream values from a water-age function on the selected file. Pairs come from ParseLinks,
 * AddLink or ClearItems and are shared by definition writing, grid filling and result computation.
 * WriteDefinition and AppendResults both rebuild LinkItems from the pairs first. AppendResults
 * finds the source function, creates the output function, then fills it through
 * ComputeResidenceTimes and registers it in DerivedFunctions.
 */
using PCSWMM;
using PCSWMM.Enums;
using System;
using System.Collections.Generic;
using System.Text;

internal class ResidenceTimeSection : DeriveBase
{
	/// <summary>
	/// Ordered list of pairs, Item1 upstream and Item2 downstream; duplicates are allowed here and
	/// only filtered during computation.
	/// </summary>
	private List<Tuple<string, string>> linkPairs;

	[System.Runtime.CompilerServices.SpecialName]
	public int LinkCount()
	{
		return this.linkPairs.Count;
	}

	public ResidenceTimeSection(DeriveSettings settings) : base(settings)
	{
		this.DeriveKind = DeriveType.ResidenceTime;
		this.linkPairs = new List<Tuple<string, string>>();
	}

	internal override void ClearItems()
	{
		base.ClearItems();
		this.linkPairs.Clear();
	}

	internal void AddLink(string upstream, string downstream)
	{
		Tuple<string, string> item = new Tuple<string, string>(upstream, downstream);
		this.linkPairs.Add(item);
	}

	/// <summary>
	/// Reads alternating upstream,downstream names from a comma list, replacing all existing pairs.
	/// Empty entries are dropped before pairing and names are not trimmed, so "A,,B,C" yields only
	/// (A,B) and the unpaired C is discarded.
	/// </summary>
	internal void ParseLinks(string linksText)
	{
		char[] separator = new char[]
		{
			','
		};
		this.linkPairs.Clear();
		string[] parts = linksText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < parts.Length; i++)
		{
			string upstream = parts[i];
			// The loop index advances twice per pair, once here and once in the for header.
			i++;
			if (i >= parts.Length)
			{
				break;
			}
			string downstream = parts[i];
			this.linkPairs.Add(new Tuple<string, string>(upstream, downstream));
		}
	}

	/// <summary>
	/// Writes nothing when there are no pairs; otherwise a section header, the CreateAfterRun line
	/// and, if any items exist, a Links subsection.
	/// </summary>
	internal override void WriteDefinition(System.Text.StringBuilder builder)
	{
		if (this.LinkCount() > 0)
		{
			string format = "[{0}]\r\n";
			string format2 = "[{0} {1}]\r\n";
			string format3 = "{0}{1}\r\n";
			string arg = this.DeriveKind.ToString();
			builder.AppendFormat(format, arg);
			builder.AppendFormat(format3, "CreateAfterRun=", this.CreateAfterRun);
			this.BuildLinkItems();
			if (this.LinkItems.Count > 0)
			{
				builder.AppendFormat(format2, arg, "Links");
				this.AppendItems(builder, this.LinkItems);
				builder.AppendLine();
			}
		}
	}

	/// <summary>
	/// Produces two entries per pair, upstream then downstream, so list order matches pair order.
	/// </summary>
	private void BuildLinkItems()
	{
		this.LinkItems.Clear();
		for (int i = 0; i < this.linkPairs.Count; i++)
		{
			LocationEntry item = new LocationEntry(this.linkPairs[i].Item1, 8);
			this.LinkItems.Add(item);
			item = new LocationEntry(this.linkPairs[i].Item2, 8);
			this.LinkItems.Add(item);
		}
	}

	/// <summary>
	/// Problems and caught exceptions are gathered in a local buffer and only written, under a
	/// localized heading with the label, when something was recorded.
	/// </summary>
	internal override void AppendResults(System.Text.StringBuilder builder)
	{
		FunctionType functionType;
		FunctionType functionType2;
		StringBuilder stringBuilder = new StringBuilder();
		if (this.linkPairs.Count == 0)
		{
			return;
		}
		try
		{
			if (!this.FindWaterAgeFunction(out functionType2))
			{
				string format = Localizer2.GetLocalizedString("2129");
				stringBuilder.AppendLine(string.Format(format, AppConstants.MapLabel));
			}
			else if (this.CreateOutputFunction(functionType2, out functionType))
			{
				this.BuildLinkItems();
				base.PrepareFunction(functionType2, this.LinkItems);
				base.BuildSelectionMap(functionType);
				this.ComputeResidenceTimes(functionType, functionType2, stringBuilder);
				base.ApplySelection(functionType);
				this.DerivedFunctions.Add(functionType);
			}
		}
		catch (Exception ex)
		{
			stringBuilder.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			if (stringBuilder.Length > 0)
			{
				builder.AppendLine(string.Format(Localizer2.GetLocalizedString("882"), this.OriginalLabel));
				builder.AppendLine(stringBuilder.ToString());
			}
		}
	}

	internal void FillGrid(ScrollableDataGridView grid)
	{
		int missingRows = this.linkPairs.Count - grid.Rows.Count;
		if (missingRows > 0)
		{
			grid.Rows.Add(missingRows);
		}
		for (int i = 0; i < this.linkPairs.Count; i++)
		{
			grid.Rows[i].Cells[0].Value = this.linkPairs[i].Item1;
			grid.Rows[i].Cells[1].Value = this.linkPairs[i].Item2;
		}
	}

	/// <summary>
	/// For each pair, subtracts upstream from downstream at every time step, e.g. 2.0 upstream and
	/// 5.5 downstream give 3.5. A pair is skipped with a message if its downstream already has a
	/// series in the target, or if either endpoint is absent from the source; pairs with missing
	/// arrays or unequal lengths are skipped silently.
	/// </summary>
	private void ComputeResidenceTimes(FunctionType target, FunctionType source, StringBuilder messages)
	{
		string missingFormat = Localizer2.GetLocalizedString("5255");
		target.Locations.Clear();
		for (int i = 0; i < this.linkPairs.Count; i++)
		{
			string upstream = this.linkPairs[i].Item1;
			string downstream = this.linkPairs[i].Item2;
			if (target.HasLocation(downstream))
			{
				messages.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("4526"), downstream));
			}
			else
			{
				TimeSeriesType upstreamSeries;
				TimeSeriesType downstreamSeries;
				TimeSeriesType derivedSeries;
				if (!source.TryGetLocation(upstream, out upstreamSeries))
				{
					messages.AppendLine("\t" + string.Format(missingFormat, upstream, source.TSFile.Name, source.Type));
				}
				else if (!source.TryGetLocation(downstream, out downstreamSeries))
				{
					messages.AppendLine("\t" + string.Format(missingFormat, downstream, source.TSFile.Name, source.Type));
				}
				else if (upstreamSeries.Time != null && upstreamSeries.Value != null && downstreamSeries.Value != null && upstreamSeries.Value.Length == downstreamSeries.Value.Length)
				{
					derivedSeries = new TimeSeriesType();
					derivedSeries.ID = downstream;
					derivedSeries.Value = new float[downstreamSeries.Value.Length];
					derivedSeries.Time = source.TSFile.TimeArray;
					// The derived series takes the source file's time array, so the output shares
					// the source time steps.
					for (int j = 0; j < derivedSeries.Time.Length; j++)
					{
						derivedSeries.Value[j] = downstreamSeries.Value[j] - upstreamSeries.Value[j];
					}
					derivedSeries.IsLoaded = true;
					derivedSeries.Fn = target;
					target.Locations.Add(derivedSeries);
				}
			}
		}
	}

	/// <summary>
	/// Fails without side effects when the owner has no output file; otherwise clears earlier
	/// derived functions and aligns the output file's time array and units with the source before
	/// marking it changed.
	/// </summary>
	private bool CreateOutputFunction(FunctionType source, out FunctionType target)
	{
		target = null;
		FileType fileType = this.Owner.OutputFile();
		if (fileType == null)
		{
			return false;
		}
		this.ResetDerivedFunctions();
		fileType.TimeArray = source.TSFile.TimeArray;
		target = fileType.GetOrAddFunctionByCategory(AppConstants.PrintMenuTitle, this.OriginalLabel);
		target.DataUnits = source.DataUnits;
		fileType.HasChanged = true;
		return true;
	}

	/// <summary>
	/// Needs a selected file flagged HasWaterAge; a function of type MapLabel is preferred, and
	/// SimulationLabel is used only when none matches.
	/// </summary>
	private bool FindWaterAgeFunction(out FunctionType function)
	{
		function = null;
		FileType fileType = AppContext.MainForm.GetContext().GetSelectedFile();
		if (fileType == null || !fileType.HasWaterAge)
		{
			return false;
		}
		for (int i = 0; i < fileType.Fns.Count; i++)
		{
			if (fileType.Fns[i].Category == AppConstants.PrintMenuTitle && fileType.Fns[i].Type == AppConstants.MapLabel)
			{
				function = fileType.Fns[i];
				return true;
			}
		}
		for (int j = 0; j < fileType.Fns.Count; j++)
		{
			if (fileType.Fns[j].Category == AppConstants.PrintMenuTitle && fileType.Fns[j].Type == AppConstants.SimulationLabel)
			{
				function = fileType.Fns[j];
				return true;
			}
		}
		return false;
	}
}
