/*
 * Launches the main form's modal tool dialogs (flood, erosion, runoff, reporting, import, network
 * editing, DEM, delineation, pipe sizing and scenarios) behind a shared set of guards. Most
 * launchers follow one pattern. They first stop a running animator and return. Then they check
 * that a network or SWMM project and a project file are loaded, and show a message and stop if
 * not. Otherwise they build the dialog, show it modally, dispose it, and route exceptions to
 * AppHelpers.ShowErrorDialog. Layer-targeted tools check the current GIS layer's name index and
 * may offer to switch to the first layer whose index is 0. Before a run, ValidateRunPrerequisites
 * fills in missing rain gages, and RunScenario wraps the scenario dialog in pending and running
 * flags that it restores afterward.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM.Enums;
using PCSWMM.LyrProp;
using PCSWMM;

public partial class FormMain : Form, IProjectProvider, IPanelHost, IProgressBar
{
    /// <summary>
    /// Opens the flood analysis dialog, passing autoEnable into its autoEnableAnalysis property. If
    /// the animator is running, this call only stops it and returns, so the command must be invoked
    /// again to get the dialog; most launchers here open with the same stop-first guard. Without a
    /// loaded network it shows the generic error notice instead.
    /// </summary>
    internal void RunFloodAnalysis(bool autoEnable)
    {
        try
        {
            if (GetAnimator().IsRunning())
            {
                GetAnimator().Stop();
                return;
            }
            if (IsNetworkLoaded)
            {
                ShowRightDock();
                FormFloodAnalysis form = new FormFloodAnalysis(this) { autoEnableAnalysis = autoEnable };
                // A form shown with ShowDialog is not disposed when it closes, so each launcher
                // disposes it explicitly once the dialog returns.
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                ShowErrorNotice();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same guard and dialog sequence as RunFloodAnalysis, opening the erosion dialog with this
    /// form as its host.
    /// </summary>
    internal void RunErosion()
    {
        try
        {
            if (GetAnimator().IsRunning())
            {
                GetAnimator().Stop();
                return;
            }
            if (IsNetworkLoaded)
            {
                ShowRightDock();
                FormErosion form = new FormErosion(this);
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                ShowErrorNotice();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same sequence again, but the runoff dialog is constructed without a reference to this form.
    /// </summary>
    internal void RunRunoff()
    {
        try
        {
            if (GetAnimator().IsRunning())
            {
                GetAnimator().Stop();
                return;
            }
            if (IsNetworkLoaded)
            {
                ShowRightDock();
                FormRunoff form = new FormRunoff();
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                ShowErrorNotice();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Unlike the launchers above, this one does not show the right dock. Its finally block
    /// refreshes the legend on every exit path, including the early return after stopping the
    /// animator and any caught exception.
    /// </summary>
    private void RunFloodTransect()
    {
        try
        {
            if (GetAnimator().IsRunning())
            {
                GetAnimator().Stop();
                return;
            }
            if (IsNetworkLoaded)
            {
                FormFloodTransect form = new FormFloodTransect(this);
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                ShowErrorNotice();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            layerCtrl.LegendView.RefreshLegend();
        }
    }

    /// <summary>
    /// Mirrors RunFloodTransect for the storage creator, including the legend refresh on every exit
    /// path.
    /// </summary>
    private void RunStorageCreator()
    {
        try
        {
            if (GetAnimator().IsRunning())
            {
                GetAnimator().Stop();
                return;
            }
            if (IsNetworkLoaded)
            {
                FormStorageCreator form = new FormStorageCreator();
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                ShowErrorNotice();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            layerCtrl.LegendView.RefreshLegend();
        }
    }

    /// <summary>
    /// Only stops a running animation; when none is running, nothing changes.
    /// </summary>
    internal void ResetIfBusy()
    {
        try
        {
            if (GetAnimator().IsRunning())
            {
                GetAnimator().Stop();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Looks up a report by name through the report manager; what an unknown name yields is decided
    /// by FindReport.
    /// </summary>
    public ReportItem FindItem(string name)
    {
        return GetReportManager().FindReport(name);
    }

    /// <summary>
    /// Adds CanRunAnalysis as a third gate after the animator and network checks. When it fails,
    /// this method returns without a message of its own, leaving any message to CanRunAnalysis and
    /// the calls it makes.
    /// </summary>
    internal void RunReporting()
    {
        try
        {
            if (GetAnimator().IsRunning())
            {
                GetAnimator().Stop();
                return;
            }
            if (IsNetworkLoaded)
            {
                if (!CanRunAnalysis())
                {
                    return;
                }
                ShowRightDock();
                FormReporting form = new FormReporting(this);
                form.ShowDialog();
                form.Dispose();
            }
            else
            {
                ShowErrorNotice();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Decides whether reporting may start. KeepTempFiles on a loaded project file bypasses every
    /// other check. Otherwise, with no project file or no active project, a radar shape file must
    /// exist or a message is shown. Last, a radar load in progress blocks the run. Example:
    /// projectFile null and a shape file present, so the result rests only on
    /// IsBusyWithRadarLoad(true).
    /// </summary>
    private bool CanRunAnalysis()
    {
        if (projectFile != null && projectFile.KeepTempFiles)
        {
            return true;
        }
        if (projectFile == null || GetActiveProject() == null)
        {
            if (!radarData.HasShapeFile())
            {
                FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
                return false;
            }
        }
        if (ProjectCtrl.IsBusyWithRadarLoad(true))
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Opens the import dialog with no preset source and redraws the viewer afterward; an exception
    /// from the dialog goes to the catch before the redraw.
    /// </summary>
    internal void RunImport()
    {
        try
        {
            FormImport form = new FormImport(this);
            form.ShowDialog();
            form.Dispose();
            RefreshViewer();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Opens the import dialog preset to one source type, after engine-specific routing.
    /// </summary>
    internal void ImportFrom(ImportSourceType sourceType)
    {
        FormImport form = null;
        try
        {
            // Time series do not go through FormImport: the graph tab is activated and its own
            // file opening is used, so the finally block sees a null form.
            if (sourceType == ImportSourceType.Timeseries)
            {
                graphTab.Activate();
                Graph.OpenFiles(false);
                return;
            }
            // Under the EPANET engine a HEC-RAS import is refused with a message, and a SWMM4
            // request is rewritten to SWMM5 before the form is configured.
            if (AppContext.MainForm.IsEpanetEngine())
            {
                if (sourceType == ImportSourceType.HECRAS)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("2626"), MessageBoxIcon.Hand);
                    return;
                }
                if (sourceType == ImportSourceType.SWMM4)
                {
                    sourceType = ImportSourceType.SWMM5;
                }
            }
            form = new FormImport(this);
            form.SetSourceType(sourceType);
            form.ShowDialog();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // form stays null after an early return or an exception before construction, hence the
            // null check before Dispose.
            if (form != null)
            {
                form.Dispose();
            }
        }
    }

    /// <summary>
    /// Unlike the other tools, validation opens as a modeless window after the CanEditNetwork
    /// check. FormValidation windows owned by this form are closed first so a new one takes their
    /// place; the loop re-reads OwnedForms on each pass and steps i back after each Close.
    /// </summary>
    private void ShowValidation()
    {
        if (!CanEditNetwork())
        {
            return;
        }
        for (int i = 0; i < OwnedForms.Length; i++)
        {
            if (OwnedForms[i] is FormValidation)
            {
                OwnedForms[i].Close();
                i--;
                if (i < 0)
                {
                    i = 0;
                }
            }
        }
        FormValidation form = new FormValidation(this);
        form.Show();
    }

    /// <summary>
    /// Opens the attribute dialog with no project or layer checks of its own.
    /// </summary>
    private void ShowAttributes()
    {
        try
        {
            FormAttribute form = new FormAttribute(this);
            form.ShowDialog();
            form.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// The inline guard matches CanEditNetwork: the SWMM engine, a loaded project and a project
    /// file, with the KeyStore.FirstKey message when any is missing. The same guard fronts the
    /// conduit offset, align, drop, surcharge, rim, width, delineation and slope tools.
    /// </summary>
    private void ShowSetInverts()
    {
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                FormSetInverts form = new FormSetInverts(this);
                form.ShowDialog();
                form.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Returns true when no project is loaded, so only a loaded project's IsSpecialOptionSet result
    /// can make it false.
    /// </summary>
    public bool HasValidConduits()
    {
        if (GetProject() == null)
        {
            return true;
        }
        return GetProject().IsSpecialOptionSet();
    }

    /// <summary>
    /// Beyond the SWMM guard, the offset dialog opens only when HasValidConduits holds; otherwise
    /// an informational message appears instead of an error.
    /// </summary>
    private void ShowSetConduitOffset()
    {
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                if (HasValidConduits())
                {
                    FormSetConduitOffset form = new FormSetConduitOffset(this);
                    form.ShowDialog();
                    form.Dispose();
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("719"), MessageBoxIcon.Asterisk);
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Same SWMM guard and dialog sequence, opening the conduit alignment form.
    /// </summary>
    private void ShowAlignConduit()
    {
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                FormAlignConduit form = new FormAlignConduit(this);
                form.ShowDialog();
                form.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Same guard and sequence for the drop form.
    /// </summary>
    private void ShowSetDrop()
    {
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                FormSetDrop form = new FormSetDrop(this);
                form.ShowDialog();
                form.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Fills fieldNames with the numeric layer fields the surcharge tool can offer and returns
    /// whether the caller may go on. With no project or a null list it returns false and shows
    /// nothing. A missing or wrongly indexed layer returns false after a message. True comes back
    /// even when nothing was added, leaving the empty case to the caller.
    /// </summary>
    private bool CollectMissingFields(List<string> fieldNames)
    {
        string message = Localizer2.GetLocalizedString("720");
        if (GetProject() == null || fieldNames == null)
        {
            return false;
        }
        TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
        if (layer == null)
        {
            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
            return false;
        }
        int index = GetLayerNameIndex(layer.Name);
        // Only layers whose name index is 1, 3 or 4 are accepted.
        if (index != 3 && index != 1 && index != 4)
        {
            FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
            return false;
        }
        Dictionary<string, string> standardFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        // reverseFields is keyed by the values of standardFields with a case-insensitive comparer,
        // so a layer field matches a standard name under any letter case.
        Dictionary<string, string> reverseFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        FieldCatalog.FillStandardFieldNames(layer, ref standardFields, true);
        foreach (KeyValuePair<string, string> pair in standardFields)
        {
            reverseFields.Add(pair.Value, pair.Key);
        }
        LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);
        for (int i = 0; i < layer.Fields.Count; i++)
        {
            TGIS_FieldInfo info = layer.FieldInfo(i);
            // Only Float and Number fields count. A name is kept when it is not RimElev (ignoring
            // case and outer spaces), is not a standard field value, and is either unknown to the
            // layer config or neither an expression nor a results field. Example: "rimelev", an
            // unconfigured Float "Depth2" and a String field give just "Depth2".
            if (info.FieldType == TGIS_FieldType.Float || info.FieldType == TGIS_FieldType.Number)
            {
                string name = info.Name;
                if (!AppHelpers.EqualsIgnoreCaseTrimmed(name, "RimElev") && !reverseFields.ContainsKey(name))
                {
                    TField field = config.FindFieldAny(name);
                    if (field == null || (!field.IsExpression && !field.IsResults))
                    {
                        fieldNames.Add(name);
                    }
                }
            }
        }
        return true;
    }

    /// <summary>
    /// Collects candidate fields, then opens the surcharge dialog with them. When
    /// CollectMissingFields returns false, this method returns without another message; when it
    /// returns true with nothing found, a three-part message is shown.
    /// </summary>
    private void ShowSetSurcharge()
    {
        List<string> fieldNames = new List<string>();
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                if (!CollectMissingFields(fieldNames))
                {
                    return;
                }
                if (fieldNames.Count == 0)
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("721") + Localizer2.GetLocalizedString("725") + Localizer2.GetLocalizedString("724"), MessageBoxIcon.Hand);
                    return;
                }
                FormSetSurchargeEl form = new FormSetSurchargeEl(this) { FieldNames = fieldNames.ToArray() };
                form.ShowDialog();
                form.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Builds the column list for the rim dialog from the current layer, using the same 1, 3 or 4
    /// layer-index gate as CollectMissingFields but a different field filter.
    /// </summary>
    private void ShowSetRim()
    {
        string message = Localizer2.GetLocalizedString("726");
        List<string> fieldNames = new List<string>();
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
                if (layer == null)
                {
                    FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                    return;
                }
                int index = GetLayerNameIndex(layer.Name);
                if (index != 3 && index != 1 && index != 4)
                {
                    FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                    return;
                }
                Dictionary<string, string> standardFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                Dictionary<string, string> reverseFields = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                FieldCatalog.FillStandardFieldNames(layer, ref standardFields, true);
                foreach (KeyValuePair<string, string> pair in standardFields)
                {
                    reverseFields.Add(pair.Value, pair.Key);
                }
                for (int i = 0; i < layer.Fields.Count; i++)
                {
                    TGIS_FieldInfo info = layer.FieldInfo(i);
                    if (info.FieldType == TGIS_FieldType.Float || info.FieldType == TGIS_FieldType.Number)
                    {
                        string name = info.Name;
                        // RimElev is kept here and always added with that exact spelling whatever
                        // its case or padding in the layer. Other numeric fields are kept only if
                        // they are not standard fields, with no expression or results check.
                        // Example: " rimelev " and a custom Float "Top" yield ["RimElev", "Top"].
                        if (AppHelpers.EqualsIgnoreCaseTrimmed(name, "RimElev"))
                        {
                            fieldNames.Add("RimElev");
                        }
                        else if (!reverseFields.ContainsKey(name))
                        {
                            fieldNames.Add(name);
                        }
                    }
                }
                // An empty list gets the same message as an unusable layer.
                if (fieldNames.Count == 0)
                {
                    FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                    return;
                }
                FormSetRim form = new FormSetRim(this) { legacyColumnHeaders = fieldNames.ToArray() };
                form.ShowDialog();
                form.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Opens the DEM elevation dialog in any project state. When the current layer is a vector
    /// layer with a default point type, its name is passed as the preferred point layer.
    /// </summary>
    private void ShowDemElevation()
    {
        try
        {
            TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
            FormDEMelev form = new FormDEMelev(this);
            if (layer != null && VectorLayerExtensions.HasDefaultPointType(layer))
            {
                form.PreferredPointLayer = layer.Name;
            }
            form.ShowDialog();
            form.Dispose();
            form = null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Width setting accepts a layer the mapper reports as a subcatchment layer, or one whose name
    /// index is 0. For anything else the user can cancel, or accept and have the first index-0
    /// layer made current. The dialog then opens whether or not such a layer was found.
    /// </summary>
    private void ShowSetWidth()
    {
        bool isTarget = true;
        string message = string.Concat(Localizer2.GetLocalizedString("727"), "\r\n\r\n", Localizer2.GetLocalizedString("728"));
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
                if (layer == null)
                {
                    isTarget = false;
                }
                else if (!GetLayerMapper().IsSubcatchmentLayer(layer) && GetLayerNameIndex(layer.Name) != 0)
                {
                    isTarget = false;
                }
                if (!isTarget)
                {
                    if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.OkCancel, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Cancel)
                    {
                        return;
                    }
                    SelectFirstSubcatchmentLayer();
                }
                FormSetWidth form = new FormSetWidth(this);
                form.ShowDialog();
                form.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Walks the viewer's layers in list order and makes the first one with name index 0 current,
    /// then reloads layer state. With no match, the current layer stays as it was.
    /// </summary>
    private void SelectFirstSubcatchmentLayer()
    {
        for (int i = 0; i < gisViewer.Items.Count; i++)
        {
            TGIS_Layer layer = (TGIS_Layer)gisViewer.Items.get_Items(i);
            if (GetLayerNameIndex(layer.Name) == 0)
            {
                SetCurrentLayer(layer);
                ReloadLayerState();
                break;
            }
        }
    }

    /// <summary>
    /// The settings are taken from the dialog before it is disposed. Delineation then runs after
    /// the dialog has closed, and only when the settings' projectionChanged flag is set.
    /// </summary>
    private void ShowDelineation()
    {
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                FormDelineation form = new FormDelineation();
                form.ShowDialog();
                WatershedDelineator delineator = form.CurrentSettings;
                form.Dispose();
                if (delineator.projectionChanged)
                {
                    delineator.Delineate();
                }
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Like ShowSetWidth, except only a name index of 0 qualifies; the layer mapper is not
    /// consulted.
    /// </summary>
    private void ShowDemSlope()
    {
        bool isTarget = true;
        string message = Localizer2.GetLocalizedString("728");
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            try
            {
                TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
                if (layer == null || GetLayerNameIndex(layer.Name) != 0)
                {
                    isTarget = false;
                }
                if (!isTarget)
                {
                    if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.OkCancel, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Cancel)
                    {
                        return;
                    }
                    SelectFirstSubcatchmentLayer();
                }
                FormDEMSlope form = new FormDEMSlope();
                form.ShowDialog();
                form.Dispose();
            }
            catch (Exception ex)
            {
                AppHelpers.ShowErrorDialog(ex, null);
            }
            return;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// EnsureEditableLayer handles the project check and any layer switch, so the outlet dialog
    /// opens only once a suitable layer is current.
    /// </summary>
    private void ShowSetOutlet()
    {
        try
        {
            if (!EnsureEditableLayer(true))
            {
                return;
            }
            FormSetOutlet form = new FormSetOutlet(this);
            form.ShowDialog();
            form.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Same gate as ShowSetOutlet, opening the outlet check form.
    /// </summary>
    private void ShowCheckOutlet()
    {
        try
        {
            if (!EnsureEditableLayer(true))
            {
                return;
            }
            FormCheckOutlet form = new FormCheckOutlet(this);
            form.ShowDialog();
            form.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Requires the SWMM engine, a loaded project and a project file, and shows the
    /// KeyStore.FirstKey message when any is missing.
    /// </summary>
    private bool CanEditNetwork()
    {
        if (IsSwmmEngine() && GetProject() != null && projectFile != null)
        {
            return true;
        }
        FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
        return false;
    }

    /// <summary>
    /// Looser than CanEditNetwork: with a project file present, a SWMM project under the SWMM
    /// engine or an EPANET project under the EPANET engine is enough.
    /// </summary>
    private bool HasEditableTarget()
    {
        bool hasTarget = false;
        if (projectFile != null)
        {
            if (IsSwmmEngine() && GetProject() != null)
            {
                hasTarget = true;
            }
            else if (IsEpanetEngine() && GetEpanetProject() != null)
            {
                hasTarget = true;
            }
        }
        if (!hasTarget)
        {
            FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true only when the current layer suits the subcatchment tools. With allowMapped, a
    /// layer the mapper reports as a subcatchment layer passes at once. Otherwise only a name index
    /// of 0 passes. Anything else brings an OK/Cancel question, and OK selects the first index-0
    /// layer.
    /// </summary>
    private bool EnsureEditableLayer(bool allowMapped)
    {
        if (!CanEditNetwork())
        {
            return false;
        }
        bool isTarget = true;
        string message = Localizer2.GetLocalizedString("728");
        if (GetProject() == null)
        {
            return false;
        }
        TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
        if (layer == null)
        {
            isTarget = false;
        }
        else
        {
            if (allowMapped && GetLayerMapper().IsSubcatchmentLayer(layer))
            {
                return true;
            }
            if (GetLayerNameIndex(layer.Name) != 0)
            {
                isTarget = false;
            }
        }
        if (!isTarget)
        {
            if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.OkCancel, MessageBoxIcon.Question) == PCSWMM.Utility.DlgResult.Cancel)
            {
                return false;
            }
            SelectFirstSubcatchmentLayer();
        }
        // The current layer is read again after a possible switch, so with no index-0 layer in the
        // viewer the result is still false after the user accepts.
        layer = GetCurrentLayer() as TGIS_LayerVector;
        return layer != null && GetLayerNameIndex(layer.Name) == 0;
    }

    /// <summary>
    /// Gated the same way as the outlet tools.
    /// </summary>
    private void ShowSubSchematic()
    {
        try
        {
            if (!EnsureEditableLayer(true))
            {
                return;
            }
            FormSubSchematic form = new FormSubSchematic(this);
            form.ShowDialog();
            form.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Uses HasEditableTarget, so renumbering is available under either engine.
    /// </summary>
    private void ShowRenumber()
    {
        try
        {
            if (!HasEditableTarget())
            {
                return;
            }
            FormRenumber form = new FormRenumber(this);
            form.ShowDialog();
            form.Dispose();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// The current layer must be a vector layer whose default shape type is Polygon; anything else,
    /// including no layer, shows the same message.
    /// </summary>
    private void CleanPolygon()
    {
        TGIS_LayerVector layer = null;
        string message = Localizer2.GetLocalizedString("710");
        try
        {
            TGIS_LayerVector current = GetCurrentLayer() as TGIS_LayerVector;
            if (current != null)
            {
                layer = current;
                if (layer.DefaultShapeType != TGIS_ShapeType.Polygon)
                {
                    layer = null;
                }
            }
            if (layer == null)
            {
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            // The triangulator is shared with the dialog. After the dialog closes, ExecuteAsync is
            // called if it still reports IsBusy, and the finally block refreshes the legend on
            // every path.
            PolygonTriangulator cleaner = new PolygonTriangulator(layer);
            FormCleanPolygon form = new FormCleanPolygon(this, cleaner);
            form.ShowDialog();
            form.Dispose();
            if (cleaner.IsBusy)
            {
                cleaner.ExecuteAsync();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            layerCtrl.LegendView.RefreshLegend();
        }
    }

    /// <summary>
    /// Under EPANET, the layer named ModelConstants.ObjectGroupNames[3] is made current first, so
    /// the check below applies to it rather than to the user's selection. The layer passes if
    /// IsKindFiveIndex or IsKindZeroIndex accepts its name index, or if the mapper reports it as a
    /// subcatchment layer.
    /// </summary>
    private void ShowSetArea()
    {
        if (!HasEditableTarget())
        {
            return;
        }
        if (IsEpanetEngine())
        {
            SetCurrentLayer(VectorLayerExtensions.FindLayerByName(gisViewer, ModelConstants.ObjectGroupNames[3]));
        }
        string message = Localizer2.GetLocalizedString("729") + Localizer2.GetLocalizedString("730");
        TGIS_LayerVector layer = GetCurrentLayer() as TGIS_LayerVector;
        if (layer != null)
        {
            int index = GetLayerNameIndex(layer.Name);
            if (!IsKindFiveIndex(index) && !IsKindZeroIndex(index) && !GetLayerMapper().IsSubcatchmentLayer(layer))
            {
                FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
                return;
            }
            FormSetArea form = new FormSetArea(this);
            form.ShowDialog();
            form.Dispose();
            return;
        }
        FormMessage.ShowTextWithIcon(message, MessageBoxIcon.Hand);
    }

    /// <summary>
    /// Needs a viewer layer named AppConstants.ObjectTypeNames[5] and simulation output from
    /// GetContext; the missing-output message includes the project's output file path. Exceptions
    /// here are written to the console rather than shown in a dialog.
    /// </summary>
    private void ShowPipeSizing()
    {
        try
        {
            if ((TGIS_LayerVector)gisViewer.Get(AppConstants.ObjectTypeNames[5]) == null)
            {
                FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("731"), MessageBoxIcon.Hand);
                return;
            }
            if (GetContext().GetOutput() == null)
            {
                FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("1905"), projectFile.OutputFilePath) + "\r\n\r\n" + Localizer2.GetLocalizedString("732") + "\r\n\r\n" + Localizer2.GetLocalizedString("733"), MessageBoxIcon.Hand);
                return;
            }
            FormPipeSizing form = new FormPipeSizing(this);
            form.ShowDialog();
            form.Dispose();
        }
        catch (Exception ex)
        {
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Clamps ExtentHistoryIndex into the history range before applying that extent. Example: with
    /// Count 3 and index 5, the index becomes 2. With an empty history it goes to -1, then 0, and
    /// the range check skips the assignment, so the extent and HasVisibleLayers stay as they were.
    /// </summary>
    private void RestoreVisibleExtent()
    {
        try
        {
            if (ExtentHistoryIndex >= ExtentHistory.Count)
            {
                ExtentHistoryIndex = ExtentHistory.Count - 1;
            }
            if (ExtentHistoryIndex < 0)
            {
                ExtentHistoryIndex = 0;
            }
            if (ExtentHistoryIndex >= 0 && ExtentHistoryIndex < ExtentHistory.Count)
            {
                HasVisibleLayers = true;
                gisViewer.VisibleExtent = ExtentHistory[ExtentHistoryIndex];
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Under EPANET no checks apply. Under SWMM, rain gages must be assigned first, and the mesh
    /// builder is validated only when enabled. The first failure stops the chain.
    /// </summary>
    private bool ValidateRunPrerequisites()
    {
        if (IsEpanetEngine())
        {
            return true;
        }
        if (!AssignRainGages())
        {
            return false;
        }
        if (GetMeshBuilder().IsEnabled && !GetMeshBuilder().ValidateAll())
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Returns true only when every shape in the layer named ObjectTypeNames[0] has a rain gage,
    /// counting any fill the user accepts. A missing layer also gives false.
    /// </summary>
    private bool AssignRainGages()
    {
        List<long> missingIds = new List<long>();
        Dictionary<string, int> gages = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        TGIS_LayerVector layer = (TGIS_LayerVector)gisViewer.Get(AppConstants.ObjectTypeNames[0]);
        if (layer == null)
        {
            return false;
        }
        List<long> shapeIds = AppHelpers.GetAllShapeIds(layer);
        TGIS_Shape shape;
        string gage;
        for (int i = 0; i < shapeIds.Count; i++)
        {
            shape = layer.GetShape(shapeIds[i]);
            shape = shape.MakeEditable();
            gage = AppHelpers.GetShapeFieldString(shape, "RainGage");
            // Blank, whitespace and "*" values count as missing. gages collects the distinct names
            // in use case-insensitively, so "R1" and "r1" count once.
            if (!string.IsNullOrWhiteSpace(gage) && gage != "*")
            {
                if (!gages.ContainsKey(gage))
                {
                    gages.Add(gage, i);
                }
            }
            else
            {
                missingIds.Add(shapeIds[i]);
            }
        }
        if (missingIds.Count > 0)
        {
            string instruction;
            if (missingIds.Count == 1)
            {
                instruction = Localizer2.GetLocalizedString("734");
            }
            else
            {
                instruction = string.Format(Localizer2.GetLocalizedString("735"), missingIds.Count);
            }
            gage = null;
            // A single gage is offered when the project list at index 2 has exactly one key, or
            // failing that, when the shapes use exactly one distinct name. Example: 10 shapes, 3
            // missing, the rest "R1", and two entries in that list; "R1" is offered for the 3
            // shapes.
            if (GetProject().Lists[2].Count == 1)
            {
                foreach (string key in GetProject().Lists[2].Keys)
                {
                    gage = key;
                }
            }
            else if (gages.Count == 1)
            {
                foreach (string key in gages.Keys)
                {
                    gage = key;
                }
            }
            if (gage != null)
            {
                TaskDialog dialog = new TaskDialog(this);
                dialog.AddCommand(0, PCSWMM.Properties.Resources.raingage48, gage, string.Format(Localizer2.GetLocalizedString("736"), gage, missingIds.Count));
                dialog.AddCommand(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("737"));
                dialog.Setup(TaskDialogTitle, instruction, null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 0);
                int choice = dialog.ShowModal();
                // Any result other than command 0 stops the run with false.
                if (choice != 0)
                {
                    return false;
                }
                // The RainGage fields are looked up once and reused for each shape, and the status
                // is refreshed after all are set, so the method then returns true.
                List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, "RainGage");
                for (int i = 0; i < missingIds.Count; i++)
                {
                    shape = layer.GetShape(missingIds[i]);
                    shape = shape.MakeEditable();
                    SetShapeAttribute(shape, "RainGage", gage, true, fields, false);
                }
                RefreshStatusSafe(true);
            }
            else
            {
                // With no single gage to offer, the user can have the missing shapes selected and
                // their layer made current for editing. This branch returns false either way, so
                // the run does not proceed.
                TaskDialog dialog = new TaskDialog(this);
                dialog.AddCommand(0, PCSWMM.Properties.Resources.select48, Localizer2.GetLocalizedString("738"), Localizer2.GetLocalizedString("739"));
                dialog.AddCommand(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), Localizer2.GetLocalizedString("740"));
                dialog.Setup(TaskDialogTitle, instruction, null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 0);
                int choice = dialog.ShowModal();
                if (choice == 0)
                {
                    layer.DeselectAll();
                    VectorLayerExtensions.SetShapesSelected(layer, missingIds, true);
                    if (GetCurrentLayer() != layer)
                    {
                        SetCurrentLayer(layer);
                    }
                    RefreshAttributesAsync();
                }
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the given scenarios in a modal dialog and returns its result; a null or empty list
    /// returns Cancel without saving. The project is saved first. IsScenarioPending is set for the
    /// duration, and finally restores it together with IsScenarioRunning. If scenarios are shown in
    /// the graph, its refresh timer is paused meanwhile.
    /// </summary>
    internal DialogResult RunScenario(List<int> scenarioIndexes, bool promptSerial = true)
    {
        if (scenarioIndexes != null && scenarioIndexes.Count != 0)
        {
            SaveProject();
            bool wasPending = IsScenarioPending;
            IsScenarioPending = true;
            DialogResult result = DialogResult.Cancel;
            bool showScenarios = Graph.IsShowScenariosChecked();
            bool wasRunning = IsScenarioRunning;
            // Under EPANET, IsScenarioRunning is forced on and no prompt is shown; wasRunning was
            // captured beforehand, so finally puts back the earlier value.
            if (IsEpanetEngine())
            {
                IsScenarioRunning = true;
                promptSerial = false;
            }
            try
            {
                if (showScenarios)
                {
                    Graph.SetRefreshTimerEnabled(false);
                }
                if (promptSerial)
                {
                    PromptSerialRun();
                    // PromptSerialRun may turn IsScenarioRunning off. Refreshing wasRunning here
                    // keeps that change after finally instead of reverting it.
                    wasRunning = IsScenarioRunning;
                }
                FormRunScenario form = new FormRunScenario(this, scenarioIndexes, true);
                result = form.ShowDialog();
                form.Dispose();
                Graph.RefreshView(true);
            }
            finally
            {
                IsScenarioPending = wasPending;
                IsScenarioRunning = wasRunning;
                if (showScenarios)
                {
                    Graph.SetRefreshTimerEnabled(true);
                }
            }
            return result;
        }
        return DialogResult.Cancel;
    }

    /// <summary>
    /// Acts only while IsScenarioRunning is set. The two-command dialog appears while
    /// ShowSerialRunPrompt is true, and its choice is stored in SerialRunChoice. Once the
    /// verification box is ticked, later calls skip the dialog and reuse the stored choice.
    /// </summary>
    internal void PromptSerialRun()
    {
        if (IsScenarioRunning)
        {
            if (ShowSerialRunPrompt)
            {
                TaskDialog dialog = new TaskDialog(this);
                string title = Localizer2.GetLocalizedString("8780");
                string description = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("8781"), false);
                dialog.AddCommand(0, null, title, description);
                title = Localizer2.GetLocalizedString("8782");
                description = ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("8783"), false);
                dialog.AddCommand(1, null, title, description);
                dialog.Setup(projectFile.ProjectName, Localizer2.GetLocalizedString("8784"), null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 0);
                dialog.SetVerificationText(Localizer2.GetLocalizedString("5551"));
                dialog.SetWidth(AppHelpers.ScaleHorizontal(518));
                SerialRunChoice = dialog.ShowModal();
                if (dialog.IsVerificationChecked())
                {
                    ShowSerialRunPrompt = false;
                }
            }
            // Choice 0 turns IsScenarioRunning off, writes that value to the registry under
            // General, Serial Run, and refreshes the button panel; any other choice leaves the
            // flag set.
            if (SerialRunChoice == 0)
            {
                IsScenarioRunning = false;
                AppHelpers.WriteRegistryObject(null, "General", "Serial Run", IsScenarioRunning);
                RefreshButtonPanel();
            }
        }
    }
}
