/*
 * Builds the pick lists that help a user compose a replacement expression: the attribute, operator
 * and function galleries, and the favorites list of ready-made expressions. Two mode flags,
 * allowEditing and isRestricted, decide what each gallery shows. When both are false, the
 * galleries list layer attributes and the operators and functions for the field type; otherwise
 * they list fixed parameter or keyword names. Clicking a gallery item inserts a snippet into
 * txtExpression and moves the caret inside it, while choosing a favorite replaces the whole text
 * and may switch cmbAttribute to the favorite's attribute or show a warning. ConfirmUnitChanges
 * checks units before applying, and the static helpers carry out the special layer-wide actions.
 */
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.User_Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Web;
using System.Windows.Forms;
using TatukGIS.NDK;

public partial class FormReplace : HelpAwareForm
{
    #region Methods
    /// <summary>
    /// Load attributes from layer into combo attributes
    /// </summary>
    private void FillExpressionGallery()
    {
        // If the layer, the gallery or the attribute list is missing, the method returns before
        // clearing, so the gallery keeps its previous items.
        if (tgis_LayerVector_0 == null || attributeSource == null || attributeItems == null)
            return;
        attributeSource.Items.Clear();
        // Three modes follow: layer attributes when neither flag is set, engine parameter names
        // when allowEditing is set, and keywords plus object IDs when only isRestricted is set.
        bool showAttributes = allowEditing == false && isRestricted == false;

        if (showAttributes == true)
        {
            for (int i = 0; i < attributeItems.Count; i++)
            {
                ColumnInfo2 item = attributeItems[i];
                // The label carries bold markup and the field name in braces. For example, caption
                // "Invert" and name "INV" give "<b>Invert</b> {INV}". The Tag keeps the plain
                // name, which OnGalleryItemClick later wraps in braces.
                string label = $"<b>{item.caption}</b>";
                if (label != item.name)
                    label += $" {{{item.name}}}";
                NGalleryItem attributeItem = new NGalleryItem();
                attributeItem.Label.Text = label;
                attributeItem.Label.Tag = item.name;
                attributeSource.Items.Add(attributeItem);
            }
            // Layers of shape type 16 get an extra length pseudo-field. The return means the area
            // check below is never reached for them.
            if (tgis_LayerVector_0.DefaultShapeType == (TGIS_ShapeType)16)
            {
                NGalleryItem lengthItem = new NGalleryItem();
                lengthItem.Label.Text = $"<b>{GisLengthField}</b> [{GisLengthField}]";
                lengthItem.Label.Tag = GisLengthField;
                attributeSource.Items.Add(lengthItem);
                return;
            }
            // Layers of shape type 32 get an extra area pseudo-field, tagged with AreaFieldName so
            // a click inserts it like any other attribute.
            if (tgis_LayerVector_0.DefaultShapeType == (TGIS_ShapeType)32)
            {
                NGalleryItem areaItem = new NGalleryItem();
                areaItem.Label.Text = $"<b>{AreaFieldName}</b> [{AreaFieldName}]";
                areaItem.Label.Tag = AreaFieldName;
                attributeSource.Items.Add(areaItem);
            }
        }
        else if (allowEditing == true)
        {
            string[] parameterNames;
            double swmmVersion;
            // The version number comes from the loaded model when one exists, and otherwise from a
            // fixed default version.
            if (mainForm.gclass1_0 != null)
                swmmVersion = SwmmVersions.GetNumber(mainForm.gclass1_0.tswmm_0);
            else
                swmmVersion = SwmmVersions.GetNumber(SwmmVersions.SwmmVersion.SWMM5_2_4);
            // Version thresholds choose the parameter set: above 51007 gives eleven names, above
            // 51006 gives six, and anything else gives three. For example, 51006 falls through
            // both tests and gets the three-name list.
            parameterNames = swmmVersion > 51007 ? new string[11]
            {
                "Hgw",
                "Hsw",
                "Hcb",
                "Hgs",
                "THETA",
                "KS",
                "K",
                "PHI",
                "FI",
                "FU",
                "A"
            } : (swmmVersion > 51006 ? new string[6] { "Hgw", "Hsw", "Hcb", "Hgs", "MC", "Ksat" } : new string[3] { "Hgw", "Hsw", "Href" });
            for (int j = 0; j < parameterNames.Length; j++)
            {
                NGalleryItem parameterItem = new NGalleryItem();
                parameterItem.Label.Text = $"<b>{parameterNames[j]}</b>";
                parameterItem.Label.Tag = parameterNames[j];
                attributeSource.Items.Add(parameterItem);
            }
        }
        else
        {
            // The fixed keywords come first, then the ID of each object in project list 26, then
            // the same IDs prefixed with "R_". For example, IDs P1 and P2 append "P1", "P2",
            // "R_P1", "R_P2".
            string[] keywords = new string[7] { "R = ", "C = ", "FLOW", "DEPTH", "HRT", "DT", "AREA" };
            List<string> list = new List<string>();
            list.AddRange(keywords);
            foreach (TObject value in mainForm.GetProject().Lists[26].Values)
                list.Add(value.ID);
            foreach (TObject entry in mainForm.GetProject().Lists[26].Values)
                list.Add("R_" + entry.ID);
            keywords = list.ToArray();
            for (int k = 0; k < keywords.Length; k++)
            {
                NGalleryItem keywordItem = new NGalleryItem();
                keywordItem.Label.Text = $"<b>{keywords[k]}</b>";
                keywordItem.Label.Tag = keywords[k];
                attributeSource.Items.Add(keywordItem);
            }
            // In restricted mode, OnGalleryItemClick treats items at or before this index (the "R
            // = " and "C = " entries) as replacements for the whole expression rather than
            // inserted snippets.
            attributeSource.SeparatorIndex = 1;
        }
    }
    /// <summary>
    /// Load the operators supported by the selected attribute's field type
    /// </summary>
    /// <param name="fieldInfo"></param>
    private void FillAttributeGallery(TGIS_FieldInfo fieldInfo)
    {
        // Rebuilding is skipped when the gallery's Tag already holds field info of the same field
        // type.
        if (galleryTabTwo.Tag is TGIS_FieldInfo currentInfo && fieldInfo.FieldType == currentInfo.FieldType)
            return;

        FunctionDescriptor[] operators;
        // In editing or restricted mode, the full operator set is used whatever the field type.
        // Field type 0, which FillOperatorPanel serves with string functions, gets the smaller
        // set.
        if (allowEditing || isRestricted)
        {
            operators = GetOperators();
        }
        else if (fieldInfo != null && fieldInfo.FieldType == 0)
        {
            operators = GetSmallOperators();
        }
        else
        {
            operators = GetOperators();
        }

        galleryTabTwo.Items.Clear();
        for (int i = 0; i < operators.Length; i++)
        {
            NGalleryItem operatorItem = new NGalleryItem();
            // The caption is HTML-encoded because the label renders markup, so operators
            // containing "<" or "&" show as text. The Tag keeps the raw caption, which is what
            // gets inserted.
            operatorItem.Label.Text = $"<font size = '11'>{HttpUtility.HtmlEncode(operators[i].Caption)}</font>";
            operatorItem.Label.Tag = operators[i].Caption;
            operatorItem.Label.Style.FontInfo = new Nevron.UI.NThemeFontInfo(this.Font.Name, this.Font.Size, 0);
            operatorItem.Label.TooltipText = $"{ operators[i].Name}<br/>{ operators[i].Description}";
            galleryTabTwo.Items.Add(operatorItem);
        }
        if (!allowEditing && !isRestricted)
        {
            // The separator falls after the last plain operator, and the comparison operators are
            // appended behind it.
            galleryTabTwo.SeparatorIndex = galleryTabTwo.Items.Count - 1;
            operators = GetComparisonOperators();
            for (int i = 0; i < operators.Length; i++)
            {
                NGalleryItem comparisonItem = new NGalleryItem();
                comparisonItem.Label.Text = $"<font size = '11'>{HttpUtility.HtmlEncode(operators[i].Caption)}</font>";
                comparisonItem.Label.Tag = operators[i].Caption;
                comparisonItem.Label.Style.FontInfo = new Nevron.UI.NThemeFontInfo(this.Font.Name, this.Font.Size, 0);
                comparisonItem.Label.TooltipText = $"{operators[i].Name}<br/>{operators[i].Description}";
                galleryTabTwo.Items.Add(comparisonItem);
            }
        }
        else
        {
            // A SeparatorIndex of -1 removes the separator when no comparison group is shown.
            galleryTabTwo.SeparatorIndex = -1;
        }
    }

