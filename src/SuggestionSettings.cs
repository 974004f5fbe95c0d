/*
 * Holds the suggestion options as plain fields. The constructor fills them from the registry
 * section "Suggestions", and SaveSettings writes them back. Callers change the fields directly,
 * and nothing is stored until SaveSettings is called.
 */
using PCSWMM.Enums;
using System;
using System.Linq;

public class SuggestionSettings
{
    /// <summary>
    /// Every key below lives under this one section. SaveSettings repeats most of these names as
    /// literals, so a renamed key must change in both places or saved values will stop being read
    /// back.
    /// </summary>
    private const string SettingsSection = "Suggestions";
    private const string UseXSectionKey = "Use XSection";
    private const string UseDiameterKey = "Use Diameter";
    private const string UseRoughnessKey = "Use Roughness";
    private const string UseSlopeKey = "Use Slope";
    private const string UseTransectKey = "Use Transect";
    private const string UseShapeCurveKey = "Use ShapeCurve";
    private const string DiameterToleranceKey = "Diameter Tolerance";
    private const string RoughnessToleranceKey = "Roughness Tolerance";
    private const string SlopeToleranceKey = "Slope Tolerance";
    private const string PreferenceKey = "Preference";

    internal bool UseXSection;
    internal bool UseDiameter;

    internal bool UseRoughness;
    internal bool UseSlope;
    internal bool UseTransect;
    internal bool UseShapeCurve;

    internal double DiameterTolerance;
    internal double RoughnessTolerance;
    internal double SlopeTolerance;

    internal JoinPreference JoinPreference;

    /// <summary>
    /// Because the constructor loads the settings, each new instance starts from the last saved
    /// state.
    /// </summary>
    internal SuggestionSettings() { LoadSettings(); }

    /// <summary>
    /// Load settings from the registry
    /// </summary>
    private void LoadSettings()
    {
        // The last argument is the default passed for each key: the Use flags default to true
        // except Transect and ShapeCurve, and the tolerances default to 0, 10 and 0.005.
        UseXSection = AppHelpers.ReadRegistryBool(null, SettingsSection, UseXSectionKey, true);
        UseDiameter = AppHelpers.ReadRegistryBool(null, SettingsSection, UseDiameterKey, true);

        // Tolerances are saved and read as doubles.
        DiameterTolerance = AppHelpers.ReadRegistryDouble(null, SettingsSection, DiameterToleranceKey, 0);

        UseRoughness = AppHelpers.ReadRegistryBool(null, SettingsSection, UseRoughnessKey, true);
        RoughnessTolerance = AppHelpers.ReadRegistryDouble(null, SettingsSection, RoughnessToleranceKey, 10);

        UseSlope = AppHelpers.ReadRegistryBool(null, SettingsSection, UseSlopeKey, true);
        SlopeTolerance = AppHelpers.ReadRegistryDouble(null, SettingsSection, SlopeToleranceKey, 0.005);

        UseTransect = AppHelpers.ReadRegistryBool(null, SettingsSection, UseTransectKey, false);

        UseShapeCurve = AppHelpers.ReadRegistryBool(null, SettingsSection, UseShapeCurveKey, false);

        // The preference is stored as the enum member's name, which matches what SaveSettings
        // writes with ToString.
        string preference = AppHelpers.ReadRegistryString(null, SettingsSection, PreferenceKey, JoinPreference.ShorterConduit.ToString());
        try
        {
            // Enum.Parse here is case-sensitive and throws on text that names no member, such as a
            // stored value edited by hand.
            JoinPreference = (JoinPreference)Enum.Parse(typeof(JoinPreference), preference);
        }
        catch
        {
            // Any parse failure falls back to ShorterConduit, the same value used as the read
            // default.
            JoinPreference = JoinPreference.ShorterConduit;
        }
    }
    /// <summary>
    /// Save settings to the registry
    /// </summary>
    internal void SaveSettings()
    {
        AppHelpers.WriteRegistryObject(null, SettingsSection, UseXSectionKey, UseXSection);
        AppHelpers.WriteRegistryObject(null, "Suggestions", "Use Diameter", UseDiameter);
        // Tolerances go through the double writer, which pairs with ReadRegistryDouble in
        // LoadSettings.
        AppHelpers.WriteRegistryDouble(null, "Suggestions", "Diameter Tolerance", DiameterTolerance);
        AppHelpers.WriteRegistryObject(null, "Suggestions", "Use Roughness", UseRoughness);
        AppHelpers.WriteRegistryDouble(null, "Suggestions", "Roughness Tolerance", RoughnessTolerance);
        AppHelpers.WriteRegistryObject(null, "Suggestions", "Use Slope", UseSlope);
        AppHelpers.WriteRegistryDouble(null, "Suggestions", "Slope Tolerance", SlopeTolerance);
        AppHelpers.WriteRegistryObject(null, "Suggestions", "Use Transect", UseTransect);
        AppHelpers.WriteRegistryObject(null, "Suggestions", "Use ShapeCurve", UseShapeCurve);
        AppHelpers.WriteRegistryString(null, "Suggestions", "Preference", JoinPreference.ToString());
    }
}
