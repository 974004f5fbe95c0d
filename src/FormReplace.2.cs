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
        if (tgis_LayerVector_0 == null || attributeSource == null || attributeItems == null)
            return;
        attributeSource.Items.Clear();
        // Normal mode lists layer attributes; editing mode lists model parameter names; restricted
        // mode lists fixed keywords and project IDs.
        bool num = allowEditing == false && isRestricted == false;

        if (num == true)
        {
            for (int i = 0; i < attributeItems.Count; i++)
            {
                ColumnInfo2 item = attributeItems[i];
                // The caption is shown in bold, and the raw name is added in braces only when it
                // differs from the bolded caption text.
                string text = $"<b>{item.caption}</b>";
                if (text != item.name)
                    text += $" {{{item.name}}}";
                NGalleryItem nGalleryItem = new NGalleryItem();
                nGalleryItem.Label.Text = text;
                nGalleryItem.Label.Tag = item.name;
                attributeSource.Items.Add(nGalleryItem);
            }
            // Line layers also offer the computed length attribute and area layers the computed
            // area attribute; the line branch returns early, so a layer never gets both.
            if (tgis_LayerVector_0.DefaultShapeType == (TGIS_ShapeType)16)
            {
                NGalleryItem nGalleryItem2 = new NGalleryItem();
                nGalleryItem2.Label.Text = $"<b>{GisLengthField}</b> [{GisLengthField}]";
                nGalleryItem2.Label.Tag = GisLengthField;
                attributeSource.Items.Add(nGalleryItem2);
                return;
            }
            if (tgis_LayerVector_0.DefaultShapeType == (TGIS_ShapeType)32)
            {
                NGalleryItem nGalleryItem3 = new NGalleryItem();
                nGalleryItem3.Label.Text = $"<b>{AreaFieldName}</b> [{AreaFieldName}]";
                nGalleryItem3.Label.Tag = AreaFieldName;
                attributeSource.Items.Add(nGalleryItem3);
            }
        }
        else if (allowEditing == true)
        {
            string[] array;
            double num2;
            if (mainForm.gclass1_0 != null)
                num2 = SwmmVersions.GetNumber(mainForm.gclass1_0.tswmm_0);
            else
                num2 = SwmmVersions.GetNumber(SwmmVersions.SwmmVersion.SWMM5_2_4);
            // The version value picks which parameter names are offered: above 51007 the longest
            // list, above 51006 a middle list, otherwise three names. With no open model the
            // SWMM5_2_4 value is used.
            array = num2 > 51007 ? new string[11]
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
            } : (num2 > 51006 ? new string[6] { "Hgw", "Hsw", "Hcb", "Hgs", "MC", "Ksat" } : new string[3] { "Hgw", "Hsw", "Href" });
            for (int j = 0; j < array.Length; j++)
            {
                NGalleryItem nGalleryItem4 = new NGalleryItem();
                nGalleryItem4.Label.Text = $"<b>{array[j]}</b>";
                nGalleryItem4.Label.Tag = array[j];
                attributeSource.Items.Add(nGalleryItem4);
            }
        }
        else
        {
            string[] array2 = new string[7] { "R = ", "C = ", "FLOW", "DEPTH", "HRT", "DT", "AREA" };
            List<string> list = new List<string>();
            list.AddRange(array2);
            // Each ID from project list 26 is added twice, once as-is and once with an "R_"
            // prefix, after the seven fixed keywords.
            foreach (TObject value in mainForm.GetProject().Lists[26].Values)
                list.Add(value.ID);
            foreach (TObject value2 in mainForm.GetProject().Lists[26].Values)
                list.Add("R_" + value2.ID);
            array2 = list.ToArray();
            for (int k = 0; k < array2.Length; k++)
            {
                NGalleryItem nGalleryItem5 = new NGalleryItem();
                nGalleryItem5.Label.Text = $"<b>{array2[k]}</b>";
                nGalleryItem5.Label.Tag = array2[k];
                attributeSource.Items.Add(nGalleryItem5);
            }
            // int_0 marks the last index of the whole-expression keywords "R = " and "C = "
            // (indices 0 and 1); OnGalleryItemClick replaces the expression for those.
            attributeSource.SeparatorIndex = 1;
        }
    }
    /// <summary>
    /// Load the operators supported by the selected attribute's field type
    /// </summary>
    /// <param name="fieldInfo"></param>
    private void FillAttributeGallery(TGIS_FieldInfo fieldInfo)
    {
        // Skips the rebuild when the field type matches the one already shown. A null fieldInfo
        // reaches this check and the later branches.
        if (galleryTabTwo.Tag is TGIS_FieldInfo currentInfo && fieldInfo.FieldType == currentInfo.FieldType)
            return;

        FunctionDescriptor[] array;
        if (allowEditing || isRestricted)
        {
            array = GetOperators();
        }
        else if (fieldInfo != null && fieldInfo.FieldType == 0)
        {
            // String fields (field type 0) get a shorter operator set.
            array = GetSmallOperators();
        }
        else
        {
            array = GetOperators();
        }

        galleryTabTwo.Items.Clear();
        for (int i = 0; i < array.Length; i++)
        {
            NGalleryItem nGalleryItem = new NGalleryItem();
            nGalleryItem.Label.Text = $"<font size = '11'>{HttpUtility.HtmlEncode(array[i].Caption)}</font>";
            nGalleryItem.Label.Tag = array[i].Caption;
            nGalleryItem.Label.Style.FontInfo = new Nevron.UI.NThemeFontInfo(this.Font.Name, this.Font.Size, 0);
            nGalleryItem.Label.TooltipText = $"{ array[i].Name}<br/>{ array[i].Description}";
            galleryTabTwo.Items.Add(nGalleryItem);
        }
        if (!allowEditing && !isRestricted)
        {
            // int_0 records the last arithmetic operator index so the comparison operators
            // appended after it stay separate.
            galleryTabTwo.SeparatorIndex = galleryTabTwo.Items.Count - 1;
            array = GetComparisonOperators();
            for (int i = 0; i < array.Length; i++)
            {
                NGalleryItem nGalleryItem2 = new NGalleryItem();
                nGalleryItem2.Label.Text = $"<font size = '11'>{HttpUtility.HtmlEncode(array[i].Caption)}</font>";
                nGalleryItem2.Label.Tag = array[i].Caption;
                nGalleryItem2.Label.Style.FontInfo = new Nevron.UI.NThemeFontInfo(this.Font.Name, this.Font.Size, 0);
                nGalleryItem2.Label.TooltipText = $"{array[i].Name}<br/>{array[i].Description}";
                galleryTabTwo.Items.Add(nGalleryItem2);
            }
        }
        else
        {
            galleryTabTwo.SeparatorIndex = -1;
        }
    }

    /// <summary>
    /// Load the functions available for the selected attribute's field type into the function gallery
    /// </summary>
    /// <param name="fieldInfo"></param>
    private void FillOperatorPanel(TGIS_FieldInfo fieldInfo)
    {
        // Skips the rebuild when the gallery already shows functions for this field type;
        // galleryPanel.Tag is set at the end for this check.
        if (this.galleryPanel.Tag is TGIS_FieldInfo currentInfo
            && fieldInfo != null
            && fieldInfo.FieldType == currentInfo.FieldType)
            return;

        FunctionDescriptor[] array;
        int num;
        if (allowEditing || isRestricted)
        {
            array = GetLimitedFunctions();
            isAggregateMode = true;
            num = ThirdSpareCode;
        }
        else if (fieldInfo != null && fieldInfo.FieldType == 0)
        {
            array = GetStringFunctions();
            isAggregateMode = false;
            num = 4;
        }
        else
        {
            array = GetMathFunctions();
            isAggregateMode = true;
            num = ThirdSpareCode;
        }
        List<string> list = new List<string>();
        for (int i = 0; i < array.Length; i++)
        {
            // When ignoreSelection is set, the entries at index num and EscapeKeyCode are left
            // out; num depends on which table was chosen.
            if (ignoreSelection == true && (i == num || i == EscapeKeyCode))
                continue;

            // In editing or restricted mode only the first FunctionTableSize entries are offered.
            if (i == FunctionTableSize && (allowEditing || isRestricted))
                break;

            list.Add(array[i].UpperName);
        }
        // Names are sorted for display, so each tooltip is found again by matching the upper-case
        // name; with duplicate names the first match wins.
        list.Sort();
        galleryPanel.Items.Clear();

        for (int i = 0; i < list.Count; i++)
        {
            string text = list[i];
            NGalleryItem nGalleryItem = new NGalleryItem();
            nGalleryItem.Label.Text = text;
            nGalleryItem.Label.Tag = text;
            nGalleryItem.Label.Style.FontInfo = new NThemeFontInfo(this.Font.Name, this.Font.Size, 0);
            for (int j = 0; j < array.Length; j++)
            {
                if (!(text == array[j].UpperName))
                    continue;

                FunctionDescriptor class2 = array[j];
                nGalleryItem.Label.TooltipText = $"{class2.BuildSignature(-1)}<br/>{class2.Description}";

                break;
            }
            galleryPanel.Items.Add(nGalleryItem);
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

        string text;
        int num = 0;

        if (allowEditing == false && isRestricted == false)
        {
            if (sender == attributeSource)
            {
                text = "{" + e.Item.Label.Tag?.ToString() + "}";
            }
            else if (sender == galleryTabTwo)
            {
                text = $" {e.Item.Label.Tag} ";
            }
            else
            {
                if (sender != galleryPanel)
                    return;

                text = $"{e.Item.Label.Tag}()";
                num = 1;
                TGIS_FieldInfo fieldInfo;
                string attributeName = FormSelect.GetSelectedAttributeName(cmbAttribute);
                fieldInfo = FindFieldInfo(tgis_LayerVector_0, ref attributeName);
                string text2 = (string)e.Item.Label.Tag;
                bool flag = true;

                if (fieldInfo != null && fieldInfo.FieldType == 0)
                {
                    flag = false;
                    if (!(text2 == "LEFT") && !(text2 == "RIGHT"))
                    {
                        if (text2 == "SUBSTRING")
                        {
                            // SUBSTRING is given a start of 0 and a length of 2; moving back 7
                            // puts the caret just after "(", before ", 0, 2)".
                            text = $"{e.Item.Label.Tag}(, 0, 2)";
                            num = 7;
                        }
                        else if (text2 == "REPLACE")
                        {
                            // Moving back 8 places the caret after "(" and before the empty search
                            // and replace strings.
                            text = $"{e.Item.Label.Tag}(,\"\", \"\")";
                            num = 8;
                        }
                    }
                    else
                    {
                        // LEFT and RIGHT get a default count of 2; moving back 4 places the caret
                        // after "(" and before ", 2)".
                        text = $"{e.Item.Label.Tag}(, 2)";
                        num = 4;
                    }
                }
                if (text2 == "IF")
                {
                    // Numeric fields get 1 and 0 as branch results, while string fields get quoted
                    // "true" and "false" so the result keeps the field's type; moving back 10
                    // lands the caret just after "( ".
                    text = flag ? $"{e.Item.Label.Tag}( = , 1, 0)" : $"{e.Item.Label.Tag}( = , \"true\", \"false\")";
                    num = 10;
                }
                else if (text2 == "CONDITION")
                {
                    // Uses the selected field as the switch subject so the template opens on real
                    // data; "{var}" is only a placeholder when no field matches the selected
                    // attribute.
                    string text3 = ((!(fieldInfo == null)) ? ("{" + fieldInfo.Name + "}") : "{var}");
                    string text4;
                    string text5;
                    if (flag)
                    {
                        text4 = "1     ";
                        text5 = "2     ";
                    }
                    else
                    {
                        text4 = "\"test1\"";
                        text5 = "\"test2\"";
                    }
                    text = $"{e.Item.Label.Tag}({text3}\r\n          ={text4}: expr1\r\n          ={text5}: expr2\r\n          default: {text3})";
                    // The caret is moved back by 14, which is the length of the closing "default:
                    // {var})" text when the name is "var"; for any other field name the caret
                    // lands elsewhere, since only the length of "default: " plus the name and ")"
                    // counts.
                    num = text.Length - 14;
                }
                else if (text2 == "LLOOKUP")
                {
                    if (flag == true)
                    {
                        // Both branches insert the same text and differ only in caret offset: 17
                        // from the end for numeric fields and 14 for string fields.
                        text = $"{e.Item.Label.Tag}({{}}, {{}}, {{}}, {{}}, 0)";
                        num = 17;
                    }
                    else
                    {
                        text = $"{e.Item.Label.Tag}({{}}, {{}}, {{}}, {{}}, 0)";
                        num = 14;
                    }
                }
                else if (objectFunction != null && AppHelpers.EqualsIgnoreCaseTrimmed(text2, objectFunction.Name))
                {
                    // The object function template is given an empty first argument, "Max" and 0;
                    // moving back 12 puts the caret inside the first quotes.
                    text = string.Format("{0}(\"\", \"Max\", 0)", objectFunction.Name);
                    num = 12;
                }
                else if (AppHelpers.EqualsIgnoreCaseTrimmed(text2, "TSValue"))
                {
                    // Moving back 20 puts the caret inside the first empty quotes of the TSValue
                    // template.
                    text = string.Format("{0}(\"\", \"\", DateTime, \"\")", text2);
                    num = 20;
                }
            }
        }
        else if (sender == galleryPanel)
        {
            text = $"{e.Item.Label.Tag}()";
            num = 1;
        }
        else if (sender == galleryTabTwo)
        {
            text = $" {e.Item.Label.Tag}";
        }
        else
        {
            text = $"{e.Item.Label.Tag}";
            // In restricted mode the items up to int_0 are replaced as a whole expression rather
            // than inserted at the caret, and the caret is placed at the end.
            if (isRestricted && e.Item.Index <= attributeSource.SeparatorIndex)
            {
                SetExpressionText(text);
                txtExpression.SelectionStart = text.Length;
                return;
            }
        }

        FormLayerSection.InsertSnippet(txtExpression, text, false, true);
        ColorStatements(txtExpression);
        // The caret is moved back only for functions, so it lands inside the inserted parentheses;
        // the SelectionStart check keeps it from going below zero when the insert sits at the
        // start.
        if (sender == galleryPanel && txtExpression.SelectionStart > num)
        {
            txtExpression.SelectionStart -= num;
            ShowSuggestion(false, false);
        }
    }

    /// <summary>
    ///  load favorites into the favorites list
    /// </summary>
    /// <param name="fieldInfo"></param>
    private void RefreshFavorites(TGIS_FieldInfo fieldInfo)
    {
        string text = null;
        int num = 0;
        try
        {
            if (lstFavorites.SelectedIndex >= 0)
                text = lstFavorites.Items[lstFavorites.SelectedIndex].Text;

            lstFavorites.Items.Clear();
            if (cmbAttribute.method_2() < 0)
                return;
            lstFavorites.Items.Add(baseTitle);

            // Numeric fields get arithmetic templates and only Float fields get the rounding
            // template; string fields get the replace template.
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
            // In ignoreSelection mode the built-in templates are thrown away and replaced by the
            // field expressions of fieldList.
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
            // num counts the built-in rows, so the separator control in finally is placed under
            // them, before the saved favourites.
            num = lstFavorites.Items.Count;
            if (favoriteExpressions.Count > 0)
            {
                for (int i = 0; i < favoriteExpressions.Count; i++)
                {
                    TExpressionFavorite tExpressionFavorite = favoriteExpressions[i];
                    // A favourite tied to one attribute is shown only when that attribute is in
                    // this layer's list, unless Show All is checked.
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
            // Runs even on an early return or an error, so the separator and selection always
            // follow the list; the previous selection is restored by text, otherwise the first row
            // is selected.
            gcontrol12_0.Visible = num > 0 && favoriteExpressions.Count > 0;
            gcontrol12_0.Location = new Point(0, num * lstFavorites.ItemHeight);
            if (text != null)
            {
                for (int i = 0; i < lstFavorites.Items.Count; i++)
                {
                    if (lstFavorites.Items[i].Text == text)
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
        if (attributeItems == null || attributeItems.Count == 0)
            return false;

        // Names are compared without regard to case; a null attributeName throws here.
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
        // Keeps the dirty state from before, so an attribute switch made by code does not start
        // another mismatch check.
        bool flag = isDirty;
        TExpressionFavorite tExpressionFavorite = null;
        try
        {
            if (lstFavorites.SelectedIndex < 0)
                return;

            bool flag2 = false;
            // isDirty is held true while the expression is set by code, and reset in finally.
            isDirty = true;
            NListBoxItem nListBoxItem = lstFavorites.Items[lstFavorites.SelectedIndex];
            if (nListBoxItem.Tag is TExpressionFavorite)
            {
                tExpressionFavorite = (TExpressionFavorite)nListBoxItem.Tag;
                SetExpressionText(tExpressionFavorite.Expression);
            }
            else
            {
                string attribute = FormSelect.GetSelectedAttributeName(cmbAttribute);
                if (!string.IsNullOrEmpty(attribute))
                {
                    int num = tgis_LayerVector_0.FindField(attribute);
                    if (num >= 0)
                    {
                        TGIS_FieldInfo fieldInfo = tgis_LayerVector_0.FieldInfo(num);
                        if (fieldInfo.FieldType == TGIS_FieldType.Float || fieldInfo.FieldType == TGIS_FieldType.Number)
                        {
                            flag2 = true;
                        }
                    }
                    attribute = $"[{attribute}]";
                }
                if (nListBoxItem.Text == baseTitle)
                {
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
                    // Moving back 6 places the caret inside the first empty quotes of ", \"\",
                    // \"\")".
                    txtExpression.SelectionStart = replaceExpression.Length - 6;
                }
                else if (nListBoxItem.Text == addOneFavorite)
                {
                    SetExpressionText(attribute + " + 1.0");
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
                    // Selects the digit count 2 in ", 2)" so it can be typed over.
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
            isDirty = false;
            tExpressionFavorite = null;
            if (!ignoreSelection && lstFavorites.SelectedIndex >= 0 && lstFavorites.SelectedIndex < lstFavorites.Items.Count)
            {
                NListBoxItem nListBoxItem2 = lstFavorites.Items[lstFavorites.SelectedIndex];
                if (nListBoxItem2.Tag is TExpressionFavorite)
                {
                    tExpressionFavorite = (TExpressionFavorite)nListBoxItem2.Tag;
                }
            }
            functionCommand.Enabled = deleteCommand.Enabled = tExpressionFavorite != null;
            // When a favourite is tied to another attribute, the combo is switched to that
            // attribute if the layer has it; otherwise a warning names it.
            if (tExpressionFavorite != null && tExpressionFavorite.SelectAttributeOnly && !flag)
            {
                string selectedAttribute = FormSelect.GetSelectedAttributeName(cmbAttribute);

                if (tExpressionFavorite.Attribute != selectedAttribute)
                {
                    bool flag3 = false;

                    for (int i = 0; i < cmbAttribute.class232_0.method_2(); i++)
                    {
                        if (((ColumnInfo2)cmbAttribute.class232_0.method_10(i).object_0).name == tExpressionFavorite.Attribute)
                        {
                            isDirty = true;
                            cmbAttribute.method_3(i);
                            cmbAttribute.method_15(true);
                            lblWarning2.Visible = true;
                            lblWarning.Visible = false;
                            isDirty = false;
                            flag3 = true;
                            break;
                        }
                    }

                    if (!flag3)
                    {
                        ShowAttributeWarning(tExpressionFavorite.Attribute);
                    }
                }
                else
                {
                    cmbAttribute.method_15(false);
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
        TField tField = PCSWMM.LyrProp.TField.smethod_0(tgis_LayerVector_0, attributeName);
        string text;
        string text2;
        if (tField == null)
        {
            text = attributeName;
            text2 = null;
        }
        else
        {
            text = tField.Name;
            text2 = tField.Units;
        }
        cmbAttribute.method_15(true);
        lblWarning.Text = string.Format(Localizer2.GetLocalizedString("2883"), text);
        if (!string.IsNullOrEmpty(text2))
        {
            lblWarning.Text += $" ({text2})";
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
        // Collects attributes already reported, ignoring case, so each mismatch appears once.
        Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
        System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
        if (lstFavorites.SelectedIndex >= 0 && lstFavorites.SelectedIndex < lstFavorites.Items.Count)
        {
            TExpressionFavorite tExpressionFavorite = lstFavorites.Items[lstFavorites.SelectedIndex].Tag as TExpressionFavorite;
            if (tExpressionFavorite != null)
            {
                string attributeName = FormSelect.GetSelectedAttributeName(cmbAttribute);
                if (tExpressionFavorite.SelectAttributeOnly)
                {
                    if (tExpressionFavorite.Attribute != attributeName)
                    {
                        ShowAttributeWarning(tExpressionFavorite.Attribute);
                        stringBuilder.AppendLine(lblWarning.Text);
                    }
                    else
                    {
                        tField = PCSWMM.LyrProp.TField.smethod_0(tgis_LayerVector_0, tExpressionFavorite.Attribute);
                        // A unit mismatch counts only when the units differ and at least one is
                        // not empty, so null and empty compare as equal.
                        if (tField != null && tField.Units != tExpressionFavorite.AttrUnits && (!string.IsNullOrEmpty(tField.Units) || !string.IsNullOrEmpty(tExpressionFavorite.AttrUnits)))
                        {
                            format = string.Format(Localizer2.GetLocalizedString("401"), tExpressionFavorite.Attribute, tExpressionFavorite.AttrUnits, tField.Units);
                            dictionary.Add(tExpressionFavorite.Attribute, 0);
                            stringBuilder.AppendLine(format);
                        }
                    }
                }
                if (tExpressionFavorite.UseUnits)
                {
                    foreach (KeyValuePair<string, string> item in tExpressionFavorite.AttrAndUnits)
                    {
                        tField = PCSWMM.LyrProp.TField.smethod_0(tgis_LayerVector_0, item.Key);
                        if (tField != null && tField.Units != item.Value && (!string.IsNullOrEmpty(tField.Units) || !string.IsNullOrEmpty(item.Value)) && !dictionary.ContainsKey(item.Key))
                        {
                            dictionary.Add(item.Key, 0);
                            stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("401"), item.Key, item.Value, tField.Units));
                        }
                    }
                }
            }
        }

        if (stringBuilder.Length > 0) {  
            if (FormMessage.ShowTextWithKindAndIcon(stringBuilder.ToString() + "\r\n\r\n" + Localizer2.GetLocalizedString("5295") + AppConstants.QuestionMarkText(), MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
            {
                return false;
            }
            // Reports true when nothing differs or the user answers Yes.
            stringBuilder.Length = 0;
        }
        return true;
    }

    /// <summary>
    /// Called when the 'Report' button is pressed
    /// </summary>
    private void btnReport_Click(object sender, EventArgs e)
    {
        // When that mode is active its action runs instead of the text report.
        if (mainForm.method_6().method_0())
        {
            mainForm.method_6().method_40();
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

        // Restores the editor layout after the results panel is hidden.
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
            if (selectedField != null && selectedField.Expression != null)
            {
                // Expression type 0 is turned off by clearing the expression and entry type on the
                // field; when a model engine is loaded it is refreshed. Other types go through
                // ValidateSpecialAction, which may cancel.
                if (selectedField.Expression.ExprType == 0)
                {
                    selectedField.class261_0 = null;
                    selectedField.Expression = null;
                    selectedField.DataEntryType = 0;
                    if ((mainForm.IsSwmmEngine() || mainForm.IsEpanetEngine()) && mainForm.gclass1_0 != null)
                    {
                        mainForm.gclass1_0.method_115();
                        mainForm.HydraulicPanel.method_55();
                    }
                }
                else if (!ValidateSpecialAction(selectedField.Expression.ExprType))
                {
                    return;
                }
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

        // Option3 and Option4 change flow length; Option1 and Option2 swap which of rim elevation
        // and depth is computed; any other kind returns false.
        if (kind == LevelKind.Option3 || kind == LevelKind.Option4)
        {
            return UpdateFlowLength(kind);
        }
        if (kind != LevelKind.Option1 && kind != LevelKind.Option2)
        {
            return false;
        }

        string text;
        string text2;

        if (kind == LevelKind.Option1)
        {
            text = "RimElev";
            text2 = "Depth";
        }
        else
        {
            text = "Depth";
            text2 = "RimElev";
        }
        PCSWMM.LyrProp.TField tField = null;
        TField tField2 = null;
        TGIS_LayerVector tGIS_LayerVector = null;
        bool isExpression = false;
        // Checks object types 1, 3 and 4 while skipping 2; a missing layer or field cancels the
        // whole switch.
        for (int i = 1; i <= 4; i++)
        {
            if (i == 2)
            {
                continue;
            }
            tGIS_LayerVector = (TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
            if (tGIS_LayerVector == null)
            {
                return false;
            }
            LayerFieldConfig config = VectorLayerExtensions.GetOrCreateLayerWrapper(tGIS_LayerVector);

            tField = config.GetFieldFromDictionary(text2);
            tField2 = config.GetFieldFromDictionary(text);

            if (tField2 == null || tField == null)
            {
                return false;
            }
            // Stops at the first layer where the target field is already an expression and asks
            // for confirmation, naming that layer.
            if (tField.IsExpression)
            {
                isExpression = true;
                break;
            }
        }

        if (isExpression)
        {
            string resultsText = Localizer2.GetLocalizedString("8758");
            string expressionText = Localizer2.GetLocalizedString("8759");
            string message = Localizer2.GetLocalizedString("8760");
            message = string.Format(message, tField.LongName);
            TaskDialog dialog = new TaskDialog(formMain);
            dialog.method_8(0, PCSWMM.Properties.Resources.greenCheckMark48, Localizer2.GetLocalizedString("604"), string.Format(resultsText, tField2.LongName, tField.LongName));
            dialog.method_8(1, PCSWMM.Properties.Resources.cancel48, Localizer2.GetLocalizedString("32"), string.Format(expressionText, tField2.LongName, tField.LongName));
            dialog.method_10(null, message, string.Format(Localizer2.GetLocalizedString("6560"), tGIS_LayerVector.Caption), 0, 0);
            // Any choice but the first (keep results) cancels.
            if (dialog.method_11() != 0)
            {
                return false;
            }
        }
        return ApplyRimElevMode(kind);
    }

    internal static bool UpdateFlowLength(LevelKind kind)
    {
        TGIS_LayerVector layer = null;
        FormMain formMain = AppContext.MainForm;
        layer = formMain.GetFirstLayer();

        // The first layer must succeed; the second layer is updated only when it is present, and
        // its result is ignored.
        if (!ApplyWidthLengthMode(layer, kind))
        {
            return false;
        }

        if (formMain.method_11().imethod_0())
        {
            formMain.method_11().imethod_10(out layer);
            ApplyWidthLengthMode(layer, kind);
        }
        AppHelpers.WriteRegistryObject(null, "General", "Update Flow Length", formMain.IsMapReady);
        return true;
    }

    #endregion
}
