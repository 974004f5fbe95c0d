/*
 * Drives an expression dialog over the attributes of a vector layer, in modes chosen by
 * ignoreSelection. In the default mode the user picks a layer and attribute, and btnApply_Click
 * runs RunAnalysis over the layer and lays out the results. With ignoreSelection set, the text is
 * either validated and attached to the pending field selectedField, or handed back through
 * Expression, and the form closes. Load wires handlers and calls OnLayerChanged, which refills the
 * attribute combo through LoadAttributes and BuildAttributeList, while OnAttributeChanged rebuilds
 * favorites and galleries. The isDirty flag limits that refresh while lists are rebuilt, and
 * static SavedLocation, SavedSize and LayerExpressions carry state from one instance to the next.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.User_Controls;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM.Properties;

using PCSWMM;
	public partial class FormReplace: HelpAwareForm
	{
		/// <summary>
		/// Disposes the popups this instance owns; exprBalloon is null-checked because Load creates
		/// it only in some modes. LayerExpressions is created here because Load restores
		/// SavedLocation and SavedSize only once that dictionary exists, so the first opening keeps
		/// the designer bounds.
		/// </summary>
		private void FormReplace_FormClosing(object sender, FormClosingEventArgs e)
		{
			this.tooltip.Dispose();
			this.tooltip = null;
			this.suggestionPopup.Dispose();
			if (this.exprBalloon != null)
			{
				this.exprBalloon.Dispose();
			}
			FormReplace.SavedLocation = base.Location;
			FormReplace.SavedSize = base.Size;
			if (FormReplace.LayerExpressions == null)
			{
				FormReplace.LayerExpressions = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
			}
			// In the pending-field mode with a resolved layer, the layer wrapper rebuilds its
			// field nodes on every close, whether or not btnApply_Click changed selectedField.
			if (this.ignoreSelection && this.layer != null)
			{
				VectorLayerExtensions.GetOrCreateLayerWrapper(this.layer).RebuildFieldNodes();
			}
		}

		/// <summary>
		/// Shows a layer name in the layer combo, first appending it as a text item when method_14
		/// does not report it, so DisplayText has an entry to show.
		/// </summary>
		internal void SelectLayerAttribute(string layerName)
		{
			if (!this.cmbLayers.items.method_14(layerName))
			{
				this.cmbLayers.items.AddText(layerName);
			}
			this.cmbLayers.DisplayText(layerName);
		}

		private void FormReplace_Load(object sender, EventArgs e)
		{
			// LayerExpressions is non-null only after some instance has closed, so this restores
			// the bounds of the last closed dialog.
			if (FormReplace.LayerExpressions != null)
			{
				base.Location = FormReplace.SavedLocation;
				base.Size = FormReplace.SavedSize;
			}
			NUIManager.ApplyPalette(this);
			this.BackColor = NUIManager.Palette.Control;
			this.grid.KeyUp += new KeyEventHandler(this.grid_KeyUp);
			this.grid.MouseUp += new MouseEventHandler(this.grid_MouseUp);
			this.grid.SelectedIndexChanged += new EventHandler(this.grid_SelectedIndexChanged);
			this.chkCenterSelection.CheckedChanged += new EventHandler(this.chkCenterSelection_CheckedChanged);
			base.KeyPreview = true;
			base.KeyDown += new KeyEventHandler(this.FormReplace_KeyDown);
			// The handler is attached before the direct call, so later layer picks take the same
			// path; the direct call loads attributes for the layer already selected.
			this.cmbLayers.SelectedIndexChanged(new EventHandler(this.OnLayerChanged));
			this.OnLayerChanged(null, null);
			// attributeName labels titles and buttons: it starts as initialAttribute and is
			// replaced by the pending field's LongName. A column whose name matches
			// initialAttribute per EqualsIgnoreCaseTrimmed then wins: that column is selected and
			// its caption used. Example: initialAttribute "Width" matching a column captioned
			// "Width (m)" gives "Width (m)".
			string attributeName = this.initialAttribute;
			if (this.ignoreSelection && this.selectedField != null && !string.IsNullOrEmpty(this.selectedField.LongName))
			{
				attributeName = this.selectedField.LongName;
			}
			if (!string.IsNullOrEmpty(this.initialAttribute))
			{
				for (int itemIndex = 0; itemIndex < this.cmbAttribute.items.method_2(); itemIndex++)
				{
					ColumnInfo2 column = this.cmbAttribute.items.method_10(itemIndex).Value as ColumnInfo2;
					if (column != null && AppHelpers.EqualsIgnoreCaseTrimmed(this.initialAttribute, column.name))
					{
						this.cmbAttribute.SelectedIndex(itemIndex);
						attributeName = column.caption;
						break;
					}
				}
			}
			this.btnSpecial.Visible = false;
			if (this.ignoreSelection)
			{
				// A pending field that already carries an expression gets its text loaded and
				// btnSpecial shown; the button only grows to its text width plus 12 pixels and
				// never shrinks.
				if (this.selectedField != null && this.selectedField.Expression != null)
				{
					this.SetExpressionText(this.selectedField.Expression.Expression);
					this.btnSpecial.Visible = true;
					this.btnSpecial.Text = Localizer2.GetLocalizedString("1448");
					int buttonWidth = AppHelpers.MeasureTextWidth(this.btnSpecial.Text, this.btnSpecial.Font) + 12;
					if (this.btnSpecial.Width < buttonWidth)
					{
						this.btnSpecial.Width = buttonWidth;
					}
					// A non-default ExprType locks the editor into grey read-only text with no
					// toolbar. ShowSpecialHint explains the kind in the balloon and hides
					// btnApply, so only btnSpecial acts. The suggestion popup is offset by minus
					// the balloon's height.
					if (this.selectedField.Expression.ExprType != default(LevelKind))
					{
						this.txtExpression.ReadOnly = true;
						this.editorToolbar.Visible = false;
						this.txtExpression.ForeColor = Color.Gray;
						this.CreateExprBalloon();
						this.ShowSpecialHint(this.selectedField.Expression.ExprType);
						this.suggestionPopup.BringToFront();
						this.suggestionPopup.AnchorOffset = new Point(0, -this.exprBalloon.Height);
					}
				}
				else
				{
					this.SetExpressionText(this.Expression);
				}
				// btnApply is sized to its text width plus 8 in either direction, unlike
				// btnSpecial, which only grows.
				this.btnApply.Text = Localizer2.GetLocalizedString("4653") + AppConstants.WordSpacing() + attributeName;
				this.btnApply.Width = AppHelpers.MeasureTextWidth(this.btnApply.Text, this.btnApply.Font) + 8;
				// Favorites are hidden in this mode, and the expression label and editor host move
				// into their place.
				this.lblFavorites.Visible = false;
				this.lstFavorites.Visible = false;
				this.lblExpression.Location = this.lblFavorites.Location;
				this.editorHost.Location = this.lstFavorites.Location;
				this.FillExpressionGallery();
				this.FillAttributeGallery(null);
				this.FillOperatorPanel(null);
				// With neither flag set the title shows the layer caption and attribute.
				// allowEditing or isRestricted picks another title, makes the editor single-line
				// without tab input and adds a help balloon.
				if (!this.allowEditing && !this.isRestricted)
				{
					this.Text = Localizer2.GetLocalizedString("5697") + AppConstants.ColonSeparator() + this.layer.Caption + " > " + attributeName;
				}
				else
				{
					if (this.allowEditing)
					{
						this.Text = attributeName + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("4406");
					}
					else
					{
						this.Text = Localizer2.GetLocalizedString("4487") + AppConstants.ColonSeparator() + attributeName;
					}
					this.txtExpression.AcceptsTab = false;
					this.txtExpression.Multiline = false;
					this.CreateExprBalloon();
					if (this.isRestricted)
					{
						this.ShowRestrictedHelp();
						this.HelpTopic = 154;
					}
					else if (this.allowEditing)
					{
						// isFixedAttribute holds when attributeName equals the caption of entry 49
						// in GetSubcatchmentFields; it selects both the help text variant and the
						// help topic.
						bool isFixedAttribute = attributeName == FieldCatalog.GetSubcatchmentFields()[49].CaptionText;
						this.SetHelpText(isFixedAttribute);
						if (isFixedAttribute)
						{
							this.HelpTopic = 222;
						}
						else
						{
							this.HelpTopic = 223;
						}
					}
					this.suggestionPopup.BringToFront();
					this.suggestionPopup.AnchorOffset = new Point(0, -this.exprBalloon.Height);
					this.SetExpressionText(this.Expression);
				}
			}
			// Results widgets start hidden; btnApply_Click calls LayoutResults only when its
			// analysis reports a positive affected count.
			this.pnlResults.Visible = false;
			this.btnReport.Visible = false;
			this.btnBack.Visible = false;
			AppHelpers.ResizeCheckAndRadioButtons(this.pnlResults);
			AppHelpers.StyleListView(this.grid);
			// Focus goes to the attribute combo when it is shown and nothing is selected yet,
			// otherwise to the expression box.
			if (this.cmbAttribute.SelectedIndex() < 0 && this.cmbAttribute.Visible)
			{
				this.ActiveControl = this.cmbAttribute;
			}
			else
			{
				this.ActiveControl = this.txtExpression;
			}
			// SizeChanged is wired only after layout is done, then called once by hand to apply
			// the initial size.
			this.SizeChanged += new EventHandler(this.FormReplace_SizeChanged);
			this.FormReplace_SizeChanged(null, null);
		}

		/// <summary>
		/// Builds the balloon footer for the editable attribute. The version number comes from the
		/// engine when IsSwmmEngine holds and gclass1_0 exists, otherwise 51007 is used. Above
		/// 51006, three localized parameter lines are listed with head name Hcb. At 51009 or more,
		/// the first two lines are relabelled and five more lines follow. At 51006 or less there
		/// are no parameter lines and the head is Href. Example: the default 51007 gives three
		/// lines and Hcb.
		/// </summary>
		private void SetHelpText(bool isFixedAttribute)
		{
			string lineBreak = "<br/>";
			string arg = "<p>    {0}</p>";
			double version;
			if (this.mainForm.IsSwmmEngine() && this.mainForm.gclass1_0 != null)
			{
				version = SwmmVersions.GetNumber(this.mainForm.gclass1_0.tswmm_0);
			}
			else
			{
				version = 51007.0;
			}
			string parameterLines;
			string headName;
			if (version > 51006.0)
			{
				string firstParam = Localizer2.GetLocalizedString("8796");
				string secondParam = Localizer2.GetLocalizedString("8797");
				if (version >= 51009.0)
				{
					// The first two characters of one string and the first four of the other are
					// replaced with new labels. Those localized strings must be at least that
					// long, or Substring throws.
					firstParam = "THETA" + firstParam.Substring(2);
					secondParam = "KS" + secondParam.Substring(4);
				}
				parameterLines = string.Format(arg, Localizer2.GetLocalizedString("8795")) + string.Format(arg, firstParam) + string.Format(arg, secondParam);
				headName = "Hcb";
				if (version >= 51009.0)
				{
					string paramFormat = "<p>    {0} ({1})</p>";
					parameterLines = parameterLines + string.Format(paramFormat, "K  ", Localizer2.GetLocalizedString("8887")) + string.Format(paramFormat, "PHI", Localizer2.GetLocalizedString("8888")) + string.Format(paramFormat, "FI ", Localizer2.GetLocalizedString("8889")) + string.Format(paramFormat, "FU ", Localizer2.GetLocalizedString("8890")) + string.Format(paramFormat, "A  ", Localizer2.GetLocalizedString("8891"));
				}
			}
			else
			{
				parameterLines = string.Empty;
				headName = "Href";
			}
			string intro;
			string example;
			// The fixed attribute gets its own intro and no worked example; every other attribute
			// gets an example expression set between two localized sentences.
			if (isFixedAttribute)
			{
				intro = Localizer2.GetLocalizedString("8829");
				example = string.Empty;
			}
			else
			{
				intro = Localizer2.GetLocalizedString("4410");
				example = 
					string.Concat(new string[]
				{
					Localizer2.GetLocalizedString("5695"),
					string.Format(arg, " 0.001 * (Hgw - 5) * STEP(Hgw - 5)"),
					Localizer2.GetLocalizedString("5696")
				});
			}
			// Footer text is markup, with <br/> breaks and <p> lines, in this order: intro, the
			// variable list, the head variable, the version parameters, then the example.
			this.exprBalloon.FooterLabel.Text = 
				intro + lineBreak + lineBreak + Localizer2.GetLocalizedString("4409") + 
				string.Format(arg, Localizer2.GetLocalizedString("4408")) + string.Format(arg, Localizer2.GetLocalizedString("833")) +
				string.Format(arg, headName + AppConstants.WordSpacing() + Localizer2.GetLocalizedString("5693")) + 
				parameterLines + 
				lineBreak + example;
		}

		/// <summary>
		/// Fills the balloon with help for the restricted mode, including sample formulas for R and
		/// C.
		/// </summary>
		private void ShowRestrictedHelp()
		{
			string lineBreak = "<br/>";
			this.exprBalloon.FooterLabel.Text = 
				Localizer2.GetLocalizedString("4489") + lineBreak + "<p>  R = f(P, R_P, V) </p>" + Localizer2.GetLocalizedString("8362") +
				lineBreak + "<p>  C = f(P, R_P, V) </p>" + Localizer2.GetLocalizedString("4490") + lineBreak + "<p>" +
				Localizer2.GetLocalizedString("4491") + "</p><p>" + Localizer2.GetLocalizedString("4492") + "</p><p>" + Localizer2.GetLocalizedString("4493") +
				"</p><p>" + Localizer2.GetLocalizedString("4494") + "</p><p>" + Localizer2.GetLocalizedString("4495") + "</p><p>" +
				Localizer2.GetLocalizedString("4496") + "</p><p>        (FLOW, DEPTH, HRT, DT, AREA). </p>" + Localizer2.GetLocalizedString("4497") + lineBreak + 
				"<p>  C = BOD * exp(-0.05*HRT)</p><p>  R = 0.75 * R_TSS </p>";
		}

		/// <summary>
		/// Sets btnSpecial's caption and the balloon text for an expression kind. Each of the four
		/// handled LevelKind values formats its own localized label into the button and into a
		/// footer that names the field's LongName and the button caption. Any other kind leaves the
		/// existing button and balloon text. In every case btnApply is hidden, and btnSpecial is
		/// shown and widened to its text plus 12 pixels.
		/// </summary>
		private void ShowSpecialHint(LevelKind kind)
		{
			string arg = Localizer2.GetLocalizedString("8754");
			string editPrefix = Localizer2.GetLocalizedString("8755") + AppConstants.WordSpacing();
			string editFormat = Localizer2.GetLocalizedString("8756");
			string lineBreak = "<br/>";
			string buttonFormat = Localizer2.GetLocalizedString("8757");
			if (kind == LevelKind.Option2)
			{
				string text = Localizer2.GetLocalizedString("2991");
				this.btnSpecial.Text = string.Format(buttonFormat, text);
				this.exprBalloon.FooterLabel.Text = 
					string.Format(arg, this.selectedField.LongName, text) + lineBreak + lineBreak + editPrefix +
					string.Format(editFormat, this.selectedField.LongName, this.btnSpecial.Text);
			}
			else if (kind == LevelKind.Option1)
			{
				string text2 = Localizer2.GetLocalizedString("458");
				this.btnSpecial.Text = string.Format(buttonFormat, text2);
				this.exprBalloon.FooterLabel.Text = 
					string.Format(arg, this.selectedField.LongName, text2) + lineBreak + lineBreak + editPrefix +
					string.Format(editFormat, this.selectedField.LongName, this.btnSpecial.Text);
			}
			else if (kind == LevelKind.Option4)
			{
				string text3 = Localizer2.GetLocalizedString("2911");
				this.btnSpecial.Text = string.Format(buttonFormat, text3);
				this.exprBalloon.FooterLabel.Text = 
					string.Format(arg, this.selectedField.LongName, text3) + lineBreak + lineBreak + editPrefix +
					string.Format(editFormat, this.selectedField.LongName, this.btnSpecial.Text);
			}
			else if (kind == LevelKind.Option3)
			{
				string text4 = Localizer2.GetLocalizedString("1159");
				this.btnSpecial.Text = string.Format(buttonFormat, text4);
				this.exprBalloon.FooterLabel.Text = 
					string.Format(arg, this.selectedField.LongName, text4) + lineBreak + lineBreak + editPrefix +
					string.Format(editFormat, this.selectedField.LongName, this.btnSpecial.Text);
			}
			int buttonWidth = AppHelpers.MeasureTextWidth(this.btnSpecial.Text, this.btnSpecial.Font) + 12;
			if (this.btnSpecial.Width < buttonWidth)
			{
				this.btnSpecial.Width = buttonWidth;
			}
			this.btnApply.Visible = false;
			this.btnSpecial.Visible = true;
		}

		/// <summary>
		/// Creates a new balloon anchored to the expression box inside editorHost and passes
		/// ApplyAnchoredBounds the host width less 12 with zero height. Each call replaces the
		/// exprBalloon reference, and Load calls it before any footer text is written.
		/// </summary>
		private void CreateExprBalloon()
		{
			this.exprBalloon = new LabelPopupDecorator();
			this.exprBalloon.StrokeInfo.Rounding = 6;
			this.exprBalloon.AnchorControl = this.txtExpression;
			this.editorHost.Controls.Add(this.exprBalloon);
			this.exprBalloon.BringToFront();
			NUIManager.ApplyPalette(this.exprBalloon);
			this.exprBalloon.HeaderLabel.Text = null;
			this.exprBalloon.Visible = true;
			Nevron.GraphicsCore.NSize e = new Nevron.GraphicsCore.NSize(this.editorHost.Width - 12, 0);
			this.exprBalloon.ApplyAnchoredBounds(e);
		}

		/// <summary>
		/// Returns the remembered attribute text for the selected layer. It returns null when no
		/// layer is selected, when the static dictionary does not exist yet, or when the dictionary
		/// has no entry for the layer text. The dictionary made in FormClosing compares keys
		/// ignoring case.
		/// </summary>
		private string GetLayerExpression()
		{
			if (this.cmbLayers.SelectedIndex() < 0)
			{
				return null;
			}
			if (FormReplace.LayerExpressions == null)
			{
				return null;
			}

			if (!FormReplace.LayerExpressions.TryGetValue(this.cmbLayers.Text, out string result))
				return null;
			
			return result;
		}

		/// <summary>
		/// Returns field info by name, or null for a null layer or empty name. When FindField gives
		/// no index, the raw field list is scanned for a non-deleted field whose Name equals
		/// fieldName exactly. On a match, fieldName is rewritten through ref to that field's
		/// NewName. Example: a field with Name "A" and NewName "B" that FindField misses turns the
		/// caller's "A" into "B".
		/// </summary>
		internal static TGIS_FieldInfo FindFieldInfo(TatukGIS.NDK.TGIS_LayerVector layerVector, ref string fieldName)
		{
			if (layerVector != null && !string.IsNullOrEmpty(fieldName))
			{
				int fieldIndex = layerVector.FindField(fieldName);
				TatukGIS.NDK.TGIS_FieldInfo fieldInfo;
				if (fieldIndex >= 0)
				{
					fieldInfo = layerVector.FieldInfo(fieldIndex);
				}
				else
				{
					fieldInfo = null;
				}
				if (fieldInfo == null)
				{
					int rawIndex;
					for (rawIndex = 0; rawIndex < layerVector.Fields.Count; rawIndex++)
					{
						if (!layerVector.FieldInfo(rawIndex).Deleted && layerVector.FieldInfo(rawIndex).Name == fieldName)
						{
							fieldInfo = layerVector.FieldInfo(rawIndex);
							fieldName = fieldInfo.NewName;
							break;
						}
					}
				}
				return fieldInfo;
			}
			return null;
		}

		/// <summary>
		/// While isDirty is set, this handler only refreshes favorites when the leading built-in
		/// count is wrong for the field type, then returns. Otherwise it resolves the field,
		/// falling back to a pending field, rebuilds favorites and keeps or resets the expression.
		/// The finally block restores isDirty and fills the gallery and operator panel for the
		/// resolved field, null included, on every exit, early returns too.
		/// </summary>
		private void OnAttributeChanged(object sender, EventArgs e)
		{
			TatukGIS.NDK.TGIS_FieldInfo fieldInfo = null;
			bool wasDirty = this.isDirty;
			try
			{
				if (string.IsNullOrEmpty(this.cmbAttribute.Text))
				{
					return;
				}
				this.HideChangedIndicator();
				string attributeName = FormSelect.GetSelectedAttributeName(this.cmbAttribute);
				// btnAutoExpr is hidden for fields FormRestructure reports as protected on this
				// layer, and left as it is while the layer combo is hidden.
				if (this.cmbLayers.Visible)
				{
					if (FormRestructure.IsProtectedField(this.layer.Name, attributeName))
					{
						this.btnAutoExpr.Visible = false;
					}
					else
					{
						this.btnAutoExpr.Visible = true;
					}
				}
				fieldInfo = FormReplace.FindFieldInfo(this.layer, ref attributeName);
				if (this.isDirty)
				{
					if (fieldInfo != null)
					{
						// expectedCount is 7 for Float, 6 for Number and 1 otherwise, while
						// builtInCount counts the items before the first one tagged with a
						// TExpressionFavorite. Example: a Float field whose list has 6 such items
						// gives 6, not 7, and forces RefreshFavorites.
						int expectedCount;
						if (fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Float)
						{
							expectedCount = 7;
						}
						else if (fieldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Number)
						{
							expectedCount = 6;
						}
						else
						{
							expectedCount = 1;
						}
						int builtInCount = 0;
						for (int favoriteIndex = 0; favoriteIndex < this.lstFavorites.Items.Count; favoriteIndex++)
						{
							if (this.lstFavorites.Items[favoriteIndex].Tag as TExpressionFavorite != null)
							{
								break;
							}
							builtInCount++;
						}
						if (builtInCount != expectedCount)
						{
							this.RefreshFavorites(fieldInfo);
						}
					}
					return;
				}
				// In the pending-field mode, a field not yet in the layer is matched by NewName in
				// fieldList. A temporary TGIS_FieldInfo with its NewType stands for it, so
				// favorites and galleries can still be built.
				if (fieldInfo == null && this.ignoreSelection && this.fieldList != null)
				{
					for (int pendingIndex = 0; pendingIndex < this.fieldList.Count; pendingIndex++)
					{
						PCSWMM.LyrProp.TField tfield = this.fieldList[pendingIndex];
						if (tfield.NewName == attributeName)
						{
							fieldInfo = new TatukGIS.NDK.TGIS_FieldInfo();
							fieldInfo.NewName = attributeName;
							fieldInfo.Name = attributeName;
							fieldInfo.FieldType = tfield.NewType;
							break;
						}
					}
				}
				// With no field resolved, the favorites list is emptied and the separator hidden.
				if (fieldInfo == null)
				{
					this.lstFavorites.Items.Clear();
					this.separatorLine.Visible = false;
				}
				else
				{
					// The text is saved before RefreshFavorites, and isDirty is raised meanwhile,
					// so any reentry into this handler takes the short path.
					string expression = this.txtExpression.Text;
					this.isDirty = true;
					this.RefreshFavorites(fieldInfo);
					this.HideSuggestion();
					// galleryPanel.Tag is read as the earlier field info. When it exists and has
					// the same type, the saved text is put back; otherwise the first favorite is
					// selected if none is.
					TatukGIS.NDK.TGIS_FieldInfo galleryField = (this.galleryPanel.Tag as TatukGIS.NDK.TGIS_FieldInfo);

					if (galleryField != null)
					{
						if (fieldInfo.FieldType == galleryField.FieldType)
						{
							this.SetExpressionText(expression);
						}
						else if (this.lstFavorites.SelectedIndex < 0 && this.lstFavorites.Items.Count > 0)
						{
							this.lstFavorites.SelectedIndex = 0;
						}
					}
					TExpressionFavorite favorite = null;
					if (this.lstFavorites.SelectedIndex >= 0 && this.lstFavorites.SelectedIndex < this.lstFavorites.Items.Count)
					{
						Nevron.UI.WinForm.Controls.NListBoxItem nlistBoxItem = this.lstFavorites.Items[this.lstFavorites.SelectedIndex];
						if (nlistBoxItem.Tag is TExpressionFavorite)
						{
							favorite = (TExpressionFavorite)nlistBoxItem.Tag;
						}
					}
					// A favorite bound to one attribute is deselected when the combo now shows
					// another attribute, and the highlight and second warning are cleared.
					if (favorite != null && favorite.SelectAttributeOnly)
					{
						string b = FormSelect.GetSelectedAttributeName(this.cmbAttribute);
						if (favorite.Attribute != b)
						{
							this.lstFavorites.SelectedIndex = -1;
							this.cmbAttribute.IsHighlighted(false);
							this.lblWarning2.Visible = false;
						}
					}
					this.isDirty = false;

					return;
				}
			}
			catch (Exception lastError)
			{
				// Errors are shown only in the default mode; in the pending-field mode they are
				// swallowed.
				if (!this.ignoreSelection)
				{
					AppHelpers.ShowErrorDialog(lastError, null);
				}
			}
			finally
			{
				this.isDirty = wasDirty;
				this.FillAttributeGallery(fieldInfo);
				this.FillOperatorPanel(fieldInfo);
			}
		}

		/// <summary>
		/// Replaces the editor text only when it differs. The box is cleared and the indents set
		/// before assignment, so the 8-pixel margins apply to the new text. Semicolons are then
		/// highlighted again, and the changed indicator is hidden because any count it shows refers
		/// to the old text.
		/// </summary>
		private void SetExpressionText(string expression)
		{
			if (this.txtExpression.Text == expression)
			{
				return;
			}
			this.txtExpression.Clear();
			this.txtExpression.SelectionIndent = 8;
			this.txtExpression.SelectionRightIndent = 8;
			this.txtExpression.Text = expression;
			this.HighlightSemicolons();
			this.HideChangedIndicator();
		}

		/// <summary>
		/// Static counterpart for any RichTextBox, with the same early return and indents. It also
		/// sets a right margin 8 pixels inside the box width and colours statements through
		/// ColorStatements.
		/// </summary>
		internal static void SetRichText(RichTextBox richTextBox, string text)
		{
			if (richTextBox.Text == text)
			{
				return;
			}
			richTextBox.Clear();
			richTextBox.SelectionIndent = 8;
			richTextBox.SelectionRightIndent = 8;
			richTextBox.RightMargin = richTextBox.Width - 8;
			richTextBox.Text = text;
			FormReplace.ColorStatements(richTextBox);
		}

		private void HideChangedIndicator()
		{
			this.picChanged.Visible = false;
			this.lblChanged.Visible = false;
		}

		/// <summary>
		/// Shows the changed indicator with one of three texts: for 0 or less, for exactly 1, or a
		/// formatted count. Its left edge is the larger of cmbAttribute's right plus 6 and the
		/// point that centres picture and label up to editorHost's right edge. Example: combo right
		/// 200, host right 600, picture 16, label 100 give (600-206-16-100-6)/2+206 = 342, and the
		/// label at 342+16+6 = 364.
		/// </summary>
		private void ShowChangedCount(int count)
		{
			this.picChanged.Visible = true;
			this.lblChanged.Visible = true;
			string changedText;
			if (count <= 0)
			{
				changedText = Localizer2.GetLocalizedString("1102");
			}
			else if (count == 1)
			{
				changedText = Localizer2.GetLocalizedString("1103");
			}
			else
			{
				changedText = string.Format(Localizer2.GetLocalizedString("1104"), count);
			}
			this.lblChanged.Text = changedText;
			int left = this.cmbAttribute.Bounds.Right + 6;
			int centeredLeft = (this.editorHost.Bounds.Right - left - this.picChanged.Width - this.lblChanged.Width - 6) / 2 + left;
			if (left < centeredLeft)
			{
				left = centeredLeft;
			}
			// Both controls move only when the picture's X changes.
			if (left != this.picChanged.Location.X)
			{
				this.picChanged.Location = new Point(left, this.picChanged.Location.Y);
				left = left + (this.picChanged.Width + 6);
				this.lblChanged.Location = new Point(left, this.lblChanged.Location.Y);
			}
		}

		/// <summary>
		/// In the pending-field mode with neither allowEditing nor isRestricted, the text is
		/// validated and stored on selectedField. The other pending-field modes copy it to
		/// Expression and close. The default mode runs RunAnalysis. The finally block refreshes the
		/// viewer and resets the cursor on every path, including after Close.
		/// </summary>
		private void btnApply_Click(object sender, EventArgs e)
		{
			try
			{
				if (this.ignoreSelection)
				{
					if (!this.allowEditing && !this.isRestricted)
					{
						// Empty text on a field with an expression offers removal (result 0) or
						// cancel. Removal clears the parser, expression and data entry type,
						// closes and refreshes the main form, plus the profile panel when either
						// engine check holds and gclass1_0 exists. Cancel restores the stored
						// text. With no expression, empty text just closes.
						if (string.IsNullOrEmpty(this.txtExpression.Text))
						{
							if (this.selectedField.Expression != null && this.selectedField.Expression.Expression != null)
							{
								TaskDialog gclass = new TaskDialog(this);
								gclass.AddButtonWithDetail(0, Resources.remove48, Localizer2.GetLocalizedString("1448"), string.Format(Localizer2.GetLocalizedString("1037"), this.cmbAttribute.Text));
								gclass.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("32"), string.Format(Localizer2.GetLocalizedString("1041"), this.cmbAttribute.Text));
								gclass.ConfigureDialog(this.Text, null, default(TaskDialogButtons), 0);
								if (gclass.ShowDialog() == 0)
								{
									this.selectedField.class261_0 = null;
									this.selectedField.Expression = null;
									this.selectedField.DataEntryType = 0;
									base.Close();
									this.mainForm.RefreshAttributesAsync();
									this.mainForm.RefreshStableView();
									if ((this.mainForm.IsSwmmEngine() || this.mainForm.IsEpanetEngine()) && this.mainForm.gclass1_0 != null)
									{
										this.mainForm.gclass1_0.method_115();
										this.mainForm.HydraulicPanel.RefreshProfilePanel();
									}
								}
								else
								{
									FormReplace.SetRichText(this.txtExpression, this.selectedField.Expression.Expression);
								}
								return;
							}
							base.Close();
							return;
						}
						else
						{
							TatukGIS.NDK.TGIS_FieldType fieldType;
							if (this.ignoreSelection)
							{
								fieldType = this.selectedField.NewType;
							}
							else
							{
								fieldType = this.selectedField.FieldType;
							}
							ExpressionParser parser;
							// Float and Number fields get an AttributeNode parser, other types a
							// FunctionParser. The static CurrentLayer is set to this layer before
							// ParseText reads the lines joined by JoinExpressionLines.
							if (fieldType == TatukGIS.NDK.TGIS_FieldType.Float || fieldType == TatukGIS.NDK.TGIS_FieldType.Number)
							{
								parser = new AttributeNode(null);
							}
							else
							{
								parser = new FunctionParser();
							}
							ExpressionParser.CurrentLayer = this.layer;
							// The condition includes !ignoreSelection, so inside this branch
							// UseSelection is always set false.
							WeightFunction.UseSelection = (this.chkSelectedOnly.Enabled && this.chkSelectedOnly.Checked && !this.ignoreSelection);
							parser.ParseText(FormReplace.JoinExpressionLines(this.txtExpression.Lines));
							if (parser.HasError())
							{
								this.mainForm.WriteLogMessage(parser.ErrorMessage(), AppConstants.ApplicationTitle);
								this.txtExpression.Focus();
								return;
							}
							// LoadAttributesFromExpression fills AttrAndUnits, whose keys are the
							// dependencies checked below. The text is rejected, in order, for: no
							// dependencies, a dependency on the target attribute itself, llookup
							// in any letter case, and names that are neither AreaFieldName,
							// GisLengthField nor accepted by IsListedAttribute.
							TExpressionFavorite TExpressionFavorite = new TExpressionFavorite();
							TExpressionFavorite.Expression = this.txtExpression.Text;
							TExpressionFavorite.Attribute = this.selectedField.Name;
							TExpressionFavorite.AttrUnits = this.selectedField.Units;
							TExpressionFavorite.SelectAttributeOnly = true;
							TExpressionFavorite.UseUnits = true;
							TExpressionFavorite.LoadAttributesFromExpression(this.layer);
							if (TExpressionFavorite.AttrAndUnits.Count == 0)
							{
								FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("8294") + AppConstants.ColonSeparator() + TExpressionFavorite.Expression + AppConstants.ColonSeparator() + "\r\nNo dependent attributes.", MessageBoxIcon.Hand);
								this.txtExpression.Focus();
								return;
							}
							if (TExpressionFavorite.AttrAndUnits.ContainsKey(TExpressionFavorite.Attribute))
							{
								FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("467") + "\r\n" + TExpressionFavorite.Attribute, MessageBoxIcon.Hand);
								this.txtExpression.Focus();
								return;
							}
							if (TExpressionFavorite.Expression.IndexOf("llookup", StringComparison.InvariantCultureIgnoreCase) >= 0)
							{
								FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4731"), MessageBoxIcon.Hand);
								this.txtExpression.Focus();
								return;
							}
							// Each unknown dependency adds one localized line naming it and the
							// layer caption, so all of them appear in a single message.
							StringBuilder missing = new StringBuilder();
							foreach (string dependency in TExpressionFavorite.AttrAndUnits.Keys)
							{
								if (!AppHelpers.EqualsIgnoreCaseTrimmed(dependency, FormReplace.AreaFieldName) && !AppHelpers.EqualsIgnoreCaseTrimmed(dependency, FormReplace.GisLengthField) && !this.IsListedAttribute(dependency))
								{
									missing.AppendLine(string.Format(Localizer2.GetLocalizedString("1108"), dependency, this.layer.Caption));
								}
							}
							if (missing.Length > 0)
							{
								FormMessage.ShowTextWithIcon(missing.ToString(), MessageBoxIcon.Hand);
								this.txtExpression.Focus();
								missing.Length = 0;
								return;
							}
							// Only after every check passes are the parser and favorite attached
							// and DataEntryType set to 2. The wrapper cache is reset before
							// closing.
							this.selectedField.class261_0 = parser;
							this.selectedField.class261_0.AssignField(this.selectedField);
							this.selectedField.Expression = TExpressionFavorite;
							this.selectedField.DataEntryType = 2;
							var layerWrapper = VectorLayerExtensions.GetOrCreateLayerWrapper(this.layer);
							if (layerWrapper != null)
							{
								layerWrapper.ResetCache();
							}
							base.Close();
							return;
						}
					}
					else
					{
						this.Expression = this.txtExpression.Text;
						base.Close();
						return;
					}
				}
				// In the default mode, a visible changed indicator triggers a confirmation first;
				// answering No stops here.
				if (this.lblChanged.Visible && FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("1105"), MessageButtons.YesNo, MessageBoxIcon.Question) == DlgResult.No)
				{
					return;
				}
				AppHelpers.ShowWaitCursor();
				bool selectedOnly;
				int affectedCount;
				// RunAnalysis(true, …) returns selectedOnly and affectedCount, and results are
				// laid out only for a positive count.
				if (!this.RunAnalysis(true, out selectedOnly, out affectedCount))
				{
					return;
				}
				if (affectedCount > 0)
				{
					this.LayoutResults(selectedOnly, affectedCount);
				}
			}
			catch (Exception lastError)
			{
				AppHelpers.ShowErrorDialog(lastError, null);
			}
			finally
			{
				this.mainForm.RefreshViewer();
				AppHelpers.ResetCursor();
			}
		}

		/// <summary>
		/// Layer and title are reset first, so with no selection the layer stays null and the title
		/// is baseTitle. A layer other than the main form's current one becomes current, and the
		/// main form refreshes. The cast throws for non-vector layers, and the catch shows errors
		/// only in the default mode.
		/// </summary>
		private void OnLayerChanged(object sender, EventArgs e)
		{
			try
			{
				this.layer = null;
				this.Text = this.baseTitle;
				if (this.cmbLayers.SelectedIndex() >= 0)
				{
					this.layer = (TatukGIS.NDK.TGIS_LayerVector)this.mainForm.tgis_ViewerWnd_0.Get(this.cmbLayers.Text);
					if (this.mainForm.GetCurrentLayer() != this.layer)
					{
						this.mainForm.SetCurrentLayer(this.layer);
						this.mainForm.ApplyStableState();
						this.mainForm.RefreshAttributesAsync();
					}
					this.Text = this.Text + " - " + this.layer.Name;
				}
				this.LoadAttributes();
				// A remembered attribute is reselected by matching item text. OnAttributeChanged
				// is called directly only when nothing ended up selected, so favorites and
				// galleries still reset for the empty state.
				string layerExpression = this.GetLayerExpression();
				if (!string.IsNullOrEmpty(layerExpression))
				{
					for (int itemIndex = 0; itemIndex < this.cmbAttribute.items.method_2(); itemIndex++)
					{
						if (AppHelpers.EqualsIgnoreCaseTrimmed(layerExpression, this.cmbAttribute.items.method_10(itemIndex).GetText()))
						{
							this.cmbAttribute.SelectedIndex(itemIndex);
							break;
						}
					}
				}
				this.FillExpressionGallery();
				if (this.cmbAttribute.SelectedIndex() < 0)
				{
					this.OnAttributeChanged(null, null);
				}
			}
			catch (Exception lastError)
			{
				if (!this.ignoreSelection)
				{
					AppHelpers.ShowErrorDialog(lastError, null);
				}
			}
		}

		/// <summary>
		/// Refills cmbAttribute with isDirty raised, so OnAttributeChanged takes its short path
		/// meanwhile. Selected and all shape ids are cached per layer combo index and computed the
		/// first time an index is used. chkSelectedOnly is enabled and checked only for a non-empty
		/// selection, and its Tag holds the count. Pending fields are merged only in the
		/// pending-field mode, and isRequired columns are left out.
		/// </summary>
		private void LoadAttributes()
		{
			this.isDirty = true;
			this.HideChangedIndicator();
			this.cmbAttribute.items.Clear();
			if (this.layer != null && this.cmbLayers.SelectedIndex() >= 0)
			{
				if (this.layerSelectedIds[this.cmbLayers.SelectedIndex()] == null)
				{
					this.layerSelectedIds[this.cmbLayers.SelectedIndex()] = AppHelpers.GetSelectedShapeIds(this.layer);
				}
				List<long> arraylist = this.layerSelectedIds[this.cmbLayers.SelectedIndex()];
				this.chkSelectedOnly.Enabled = (arraylist.Count > 0);
				this.chkSelectedOnly.Checked = (arraylist.Count > 0);
				this.chkSelectedOnly.Tag = arraylist.Count;
				if (this.allFeatureIds[this.cmbLayers.SelectedIndex()] == null)
				{
					this.allFeatureIds[this.cmbLayers.SelectedIndex()] = AppHelpers.GetAllShapeIds(this.layer);
				}
				List<PCSWMM.LyrProp.TField> pendingFields;
				if (this.ignoreSelection)
				{
					pendingFields = this.fieldList;
				}
				else
				{
					pendingFields = null;
				}
				this.attributeItems = FormReplace.BuildAttributeList(this.layer, pendingFields);
				for (int i = 0; i < this.attributeItems.Count; i++)
				{
					ColumnInfo2 column = this.attributeItems[i];
					if (!column.isRequired)
					{
						ListItem item = new ListItem(column);
						// A field whose caption text is absent goes by its name.
						item.SetText(string.IsNullOrEmpty(column.caption) ? column.name : column.caption);
						this.cmbAttribute.items.AddItem(item);
					}
				}
				this.isDirty = false;
				return;
			}
		}

		/// <summary>
		/// Appends each extra field whose NewName is not already a column name, ignoring case,
		/// captioned with LongName, or with NewName when that is null. Two column names equal
		/// ignoring case would make Dictionary.Add throw. For a known layer that
		/// IsLayerTypeExtended accepts, InletNode and OutletNode are marked isRequired, so
		/// LoadAttributes skips them.
		/// </summary>
		internal static List<ColumnInfo2> BuildAttributeList(TatukGIS.NDK.TGIS_LayerVector layerVector, List<PCSWMM.LyrProp.TField> extraFields)
		{
			FormMain formMain_ = AppContext.MainForm;
			bool isKnownLayer = formMain_.IsKnownLayerName(layerVector.Name);
			List<ColumnInfo2> columns = formMain_.GIStable.GetFieldsForLayer(layerVector, true, true);
			Dictionary<string, int> columnIndexes = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
			int index;
			if (extraFields != null)
			{
				for (index = 0; index < columns.Count; index++)
				{
					columnIndexes.Add(columns[index].name, index);
				}
				for (index = 0; index < extraFields.Count; index++)
				{
					PCSWMM.LyrProp.TField tfield = extraFields[index];
					string caption;
					if (tfield.LongName == null)
					{
						caption = tfield.NewName;
					}
					else
					{
						caption = tfield.LongName;
					}
					if (!columnIndexes.ContainsKey(tfield.NewName))
					{
						ColumnInfo2 item = new ColumnInfo2(tfield.NewName, caption, tfield.FieldType, 3);
						columns.Add(item);
					}
				}
			}
			int layerIndex = formMain_.GetLayerNameIndex(layerVector.Name);
			if (isKnownLayer && formMain_.IsLayerTypeExtended(layerIndex))
			{
				// The dictionary is reused as the set of names still to mark. Each found name is
				// removed, and the scan stops once both are found; for example, with InletNode at
				// 0 and OutletNode at 1, the loop ends at index 1.
				columnIndexes.Clear();
				columnIndexes.Add("InletNode", 0);
				columnIndexes.Add("OutletNode", 0);
				for (index = 0; index < columns.Count; index++)
				{
					if (columnIndexes.ContainsKey(columns[index].name))
					{
						columns[index].isRequired = true;
						columnIndexes.Remove(columns[index].name);
						if (columnIndexes.Count == 0)
						{
							break;
						}
					}
				}
			}
			return columns;
		}


    }