    /// <summary>
    /// Load the functions available for the selected attribute's field type into the function gallery
    /// </summary>
    /// <param name="fieldInfo"></param>
    private void FillOperatorPanel(TGIS_FieldInfo fieldInfo)
    {
        // Rebuilding is skipped when galleryPanel.Tag, set at the end of this method, already
        // holds field info of the same type. A null fieldInfo always rebuilds.
        if (this.galleryPanel.Tag is TGIS_FieldInfo currentInfo
            && fieldInfo != null
            && fieldInfo.FieldType == currentInfo.FieldType)
            return;

        FunctionDescriptor[] functions;
        int skippedIndex;
        // Each branch also sets isAggregateMode, and it sets skippedIndex to the position in the
        // descriptor array that is omitted when ignoreSelection is true.
        if (allowEditing || isRestricted)
        {
            functions = GetLimitedFunctions();
            isAggregateMode = true;
            skippedIndex = ThirdSpareCode;
        }
        else if (fieldInfo != null && fieldInfo.FieldType == 0)
        {
            functions = GetStringFunctions();
            isAggregateMode = false;
            skippedIndex = 4;
        }
        else
        {
            functions = GetMathFunctions();
            isAggregateMode = true;
            skippedIndex = ThirdSpareCode;
        }
        List<string> list = new List<string>();
        for (int i = 0; i < functions.Length; i++)
        {
            // skippedIndex and EscapeKeyCode are positions in the unsorted functions array, so the
            // filtering has to happen before the sort below.
            if (ignoreSelection == true && (i == skippedIndex || i == EscapeKeyCode))
                continue;

            // In editing or restricted mode the list stops at FunctionTableSize entries of the
            // descriptor array.
            if (i == FunctionTableSize && (allowEditing || isRestricted))
                break;

            list.Add(functions[i].UpperName);
        }
        // Names are sorted alphabetically, so the tooltip below is recovered by searching the
        // descriptors for the first entry with a matching UpperName.
        list.Sort();
        galleryPanel.Items.Clear();

        for (int i = 0; i < list.Count; i++)
        {
            string name = list[i];
            NGalleryItem functionItem = new NGalleryItem();
            functionItem.Label.Text = name;
            functionItem.Label.Tag = name;
            functionItem.Label.Style.FontInfo = new NThemeFontInfo(this.Font.Name, this.Font.Size, 0);
            for (int j = 0; j < functions.Length; j++)
            {
                if (!(name == functions[j].UpperName))
                    continue;

                FunctionDescriptor function = functions[j];
                // The tooltip shows the signature from BuildSignature(-1) and the description,
                // separated by a markup line break.
                functionItem.Label.TooltipText = $"{function.BuildSignature(-1)}<br/>{function.Description}";

                break;
            }
            galleryPanel.Items.Add(functionItem);
        }

        galleryPanel.Tag = fieldInfo;
    }

