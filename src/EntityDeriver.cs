/*
 * Derives one time series per selected node, link or subcatchment by evaluating a user expression
 * against the run's input file. EntityKind chooses which selection list, entity label and
 * add-missing caption apply, and its setter refreshes those captions. Two menu commands fill the
 * selection from map layers or add missing objects. AppendResults then parses Expression,
 * evaluates it at every time point for each selected ID into an output function keyed by
 * EntityName, OriginalLabel and Qualifier, prunes stale locations, and reports any problems into
 * the shared output text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.Enums;

internal class EntityDeriver : DeriveBase, IDisposable
{
	internal string Expression;

	internal string Qualifier;

	private EntityType entityKind;

	private NCommand loadFromLayerCommand;

	private NCommand addMissingCommand;

	/// <summary>
	/// Maps the kind to the matching AppConstants label. Any other kind yields an empty string,
	/// which is then also the name used for the output function and the loaded series.
	/// </summary>
	internal string EntityName
	{
		get
		{
			string result = string.Empty;
			switch (entityKind)
			{
			case EntityType.Nodes:
				result = AppConstants.SaveMenuLabel;
				break;
			case EntityType.Links:
				result = AppConstants.PrintMenuTitle;
				break;
			case EntityType.Subcatchments:
				result = AppConstants.OpenMenuLabel;
				break;
			}
			return result;
		}
	}

	/// <summary>
	/// The setter re-runs RefreshCaptions so the add-missing caption always follows the current
	/// kind.
	/// </summary>
	internal EntityType EntityKind
	{
		get
		{
			return entityKind;
		}
		set
		{
			entityKind = value;
			RefreshCaptions();
		}
	}

	internal EntityDeriver(DeriveSettings owner)
		: base(owner)
	{
		Expression = null;
		DeriveKind = DeriveType.Custom;
		loadFromLayerCommand = new NCommand();
		loadFromLayerCommand.Properties.BeginGroup = true;
		loadFromLayerCommand.Click += loadFromLayerCommand_Click;
		addMissingCommand = new NCommand();
		addMissingCommand.Click += addMissingCommand_Click;
		RefreshCaptions();
	}

	/// <summary>
	/// Qualifier has not been assigned yet at this point, so it is null when the label is first
	/// formatted.
	/// </summary>
	internal EntityDeriver(DeriveSettings owner, EntityType kind, string originalLabel)
		: base(owner)
	{
		entityKind = kind;
		Expression = null;
		DeriveKind = DeriveType.Custom;
		OriginalLabel = originalLabel;
		Label = GigaChart.FormatLabel(OriginalLabel, Qualifier);
		loadFromLayerCommand = new NCommand();
		loadFromLayerCommand.Properties.BeginGroup = true;
		loadFromLayerCommand.Click += loadFromLayerCommand_Click;
		addMissingCommand = new NCommand();
		addMissingCommand.Click += addMissingCommand_Click;
		RefreshCaptions();
	}

	protected virtual void Dispose4(bool disposing)
	{
		if (disposing)
		{
			loadFromLayerCommand.Dispose();
			addMissingCommand.Dispose();
		}
	}

	public void Dispose()
	{
		Dispose4(true);
		GC.SuppressFinalize(this);
	}

	/// <summary>
	/// Matches only when the kinds are equal and both label and qualifier agree after trimming and
	/// ignoring case. A null other never matches.
	/// </summary>
	internal bool IsSameAs(EntityDeriver other)
	{
		if (other != null && EntityKind == other.EntityKind && AppHelpers.EqualsIgnoreCaseTrimmed(OriginalLabel, other.OriginalLabel) && AppHelpers.EqualsIgnoreCaseTrimmed(Qualifier, other.Qualifier))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// A kind other than the three listed leaves the add-missing caption as it was.
	/// </summary>
	internal override void RefreshCaptions()
	{
		loadFromLayerCommand.Properties.Text = Localizer2.GetLocalizedString("8445");
		switch (EntityKind)
		{
		case EntityType.Nodes:
			addMissingCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4149"));
			break;
		case EntityType.Links:
			addMissingCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4150"));
			break;
		case EntityType.Subcatchments:
			addMissingCommand.Properties.Text = AppHelpers.TitleCaseWords(Localizer2.GetLocalizedString("4151"));
			break;
		}
	}

	private void addMissingCommand_Click(object sender, CommandEventArgs e)
	{
		switch (EntityKind)
		{
		case EntityType.Nodes:
			AddMissingNodes();
			break;
		case EntityType.Links:
			AddMissingLinks();
			break;
		case EntityType.Subcatchments:
			AddMissingSubcatchments();
			break;
		}
	}

	/// <summary>
	/// Loads every layer offered for the kind and counts the load as a success if any single layer
	/// loaded. Subcatchments are attempted only when the EPANET engine is not in use, so under it
	/// the warning naming the kind is shown. A success with an owning derive refreshes its
	/// selection view and marks it dirty.
	/// </summary>
	private void loadFromLayerCommand_Click(object sender, CommandEventArgs e)
	{
		string text = null;
		FormMain formMain = AppContext.MainForm;
		bool loaded = false;
		switch (EntityKind)
		{
		case EntityType.Nodes:
		{
			foreach (int item in formMain.MapPanel.method_139())
			{
				LoadFromLayer(item, out var layerLoaded);
				if (layerLoaded)
				{
					loaded = true;
				}
			}
			text = AppConstants.SaveMenuLabel.ToLower();
			break;
		}
		case EntityType.Links:
		{
			foreach (int item2 in formMain.MapPanel.method_142())
			{
				LoadFromLayer(item2, out var layerLoaded2);
				if (layerLoaded2)
				{
					loaded = true;
				}
			}
			text = AppConstants.PrintMenuTitle.ToLower();
			break;
		}
		case EntityType.Subcatchments:
			text = AppConstants.OpenMenuLabel.ToLower();
			if (!formMain.IsEpanetEngine())
			{
				LoadFromLayer(3, out loaded);
			}
			break;
		}
		if (loaded && Owner.parentDerive != null)
		{
			Owner.parentDerive.ShowSelectedLocations();
			Owner.parentDerive.SetDirty(true);
			return;
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("4784"), text), MessageBoxIcon.Hand);
	}

	internal override void AddCommands(NCommand parentCommand)
	{
		parentCommand.Commands.AddRange(new NCommand[2] { loadFromLayerCommand, addMissingCommand });
	}

	/// <summary>
	/// Returns without writing anything when nothing is selected. Every early return inside the try
	/// still passes through finally, so collected errors are printed under a heading, while a
	/// missing output file returns without any message.
	/// </summary>
	internal override void AppendResults(StringBuilder output)
	{
		StringBuilder errors = new StringBuilder();
		if (GetItemCount() == 0)
		{
			return;
		}
		try
		{
			if (string.IsNullOrEmpty(Expression))
			{
				errors.AppendLine("\t" + Localizer2.GetLocalizedString("883"));
				return;
			}
			FileType inputFile = Owner.InputFile();
			if (inputFile == null)
			{
				errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("1905"), Owner.Title()));
				return;
			}
			AttributeNode attributeNode = new AttributeNode(inputFile);
			// The expression must parse cleanly before LoadTimeSeries reads the series named by
			// EntityName.
			attributeNode.ParseText(Expression.Trim());
			if (attributeNode.HasError())
			{
				errors.AppendLine("\r\n\t" + Localizer2.GetLocalizedString("8294") + AppConstants.ColonSeparator() + "\r\n" + Expression);
				string text = attributeNode.ErrorMessage();
				if (!string.IsNullOrEmpty(text))
				{
					errors.AppendLine("\t" + text);
				}
				return;
			}
			ResetDerivedFunctions();
			attributeNode.LoadTimeSeries(EntityName);
			List<LocationEntry> list;
			switch (EntityKind)
			{
			default:
				list = new List<LocationEntry>();
				break;
			case EntityType.Nodes:
				list = NodeItems;
				break;
			case EntityType.Links:
				list = LinkItems;
				break;
			case EntityType.Subcatchments:
				list = SubcatchmentItems;
				break;
			}
			FileType outputFile = Owner.OutputFile();
			if (outputFile == null)
			{
				return;
			}
			FunctionType derivedFunction = outputFile.GetOrAddFunction(EntityName, OriginalLabel, Qualifier);
			BuildSelectionMap(derivedFunction);
			string progressFormat = Localizer2.GetLocalizedString("1948");
			int num = 0;
			FormMain formMain = AppContext.MainForm;
			Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			formMain.SetProgressBar(string.Format(progressFormat, OriginalLabel), list.Count);
			// Progress step example: with 250 items num2 is 2, so the bar moves on every third
			// item; with fewer than 100 items num2 is 0 and it moves on each item.
			int num2 = list.Count / 100;
			for (int i = 0; i < list.Count; i++)
			{
				// IDs are recorded before their references are checked, so a location that fails
				// validation still keeps any series it already had, because the pruning loop below
				// only removes unrecorded IDs. Duplicate IDs keep their first index.
				if (!dictionary.ContainsKey(list[i].Id))
				{
					dictionary.Add(list[i].Id, i);
				}
				// ValidateReferences runs for this ID before GetValue reads any time point; a
				// failure is reported and the location is skipped.
				attributeNode.ValidateReferences(list[i].Id, EntityKind);
				if (attributeNode.HasError())
				{
					errors.AppendLine("\t" + string.Format(Localizer2.GetLocalizedString("8430"), list[i].Id));
					string text2 = attributeNode.ErrorMessage();
					if (!string.IsNullOrEmpty(text2))
					{
						errors.AppendLine("\t" + text2);
					}
					continue;
				}
				TimeSeriesType timeSeriesType = derivedFunction.GetOrAddLocation(list[i].Id);
				// The value array is reallocated only when missing or of the wrong length, and the
				// time axis is the input file's own array.
				if (timeSeriesType.Value == null || timeSeriesType.Value.Length != inputFile.NumPoints)
				{
					timeSeriesType.Value = new float[inputFile.NumPoints];
				}
				timeSeriesType.Time = inputFile.TimeArray;
				for (int j = 0; j < timeSeriesType.Value.Length; j++)
				{
					timeSeriesType.Value[j] = (float)attributeNode.GetValue(j);
				}
				num++;
				if (num > num2)
				{
					num = 0;
					formMain.SetRange(i + 1, 1);
				}
				timeSeriesType.IsLoaded = true;
				outputFile.HasChanged = true;
			}
			formMain.CloseBar();
			outputFile.TimeArray = inputFile.TimeArray;
			// Drops locations that are no longer selected; k is stepped back because RemoveAt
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
				output.AppendLine(string.Format(Localizer2.GetLocalizedString("882"), EntityName + " " + GigaChart.FormatLabel(OriginalLabel, Qualifier)));
				output.AppendLine(errors.ToString());
			}
		}
	}
}
