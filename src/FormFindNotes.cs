/*
 * Runs a case-insensitive text search over the project's description and notes, and over the
 * general and user notes of the objects in project lists 3 through 12. The matches appear in a
 * multi-select gallery. Search fills the results list, and the panel shows it either whole or in
 * pages of 1000, with a trailing placeholder item that loads more. Delete removes the selected
 * notes from their source and from both the panel and results, which are kept index-aligned; when
 * every item is selected through the checkbox it uses DeleteAllResults instead. The select-all
 * checkbox and the panel's selection event keep each other in step through the updatingSelection
 * flag, and UpdateSummary recounts after searches and deletions.
 */
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;

/// <summary>
/// Dialog owned by the main form; it reads and edits the project by calling formMain.GetProject()
/// on each access rather than keeping a reference.
/// </summary>
public class FormFindNotes : HelpAwareForm
{
    /// <summary>
    /// Static, so the query outlives the dialog and is searched again when a new instance is shown;
    /// it is null on first use, which Search treats as match-all.
    /// </summary>
    private static string lastQuery;

    private FormMain formMain;

    /// <summary>
    /// Page length for ShowNextPage; Search only pages once results reach twice this (2000), so
    /// 1999 results are shown in one go.
    /// </summary>
    private const int PageSize = 1000;

    /// <summary>
    /// Set while ItemSelectionChanged mirrors the panel's selection into chkSelectAll, so
    /// chkSelectAll_CheckedChanged ignores that change instead of reselecting every item.
    /// </summary>
    private bool updatingSelection;

    /// <summary>
    /// Placeholder appended after a page when more results remain; clicking it without modifier
    /// keys shows the next page, and ShowNextPage rewrites its text each time.
    /// </summary>
    private NoteItem moreItem;

    /// <summary>
    /// All matches in display order; the delete code relies on panel item i being results[i] and
    /// removes the same index from both.
    /// </summary>
    private List<NoteItem> results;

    /// <summary>
    /// How many results ShowNextPage has put in the panel; it stays 0 when Search shows everything
    /// at once.
    /// </summary>
    private int shownCount;

    /// <summary>
    /// Description count from the last UpdateSummary; DeleteAllResults shows it in its dialog, so
    /// it must be recounted whenever results change.
    /// </summary>
    private int descriptionCount;

    /// <summary>
    /// Non-description count, set alongside descriptionCount.
    /// </summary>
    private int noteCount;

    private IContainer components;

    private Label lblResults;

    private CaptionTextBox txtQuery;

    private NButton btnFind;

    private NoteGalleryPanel pnlNotes;

    private NButton btnDelete;

    private NButton btnSelect;

    private NButton btnClose;

    private NCheckBox chkSelectAll;

    private Label lblSummary;

