/*
 * Turns a list of project scenarios into chart settings for map vector layers and fills per-shape
 * chart values. RefreshScenarioSpec writes scenario names into the static ScenarioFields, which
 * all instances share, and rebuilds the render and legend strings. ApplyChartToLayers copies
 * style, size, those strings and colors onto every params section of each target layer, and adds
 * the scenario fields when scenarios exist. UpdateShapeFieldValues then writes each scenario's
 * value per shape and puts the rest of 100 into the eighth field, Other.
 */
using PCSWMM;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TatukGIS.NDK;

internal class ScenarioChart : LayerStyle
{

    /// <summary>
    /// Scenarios past this count share the Other field, ScenarioFields[7].
    /// </summary>
    internal const int MaxScenarios = 7;

    internal List<ProjectScenario> Scenarios;

    /// <summary>
    /// True targets only visible layers and also selects the function category in
    /// LoadScenarioFunctions.
    /// </summary>
    private bool useVisibleLayers = true;

    private int chartSize = 500;

    internal static FieldCatalog.FieldDefinition[] ScenarioFields;

    private TGIS_ChartStyle chartStyle;

    private string caption;

    private string renderField;

    private string legendText;

    /// <summary>
    /// Copied by position into each chart's color slots; see ApplyColors.
    /// </summary>
    internal List<TGIS_Color> Colors;

    static ScenarioChart()
	{
        // Seven fields, Scenario1 to Scenario7, plus an eighth renamed Other with a localized
        // caption.
        ScenarioChart.ScenarioFields = new FieldCatalog.FieldDefinition[8];
		for (int i = 0; i < ScenarioChart.ScenarioFields.Length; i++)
		{
            ScenarioChart.ScenarioFields[i] = new FieldCatalog.FieldDefinition(null, "Scenario" + (i + 1));
		}
        ScenarioChart.ScenarioFields[7].Name = "Other";
        ScenarioChart.ScenarioFields[7].Caption = Localizer2.GetLocalizedString("1055");
        ScenarioChart.ScenarioFields[7].Description = Localizer2.GetLocalizedString("1055");
    }

    [SpecialName]
    internal bool GetUseVisibleLayers()
    {
        return this.useVisibleLayers;
    }

    [SpecialName]
    internal void SetUseVisibleLayers(bool value)
    {
        this.useVisibleLayers = value;
    }

    [SpecialName]
    internal TGIS_ChartStyle GetChartStyle()
    {
        return this.chartStyle;
    }

    [SpecialName]
    internal void SetChartStyle(TGIS_ChartStyle style)
    {
        this.chartStyle = style;
    }

    [SpecialName]
    internal int GetChartSize()
    {
        return this.chartSize;
    }

    [SpecialName]
    internal void SetChartSize(int value)
    {
        this.chartSize = value;
    }

    [SpecialName]
    internal string GetCaption()
    {
        return this.caption;
    }

    [SpecialName]
    internal void SetCaption(string value)
    {
        this.caption = value;
    }

    [SpecialName]
    internal string GetRenderField()
    {
        return this.renderField;
    }

    [SpecialName]
    internal void SetRenderField(string value)
    {
        this.renderField = value;
    }

    [SpecialName]
    internal string GetLegendText()
    {
        return this.legendText;
    }

    [SpecialName]
    internal void SetLegendText(string value)
    {
        this.legendText = value;
    }

    internal ScenarioChart()
	{
        this.SetCaption(string.Empty);
        this.Scenarios = new List<ProjectScenario>();
        this.Colors = new List<TGIS_Color>();
    }

    internal Dictionary<string, int> BuildScenarioIndex()
	{
        // Maps input paths to scenario positions, ignoring case; for a repeated path the first
        // position wins.
        Dictionary<string, int> dictionary =
            new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        for (int i = 0; i < this.Scenarios.Count; i++)
		{
            string text = this.Scenarios[i]?.InputPath;
            if (!dictionary.ContainsKey(text))
			{
                dictionary.Add(text, i);
			}
		}
        return dictionary;
	}

