/*
 * Holds FormReplace's designer layout and the function descriptors behind its expression help. A
 * FunctionDescriptor is built by a constructor followed by chained AddParameter and
 * AddOptionalParameter calls; the order of those calls is the parameter order everywhere.
 * BuildSignature and BuildHelpHtml then turn the same parameter list into the HTML signature line
 * and the help body. CreateCondition and CreateLookup are ready-made factories for two functions,
 * and FunctionParameter is the record each parameter is stored in.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Text;
using System.Web;
using System.Windows.Forms;

public partial class FormReplace : HelpAwareForm
{
   /// <summary>
   /// Places pnlMain (layer, attribute, favorites and expression) on the left, pnlResults with the
   /// grid on the right, and a row of buttons below. Only Close and Apply get click handlers here,
   /// cmbAttribute reports changes to OnAttributeChanged, and Load runs FormReplace_Load. The layer
   /// and attribute pickers are set up through method calls rather than properties.
   /// </summary>
   private void InitializeComponent()
   {
      this.lblAttribute = new System.Windows.Forms.Label();
      this.btnClose = new Nevron.UI.WinForm.Controls.NButton();
      this.lblChanged = new System.Windows.Forms.Label();
      this.picChanged = new System.Windows.Forms.PictureBox();
      this.btnApply = new HighlightableButton();
      this.lblLayer = new System.Windows.Forms.Label();
      this.chkSelectedOnly = new Nevron.UI.WinForm.Controls.NCheckBox();
      this.pnlMain = new System.Windows.Forms.Panel();
      this.lblWarning2 = new System.Windows.Forms.Label();
      this.lblWarning = new System.Windows.Forms.Label();
      this.txtExpression = new System.Windows.Forms.RichTextBox();
      this.lstFavorites = new ThemedListBox();
      this.lblFavorites = new System.Windows.Forms.Label();
      this.lblExpression = new System.Windows.Forms.Label();
      this.cmbLayers = new LayerGalleryPanel2();
      this.cmbAttribute = new ItemGridControl();
      this.btnReport = new Nevron.UI.WinForm.Controls.NButton();
      this.pnlResults = new System.Windows.Forms.Panel();
      this.grid = new Nevron.UI.WinForm.Controls.NListView();
      this.chkCenterSelection = new Nevron.UI.WinForm.Controls.NCheckBox();
      this.captionLabel = new System.Windows.Forms.Label();
      this.btnAnalyze = new HighlightableButton();
      this.chkShowAll = new Nevron.UI.WinForm.Controls.NCheckBox();
      this.btnBack = new Nevron.UI.WinForm.Controls.NButton();
      this.btnAutoExpr = new Nevron.UI.WinForm.Controls.NButton();
      this.btnSpecial = new Nevron.UI.WinForm.Controls.NButton();
      ((System.ComponentModel.ISupportInitialize)(this.picChanged)).BeginInit();
      this.pnlMain.SuspendLayout();
      this.pnlResults.SuspendLayout();
      this.SuspendLayout();
      // 
      // lblAttribute
      // 
      this.lblAttribute.AutoSize = true;
      this.lblAttribute.Location = new System.Drawing.Point(212, 16);
      this.lblAttribute.Name = "lblAttribute";
      this.lblAttribute.Size = new System.Drawing.Size(69, 13);
      this.lblAttribute.TabIndex = 0;
      this.lblAttribute.Text = "Edit attribute:";
      // 
      // btnClose
      // 
      this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.btnClose.Location = new System.Drawing.Point(1232, 550);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(75, 23);
      this.btnClose.TabIndex = 19;
      this.btnClose.Text = "&Close";
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // lblChanged
      // 
      this.lblChanged.AutoSize = true;
      this.lblChanged.Location = new System.Drawing.Point(473, 36);
      this.lblChanged.Name = "lblChanged";
      this.lblChanged.Size = new System.Drawing.Size(65, 13);
      this.lblChanged.TabIndex = 13;
      this.lblChanged.Text = "place holder";
      // 
      // picChanged
      // 
      this.picChanged.BackgroundImage = global::PCSWMM.Properties.Resources.greenCheckMark48;
      this.picChanged.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.picChanged.Location = new System.Drawing.Point(439, 22);
      this.picChanged.Name = "picChanged";
      this.picChanged.Size = new System.Drawing.Size(32, 32);
      this.picChanged.TabIndex = 12;
      this.picChanged.TabStop = false;
      // 
      // btnApply
      // 
      this.btnApply.Location = new System.Drawing.Point(1070, 550);
      this.btnApply.Name = "btnApply";
      this.btnApply.Size = new System.Drawing.Size(75, 23);
      this.btnApply.TabIndex = 17;
      this.btnApply.Text = "&Apply";
      this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
      // 
      // lblLayer
      // 
      this.lblLayer.AutoSize = true;
      this.lblLayer.Location = new System.Drawing.Point(0, 16);
      this.lblLayer.Name = "lblLayer";
      this.lblLayer.Size = new System.Drawing.Size(36, 13);
      this.lblLayer.TabIndex = 31;
      this.lblLayer.Text = "Layer:";
      // 
      // chkSelectedOnly
      // 
      this.chkSelectedOnly.ButtonProperties.BorderOffset = 2;
      this.chkSelectedOnly.Location = new System.Drawing.Point(3, 60);
      this.chkSelectedOnly.Name = "chkSelectedOnly";
      this.chkSelectedOnly.Size = new System.Drawing.Size(173, 17);
      this.chkSelectedOnly.TabIndex = 2;
      this.chkSelectedOnly.Text = "Selected only";
      // 
      // pnlMain
      // 
      this.pnlMain.Controls.Add(this.lblWarning2);
      this.pnlMain.Controls.Add(this.lblChanged);
      this.pnlMain.Controls.Add(this.lblWarning);
      this.pnlMain.Controls.Add(this.txtExpression);
      this.pnlMain.Controls.Add(this.lstFavorites);
      this.pnlMain.Controls.Add(this.lblFavorites);
      this.pnlMain.Controls.Add(this.picChanged);
      this.pnlMain.Controls.Add(this.lblExpression);
      this.pnlMain.Controls.Add(this.lblLayer);
      this.pnlMain.Controls.Add(this.cmbLayers);
      this.pnlMain.Controls.Add(this.chkSelectedOnly);
      this.pnlMain.Controls.Add(this.lblAttribute);
      this.pnlMain.Controls.Add(this.cmbAttribute);
      this.pnlMain.Location = new System.Drawing.Point(19, 8);
      this.pnlMain.Name = "pnlMain";
      this.pnlMain.Size = new System.Drawing.Size(597, 420);
      this.pnlMain.TabIndex = 1;
      // 
      // lblWarning2
      // 
      this.lblWarning2.AutoSize = true;
      this.lblWarning2.Location = new System.Drawing.Point(212, 83);
      this.lblWarning2.Name = "lblWarning2";
      this.lblWarning2.Size = new System.Drawing.Size(69, 13);
      this.lblWarning2.TabIndex = 33;
      this.lblWarning2.Text = "Edit attribute:";
      // 
      // lblWarning
      // 
      this.lblWarning.AutoSize = true;
      this.lblWarning.Location = new System.Drawing.Point(212, 57);
      this.lblWarning.Name = "lblWarning";
      this.lblWarning.Size = new System.Drawing.Size(69, 13);
      this.lblWarning.TabIndex = 32;
      this.lblWarning.Text = "Edit attribute:";
      // 
      // txtExpression
      // 
      this.txtExpression.Location = new System.Drawing.Point(215, 112);
      this.txtExpression.Name = "txtExpression";
      this.txtExpression.Size = new System.Drawing.Size(375, 301);
      this.txtExpression.TabIndex = 6;
      this.txtExpression.Text = "";
      // 
      // lstFavorites
      // 
      this.lstFavorites.CheckBoxDataMember = "";
      this.lstFavorites.IntegralHeight = false;
      this.lstFavorites.Location = new System.Drawing.Point(3, 112);
      this.lstFavorites.Name = "lstFavorites";
      this.lstFavorites.Size = new System.Drawing.Size(188, 301);
      this.lstFavorites.TabIndex = 5;
      // 
      // lblFavorites
      // 
      this.lblFavorites.AutoSize = true;
      this.lblFavorites.Location = new System.Drawing.Point(0, 96);
      this.lblFavorites.Name = "lblFavorites";
      this.lblFavorites.Size = new System.Drawing.Size(53, 13);
      this.lblFavorites.TabIndex = 4;
      this.lblFavorites.Text = "Favorites:";
      // 
      // lblExpression
      // 
      this.lblExpression.AutoSize = true;
      this.lblExpression.Location = new System.Drawing.Point(212, 96);
      this.lblExpression.Name = "lblExpression";
      this.lblExpression.Size = new System.Drawing.Size(61, 13);
      this.lblExpression.TabIndex = 3;
      this.lblExpression.Text = "Expression:";
      // 
      // cmbLayers
      // 
      this.cmbLayers.IsHighlighted(false);
      this.cmbLayers.HighlightColor(System.Drawing.Color.White);
      this.cmbLayers.Caption(null);
      this.cmbLayers.PopupWidth(188);
      this.cmbLayers.IsActive(true);
      this.cmbLayers.Location = new System.Drawing.Point(3, 33);
      this.cmbLayers.Name = "cmbLayers";
      this.cmbLayers.Size = new System.Drawing.Size(188, 21);
      this.cmbLayers.TabIndex = 1;
      // 
      // cmbAttribute
      // 
      this.cmbAttribute.SetEditable(false);
      this.cmbAttribute.SetListBackColor(System.Drawing.Color.White);
      this.cmbAttribute.SetImageList(null);
      this.cmbAttribute.SetDropDownWidth(218);
      this.cmbAttribute.SetSorted(true);
      this.cmbAttribute.Location = new System.Drawing.Point(215, 33);
      this.cmbAttribute.Name = "cmbAttribute";
      this.cmbAttribute.Size = new System.Drawing.Size(218, 21);
      this.cmbAttribute.TabIndex = 3;
      this.cmbAttribute.SelectedIndexChanged(new System.EventHandler(this.OnAttributeChanged));
      // 
      // btnReport
      // 
      this.btnReport.Location = new System.Drawing.Point(880, 550);
      this.btnReport.Name = "btnReport";
      this.btnReport.Size = new System.Drawing.Size(75, 23);
      this.btnReport.TabIndex = 17;
      this.btnReport.Text = "&Report";
      // 
      // pnlResults
      // 
      this.pnlResults.Controls.Add(this.grid);
      this.pnlResults.Controls.Add(this.chkCenterSelection);
      this.pnlResults.Controls.Add(this.captionLabel);
      this.pnlResults.Location = new System.Drawing.Point(657, 26);
      this.pnlResults.Name = "pnlResults";
      this.pnlResults.Size = new System.Drawing.Size(688, 395);
      this.pnlResults.TabIndex = 1;
      // 
      // grid
      // 
      this.grid.AlternateRowColorBackColor = System.Drawing.Color.Empty;
      this.grid.AlternateRows = true;
      this.grid.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(245)))), ((int)(((byte)(245)))), ((int)(((byte)(245)))));
      this.grid.ForeColor = System.Drawing.Color.Red;
      this.grid.FullRowSelect = true;
      this.grid.GridLines = true;
      this.grid.HeaderHeight = 32;
      this.grid.HideSelection = false;
      this.grid.Location = new System.Drawing.Point(2, 32);
      this.grid.Name = "grid";
      this.grid.Size = new System.Drawing.Size(683, 359);
      this.grid.TabIndex = 4;
      this.grid.UseCompatibleStateImageBehavior = false;
      this.grid.View = System.Windows.Forms.View.Details;
      // 
      // chkCenterSelection
      // 
      this.chkCenterSelection.ButtonProperties.BorderOffset = 2;
      this.chkCenterSelection.Location = new System.Drawing.Point(578, 9);
      this.chkCenterSelection.Name = "chkCenterSelection";
      this.chkCenterSelection.Size = new System.Drawing.Size(107, 17);
      this.chkCenterSelection.TabIndex = 3;
      this.chkCenterSelection.Text = "Center selection";
      // 
      // timeLabel
      // 
      this.captionLabel.AutoSize = true;
      this.captionLabel.Location = new System.Drawing.Point(3, 0);
      this.captionLabel.Name = "lbl";
      this.captionLabel.Size = new System.Drawing.Size(29, 13);
      this.captionLabel.TabIndex = 53;
      this.captionLabel.Text = "label";
      // 
      // btnAnalyze
      // 
      this.btnAnalyze.Location = new System.Drawing.Point(1151, 550);
      this.btnAnalyze.Name = "btnAnalyze";
      this.btnAnalyze.Size = new System.Drawing.Size(75, 23);
      this.btnAnalyze.TabIndex = 18;
      this.btnAnalyze.Text = "Analyze...";
      // 
      // chkShowAll
      // 
      this.chkShowAll.ButtonProperties.BorderOffset = 2;
      this.chkShowAll.Location = new System.Drawing.Point(22, 434);
      this.chkShowAll.Name = "chkShowAll";
      this.chkShowAll.Size = new System.Drawing.Size(173, 17);
      this.chkShowAll.TabIndex = 7;
      this.chkShowAll.Text = "Show all";
      // 
      // btnBack
      // 
      this.btnBack.Location = new System.Drawing.Point(799, 550);
      this.btnBack.Name = "btnBack";
      this.btnBack.Size = new System.Drawing.Size(75, 23);
      this.btnBack.TabIndex = 15;
      this.btnBack.Text = "Back";
      // 
      // btnAutoExpr
      // 
      this.btnAutoExpr.Location = new System.Drawing.Point(567, 550);
      this.btnAutoExpr.Name = "btnAutoExpr";
      this.btnAutoExpr.Size = new System.Drawing.Size(122, 23);
      this.btnAutoExpr.TabIndex = 14;
      this.btnAutoExpr.Text = "Auto-expression...";
      // 
      // btnSpecial
      // 
      this.btnSpecial.Location = new System.Drawing.Point(271, 550);
      this.btnSpecial.Name = "btnSpecial";
      this.btnSpecial.Size = new System.Drawing.Size(122, 23);
      this.btnSpecial.TabIndex = 18;
      this.btnSpecial.Text = "Auto-expression...";
      // 
      // FormReplace
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.btnClose;
      this.ClientSize = new System.Drawing.Size(1357, 670);
      this.Controls.Add(this.btnSpecial);
      this.Controls.Add(this.btnAutoExpr);
      this.Controls.Add(this.btnBack);
      this.Controls.Add(this.chkShowAll);
      this.Controls.Add(this.btnReport);
      this.Controls.Add(this.pnlResults);
      this.Controls.Add(this.btnAnalyze);
      this.Controls.Add(this.pnlMain);
      this.Controls.Add(this.btnApply);
      this.Controls.Add(this.btnClose);
      this.Name = "FormReplace";
      this.Text = "Multi-Attributes Editor";
      this.Load += new System.EventHandler(this.FormReplace_Load);
      ((System.ComponentModel.ISupportInitialize)(this.picChanged)).EndInit();
      this.pnlMain.ResumeLayout(false);
      this.pnlMain.PerformLayout();
      this.pnlResults.ResumeLayout(false);
      this.pnlResults.PerformLayout();
      this.ResumeLayout(false);
   }

   /// <summary>
   /// A static field, so one handler value is shared by every FormReplace instance.
   /// </summary>
   private static class HandlerHolder
   {
      public static EventHandler SharedHandler;
   }
}

/// <summary>
/// The debugger shows the function name in place of the type name.
/// </summary>
[DebuggerDisplay("Name = {Name}")]
internal class FunctionDescriptor
{
   internal string Caption;
   internal string Name;
   /// <summary>
   /// Set only by the first constructor; BuildSignature prints the function name from this field.
   /// </summary>
   internal string UpperName;
   internal string Source;
   internal string Description;
   List<FunctionParameter> _args;
   /// <summary>
   /// Set only by CreateCondition; when true, BuildSignature ignores the parameters.
   /// </summary>
   bool _hide_arg_names;

   /// <summary>
   /// The name is upper-cased once here for signatures, and the parameter list starts empty, ready
   /// for chaining.
   /// </summary>
   internal FunctionDescriptor(string sName, string sDisplayName, string sTip)
   {
      this.Name = sName;
      this.UpperName = sName.ToUpper();
      this.Source = sDisplayName;
      this.Description = sTip;
      this._args = new List<FunctionParameter>();
   }

   /// <summary>
   /// Leaves _args unset, so descriptors made here must not take parameters or build a signature or
   /// help text.
   /// </summary>
   internal FunctionDescriptor(string sName, string sHtml)
   {
      this.Name = sName;
      this.Caption = sHtml;
   }

   /// <summary>
   /// Replaces any earlier description and wraps it in italics; returns this so calls can be
   /// chained.
   /// </summary>
   internal FunctionDescriptor WithDescription(string sHTML)
   {
      this.Description = "<I>" + sHTML + "</I>";
      return this;
   }

   /// <summary>
   /// The Condition help lists four parameters, but its signature is the fixed pattern because
   /// _hide_arg_names is set.
   /// </summary>
   internal static FunctionDescriptor CreateCondition(string sSource)
   {
      // This description is HTML-encoded because the help is rendered as HTML, so any markup
      // characters in it show literally.
      FunctionDescriptor result = new FunctionDescriptor("Condition", sSource, Localizer2.GetLocalizedString("1276"))
                           .AddParameter("Attr", sSource, Localizer2.GetLocalizedString("4914"))
                           .AddParameter("Var(N)", sSource, HttpUtility.HtmlEncode(Localizer2.GetLocalizedString("1333")))
                           .AddParameter("Expression(N)", sSource, Localizer2.GetLocalizedString("2621"))
                           .AddParameter("Default", sSource, Localizer2.GetLocalizedString("5948"));
      // Makes BuildSignature print the fixed Condition pattern instead of the parameter list.
      result._hide_arg_names = true;
      return result;
   }

   /// <summary>
   /// Builds LLookup with four required parameters; with withValueType it is shown as
   /// LLOOKUP(SourceLayer, SourceAttribute, MatchAttribute, SourceMatchAttribute[, ValueType]).
   /// </summary>
   internal static FunctionDescriptor CreateLookup(bool withValueType)
   {
      FunctionDescriptor result = new FunctionDescriptor("LLookup", FormReplace.StringTypeName(), Localizer2.GetLocalizedString("1049"))
                           .AddParameter("SourceLayer", FormReplace.StringTypeName(), Localizer2.GetLocalizedString("1380"))
                           .AddParameter("SourceAttribute", FormReplace.StringTypeName(), Localizer2.GetLocalizedString("7651"))
                           .AddParameter("MatchAttribute", FormReplace.StringTypeName(), Localizer2.GetLocalizedString("1367"))
                           .AddParameter("SourceMatchAttribute", FormReplace.StringTypeName(), Localizer2.GetLocalizedString("4070"));

      // ValueType is added last and optional, so it shows as "[, ValueType]" after the four
      // required parameters.
      if (withValueType)
         result.AddOptionalParameter("ValueType", FormReplace.IntegerTypeName(), Localizer2.GetLocalizedString("620"));

      return result;
   }

   /// <summary>
   /// Adds a required parameter at the end and returns this, so the order of calls is the order
   /// shown in the signature and the help.
   /// </summary>
   internal FunctionDescriptor AddParameter(string sName, string sSource, string sDescription)
   {
      FunctionParameter Arg = new FunctionParameter
                                 {
                                    Name = sName,
                                    Source = sSource,
                                    Description = sDescription,
                                    IsOptional = false
                                 };
      this._args.Add(Arg);

      return this;
   }

   /// <summary>
   /// Same as AddParameter but marks the parameter optional, which brackets it in the signature and
   /// tags it in the help.
   /// </summary>
   internal FunctionDescriptor AddOptionalParameter(string sName, string sSource, string sDescription)
   {
      FunctionParameter Arg = new FunctionParameter
                                 {
                                    Name = sName,
                                    Source = sSource,
                                    Description = sDescription,
                                    IsOptional = true
                                 };
      this._args.Add(Arg);

      return this;
   }

   /// <summary>
   /// Builds the signature line for the help popup; boldIndex is 0-based and marks the parameter in
   /// bold, so an index out of range bolds nothing. For parameters A, B and optional C with
   /// boldIndex 1 this gives "NAME(A, &lt;b&gt;B&lt;/b&gt;[, C])".
   /// </summary>
   internal string BuildSignature(int boldIndex)
   {
      // boldIndex, 0-based index, will be bolded
      StringBuilder HtmlFunction = new StringBuilder();
      HtmlFunction.Append(this.UpperName + "(");

      // Condition takes a variable number of Var : Expression pairs, so it shows a fixed
      // multi-line pattern and ignores boldIndex.
      if (this._hide_arg_names)
      {
         HtmlFunction.AppendLine("Attr<br/>");
         HtmlFunction.AppendLine("                = Var1 : Expression1<br/>");
         HtmlFunction.Append("                Default : Expression3");
      }
      else
      {
         for (int i = 0; i < this._args.Count; ++i)
         {
            string s = this._args[i].Name;
            // Compared against the loop index, so a boldIndex of -1 or of Count or more leaves
            // every name plain.
            if (i == boldIndex)
               s = string.Format("<b>{0}</b>", s);

            // The first parameter gets no leading comma. An optional one keeps its comma inside
            // the brackets, so dropping it leaves a valid call.
            if (i == 0)
            {
               if (this._args[i].IsOptional)
                  HtmlFunction.AppendFormat("[{0}]", s);
               else
                  HtmlFunction.Append(s);
            }
            else
            {
               if (this._args[i].IsOptional)
                  HtmlFunction.AppendFormat("[, {0}]", s);
               else
                  HtmlFunction.Append(", " + s);
            }
         }
      }

      HtmlFunction.Append(')');

      return HtmlFunction.ToString();
   }

   /// <summary>
   /// Builds the help body: the description, a blank line, an italic block with one line per
   /// parameter, then a fixed localized closing line. For example, an optional ValueType described
   /// as "x" gives "&lt;b&gt;ValueType&lt;/b&gt;: x (word)&lt;br/&gt;", where word is the
   /// lower-cased localized string.
   /// </summary>
   internal string BuildHelpHtml()
   {
      // Read once and lower-cased, then appended in parentheses after each optional parameter.
      string OptionalHtml = Localizer2.GetLocalizedString("1730").ToLower();

      StringBuilder DocumentationHtml = new StringBuilder();
      DocumentationHtml.Append(this.Description);
      DocumentationHtml.AppendLine("<br/><br/>");

      // With no parameters, the italic block is left out and the closing line follows the
      // description directly.
      if (this._args.Count > 0)
      {
         DocumentationHtml.AppendLine("<I>");

         for (int i = 0; i < this._args.Count; i++)
         {
            string sArg;

            // A parameter without a description is listed by its bold name alone.
            if (string.IsNullOrEmpty(this._args[i].Description))
               sArg = string.Format("<b>{0}</b>", this._args[i].Name);
            else
               sArg = string.Format("<b>{0}</b>: {1}", this._args[i].Name, this._args[i].Description);

            if (this._args[i].IsOptional)
               sArg += string.Format(" ({0})", OptionalHtml);

            DocumentationHtml.AppendLine(sArg + "<br/>");
         }

         DocumentationHtml.AppendLine("</I>");
         DocumentationHtml.AppendLine("<br/>");
      }

      DocumentationHtml.AppendLine(Localizer2.GetLocalizedString("8255"));

      return DocumentationHtml.ToString();
   }
}

/// <summary>
/// One entry per AddParameter call; Source holds the type or display text passed in, and IsOptional
/// drives both the brackets and the optional tag.
/// </summary>
internal class FunctionParameter
{
   internal string Name;
   internal string Source;
   internal string Description;
   internal bool IsOptional;
}

internal class ObjectEntry
{
   internal string Label;
   internal string Key;
   internal string Text;
   internal long Handle;
   internal PCSWMM.TObject Target;
   internal string Tag;
}
