/*
 * Renames legacy attribute fields in the main form's map layers to names of at most ten
 * characters, keeping each field's width and decimal count. A static table holds one row of fixed
 * old/new pairs per layer, matched by position to AppConstants.ObjectTypeNames, plus a separate
 * set for velocity fields. Names built from a prefix and the keys of project lists 26 and 27 are
 * handled by cutting them to their first ten characters. Every rename goes through
 * RenameFieldIfNeeded, so repeating a call renames nothing further, and HasLegacyFields tests the
 * same condition without renaming.
 */
using System.Collections.Generic;
using TatukGIS.NDK;

internal class LayerFieldMigrator
{
    private FormMain formMain;

    /// <summary>
    /// Row i lists the renames for the layer named AppConstants.ObjectTypeNames[i]; rows differ in
    /// length, from four to ten pairs.
    /// </summary>
    private static FieldMapping[][] layerMappings;

    /// <summary>
    /// Renames for velocity result fields; RenameVelocityFields applies only the first,
    /// ProcessLayer all three.
    /// </summary>
    private static FieldMapping[] velocityMappings;

    private const int DefaultLayerIndex = 0;

    /// <summary>
    /// Fills both tables once, before the class is first used; the null checks leave a table that
    /// is already set untouched.
    /// </summary>
    static LayerFieldMigrator()
    {
        if (layerMappings == null)
        {
            layerMappings = new FieldMapping[10][];

            layerMappings[0] = new FieldMapping[8];
            layerMappings[0][0] = new FieldMapping("DESCRIPTION", "Descript");
            layerMappings[0][1] = new FieldMapping("LIDCONTROLS", "LIDCtrls");
            layerMappings[0][2] = new FieldMapping("SUCTIONHEAD", "SuctHead");
            layerMappings[0][3] = new FieldMapping("INITDEFICIT", "InitDefict");
            layerMappings[0][4] = new FieldMapping("SURFACEELEV", "SurElev");
            layerMappings[0][5] = new FieldMapping("GROUNDWATER", "GrndWater");
            layerMappings[0][6] = new FieldMapping("TOTALPRECIP", "TOTPRECIP");
            layerMappings[0][7] = new FieldMapping("RUNOFFCOEFF", "RUNOFFCOEF");

            layerMappings[1] = new FieldMapping[7];
            layerMappings[1][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[1][1] = new FieldMapping("BASEPATTERN", "BASEPATTRN");
            layerMappings[1][2] = new FieldMapping("SCALEFACTOR", "SCALEFACTR");
            layerMappings[1][3] = new FieldMapping("TOTALINFLOW", "TOTINFLOW");
            layerMappings[1][4] = new FieldMapping("HRSSURCHARG", "HRSSURCHAR");
            layerMappings[1][5] = new FieldMapping("MAXHEIGHTAC", "MAXSURCHAR");
            layerMappings[1][6] = new FieldMapping("TOTFLOODVOL", "TOTFLDVOL");

            layerMappings[2] = new FieldMapping[8];
            layerMappings[2][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[2][1] = new FieldMapping("BASEPATTERN", "BASEPATTRN");
            layerMappings[2][2] = new FieldMapping("SCALEFACTOR", "SCALEFACTR");
            layerMappings[2][3] = new FieldMapping("TOTALINFLOW", "TOTINFLOW");
            layerMappings[2][4] = new FieldMapping("HRSSURCHARG", "HRSSURCHAR");
            layerMappings[2][5] = new FieldMapping("MAXHEIGHTAC", "MAXSURCHAR");
            layerMappings[2][6] = new FieldMapping("TOTFLOODVOL", "TOTFLDVOL");
            layerMappings[2][7] = new FieldMapping("FLOWFREQPCT", "FLOWFREQ");

            layerMappings[3] = new FieldMapping[9];
            layerMappings[3][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[3][1] = new FieldMapping("MAXDIVDEPTH", "MAXDIVDEPT");
            layerMappings[3][2] = new FieldMapping("COEFFICIENT", "COEFF");
            layerMappings[3][3] = new FieldMapping("BASEPATTERN", "BASEPATTRN");
            layerMappings[3][4] = new FieldMapping("SCALEFACTOR", "SCALEFACTR");
            layerMappings[3][5] = new FieldMapping("TOTALINFLOW", "TOTINFLOW");
            layerMappings[3][6] = new FieldMapping("HRSSURCHARG", "HRSSURCHAR");
            layerMappings[3][7] = new FieldMapping("MAXHEIGHTAC", "MAXSURCHAR");
            layerMappings[3][8] = new FieldMapping("TOTFLOODVOL", "TOTFLDVOL");

            layerMappings[4] = new FieldMapping[10];
            layerMappings[4][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[4][1] = new FieldMapping("COEFFICIENT", "COEFF");
            layerMappings[4][2] = new FieldMapping("BASEPATTERN", "BASEPATTRN");
            layerMappings[4][3] = new FieldMapping("SCALEFACTOR", "SCALEFACTR");
            layerMappings[4][4] = new FieldMapping("SUCTIONHEAD", "SUCTHEAD");
            layerMappings[4][5] = new FieldMapping("INITDEFICIT", "INITDEFICT");
            layerMappings[4][6] = new FieldMapping("TOTALINFLOW", "TOTINFLOW");
            layerMappings[4][7] = new FieldMapping("HRSSURCHARG", "HRSSURCHAR");
            layerMappings[4][8] = new FieldMapping("MAXHEIGHTAC", "MAXSURCHAR");
            layerMappings[4][9] = new FieldMapping("TOTFLOODVOL", "TOTFLDVOL");

            layerMappings[5] = new FieldMapping[10];
            layerMappings[5][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[5][1] = new FieldMapping("INLETOFFSET", "INOFFSET");
            layerMappings[5][2] = new FieldMapping("INITIALFLOW", "INITFLOW");
            layerMappings[5][3] = new FieldMapping("ENTRYLOSSCO", "ENTLOSSCO");
            layerMappings[5][4] = new FieldMapping("CULVERTCODE", "CULVRTCODE");
            layerMappings[5][5] = new FieldMapping("TIMEMAXFLOW", "TIMEMAXFLW");
            layerMappings[5][6] = new FieldMapping("MAXVELOCITY", "MAXVELOCIT");
            layerMappings[5][7] = new FieldMapping("HRSFULLBOTH", "FULLBOTH");
            layerMappings[5][8] = new FieldMapping("HRSFULLDOWN", "FULLDOWN");
            layerMappings[5][9] = new FieldMapping("HRSABNORMAL", "FULLNORMAL");

            layerMappings[6] = new FieldMapping[5];
            layerMappings[6][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[6][1] = new FieldMapping("TIMEMAXFLOW", "TIMEMAXFLW");
            layerMappings[6][2] = new FieldMapping("PERCENTPUMP", "PERCENTPMP");
            layerMappings[6][3] = new FieldMapping("NUMSTARTUPS", "NUMSTARTUP");
            layerMappings[6][4] = new FieldMapping("TOTALVOLUME", "TOTALVOLUM");

            layerMappings[7] = new FieldMapping[4];
            layerMappings[7][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[7][1] = new FieldMapping("INLETOFFSET", "INOFFSET");
            layerMappings[7][2] = new FieldMapping("DISCHARGECO", "DSCHRGCOEF");
            layerMappings[7][3] = new FieldMapping("TIMEMAXFLOW", "TIMEMAXFLW");

            layerMappings[8] = new FieldMapping[5];
            layerMappings[8][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[8][1] = new FieldMapping("INLETOFFSET", "INOFFSET");
            layerMappings[8][2] = new FieldMapping("DISCHARGECO", "DSCHRGCOEF");
            layerMappings[8][3] = new FieldMapping("ENDCONTRACT", "ENDCONTRCT");
            layerMappings[8][4] = new FieldMapping("TIMEMAXFLOW", "TIMEMAXFLW");

            layerMappings[9] = new FieldMapping[5];
            layerMappings[9][0] = new FieldMapping("DESCRIPTION", "DESCRIPT");
            layerMappings[9][1] = new FieldMapping("INLETOFFSET", "INOFFSET");
            layerMappings[9][2] = new FieldMapping("RATINGCURVE", "RATINGCURV");
            layerMappings[9][3] = new FieldMapping("COEFFICIENT", "COEFF");
            layerMappings[9][4] = new FieldMapping("TIMEMAXFLOW", "TIMEMAXFLW");
        }
        if (velocityMappings == null)
        {
            velocityMappings = new FieldMapping[3];
            velocityMappings[0] = new FieldMapping("MAXVELOCITY", "MAXVELOCIT");
            velocityMappings[1] = new FieldMapping("MINVELOCITY", "MINVELOCIT");
            velocityMappings[2] = new FieldMapping("TIMEMAXHEAD", "TIMEMAXH");
        }
    }

    internal LayerFieldMigrator()
    {
        // Every layer lookup and project list access goes through the main form captured here, so
        // it has to exist before a migrator is built.
        this.formMain = AppContext.MainForm;
    }

    /// <summary>
    /// Returns true as soon as any layer has a mapped old field whose new name is absent, the same
    /// test RenameFieldIfNeeded makes before renaming; layers missing from the viewer are skipped.
    /// Prefixed fields are not checked here.
    /// </summary>
    internal bool HasLegacyFields()
    {
        for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
            if (layer != null)
            {
                FieldMapping[] array = LayerFieldMigrator.GetLayerMappings()[i];
                foreach (FieldMapping mapping in array)
                {
                    if (layer.FindFieldInternal(mapping.OldName) >= 0 && layer.FindFieldInternal(mapping.NewName) < 0)
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Applies the fixed per-layer renames, then the prefixed renames built from keys of list 26
    /// and, on the first layer only, list 27. Nothing is saved here, unlike ProcessLayer and
    /// RenameDescriptionField.
    /// </summary>
    internal void RenameAllFields()
    {
        for (int i = 0; i < AppConstants.ObjectTypeNames.Length; i++)
        {
            TGIS_LayerVector layer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
            if (layer != null)
            {
                FieldMapping[] array = LayerFieldMigrator.GetLayerMappings()[i];
                foreach (FieldMapping mapping in array)
                {
                    LayerFieldMigrator.RenameFieldIfNeeded(layer, mapping);
                }
            }
        }
        // Prefixed renames only run when list 26 has entries, because each name is built from one
        // of its keys.
        if (this.formMain.GetProject().Lists[26].Count > 0)
        {
            for (int j = 0; j < AppConstants.ObjectTypeNames.Length; j++)
            {
                TGIS_LayerVector layer2 = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[j]);
                if (layer2 != null)
                {
                    // The first layer takes IB_, ER_ and LD_ names; other layers take TE_ when
                    // their type is enabled (layer 2 also LD_), LD_ alone when only extended, and
                    // nothing otherwise.
                    if (j == 0)
                    {
                        this.RenamePrefixedFields(layer2, "IB_", this.formMain.GetProject().Lists[26]);
                        this.RenamePrefixedFields(layer2, "ER_", this.formMain.GetProject().Lists[26]);
                        this.RenamePrefixedFields(layer2, "LD_", this.formMain.GetProject().Lists[26]);
                    }
                    else if (this.formMain.IsLayerTypeEnabled(j))
                    {
                        this.RenamePrefixedFields(layer2, "TE_", this.formMain.GetProject().Lists[26]);
                        if (j == 2)
                        {
                            this.RenamePrefixedFields(layer2, "LD_", this.formMain.GetProject().Lists[26]);
                        }
                    }
                    else if (this.formMain.IsLayerTypeExtended(j))
                    {
                        this.RenamePrefixedFields(layer2, "LD_", this.formMain.GetProject().Lists[26]);
                    }
                }
            }
        }
        // List 27 keys are only renamed with the LU_ prefix, and only on the first layer.
        if (this.formMain.GetProject().Lists[27].Count > 0)
        {
            TGIS_LayerVector layer3 = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
            if (layer3 != null)
            {
                this.RenamePrefixedFields(layer3, "LU_", this.formMain.GetProject().Lists[27]);
            }
        }
    }

    /// <summary>
    /// Unlike ProcessLayer, only the first velocity pair is applied, but four prefixes are checked,
    /// including AM_ and MM_; a null layer is ignored and nothing is saved.
    /// </summary>
    internal void RenameVelocityFields(TGIS_LayerVector layer)
    {
        if (layer != null)
        {
            FieldMapping mapping = LayerFieldMigrator.GetVelocityMappings()[0];
            LayerFieldMigrator.RenameFieldIfNeeded(layer, mapping);
            if (this.formMain.GetProject().Lists[26].Count > 0)
            {
                string[] array = new string[]
                {
                    "AM_",
                    "Max",
                    "Avg",
                    "MM_"
                };
                foreach (string prefix in array)
                {
                    this.RenamePrefixedFields(layer, prefix, this.formMain.GetProject().Lists[26]);
                }
            }
        }
    }

    /// <summary>
    /// Applies all three velocity pairs and the Max and Avg prefixed names, then writes the layer
    /// out only when it reports pending changes.
    /// </summary>
    internal void ProcessLayer(TGIS_LayerVector layer)
    {
        if (layer == null)
        {
            return;
        }
        for (int i = 0; i < LayerFieldMigrator.GetVelocityMappings().Length; i++)
        {
            LayerFieldMigrator.RenameFieldIfNeeded(layer, LayerFieldMigrator.GetVelocityMappings()[i]);
        }
        if (this.formMain.GetProject().Lists[26].Count > 0)
        {
            string[] array = new string[]
            {
                "Max",
                "Avg"
            };
            foreach (string prefix in array)
            {
                this.RenamePrefixedFields(layer, prefix, this.formMain.GetProject().Lists[26]);
            }
        }
        if (layer.MustSave())
        {
            ProjectFile.SaveLayerSafely(layer);
        }
    }

    internal void RenameDescriptionField(TGIS_LayerVector layer)
    {
        if (layer != null)
        {
            // Built on each call rather than kept in the tables, and applied to whichever layer is
            // passed.
            FieldMapping mapping = new FieldMapping("Description", "Descript");
            LayerFieldMigrator.RenameFieldIfNeeded(layer, mapping);
            if (layer.MustSave())
            {
                ProjectFile.SaveLayerSafely(layer);
            }
        }
    }

    /// <summary>
    /// For each key, builds the field name from prefix and key and, only when it exceeds ten
    /// characters, renames it to its first ten. Example: a 13-character name ABCDEFGHIJKLM becomes
    /// ABCDEFGHIJ. Two long names sharing their first ten characters collide: the first is renamed,
    /// and the second keeps its long name because the short name then already exists.
    /// </summary>
    private void RenamePrefixedFields(TGIS_LayerVector layer, string prefix, Dictionary<string, PCSWMM.TObject> items)
    {
        foreach (string text in items.Keys)
        {
            string text2 = ProjectLayerSync.BuildFieldKey(prefix, text);
            // Names of ten characters or fewer already fit and are left alone.
            if (text2.Length > 10)
            {
                FieldMapping mapping = new FieldMapping(text2, text2.Substring(0, 10));
                LayerFieldMigrator.RenameFieldIfNeeded(layer, mapping);
            }
        }
    }

    private static FieldMapping[][] GetLayerMappings()
    {
        return LayerFieldMigrator.layerMappings;
    }

    private static FieldMapping[] GetVelocityMappings()
    {
        return LayerFieldMigrator.velocityMappings;
    }

    /// <summary>
    /// Returns without change when the new name already exists, so an existing field is never
    /// overwritten, or when the old name is absent. Otherwise the field is renamed in place,
    /// passing its current width and decimal count so its definition is kept.
    /// </summary>
    internal static void RenameFieldIfNeeded(TGIS_LayerVector layer, FieldMapping mapping)
    {
        int index = layer.FindFieldInternal(mapping.NewName);
        if (index >= 0)
        {
            return;
        }
        index = layer.FindFieldInternal(mapping.OldName);
        if (index < 0)
        {
            return;
        }
        TGIS_FieldInfo fieldInfo = layer.FieldInfo(index);
        layer.RenameField(mapping.OldName, mapping.NewName, fieldInfo.Width, fieldInfo.Decimal);
    }
}