    /// <summary>
    ///  Called when an item is selected from one of the galleries;
    ///  inserts the attribute, operator or function into the expression textbox
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnGalleryItemClick(object sender, NGalleryItemEventArgs e)
    {
        ((NPopup)favoritesPopup.Tag).Close();

        // insertText is the snippet to insert. caretBack is how many characters the caret moves
        // back from its position after insertion, and it is applied only for function gallery
        // clicks.
        string insertText;
        int caretBack = 0;

        // Normal mode: attributes, operators and functions each get their own snippet form.
        if (allowEditing == false && isRestricted == false)
        {
            if (sender == attributeSource)
            {
                // Attribute references are wrapped in braces, the same form CONDITION uses below
                // for its subject.
                insertText = "{" + e.Item.Label.Tag?.ToString() + "}";
            }
            else if (sender == galleryTabTwo)
            {
                // Operators are padded with spaces on both sides so they don't run into the
                // neighboring operands.
                insertText = $" {e.Item.Label.Tag} ";
            }
            else
            {
                // Clicks from any control other than the three galleries are ignored.
                if (sender != galleryPanel)
                    return;

                // The default snippet is "NAME()", and caretBack 1 leaves the caret between the
                // parentheses.
                insertText = $"{e.Item.Label.Tag}()";
                caretBack = 1;
                TGIS_FieldInfo fieldInfo;
                string attributeName = FormSelect.GetSelectedAttributeName(cmbAttribute);
                fieldInfo = FindFieldInfo(tgis_LayerVector_0, ref attributeName);
                string functionName = (string)e.Item.Label.Tag;
                bool isNumeric = true;

                // For field type 0, some functions get argument templates with the caret right
                // after "(". For example, "LEFT(, 2)" has 9 characters, and moving back 4 places
                // the caret at position 5. SUBSTRING moves back 7 over ", 0, 2)", and REPLACE
                // moves back 8 over ",\"\", \"\")".
                if (fieldInfo != null && fieldInfo.FieldType == 0)
                {
                    isNumeric = false;
                    if (!(functionName == "LEFT") && !(functionName == "RIGHT"))
                    {
                        if (functionName == "SUBSTRING")
                        {
                            insertText = $"{e.Item.Label.Tag}(, 0, 2)";
                            caretBack = 7;
                        }
                        else if (functionName == "REPLACE")
                        {
                            insertText = $"{e.Item.Label.Tag}(,\"\", \"\")";
                            caretBack = 8;
                        }
                    }
                    else
                    {
                        insertText = $"{e.Item.Label.Tag}(, 2)";
                        caretBack = 4;
                    }
                }
                // In the numeric IF template "IF( = , 1, 0)", moving back 10 over " = , 1, 0)"
                // leaves the caret right after "(".
                if (functionName == "IF")
                {
                    insertText = isNumeric ? $"{e.Item.Label.Tag}( = , 1, 0)" : $"{e.Item.Label.Tag}( = , \"true\", \"false\")";
                    caretBack = 10;
                }
                else if (functionName == "CONDITION")
                {
                    // The subject is the selected field in braces, or the placeholder {var} when
                    // no field info is found. The template spans several lines using CRLF and a
                    // ten-space indent.
                    string subject = ((!(fieldInfo == null)) ? ("{" + fieldInfo.Name + "}") : "{var}");
                    string firstCase;
                    string secondCase;
                    if (isNumeric)
                    {
                        firstCase = "1     ";
                        secondCase = "2     ";
                    }
                    else
                    {
                        firstCase = "\"test1\"";
                        secondCase = "\"test2\"";
                    }
                    insertText = $"{e.Item.Label.Tag}({subject}\r\n          ={firstCase}: expr1\r\n          ={secondCase}: expr2\r\n          default: {subject})";
                    // caretBack is computed from the snippet length, so the caret ends 14
                    // characters after the start of the inserted text rather than a fixed distance
                    // from its end.
                    caretBack = insertText.Length - 14;
                }
                else if (functionName == "LLOOKUP")
                {
                    if (isNumeric == true)
                    {
                        // Doubled braces in the interpolated string produce literal "{}" pairs. In
                        // the numeric case, moving back 17 from the end of "LLOOKUP({}, {}, {},
                        // {}, 0)" puts the caret inside the first pair.
                        insertText = $"{e.Item.Label.Tag}({{}}, {{}}, {{}}, {{}}, 0)";
                        caretBack = 17;
                    }
                    else
                    {
                        insertText = $"{e.Item.Label.Tag}({{}}, {{}}, {{}}, {{}}, 0)";
                        caretBack = 14;
                    }
                }
                else if (objectFunction != null && AppHelpers.EqualsIgnoreCaseTrimmed(functionName, objectFunction.Name))
                {
                    // The descriptor's own Name is used in the template. Moving back 12 over "\",
                    // \"Max\", 0)" puts the caret between the first pair of quotes.
                    insertText = string.Format("{0}(\"\", \"Max\", 0)", objectFunction.Name);
                    caretBack = 12;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(functionName, "TSValue"))
                {
                    // The name match ignores case and surrounding spaces. Moving back 20 from the
                    // end puts the caret inside the first empty quotes.
                    insertText = string.Format("{0}(\"\", \"\", DateTime, \"\")", functionName);
                    caretBack = 20;
                }
            }
        }
        else if (sender == galleryPanel)
        {
            // Editing and restricted modes use plain forms with no argument templates.
            insertText = $"{e.Item.Label.Tag}()";
            caretBack = 1;
        }
        else if (sender == galleryTabTwo)
        {
            insertText = $" {e.Item.Label.Tag}";
        }
        else
        {
            insertText = $"{e.Item.Label.Tag}";
            // In restricted mode, items up to the separator replace the whole expression and put
            // the caret at its end. This path returns before InsertSnippet and ColorStatements
            // run.
            if (isRestricted && e.Item.Index <= attributeSource.SeparatorIndex)
            {
                SetExpressionText(insertText);
                txtExpression.SelectionStart = insertText.Length;
                return;
            }
        }

        // After insertion the statements are recolored. The caret moves back only for function
        // gallery clicks, and only when SelectionStart exceeds caretBack, so it can never go below
        // zero.
        FormLayerSection.InsertSnippet(txtExpression, insertText, false, true);
        ColorStatements(txtExpression);
        if (sender == galleryPanel && txtExpression.SelectionStart > caretBack)
        {
            txtExpression.SelectionStart -= caretBack;
            ShowSuggestion(false, false);
        }
    }

