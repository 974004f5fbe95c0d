/*
 * Wraps one layer attribute definition (a TField) for Python scripts. The public constructor turns
 * a type keyword and a width into a TatukGIS field description. The internal constructor wraps a
 * field that already exists. Property setters write straight into the wrapped field, and most of
 * them first reject system fields and call the main form's SaveAll. AddFieldToLayer puts the field
 * onto a vector layer, and by that point a currency field must already have units.
 */
using System;
using PCSWMM.LyrProp;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    public class PyAttribute
    {
        public PyAttribute(string fieldName,
            string fieldType,
            int stringWidth = 50)
        {
            // TGIS_FieldInfo carries only the storage type and width, so getField reports
            // "textbox" and "currency" through out flags, which are applied to the TField once it
            // is built.
            TGIS_FieldInfo fld_info = getField(fieldName, fieldType, stringWidth, out bool isTextbox, out bool isCurrency);
            field = new TField(fld_info);
            if (isTextbox) { field.EditInViewer = true; }
            if (isCurrency) { field.IsCurrency = true; }
        }

        /// <summary>
        /// Wraps a field that already exists, so no type keyword is parsed here.
        /// </summary>
        internal PyAttribute(TField field) => this.field = field;

        private TField field;

        public override string ToString() => Name;

        public string Name { get { return this.field?.Name; } }

        public string Type { get { return this.field?.PCSWMMType; } }

        public int Width { get { return this.field.Width; } }

        public bool IsSystem { get { return this.field.IsSystem; } }

        /// <summary>
        /// True maps to DataEntryType 3 and false maps to 0. SaveAll runs only when that value
        /// actually changes, so setting the same value twice saves once. System fields throw before
        /// any change, even when the value is false.
        /// </summary>
        public bool Readonly
        {
            get => this.field.IsReadonly;
            set
            {
                if (this.field.IsSystem)
                { throw new Exception(Localizer2.GetLocalizedString("10829")); }
                int readOnlyType = 0;
                if (value)
                { readOnlyType = 3; }
                if (this.field.DataEntryType != readOnlyType)
                {
                    this.field.DataEntryType = readOnlyType;
                    AppContext.MainForm.SaveAll();
                }
            }
        }
        /// <summary>
        /// Guard shared by most setters: it throws for a system attribute and otherwise calls
        /// SaveAll before the caller assigns its new value.
        /// </summary>
        private void checkSystemField()
        {
            if (this.field.IsSystem)
            { throw new Exception($"'{Name}' is system attribute."); }
            AppContext.MainForm.SaveAll();
        }
        public string Category
        {
            get => this.field?.Category;
            set
            {
                checkSystemField();
                this.field.Category = value;
            }
        }

        public string UserFriendlyName
        {
            get => this.field?.LongName;
            set
            {
                checkSystemField();
                this.field.LongName = value;
            }
        }

        public string Units
        {
            get => this.field?.Units;
            set
            {
                checkSystemField();
                if (this.field.IsCurrency)
                {
                    // On a currency field the units must be a key of CurrencyCultures, and null or
                    // empty also throws. Any other field accepts any value, including null.
                    if (string.IsNullOrEmpty(value) || !AppConstants.CurrencyCultures().ContainsKey(value))
                    { throw new Exception(string.Format(Localizer2.GetLocalizedString("10851"), this.field.Name)); }
                }
                this.field.Units = value;
            }
        }

        public string Description
        {
            get => this.field?.Description;
            set
            {
                checkSystemField();
                this.field.Description = value;
            }
        }

        public int Decimals
        {
            get => this.field.FracDigits;
            set
            {
                // ClampFracDigits runs after the assignment and pulls an out-of-range count back
                // into range. This setter has no system-field guard.
                this.field.FracDigits = value;
                this.field.ClampFracDigits();
            }
        }

        public string DefaultValue
        {
            get => this.field?.Default;
            set
            {
                checkSystemField();
                this.field.Default = value;
            }
        }
        /// <summary>
        /// The getter returns the lookups as an array. The setter accepts any sequence that
        /// GetArray can read. An empty sequence leaves both the lookups and DataEntryType
        /// unchanged, while a non-empty one sets DataEntryType to 1 and replaces the whole list.
        /// </summary>
        public object ValueList
        {
            get => this.field.Lookups.ToArray();
            set
            {
                checkSystemField();
                var lookup = PCSWMMpy.GetArray<object>(value);
                if (lookup.Count > 0)
                {
                    this.field.DataEntryType = 1;
                    this.field.Lookups.Clear();
                    foreach (var item in lookup)
                    {
                        string val = item?.ToString();
                        // A null or empty item throws mid-loop, after Clear and after the earlier
                        // items were added.
                        if (string.IsNullOrEmpty(val))
                        { throw new Exception(Localizer2.GetLocalizedString("5444")); }
                        this.field.Lookups.Add(val);
                    }
                }
            }
        }

        /// <summary>
        /// Matches the keyword case-insensitively. For example, "Currency" becomes "currency",
        /// which gives Float, width 32, 5 decimals and isCurrency true. Only "text" and "textbox"
        /// use stringWidth. A null keyword stays null, reaches the default branch and throws.
        /// </summary>
        private static TGIS_FieldInfo getField(string fieldName, string fieldType, int stringWidth, out bool isTextbox, out bool isCurrency)
        {
            var fld_info = new TGIS_FieldInfo()
            {
                Name = fieldName,
                NewName = fieldName
            };
            fieldType = fieldType?.ToLower();
            isTextbox = false;
            isCurrency = false;

            switch (fieldType)
            {
                case "currency":
                case "number":
                    fld_info.FieldType = TGIS_FieldType.Float;
                    fld_info.Width = 32;
                    fld_info.Decimal = 5;
                    isCurrency = fieldType == "currency";
                    break;
                case "text":
                    fld_info.FieldType = TGIS_FieldType.String;
                    fld_info.Width = stringWidth;
                    break;
                case "textbox":
                    fld_info.FieldType = TGIS_FieldType.String;
                    fld_info.Width = stringWidth;
                    isTextbox = true;
                    break;
                case "integer":
                    fld_info.FieldType = TGIS_FieldType.Number;
                    fld_info.Width = 20;
                    fld_info.Decimal = 0;
                    break;
                case "boolean":
                    fld_info.FieldType = TGIS_FieldType.Boolean;
                    fld_info.Width = 1;
                    break;
                case "date":
                    fld_info.FieldType = TGIS_FieldType.Date;
                    fld_info.Width = 8;
                    break;
                default:
                    throw new Exception("Invalid attribute type: " + fieldType);
            }

            return fld_info;
        }
        internal void AddFieldToLayer(TGIS_LayerVector layer_vector)
        {
            // A currency field cannot be added without units, which are set through the Units
            // property.
            if (this.field.IsCurrency && string.IsNullOrEmpty(this.field.Units))
            { throw new Exception("Field units is not specified for the currency field: " + Name); }

            VectorLayerExtensions.AddOrMergeField(layer_vector, this.field);
        }
    }
}
