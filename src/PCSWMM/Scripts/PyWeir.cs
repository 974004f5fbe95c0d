/*
 * Exposes the weir fields of a link to scripts as typed properties. Each property reads one slot
 * of TheLink.Data, found by casting a swmm_input_format_weir_id_order member to an int index, so
 * that enum's order must match the stored field order. Numeric fields are returned through
 * AppHelpers.ParseDoubleOrZero, while choice and name fields return the stored string unchanged.
 * Every setter passes the same slot index, plus the edit source from
 * FieldCatalog.ScriptEditSource(), to a PyLink helper: SetValueField for numbers, SetListField
 * with a list of choices for choice fields, and SetNameField for the curve reference.
 */
using System;
using PCSWMM;


namespace PCSWMM.Scripts
{
    public class PyWeir : PyLink
    {
        /// <summary>
        /// Type is a choice field: the getter returns the raw stored text, and the setter passes
        /// FieldCatalog.List_Weir_Type as the list of choices for the new value.
        /// </summary>
        public string Type
        {
            get
            {
                return TheLink.Data[(int)swmm_input_format_weir_id_order.type];
            }
            set
            {
                SetListField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.type,FieldCatalog.List_Weir_Type,value);
            }
        }
        /// <summary>
        /// Numeric properties are typed Object, so a script may assign a number or text, and the
        /// setter forwards it unchanged to SetValueField. The getter parses the stored string again
        /// on every read and keeps no cached value.
        /// </summary>
        public Object Height
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(TheLink.Data[(int)swmm_input_format_weir_id_order.height]);
            }
            set
            {
                SetValueField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.height, value);
            }
        }
        public Object Length
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(TheLink.Data[(int)swmm_input_format_weir_id_order.length]);
            }
            set
            {
                SetValueField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.length, value);
            }
        }
        public Object SideSlope
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(TheLink.Data[(int)swmm_input_format_weir_id_order.side_slope]);
            }
            set
            {
                SetValueField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.side_slope, value);
            }
        }
        public Object InletOffset
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(TheLink.Data[(int)swmm_input_format_weir_id_order.inlet_offset]);
            }
            set
            {
                SetValueField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.inlet_offset, value);
            }
        }
        public Object DischargeCoeff
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(TheLink.Data[(int)swmm_input_format_weir_id_order.discharge_coeff]);
            }
            set
            {
                SetValueField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.discharge_coeff, value);
            }
        }
        /// <summary>
        /// FlapGate returns the stored text without parsing, and its setter takes its choices from
        /// FieldCatalog.List_Flap_Gate.
        /// </summary>
        public string FlapGate
        {
            get
            {
                return TheLink.Data[(int)swmm_input_format_weir_id_order.flap_gate];
            }
            set
            {
                SetListField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.flap_gate,FieldCatalog.List_Flap_Gate,value);
            }
        }
        public Object EndContractions
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(TheLink.Data[(int)swmm_input_format_weir_id_order.end_contractions]);
            }
            set
            {
                SetValueField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.end_contractions, value);
            }
        }
        public Object EndCoeff
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(TheLink.Data[(int)swmm_input_format_weir_id_order.end_coeff]);
            }
            set
            {
                SetValueField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.end_coeff, value);
            }
        }
        /// <summary>
        /// CanSurcharge reads and writes the surcharge slot. Like FlapGate, its setter takes its
        /// choices from FieldCatalog.List_Flap_Gate.
        /// </summary>
        public string CanSurcharge
        {
            get
            {
                return TheLink.Data[(int)swmm_input_format_weir_id_order.surcharge];
            }
            set
            {
                SetListField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.surcharge,FieldCatalog.List_Flap_Gate,value);
            }
        }
        public Object RoadWidth
        {
            get
            {
                return AppHelpers.ParseDoubleOrZero(TheLink.Data[(int)swmm_input_format_weir_id_order.road_width]);
            }
            set
            {
                SetValueField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.road_width, value);
            }
        }
        /// <summary>
        /// The road surface setter takes its choices from FieldCatalog.List_Weir_Surface, and the
        /// getter returns the raw stored text.
        /// </summary>
        public string RoadSurfaceType
        {
            get
            {
                return TheLink.Data[(int)swmm_input_format_weir_id_order.road_surface];
            }
            set
            {
                SetListField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.road_surface,FieldCatalog.List_Weir_Surface,value);
            }
        }
        /// <summary>
        /// Curve holds a name reference, so its setter goes through SetNameField and passes no list
        /// of choices. The getter returns the stored name text.
        /// </summary>
        public string Curve
        {
            get
            {
                return TheLink.Data[(int)swmm_input_format_weir_id_order.curve];
            }
            set
            {
                SetNameField(FieldCatalog.ScriptEditSource(),(int)swmm_input_format_weir_id_order.curve, value);
            }
        }
        /// <summary>
        /// The link and project go straight to the PyLink constructor, which supplies TheLink to
        /// every property above. Because this constructor is internal, only code in this assembly
        /// can create the wrapper.
        /// </summary>
        internal PyWeir(TLink aLink, TBaseProject project)
            : base(aLink, project)
        {
        }
    }
}