    /// <summary>
    ///  load favorites into the favorites list
    /// </summary>
    /// <param name="fieldInfo"></param>
    private void RefreshFavorites(TGIS_FieldInfo fieldInfo)
    {
        // The selected item's text is saved so the same entry can be reselected after the list is
        // rebuilt. num counts the entries placed before the saved favorites.
        string selectedName = null;
        int num = 0;
        try
        {
            if (lstFavorites.SelectedIndex >= 0)
                selectedName = lstFavorites.Items[lstFavorites.SelectedIndex].Text;

            lstFavorites.Items.Clear();
            // With no attribute selected the list stays empty. The finally block still runs and
            // hides gcontrol12_0, because num is zero.
            if (cmbAttribute.SelectedIndex() < 0)
                return;
            lstFavorites.Items.Add(baseTitle);

            // Float and Number fields get the arithmetic templates, and Float fields also get the
            // rounding template. Field type 0 gets the template whose handler builds a REPLACE
            // call.
            if (fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number)
            {
                lstFavorites.Items.Add(addOneFavorite);
                lstFavorites.Items.Add(subtractOneFavorite);
                lstFavorites.Items.Add(multiplyOneFavorite);
                lstFavorites.Items.Add(divideOneFavorite);
                lstFavorites.Items.Add(inverseWeightFavorite);
                lstFavorites.Items.Add(weightFavorite);
                if (fieldInfo.FieldType == TGIS_FieldType.Float)
                    lstFavorites.Items.Add(roundFavorite);
            }
            else if (fieldInfo.FieldType == 0)
            {
                lstFavorites.Items.Add(DefaultTitle);
            }
            // In ignoreSelection mode the built-in entries are discarded. Instead, each fieldList
            // entry that carries an expression is listed, with that expression as its Tag.
            if (ignoreSelection)
            {
                lstFavorites.Items.Clear();
                if (fieldList != null && fieldList.Count > 0)
                {
                    for (int i = 0; i < fieldList.Count; i++)
                    {
                        if (fieldList[i].Expression != null)
                        {
                            TExpressionFavorite expression = fieldList[i].Expression;

                            NListBoxItem nListBoxItem = new NListBoxItem();
                            nListBoxItem.Text = fieldList[i].ToString();
                            nListBoxItem.Tag = expression;
                            lstFavorites.Items.Add(nListBoxItem);
                        }
                    }
                }
            }
            num = lstFavorites.Items.Count;
            if (favoriteExpressions.Count > 0)
            {
                for (int i = 0; i < favoriteExpressions.Count; i++)
                {
                    TExpressionFavorite tExpressionFavorite = favoriteExpressions[i];
                    // A saved favorite is shown if Show All is checked, if it isn't bound to one
                    // attribute, or if its bound attribute is among attributeItems.
                    if (chkShowAll.Checked || !tExpressionFavorite.SelectAttributeOnly || IsListedAttribute(tExpressionFavorite.Attribute))
                    {
                        NListBoxItem nListBoxItem = new NListBoxItem();
                        nListBoxItem.Text = tExpressionFavorite.Name;
                        nListBoxItem.Tag = tExpressionFavorite;
                        lstFavorites.Items.Add(nListBoxItem);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // The separator control is shown only when there are both leading entries and saved
            // favorites. It sits at y = num × ItemHeight, the boundary between the two groups; for
            // example, 5 leading entries of 16 pixels place it at 80.
            gcontrol12_0.Visible = num > 0 && favoriteExpressions.Count > 0;
            gcontrol12_0.Location = new Point(0, num * lstFavorites.ItemHeight);
            if (selectedName != null)
            {
                // The earlier selection is restored by matching text, and the first match wins.
                // Otherwise the first item is selected, which raises the selection-changed
                // handler.
                for (int i = 0; i < lstFavorites.Items.Count; i++)
                {
                    if (lstFavorites.Items[i].Text == selectedName)
                    {
                        lstFavorites.SelectedIndex = i;
                        break;
                    }
                }
            }
            if (lstFavorites.SelectedIndex < 0 && lstFavorites.Items.Count > 0)
                lstFavorites.SelectedIndex = 0;
        }
    }
    /// <summary>
    /// Check if the attribute is one of the attributes listed for the current layer
    /// </summary>
    /// <param name="attributeName">Attribute name</param>
    /// <returns></returns>
    private bool IsListedAttribute(string attributeName)
    {
        // An empty or missing attribute list means no attribute counts as listed.
        if (attributeItems == null || attributeItems.Count == 0)
            return false;

        // Both sides are upper-cased, so the comparison ignores case.
        attributeName = attributeName.ToUpper();

        for (int i = 0; i < attributeItems.Count; i++)
        {
            if (attributeItems[i].name.ToUpper() == attributeName)
                return true;
        }
        return false;
    }
    /// <summary>
    /// Called when the selected item in the favorites list changes
    /// </summary>
    private void lstFavorites_SelectedIndexChanged(object sender, EventArgs e)
    {
        // wasDirty records whether isDirty was already set when the event fired. The attribute
        // sync in the finally block runs only when it was not.
        bool wasDirty = isDirty;
        TExpressionFavorite favorite = null;
        try
        {
            if (lstFavorites.SelectedIndex < 0)
                return;

            bool flag2 = false;
            isDirty = true;
            NListBoxItem nListBoxItem = lstFavorites.Items[lstFavorites.SelectedIndex];
            // A saved favorite replaces the expression with its stored text. Any other entry is a
            // built-in template chosen by matching the item text.
            if (nListBoxItem.Tag is TExpressionFavorite)
            {
                favorite = (TExpressionFavorite)nListBoxItem.Tag;
                SetExpressionText(favorite.Expression);
            }
            else
            {
                string attribute = FormSelect.GetSelectedAttributeName(cmbAttribute);
                if (!string.IsNullOrEmpty(attribute))
                {
                    // flag2 becomes true only when the selected attribute resolves to a Float or
                    // Number field. The name is then wrapped in square brackets for use in the
                    // templates.
                    int fieldIndex = tgis_LayerVector_0.FindField(attribute);
                    if (fieldIndex >= 0)
                    {
                        TGIS_FieldInfo fieldInfo = tgis_LayerVector_0.FieldInfo(fieldIndex);
                        if (fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number)
                        {
                            flag2 = true;
                        }
                    }
                    attribute = $"[{attribute}]";
                }
                if (nListBoxItem.Text == baseTitle)
                {
                    // For numeric fields, "1.0" is inserted and selected in full. Otherwise a
                    // quoted placeholder is inserted, and start 1 with length 12 selects exactly
                    // the 12 characters between the quotes.
                    if (flag2)
                    {
                        SetExpressionText("1.0");
                        txtExpression.SelectAll();
                    }
                    else
                    {
                        SetExpressionText("\"replace text\"");
                        txtExpression.SelectionStart = 1;
                        txtExpression.SelectionLength = 12;
                    }
                }
                else if (nListBoxItem.Text == DefaultTitle)
                {
                    string replaceExpression = $"REPLACE({attribute}, \"\", \"\")";
                    SetExpressionText(replaceExpression);
                    // Moving back 6 from the end of "REPLACE([A], \"\", \"\")" leaves the caret
                    // between the first pair of empty quotes.
                    txtExpression.SelectionStart = replaceExpression.Length - 6;
                }
                else if (nListBoxItem.Text == addOneFavorite)
                {
                    SetExpressionText(attribute + " + 1.0");
                    // The trailing "1.0" (3 characters) is selected so that typing replaces the
                    // constant. The same applies to the next three templates.
                    txtExpression.SelectionStart = txtExpression.Text.Length - 3;
                    txtExpression.SelectionLength = 3;
                }
                else if (nListBoxItem.Text == subtractOneFavorite)
                {
                    SetExpressionText(attribute + " - 1.0");
                    txtExpression.SelectionStart = txtExpression.Text.Length - 3;
                    txtExpression.SelectionLength = 3;
                }
                else if (nListBoxItem.Text == multiplyOneFavorite)
                {
                    SetExpressionText(attribute + " * 1.0");
                    txtExpression.SelectionStart = txtExpression.Text.Length - 3;
                    txtExpression.SelectionLength = 3;
                }
                else if (nListBoxItem.Text == divideOneFavorite)
                {
                    SetExpressionText(attribute + " / 1.0");
                    txtExpression.SelectionStart = txtExpression.Text.Length - 3;
                    txtExpression.SelectionLength = 3;
                }
                else if (nListBoxItem.Text == inverseWeightFavorite)
                {
                    SetExpressionText("1.0 / COUNT()");
                    // The leading "1.0" is selected so the numerator can be typed over.
                    txtExpression.SelectionStart = 0;
                    txtExpression.SelectionLength = 3;
                }
                else if (nListBoxItem.Text == weightFavorite)
                {
                    SetExpressionText("1.0 * WEIGHT(" + attribute + ")");
                    txtExpression.SelectionStart = 0;
                    txtExpression.SelectionLength = 3;
                }
                else if (nListBoxItem.Text == roundFavorite)
                {
                    SetExpressionText("Round(" + attribute + ", 2)");
                    // The caret goes at Length - 2, the "2" in "Round([A], 2)", and that single
                    // digit is selected.
                    txtExpression.SelectionStart = txtExpression.Text.Length - 2;
                    txtExpression.SelectionLength = 1;
                }
            }
            txtExpression.Focus();
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
        finally
        {
            // isDirty is cleared whatever its value was on entry.
            isDirty = false;
            favorite = null;
            // The favorite is looked up again from the current selection. In ignoreSelection mode
            // it stays null, so functionCommand and deleteCommand are disabled.
            if (!ignoreSelection && lstFavorites.SelectedIndex >= 0 && lstFavorites.SelectedIndex < lstFavorites.Items.Count)
            {
                NListBoxItem selectedItem = lstFavorites.Items[lstFavorites.SelectedIndex];
                if (selectedItem.Tag is TExpressionFavorite)
                {
                    favorite = (TExpressionFavorite)selectedItem.Tag;
                }
            }
            functionCommand.Enabled = deleteCommand.Enabled = favorite != null;
            // The attribute combo is synced only for favorites bound to one attribute, and only
            // when the event did not fire while isDirty was already set.
            if (favorite != null && favorite.SelectAttributeOnly && !wasDirty)
            {
                string selectedAttribute = FormSelect.GetSelectedAttributeName(cmbAttribute);

                if (favorite.Attribute != selectedAttribute)
                {
                    bool attributeFound = false;

                    // The combo items are searched for an exact name match. isDirty is held true
                    // only while the selection is changed programmatically.
                    for (int i = 0; i < cmbAttribute.items.method_2(); i++)
                    {
                        if (((ColumnInfo2)cmbAttribute.items.method_10(i).object_0).name == favorite.Attribute)
                        {
                            isDirty = true;
                            cmbAttribute.SelectedIndex(i);
                            cmbAttribute.SetEditable(true);
                            lblWarning2.Visible = true;
                            lblWarning.Visible = false;
                            isDirty = false;
                            attributeFound = true;
                            break;
                        }
                    }

                    // If the bound attribute is not in the combo, a warning is shown instead of
                    // switching.
                    if (!attributeFound)
                    {
                        ShowAttributeWarning(favorite.Attribute);
                    }
                }
                else
                {
                    // The favorite matches the current attribute, so the combo is locked and both
                    // warnings are hidden.
                    cmbAttribute.SetEditable(false);
                    lblWarning.Visible = false;
                    lblWarning2.Visible = false;
                }
            }
        }
    }

    /// <summary>
    /// called when the favorite expression depends on an Attribute which is not the same as the current attribute
    /// </summary>
    /// <param name="attributeName">Expression.Attribute</param>
    private void ShowAttributeWarning(string attributeName)
    {
        // When the layer field is found, its name and units are used. Otherwise the raw attribute
        // name is shown without units.
        TField tField = PCSWMM.LyrProp.TField.FindField(tgis_LayerVector_0, attributeName);
        string fieldName;
        string units;
        if (tField == null)
        {
            fieldName = attributeName;
            units = null;
        }
        else
        {
            fieldName = tField.Name;
            units = tField.Units;
        }
        cmbAttribute.SetEditable(true);
        // The localized format receives the field name as {0}. Units are appended in parentheses
        // only when they are non-empty.
        lblWarning.Text = string.Format(Localizer2.GetLocalizedString("2883"), fieldName);
        if (!string.IsNullOrEmpty(units))
        {
            lblWarning.Text += $" ({units})";
        }
        lblWarning.Visible = true;
        lblWarning2.Visible = false;
    }

    /// <summary>
    /// Asks the user to confirm the unit conversions required by the selected favorite expression
    /// </summary>
    /// <returns></returns>
    private bool ConfirmUnitChanges()
    {
        string format;
        PCSWMM.LyrProp.TField tField;
        // reported is keyed by attribute name without regard to case, so each attribute is
        // reported at most once across the two checks below.
        Dictionary<string, int> reported = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        System.Text.StringBuilder messages = new System.Text.StringBuilder();
        if (lstFavorites.SelectedIndex >= 0 && lstFavorites.SelectedIndex < lstFavorites.Items.Count)
        {
            TExpressionFavorite favorite = lstFavorites.Items[lstFavorites.SelectedIndex].Tag as TExpressionFavorite;
            if (favorite != null)
            {
                string attributeName = FormSelect.GetSelectedAttributeName(cmbAttribute);
                if (favorite.SelectAttributeOnly)
                {
                    // A favorite bound to a different attribute adds the warning text.
                    // ShowAttributeWarning also shows that text on the form.
                    if (favorite.Attribute != attributeName)
                    {
                        ShowAttributeWarning(favorite.Attribute);
                        messages.AppendLine(lblWarning.Text);
                    }
                    else
                    {
                        tField = PCSWMM.LyrProp.TField.FindField(tgis_LayerVector_0, favorite.Attribute);
                        // A unit difference is reported only when the units differ and at least
                        // one is non-empty, so null against "" is not reported. For example, a
                        // favorite saved with "ft" on a field now in "m" adds a message.
                        if (tField != null && tField.Units != favorite.AttrUnits && (!string.IsNullOrEmpty(tField.Units) || !string.IsNullOrEmpty(favorite.AttrUnits)))
                        {
                            format = string.Format(Localizer2.GetLocalizedString("401"), favorite.Attribute, favorite.AttrUnits, tField.Units);
                            reported.Add(favorite.Attribute, 0);
                            messages.AppendLine(format);
                        }
                    }
                }
                // For favorites that record units, each stored attribute and unit pair is checked
                // against the field's current units, skipping attributes already reported.
                if (favorite.UseUnits)
                {
                    foreach (KeyValuePair<string, string> item in favorite.AttrAndUnits)
                    {
                        tField = PCSWMM.LyrProp.TField.FindField(tgis_LayerVector_0, item.Key);
                        if (tField != null && tField.Units != item.Value && (!string.IsNullOrEmpty(tField.Units) || !string.IsNullOrEmpty(item.Value)) && !reported.ContainsKey(item.Key))
                        {
                            reported.Add(item.Key, 0);
                            messages.AppendLine(string.Format(Localizer2.GetLocalizedString("401"), item.Key, item.Value, tField.Units));
                        }
                    }
                }
            }
        }

        // When anything was reported, a Yes/No question is asked, and any answer other than Yes
        // returns false. With nothing to report, the method returns true without asking.
        if (messages.Length > 0) {  
            if (FormMessage.ShowTextWithKindAndIcon(messages.ToString() + "\r\n\r\n" + Localizer2.GetLocalizedString("5295") + AppConstants.QuestionMarkText(), MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
            {
                return false;
            }
            messages.Length = 0;
        }
        return true;
    }

    /// <summary>
    /// Called when the 'Report' button is pressed
    /// </summary>
    private void btnReport_Click(object sender, EventArgs e)
    {
        // When the realtime run manager's method_0 returns true, its help is shown and the grid
        // report is skipped.
        if (mainForm.GetRealtimeRunManager().method_0())
        {
            mainForm.GetRealtimeRunManager().ShowHelp();
            return;
        }
        ShowGridAsText();
        grid.Focus();
    }

    /// <summary>
    /// Called when the 'Back' button is pressed; returns from the results view to the expression editor
    /// </summary>
    private void btnBack_Click(object sender, EventArgs e)
    {
        // The results panel and its buttons are hidden, and the Analyze button is reset to its
        // localized label with an ellipsis, unhighlighted and enabled.
        pnlResults.Visible = false;
        btnReport.Visible = false;
        btnBack.Visible = false;
        pnlMain.Visible = true;
        btnAnalyze.Text = Localizer2.GetLocalizedString("6799") + "...";
        btnAnalyze.SetHighlighted(false);
        btnAnalyze.Enabled = true;
        btnApply.Visible = true;
        pnlMain.Visible = true;
        chkShowAll.Visible = true;

        // Calling the size handler with null arguments reruns the layout for the panel that is now
        // visible.
        FormReplace_SizeChanged(null, null);
        txtExpression.Focus();
    }

    /// <summary>
    /// Called when the 'Special' tools button is pressed
    /// </summary>
    private void btnSpecial_Click(object sender, EventArgs e)
    {
        try
        {
            // The button acts only when the selected field has an expression.
            if (selectedField != null && selectedField.Expression != null)
            {
                // For expression type 0, the field's expression, class261_0 and DataEntryType are
                // cleared. The engine model is refreshed only when one of the two checked engines
                // is active and a model is loaded.
                if (selectedField.Expression.ExprType == 0)
                {
                    selectedField.class261_0 = null;
                    selectedField.Expression = null;
                    selectedField.DataEntryType = 0;
                    if ((mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) && mainForm.gclass1_0 != null)
                    {
                        mainForm.gclass1_0.method_115();
                        mainForm.HydraulicPanel.RefreshProfilePanel();
                    }
                }
                else if (!ValidateSpecialAction(selectedField.Expression.ExprType))
                {
                    // If validation fails, the form stays open and nothing is refreshed.
                    return;
                }
                // After a successful action the form closes, and the main form refreshes its
                // attributes and stable view.
                Close();
                mainForm.RefreshAttributesAsync();
                mainForm.RefreshStableView();
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    internal static bool ValidateSpecialAction(LevelKind kind)
    {
        FormMain formMain = AppContext.MainForm;

        // LevelKind values Option3 and Option4 are handled by UpdateFlowLength. Option1 and
        // Option2 swap RimElev and Depth as source and target. Any other kind returns false.
        if (kind == LevelKind.Option3 || kind == LevelKind.Option4)
        {
            return UpdateFlowLength(kind);
        }
        if (kind != LevelKind.Option1 && kind != LevelKind.Option2)
        {
            return false;
        }

        string sourceField;
        string targetField;

        if (kind == LevelKind.Option1)
        {
            sourceField = "RimElev";
            targetField = "Depth";
        }
        else
        {
            sourceField = "Depth";
            targetField = "RimElev";
        }
        PCSWMM.LyrProp.TField targetInfo = null;
        TField sourceInfo = null;
        TGIS_LayerVector layer = null;
        bool isExpression = false;
        // Object type indexes 1, 3 and 4 are checked, with 2 skipped. A missing layer or field
        // returns false. The loop stops at the first layer whose target field is an expression,
        // leaving layer pointing at it for the dialog title; for example, a match at index 3 stops
        // there, so index 4 is never checked.
        for (int i = 1; i <= 4; i++)
        {
            if (i == 2)
            {
                continue;
            }
            layer = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
            if (layer == null)
            {
                return false;
            }
            LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(layer);

            targetInfo = config.GetFieldFromDictionary(targetField);
            sourceInfo = config.GetFieldFromDictionary(sourceField);

            if (sourceInfo == null || targetInfo == null)
            {
                return false;
            }
            if (targetInfo.IsExpression)
            {
                isExpression = true;
                break;
            }
        }

        // When the target is an expression, a task dialog offers two choices, and only result 0
        // (the first button) continues.
        if (isExpression)
        {
            string resultsText = Localizer2.GetLocalizedString("8758");
            string expressionText = Localizer2.GetLocalizedString("8759");
            string message = Localizer2.GetLocalizedString("8760");
            message = string.Format(message, targetInfo.LongName);
            TaskDialog dialog = new TaskDialog(formMain);
            dialog.AddButtonWithDetail(0, PCSWMM.Properties.Resources.greenCheckMark48, Localizer2.GetLocalizedString("604"), string.Format(resultsText, sourceInfo.LongName, targetInfo.LongName));
            dialog.AddButtonWithDetail(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), string.Format(expressionText, sourceInfo.LongName, targetInfo.LongName));
            dialog.ConfigureDialogWithDetails(null, message, string.Format(Localizer2.GetLocalizedString("6560"), layer.Caption), 0, 0);
            if (dialog.ShowDialog() != 0)
            {
                return false;
            }
        }
        // Both the no-expression path and a confirmed dialog end here, and the result of
        // ApplyRimElevMode is returned.
        return ApplyRimElevMode(kind);
    }

    internal static bool UpdateFlowLength(LevelKind kind)
    {
        TGIS_LayerVector layer = null;
        FormMain formMain = AppContext.MainForm;
        // The first layer must succeed, or the method returns false without touching the runoff
        // layer.
        layer = formMain.GetFirstLayer();

        if (!ApplyWidthLengthMode(layer, kind))
        {
            return false;
        }

        // When runoff settings are enabled, the layer returned by imethod_10 is updated too. Its
        // result is ignored, so the method still returns true.
        if (formMain.GetRunoffSettings().IsEnabled())
        {
            formMain.GetRunoffSettings().imethod_10(out layer);
            ApplyWidthLengthMode(layer, kind);
        }
        // The "Update Flow Length" value under "General" is written with formMain.IsMapReady
        // before returning true.
        AppHelpers.WriteRegistryObject(null, "General", "Update Flow Length", formMain.IsMapReady);
        return true;
    }

    #endregion
}
