/*
 * Tables of field names and format codes for the parts of a UF radar record, held as static data
 * for reading code to walk. Each two-column table pairs a field name with a code: "h" equals
 * FormatShort, and codes such as "2s" and "8s" are the other kind used. The order of rows matters
 * to any reader that takes fields one after another, and the order of SweepModes matters to any
 * lookup by position.
 */
namespace PCSWMM
{
    internal class UfFieldSpecs
    {
        /// <summary>
        /// Eight mode names; a lookup by number depends on this order.
        /// </summary>
        internal static readonly string[] SweepModes = new string[]
        {
            "calibration",
            "ppi",
            "coplane",
            "rhi",
            "vpt",
            "target",
            "manual",
            "idle"
        };
        /// <summary>
        /// Main header fields in their listed order, from uf_string to missing_data_value; most are
        /// "h" entries, and the name and time-zone fields use string codes.
        /// </summary>
        internal static readonly string[,] UfHeaderFields = new string[,]
        {
            {"uf_string",			"2s"},
            {"record_length",		"h"},
            {"offset_optional_header",	"h"},
            {"offset_local_use_header",	"h"},
            {"offset_data_header",	"h"},
            {"record_number",		"h"},
            {"volume_number",		"h"},
            {"ray_number",		"h"},
            {"ray_record_number",	"h"},
            {"sweep_number",		"h"},
            {"radar_name",		"8s"},
            {"site_name",		"8s"},
            {"latitude_degrees",	"h"},
            {"latitude_minutes",	"h"},
            {"latitude_seconds",	"h"},
            {"longitude_degrees",	"h"},
            {"longitude_minutes",	"h"},
            {"longitude_seconds",	"h"},
            {"height_above_sea_level","h"},
            {"year",			"h"},
            {"month",			"h"},
            {"day",			"h"},
            {"hour",			"h"},
            {"minute",			"h"},
            {"second",			"h"},
            {"time_zone",		"2s"},
            {"azimuth",			"h"},
            {"elevation",		"h"},
            {"sweep_mode",		"h"},
            {"fixed_angle",		"h"},
            {"sweep_rate",		"h"},
            {"generation_year",		"h"},
            {"generation_month",	"h"},
            {"generation_day",		"h"},
            {"generation_facility_name","8s"},
            {"missing_data_value",	"h"},
        };

        /// <summary>
        /// Site entries pair two 8s text fields with "h" angle, time and flag entries.
        /// </summary>
        internal static readonly string[,] UfSiteFields = new string[,]
        {
            {"project_name",		"8s"},
            {"baseline_azimuth",	"h"},
            {"baseline_elevation",	"h"},
            {"volume_hour",		"h"},
            {"volume_minute",		"h"},
            {"volume_second",		"h"},
            {"tape_name",		"8s"},
            {"flag",			"h"}
        };
        /// <summary>
        /// Three count fields, each an "h" entry.
        /// </summary>
        internal static readonly string[,] UfRayFields = new string[,]
        {
            {"ray_nfields",		"h"},
            {"ray_nrecords",		"h"},
            {"record_nfields",		"h"},
        };

        /// <summary>
        /// Each data entry pairs a "2s" type code with an "h" field header offset.
        /// </summary>
        internal static readonly string[,] UfDataFields = new string[,]
        {
            {"data_type",		"2s"},
            {"offset_field_header",	"h"},
        };

        /// <summary>
        /// Per-field entries, mostly "h", with three "2s" text codes for threshold_data and
        /// edit_code.
        /// </summary>
        internal static readonly string[,] UfMomentFields = new string[,]
        {
            {"data_offset",		"h"},
            {"scale_factor",		"h"},
            {"range_start_km",		"h"},
            {"range_start_m",		"h"},
            {"range_spacing_m",		"h"},
            {"nbins",			"h"},
            {"pulse_width_m",		"h"},
            {"beam_width_h",		"h"},
            {"beam_width_v",		"h"},
            {"bandwidth",		"h"},
            {"polarization",		"h"},
            {"wavelength_cm",		"h"},
            {"sample_size",		"h"},
            {"threshold_data",		"2s"},
            {"threshold_value",		"h"},
            {"scale",			"h"},
            {"edit_code",		"2s"},
            {"prt_ms",			"h"},
            {"bits_per_bin",		"h"},
        };

        internal static readonly string[,] UfSpareFields = new string[,]
        {
            {"nyquist",			"h"},
            {"spare",			"h"},
        };

        /// <summary>
        /// Code for the short fields, the same string as the "h" entries in the tables above.
        /// </summary>
        internal const string FormatShort = "h";
    }
}