    /// <summary>
    /// Builds the form, localizes captions and wires the handlers; the search itself waits for the
    /// Shown event.
    /// </summary>
    public FormFindNotes()
    {
        HelpTopic = 98;
        this.results = new List<NoteItem>();
        // The placeholder gets its own blank note and target object because ShowNextPage writes
        // its caption into the note contents, the note author and the target ID.
        this.moreItem = new NoteItem(new TNote());
        this.moreItem.GetNote().IsResults = true;
        this.moreItem.SetTarget(new TObject());
        this.InitializeComponent();
        this.btnFind.Text = Localizer2.GetLocalizedString("2052");
        this.btnDelete.Text = Localizer2.GetLocalizedString("35");
        this.btnSelect.Text = Localizer2.GetLocalizedString("1285");
        this.btnClose.Text = Localizer2.GetLocalizedString("199");
        this.chkSelectAll.Text = Localizer2.GetLocalizedString("13");
        this.lblResults.Text = Localizer2.GetLocalizedString("8868");
        this.Text = Localizer2.GetLocalizedString("8869");
        this.lblSummary.Text = string.Empty;
        this.lblSummary.ForeColor = Nevron.UI.NColorHelper.ToGrayScale(Nevron.UI.WinForm.Controls.NUIManager.Palette.ControlText);
        this.formMain = AppContext.MainForm;
        // The theme delegate is cached in ActionCache, so every dialog instance passes the same
        // delegate object.
        AppHelpers.ConfigureDialog(this, this.btnFind, null, FormFindNotes.ActionCache.ShowAction ?? (FormFindNotes.ActionCache.ShowAction = new System.Action<Form>(FormMain.ApplyButtonTheme)));
        base.Owner = this.formMain;
        Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette(this);
        this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
        this.pnlNotes.FillInfo.Color = this.formMain.color_3;
        this.pnlNotes.FillInfo.FillStyle = Nevron.UI.WinForm.Controls.FillStyle.Solid;
        // Multi-item selection is what Delete, Select and the select-all checkbox work with.
        this.pnlNotes.SelectionMode = Nevron.UI.WinForm.Controls.GalleryPanelSelectionMode.MultiSimple;
        AppHelpers.ResizeCheckAndRadioButtons(this);
        this.btnDelete.Click += this.btnDelete_Click;
        this.btnFind.Click += this.btnFind_Click;
        this.btnSelect.Click += this.btnSelect_Click;
        this.btnClose.Click += this.btnClose_Click;
        this.pnlNotes.MouseDoubleClick += this.pnlNotes_MouseDoubleClick;
        this.chkSelectAll.CheckedChanged += this.chkSelectAll_CheckedChanged;
        this.pnlNotes.ItemSelectionChanged += this.pnlNotes_ItemSelectionChanged;
        this.pnlNotes.ItemClick += this.pnlNotes_ItemClick;
        this.txtQuery.Focus();
        base.Shown += this.FormFindNotes_Shown;
        // KeyPreview lets the form see Ctrl+A and Escape before the focused control does.
        base.KeyPreview = true;
        base.KeyDown += this.FormFindNotes_KeyDown;
    }
    /// <summary>
    /// Ctrl+A selects every item; Escape clears the selection first and closes the dialog only when
    /// nothing is selected.
    /// </summary>
    private void FormFindNotes_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
    {
        try
        {
            if (e.Modifiers == System.Windows.Forms.Keys.Control && e.KeyCode == System.Windows.Forms.Keys.A)
            {
                if (!this.chkSelectAll.Checked)
                {
                    this.chkSelectAll.Checked = true;
                }
                else
                {
                    // Checked is already true, so setting it would raise no CheckedChanged; the
                    // handler is called directly to reselect every item.
                    this.chkSelectAll_CheckedChanged(null, null);
                }
            }
            else if (e.KeyCode == System.Windows.Forms.Keys.Escape)
            {
                if (((NGalleryPanel)this.pnlNotes).SelectedItems != null && ((NGalleryPanel)this.pnlNotes).SelectedItems.Length != 0)
                {
                    this.pnlNotes.DeselectAllButOne(null);
                }
                else
                {
                    base.Close();
                }
            }
        }
        catch (Exception ex)
        {
            // Key handling errors are only written to the console, whereas the other handlers show
            // the error dialog.
            Console.Write(ex.ToString());
        }
    }
    /// <summary>
    /// Refresh paints the dialog before the search, which can take a while, and then reruns the
    /// previous query (or lists all notes when there is none).
    /// </summary>
    private void FormFindNotes_Shown(object sender, System.EventArgs e)
    {
        base.Refresh();
        this.txtQuery.Text = lastQuery;
        this.Search(lastQuery);
    }
    private void pnlNotes_ItemClick(object sender, Nevron.UI.WinForm.Controls.NGalleryItemEventArgs e)
    {
        try
        {
            // A plain click on the placeholder pages in more results; with any modifier key held
            // the click does not page.
            if (e.Item == this.moreItem && Control.ModifierKeys == System.Windows.Forms.Keys.None)
            {
                this.ShowNextPage();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Ticks the checkbox when every panel item is selected and unticks it otherwise, e.g. 5 of 6
    /// selected unticks it.
    /// </summary>
    private void pnlNotes_ItemSelectionChanged(object sender, Nevron.UI.WinForm.Controls.NGalleryItemSelectionChangedEventArgs e)
    {
        try
        {
            // The flag is set before Checked is touched and cleared in finally, even on error.
            this.updatingSelection = true;
            int selectedCount;
            if (((NGalleryPanel)this.pnlNotes).SelectedItems == null)
            {
                selectedCount = 0;
            }
            else
            {
                selectedCount = ((NGalleryPanel)this.pnlNotes).SelectedItems.Length;
            }
            if (selectedCount < this.pnlNotes.Items.Count)
            {
                if (this.chkSelectAll.Checked)
                {
                    this.chkSelectAll.Checked = false;
                }
            }
            else if (!this.chkSelectAll.Checked)
            {
                this.chkSelectAll.Checked = true;
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            this.updatingSelection = false;
        }
    }
    /// <summary>
    /// Confirms, then deletes the selected results from their source; the panel is walked backwards
    /// so that RemoveAt(i) on both the panel and results does not shift indices still to be
    /// visited.
    /// </summary>
    private void btnDelete_Click(object sender, EventArgs e)
    {
        try
        {
            if (((NGalleryPanel)this.pnlNotes).SelectedItems == null)
            {
                return;
            }
            int count = ((NGalleryPanel)this.pnlNotes).SelectedItems.Length;
            if (count <= 0)
            {
                return;
            }
            // When all items are selected through the checkbox, the bulk path also reaches results
            // not yet paged into the panel.
            if (count == this.pnlNotes.Items.Count && this.chkSelectAll.Checked)
            {
                this.DeleteAllResults();
            }
            else
            {
                NoteItem item;
                string dlgMsg;
                // The confirmation text depends on the mix: a single item picks a note or
                // description message, while several items are counted, e.g. 3 notes and 1
                // description give the combined message with both counts.
                if (count == 1)
                {
                    item = (NoteItem)((NGalleryPanel)this.pnlNotes).SelectedItems[0];
                    if (item.GetNote().IsDescription)
                    {
                        dlgMsg = Localizer2.GetLocalizedString("8870");
                    }
                    else
                    {
                        dlgMsg = Localizer2.GetLocalizedString("8871");
                    }
                }
                else
                {
                    int noteTotal = 0;
                    int descriptionTotal = 0;
                    for (int i = 0; i < ((NGalleryPanel)this.pnlNotes).SelectedItems.Length; i++)
                    {
                        item = (NoteItem)((NGalleryPanel)this.pnlNotes).SelectedItems[i];
                        if (item.GetNote().IsDescription)
                        {
                            descriptionTotal++;
                        }
                        else
                        {
                            noteTotal++;
                        }
                    }
                    if (descriptionTotal > 0 && noteTotal > 0)
                    {
                        dlgMsg = string.Format(Localizer2.GetLocalizedString("8872"), noteTotal, descriptionTotal);
                    }
                    else if (noteTotal > 0)
                    {
                        dlgMsg = string.Format(Localizer2.GetLocalizedString("8873"), noteTotal);
                    }
                    else
                    {
                        dlgMsg = string.Format(Localizer2.GetLocalizedString("8874"), descriptionTotal);
                    }
                }
                if (FormMessage.ShowTextWithKindAndIcon(dlgMsg, MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
                {
                    return;
                }
                // Project notes are removed from a copy of the project note list; the project's
                // list is replaced only after the loop, and only if something was removed.
                this.pnlNotes.SuspendLayout();
                NoteBinding projectBinding = new NoteBinding(null);
                TNotes projectNotes = new TNotes();
                for (int i = 0; i < this.formMain.GetProject().NotesObj.NoteList.Count; i++)
                {
                    projectNotes.NoteList.Add(this.formMain.GetProject().NotesObj.NoteList[i]);
                }
                // Records that the project description or note list changed, so the project's raw
                // lines must be rebuilt.
                bool linesChanged = false;
                // Follows the current run of items that share one target object, so that object's
                // parsed note block is saved once when the target changes or the loop ends, not
                // after every removal.
                NoteBinding objectBinding = null;
                item = null;
                for (int i = this.pnlNotes.Items.Count - 1; i >= 0; i--)
                {
                    item = (NoteItem)this.pnlNotes.Items[i];
                    if (item.Selected)
                    {
                        TObject target = item.GetTarget();
                        if (target == null)
                        {
                            // A project-level item ends any object run, so that object's notes are
                            // saved first.
                            if (objectBinding != null && objectBinding.Item != null)
                            {
                                objectBinding.Item.SaveNotes();
                            }
                            objectBinding = null;
                            if (item.GetNote().IsDescription)
                            {
                                // The description is cleared only if the project description still
                                // holds the text that was found; otherwise the item stays.
                                if (this.formMain.GetProject().NotesObj.DefNote.Contents == item.GetNote().Contents)
                                {
                                    this.formMain.GetProject().NotesObj.DefNote.Contents = string.Empty;
                                    linesChanged = true;
                                    this.pnlNotes.Items.RemoveAt(i);
                                    this.results.RemoveAt(i);
                                }
                            }
                            else
                            {
                                // The clone is pointed at the copied list so RemoveNote removes
                                // the matching note there, and projectBinding remembers an item
                                // holding that copy.
                                item.SetNotes(projectNotes);
                                if (item.RemoveNote())
                                {
                                    projectBinding.Item = item;
                                    linesChanged = true;
                                    this.pnlNotes.Items.RemoveAt(i);
                                    this.results.RemoveAt(i);
                                }
                            }
                        }
                        else
                        {
                            // No parsed block means the item is an object's general-notes
                            // description; it is cleared only if the object's text still matches,
                            // and in either case nothing further is done for it.
                            if (item.GetNotes() == null)
                            {
                                if (item.GetNote().Contents == target.GeneralNotes)
                                {
                                    target.ClearNotes();
                                    this.pnlNotes.Items.RemoveAt(i);
                                    this.results.RemoveAt(i);
                                    continue;
                                }
                                continue;
                            }
                            else
                            {
                                // A new target starts a new run: the previous run's block is saved
                                // and a binding for the new object is created.
                                if (objectBinding == null || objectBinding.Target != target)
                                {
                                    if (objectBinding != null && objectBinding.Item != null)
                                    {
                                        objectBinding.Item.SaveNotes();
                                    }
                                    objectBinding = new NoteBinding(target);
                                }
                                if (item.RemoveNote())
                                {
                                    objectBinding.Item = item;
                                    this.pnlNotes.Items.RemoveAt(i);
                                    this.results.RemoveAt(i);
                                }
                            }
                        }
                    }
                }
                // Saves the last run, which the loop itself never closes.
                if (objectBinding != null && objectBinding.Item != null)
                {
                    objectBinding.Item.SaveNotes();
                }
                // Swaps the copied list, with the removed notes gone, in as the project's note
                // list.
                if (projectBinding.Item != null)
                {
                    this.formMain.GetProject().NotesObj.NoteList.Clear();
                    this.formMain.GetProject().NotesObj.NoteList = projectBinding.Item.GetNotes().NoteList;
                }
                if (linesChanged)
                {
                    this.RebuildProjectLines();
                }
                // With a project open and IsSwmmEngine true, the main form's status and attributes
                // are refreshed.
                if (this.formMain.GetProject() != null && this.formMain.IsSwmmEngine())
                {
                    this.formMain.GetProject().SetHasChanged(false);
                    this.formMain.RefreshStatusSafe(false);
                    this.formMain.RefreshAttributesAsync();
                }

                // The panel's selected list is rebuilt from the items still flagged as selected,
                // which drops the removed ones.
                this.pnlNotes.SelectedItems.Clear();
                for (int i = 0; i < this.pnlNotes.Items.Count; i++)
                {
                    if (this.pnlNotes.Items[i].Selected)
                    {
                        this.pnlNotes.SelectedItems.Add(this.pnlNotes.Items[i]);
                    }
                }
                if (this.pnlNotes.Items.Count < PageSize)
                    this.shownCount = 0;

            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // Layout is resumed only if it was suspended, since the early returns come before
            // SuspendLayout; the summary is recounted in every case, including when the
            // confirmation is declined.
            if (this.pnlNotes.IsLayoutSuspended)
            {
                this.pnlNotes.ResumeLayout();
            }
            this.pnlNotes.Focus();
            this.UpdateSummary();
        }
    }
    /// <summary>
    /// Bulk delete over every result, paged in or not, offered as two choices in a task dialog; any
    /// other answer, such as Cancel, leaves everything untouched.
    /// </summary>
    private void DeleteAllResults()
    {
        if (this.results.Count == 0)
        {
            return;
        }
        TaskDialog dialog = new TaskDialog(this.formMain);
        // The dialog texts show noteCount and descriptionCount from the last UpdateSummary.
        dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources._32_deleteShape, Localizer2.GetLocalizedString("8875"), string.Format(Localizer2.GetLocalizedString("8876"), this.noteCount));
        dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources._32_deleteShape, HttpUtility.HtmlEncode(Localizer2.GetLocalizedString("8877")), string.Format(Localizer2.GetLocalizedString("8878"), this.noteCount, this.descriptionCount));
        dialog.ConfigureDialog(this.Text, string.Empty, Nevron.UI.WinForm.Controls.TaskDialogButtons.Cancel, 0);
        int choice = dialog.ShowDialog();
        if (choice != 0 && choice != 1)
        {
            return;
        }
        // The panel is emptied up front, and only the kept descriptions are added back after the
        // loop.
        this.pnlNotes.SuspendLayout();
        this.pnlNotes.Items.Clear();
        this.shownCount = 0;
        List<NoteItem> kept = new List<NoteItem>();
        // Choice 0 removes the matched notes but keeps descriptions. Choice 1 removes the matched
        // descriptions too.
        bool linesChanged = false;
        for (int i = 0; i < this.results.Count; i++)
        {
            NoteItem item = this.results[i];
            TObject target = this.results[i].GetTarget();
            if (target == null)
            {
                // The project description is kept for choice 0 and otherwise cleared, without the
                // content check that the single-item delete makes.
                if (item.GetNote().IsDescription && choice == 0)
                {
                    kept.Add(item);
                }
                else if (item.GetNote().IsDescription)
                {
                    this.formMain.GetProject().NotesObj.DefNote.Contents = string.Empty;
                    linesChanged = true;
                }
                else
                {
                    // Matched project notes are clones, so the project's own note is removed by
                    // its contents, author and date.
                    item.SetNotes(this.formMain.GetProject().NotesObj);
                    // The |= keeps linesChanged true once any earlier removal has set it.
                    linesChanged |= item.RemoveNote();
                }
            }
            else if (item.GetNotes() == null)
            {
                // An object's general-notes description is kept for choice 0 and cleared from its
                // object for choice 1.
                if (choice == 0)
                {
                    kept.Add(item);
                }
                else if (choice == 1)
                {
                    target.ClearNotes();
                }
            }
            else
            {
                // Every matched object user note is dropped in both choices. It is removed from its
                // parsed block, which is then saved back to the object.
                if (item.RemoveNote())
                {
                    // Each item is saved right after its own removal, unlike the grouped saves in
                    // btnDelete_Click.
                    item.SaveNotes();
                }
            }
        }
        if (linesChanged)
        {
            this.RebuildProjectLines();
        }
        // The kept descriptions are shown again and all selected, so a second Delete with the
        // checkbox still ticked comes straight back to this method.
        if (kept.Count > 0)
        {
            this.pnlNotes.Items.AddRange(kept.ToArray());
            // Cleared so that the select-all handler below does not skip its work.
            this.updatingSelection = false;
            if (this.chkSelectAll.Checked)
            {
                // Calling the handler directly covers the already-ticked case, where setting
                // Checked raises no event.
                this.chkSelectAll_CheckedChanged(null, null);
            }
            else
            {
                this.chkSelectAll.Checked = true;
            }
        }
        else
        {
            this.pnlNotes.SelectedItems.Clear();
        }
        if (this.formMain.GetProject() != null && this.formMain.IsSwmmEngine())
        {
            this.formMain.GetProject().SetHasChanged(false);
            this.formMain.RefreshStatusSafe(false);
            this.formMain.RefreshAttributesAsync();
        }
        // results becomes the kept list, which keeps it aligned with the panel items just added.
        this.results.Clear();
        this.results = kept;
    }
    /// <summary>
    /// Counts over all results, not only the page shown, e.g. 2500 results with 40 descriptions
    /// give 2460 notes and 40 descriptions.
    /// </summary>
    private void UpdateSummary()
    {
        this.descriptionCount = 0;
        this.noteCount = 0;
        if (this.results.Count == 0)
        {
            this.lblSummary.Text = string.Empty;
        }
        else
        {
            for (int i = 0; i < this.results.Count; i++)
            {
                if (this.results[i].GetNote().IsDescription)
                {
                    this.descriptionCount++;
                }
                else
                {
                    this.noteCount++;
                }
            }
            this.lblSummary.Text = string.Format(Localizer2.GetLocalizedString("8879"), this.noteCount, this.descriptionCount);
            // Right-aligns the label to the panel's right edge; with the designer layout the panel
            // ends at 18 + 398 = 416, so a 120-pixel label starts at 296.
            int x = this.pnlNotes.Bounds.Right - this.lblSummary.Width;
            this.lblSummary.Location = new Point(x, this.lblSummary.Location.Y);
        }
    }
    /// <summary>
    /// Double-clicking an item does the same as the Select button.
    /// </summary>
    private void pnlNotes_MouseDoubleClick(object sender, MouseEventArgs e)
    {
        this.btnSelect_Click(null, null);
    }
    /// <summary>
    /// The results caption is relabelled before the search runs.
    /// </summary>
    private void btnFind_Click(object sender, EventArgs e)
    {
        this.lblResults.Text = Localizer2.GetLocalizedString("1054") + AppConstants.ColonSeparator();
        this.Search(this.txtQuery.Text);
    }
    /// <summary>
    /// Rebuilds results from scratch: a null or empty query matches everything, otherwise each text
    /// is tested with a case-insensitive, invariant-culture substring search, so "pump" finds
    /// "Check Pump".
    /// </summary>
    private void Search(string query)
    {
        List<NoteItem> matches = new List<NoteItem>();
        bool matchAll = false;
        // Stored before searching so that the next dialog reopens with this query.
        FormFindNotes.lastQuery = query;
        this.results.Clear();
        this.shownCount = 0;
        if (string.IsNullOrEmpty(query))
        {
            matchAll = true;
        }
        try
        {

            this.pnlNotes.Items.Clear();
            ((Control)this.pnlNotes).SuspendLayout();

            AppHelpers.ShowWaitCursor();
            // The progress total is the number of objects in lists 3 through 12, and step then
            // becomes one hundredth of it; with 25,000 objects the bar advances every 251 objects,
            // and with under 100 objects it advances on every object.
            int step = 0;
            int processed = 0;
            int sinceUpdate = 0;
            for (int i = 3; i <= 12; i++)
            {
                step += this.formMain.GetProject().Lists[i].Count;
            }
            this.formMain.SetProgressBar(this.Text + "...", step);
            step /= 100;
            // The project description is added only if it has notes and matches; its text is
            // copied into a new description note flagged as modified.
            if (this.formMain.GetProject().NotesObj.DefNote != null && this.formMain.GetProject().NotesObj.DefNote.HasNotes && (matchAll || this.formMain.GetProject().NotesObj.DefNote.Contents.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0))
            {
                TNote note = new TDescriptionNote();
                note.Contents = this.formMain.GetProject().NotesObj.DefNote.Contents;
                this.AddResult(matches, null, note, null, true);
            }
            for (int i = 0; i < this.formMain.GetProject().NotesObj.NoteList.Count; i++)
            {
                TNote note = this.formMain.GetProject().NotesObj.NoteList[i];
                // Project notes match on author or contents and are added as clones, so the result
                // items never hold the project's own note objects.
                if (matchAll || (note.Author != null && note.Author.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0) || (note.Contents != null && note.Contents.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0))
                {
                    this.AddResult(matches, null, note.Clone(), null, false);
                }
            }
            for (int j = 3; j <= 12; j++)
            {
                foreach (TObject current in this.formMain.GetProject().Lists[j].Values)
                {
                    // An object's general notes become a description result with no parsed block;
                    // empty text is skipped even when matching everything.
                    if (current.GeneralNotes != null && (matchAll || current.GeneralNotes.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0) && !string.IsNullOrEmpty(current.GeneralNotes))
                    {
                        TNote note = new TDescriptionNote();
                        note.Contents = current.GeneralNotes;
                        this.AddResult(matches, current, note, null, false);
                    }
                    // User notes are first tested as one text, then parsed into a block and tested
                    // note by note; matching notes keep a reference to that block so that deleting
                    // one can save the rest back. If the whole text matches but no single note
                    // does, nothing is added.
                    if (current.UserNotes != null && (matchAll || current.UserNotes.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0))
                    {
                        TNotes notes = new TNotes();
                        notes.ParseLines(new List<string>(TNote.SplitLines(current.UserNotes)));
                        for (int i = 0; i < notes.NoteList.Count; i++)
                        {
                            TNote note = notes.NoteList[i];
                            if (matchAll || (note.Author != null && note.Author.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0) || (note.Contents != null && note.Contents.IndexOf(query, StringComparison.InvariantCultureIgnoreCase) >= 0))
                            {
                                this.AddResult(matches, current, note, notes, false);
                            }
                        }
                    }
                    processed++;
                    sinceUpdate++;
                    // Progress is pushed only after more than step objects have been handled since
                    // the last update.
                    if (sinceUpdate > step)
                    {
                        sinceUpdate = 0;
                        this.formMain.SetRange(processed, 1);
                    }
                }
            }
            if (matches.Count > 0)
            {
                NoteItem[] items;
                // After sorting, results are filled from the end of the sorted array, so the panel
                // shows them in the reverse of QuickSortItems' order.
                AppHelpers.QuickSortItems(items = matches.ToArray(), 0, matches.Count - 1);
                matches.Clear();
                for (int i = items.Length - 1; i >= 0; i--)
                {
                    this.results.Add(items[i]);
                }
                // Fewer than 2000 results are shown all at once; from 2000 up, ShowNextPage shows
                // the first page of 1000 plus the placeholder.
                if (this.results.Count < PageSize * 2)
                {
                    items = this.results.ToArray();
                    this.pnlNotes.SuspendLayout();
                    this.pnlNotes.Items.AddRange(items);
                    this.pnlNotes.ResumeLayout();
                }
                else
                {
                    this.ShowNextPage();
                }
            }
            // Counts are refreshed even when nothing matched, which blanks the summary.
            this.UpdateSummary();
            this.formMain.CloseBar();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // The cursor and the panel layout are restored on both success and failure.
            AppHelpers.ResetCursor();
            ((Control)this.pnlNotes).ResumeLayout();
            this.pnlNotes.Refresh();
        }
    }
    /// <summary>
    /// Grows the shown prefix of results by 1000 and rebuilds the panel with that prefix, adding
    /// the placeholder while results remain; with 2500 results it shows 1000 with 1500 left, then
    /// 2000 with 500 left, then clamps to 2500 and drops the placeholder.
    /// </summary>
    private void ShowNextPage()
    {
        this.shownCount += PageSize;
        bool hasMore;
        if (this.shownCount >= this.results.Count)
        {
            hasMore = false;
            this.shownCount = this.results.Count;
        }
        else
        {
            hasMore = true;
        }
        NoteItem[] items = new NoteItem[this.shownCount];
        // These counts cover only the shown items and go into the placeholder's caption.
        int descriptions = 0;
        int notes = 0;
        for (int i = 0; i < this.shownCount; i++)
        {
            if (this.results[i].GetNote() is TDescriptionNote)
            {
                descriptions++;
            }
            else
            {
                notes++;
            }
            items[i] = this.results[i];
        }
        this.pnlNotes.SuspendLayout();
        this.pnlNotes.Items.Clear();
        this.pnlNotes.Items.AddRange(items);
        if (hasMore)
        {
            this.pnlNotes.Items.Add(this.moreItem);
            this.moreItem.GetNote().Contents = string.Format(Localizer2.GetLocalizedString("8880"), notes, descriptions);
            // The placeholder's target ID carries the remaining-count text, e.g. 1500 when 1000 of
            // 2500 are shown.
            this.moreItem.GetTarget().ID = string.Format(Localizer2.GetLocalizedString("8881"), this.results.Count - this.shownCount);
            this.moreItem.GetNote().Author = Localizer2.GetLocalizedString("8882");
        }
        this.pnlNotes.ResumeLayout();
    }
    /// <summary>
    /// Selects or clears every panel item to match the checkbox, unless ItemSelectionChanged caused
    /// the change.
    /// </summary>
    private void chkSelectAll_CheckedChanged(object sender, EventArgs e)
    {
        try
        {
            if (!this.updatingSelection)
            {
                Type typeFromHandle = typeof(NGalleryItem);
                NGalleryItem nGalleryItem = null;
                // SelectedItems is rebuilt from empty, and each item's selected flag and state are
                // written through AppHelpers.SetPrivateFieldValue on the NGalleryItem type, only
                // where they differ from the wanted value.
                this.pnlNotes.SelectedItems.Clear();
                for (int i = 0; i < this.pnlNotes.Items.Count; i++)
                {
                    nGalleryItem = this.pnlNotes.Items[i];
                    if (this.chkSelectAll.Checked)
                    {
                        this.pnlNotes.SelectedItems.Add(nGalleryItem);
                        if (!nGalleryItem.Selected)
                        {
                            AppHelpers.SetPrivateFieldValue(nGalleryItem, "l1l1lIII1", typeFromHandle, true);
                        }
                        if (nGalleryItem.State != Nevron.UI.ItemState.Selected)
                        {
                            AppHelpers.SetPrivateFieldValue(nGalleryItem, "m_State", typeFromHandle, Nevron.UI.ItemState.Selected);
                        }
                    }
                    else
                    {
                        if (nGalleryItem.Selected)
                        {
                            AppHelpers.SetPrivateFieldValue(nGalleryItem, "l1l1lIII1", typeFromHandle, false);
                        }
                        if (nGalleryItem.State != Nevron.UI.ItemState.Normal)
                        {
                            AppHelpers.SetPrivateFieldValue(nGalleryItem, "m_State", typeFromHandle, Nevron.UI.ItemState.Normal);
                        }
                    }
                }
                // Invalidate repaints the items whose fields were set directly.
                this.pnlNotes.Invalidate();
                this.pnlNotes.Focus();
                if (!this.chkSelectAll.Checked)
                {
                    // On untick, DeselectAllButOne gets the last item visited, or null when the
                    // panel is empty.
                    this.pnlNotes.DeselectAllButOne(nGalleryItem);
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Hands the selected notes to the main form's notes panel: when all selected items share one
    /// target, their notes are selected in its gallery for that target; otherwise the targets
    /// involved are redrawn.
    /// </summary>
    private void btnSelect_Click(object sender, EventArgs e)
    {
        List<PCSWMM.TNote> selectedNotes = new List<PCSWMM.TNote>();
        bool multipleTargets = false;
        try
        {
            if (((NGalleryPanel)this.pnlNotes).SelectedItems != null && ((NGalleryPanel)this.pnlNotes).SelectedItems.Length != 0)
            {
                if (((NGalleryPanel)this.pnlNotes).SelectedItems.Length == 1)
                {
                    NoteItem item = (NoteItem)((NGalleryPanel)this.pnlNotes).SelectedItems[0];
                    selectedNotes.Add(item.GetNote());
                    this.formMain.NotesPanel.SelectNotesInGallery(item.GetTarget(), selectedNotes);
                }
                else
                {
                    NoteItem item = (NoteItem)((NGalleryPanel)this.pnlNotes).SelectedItems[0];
                    TObject target = item.GetTarget();
                    selectedNotes.Add(item.GetNote());
                    for (int i = 1; i < ((NGalleryPanel)this.pnlNotes).SelectedItems.Length; i++)
                    {
                        item = (NoteItem)((NGalleryPanel)this.pnlNotes).SelectedItems[i];
                        // Project-level items have a null target, so several of them count as one
                        // target.
                        if (target != item.GetTarget())
                        {
                            multipleTargets = true;
                            break;
                        }
                        selectedNotes.Add(item.GetNote());
                    }
                    if (multipleTargets)
                    {
                        // Once any target differs from the first, the non-null targets of every
                        // selected item are gathered, repeats included.
                        List<TObject> targets = new List<TObject>();
                        for (int i = 0; i < ((NGalleryPanel)this.pnlNotes).SelectedItems.Length; i++)
                        {
                            item = (NoteItem)((NGalleryPanel)this.pnlNotes).SelectedItems[i];
                            if (item.GetTarget() != null)
                            {
                                targets.Add(item.GetTarget());
                            }
                        }
                        this.formMain.NotesPanel.RedrawNoteObjects(targets);
                    }
                    else
                    {
                        this.formMain.NotesPanel.SelectNotesInGallery(target, selectedNotes);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }
    /// <summary>
    /// Wraps a note in a panel item and marks the note as a result; target is null for
    /// project-level notes, and notes is the parsed block only for object user notes, and both
    /// delete paths branch on these two values.
    /// </summary>
    private void AddResult(List<NoteItem> list, TObject target, TNote note, TNotes notes, bool modified = false)
    {
        NoteItem item = new NoteItem(note);
        note.IsResults = true;
        item.SetTarget(target);
        item.SetNotes(notes);
        item.Modified = modified;
        list.Add(item);
    }
    private void btnClose_Click(object sender, EventArgs e)
    {
        base.Close();
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && this.components != null)
        {
            this.components.Dispose();
        }
        base.Dispose(disposing);
    }
    /// <summary>
    /// Designer layout; the placeholder texts set here are replaced with localized strings in the
    /// constructor, and UpdateSummary later moves lblSummary.
    /// </summary>
    private void InitializeComponent()
    {
        this.lblResults = new System.Windows.Forms.Label();
        this.txtQuery = new CaptionTextBox();
        this.btnFind = new Nevron.UI.WinForm.Controls.NButton();
        this.pnlNotes = new NoteGalleryPanel();
        this.btnDelete = new Nevron.UI.WinForm.Controls.NButton();
        this.btnSelect = new Nevron.UI.WinForm.Controls.NButton();
        this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
        this.chkSelectAll = new Nevron.UI.WinForm.Controls.NCheckBox();
        this.lblSummary = new System.Windows.Forms.Label();
        this.pnlNotes.BeginInit();
        base.SuspendLayout();
        this.lblResults.AutoSize = true;
        this.lblResults.Location = new System.Drawing.Point(15, 40);
        this.lblResults.Name = "lblResults";
        this.lblResults.Size = new System.Drawing.Size(35, 13);
        this.lblResults.TabIndex = 0;
        this.lblResults.Text = "label1";
        this.txtQuery.Caption = null;
        this.txtQuery.SetPasteFilterEnabled(false);
        this.txtQuery.Location = new System.Drawing.Point(18, 12);
        this.txtQuery.Name = "txtQuery";
        this.txtQuery.Size = new System.Drawing.Size(317, 20);
        this.txtQuery.TabIndex = 1;
        this.btnFind.Location = new System.Drawing.Point(341, 11);
        this.btnFind.Name = "btnFind";
        this.btnFind.Size = new System.Drawing.Size(75, 23);
        this.btnFind.TabIndex = 2;
        this.btnFind.Text = "button1";
        this.btnFind.UseVisualStyleBackColor = true;
        this.pnlNotes.HScrollVisibility = Nevron.UI.ScrollVisibility.Never;
        this.pnlNotes.ItemLayout = Nevron.UI.WinForm.Controls.GalleryPanelLayout.Vertical;
        this.pnlNotes.Location = new System.Drawing.Point(18, 56);
        this.pnlNotes.Name = "pnlNotes";
        this.pnlNotes.ShadowInfo.Draw = false;
        this.pnlNotes.Size = new System.Drawing.Size(398, 423);
        this.pnlNotes.TabIndex = 3;
        this.btnDelete.Location = new System.Drawing.Point(179, 485);
        this.btnDelete.Name = "btnDelete";
        this.btnDelete.Size = new System.Drawing.Size(75, 23);
        this.btnDelete.TabIndex = 4;
        this.btnDelete.Text = "button1";
        this.btnDelete.UseVisualStyleBackColor = true;
        this.btnSelect.Location = new System.Drawing.Point(260, 485);
        this.btnSelect.Name = "btnSelect";
        this.btnSelect.Size = new System.Drawing.Size(75, 23);
        this.btnSelect.TabIndex = 5;
        this.btnSelect.Text = "button1";
        this.btnSelect.UseVisualStyleBackColor = true;
        this.btnClose.Location = new System.Drawing.Point(341, 485);
        this.btnClose.Name = "btnClose";
        this.btnClose.Size = new System.Drawing.Size(75, 23);
        this.btnClose.TabIndex = 6;
        this.btnClose.Text = "button1";
        this.btnClose.UseVisualStyleBackColor = true;
        this.chkSelectAll.AutoSize = true;
        this.chkSelectAll.ButtonProperties.BorderOffset = 2;
        this.chkSelectAll.Location = new System.Drawing.Point(15, 488);
        this.chkSelectAll.Name = "chkSelectAll";
        this.chkSelectAll.Size = new System.Drawing.Size(54, 17);
        this.chkSelectAll.TabIndex = 7;
        this.chkSelectAll.Text = "label1";
        this.lblSummary.AutoSize = true;
        this.lblSummary.Location = new System.Drawing.Point(162, 40);
        this.lblSummary.Name = "lblSummary";
        this.lblSummary.Size = new System.Drawing.Size(35, 13);
        this.lblSummary.TabIndex = 8;
        this.lblSummary.Text = "label1";
        base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
        base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        base.ClientSize = new System.Drawing.Size(434, 519);
        base.Controls.Add(this.lblSummary);
        base.Controls.Add(this.chkSelectAll);
        base.Controls.Add(this.btnClose);
        base.Controls.Add(this.btnSelect);
        base.Controls.Add(this.btnDelete);
        base.Controls.Add(this.pnlNotes);
        base.Controls.Add(this.btnFind);
        base.Controls.Add(this.txtQuery);
        base.Controls.Add(this.lblResults);
        base.Name = "FormFindNotes";
        this.Text = "FormFindNotes";
        this.pnlNotes.EndInit();
        base.ResumeLayout(false);
        base.PerformLayout();
    }
    /// <summary>
    /// Holds the theme delegate that the constructor creates on first use and reuses afterwards.
    /// </summary>
    private static class ActionCache
    {
        public static System.Action<Form> ShowAction;
    }
    /// <summary>
    /// Rebuilds the project's raw note lines from scratch: the description first if non-empty,
    /// then each remaining note.
    /// </summary>
    private void RebuildProjectLines()
    {
        // Called after the project description or note list has changed, so the raw lines match
        // them again.
        this.formMain.GetProject().NotesObj.Lines.Clear();
        if (!string.IsNullOrEmpty(this.formMain.GetProject().NotesObj.DefNote.Contents))
        {
            this.formMain.GetProject().NotesObj.Lines.Add(this.formMain.GetProject().NotesObj.DefNote.Contents);
        }
        for (int i = 0; i < this.formMain.GetProject().NotesObj.NoteList.Count; i++)
        {
            this.formMain.GetProject().NotesObj.NoteList[i].AppendLinesTo(this.formMain.GetProject().NotesObj.Lines);
        }
    }
}
