/*
 * Describes one attribute column of a TatukGIS vector layer. It holds the original name, type,
 * width and decimals, plus pending New* values, display details such as long name, units, category
 * and lookups, and how values are entered. DataEntryType 1 turns on lookup checking, 2 with
 * expression text makes the field computed, and 3 makes it read-only. Instances are built from a
 * layer field info or a catalog definition, or found through FindField. Values are checked by
 * ValidateValue and ValidateLookup and rounded to FracDigits. The Confirm methods ask the user
 * through dialogs before clearing an expression or moving it to a related field, and some of them
 * persist a flag in the registry.
 */
using PCSWMM;
using PCSWMM.Utility;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;

namespace PCSWMM.LyrProp
{
    [Serializable]
    partial class TField
    {
        #region Members

        // The default number of decimals.
        public const int Def_Decimals = 3;

        // The maximum number of decimals.
        public const int Max_Decimals = 9;

        // The name of the field.
        public string Name;

        // The data type of the field.
        public TatukGIS.NDK.TGIS_FieldType FieldType;

        // The width of the field.
        public int Width;

        // The number of decimals.
        public int Decimal;

        // True, is the field was added by the user.
        public bool IsNew;
        /// <summary>
        /// The pending values start equal to the originals in the field-info constructor, and
        /// ValidateValue checks new values against NewType and NewWidth rather than the originals.
        /// </summary>
        public string NewName;
        public TatukGIS.NDK.TGIS_FieldType NewType;
        public int NewWidth;
        public int NewDecimal;

        // The units of the field.        
        private string m_Units;

        /// <summary>
        /// When set, ToString shows this in place of NewName.
        /// </summary>
        public string LongName;

        public string Units
        {
            // Tokens are expanded on every read, so the getter can return text that differs from
            // the raw string stored by the setter.
            get { return UnitTokenExpander.Instance().ExpandTokens(m_Units); }
            set { m_Units = value; }
        }

        public string Description;

        /// <summary>
        /// The field-info constructor sets this to "Other"; the catalog constructor leaves it null.
        /// </summary>
        public string Category;

        /// <summary>
        /// The field-info constructor sets "0" for Number and Float fields.
        /// </summary>
        public string Default;

        // The current value of the field.
        internal string Value;

        // The number of fractional decimals.        
        public int FracDigits;


        /// <summary>
        /// 0 means plain entry and is what the clearing methods reset to. 1 means lookups, 2 an
        /// expression and 3 read-only, as the properties below test them.
        /// </summary>
        public int DataEntryType;

        // The category list.
        public List<string> Lookups;

        // True, is the field will be added/updated to the shapefiles.
        public bool IsResults;

        // PCSWMM results.
        public bool IsPCSWMMResults;

        public int DefDigits;

        public bool IsSystem;

        public bool IsEventAnalysis;

        public bool EditInViewer;

        public bool IsCurrency;

        public bool AllowEditing;

        /// <summary>
        /// Gets or sets the expression.
        /// </summary>
        public User_Controls.TExpressionFavorite Expression;

        /// <summary>
        /// The cached expression parser.
        /// </summary>
        [NonSerialized]
        public ExpressionParser expressionCache;

        #endregion Members

        #region Methods