    internal void RefreshScenarioSpec()
	{
        this.UpdateScenarioFields();
        this.SetRenderField(this.BuildRenderSpec());
        this.SetLegendText(this.BuildLegendSpec());
    }

    private void UpdateScenarioFields()
	{
        // Slots without a scenario get a null caption and description, so names from an earlier,
        // longer list do not linger in the shared fields.
        for (int i = 0; i < 7; i++)
		{
            if (i >= this.Scenarios.Count)
			{
                ScenarioChart.ScenarioFields[i].Caption = (ScenarioChart.ScenarioFields[i].Description = null);
			}
			else
			{
                ScenarioChart.ScenarioFields[i].Caption = this.Scenarios[i].DisplayName;
                ScenarioChart.ScenarioFields[i].Description = string.Format(Localizer2.GetLocalizedString("9290"), this.Scenarios[i].DisplayName);
			}
		}
	}

    private string BuildRenderSpec()
	{
		List<string> list = this.GetScenarioFieldNames();
		// A ":100:" prefix, then eight colon-ended slots; with two scenarios the result is
		// ":100:Scenario1:Scenario2:Other::::::".
		string text = ":100:";
		for (int i = 0; i < 8; i++)
		{
            string text2;
            if (i >= list.Count)
			{
                text2 = string.Empty;
			}
			else
			{
                text2 = list[i];
			}
            text = text + text2 + ":";
		}
		return text;
	}

    private List<string> GetScenarioFieldNames()
	{
        List<string> list = new List<string>();
        for (int i = 0; i < this.Scenarios.Count; i++)
		{
            if (i >= 7)
			{
                break;
			}
            list.Add(ScenarioChart.ScenarioFields[i].Name);
		}
        // Other is always appended after at most seven scenario names, so the list holds one to
        // eight entries.
        list.Add(ScenarioChart.ScenarioFields[7].Name);
        return list;
	}

    private List<string> GetScenarioLabels()
	{
        List<string> list = new List<string>();
        for (int i = 0; i < this.Scenarios.Count; i++)
		{
            if (i >= 7)
			{
                break;
			}
            list.Add(this.Scenarios[i].DisplayName);
		}
        list.Add(ScenarioChart.ScenarioFields[7].Caption);
        return list;
	}

    private string BuildLegendSpec()
	{
		List<string> list = this.GetScenarioLabels();
		// Same eight-slot layout as the render string, with a "::" prefix and display names; one
		// scenario named A gives "::A:", then the Other caption and seven colons.
		string text = "::";
		for (int i = 0; i < 8; i++)
		{
            string text2;
            if (i >= list.Count)
			{
                text2 = string.Empty;
			}
			else
			{
                text2 = list[i];
			}
            text = text + text2 + ":";
		}
		return text;
	}

    internal void ApplyChartToLayers()
	{
		// Without scenarios the chart settings are still applied, but no fields are added.
		bool flag = this.LoadScenarioFunctions();

        foreach (TGIS_LayerVector layer in this.GetTargetLayers())
		{
            this.ApplyChartParams(layer);
            if (flag)
            {
                this.AddScenarioFields(layer);
            }
        }
    }

    private bool LoadScenarioFunctions()
	{
        FormMain formMain = AppContext.MainForm;
        if (this.Scenarios.Count == 0)
        {
            return false;
        }
        string category;
        if (this.GetUseVisibleLayers())
        {
            category = AppConstants.SaveMenuLabel;
        }
        else
        {
            category = AppConstants.PrintMenuTitle;
        }
        for (int i = 0; i < this.Scenarios.Count; i++)
        {
            FileType fileType = formMain.GetContext().GetFileType(this.Scenarios[i].ProjectFile.FilePath);
            // A scenario whose file type or its Prolog is missing gets no function.
            if (fileType != null && fileType.Prolog != null)
            {
                this.Scenarios[i].FunctionKind = fileType.Prolog.FindFunction(fileType, category, true);
                // The index is built only when a function was found; otherwise it becomes null.
                this.Scenarios[i].LocationIndex = this.Scenarios[i].FunctionKind?.BuildIdIndex();
            }
            else
            {
                this.Scenarios[i].FunctionKind = null;
            }
        }
        return true;
    }

