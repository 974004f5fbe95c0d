/*
 * Handles the reporting part of the options editor: it keeps the report start in step with the
 * analysis start, edits the subcatchment, node and link name lists, and writes them back to the
 * project. The remove and clear handlers choose their list box from the tab selected in
 * ntcReporting, and the edit handler also picks that tab's "all" checkbox. Every edit that changes
 * a list sets the shared isChanged flag. SaveReportSettings reads that flag to decide whether to
 * copy anything into the project, so the edits must come before the save.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Linq;

using Nevron.UI.WinForm.Controls;

public partial class FormOptionsEditor : HelpAwareForm
{
    #region General Report - Date Time Updates

    /// <summary>
    /// change time to be the same as Report Start when checkbox is checked
    /// </summary>
    void timStartAnalysis_ValueChanged(object sender, EventArgs e)
    {
        // The sync runs first, so the duration text is refreshed after any copy into the report
        // start pickers.
        SyncReportTimes();
        UpdateDurationText();
    }

    /// <summary>
    /// Sync the time for Reporting
    /// </summary>
    private void SyncReportTimes()
    {
        // When chkSync is unchecked, the report start date and time keep their own values.
        if (chkSync.Checked)
        {
            // Date and time are held in separate pickers, so both must be copied to move the whole
            // start moment.
            datStartReport.Value = datStartAnalysis.Value;
            timStartReport.Value = this.timStartAnalysis.Value;
        }
    }

    #endregion

    #region Report For Sub, Nodes, Links

    /// <summary>
    /// user wants to add by hand
    /// </summary>
    private void btnEdit_Click(object sender, EventArgs e)
    {
        try
        {
            NCheckBox chk = null;
            NListBox lst1 = null;
            // Each tab maps to one list box and its "all" checkbox. Any other tab leaves both
            // null, and the click does nothing.
            if (ntcReporting.SelectedTab == ntpSubcatch)
            {
                lst1 = lstSub;
                chk = chkAllSub;
            }

            else if (ntcReporting.SelectedTab == ntpNodes)
            {
                lst1 = lstNodes;
                chk = chkAllNodes;
            }

            else if (ntcReporting.SelectedTab == ntpLinks)
            {
                lst1 = lstLinks;
                chk = chkAllLinks;
            }

            if (lst1 != null && chk != null)
            {
                // The tab's text becomes the editor title. Only a confirmed edit unchecks the
                // "all" box and marks the options changed. A cancelled edit leaves the list and
                // both flags as they were.
                if (ParseItemsFromText(lst1, ntcReporting.SelectedTab.Text))
                {
                    chk.Checked = false;
                    isChanged = true;
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Shows a text editor filled with the current names. On OK it rebuilds the list from the typed
    /// text and returns true; on cancel it returns false and leaves the list alone.
    /// </summary>
    private bool ParseItemsFromText(NListBox listbox1, string title)
    {
        FormTextEditor frmTextEditor = new FormTextEditor(this, false, title);

        frmTextEditor.SetText(JoinItemsToText(listbox1));
        string[] arr;

        if (frmTextEditor.ShowDialog() != DialogResult.OK)
        {
            return false;
        }
        // Names may be split by spaces, commas, tabs or line breaks, and empty pieces are dropped.
        // For example, "N1,, n1\r\nN2" gives the pieces N1, n1 and N2.
        char[] separators = { ' ', ',', '\t', '\r', '\n' };
        arr = frmTextEditor.GetText().Split(separators, StringSplitOptions.RemoveEmptyEntries);

        // Only the keys are checked, and they compare case-insensitively. The first spelling of a
        // name is kept, so the example above yields N1 and N2.
        Dictionary<string, int> dInfo = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        // The list is cleared only after OK. Confirming an empty text therefore empties the list.
        listbox1.Items.Clear();
        for (int i = 0; i < arr.Length; i++)
        {
            if (!dInfo.ContainsKey(arr[i]))
            {
                listbox1.Items.Add(arr[i]);
                dInfo.Add(arr[i], i);
            }
        }

        return true;
    }

    /// <summary>
    /// Joins item texts with single spaces and no trailing space, giving "" for an empty list.
    /// Space is one of the split characters, so this text parses back into the same names.
    /// </summary>
    private string JoinItemsToText(NListBox listbox1)
    {
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < listbox1.Items.Count; i++)
        {
            if (i == 0)
            {
                sb.Append(listbox1.Items[i].Text);
            }
            else
            {
                sb.Append(" " + listbox1.Items[i].Text);
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// user wants to add all of a type
    /// </summary>
    private void btnAdd_Click(object sender, EventArgs e)
    {
        try
        {
            NListBox listbox1 = null;
            List<string> objList = new List<string>();

            // Each tab takes its names from a different main form layer: first for subcatchments,
            // lower for nodes, upper for links. If that layer gives null or no keys, an error is
            // shown and the list is not touched.
            if (ntcReporting.SelectedTab == ntpSubcatch)
            {
                listbox1 = lstSub;
                objList = mainForm.GetFirstLayerShapeKeys();

                if (objList != null && objList.Count > 0)
                {
                    chkAllSub.Checked = false;
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4190"), MessageBoxIcon.Error);
                    return;
                }
            }
            else if (ntcReporting.SelectedTab == ntpNodes)
            {
                listbox1 = lstNodes;
                objList = mainForm.GetLowerLayerShapeKeys();

                if (objList != null && objList.Count > 0)
                {
                    chkAllNodes.Checked = false;
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4191"), MessageBoxIcon.Error);
                    return;
                }
            }
            else if (ntcReporting.SelectedTab == ntpLinks)
            {
                listbox1 = lstLinks;
                objList = mainForm.GetUpperLayerShapeKeys();

                if (objList != null && objList.Count > 0)
                {
                    chkAllLinks.Checked = false;
                }
                else
                {
                    FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4192"), MessageBoxIcon.Error);
                    return;
                }
            }

            // If no reporting tab matched, objList is still the empty list created above, so this
            // block is skipped.
            if (listbox1 != null && objList.Count > 0)
            {
                // The names already in the list are gathered and passed with the layer keys to
                // AddAllObjects.
                Dictionary<string, int> existing = GetCurLstNames(listbox1);
                AddAllObjects(listbox1, objList, existing);
                isChanged = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// user wants to remove a name
    /// </summary>
    private void btnRemove_Click(object sender, EventArgs e)
    {
        // Uses the same tab-to-list mapping as the edit button. No "all" checkbox is involved
        // here.
        NListBox listbox1 = null;
        if (ntcReporting.SelectedTab == ntpSubcatch)
        {
            listbox1 = lstSub;
        }
        else if (ntcReporting.SelectedTab == ntpNodes)
        {
            listbox1 = lstNodes;
        }
        else if (ntcReporting.SelectedTab == ntpLinks)
        {
            listbox1 = lstLinks;
        }
        if (listbox1 != null)
        {
            RemoveSelectedItems(listbox1);
        }
    }

    /// <summary>
    /// Removes every selected item. It returns without marking a change when the list is empty or
    /// nothing is selected.
    /// </summary>
    private void RemoveSelectedItems(NListBox listbox1)
    {
        if (listbox1.Items.Count == 0 || listbox1.SelectedIndices.Count == 0)
        {
            return;
        }
        // The selected indices are copied out first, because removing items changes the live
        // SelectedIndices collection.
        int[] rowsDeleted = new int[listbox1.SelectedIndices.Count];

        for (int i = 0; i < listbox1.SelectedIndices.Count; i++)
        {
            rowsDeleted[i] = listbox1.SelectedIndices[i];
        }

        //sort the rowsDeleted
        Array.Sort(rowsDeleted);

        // Removing from the highest index down keeps the lower indices valid. With items 1 and 4
        // selected, item 4 goes first, then item 1.
        for (int i = rowsDeleted.Length - 1; i >= 0; i--)
        {
            listbox1.Items.RemoveAt(rowsDeleted[i]);
        }

        isChanged = true;

    }

    /// <summary>
    /// user wants to clear names
    /// </summary>
    private void btnClear_Click(object sender, EventArgs e)
    {
        NListBox listbox1 = null;
        if (ntcReporting.SelectedTab == ntpSubcatch)
        {
            listbox1 = lstSub;
        }
        else if (ntcReporting.SelectedTab == ntpNodes)
        {
            listbox1 = lstNodes;
        }
        else if (ntcReporting.SelectedTab == ntpLinks)
        {
            listbox1 = lstLinks;
        }
        if (listbox1 != null)
        {
            ClearItems(listbox1);
        }
    }

    /// <summary>
    /// An empty list returns early, so clearing it does not mark the options as changed.
    /// </summary>
    private void ClearItems(NListBox listbox1)
    {
        if (listbox1.Items.Count == 0)
        {
            return;
        }

        listbox1.Items.Clear();
        isChanged = true;
    }

    #endregion

    //main save update function
    private void SaveReportSettings()
    {
        //link
        if (chkAllLinks.Checked != mainForm.GetProject().ReportAllLinks)
        {
            // A checkbox that differs from the project's stored setting counts as a change, even
            // if no list was edited.
            isChanged = true;
        }
        //node
        if (chkAllNodes.Checked != mainForm.GetProject().ReportAllNodes)
        {
            isChanged = true;
        }
        //subcatch
        if (chkAllSub.Checked != mainForm.GetProject().ReportAllSub)
        {
            isChanged = true;
        }

        // With no change, the project is left entirely as it was, including its residence time
        // nodes.
        if (!isChanged)
        {
            return;
        }

        //update all
        if (chkAllSub.Checked)
        {
            mainForm.GetProject().ReportAllSub = true;
            // When reporting all of a kind, the stored names are cleared rather than kept
            // alongside the flag.
            mainForm.GetProject().SubNames.Clear();
        }
        else
        {
            mainForm.GetProject().ReportAllSub = false;
            // The stored names are replaced with the list box contents, in the order shown.
            mainForm.GetProject().SubNames.Clear();
            for (int i = 0; i < lstSub.Items.Count; i++)
            {
                mainForm.GetProject().SubNames.Add(lstSub.Items[i].Text);
            }
        }

        //update all
        if (chkAllNodes.Checked)
        {
            mainForm.GetProject().ReportAllNodes = true;
            mainForm.GetProject().NodeNames.Clear();
        }
        else
        {
            mainForm.GetProject().ReportAllNodes = false;
            mainForm.GetProject().NodeNames.Clear();
            for (int i = 0; i < lstNodes.Items.Count; i++)
            {
                mainForm.GetProject().NodeNames.Add(lstNodes.Items[i].Text);
            }
        }

        //update all
        if (chkAllLinks.Checked)
        {
            mainForm.GetProject().ReportAllLinks = true;
            mainForm.GetProject().LinkNames.Clear();
        }
        else
        {
            mainForm.GetProject().ReportAllLinks = false;
            mainForm.GetProject().LinkNames.Clear();
            for (int i = 0; i < lstLinks.Items.Count; i++)
            {
                mainForm.GetProject().LinkNames.Add(lstLinks.Items[i].Text);
            }
        }

        // Residence time nodes are written only on this path, after the change check has passed.
        SaveResidenceTimeNodes();

    }

    #region Load Names

    /// <summary>
    /// Appends the project's residence time nodes to whatever the list box already holds; it does
    /// not clear the list first.
    /// </summary>
    private void LoadResidenceTimeNodes()
    {
        for (int i = 0; i < mainForm.GetProject().ResidenceTimeNodes.Count; i++)
        {
            lstResidenceTimeNodes.Items.Add(mainForm.GetProject().ResidenceTimeNodes[i]);
        }
    }

    private void SaveResidenceTimeNodes()
    {
        // Replaces the project's list with the list box texts, in order.
        mainForm.GetProject().ResidenceTimeNodes.Clear();
        for (int i = 0; i < lstResidenceTimeNodes.Items.Count; i++)
        {
            mainForm.GetProject().ResidenceTimeNodes.Add(lstResidenceTimeNodes.Items[i].Text);
        }
    }
    #endregion

    /// <summary>
    /// The designer components are disposed only when disposing is true, then the base form
    /// finishes its own disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }
}