        /// <summary>
        /// Constructor.
        /// </summary>
        internal TField(FieldCatalog.FieldDefinition fieldDef)
        {
            // Only the name, NewName and FieldType are set here. Lookups, Category and every other
            // field keep their language defaults, so Lookups is null, unlike in the field-info
            // constructor.
            this.Name = this.NewName = fieldDef.GetName();
            this.FieldType = fieldDef.FieldType;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public TField(TatukGIS.NDK.TGIS_FieldInfo info)
        {
            // A null info leaves name, type, width and decimals at their defaults, but the rest of
            // the setup below still runs.
            if (info != null)
            {
                this.Name = info.Name;
                this.NewName = info.NewName;
                this.FieldType = info.FieldType;
                this.Width = info.Width;
                this.Decimal = info.Decimal;
                if (info.FieldType == TatukGIS.NDK.TGIS_FieldType.Number || info.FieldType == TatukGIS.NDK.TGIS_FieldType.Float)
                {
                    this.Default = "0";
                }
            }

            this.NewType = this.FieldType;
            this.NewWidth = this.Width;
            this.NewDecimal = this.Decimal;
            this.IsNew = false;
            this.IsResults = false;
            this.IsPCSWMMResults = false;
            this.IsSystem = false;
            this.Category = "Other";
            this.Lookups = new List<string>();
            this.DefDigits = TField.Def_Decimals;
            // Only Number fields take their decimals from the layer. Float fields always start at
            // Def_Decimals, so a Float column with 5 decimals gets FracDigits 3.
            if (info != null && info.FieldType == TatukGIS.NDK.TGIS_FieldType.Number)
            {
                this.FracDigits = info.Decimal;
            }
            else
            {
                this.FracDigits = TField.Def_Decimals;
            }
            this.DataEntryType = 0;
            this.EditInViewer = false;
            this.IsCurrency = false;
        }

        public static TField FindField(TatukGIS.NDK.TGIS_LayerVector layer, string field_name)
        {
            if (layer == null)
            {
                return null;
            }

            try
            {
                // The layer's field wrapper is asked first. Only when it knows no such field is
                // the raw layer field list searched.
                TField fields = VectorLayerExtensions.GetOrCreateLayerWrapper(layer).FindFieldAny(field_name);
                if (fields == null)
                {
                    int i = layer.FindFieldInternal(field_name);
                    // The bounds check also rejects the negative result of a failed search. The
                    // fallback TField is built fresh from the layer's field info.
                    if (i >= 0 && i < layer.Fields.Count)
                    {
                        fields = new TField(layer.Fields[i]);
                    }
                }

                return fields;
            }
            catch { return null; }
        }

        public static int GetFracDigitsFor(TatukGIS.NDK.TGIS_LayerVector layer, string field_name)
        {
            TField tfield = TField.FindField(layer, field_name);
            // Missing or non-numeric fields fall back to Def_Decimals, which is 3.
            if (tfield != null && tfield.IsNumeric)
            {
                return tfield.FracDigits;
            }
            else
            {
                return TField.Def_Decimals;
            }
        }

        public double RoundValue(double val)
        {
            // Both numeric kinds round to FracDigits places, so with FracDigits 2 the value 1.2345
            // is rounded to two places. Other field types pass through unchanged.
            if (this.FieldType == TatukGIS.NDK.TGIS_FieldType.Float) // floating point
            {
                return ConversionExtensions.RoundPrecise(val, this.FracDigits);
            }
            else if (this.FieldType == TatukGIS.NDK.TGIS_FieldType.Number) // integer
            {
                return ConversionExtensions.RoundPrecise(val, this.FracDigits);
            }

            return val;
        }

        internal TField Clone()
        {
            TField tfield = null;
            try
            {
                // Copy the object, including its lookups and expression.
                TField copy = (TField)this.MemberwiseClone();
                // The parsed expression is not carried over, so the copy parses its own on first
                // use.
                copy.expressionCache = null;
                if (this.Lookups != null)
                {
                    copy.Lookups = new List<string>(this.Lookups);
                }
                if (this.Expression != null)
                {
                    User_Controls.TExpressionFavorite expr = new User_Controls.TExpressionFavorite();
                    expr.Name = this.Expression.Name;
                    expr.Expression = this.Expression.Expression;
                    expr.Attribute = this.Expression.Attribute;
                    expr.AttrUnits = this.Expression.AttrUnits;
                    expr.SelectAttributeOnly = this.Expression.SelectAttributeOnly;
                    expr.UseUnits = this.Expression.UseUnits;
                    expr.ExprType = this.Expression.ExprType;
                    // A new favorite already starts with an empty dictionary, so entries are
                    // copied into it. A null source dictionary stays null on the copy.
                    if (this.Expression.AttrAndUnits != null)
                    {
                        foreach (KeyValuePair<string, string> pair in this.Expression.AttrAndUnits)
                        {
                            expr.AttrAndUnits[pair.Key] = pair.Value;
                        }
                    }
                    else
                    {
                        expr.AttrAndUnits = null;
                    }
                    copy.Expression = expr;
                }
                tfield = copy;
            }
            catch (Exception e)
            {
                // On any failure the error is shown and null is returned, so callers must check
                // for null.
                AppHelpers.ShowErrorDialog(e, null);
            }

            return tfield;
        }

        public override string ToString()
        {
            string desc;
            // Gives "LongName [NewName]", or "NewName [NewName]" when there is no long name. For
            // example, "Invert Elevation [InvElev]".
            if (string.IsNullOrEmpty(this.LongName))
            {
                desc = this.NewName;
            }
            else
            {
                desc = this.LongName;
            }
            desc += " [" + this.NewName + "]";
            return desc;
        }

        /// <summary>
        /// Converts the list of lookup categories into a delimited string.
        /// </summary>        
        public string JoinLookups()
        {
            // Skips empty entries and exact duplicates, keeping first-seen order. For example,
            // ["A", "", "B", "A"] gives "A,B". Returns null when nothing is left. Lookups must not
            // be null.
            Dictionary<string, int> categories = new Dictionary<string, int>();
            string cats = null;
            for (int i = 0; i < this.Lookups.Count; i++)
            {
                if (!string.IsNullOrEmpty(this.Lookups[i]) && !categories.ContainsKey(this.Lookups[i]))
                {
                    categories.Add(this.Lookups[i], i);
                    if (cats == null)
                    {
                        cats = this.Lookups[i];
                    }
                    else
                    {
                        cats += "," + this.Lookups[i];
                    }
                }
            }
            return cats;
        }

        /// <summary>
        /// Validate the new attribute value
        /// </summary>        
        internal bool ValidateLookup(ref string val, out string errorMsg)
        {
            errorMsg = null;
            // The check applies only to lookup-entry fields that have at least one choice; every
            // other field passes.
            if (this.DataEntryType == 1 && this.Lookups.Count > 0)
            {
                // Fields that allow editing accept any text, even text not in the list.
                if(true == this.AllowEditing)
                {
                    return true;
                }
                bool ok = false;
                int i;
                for (i = 0; i < this.Lookups.Count; i++)
                {
                    // Matching ignores case and surrounding spaces.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(val, this.Lookups[i]))
                    {
                        ok = true;
                        break;
                    }
                }
                if (!ok)
                {
                    // The rejected value is followed by the allowed choices in brackets.
                    errorMsg = Localizer2.GetLocalizedString("4474") + val + string.Format(" ({0})", this.JoinLookups());
                    return false;
                }
                else
                {
                    // i still holds the matched index because the loop broke there. The caller's
                    // value is replaced by the list's own spelling, so " pvc" becomes "PVC".
                    val = this.Lookups[i];
                }
            }
            return true;
        }

        /// <summary>
        /// Validate a new value
        /// </summary>
        internal bool ValidateValue(string value, out string msg)
        {
            msg = null;
            try
            {
                // Numeric fields only need text that Convert.ToSingle can parse in the current
                // culture. A null string converts to 0 and passes.
                if (this.NewType == TatukGIS.NDK.TGIS_FieldType.Float ||
                    this.NewType == TatukGIS.NDK.TGIS_FieldType.Number)
                {
                    try
                    {
                        Convert.ToSingle(value);
                        return true;
                    }
                    catch
                    {
                        msg = string.Format(Localizer2.GetLocalizedString("1112"), value) + " " + Localizer2.GetLocalizedString("6752");
                        return false;
                    }

                }
                else if (this.NewType == TatukGIS.NDK.TGIS_FieldType.String)
                {
                    // Text fields reject empty or null values.
                    if (string.IsNullOrEmpty(value))
                    {
                        msg = Localizer2.GetLocalizedString("5444");
                        return false;
                    }

                    // For example, with NewWidth 10 a 12-character value fails, and the message
                    // shows the value, its length, the field name and the width.
                    if (value.Length > this.NewWidth)
                    {
                        string valText = string.Format("\r\n\t'{0}' ({1})", value, value.Length);
                        string field = string.Format("'{0}' ({1})", this.NewName, this.NewWidth);
                        msg = string.Format(Localizer2.GetLocalizedString("6304"), valText, field);
                        return false;
                    }
                    return true;
                }
                else if (this.NewType == TatukGIS.NDK.TGIS_FieldType.Boolean)
                {
                    // Booleans accept only "true" or "false", ignoring case and surrounding
                    // spaces. Date and other types are not checked.
                    if (AppHelpers.EqualsIgnoreCaseTrimmed(value, "true") || AppHelpers.EqualsIgnoreCaseTrimmed(value, "false"))
                    {
                        return true;
                    }
                    else
                    {
                        msg = string.Format(Localizer2.GetLocalizedString("1112"), value) + " " + Localizer2.GetLocalizedString("1236");
                        return false;
                    }
                }

                return true;
            }
            catch (Exception ee)
            {
                // An unexpected exception becomes the message, and the method then returns false.
                msg = AppHelpers.GetExceptionDetails(ee);
            }
            return false;
        }
        internal bool ConfirmChange(LayerFieldConfig attrs, int index)
        {
            // Applies only under the SWMM engine to a Depth field whose expression kind is
            // Option2. In that case Expression must not be null. Other fields, or other engines,
            // go through the plain clear-expression prompt.
            if (AppContext.MainForm.IsSwmmEngine() && this.Expression.ExprType == LevelKind.Option2 && AppHelpers.EqualsIgnoreCaseTrimmed(this.Name, "Depth"))
            {
                if (Ask_FlowTrack_RimElev(attrs) == false)
                    return false;
                // The expression is moved only after the user accepts.
                FlowTrack_RimElev_UpdateExpr();
            }
            else if (ConfirmClearExpression(index) == false)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Okay to proceed by deriving the rim elevation from an expression?
        /// </summary>
        private bool Ask_FlowTrack_RimElev(LayerFieldConfig attrs)
        {
            FormMain main = AppContext.MainForm;
            // The node layer must have a RimElev field, because its long name is read for the
            // dialog text.
            TField fldRim = attrs.GetFieldFromDictionary("RimElev");

            string msg0 = Localizer2.GetLocalizedString("8757");
            string msg1 = Localizer2.GetLocalizedString("8759");
            string msg2 = Localizer2.GetLocalizedString("8760");

            TaskDialog taskDlg = new TaskDialog(main);
            taskDlg.AddVerificationButton(0,
                PCSWMM.Properties.Resources.greenCheckMark48,
                Localizer2.GetLocalizedString("604"),
                string.Format(msg0, fldRim.LongName));

            taskDlg.AddVerificationButton(1,
                PCSWMM.Properties.Resources.cancel48,
                Localizer2.GetLocalizedString("32"),
                string.Format(msg1, this.LongName, fldRim.LongName));

            taskDlg.SetOptions(null, string.Format(msg2, this.LongName), null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 0);
            int ret = taskDlg.show();

            // Button 0 is the accept choice. Any other result, such as the cancel button,
            // declines.
            if (ret != 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Injects the rim elevation expressions into the node layers.
        /// </summary>
        private void FlowTrack_RimElev_UpdateExpr()
        {
            FormMain main = AppContext.MainForm;
            TField fldHt;
            TField fldRim;

            // Visits object types 1, 3 and 4, skipping 2. Layers that are not open, or that lack
            // either field, are left alone.
            for (int i = 1; i <= 4; i++)
            {
                if (i != 2)
                {

                    TatukGIS.NDK.TGIS_LayerVector mLayer = (TatukGIS.NDK.TGIS_LayerVector)main.ViewerWnd.Get(AppConstants.ObjectTypeNames[i]);

                    if (mLayer != null)
                    {
                        LayerFieldConfig attrs = VectorLayerExtensions.GetOrCreateLayerWrapper(mLayer);
                        fldRim = attrs.GetFieldFromDictionary("RimElev");
                        fldHt = attrs.GetFieldFromDictionary("Depth");

                        if (fldHt != null && fldRim != null)
                        {
                            // Depth becomes plain entry, and RimElev becomes an expression field
                            // that uses the depth-sum favorite.
                            fldHt.expressionCache = null;
                            fldHt.Expression = null;
                            fldHt.DataEntryType = 0;
                            fldRim.DataEntryType = 2;
                            fldRim.Expression = LayerFieldConfig.DepthSumFavorite;
                        }
                    }
                }
            }
            // The flag is persisted in the registry so the choice holds in later sessions.
            main.ShowNotes = true;

            // Persist the setting
            AppHelpers.WriteRegistryObject(null, "General", "Update Rim Elev", main.ShowNotes);
        }

        /// <summary>
        /// Switch from None, Default, Look-up to expression.
        /// </summary>
        internal bool ConfirmClearExpression(int index)
        {
            FormMain formMain = AppContext.MainForm;
            string msg = string.Format(Localizer2.GetLocalizedString("8750"), this.LongName, formMain.GetShortNameAt(index)) + "\r\n\r\n"
                + Localizer2.GetLocalizedString("1448") + AppConstants.QuestionMarkText();
            // Any answer other than Yes leaves the field unchanged and returns false.
            if (FormMessage.ShowTextWithKindAndIcon(msg, MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
            {
                return false;
            }
            // The cached parse is cleared with the expression so no stale result remains.
            this.expressionCache = null;
            this.Expression = null;
            this.DataEntryType = 0;

            if (formMain.IsSwmmEngine() || formMain.IsEpanetEngine())
            {
                // Views refresh only under the SWMM or EPANET engine, and only when the attribute
                // table exists.
                if (formMain.AttributeTable != null)
                {
                    formMain.AttributeTable.RefreshData();
                    formMain.HydraulicPanel.RefreshPanel();
                }
            }
            return true;
        }
        /// <summary>
        /// Inject expressions for conduit flow length, but ask permission first.
        /// </summary>
        internal bool ConfirmWidthExpression(LayerFieldConfig attrs)
        {
            FormMain main = AppContext.MainForm;
            // Applies to a Width field whose expression kind is Option4, moving the work to the
            // layer's Length field. Expression must not be null here. Any other field gets the
            // plain clear prompt, using short-name index 0.
            if (this.Expression.ExprType == LevelKind.Option4 && AppHelpers.EqualsIgnoreCaseTrimmed(this.Name, "Width"))
            {
                // The layer must have a Length field, because its long name is read for the dialog
                // text.
                TField fldLength = attrs.GetFieldFromDictionary("Length");
                string msg0 = Localizer2.GetLocalizedString("8757");
                string msg1 = Localizer2.GetLocalizedString("8759");
                string msg2 = Localizer2.GetLocalizedString("8760");

                TaskDialog taskDlg = new TaskDialog(main);
                taskDlg.AddVerificationButton(0,
                    PCSWMM.Properties.Resources.greenCheckMark48,
                    Localizer2.GetLocalizedString("604"),
                    string.Format(msg0, fldLength.LongName));

                taskDlg.AddVerificationButton(1,
                    PCSWMM.Properties.Resources.cancel48,
                    Localizer2.GetLocalizedString("32"),
                    string.Format(msg1, this.LongName, fldLength.LongName));

                taskDlg.SetOptions(null, string.Format(msg2, this.LongName), null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 0);
                int ret = taskDlg.show();
                // Only button 0 proceeds.
                if (ret != 0)
                {
                    return false;
                }

                // Injects expressions for conduit flow length. //                
                this.expressionCache = null;
                this.Expression = null;
                this.DataEntryType = 0;

                fldLength.DataEntryType = 2;
                fldLength.Expression = LayerFieldConfig.LengthFavorite;

                // The choice is stored under "Update Flow Length" and persisted in the registry.
                main.IsMapReady = true;
                AppHelpers.WriteRegistryObject(null, "General", "Update Flow Length", main.IsMapReady);
            }
            else
            {
                if (ConfirmClearExpression(0) == false)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Assigns the attribute info.
        /// </summary>
        internal void CopyPropertiesFrom(TField attrInfo)
        {
            // Null strings in the source never overwrite. Entry type, decimals, viewer editing and
            // currency are always copied. The source's Units is copied after token expansion
            // because it is read through the getter.
            if (attrInfo != null)
            {
                if (attrInfo.LongName != null) { this.LongName = attrInfo.LongName; }
                if (attrInfo.Units != null) { this.Units = attrInfo.Units; }
                if (attrInfo.Description != null) { this.Description = attrInfo.Description; }
                if (attrInfo.Category != null) { this.Category = attrInfo.Category; }
                if (attrInfo.Default != null) { this.Default = attrInfo.Default; }
                this.DataEntryType = attrInfo.DataEntryType;
                this.FracDigits = attrInfo.FracDigits;
                this.EditInViewer = attrInfo.EditInViewer;
                this.IsCurrency = attrInfo.IsCurrency;
                if (attrInfo.Lookups != null && attrInfo.Lookups.Count > 0)
                {
                    // The lookup list is shared with the source, not copied, and any non-empty
                    // list forces lookup entry. So a source with DataEntryType 2 and lookups
                    // yields 1 here.
                    this.Lookups = attrInfo.Lookups;
                    this.DataEntryType = 1;
                }
            }
        }
        #endregion Methods

        #region Properties

        public bool IsReadonly
        {
            get
            {
                // Computed fields and fields marked with entry type 3 cannot be edited by hand.
                return (this.IsExpression || this.DataEntryType == 3);
            }
        }

        public bool IsExpression
        {
            get
            {
                bool value = false;
                // Entry type 2 alone is not enough; the expression text must also exist.
                if (this.DataEntryType == 2)
                {
                    if (this.Expression != null && this.Expression.Expression != null)
                    {
                        value = true;
                    }
                }
                return value;
            }
        }

        internal bool IsNumeric
        {
            get { return this.FieldType == TatukGIS.NDK.TGIS_FieldType.Float || this.FieldType == TatukGIS.NDK.TGIS_FieldType.Number; }
        }

        internal string PCSWMMType
        {
            get
            {
                string type = string.Empty;
                // Text fields become "TextBox" when they can be edited in the viewer, and Float
                // fields become "Currency" when marked as money. Types not listed give an empty
                // string.
                switch (this.FieldType)
                {
                    case TatukGIS.NDK.TGIS_FieldType.String:
                        if (this.EditInViewer)
                        {
                            type = "TextBox";
                        }
                        else
                        {
                            type = "Text";
                        }
                        break;
                    case TatukGIS.NDK.TGIS_FieldType.Number: type = "Integer"; break;
                    case TatukGIS.NDK.TGIS_FieldType.Float:
                        if (this.IsCurrency)
                            type = "Currency";
                        else
                            type = "Number";
                        break;
                    case TatukGIS.NDK.TGIS_FieldType.Boolean: type = "Boolean"; break;
                    case TatukGIS.NDK.TGIS_FieldType.Date: type = "Date"; break;
                }
                return type;
            }
        }

        internal void EnsureEditable()
        {
            // Result fields and read-only fields throw a plain Exception that names the field.
            if (this.IsResults || this.IsPCSWMMResults || this.IsReadonly )
            {
                throw new Exception( string.Format("Field '{0}' is readonly.", this.Name ));
            }
        }

        /// <summary>
        /// Returns the typed value.  Assumes all validation checks have passed.
        /// </summary>        
        internal object FormatNumericValue( object value )
        {
            // Non-numeric fields return the value untouched.
            if( this.IsNumeric )
            {
                double dVal;
                if (value is double)
                {
                    dVal = (double)value;
                    value = ConversionExtensions.RoundPrecise( dVal, this.FracDigits );
                }                
                else if(value != null && !string.IsNullOrEmpty(value.ToString()))
                {
                    dVal = Convert.ToDouble(value);
                    value = ConversionExtensions.RoundPrecise(dVal, this.FracDigits);
                }
                else
                {
                    // A null or empty value becomes a boxed int 0, not a double.
                    value = 0;
                }
            }
            return value;
        }

        /// <summary>
        /// Forces the decimal into a precision that will be shared by the database and shapefile.
        /// </summary>
        internal void ClampFracDigits()
        {
            // Keeps FracDigits in the range 0 to Max_Decimals, so -1 becomes 0 and 12 becomes 9.
            if( this.FracDigits < 0 )
            {
                this.FracDigits = 0;
                return;
            }
            if( this.FracDigits > TField.Max_Decimals )
            {
                this.FracDigits = TField.Max_Decimals;
            }
        }

        /// <summary>
        /// Converts a value, assumed to be a double type, into currency.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="currency"></param>
        /// <returns></returns>
        internal bool FormatCurrency( object value, out string currency )
        {
            // Formatting needs a currency field, non-empty units, a value that converts to double,
            // and a culture matching those units. For example, 1234.5 is formatted with the "C"
            // pattern of that culture. In every other case the output is null and the result
            // false.
            if(IsCurrency && !string.IsNullOrEmpty(this.Units))
            {
                double dbl;
                if (AppHelpers.TryToDouble(value, out dbl))
                {
                    CultureInfo ci;
                    if (this.TryGetCulture(out ci))
                    {
                        currency = dbl.ToString("C", ci);
                        return true;
                    }
                }
            }
            currency = null;
            return false;
        }

        internal bool TryParseCurrency(object value, out double number)
        {
            CultureInfo ci;
            if (IsCurrency && !string.IsNullOrEmpty(this.Units) && this.TryGetCulture(out ci))
            {
                // NumberStyles.Currency allows the culture's symbol, group separators and
                // parentheses. A null value is passed as null text and fails to parse.
                return double.TryParse(value != null ? value.ToString() : null, NumberStyles.Currency, ci, out number);
            }
            number = 0.0;
            return false;
        }

        internal bool TryGetCulture(out CultureInfo cultureInfo)
        {
            // Units equal to the current currency symbol use the thread culture. Otherwise they
            // are looked up as a key in the currency-culture table, and a miss gives null and
            // false.
            if (this.Units == Localizer2.GetCurrencySymbol())
            {
                cultureInfo = Localizer2.GetThreadCulture();
                return true;
            }
            else if( AppConstants.CurrencyCultures().TryGetValue( this.Units, out cultureInfo ) )
            {
                return true;
            }
            cultureInfo = null;
            return false;
        }

        #endregion Properties
    }
}
