/*
 * Shows a gallery of notes, either the project's own notes or the notes of one or more selected
 * map shapes, and lets the user find, add, paste, cut, copy, edit and delete them from a toolbar.
 * LoadProjectNotes, LoadShapeNotes and LoadSelectedShapeNotes fill the gallery and set
 * isProjectNotes, layer and shapeUids, and those fields later decide where edits are written. Each
 * edit path changes the gallery items first and then calls CommitChanges. CommitChanges rebuilds a
 * TNotes from the gallery through CollectNotes and writes it either into the project's NotesObj or
 * onto every selected shape's "Descript" field and object notes. A note with no author is handled
 * as the description: it stays at the top, is saved as the default note, and when selected alone
 * it cannot be cut or deleted.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.Properties;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;

public class NotesTab : UserControl, ITabHost
{
	/// <summary>
	/// Static, so one instance's choice applies to all. Once the user ticks the checkbox in the
	/// delete prompt, it stays false for the rest of the process and later deletes skip the
	/// question.
	/// </summary>
	private static bool confirmDelete = true;

	private DraggableTab tab;

	private StyledToolbar mainToolbar;

	private NCommand findCommand;

	private NCommand addCommand;

	private NCommand pasteCommand;

	private StyledToolbar clipboardToolbar;

	private NCommand copyCommand;

	private NCommand cutCommand;

	private StyledToolbar deleteToolbar;

	private NCommand deleteCommand;

	private NoteGalleryPanel galleryPanel;

	private FormMain formMain;

	/// <summary>
	/// True when the gallery holds the project notes; false when it holds shape notes. SaveNotes
	/// branches on this value.
	/// </summary>
	private bool isProjectNotes;

	/// <summary>
	/// True when every selected shape's object had the same user notes at load time. SaveShapeNotes
	/// then replaces each object's notes; when false, it prepends the new text to each object's
	/// existing notes.
	/// </summary>
	private bool userNotesUniform;

	private TGIS_LayerVector layer;

	/// <summary>
	/// UIDs of the shapes in layer whose notes are shown. This list is empty in project mode, and
	/// SaveShapeNotes does nothing while it is empty.
	/// </summary>
	private List<long> shapeUids;

	private string shapeName;

	/// <summary>
	/// Description value read when the notes were loaded. SaveShapeNotes compares against it so the
	/// "Descript" field is only rewritten when the user actually changed it.
	/// </summary>
	private string originalDescription;

	/// <summary>
	/// While set, LoadProjectNotes leaves the current gallery untouched.
	/// </summary>
	internal bool isRefreshSuspended;

	/// <summary>
	/// Size seen by the last ApplyToolbarSize that did work; it lets repeat calls at the same size
	/// and icon mode return early.
	/// </summary>
	private int lastWidth;

	private int lastHeight;

	private IContainer components;

	private ToolbarDecorator toolbarDecorator;

	private CollapsiblePanel pnlMain;

	public DraggableTab Tab
	{
		get
		{
			return this.tab;
		}
		set
		{
			this.tab = value;
		}
	}

	/// <summary>
	/// The three toolbars are built here, but the commands are only placed on them by
	/// UseSmallToolbar or UseLargeToolbar. The tab therefore starts in the small layout until
	/// ApplyToolbarSize asks for the large one.
	/// </summary>
	public NotesTab()
	{
		this.shapeUids = new List<long>();
		this.formMain = AppContext.MainForm;
		this.InitializeComponent();
		this.pnlMain.Location = new Point(0, 0);
		this.pnlMain.GetHeader().Visible = false;
		this.mainToolbar = new StyledToolbar();
		this.mainToolbar.Location = new Point(0, 0);
		this.mainToolbar.Dock = DockStyle.Left;
		this.mainToolbar.ImageTextRelation = ImageTextRelation.ImageAboveText;
		this.findCommand = new NCommand();
		this.findCommand.Properties.TooltipHeading = false;
		this.findCommand.Click += this.findCommand_Click;
		this.addCommand = new NCommand();
		this.addCommand.Properties.TooltipHeading = false;
		this.addCommand.Click += this.addCommand_Click;
		this.pasteCommand = new NCommand();
		this.pasteCommand.Properties.TooltipHeading = false;
		this.pasteCommand.Click += this.pasteCommand_Click;
		this.clipboardToolbar = new StyledToolbar();
		this.clipboardToolbar.Dock = DockStyle.Left;
		this.clipboardToolbar.CommandLayout = CommandLayout.Stack;
		this.cutCommand = new NCommand();
		this.cutCommand.Properties.TooltipHeading = false;
		this.cutCommand.Click += this.cutCommand_Click;
		this.copyCommand = new NCommand();
		this.copyCommand.Properties.TooltipHeading = false;
		this.copyCommand.Click += this.copyCommand_Click;
		this.deleteToolbar = new StyledToolbar();
		this.deleteToolbar.Dock = DockStyle.Left;
		this.deleteToolbar.ImageTextRelation = ImageTextRelation.ImageAboveText;
		this.toolbarDecorator.Controls.Add(this.deleteToolbar);
		this.toolbarDecorator.Controls.Add(this.clipboardToolbar);
		this.toolbarDecorator.Controls.Add(this.mainToolbar);
		this.deleteCommand = new NCommand();
		this.deleteCommand.Properties.TooltipHeading = false;
		this.deleteCommand.Click += this.deleteCommand_Click;
		this.UseSmallToolbar();
		NoteGalleryPanel @class = new NoteGalleryPanel();
		// Placed just below the main toolbar; LayoutControls later repositions and resizes it
		// whenever the size or header visibility changes.
		@class.Location = new Point(-1, this.mainToolbar.Height);
		this.galleryPanel = @class;
		this.galleryPanel.ItemSelectionChanged += this.galleryPanel_ItemSelectionChanged;
		this.galleryPanel.MouseDoubleClick += this.galleryPanel_MouseDoubleClick;
		this.pnlMain.Controls.Add(this.galleryPanel);
		this.pnlMain.BringToFront();
		this.pnlMain.FillInfo.FillStyle = FillStyle.ColorFill;
		base.SizeChanged += this.NotesTab_SizeChanged;
		this.pnlMain.GetHeader().VisibleChanged += this.Header_VisibleChanged;
		this.pnlMain.GetHeader().UseDarkBackground = false;
		this.pnlMain.GetHeader().UseAccentText = true;
		// Must run after the commands exist, since it sets their text and tooltips.
		this.ApplyCommandText();
	}

	/// <summary>
	/// Resets the tab to an empty state with no project or shape context, so later saves go
	/// nowhere: SaveShapeNotes returns early with no layer.
	/// </summary>
	internal void ClearNotes()
	{
		if (this.galleryPanel.Items.Count > 0)
		{
			this.galleryPanel.Items.Clear();
		}
		this.isProjectNotes = false;
		this.layer = null;
		this.shapeUids.Clear();
		// Removing each handler before adding it keeps exactly one subscription, no matter how
		// many times ClearNotes runs. These two handlers are only attached here, not in the
		// constructor.
		this.galleryPanel.ItemClick -= this.galleryPanel_ItemClick;
		this.galleryPanel.ItemClick += this.galleryPanel_ItemClick;
		this.galleryPanel.MouseClick -= this.galleryPanel_MouseClick;
		this.galleryPanel.MouseClick += this.galleryPanel_MouseClick;
		this.SetHeaderText(null);
		this.pnlMain.GetHeader().Visible = false;
		this.galleryPanel.Visible = false;
	}

	/// <summary>
	/// A click on empty gallery space clears the selection; a click on an item leaves selection to
	/// the gallery.
	/// </summary>
	private void galleryPanel_MouseClick(object sender, MouseEventArgs e)
	{
		NGalleryItem nGalleryItem = this.galleryPanel.ItemFromPoint(new NPoint((double)e.X, (double)e.Y), true);
		if (nGalleryItem == null)
		{
			this.galleryPanel.DeselectAllButOne(null);
		}
	}

	/// <summary>
	/// ItemFromPoint returns null on empty space, and EditNote ignores a null item.
	/// </summary>
	private void galleryPanel_MouseDoubleClick(object sender, MouseEventArgs e)
	{
		NoteItemBase item = (NoteItemBase)this.galleryPanel.ItemFromPoint(new NPoint((double)e.X, (double)e.Y), true);
		this.EditNote(item);
	}

	/// <summary>
	/// A single click opens the editor only when the pointer is inside the item's edit button. The
	/// screen mouse position is converted to gallery client coordinates before the bounds test.
	/// </summary>
	private void galleryPanel_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		try
		{
			NoteItemBase @class = (NoteItemBase)e.Item;
			if (@class != null && @class.GetNote().Editable)
			{
				Point position = Control.MousePosition;
				position = this.galleryPanel.PointToClient(position);
				if (@class.GetEditButtonBounds().Contains(position))
				{
					this.EditNote(@class);
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Edits the note in place through the popup editor. Changes are committed only when the editor
	/// is confirmed and the author or contents actually differ. Example: reopening a note and
	/// pressing save without edits writes nothing.
	/// </summary>
	private void EditNote(NoteItemBase item)
	{
		try
		{
			if (item != null && item.GetNote().Editable)
			{
				string contents = item.GetNote().Contents;
				string author = item.GetNote().Author;
				if (this.ShowNoteEditor(ref author, ref contents, false) && (contents != item.GetNote().Contents || author != item.GetNote().Author))
				{
					item.GetNote().Contents = contents;
					item.GetNote().Author = author;
					this.galleryPanel.ResumeLayout();
					this.CommitChanges();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void galleryPanel_ItemSelectionChanged(object sender, NGalleryItemSelectionChangedEventArgs e)
	{
		this.UpdateCommandStates();
	}

	private void Header_VisibleChanged(object sender, EventArgs e)
	{
		this.LayoutControls();
	}

	/// <summary>
	/// Every gallery change funnels through here. It persists the notes, then, for a loaded project
	/// under the SWMM engine, calls SetHasChanged(false) and refreshes the status display.
	/// </summary>
	private void CommitChanges()
	{
		this.SaveNotes();
		if (this.formMain.GetProject() != null && this.formMain.IsSwmmEngine())
		{
			this.formMain.GetProject().SetHasChanged(false);
			this.formMain.RefreshStatusSafe(false);
		}
	}

	/// <summary>
	/// Falls back to the palette's control colour when there is no main form, such as in the
	/// designer.
	/// </summary>
	internal void ApplyColorScheme()
	{
		Color color;
		if (this.formMain != null)
		{
			color = this.formMain.color_3;
		}
		else
		{
			color = NUIManager.Palette.Control;
		}
		this.galleryPanel.FillInfo.Color = color;
		this.pnlMain.FillInfo.Color = color;
	}

	/// <summary>
	/// Copy, cut and delete need at least one selection. When exactly one note is selected and it
	/// has no author, it is the description, so cut and delete are switched off while copy stays
	/// on. With a non-SWMM engine every command except find is disabled.
	/// </summary>
	internal void UpdateCommandStates()
	{
		if (this.formMain.IsSwmmEngine())
		{
			this.addCommand.Enabled = true;
			this.copyCommand.Enabled = (this.cutCommand.Enabled = (this.deleteCommand.Enabled = (this.galleryPanel.SelectedItems != null && this.galleryPanel.SelectedItems.Count > 0)));
			this.pasteCommand.Enabled = true;
			if (this.deleteCommand.Enabled && this.galleryPanel.SelectedItems.Count == 1)
			{
				NoteItemBase selected = (NoteItemBase)this.galleryPanel.SelectedItems[0];
				if (string.IsNullOrEmpty(selected.GetNote().Author))
				{
					this.cutCommand.Enabled = false;
					this.deleteCommand.Enabled = false;
				}
			}
		}
		else
		{
			this.addCommand.Enabled = false;
			this.pasteCommand.Enabled = false;
			this.copyCommand.Enabled = false;
			this.cutCommand.Enabled = false;
			this.deleteCommand.Enabled = false;
		}
	}

	/// <summary>
	/// In project mode the notes go into the project's NotesObj. After that, the first one or two
	/// lines, joined by CRLF, become the description first line of the gclass1_0.list_0 entry whose
	/// InputPath matches string_108, compared trimmed and case-insensitively. If no entry matches,
	/// the loop ends at Count and nothing is set. In shape mode all work is done by SaveShapeNotes.
	/// </summary>
	private void SaveNotes()
	{
		if (this.isProjectNotes)
		{
			this.CopyNotesTo(this.formMain.GetProject().NotesObj);
			List<string> lines = this.formMain.GetProject().NotesObj.Lines;
			if (lines != null && lines.Count > 0)
			{
				string text = lines[0];
				if (lines.Count > 1)
				{
					text = text + "\r\n" + lines[1];
				}
				int i;
				for (i = 0; i < this.formMain.gclass1_0.list_0.Count; i++)
				{
					if (AppHelpers.EqualsIgnoreCaseTrimmed(this.formMain.gclass1_0.string_108, this.formMain.gclass1_0.list_0[i].InputPath))
					{
						break;
					}
				}
				if (i < this.formMain.gclass1_0.list_0.Count)
				{
					this.formMain.gclass1_0.list_0[i].SetDescriptionFirstLine(text);
				}
				return;
			}
		}
		else
		{
			this.SaveShapeNotes();
		}
	}

	/// <summary>
	/// A null target is ignored, so callers need not check whether a project has a notes object.
	/// </summary>
	private void CopyNotesTo(TNotes target)
	{
		if (target == null)
		{
			return;
		}
		TNotes tnotes = this.CollectNotes();
		target.CopyFrom(tnotes);
	}

	/// <summary>
	/// Writes the gallery's notes back onto every shape in shapeUids. The description goes into
	/// each shape's "Descript" field and the matching object's GeneralNotes, and the other notes go
	/// into the object's UserNotes.
	/// </summary>
	private void SaveShapeNotes()
	{
		if (this.layer == null || this.shapeUids.Count == 0)
		{
			return;
		}
		try
		{
			AppHelpers.ShowWaitCursor();
			this.formMain.SetProgressBar(string.Format(Localizer2.GetLocalizedString("4235"), this.layer.Caption), this.shapeUids.Count);
			// Progress is reported about every hundredth of the work. Example: 250 shapes gives
			// step 2, so the bar advances on every third shape; under 100 shapes step is 0 and it
			// advances on each shape.
			int step = this.shapeUids.Count / 100;
			int counter = 0;
			TNotes notes = this.CollectNotes();
			string text;
			if (notes.DefNote != null)
			{
				text = notes.DefNote.Contents;
			}
			else
			{
				text = string.Empty;
			}
			// The description is only written when it differs from what was loaded. This also
			// keeps mixed descriptions, loaded as an empty string, intact unless the user typed a
			// new one.
			bool descriptionChanged = this.originalDescription != text;
			string userNotes = notes.BuildText(false);
			List<TField> descriptFields = LayerFieldConfig.GetFieldsByAttribute(this.layer, "Descript");
			for (int i = 0; i < this.shapeUids.Count; i++)
			{
				TGIS_Shape shape = this.layer.GetShape(this.shapeUids[i]);
				shape = shape.MakeEditable();
				TObject tobject = this.FindObject(shape);
				if (descriptionChanged)
				{
					if (tobject != null)
					{
						tobject.GeneralNotes = text;
					}
					this.formMain.SetShapeAttribute(shape, "Descript", text, true, descriptFields, false);
				}
				// When the loaded user notes differed between shapes, the gallery showed none, so
				// whatever the user entered is placed in front of each object's own notes,
				// separated by CRLF, instead of replacing them.
				if (tobject != null && this.userNotesUniform)
				{
					tobject.UserNotes = userNotes;
				}
				else if (tobject != null && !string.IsNullOrEmpty(userNotes))
				{
					string combinedNotes = tobject.UserNotes;
					if (!string.IsNullOrEmpty(combinedNotes))
					{
						combinedNotes = userNotes + "\r\n" + combinedNotes;
					}
					else
					{
						combinedNotes = userNotes;
					}
					tobject.UserNotes = combinedNotes;
				}
				counter++;
				if (counter > step)
				{
					counter = 0;
					this.formMain.SetRange(i, 1);
				}
			}
			this.formMain.CloseBar();
			// Attribute views are refreshed only when a field value was changed.
			if (descriptionChanged)
			{
				this.formMain.RefreshAttributesAsync();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
	}

	/// <summary>
	/// Rebuilds a TNotes in gallery order. The first item with no author becomes DefNote, and every
	/// other item, including any later author-less one, goes to NoteList.
	/// </summary>
	private TNotes CollectNotes()
	{
		TNotes tnotes = new TNotes();
		for (int i = 0; i < this.galleryPanel.Items.Count; i++)
		{
			NoteItemBase @class = (NoteItemBase)this.galleryPanel.Items[i];
			if (string.IsNullOrEmpty(@class.GetNote().Author) && tnotes.DefNote == null)
			{
				tnotes.DefNote = @class.GetNote();
			}
			else
			{
				tnotes.NoteList.Add(@class.GetNote());
			}
		}
		return tnotes;
	}

	/// <summary>
	/// Fired once by the timer started in addCommand_Click. It stops and disposes its own timer,
	/// then hides the toolbar tooltip through the "m_Tooltip" private field read from
	/// NCommandParent. Any failure is ignored, since this only tidies the display.
	/// </summary>
	private void TooltipTimer_Tick(object sender, EventArgs e)
	{
		try
		{
			Timer timer = (Timer)sender;
			timer.Enabled = false;
			timer.Dispose();
			NTooltip ntooltip = (NTooltip)AppHelpers.GetPrivateFieldValue(this.mainToolbar, "m_Tooltip", typeof(NCommandParent));
			ntooltip.RemoveTooltip();
		}
		catch
		{
		}
	}

	/// <summary>
	/// Shows the editor popup and passes the edited author and contents back through the ref
	/// parameters. An empty author means the description is being edited, so the author box is
	/// hidden; in project mode the description length is limited. Returns true when the popup
	/// closes with OK or the editor asked to save. For a new note with text, the note is added here
	/// through AddNote.
	/// </summary>
	private bool ShowNoteEditor(ref string author, ref string contents, bool isNew)
	{
		NotesEditor notesEditor = null;
		bool isDescription = string.IsNullOrEmpty(author);
		bool result;
		try
		{
			// Returns false without showing anything when MyPopup refuses activation.
			if (!MyPopup.CanActivate())
			{
				result = false;
			}
			else
			{
				NPopup npopup = this.formMain.CreatePopup(this);
				notesEditor = new NotesEditor();
				npopup.PlacementTarget = this.mainToolbar;
				// Shifts the popup so its right edge lines up with this tab's right edge, just
				// below the main toolbar.
				int offsetX = base.Width - notesEditor.Width + 1;
				npopup.PlacementInfo.Offset = new NPoint((double)offsetX, -2.0);
				npopup.HostedControl = notesEditor;
				npopup.Size = new NSize(notesEditor.Size);
				notesEditor.popup = npopup;
				if (!isNew)
				{
					notesEditor.NotesText = contents;
				}
				notesEditor.HideAuthor = isDescription;
				if (isDescription)
				{
					if (this.isProjectNotes)
					{
						notesEditor.LimitNoteLength();
					}
				}
				else
				{
					notesEditor.AuthorName = author;
				}
				this.UpdateEditorCaption(notesEditor, isDescription);
				npopup.Display();
				MyPopup.lastClickTime = DateTime.Now;
				// Results are read as soon as Display returns. Contents are trimmed, so a note of
				// only whitespace counts as empty and is not added.
				contents = notesEditor.NotesText.Trim();
				if (!isDescription)
				{
					author = notesEditor.AuthorName;
				}
				PopupCloseResult popupCloseResult = npopup.CloseResult;
				// A save request from inside the editor counts as OK whatever close result the
				// popup reports.
				if (notesEditor.SaveRequested)
				{
					popupCloseResult = PopupCloseResult.OK;
				}
				notesEditor.Dispose();
				// Cleared after disposal so the finally block does not dispose it a second time.
				notesEditor = null;
				npopup.Dispose();
				npopup = null;
				if (popupCloseResult == PopupCloseResult.OK)
				{
					// A new note with empty contents is not added, but the method still returns
					// true.
					if (isNew && !string.IsNullOrEmpty(contents))
					{
						this.AddNote(contents, author);
					}
					else if (!isDescription)
					{
						NotesEditor.SaveAuthor(author);
					}
					result = true;
				}
				else
				{
					result = false;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			result = false;
		}
		finally
		{
			if (notesEditor != null)
			{
				notesEditor.Dispose();
			}
		}
		return result;
	}

	/// <summary>
	/// Picks the editor title. In project mode it depends only on whether the editor already holds
	/// text. For shapes it depends on whether the description or a user note is edited and on how
	/// many shapes are selected: several shapes show their count and the layer's toolbar label, and
	/// one shape shows the layer's display label and the shape name.
	/// </summary>
	internal void UpdateEditorCaption(NotesEditor editor, bool isDescription)
	{
		if (this.isProjectNotes)
		{
			if (!string.IsNullOrEmpty(editor.NotesText))
			{
				editor.Title = Localizer2.GetLocalizedString("8971");
				return;
			}
			editor.Title = Localizer2.GetLocalizedString("8972");
			return;
		}
		else
		{
			if (isDescription)
			{
				int layerIndex = this.formMain.GetLayerNameIndex(this.layer.Name);
				if (this.shapeUids.Count > 1)
				{
					editor.Title = string.Format(Localizer2.GetLocalizedString("8973"), this.shapeUids.Count, AppConstants.ToolbarLabels()[layerIndex].ToLower());
					return;
				}
				editor.Title = string.Format(Localizer2.GetLocalizedString("8974"), AppConstants.DisplayLabels()[layerIndex].ToLower(), this.shapeName);
				return;
			}
			else
			{
				int typeIndex = this.formMain.GetLayerNameIndex(this.layer.Name);
				if (this.shapeUids.Count > 1)
				{
					editor.Title = string.Format(Localizer2.GetLocalizedString("8975"), this.shapeUids.Count, AppConstants.ToolbarLabels()[typeIndex].ToLower());
					return;
				}
				editor.Title = string.Format(Localizer2.GetLocalizedString("8976"), AppConstants.DisplayLabels()[typeIndex].ToLower(), this.shapeName);
				return;
			}
		}
	}

	/// <summary>
	/// Adds a note dated now at the top of the gallery, but after an author-less description item
	/// at index 0 so the description stays first. Example: items [description, A] gives insert
	/// index 1, producing [description, new, A]. The new item becomes the only selection before the
	/// change is committed.
	/// </summary>
	internal void AddNote(string contents, string author)
	{
		if (!this.formMain.IsSwmmEngine())
		{
			return;
		}
		NotesEditor.SaveAuthor(author);
		// The item size is refreshed to the current gallery width so the new item is laid out like
		// the others.
		this.galleryPanel.ItemSize = new NSize((double)this.galleryPanel.Width, (double)this.formMain.int_16);
		TNote tnote = new TNote();
		tnote.CreateDate = DateTime.Now;
		tnote.Author = author;
		tnote.Contents = contents;
		int insertIndex = 0;
		if (this.galleryPanel.Items.Count > 0)
		{
			NoteItemBase @class = (NoteItemBase)this.galleryPanel.Items[0];
			if (string.IsNullOrEmpty(@class.GetNote().Author))
			{
				insertIndex++;
			}
		}
		NoteItemBase noteItem = new NoteItemBase(tnote);
		this.galleryPanel.Items.Insert(insertIndex, noteItem);
		this.galleryPanel.DeselectAllButOne(noteItem);
		noteItem.Selected = true;
		this.CommitChanges();
	}

	private void pasteCommand_Click(object sender, CommandEventArgs e)
	{
		this.PasteNotes();
	}

	/// <summary>
	/// Parses clipboard text into notes. A pasted default note with content is turned into an
	/// ordinary note at the front, so pasting never replaces the current description.
	/// </summary>
	internal void PasteNotes()
	{
		try
		{
			string text = Clipboard.GetText();
			if (!string.IsNullOrEmpty(text))
			{
				TNotes tnotes = new TNotes();
				tnotes.ParseLines(new List<string>(TNote.SplitLines(text)));
				if (tnotes.DefNote != null && tnotes.DefNote.HasNotes)
				{
					TNote item = new TNote
					{
						Contents = tnotes.DefNote.Contents
					};
					if (tnotes.NoteList.Count == 0)
					{
						tnotes.NoteList.Add(item);
					}
					else
					{
						tnotes.NoteList.Insert(0, item);
					}
					tnotes.DefNote = null;
				}
				// Pasted notes take the saved author name and the current time. They are merged
				// into a copy of the current gallery notes, the gallery is reloaded from the
				// merged set, and pasted notes are then selected by reference. Only items that
				// hold the very same TNote objects become selected.
				if (tnotes.NoteList.Count != 0)
				{
					string author = NotesEditor.LoadAuthor();
					for (int i = 0; i < tnotes.NoteList.Count; i++)
					{
						tnotes.NoteList[i].Author = author;
						tnotes.NoteList[i].CreateDate = DateTime.Now;
					}
					TNotes tnotes2 = new TNotes();
					this.CopyNotesTo(tnotes2);
					tnotes2.MergeNotes(tnotes);
					this.galleryPanel.LoadNotes(tnotes2, false);
					for (int i = 0; i < tnotes.NoteList.Count; i++)
					{
						for (int j = 0; j < this.galleryPanel.Items.Count; j++)
						{
							if (((NoteItemBase)this.galleryPanel.Items[j]).GetNote() == tnotes.NoteList[i])
							{
								this.galleryPanel.Items[j].Selected = true;
							}
						}
					}
					this.CommitChanges();
					this.UpdateCommandStates();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void cutCommand_Click(object sender, CommandEventArgs e)
	{
		this.RemoveSelectedNotes(true);
	}

	internal void SelectAllNotes()
	{
		for (int i = 0; i < this.galleryPanel.Items.Count; i++)
		{
			this.galleryPanel.Items[i].Selected = true;
		}
	}

	/// <summary>
	/// Deletes the selected notes, or cuts them when copyToClipboard is true. Description notes are
	/// never included, and confirmation is only asked for a delete while confirmDelete is set.
	/// </summary>
	internal void RemoveSelectedNotes(bool copyToClipboard)
	{
		try
		{
			List<int> selectedIndices = this.GetSelectedIndices(false);
			if (selectedIndices.Count > 0)
			{
				if (copyToClipboard)
				{
					Clipboard.SetText(this.FormatNotes(selectedIndices));
				}
				else if (NotesTab.confirmDelete)
				{
					string content;
					// English with one note uses a fixed sentence; otherwise the localized text is
					// formatted with the number of notes.
					if (selectedIndices.Count == 1 && Localizer2.GetLanguage() == Localizer2.Languages.English)
					{
						content = "Delete the selected note?";
					}
					else
					{
						content = Localizer2.GetLocalizedString("8873");
						content = string.Format(content, selectedIndices.Count);
					}
					FormMessage formMessage = new FormMessage(content, null, MessageButtons.YesNo, MessageBoxIcon.Question);
					formMessage.CheckBox().Text = Localizer2.GetLocalizedString("5551");
					formMessage.ShowDialog();
					if (FormMessage.LastResult != DlgResult.Yes)
					{
						return;
					}
					if (formMessage.CheckBox().CheckState == CheckState.Checked)
					{
						NotesTab.confirmDelete = false;
					}
				}
				// Indices come in descending order, so each RemoveAt leaves the positions still to
				// be removed unchanged.
				this.galleryPanel.SuspendLayout();
				for (int i = 0; i < selectedIndices.Count; i++)
				{
					this.galleryPanel.Items.RemoveAt(selectedIndices[i]);
				}
				// Selects the item that now sits where the highest removed item was, or the last
				// item if that position is past the end. Example: five items with 1 and 3 removed
				// leaves three, so index 3 is clamped to 2. An empty gallery selects nothing.
				int num = selectedIndices[0];
				if (num >= this.galleryPanel.Items.Count)
				{
					num = this.galleryPanel.Items.Count - 1;
				}
				if (num >= 0 && num < this.galleryPanel.Items.Count)
				{
					this.galleryPanel.Items[num].Selected = true;
				}
				this.galleryPanel.ResumeLayout();
				this.CommitChanges();
				this.UpdateCommandStates();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void copyCommand_Click(object sender, CommandEventArgs e)
	{
		this.CopySelectedNotes();
	}

	/// <summary>
	/// Copy, unlike cut and delete, includes the description note.
	/// </summary>
	internal void CopySelectedNotes()
	{
		try
		{
			List<int> selectedIndices = this.GetSelectedIndices(true);
			if (selectedIndices.Count > 0)
			{
				Clipboard.SetText(this.FormatNotes(selectedIndices));
				this.UpdateCommandStates();
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Builds clipboard text from gallery positions given in descending order. If the note at the
	/// first listed position has no author, it is written first and skipped by the loop. The loop
	/// runs from the end of the list back to i, so the remaining notes come out in ascending
	/// gallery order. Example: indices [4,2,0] with authors on all three writes items 0, 2 and 4.
	/// </summary>
	private string FormatNotes(List<int> indices)
	{
		StringBuilder stringBuilder = new StringBuilder();
		int i = 0;
		if (indices != null && indices.Count > 0)
		{
			NoteItemBase @class = (NoteItemBase)this.galleryPanel.Items[indices[i]];
			if (string.IsNullOrEmpty(@class.GetNote().Author))
			{
				@class.GetNote().AppendTo(stringBuilder);
				i = 1;
			}
			for (int j = indices.Count - 1; j >= i; j--)
			{
				NoteItemBase noteItem = (NoteItemBase)this.galleryPanel.Items[indices[j]];
				noteItem.GetNote().AppendTo(stringBuilder);
			}
		}
		return stringBuilder.ToString();
	}

	private void deleteCommand_Click(object sender, CommandEventArgs e)
	{
		this.RemoveSelectedNotes(false);
	}

	/// <summary>
	/// Each hit is inserted at the front, so the result is in descending index order, which
	/// RemoveSelectedNotes and FormatNotes depend on. TDescriptionNote items are skipped unless
	/// includeDescription is true.
	/// </summary>
	private List<int> GetSelectedIndices(bool includeDescription)
	{
		List<int> indices = new List<int>();
		for (int i = 0; i < this.galleryPanel.Items.Count; i++)
		{
			if (this.galleryPanel.Items[i].Selected)
			{
				if (!(((NoteItemBase)this.galleryPanel.Items[i]).GetNote() is TDescriptionNote) || includeDescription)
				{
					indices.Insert(0, i);
				}
			}
		}
		return indices;
	}

	/// <summary>
	/// Switches between the large toolbar for the Alternate mode and the small one otherwise, then
	/// relays out. It returns early when the size is unchanged and the toolbar already uses the
	/// icon size for the mode. Nothing happens until the tab and its gcontrol11_0 are set.
	/// </summary>
	internal void ApplyToolbarSize(FormMain.ExportMode mode)
	{
		if (this.tab == null || this.tab.gcontrol11_0 == null)
		{
			return;
		}
		if (base.Width == this.lastWidth && base.Height == this.lastHeight && this.tab.gcontrol11_0.IsToolbarIconSize(this.mainToolbar, mode))
		{
			return;
		}
		this.lastHeight = base.Height;
		this.lastWidth = base.Width;
		if (mode == FormMain.ExportMode.Alternate)
		{
			if (this.mainToolbar.ImageSize.Width != 32)
			{
				this.UseLargeToolbar();
			}
		}
		else if (this.mainToolbar.ImageSize.Width != 16)
		{
			this.UseSmallToolbar();
		}
		this.LayoutControls();
		int toolbarHeight = this.mainToolbar.Height;
		// The decorator's height follows the main toolbar, which changes between the small and
		// large layouts.
		if (this.toolbarDecorator.Height != toolbarHeight)
		{
			this.toolbarDecorator.Height = toolbarHeight;
		}
		this.toolbarDecorator.Invalidate();
	}

	private void NotesTab_SizeChanged(object sender, EventArgs e)
	{
		this.LayoutControls();
	}

	/// <summary>
	/// Places the panel just under the toolbar, one pixel past each side edge, and fills the rest
	/// of the client height. The gallery gets the panel height minus the header when the header is
	/// visible. Any layout exception is swallowed, because this runs during resizing.
	/// </summary>
	private void LayoutControls()
	{
		try
		{
			this.toolbarDecorator.LayoutToolbars();
			int toolbarHeight = this.mainToolbar.Height;
			this.pnlMain.Location = new Point(-1, toolbarHeight);
			this.pnlMain.Size = new Size(base.Width + 2, base.ClientSize.Height - this.pnlMain.Location.Y + 2);
			if (this.galleryPanel.Location.Y != this.pnlMain.GetHeader().Height - 3)
			{
				this.galleryPanel.Location = new Point(-2, this.pnlMain.GetHeader().Height - 3);
			}
			if (this.pnlMain.GetHeader().Visible)
			{
				toolbarHeight += this.pnlMain.GetHeader().Height - 2;
			}
			this.galleryPanel.Width = base.ClientSize.Width + 6;
			// The gallery height is taken from the panel, not from the toolbar value computed
			// above it.
			toolbarHeight = this.pnlMain.Height;
			if (this.pnlMain.GetHeader().Visible)
			{
				toolbarHeight -= this.pnlMain.GetHeader().Height - 2;
			}
			this.galleryPanel.Height = toolbarHeight;
			if (this.formMain != null)
			{
				// Items are as wide as the gallery and int_16 tall, so they resize with the tab.
				this.galleryPanel.ItemSize = new NSize((double)this.galleryPanel.Width, (double)this.formMain.int_16);
			}
		}
		catch
		{
		}
	}

	/// <summary>
	/// Sets each command's label and a tooltip with the label in bold, a blank line, then a
	/// localized description; rerun it after a language change.
	/// </summary>
	internal void ApplyCommandText()
	{
		this.findCommand.Properties.Text = Localizer2.GetLocalizedString("8977");
		this.findCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.findCommand.Properties.Text) + Localizer2.GetLocalizedString("8978"));
		this.addCommand.Properties.Text = Localizer2.GetLocalizedString("37");
		this.addCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.addCommand.Properties.Text) + Localizer2.GetLocalizedString("8979"));
		this.pasteCommand.Properties.Text = Localizer2.GetLocalizedString("993");
		this.pasteCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.pasteCommand.Properties.Text) + Localizer2.GetLocalizedString("8980"));
		this.cutCommand.Properties.Text = Localizer2.GetLocalizedString("2288");
		this.cutCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.cutCommand.Properties.Text) + Localizer2.GetLocalizedString("8981"));
		this.copyCommand.Properties.Text = Localizer2.GetLocalizedString("451");
		this.copyCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.copyCommand.Properties.Text) + Localizer2.GetLocalizedString("8982"));
		this.deleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
		this.deleteCommand.Properties.TooltipText = TaskDialog.WrapWithFont(string.Format("<b>{0}</b><br/><br/>", this.deleteCommand.Properties.Text) + Localizer2.GetLocalizedString("8983"));
	}

	/// <summary>
	/// Large layout: find, add and paste with text under 32-pixel images on the main toolbar, cut
	/// and copy stacked with 16-pixel images on the clipboard toolbar, and delete alone on its own
	/// toolbar. Layout is suspended while the command sets are rebuilt.
	/// </summary>
	private void UseLargeToolbar()
	{
		this.toolbarDecorator.SuspendLayout();
		this.mainToolbar.Commands.Clear();
		this.clipboardToolbar.Commands.Clear();
		this.deleteToolbar.Commands.Clear();
		ListBoxExtensions.AddCommands(this.mainToolbar.Commands, new NCommand[]
		{
			this.findCommand,
			this.addCommand,
			this.pasteCommand
		});
		ListBoxExtensions.AddCommands(this.clipboardToolbar.Commands, new NCommand[]
		{
			this.cutCommand,
			this.copyCommand
		});
		this.deleteToolbar.Commands.Add(this.deleteCommand);
		ControlExtensions.ApplyLargeImageSize(this.mainToolbar);
		ControlExtensions.ApplyLargeImageSize(this.deleteToolbar);
		for (int i = 0; i < this.mainToolbar.Commands.Count; i++)
		{
			this.mainToolbar.Commands[i].Properties.Style = CommandStyle.ImageAndText;
		}
		this.deleteCommand.Properties.Style = CommandStyle.ImageAndText;
		this.findCommand.Properties.ImageInfo.Image = Resources._32_Find;
		this.addCommand.Properties.ImageInfo.Image = Resources._32_addShape;
		this.pasteCommand.Properties.ImageInfo.Image = Resources._32_paste;
		this.copyCommand.Properties.ImageInfo.Image = Resources._16_copy;
		this.cutCommand.Properties.ImageInfo.Image = Resources._16_cut;
		this.deleteCommand.Properties.ImageInfo.Image = Resources._32_deleteShape;
		this.toolbarDecorator.ResumeLayout();
	}

	/// <summary>
	/// Small layout: all six commands as image-only 16-pixel buttons on the main toolbar, leaving
	/// the clipboard and delete toolbars empty.
	/// </summary>
	private void UseSmallToolbar()
	{
		this.toolbarDecorator.SuspendLayout();
		this.mainToolbar.Commands.Clear();
		this.clipboardToolbar.Commands.Clear();
		this.deleteToolbar.Commands.Clear();
		ListBoxExtensions.AddCommands(this.mainToolbar.Commands, new NCommand[]
		{
			this.findCommand,
			this.addCommand,
			this.cutCommand,
			this.copyCommand,
			this.pasteCommand,
			this.deleteCommand
		});
		this.mainToolbar.ImageSize = new Size(16, 16);
		for (int i = 0; i < this.mainToolbar.Commands.Count; i++)
		{
			this.mainToolbar.Commands[i].Properties.Style = CommandStyle.Image;
		}
		this.deleteCommand.Properties.Style = CommandStyle.Image;
		this.findCommand.Properties.ImageInfo.Image = Resources._16_Find;
		this.addCommand.Properties.ImageInfo.Image = Resources._16_addShape;
		this.pasteCommand.Properties.ImageInfo.Image = Resources._16_paste;
		this.copyCommand.Properties.ImageInfo.Image = Resources._16_copy;
		this.cutCommand.Properties.ImageInfo.Image = Resources._16_cut;
		this.deleteCommand.Properties.ImageInfo.Image = Resources._16_deleteShape;
		this.toolbarDecorator.ResumeLayout();
	}

	/// <summary>
	/// A null text hides the header and removes the panel border. Text wider than the tab minus 4
	/// pixels is cut one character at a time until it fits with "..." appended, and the full text
	/// goes into the header tooltip. Errors are only written to the console.
	/// </summary>
	private void SetHeaderText(string text)
	{
		try
		{
			PanelHeader header = this.pnlMain.GetHeader();
			header.HeaderText = text;
			if (text != null)
			{
				float textWidth = AppHelpers.MeasureTextWidth(text, header.Font);
				int maxWidth = base.Width - 4;
				if ((double)textWidth > (double)maxWidth)
				{
					header.tooltipInfo.ContentText = text;
					int i = text.Length;
					while (AppHelpers.MeasureTextWidth(text + "...", header.Font) > (float)maxWidth)
					{
						text = text.Substring(0, --i);
						if (i == 0)
						{
							break;
						}
					}
					header.HeaderText = text + "...";
				}
				else
				{
					header.tooltipInfo.ContentText = null;
				}
			}
			header.Visible = (text != null);
			if (header.Visible)
			{
				this.pnlMain.Border.Style = BorderStyle3D.Single;
			}
			else
			{
				this.pnlMain.Border.Style = BorderStyle3D.None;
			}
			header.Refresh();
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// Shows the project notes and drops any shape context. Without a project the tab is cleared
	/// instead.
	/// </summary>
	internal void LoadProjectNotes()
	{
		if (!this.isRefreshSuspended)
		{
			this.layer = null;
			this.shapeUids.Clear();
			if (this.formMain.GetProject() == null)
			{
				this.ClearNotes();
				return;
			}
			this.isProjectNotes = true;
			this.galleryPanel.LoadNotes(this.formMain.GetProject().NotesObj, false);
			this.SetHeaderText(Localizer2.GetLocalizedString("8984"));
		}
	}

	/// <summary>
	/// Shows one shape's notes. The object's notes come from the project, and the description from
	/// the shape's "Descript" field, kept in originalDescription so a later save can tell whether
	/// it changed. The header shows the layer's display label and the shape name.
	/// </summary>
	internal void LoadShapeNotes(TGIS_Shape shape)
	{
		if (shape == null)
		{
			return;
		}
		this.isProjectNotes = false;
		this.layer = shape.Layer;
		this.shapeUids.Clear();
		this.shapeUids.Add(shape.Uid);
		this.userNotesUniform = true;
		if (shape != null)
		{
			this.shapeName = ShapeExtensions.GetName(shape);
		}
		else
		{
			this.shapeName = null;
		}
		TNotes tnotes = new TNotes(this.FindObject(shape));
		this.originalDescription = AppHelpers.GetShapeFieldString(shape, "Descript");
		tnotes.SetDescription(this.originalDescription);
		this.galleryPanel.LoadNotes(tnotes, false);
		int layerIndex = this.formMain.GetLayerNameIndex(this.layer.Name);
		string text = AppConstants.DisplayLabels()[layerIndex] + AppConstants.ColonSeparator();
		if (shape != null)
		{
			text += ShapeExtensions.GetName(shape);
		}
		else
		{
			text += null;
		}
		this.SetHeaderText(text);
	}

	/// <summary>
	/// The object lookup is keyed by the shape's layer name index; a null result means the shape
	/// has no matching project object.
	/// </summary>
	private TObject FindObject(TGIS_Shape shape)
	{
		int layerIndex = this.formMain.GetLayerNameIndex(shape.Layer.Name);
		return this.GetObject(shape, layerIndex);
	}

	/// <summary>
	/// Looks the object up by shape name in one of the project's Lists, chosen from the layer
	/// index. An out-of-range index or a missing project gives null, and TryGetValue leaves result
	/// null when the name is absent.
	/// </summary>
	private TObject GetObject(TGIS_Shape shape, int layerIndex)
	{
		TObject result = null;
		if (layerIndex >= 0 && layerIndex < AppConstants.DisplayLabels().Length && this.formMain.GetProject() != null)
		{
			int key = layerIndex + 3;
			string key2;
			if (shape != null)
			{
				key2 = ShapeExtensions.GetName(shape);
			}
			else
			{
				key2 = null;
			}
			this.formMain.GetProject().Lists[key].TryGetValue(key2, out result);
		}
		return result;
	}

	/// <summary>
	/// Shows the notes shared by several shapes of one layer. A null, empty or missing argument
	/// leaves the current gallery as it is. When there are no user notes, IsParsed is set so the
	/// empty TNotes is treated as already parsed. The description is always wrapped in a
	/// TDescriptionNote.
	/// </summary>
	internal void LoadSelectedShapeNotes(TGIS_LayerVector layerVector, List<long> uids)
	{
		if (layerVector != null && uids != null && uids.Count != 0)
		{
			this.isProjectNotes = false;
			this.layer = layerVector;
			this.shapeName = string.Empty;
			this.shapeUids.Clear();
			this.shapeUids.AddRange(uids);
			string description;
			string userNotes;
			this.GetCommonNotes(layerVector, uids, out description, out userNotes);
			TNotes tnotes = new TNotes();
			if (userNotes != null)
			{
				tnotes.ParseLines(new List<string>(TNote.SplitLines(userNotes)));
			}
			else
			{
				tnotes.IsParsed = true;
			}
			tnotes.DefNote = new TDescriptionNote
			{
				Contents = description
			};
			this.originalDescription = description;
			this.galleryPanel.LoadNotes(tnotes, false);
			int layerIndex = this.formMain.GetLayerNameIndex(layerVector.Name);
			string header = string.Format(Localizer2.GetLocalizedString("7656"), uids.Count, AppConstants.ToolbarLabels()[layerIndex]);
			this.SetHeaderText(header);
			return;
		}
	}

	/// <summary>
	/// Takes the description and user notes of the first shape. The description is kept only if
	/// every other shape has the same "Descript" value, else it becomes empty. Example:
	/// descriptions "a","a","b" gives an empty string. User notes become empty and userNotesUniform
	/// false as soon as another shape's object has different notes; shapes without an object are
	/// skipped in that test.
	/// </summary>
	private void GetCommonNotes(TGIS_LayerVector layerVector, List<long> uids, out string description, out string userNotes)
	{
		int layerIndex = this.formMain.GetLayerNameIndex(layerVector.Name);
		this.userNotesUniform = true;
		userNotes = null;
		TGIS_Shape shape = layerVector.GetShape(uids[0]);
		shape = shape.MakeEditable();
		description = AppHelpers.GetShapeFieldString(shape, "Descript");
		TObject tobject = this.GetObject(shape, layerIndex);
		if (tobject != null)
		{
			userNotes = tobject.UserNotes;
		}
		for (int i = 1; i < uids.Count; i++)
		{
			shape = layerVector.GetShape(uids[i]);
			shape = shape.MakeEditable();
			string b = AppHelpers.GetShapeFieldString(shape, "Descript");
			if (description != b)
			{
				description = string.Empty;
				break;
			}
		}
		for (int i = 1; i < uids.Count; i++)
		{
			shape = layerVector.GetShape(uids[i]);
			shape = shape.MakeEditable();
			tobject = this.GetObject(shape, layerIndex);
			if (tobject != null && tobject.UserNotes != userNotes)
			{
				this.userNotesUniform = false;
				userNotes = string.Empty;
				break;
			}
		}
	}

	internal void ClearSelection()
	{
		this.galleryPanel.DeselectAllButOne(null);
	}

	/// <summary>
	/// Selects on the map the shape behind the object, shows its attributes in draggableTab10, then
	/// selects in the gallery each note that matches by contents, author and creation date. Only
	/// the first match per note is taken, and the view scrolls to the first note's item.
	/// </summary>
	internal void SelectNotesInGallery(TObject obj, List<TNote> notes)
	{
		if (notes == null)
		{
			return;
		}
		TGIS_Shape shape;
		if (obj is TSubcatch)
		{
			shape = this.formMain.gclass27_0.method_55(obj.ID);
		}
		else if (obj is TNode)
		{
			shape = ((TBaseNode)obj).GetShape();
		}
		else if (obj is TLink)
		{
			shape = ((TLink)obj).GetLinkShape();
		}
		else
		{
			shape = null;
		}
		this.formMain.ResetViewer();
		if (shape != null)
		{
			this.formMain.SetCurrentLayer(shape.Layer);
			ShapeExtensions.Select(shape);
		}
		this.formMain.gclass280_10 = this.formMain.draggableTab10;
		this.formMain.attrCtrl.ShowShapeFields(shape);
		if (!this.formMain.draggableTab10.Visible)
		{
			this.formMain.draggableTab10.Activate();
		}
		// MultiSimple makes each Selected assignment add to the selection instead of replacing it;
		// the usual extended mode is restored afterwards.
		this.galleryPanel.SelectionMode = GalleryPanelSelectionMode.MultiSimple;
		this.galleryPanel.DeselectAllButOne(null);
		for (int i = 0; i < notes.Count; i++)
		{
			TNote tnote = notes[i];
			for (int j = 0; j < this.galleryPanel.Items.Count; j++)
			{
				NoteItemBase @class = (NoteItemBase)this.galleryPanel.Items[j];
				if (@class.GetNote().Contents == tnote.Contents && @class.GetNote().Author == tnote.Author && @class.GetNote().CreateDate == tnote.CreateDate)
				{
					@class.Selected = true;
					if (i == 0)
					{
						this.galleryPanel.EnsureVisible(@class);
					}
					break;
				}
			}
		}
		this.galleryPanel.SelectionMode = GalleryPanelSelectionMode.MultiExtended;
	}

	/// <summary>
	/// Selects on the map the shape of each given object while the viewer is locked. The lock is
	/// released in finally even if a lookup fails.
	/// </summary>
	internal void RedrawNoteObjects(List<TObject> objects)
	{
		ViewerLock viewerLock = new ViewerLock(this.formMain.tgis_ViewerWnd_0);
		TGIS_Shape shape;
		try
		{
			this.formMain.ResetViewer();
			for (int i = 0; i < objects.Count; i++)
			{
				TObject tobject = objects[i];
				if (tobject is TSubcatch)
				{
					shape = this.formMain.gclass27_0.method_55(tobject.ID);
				}
				else if (tobject is TNode)
				{
					shape = ((TBaseNode)tobject).GetShape();
				}
				else if (tobject is TLink)
				{
					shape = ((TLink)tobject).GetLinkShape();
				}
				else
				{
					shape = null;
				}
				if (shape != null)
				{
					ShapeExtensions.Select(shape);
				}
			}
			this.formMain.RefreshAttributesAsync();
		}
		finally
		{
			viewerLock.ReleaseLock();
		}
	}

	/// <summary>
	/// Reuses a find window already owned by the main form, and creates a new one only when none
	/// exists or it was disposed.
	/// </summary>
	private void findCommand_Click(object sender, CommandEventArgs e)
	{
		FormFindNotes formFindNotes = null;
		try
		{
			for (int i = 0; i < this.formMain.OwnedForms.Length; i++)
			{
				if (this.formMain.OwnedForms[i] is FormFindNotes)
				{
					formFindNotes = (FormFindNotes)this.formMain.OwnedForms[i];
					break;
				}
			}
			if (formFindNotes == null || formFindNotes.IsDisposed)
			{
				formFindNotes = new FormFindNotes();
			}
			formFindNotes.Show();
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Starts a 600 ms one-shot timer that hides the toolbar tooltip, then opens the editor for a
	/// new note prefilled with the saved author. If no author was saved, the editor treats the new
	/// note as a description.
	/// </summary>
	private void addCommand_Click(object sender, CommandEventArgs e)
	{
		string contents = null;
		Timer timer = new Timer
		{
			Interval = 600
		};
		timer.Tick += this.TooltipTimer_Tick;
		timer.Enabled = true;
		string author = NotesEditor.LoadAuthor();
		this.ShowNoteEditor(ref author, ref contents, true);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && this.components != null)
		{
			this.components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		this.toolbarDecorator = new ToolbarDecorator();
		this.pnlMain = new CollapsiblePanel();
		((ISupportInitialize)this.toolbarDecorator).BeginInit();
		base.SuspendLayout();
		this.toolbarDecorator.Dock = DockStyle.Top;
		this.toolbarDecorator.FillInfo.FillStyle = FillStyle.Gradient;
		this.toolbarDecorator.Location = new Point(0, 0);
		this.toolbarDecorator.Name = "toolbarDecorator";
		this.toolbarDecorator.SetRowCount(1);
		this.toolbarDecorator.Size = new Size(296, 41);
		this.toolbarDecorator.StrokeInfo.Draw = false;
		this.toolbarDecorator.TabIndex = 10;
		this.toolbarDecorator.Text = "toolbarDecorator1";
		this.pnlMain.Border.Style = BorderStyle3D.Single;
		this.pnlMain.Location = new Point(15, 66);
		this.pnlMain.Name = "pnlMain";
		this.pnlMain.Size = new Size(256, 294);
		this.pnlMain.TabIndex = 11;
		this.pnlMain.Text = "tListControl1";
		base.AutoScaleDimensions = new SizeF(6f, 13f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.Controls.Add(this.toolbarDecorator);
		base.Controls.Add(this.pnlMain);
		base.Name = "NotesTab";
		base.Size = new Size(296, 418);
		((ISupportInitialize)this.toolbarDecorator).EndInit();
		base.ResumeLayout(false);
	}
}
