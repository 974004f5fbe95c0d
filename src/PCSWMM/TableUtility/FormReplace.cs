/*
 * Renames the shapes of one vector layer from an expression the user types, and keeps a list of
 * saved expressions the user can reuse. ApplyToShapes parses the expression and evaluates it for
 * each selected shape to get a new name. It checks each name against names already in use, the
 * layer's validators, and rename loops, then shows old name, new name and message in the grid. The
 * rows are stored in btnApply.Tag, and CommitChanges reads them from there, so ApplyToShapes must
 * run first. CommitChanges orders the renames so each target name is free before it is taken, then
 * updates the project lists, shape attributes, name indexes, hydraulic panel and rename tables.
 * The toolbars and popups let the user add, rename, delete and browse saved expressions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

using TatukGIS.NDK;

using PCSWMM;
using PCSWMM.User_Controls;
using PCSWMM.LyrProp;
using DlgResult = PCSWMM.Utility.DlgResult;
using Properties = PCSWMM.Properties;

    public partial class FormReplace : HelpAwareForm {

        /// <summary>
        /// Builds the preview rows for the given shapes and optionally commits them. It returns
        /// false only when there is nothing to do or the expression does not parse. It returns true
        /// even when rows carry errors, and errorCount reports how many rows are refused.
        /// </summary>
        bool ApplyToShapes(List<long> shapeIds, bool commit, bool useExistingNames, out int errorCount) {
            errorCount = 0;
            // Cleared first so a call that returns early leaves CommitChanges with no stale rows
            // to apply.
            btnApply.Tag = null;
            if (shapeIds == null || shapeIds.Count == 0 || mainForm.GetActiveProject() == null) {
                return false;
            }

            ExpressionParser parser = new FunctionParser();
            parser.ParseText(JoinExpressionLines(txtExpression.Lines));
            if (parser.HasError()) {
                mainForm.WriteLogMessage(parser.ErrorMessage(), AppConstants.ApplicationTitle);
                txtExpression.Focus();
                return false;
            }
            Dictionary<string, int> dictionary = null;
            int layerIndex = mainForm.GetLayerNameIndex(tgis_LayerVector_0.Name);
            // The reserved-name set is either the project's object ids for this layer's kind or
            // the names of every shape in the layer; the later checks only ask whether a name is
            // in it.
            if (useExistingNames) {
                dictionary = LoadExistingNames(tgis_LayerVector_0);
            } else {
                dictionary = BuildNameIndex(tgis_LayerVector_0);
            }
            // CreateRows also removes the selected shapes' current names from the dictionary, so
            // those names count as free during evaluation.
            ObjectEntry[] rows = CreateRows(tgis_LayerVector_0, shapeIds, dictionary);
            errorCount = EvaluateRows(tgis_LayerVector_0, rows, dictionary, parser);
            LinkExistingObjects(layerIndex, rows);

            // The grid is rebuilt on every call, whether or not the rows are committed.
            SetupColumns();
            FillItems(rows);
            ResizeColumns(2);

            // Any refused row blocks the commit. The grid is then sorted by the message column in
            // ascending order, which groups the rows by their message text.
            if (errorCount > 0) {
                commit = false;
                if (gridBehavior != null) {
                    AppHelpers.SetPrivateFieldValue(gridBehavior, "l1I11l11l", gridBehavior.GetType(), System.Windows.Forms.SortOrder.Ascending);
                }
                grid.Sort(2);
            }
            int appliedCount = rows.Length - errorCount;
            // Stored before CommitChanges runs, because CommitChanges takes its rows only from
            // this tag.
            btnApply.Tag = rows;
            if (commit) {
                CommitChanges();
                ShowChangedCount(appliedCount);
            }
            return true;
        }

        /// <summary>
        /// Maps each non-empty shape name in the layer to the position of its first shape in the id
        /// list; later shapes with the same name are skipped. This dictionary uses the default
        /// case-sensitive comparer, unlike the one from LoadExistingNames.
        /// </summary>
        Dictionary<string, int> BuildNameIndex(TGIS_LayerVector layer) {
            Dictionary<string, int> names = new Dictionary<string, int>();
            List<long> ids = AppHelpers.GetAllShapeIds(layer);
            for (int index = 0; index < ids.Count; ++index) {
                string name = ShapeExtensions.GetName(layer.GetShape(ids[index]).MakeEditable());
                if (!string.IsNullOrEmpty(name) && !names.ContainsKey(name)) {
                    names.Add(name, index);
                }
            }
            return names;
        }
        /// <summary>
        /// Gives each row its new name or an error message in Tag and returns the number of refused
        /// rows. The names dictionary grows as rows pass, so that two rows cannot both take the
        /// same new name.
        /// </summary>
        int EvaluateRows(TGIS_LayerVector layer, ObjectEntry[] rows, Dictionary<string, int> names, ExpressionParser parser) {
            TGIS_Shape shape;
            string newName;
            string message = null;
            ShapeAttributeValidator validator = new ShapeAttributeValidator(mainForm, layer.Name);
            int layerIndex = mainForm.GetLayerNameIndex(layer.Name);
            bool isArmLayer = mainForm.GetRunoffSettings().IsSubcatchmentLayer(layer);
            int errorCount = 0;
            for (int row = 0; row < rows.Length; ++row) {
                // The row's Handle is the shape id that CreateRows stored, so this reads the same
                // shape the row stands for.
                shape = layer.GetShape(rows[row].Handle);
                shape = shape.MakeEditable();
                // The parser works per shape. After this call HasError and ErrorMessage describe
                // only this shape's evaluation.
                parser.EvaluateShape(shape);
                if (parser.HasError()) {
                    errorCount++;
                    rows[row].Tag = parser.ErrorMessage();
                } else {
                    newName = parser.GetLabel();
                    // Text keeps the label as the parser returned it. The checks below act on
                    // newName as each validator leaves it after its ref update.
                    rows[row].Text = newName;
                    // The checks run in this order and the first one that fails sets the row's
                    // message: the subcatchment-layer field rule, the attribute validator, an
                    // empty name, then a name already in use.
                    if (isArmLayer && !mainForm.GetRunoffSettings().ValidateFieldValue(shape, "Name", ref newName, out message)) {
                        errorCount++;
                        rows[row].Tag = message;
                    } else if (!validator.ValidateAttribute(layerIndex, rows[row].Key, "Name", 0, ref newName, true)) {
                        errorCount++;
                        rows[row].Tag = validator.lastError;
                    } else if (string.IsNullOrEmpty(newName)) {
                        errorCount++;
                        rows[row].Tag = Localizer2.GetLocalizedString("1123");
                    } else if (names.ContainsKey(newName)) {
                        errorCount++;
                        if (message == null) {
                            message = Localizer2.GetLocalizedString("1124") + " (" + Localizer2.GetLocalizedString("1125").ToLower() + ": {0}, " + Localizer2.GetLocalizedString("65").ToLower() + ": {1})";
                        }
                        rows[row].Tag = string.Format(message, rows[row].Key, newName);
                    } else {
                        // Recording the accepted name makes every later row that gets the same
                        // name a duplicate.
                        names.Add(newName, row);
                    }
                }
            }
            // Names passed round (J1 to J2 while J2 becomes J1) cannot be given in any order, as
            // each is held until the other is renamed, so such rows are refused.
            Dictionary<string, ObjectEntry> givenUp = new Dictionary<string, ObjectEntry>(StringComparer.OrdinalIgnoreCase);
            // Only rows that passed every check and actually change name can be part of a loop.
            foreach (ObjectEntry entry in rows) {
                if (string.IsNullOrEmpty(entry.Tag) && entry.Text != entry.Key) {
                    givenUp[entry.Key] = entry;
                }
            }
            foreach (ObjectEntry entry in givenUp.Values) {
                ObjectEntry next = entry;
                int steps = 0;
                // The loop follows the chain from this row through the row that gives up the name
                // it wants, and so on. TryGetValue sets next to null when no row gives up that
                // name, which ends the walk. The steps bound stops a walk caught in a loop that
                // does not pass through the start row. Trace for J1 to J2 and J2 to J1: from J1,
                // "J2" finds the J2 row, then "J1" finds the start row, so the walk stops there.
                while (givenUp.TryGetValue(next.Text, out next) && next != entry && ++steps < rows.Length) {
                }
                // Only a walk that returns to its own start marks a loop, and each row in the loop
                // is marked on its own pass. A chain that just ends, such as J1 to J2 and J2 to
                // J3, passes.
                if (next == entry) {
                    errorCount++;
                    entry.Tag = string.Format(Localizer2.GetLocalizedString("1124") + " (" + Localizer2.GetLocalizedString("1125").ToLower() + ": {0}, " + Localizer2.GetLocalizedString("65").ToLower() + ": {1})", entry.Key, entry.Text);
                }
            }
            return errorCount;
        }
        /// <summary>
        /// Builds one row per shape id, in the same order as the ids. Key is the shape's current
        /// name and Handle is its id.
        /// </summary>
        ObjectEntry[] CreateRows(TGIS_LayerVector layer, List<long> shapeIds, Dictionary<string, int> names) {
            string name;
            ObjectEntry[] entries = new ObjectEntry[shapeIds.Count];
            for (int loop = 0; loop < shapeIds.Count; ++loop) {
                name = ShapeExtensions.GetName(layer.GetShape(shapeIds[loop]).MakeEditable());
                // Freeing the current name lets a row keep its own name, or take a name that
                // another selected row gives up, without being counted as a duplicate.
                if (names.ContainsKey(name)) {
                    names.Remove(name);
                }
                entries[loop] = new ObjectEntry();
                entries[loop].Key = name;
                entries[loop].Handle = shapeIds[loop];
            }
            return entries;
        }
        /// <summary>
        /// Returns the ids the project already uses for objects of this layer's kind. For a
        /// subcatchment layer, the keys come from the runoff settings, each with value -1.
        /// Otherwise the layer type decides between link ids, node ids, or subcatchment ids under
        /// the SWMM engine for type 0. Any other type gets an empty case-insensitive dictionary, so
        /// only clashes among the rows themselves are found.
        /// </summary>
        Dictionary<string, int> LoadExistingNames(TGIS_LayerVector layer) {
            int layerType;
            Dictionary<string, int> names = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            if (mainForm.GetRunoffSettings().IsSubcatchmentLayer(layer)) {
                foreach (string key in mainForm.GetRunoffSettings().GetShapeIds().Keys) {
                    names.Add(key, -1);
                }
            } else {
                layerType = mainForm.GetLayerTypeIndex(layer);
                if (mainForm.IsLayerTypeExtended(layerType)) {
                    names = mainForm.GetActiveProject().MapLinkIdsToLists(false);
                } else if (mainForm.IsLayerTypeEnabled(layerType)) {
                    names = mainForm.GetActiveProject().MapNodeIdsToLists(false);
                } else if (mainForm.IsSwmmEngine() && layerType == 0) {
                    names = mainForm.GetProject().MapSubcatchIds();
                }
            }
            return names;
        }
        /// <summary>
        /// Points each renamed row at the project object that holds its old name. Rows left without
        /// a Target are not renamed by RenameSingleRow and do not reconnect links.
        /// </summary>
        void LinkExistingObjects(int layerIndex, ObjectEntry[] rows) {
            int listIndex;
            TBaseProject tbaseProject = mainForm.GetActiveProject();
            if (mainForm.IsValidLayerType(layerIndex)) {
                if (mainForm.IsEpanetEngine()) {
                    // The project list index equals the layer index under EPANET and is three
                    // higher otherwise. For example, layer index 2 reads Lists[2] under EPANET and
                    // Lists[5] otherwise.
                    listIndex = layerIndex;
                } else {
                    listIndex = layerIndex + 3;
                }

                for (int i = 0; i < rows.Length; i++) {
                    // Names equal after trimming and ignoring case count as unchanged here, so a
                    // row that only changes letter case or spacing gets no Target.
                    if (!AppHelpers.EqualsIgnoreCaseTrimmed(rows[i].Key, rows[i].Text) && tbaseProject.Lists[listIndex].ContainsKey(rows[i].Key)) {
                        TObject target;
                        tbaseProject.Lists[listIndex].TryGetValue(rows[i].Key, out target);
                        rows[i].Target = target;
                    }
                }
            }
        }
        /// <summary>
        /// Rebuilds the three grid columns, for old name, new name and message, each with string
        /// sorting.
        /// </summary>
        void SetupColumns() {
            grid.Columns.Clear();
            grid.ExtendedColumns.Clear();
            string[] headers = new string[3]{
                Localizer2.GetLocalizedString("1125"),
                Localizer2.GetLocalizedString("65"),
                Localizer2.GetLocalizedString("182")
            };
            for (int i = 0; i < headers.Length; ++i) {
                grid.Columns.Add("col" + i.ToString(), headers[i]);
                grid.ExtendedColumns.Add(new NHeaderColumnExtendedInfo(grid.Columns[i], ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, ContentAlignment.MiddleCenter, Nevron.UI.ImageTextRelation.TextBeforeImage, null, new Nevron.UI.NPadding(4, 2, 2, 4), true, Nevron.UI.WinForm.Controls.SortMode.String, true));
            }
        }
        /// <summary>
        /// The item text is the old name, the item Tag is the shape handle, and the two sub-items
        /// hold the new name and the message in column order.
        /// </summary>
        void FillItems(ObjectEntry[] rows) {
            ListViewItem listViewItem;
            for (int index = 0; index < rows.Length; index++) {
                listViewItem = new ListViewItem(rows[index].Key);
                listViewItem.Tag = rows[index].Handle;
                listViewItem.SubItems.Add(rows[index].Text);
                listViewItem.SubItems.Add(rows[index].Tag);
                grid.Items.Add(listViewItem);
            }
        }
        /// <summary>
        /// Sizes the columns before lastColumn to their headers, with a minimum of 100 pixels, and
        /// gives the last column the remaining width less 20. For example, a grid 500 wide with
        /// columns of 100 and 120 gives 500 − 220 − 20 = 260.
        /// </summary>
        void ResizeColumns(int lastColumn) {
            grid.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
            int column;
            int totalWidth = 0;
            for (column = 0; column < lastColumn; column++) {
                if (grid.Columns[column].Width < 100) {
                    grid.Columns[column].Width = 100;
                }
                totalWidth += grid.Columns[column].Width;
            }
            grid.Columns[lastColumn].Width = grid.Width - totalWidth - 20;
        }
        /// <summary>
        /// When more than one row failed, the user sees only the count and chooses whether to write
        /// every message to the log. A single failure shows its message directly.
        /// </summary>
        void ShowErrorsDialog(int errorCount, StringBuilder errors) {
            if (errorCount > 1) {
                FormMessage formMessage = new FormMessage(string.Format(Localizer2.GetLocalizedString("6415"), errorCount), null, MessageButtons.YesNo, MessageBoxIcon.Hand);
                formMessage.SetYesText(Localizer2.GetLocalizedString("1202"));
                formMessage.SetCancelText(btnClose.Text, true);
                formMessage.ShowDialog();
                if (FormMessage.LastResult == DlgResult.Yes) {
                    mainForm.WriteLogMessage(errors.ToString(), AppConstants.ApplicationTitle);
                }
            } else {
                FormMessage.ShowTextWithIcon(errors.ToString(), MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Applies the rows last built by ApplyToShapes. Nothing is renamed if the tag holds no
        /// rows or any row carries a message.
        /// </summary>
        void CommitChanges() {
            ObjectEntry[] rows = null;
            if (btnApply.Tag is ObjectEntry[]) {
                rows = (ObjectEntry[])btnApply.Tag;
            }
            if (rows == null || rows.Length == 0) {
                return;
            }
            if (ReportInvalidRows(rows)) {
                return;
            }
            // A row may take the name another row gives up (J1 to J2 while J2 becomes J3), so that
            // row is renamed first and every name is free before it is taken.
            Dictionary<string, ObjectEntry> givenUp = new Dictionary<string, ObjectEntry>(StringComparer.OrdinalIgnoreCase);
            // The map is keyed by the name each row gives up. It is case-insensitive, so a target
            // name that differs only in case still finds the row holding it.
            foreach (ObjectEntry row in rows) {
                if (row.Text != row.Key) {
                    givenUp[row.Key] = row;
                }
            }
            List<ObjectEntry> ordered = new List<ObjectEntry>();
            foreach (ObjectEntry row in rows) {
                int first = ordered.Count;
                // For each row, the chain is walked toward the row whose target name is free. Each
                // step is inserted at the position where the chain started, so the last row
                // reached ends up first. Trace for J1 to J2 and J2 to J3: starting at J1 gives
                // [J1], then the J2 row is inserted before it to give [J2, J1], and "J3" finds no
                // row, so the walk ends. Contains stops the walk at rows already placed by an
                // earlier chain.
                for (ObjectEntry next = row; next != null && !ordered.Contains(next); givenUp.TryGetValue(next.Text, out next)) {
                    ordered.Insert(first, next);
                }
            }
            rows = ordered.ToArray();
            // Under either transect-manager condition, the transect state for the layer applies
            // the ordered renames instead of ApplyRenames.
            if (mainForm.GetTransectManager().method_16(tgis_LayerVector_0) || mainForm.GetTransectManager().method_17(tgis_LayerVector_0)) {
                mainForm.GetTransectManager().GetTransectStateForLayer(tgis_LayerVector_0.Name)?.ApplyRenames(tgis_LayerVector_0, rows);
            } else {
                ApplyRenames(rows);
            }
            mainForm.RefreshStableView();
            mainForm.RefreshAttributesAsync();
            mainForm.RefreshStatusSafe(true);
        }
        /// <summary>
        /// Renames each changed row in the given order, then records each rename in a translation
        /// table by the kind of layer and applies the tables to the project once at the end.
        /// </summary>
        void ApplyRenames(ObjectEntry[] rows) {
            // These are the layer fields that carry the "Name" attribute. They are passed to each
            // rename so every such field gets the new name.
            List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(tgis_LayerVector_0, "Name");
            TranslationTables renames = new TranslationTables();
            int layerIndex = mainForm.GetLayerNameIndex(tgis_LayerVector_0.Name);
            bool isNodeLayer, isLinkLayer;
            int listIndex = ResolveLayerIndex(layerIndex, out isNodeLayer, out isLinkLayer);
            bool isCustomLayer = mainForm.GetRunoffSettings().IsSubcatchmentLayer(tgis_LayerVector_0);
            for (int i = 0; i < rows.Length; i++) {
                if (rows[i].Text != rows[i].Key) {
                    if (isCustomLayer) {
                        mainForm.GetRunoffSettings().RenameShape(tgis_LayerVector_0, rows[i], fields);
                    } else {
                        // Because of the order from CommitChanges, the new name's list entry is
                        // added only after the row that held that name has moved off it.
                        RenameSingleRow(rows[i], layerIndex, listIndex, fields);
                    }
                    if (isNodeLayer) {
                        // Only node rows with a project object are reconnected and translated. At
                        // this point the object's ID is already the new name, and the old name is
                        // passed to ReconnectLinks.
                        if (rows[i].Target != null) {
                            ((TBaseNode)rows[i].Target).ReconnectLinks(rows[i].Key, true);
                            mainForm.HydraulicPanel.RenameNodeOrProfile(rows[i].Key, rows[i].Text);
                            renames.AddTranslation(rows[i].Key, rows[i].Text);
                        }
                    } else if (isLinkLayer) {
                        mainForm.HydraulicPanel.RenameConduitOrProfile(rows[i].Key, rows[i].Text);
                        // List index 8 under SWMM also passes the old and new names to the
                        // transect manager.
                        if (mainForm.IsSwmmEngine() && listIndex == 8) {
                            mainForm.GetTransectManager()?.method_63(rows[i].Key, rows[i].Text);
                        }
                        renames.AddLabel(rows[i].Key, rows[i].Text);
                    } else if (isCustomLayer) {
                        renames.AddTooltip(rows[i].Key, rows[i].Text);
                    } else if (layerIndex == 0) {
                        renames.AddCaption(rows[i].Key, rows[i].Text);
                    }
                }
            }
            // All translations collected above are applied in this single call, after every row
            // has been renamed.
            mainForm.GetActiveProject().ApplyRenameTables(renames, null);
            mainForm.GetActiveProject().SetHasChanged(false);
        }
        /// <summary>
        /// Moves one project object from its old name to its new one, then updates the shape's
        /// "Name" fields and the layer's name index. Rows without a Target or with an empty new
        /// name are left unchanged.
        /// </summary>
        void RenameSingleRow(ObjectEntry row, int layerIndex, int listIndex, List<TField> fields) {
            if (row.Target == null || string.IsNullOrEmpty(row.Text)) {
                return;
            }
            TBaseProject tbaseProject = mainForm.GetActiveProject();
            // The old key is removed before the object's ID and new key are set, so the list never
            // holds the object under both names.
            tbaseProject.Lists[listIndex].Remove(row.Key);
            row.Target.ID = row.Text;
            tbaseProject.Lists[listIndex].Add(row.Text, row.Target);
            TGIS_Shape shape = tgis_LayerVector_0.GetShape(row.Handle);
            shape = shape.MakeEditable();
            mainForm.SetShapeAttribute(shape, "Name", row.Text, false, fields, false);
            // A name the index already knows is renamed in place; otherwise the shape is
            // registered under its new name.
            if (mainForm.shapeNameIndexes[layerIndex].Contains(row.Key)) {
                mainForm.shapeNameIndexes[layerIndex].Rename(row.Key, row.Text);
            } else {
                mainForm.shapeNameIndexes[layerIndex].Register(shape, row.Text);
            }
        }
        /// <summary>
        /// Uses the same list-index offset as LinkExistingObjects. An extended layer type counts as
        /// links. Otherwise the layer counts as nodes only if its type is enabled, so both flags
        /// can be false.
        /// </summary>
        int ResolveLayerIndex(int layerIndex, out bool isNodeLayer, out bool isLinkLayer) {
            int listIndex;
            if (mainForm.IsEpanetEngine()) {
                listIndex = layerIndex;
            } else {
                listIndex = layerIndex + 3;
            }
            if (mainForm.IsLayerTypeExtended(layerIndex)) {
                isLinkLayer = true;
                isNodeLayer = false;
            } else {
                isLinkLayer = false;
                isNodeLayer = mainForm.IsLayerTypeEnabled(layerIndex);
            }
            return listIndex;
        }
        /// <summary>
        /// Gathers every row message, one per line, and shows them. It returns true if any row has
        /// a message, which stops the commit.
        /// </summary>
        bool ReportInvalidRows(ObjectEntry[] rows) {
            StringBuilder errors = new StringBuilder();
            int index;
            int invalidCount = 0;
            for (index = 0; index < rows.Length; index++) {
                if (!string.IsNullOrEmpty(rows[index].Tag)) {
                    errors.AppendLine(rows[index].Tag);
                    invalidCount++;
                }
            }
            if (invalidCount > 0) {
                ShowErrorsDialog(invalidCount, errors);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Creates the favorites toolbar (add, rename, delete) and the expression toolbar (browse,
        /// clear). It also builds the tabbed popup with three galleries and loads the saved
        /// favorites into favoriteExpressions.
        /// </summary>
        void BuildControls() {
            gclass113_0 = new StyledToolbar();
            pnlMain.Controls.Add(gclass113_0);
            addCommand = new NCommand();
            addCommand.Properties.TooltipHeading = false;
            addCommand.Properties.Text = Localizer2.GetLocalizedString("37");
            addCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", addCommand.Properties.Text) + Localizer2.GetLocalizedString("96");
            addCommand.Properties.ImageInfo.Image = Properties.Resources._16_addShape;
            addCommand.Click += new CommandEventHandler(addCommand_Click);
            gclass113_0.Commands.Add(addCommand);

            functionCommand = new NCommand();
            functionCommand.Properties.TooltipHeading = false;
            functionCommand.Properties.Text = Localizer2.GetLocalizedString("111");
            functionCommand.Properties.ImageInfo.Image = Properties.Resources.renameProject16;
            functionCommand.Click += new CommandEventHandler(functionCommand_Click);
            functionCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", functionCommand.Properties.Text) + Localizer2.GetLocalizedString("2098");
            gclass113_0.Commands.Add(functionCommand);

            deleteCommand = new NCommand();
            deleteCommand.Properties.TooltipHeading = false;
            deleteCommand.Properties.Text = Localizer2.GetLocalizedString("35");
            deleteCommand.Properties.ImageInfo.Image = Properties.Resources._16_deleteShape;
            deleteCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", deleteCommand.Properties.Text) + Localizer2.GetLocalizedString("6376");
            deleteCommand.Click += new CommandEventHandler(deleteCommand_Click);
            gclass113_0.Commands.Add(deleteCommand);

            // Places the favorites toolbar relative to lstFavorites.
            LayoutHelpers.AlignAboveRight(gclass113_0, lstFavorites);

            gclass113_1 = new StyledToolbar();
            pnlMain.Controls.Add(gclass113_1);
            browseCommand = new NCommand();
            browseCommand.Properties.TooltipHeading = false;
            browseCommand.Properties.Text = Localizer2.GetLocalizedString("1971");
            browseCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", browseCommand.Properties.Text) + Localizer2.GetLocalizedString("8076");
            browseCommand.Properties.Style = CommandStyle.Text;
            browseCommand.Click += new CommandEventHandler(browseCommand_Click);
            gclass113_1.Commands.Add(browseCommand);

            clearCommand = new NCommand();
            clearCommand.Properties.TooltipHeading = false;
            clearCommand.Properties.Text = Localizer2.GetLocalizedString("243");
            clearCommand.Properties.Style = CommandStyle.Text;
            clearCommand.Click += new CommandEventHandler(clearCommand_Click);
            clearCommand.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", clearCommand.Properties.Text) + Localizer2.GetLocalizedString("2767");
            gclass113_1.Commands.Add(clearCommand);

            favoritesPopup = new MyPopup();
            // control4_0 is the only control added to favoritesPopup, which OnPopupDisplayed
            // relies on when it reads Controls[0].
            control4_0 = new Control4();
            favoritesPopup.Size = AppHelpers.ScaleDimensions(288, 458);
            favoritesPopup.BackColor = NUIManager.Palette.Control;
            favoritesPopup.HideTitleBar();

            favoritesPopup.Controls.Add(control4_0);
            control4_0.Dock = DockStyle.Fill;

            attributeTab = new NTabPage();
            attributeTab.Text = Localizer2.GetLocalizedString("108");
            control4_0.TabPages.Add(attributeTab);
            attributeSource = CreateGallery();
            attributeTab.Controls.Add(attributeSource);

            functionTab = new NTabPage();
            functionTab.Text = Localizer2.GetLocalizedString("1070");
            control4_0.TabPages.Add(functionTab);
            galleryTabTwo = CreateGallery();
            // Items in the second tab's gallery are 3 pixels taller than the default from
            // CreateGallery.
            galleryTabTwo.ItemSize = new Nevron.GraphicsCore.NSize(galleryTabTwo.ItemSize.Width, galleryTabTwo.ItemSize.Height + 3);
            functionTab.Controls.Add(galleryTabTwo);
            // Runs only after both attributeSource and galleryTabTwo exist.
            FillAttributeGallery(null);
            
            tabValues = new NTabPage();
            tabValues.Text = Localizer2.GetLocalizedString("4043");
            control4_0.TabPages.Add(tabValues);
            galleryPanel = CreateGallery();
            tabValues.Controls.Add(galleryPanel);
            FillOperatorPanel(null);

            control4_0.SelectedTabChanged += new EventHandler(tabControl_SelectedTabChanged);

            // The separator is placed inside lstFavorites 88 pixels from the top and starts
            // hidden.
            gcontrol12_0 = new SeparatorLine();
            gcontrol12_0.LineStyle = System.Drawing.Drawing2D.DashStyle.Solid;
            gcontrol12_0.Direction = ToggleState.Value0;
            lstFavorites.Controls.Add(gcontrol12_0);
            gcontrol12_0.Location = new Point(0, 88);
            gcontrol12_0.Width = lstFavorites.Width;
            gcontrol12_0.BringToFront();// bring it to the front
            gcontrol12_0.Visible = false;
            favoriteExpressions = new List<TExpressionFavorite>();
            FavoriteExpression.LoadFavorites(favoriteExpressions);
        }

        /// <summary>
        /// Moves focus to a tab's content when the tab holds exactly one control. Errors are
        /// written to the console and not shown.
        /// </summary>
        void tabControl_SelectedTabChanged(object sender, EventArgs e) {
            try {
                if (sender is NTabControl tabControl) {
                    var selectedTabPage = tabControl.SelectedTab;
                    if (selectedTabPage != null && selectedTabPage.Controls.Count == 1) {
                        selectedTabPage.Controls[0].Focus();
                    }
                }
            } catch (Exception ee) {
                Console.Write(ee.ToString());
            }
        }

        /// <summary>
        /// Every gallery shares these settings: full fill, a fixed 268 width with scaled item
        /// height, vertical layout, no selection, and one click handler.
        /// </summary>
        private SeparatedGalleryPanel CreateGallery() {
            SeparatedGalleryPanel gallery = new SeparatedGalleryPanel();
            gallery.Dock = DockStyle.Fill;
            gallery.ItemSize = new Nevron.GraphicsCore.NSize(268, AppHelpers.ScaleVertical(22));
            gallery.ItemLayout = GalleryPanelLayout.Vertical;
            gallery.ShowFocusRect = false;
            gallery.SelectionMode = GalleryPanelSelectionMode.NoSelection;
            gallery.ShadowInfo.Draw = false;
            gallery.FillInfo.FillStyle = FillStyle.Solid;
            gallery.FillInfo.Color = AppContext.MainForm.color_3;
            gallery.ItemClick += new NGalleryItemEventHandler(OnGalleryItemClick);
            return gallery;
        }

        /// <summary>
        /// Opens the save popup only when both an attribute and an expression are set. The returned
        /// name is not used here.
        /// </summary>
        void addCommand_Click(object sender, CommandEventArgs e) {
            try {
                if (string.IsNullOrEmpty(cmbAttribute.Text)) {
                    return;
                }
                if (string.IsNullOrEmpty(txtExpression.Text)) {
                    return;
                }
                ShowExpressionPopup(false);
            }
            catch (Exception ex) {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        /// <summary>
        /// A saved favorite whose name exactly matches an existing list item replaces that item's
        /// tag and selects it. Otherwise it is appended, selected and added to favoriteExpressions.
        /// </summary>
        void OnFavoriteAdded(object sender, EventArgs e) {
            FavoriteSavedEventArgs eventArgs = e as FavoriteSavedEventArgs;

            if (eventArgs != null && eventArgs.Favorite != null) {
                //1. search for duplicated name, simply overwrite the existing name
                for (int i = 0; i < lstFavorites.Items.Count; i++) {
                    if (lstFavorites.Items[i].Tag is TExpressionFavorite && lstFavorites.Items[i].Text == eventArgs.Favorite.Name) {
                        lstFavorites.Items[i].Tag = eventArgs.Favorite;
                        lstFavorites.SelectedIndex = i;
                        return;
                    }
                }
                //2. name does not exist, add a new one
                NListBoxItem nListBoxItem = new NListBoxItem();
                nListBoxItem.Text = eventArgs.Favorite.Name;
                nListBoxItem.Tag = eventArgs.Favorite;
                lstFavorites.Items.Add(nListBoxItem);
                lstFavorites.SelectedIndex = lstFavorites.Items.Count - 1;
                favoriteExpressions.Add(eventArgs.Favorite);
            }
        }

        //create a new naming popupmenu
        string ShowExpressionPopup(bool forRename) {
            // Returns null without showing anything when the popup cannot be activated.
            if (!MyPopup.CanActivate()) {
                return null;
            }
            TExpressionFavorite selectedFavorite = null;
            if (lstFavorites.SelectedIndex >= 0) {
                object tag = lstFavorites.Items[lstFavorites.SelectedIndex].Tag;

                // The selected favorite, if any, is passed to the popup so it opens with that
                // favorite.
                if (tag != null && tag is TExpressionFavorite) {
                    selectedFavorite = (TExpressionFavorite)tag;
                }
            }
            string attributeName = FormSelect.GetSelectedAttributeName(cmbAttribute);
            NPopup popupMenu = mainForm.CreatePopup(this);
            FavoriteExpression favoriteExpression = new FavoriteExpression(attributeName, txtExpression.Text, tgis_LayerVector_0, forRename);
            favoriteExpression.ShowFavorite(popupMenu, selectedFavorite);
            // Only the save popup reports newly saved favorites, through OnFavoriteAdded.
            if (!forRename) {
                favoriteExpression.AddSaved(OnFavoriteAdded);
            }

            // The toolbar's Tag holds the popup while it is shown and is cleared afterwards.
            gclass113_0.Tag = popupMenu;
            int x;
            if (forRename) {
                // The popup opens under the button that was pressed, 2 pixels above the toolbar's
                // offset.
                x = functionCommand.VisualState.Bounds.Left;
            } else {
                x = addCommand.VisualState.Bounds.Left;
            }
            popupMenu.PlacementTarget = gclass113_0;
            popupMenu.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(x, -2);
            popupMenu.HostedControl = favoriteExpression;
            popupMenu.Size = new Nevron.GraphicsCore.NSize(favoriteExpression.Size.Width, favoriteExpression.Size.Height);
            popupMenu.AcceptKey = Keys.None;
            popupMenu.Display();

            MyPopup.lastClickTime = DateTime.Now;
            // The name is read before the control is disposed, then the popup and control are
            // released.
            string selectedName = favoriteExpression.SelectedName;
            favoriteExpression.Dispose();
            favoriteExpression = null;
            popupMenu.Dispose();
            popupMenu = null;
            gclass113_0.Tag = null;
            lastEscapeTime = DateTime.Now;
            return selectedName;
        }
        /// <summary>
        /// Renames the selected favorite to the name chosen in the popup. With no selection, the
        /// button is disabled instead.
        /// </summary>
        void functionCommand_Click(object sender, CommandEventArgs e) {
            try {
                if (lstFavorites.SelectedIndex < 0) {
                    functionCommand.Enabled = false;
                    return;
                }
                string oldName = lstFavorites.Items[lstFavorites.SelectedIndex].Text;
                string newName = ShowExpressionPopup(true);
                if (newName != null) {
                    // A name equal to the old one after trimming and ignoring case, or one that is
                    // empty after trimming, leaves everything unchanged.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(newName, oldName)) {
                        return;
                    }
                    newName = newName.Trim();
                    if (string.IsNullOrEmpty(newName)) {
                        return;
                    }
                    // The list item and its tagged favorite are updated only if the stored
                    // favorite was renamed.
                    if (FavoriteExpression.RenameFavorite(oldName, newName)) {
                        lstFavorites.Items[lstFavorites.SelectedIndex].Text = newName;
                        ((TExpressionFavorite)lstFavorites.Items[lstFavorites.SelectedIndex].Tag).Name = newName;
                        lstFavorites.Refresh();
                    }
                }
            }
            catch (Exception ex) {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        /// <summary>
        /// Deletes the selected favorite after the user confirms. With no selection, the button is
        /// disabled instead.
        /// </summary>
        void deleteCommand_Click(object sender, CommandEventArgs e) {
            try {
                if (lstFavorites.SelectedIndex < 0) {
                    deleteCommand.Enabled = false;
                    return;
                }
                int selectedIndex = lstFavorites.SelectedIndex;
                string favoriteName = lstFavorites.Items[selectedIndex].Text;
                if (FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1303"), favoriteName), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes) {
                    return;
                }
                // The list and favoriteExpressions are changed only if the stored favorite was
                // deleted. Only the first same-named entry is removed from favoriteExpressions.
                if (FavoriteExpression.DeleteFavorite(favoriteName)) {
                    //also remove from favoriteExpressions
                    for (int i = 0; i < favoriteExpressions.Count; i++) {
                        if (favoriteExpressions[i].Name == favoriteName) {
                            favoriteExpressions.RemoveAt(i);
                            break;
                        }
                    }
                    lstFavorites.Items.RemoveAt(selectedIndex);
                }
            }
            catch (Exception ex) {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        /// <summary>
        /// Shows the tabbed favorites popup under the expression toolbar. The popup size adds the
        /// shadow offset to the hosted control's size.
        /// </summary>
        void browseCommand_Click(object sender, CommandEventArgs e) {
            try {
                if (!MyPopup.CanActivate()) {
                    return;
                }
                HideSuggestion();
                NPopup popupMenu = AppContext.MainForm.CreatePopup(this);
                popupMenu.PlacementTarget = gclass113_1;
                popupMenu.PlacementInfo.Offset = new Nevron.GraphicsCore.NPoint(2, -2);
                popupMenu.HostedControl = favoritesPopup;
                popupMenu.Rounding = Nevron.UI.PopupRounding.None;
                popupMenu.Size = new Nevron.GraphicsCore.NSize(favoritesPopup.Size.Width + popupMenu.ShadowOffset.X, favoritesPopup.Size.Height + popupMenu.ShadowOffset.Y);
                favoritesPopup.Tag = popupMenu;
                gclass113_1.Tag = popupMenu;
                // Focus moves to the current tab's content once the popup is shown.
                popupMenu.Displayed += new EventHandler(OnPopupDisplayed);
                popupMenu.Display();
                MyPopup.lastClickTime = DateTime.Now;
                // Only the NPopup wrapper is disposed; favoritesPopup is kept and reused on the
                // next open.
                popupMenu.Dispose();
                popupMenu = null;
                gclass113_1.Tag = null;
                lastEscapeTime = DateTime.Now;
            }
            catch (Exception ex) {
                AppHelpers.ShowErrorDialog(ex, null);
            }
        }
        /// <summary>
        /// Passes the tab control hosted in favoritesPopup, so the selected tab's single control
        /// gets focus.
        /// </summary>
        void OnPopupDisplayed(object sender, EventArgs e) {
            tabControl_SelectedTabChanged(favoritesPopup.Controls[0], null);
        }
        /// <summary>
        /// Empties the expression box and restores its 8-pixel indents on both sides before
        /// returning focus to it.
        /// </summary>
        void clearCommand_Click(object sender, CommandEventArgs e) {
            txtExpression.Clear();
            txtExpression.SelectionIndent = 8;
            txtExpression.SelectionRightIndent = 8;
            HideSuggestion();
            txtExpression.Focus();
        }
    }
