/*
 * Derives an erosion index for selected links from the input file's link velocity function: each
 * time point becomes the velocity magnitude above CriticalVelocity, floored at zero. Settings
 * round-trip as prefixed key=value lines, with WriteDefinition emitting the section and
 * ParseSetting reading CriticalV= back. Two menu commands fill LinkItems from layer 8 or add
 * missing objects. AppendResults validates the inputs, builds one output function and writes
 * gathered errors to the shared output.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;

internal class ErosionIndexDeriver : DeriveBase, IDisposable
{
	private const string CriticalVelocityKey = "CriticalV=";

	internal double CriticalVelocity;

	private NCommand loadFromLayerCommand;

	private NCommand addMissingCommand;

	internal ErosionIndexDeriver(DeriveSettings owner)
		: base(owner)
	{
		CriticalVelocity = 0.0;
		DeriveKind = DeriveType.ErosionIndex;
		loadFromLayerCommand = new NCommand();
		loadFromLayerCommand.Properties.BeginGroup = true;
		loadFromLayerCommand.Click += loadFromLayerCommand_Click;
		addMissingCommand = new NCommand();
		addMissingCommand.Click += addMissingCommand_Click;
	}

	/// <summary>
	/// Lines without the CriticalV= prefix are ignored here and leave CriticalVelocity unchanged.
	/// </summary>
	internal override void ParseSetting(string setting)
	{
		if (setting.StartsWith(CriticalVelocityKey))
		{
			CriticalVelocity = AppHelpers.ParseDoubleOrZero(setting.Substring(CriticalVelocityKey.Length));
		}
	}

	/// <summary>
	/// Writes nothing when no items are selected, and the links block only when links exist. A zero
	/// critical velocity is written as 0 and then fails validation in AppendResults.
	/// </summary>
	internal override void WriteDefinition(StringBuilder output)
	{
		if (GetItemCount() > 0)
		{
			string format = "[{0}]\r\n";
			string format2 = "[{0} {1}]\r\n";
			string format3 = "{0}{1}\r\n";
			string text = DeriveKind.ToString();
			output.AppendFormat(format, text);
			output.AppendFormat(format3, "CreateAfterRun=", CreateAfterRun);
			output.AppendFormat(format3, "CriticalV=", CriticalVelocity);
			if (LinkItems.Count > 0)
			{
				output.AppendFormat(format2, text, "Links");
				AppendItems(output, LinkItems);
				output.AppendLine();
			}
		}
	}

	protected virtual void Dispose2(bool disposing)
	{
		if (disposing)
		{
			loadFromLayerCommand.Dispose();
			addMissingCommand.Dispose();
		}
	}

	public void Dispose()
	{
		Dispose2(true);
		GC.SuppressFinalize(this);
	}

	internal override void RefreshCaptions()
	{
		loadFromLayerCommand.Properties.Text = Localizer2.GetLocalizedString("8445");
		addMissingCommand.Properties.Text = Localizer2.GetLocalizedString("8446");
	}

	private void addMissingCommand_Click(object sender, CommandEventArgs e)
	{
		AddMissingObjects(LinkItems, 8, true);
	}

	private void loadFromLayerCommand_Click(object sender, CommandEventArgs e)
	{
		LoadFromLayer(8, out var loaded);
		if (loaded && Owner.parentDerive != null)
		{
			Owner.parentDerive.ShowSelectedLocations();
			Owner.parentDerive.SetDirty(true);
			return;
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4784"), AppConstants.ToolbarLabels()[5].ToLower()), MessageBoxIcon.Hand);
	}

	internal override void AddCommands(NCommand parentCommand)
	{
		parentCommand.Commands.Add(loadFromLayerCommand);
		parentCommand.Commands.Add(addMissingCommand);
	}

	/// <summary>
	/// A zero or negative CriticalVelocity stops the run with an error. Returns inside the try
	/// still reach finally, which prints any gathered errors under OriginalLabel.
	/// </summary>
	internal override void AppendResults(StringBuilder output)
	{
		string missingFormat = Localizer2.GetLocalizedString("5255");
		StringBuilder errors = new StringBuilder();
		if (GetItemCount() == 0)
		{
			return;
		}
		try
		{
			if (CriticalVelocity <= 0.0)
			{
				errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("8456"), Localizer2.GetLocalizedString("8453").ToLower(), CriticalVelocity));
				return;
			}
			FileType inputFile = Owner.InputFile();
			if (inputFile == null)
			{
				errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("1905"), Owner.Title()));
				return;
			}
			// The velocity function is looked up under AppConstants.RemoveLabel; without it no
			// index can be derived.
			if (!inputFile.TryFindFunction(AppConstants.PrintMenuTitle, AppConstants.RemoveLabel, out var velocityFunction))
			{
				errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("6209"), AppConstants.RemoveLabel));
				return;
			}
			PrepareFunction(velocityFunction, LinkItems);
			FileType outputFile = Owner.OutputFile();
			if (outputFile == null)
			{
				return;
			}
			ResetDerivedFunctions();
			outputFile.TimeArray = inputFile.TimeArray;
			// The output function takes the velocity function's category and units and is named by
			// OriginalLabel.
			FunctionType derivedFunction = outputFile.GetOrAddFunctionByCategory(velocityFunction.Category, OriginalLabel);
			derivedFunction.DataUnits = velocityFunction.DataUnits;
			BuildSelectionMap(derivedFunction);
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			for (int i = 0; i < LinkItems.Count; i++)
			{
				if (!dictionary.ContainsKey(LinkItems[i].Id))
				{
					dictionary.Add(LinkItems[i].Id, i);
				}
				// A link missing from the velocity function is reported; one whose series is empty
				// or not of the input file's point count is skipped silently.
				if (!velocityFunction.TryGetLocation(LinkItems[i].Id, out var sourceSeries))
				{
					errors.AppendLine("\t" + string.Format(missingFormat, LinkItems[i].Id, inputFile.Name, velocityFunction.Type));
					continue;
				}
				if (sourceSeries.Time == null || sourceSeries.Value == null || sourceSeries.Time.Length != inputFile.NumPoints)
				{
					continue;
				}
				TimeSeriesType targetSeries = derivedFunction.GetOrAddLocation(LinkItems[i].Id);
				if (targetSeries.Value == null || targetSeries.Value.Length != inputFile.NumPoints)
				{
					targetSeries.Value = new float[inputFile.NumPoints];
				}
				targetSeries.Time = outputFile.TimeArray;
				for (int j = 0; j < targetSeries.Time.Length; j++)
				{
					// Example: a velocity of -1.5 with CriticalVelocity 0.5 gives 1.0; a velocity
					// of 0.3 gives 0.
					targetSeries.Value[j] = (float)Math.Max(0.0, Math.Abs(sourceSeries.Value[j]) - CriticalVelocity);
				}
				targetSeries.IsLoaded = true;
				outputFile.HasChanged = true;
			}
			// Removes locations not in the current selection; k is stepped back because RemoveAt
			// shifts the next element into slot k.
			for (int k = 0; k < derivedFunction.Locations.Count; k++)
			{
				if (!dictionary.ContainsKey(derivedFunction.Locations[k].ID))
				{
					derivedFunction.Locations.RemoveAt(k);
					k--;
				}
			}
			ApplySelection(derivedFunction);
			DerivedFunctions.Add(derivedFunction);
		}
		catch (Exception ex)
		{
			errors.AppendLine(AppHelpers.GetExceptionDetails(ex));
		}
		finally
		{
			if (errors.Length > 0)
			{
				output.AppendLine(string.Format(Localizer2.GetLocalizedString("882"), OriginalLabel));
				output.AppendLine(errors.ToString());
			}
		}
	}
}