    private List<TGIS_LayerVector> GetTargetLayers()
	{
        List<string> list;
        TGIS_LayerVector layer;
        List<TGIS_LayerVector> list2 = new List<TGIS_LayerVector>();
        FormMain formMain = AppContext.MainForm;
        // Only an EPANET engine yields layers; otherwise the list is empty and callers do nothing.
        if (!formMain.IsEpanetEngine())
        {
            return list2;
        }
        if (this.GetUseVisibleLayers())
        {
            list = formMain.MapPanel.GetVisibleLayerNames();
        }
        else
        {
            list = formMain.MapPanel.GetLayerNames();
        }
        for (int i = 0; i < list.Count; i++)
        {
            layer = (TGIS_LayerVector)formMain.GisViewer.Get(list[i]);
            // Names the viewer cannot resolve are skipped.
            if (layer != null)
            {
                list2.Add(layer);
            }
        }
        return list2;
    }

    private void AddScenarioFields(TGIS_LayerVector layer)
	{
        Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(layer);
        // The writer receives the layer's current field map together with all eight scenario
        // fields.
        ChartFieldWriter.AddFields(layer, dictionary, ScenarioChart.ScenarioFields);
    }

    private void ApplyChartParams(TGIS_LayerVector layer)
	{
		for (int i = 0; i < layer.ParamsList.Count; i++)
		{
            TGIS_ParamsSectionVector section = (TGIS_ParamsSectionVector)layer.ParamsList[i];
            section.Chart.Style = this.GetChartStyle();
            section.Chart.Size = this.GetChartSize();
            section.Render.Chart = this.GetRenderField();
            section.Chart.Legend = this.GetLegendText();
            this.ApplyColors(section);
            // When no render string is set, the section's chart values are cleared.
            if (string.IsNullOrEmpty(section.Render.Chart))
			{
                section.Chart.Values = string.Empty;
			}
		}
    }

    private void ApplyColors(TGIS_ParamsSectionVector section)
    {
        // Copies only as many colors as both sides hold: a section with eight slots and three
        // colors has its first three replaced and the rest kept.
        int num = Math.Min(section.Chart.ColorsInternal.Length, this.Colors.Count);
        for (int i = 0; i < num; i++)
        {
            section.Chart.ColorsInternal[i] = this.Colors[i];
        }
    }

    /// <summary>
    /// timeIndex is passed to each scenario's GetLocationValue together with the shape's name.
    /// </summary>
    internal void UpdateShapeFieldValues(int timeIndex)
	{
        List<TGIS_LayerVector> list = this.GetTargetLayers();
        string otherField = ScenarioChart.ScenarioFields[7].Name;

        foreach (TGIS_LayerVector layer in list)
		{
            List<long> list2 = AppHelpers.GetAllShapeIds(layer);
            for (int i = 0; i < list2.Count; i++)
			{
				// GET THE SHAPE
				TGIS_Shape shape = layer.GetShape(list2[i]);
                shape = shape.MakeEditable();

				// GET THE NODE ID
                string text = ShapeExtensions.GetName(shape);

				// declare new percentages
                double num = 100.0;

				// The first seven scenarios take their own fields; the eighth field is Other, the
				// remainder, which holds any further scenarios.
				for (int j = 0; j < 7; j++)
                {
                    if (j >= this.Scenarios.Count)
                    {
                        break;
                    }
                    // Each value is subtracted from 100 and stored unrounded in that scenario's
                    // field.
                    double num2 = this.Scenarios[j].GetLocationValue(timeIndex, text);
                    num -= num2;
                    shape.SetField(ScenarioChart.ScenarioFields[j].Name, num2);
                }
                // The remainder is clamped at zero: values 70 and 45 would leave -15, so Other
                // gets 0, while 40 and 35 leave 25.
                if (num < 0.0)
                {
                    num = 0.0;
                }
                // Only Other is rounded, to two decimals.
                shape.SetField(otherField, Math.Round(num, 2));
			}
		}
	}
}
