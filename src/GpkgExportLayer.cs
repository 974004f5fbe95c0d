/*
 * Exports the shapes of a vector layer into a GeoPackage table by rebuilding that table and
 * bulk-inserting rows. ImportLayerEx drops and rebuilds the table and copies the source field
 * structure. PrepareExportFields then adds the missing columns and records each field's source and
 * export name. BuildInsertCommandText and BindShapeParameters share those two lists by index, so
 * that parameter @fN always matches column N. After the inserts, the layer metadata and spatial
 * index are updated, and the layer is closed and reopened on the new table.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using TatukGIS.NDK;
using TatukGIS.RTL;

/// <summary>
/// A layer that can import to a GPKG file.
/// </summary>
internal class GpkgExportLayer : TGIS_LayerSqlGpkgSqlite
{
    /// <summary>
    /// Fields that get a column in the insert, in column order; filled by PrepareExportFields,
    /// which must run before the insert text is built.
    /// </summary>
    private List<TGIS_FieldInfo> exportFields;
    /// <summary>
    /// Source-layer field names, parallel by index to exportFields and used to read values from
    /// each shape.
    /// </summary>
    private List<string> exportSourceNames;
    public GpkgExportLayer()
    {
    }

    /// <summary>
    /// Exports a subset of a TGIS_LayerVector to a GPKG table.
    /// </summary>
    /// <param name="_layer">The source layer.</param>
    /// <param name="_extent">Clip extent.</param>
    /// <param name="_type">Shape type to export.</param>
    /// <param name="_scope">The spatial index query.</param>
    /// <param name="_shape">The Shape from which to export a subpart of the layer.</param>
    /// <param name="_de9im">Optional DE-9IM filter operating on Shapes' coordinates.</param>
    /// <param name="_truncated">Should shapes be clipped.</param>
    public override void ImportLayerEx(TGIS_LayerVector _layer, TGIS_Extent _extent, TGIS_ShapeType _type, string _scope, TGIS_Shape _shape, string _de9im, bool _truncated)
    {
        // A read-only layer or a null source exits before the busy dialog is raised, so there is
        // nothing to release.
        if (base.IsReadOnly)
        {
            return;
        }
        if (_layer == null)
        {
            return;
        }
        uint visited = 0u;
        int exported = 0;
        long lastUid = _layer.GetLastUid();
        // Starts as the source extent; the loop replaces it with the first exported shape's extent
        // and then grows it, so it only stays when nothing is exported.
        base.Extent = _layer.Extent;
        bool firstShape = true;
        identifier = base.Name;
        description = base.Caption;
        base.RaiseBusyPrepare(_layer, TatukGIS.RTL.__Global.Format(TatukGIS.NDK.__Global._rsrc(TatukGIS.NDK.__Global.GIS_RS_BUSY_SAVE), new object[]
        {
            base.Name
        }));
        // Kept so the same value can be put back after the layer is reopened in the outer finally.
        string viewFeatures = this.FViewFeatures;
        try
        {
            // Drops any existing table first; failures here are only logged, so a table that does
            // not exist yet does not stop the export.
            try
            {
                base.macroConnect();
                base.macroTableDrop();
                base.macroDisconnect();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            // The table is built with an empty extent; the real extent is only known after the
            // shapes are written and is passed to macroMasterUpdate.
            base.Build(base.Path, TatukGIS.NDK.__Global.GisExtent(0.0, 0.0, 0.0, 0.0), _type, _layer.DefaultDimension);
            TGIS_DimensionType dimension = _layer.DefaultDimension;
            base.SupportedDimensions = _layer.SupportedDimensions;
            // Order matters: the connection must be open and the structure imported before
            // PrepareExportFields issues ALTER TABLE statements against it.
            base.macroConnect();
            base.Fields.Clear();
            base.ImportStructure(_layer);
            this.PrepareExportFields(this);
            base.macroUpdateStart();
            base.macroBeginBatchMode();
            try
            {
                // Inserts go through a separate System.Data.SQLite connection in one transaction,
                // and a single command is reused for every shape, with its parameters rebound each
                // time.
                using (SQLiteConnection connection = this.OpenConnection())
                using (SQLiteCommand command = new SQLiteCommand(connection))
                {
                    using (SQLiteTransaction transaction = connection.BeginTransaction())
                    {
                        string commandText = this.BuildInsertCommandText();
                        command.CommandText = commandText;
                        using (TGIS_LayerVectorEnumerator enumerator = _layer.Loop(_extent, _scope, _shape, _de9im).GetEnumerator())
                        {
                            while (enumerator.MoveNext())
                            {
                                TGIS_Shape current = enumerator.GetCurrent();
                                // Shapes are converted to this layer's coordinate system and
                                // clipped to the extent when _truncated is set; a null or deleted
                                // result is skipped but still counted as visited.
                                TGIS_Shape exportShape = current.PrepareExportShape(base.CS, _extent, _truncated, true);
                                if (exportShape != null && !exportShape.IsDeleted)
                                {
                                    // Unknown acts as a wildcard that accepts every shape type.
                                    if (exportShape.ShapeType == _type || _type == TGIS_ShapeType.Unknown)
                                    {
                                        // The first exported shape also decides the dimension
                                        // written to the metadata, overriding the source layer's
                                        // default.
                                        if (firstShape)
                                        {
                                            base.Extent = exportShape.Extent;
                                            firstShape = false;
                                            dimension = exportShape.Dimension;
                                        }
                                        else
                                        {
                                            base.Extent = TatukGIS.NDK.__Global.GisMaxExtent(base.Extent, exportShape.Extent);
                                        }
                                        this.BindShapeParameters(command, exportShape);
                                        command.ExecuteNonQuery();
                                        exported++;
                                    }
                                }
                                // The busy callback is polled when visited is 1, 101, 201 and so
                                // on; if it returns true the loop stops, and the rows inserted so
                                // far are still committed.
                                if (visited % 100u == 1u && base.RaiseBusyShake(_layer, current.Uid, lastUid))
                                {
                                    break;
                                }
                                visited += 1u;
                            }
                        }
                        // Reached only without an exception; otherwise the transaction is disposed
                        // uncommitted and its inserts are rolled back.
                        transaction.Commit();
                    }
                }
            }
            finally
            {
                // Runs even when inserting fails, so the metadata, the batch mode and the spatial
                // index are always finished.
                base.macroMasterUpdate(base.Extent, _type, base.Table, dimension);
                base.macroUpdateEnd();
                base.macroEndBatchMode();
                base.macroSpatialIndexCreate();
                this.FIsModified = false;
            }
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            throw;
        }
        finally
        {
            // For example, 250 visited and 240 exported shows "10 shapes not exported (250 -
            // 240).".
            if (visited != exported)
            {
                FormMessage.ShowText(string.Format("{0} shapes not exported ({1} - {2}).", visited - exported, visited, exported));
            }
            // Closes the layer and reopens it so that its items and fields come from the written
            // table; errors here are only logged.
            try
            {
                base.macroDisconnect();
                base.Items.Clear();
                base.Fields.Clear();
                this.FIsModified = false;
                this.FIsOpened = false;
                base.ViewFeatures = viewFeatures;
                this.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            base.RaiseBusyRelease(_layer);
        }
    }

    /// <summary>
    /// Gets a new SQL insert statement to insert rows to the GPKG table.
    /// </summary>
    /// <returns>The SQL statement.</returns>
    private string BuildInsertCommandText()
    {
        // With table T and fields A and B, this yields INSERT INTO T (UID, GEOM, [A], [B]) VALUES
        // (@uid, @geom, @f0, @f1), with T quoted by safeName.
        string text = string.Format("INSERT INTO {0} (UID, GEOM", base.safeName(base.TableGeometry));
        string values = "@uid, @geom";
        for (int i = 0; i < exportFields.Count; i++)
        {
            // Field names are bracket-quoted so that names with reserved words or spaces still
            // parse. The table name is quoted with safeName above.
            text = text + ", [" + exportFields[i].Name + "]";
            values = values + ", @f" + i.ToString();
        }
        text += string.Format(") VALUES ({0})", values);
        return text;
    }

    /// <summary>
    /// Binds a shape's values in to the SQLiteCommand.
    /// </summary>
    /// <param name="command">The SQLite command to bind to.</param>
    /// <param name="shape">The shape.</param>
    private void BindShapeParameters(SQLiteCommand command, TGIS_Shape shape)
    {
        // The command is shared across shapes, so the previous shape's parameters are removed
        // before binding.
        command.Parameters.Clear();
        command.Parameters.AddWithValue("@uid", shape.Uid);
        // The geometry column receives the shape encoded by ShapeExtensions.ToGeoPackageBytes.
        command.Parameters.AddWithValue("@geom", ShapeExtensions.ToGeoPackageBytes(shape));
        for (int i = 0; i < exportFields.Count; i++)
        {
            string parameterName = "@f" + i.ToString();
            // Values are read by the source field name, recorded by PrepareExportFields before
            // the field was renamed to its export name.
            command.Parameters.AddWithValue(parameterName, shape.GetField(exportSourceNames[i]));
        }
    }

    /// <summary>
    /// Gets a new SQLite connection from the parameters string.
    /// </summary>
    /// <returns>The SQLite connection.</returns>
    private SQLiteConnection OpenConnection()
    {
        // The database path comes from the Sqlite entry of the layer's SQL parameters; the caller
        // owns and disposes the open connection.
        string text = this.FSQLParameters.get_Values("Sqlite");
        SQLiteConnection sQLiteConnection = new SQLiteConnection(string.Format("Data Source={0}; Version = 3; New = True; Compress = True; ", text))
        {
            ParseViaFramework = true
        };
        sQLiteConnection.Open();
        return sQLiteConnection;
    }

    /// <summary>
    /// Resets both lists first; on a read-only layer or a layer with no fields they stay empty, so
    /// the insert writes only UID and GEOM.
    /// </summary>
    private void PrepareExportFields(TGIS_LayerVector layer)
    {
        this.exportFields = new List<TGIS_FieldInfo>();
        this.exportSourceNames = new List<string>();
        if (base.IsReadOnly)
        {
            return;
        }
        int maxNameLength;
        try
        {
            // The maximum field-name length is parsed from getCmd(69), and 16 is used when parsing
            // throws.
            maxNameLength = TatukGIS.RTL.__Global.StrToInt(base.getCmd(69));
        }
        catch (Exception)
        {
            maxNameLength = 16;
        }
        layer.PrepareExportFieldNames(maxNameLength, this != layer, false);
        int fieldCount = layer.Fields.Count;
        if (fieldCount <= 0)
        {
            return;
        }
        List<string> list = new List<string>();
        for (int i = 0; i < fieldCount; i++)
        {
            TGIS_FieldInfo fieldInfo = layer.FieldInfo(i);
            string text = fieldInfo.ExportName;
            if (fieldInfo.Temporary || fieldInfo.Deleted)
            {
                continue;
            }
            // Fields already saved in this layer keep their current name and get no new column, so
            // they are left out of the insert.
            if (fieldInfo.Saved && layer == this)
            {
                if (fieldInfo.NewName != fieldInfo.Name)
                {
                    fieldInfo.NewName = fieldInfo.Name;
                    fieldInfo.ExportName = fieldInfo.Name;
                }
                continue;
            }
            TGIS_FieldType fldType = fieldInfo.FieldType;
            // Each new column uses the field's export name and a type name derived from its type
            // and NewDecimal.
            string item = string.Format("ALTER TABLE {0} ADD {1} {2};", base.safeName(base.TableGeometry), base.safeName(text), ViewerExtensions.GetFieldTypeName(fldType, fieldInfo.NewDecimal));
            list.Add(item);
            fieldInfo.Saved = true;
            // The source name has to be recorded before the rename below, because shape values are
            // still read under that name.
            this.exportSourceNames.Add(fieldInfo.Name);
            fieldInfo.Name = fieldInfo.ExportName;
            fieldInfo.Width = fieldInfo.NewWidth;
            fieldInfo.Decimal = fieldInfo.NewDecimal;
            this.exportFields.Add(fieldInfo);
        }
        if (list.Count > 0)
        {
            // Open query and table cursors are closed before the schema change, which runs as a
            // single BEGIN/COMMIT sequence with one statement executed at a time.
            oGisDb.sqlQueryClose(0);
            oGisDb.sqlTableClose(0);
            list.Insert(0, "BEGIN TRANSACTION;");
            list.Add("COMMIT;");
            for (int j = 0; j < list.Count; j++)
            {
                oGisDb.sqlExec(list[j]);
            }
        }
    }
}
