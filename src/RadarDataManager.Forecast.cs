/*
 * Keeps radar rainfall data in an OleDb database and on disk, and moves storm shapes along a
 * forecast wind. Tables are created per product and filled from radar files, and existing output
 * files are renamed before they can be overwritten. Wind readings from supplement files are
 * averaged and turned into a per-interval offset in degrees. ShiftPointsByForecast applies that
 * offset step by step to a vector layer and draws the path in a point layer. Shared instance
 * settings such as ConnectionString, MainForm, ForecastInterval and the rainfall limits tie the
 * methods together.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.Utility;

public partial class RadarDataManager
{
	/// <summary>
	/// Returns the largest DateColumn value in the table, or the 1753-10-10 sentinel when the
	/// database cannot be opened or the query fails.
	/// </summary>
	internal DateTime ReadMaxDate(string tableName)
	{
		DateTime result = new DateTime(1753, 10, 10);
		OleDbConnection connection = null;
		try
		{
			connection = FormImport.OpenDatabase(this.ConnectionString);
			if (connection != null)
			{
				OleDbCommand command = new OleDbCommand("", connection);
				// Any ']' in the table name is doubled so the name stays inside the bracket-quoted
				// identifier; DateColumn is inserted unquoted.
				string cmdText = string.Format("SELECT MAX({1}) FROM [{0}]", (tableName ?? string.Empty).Replace("]", "]]"), DateColumn);
				command.CommandText = cmdText;
				OleDbDataReader reader = null;
				try
				{
					reader = command.ExecuteReader();
					// MAX over an empty table still yields one row holding NULL, so GetDateTime
					// throws and the outer catch leaves the sentinel in place.
					if (reader.Read())
					{
						result = reader.GetDateTime(0);
					}
				}
				finally
				{
					if (reader != null)
					{
						reader.Close();
					}
					// The connection is closed here even when ExecuteReader throws; the exception
					// itself is only written to the console by the outer catch.
					connection.Close();
					command = null;
					reader = null;
					connection = null;
				}
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
		return result;
	}

	/// <summary>
	/// Creates the database file if needed, then creates a table for each product that lacks one,
	/// importing radar files into it for Regular radar. Returns false on a missing path or any
	/// exception.
	/// </summary>
	internal bool EnsureTablesImported()
	{
		if (string.IsNullOrEmpty(this.ConnectionString))
		{
			return false;
		}
		// ConnectionString is used here as a file path; creation errors are swallowed and the
		// second existence check decides the result.
		if (!File.Exists(this.ConnectionString))
		{
			try
			{
				AppHelpers.EnsureDatabaseFile(this.ConnectionString);
			}
			catch
			{
			}
			if (!File.Exists(this.ConnectionString))
			{
				return false;
			}
		}
		// Table names are compared ignoring case, so two schema rows differing only in case make
		// Add throw and the method return false.
		Dictionary<string, int> existingTables = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			OleDbConnection connection = FormImport.OpenDatabase(this.ConnectionString);
			StringBuilder importLog = new StringBuilder();
			if (connection != null)
			{
				DataTable schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[]
				{
					null,
					null,
					null,
					"TABLE"
				});
				for (int i = 0; i < schemaTable.Rows.Count; i++)
				{
					// Column 2 of each schema row holds the table name.
					existingTables.Add(schemaTable.Rows[i].ItemArray.GetValue(2).ToString(), i);
				}
				LookupItem[] products = this.GetProductList();
				this.MainForm.SetProgressBar(Localizer2.GetLocalizedString("3419"), products.Length);
				for (int i = 0; i < products.Length; i++)
				{
					string tableName = products[i].Description;
					if (!existingTables.ContainsKey(tableName))
					{
						// Only new tables are filled, so products whose table already exists are
						// not imported again.
						RainfallDataHelper.CreateTableCommand(connection, tableName).ExecuteNonQuery();
						if (this.RadarType == RadarDataManager.TRadarType.Regular)
						{
							// The product index, not the table name, tells ImportRadarFiles which
							// product to read.
							this.ImportRadarFiles(connection, i, importLog);
						}
					}
					this.MainForm.Step(i + 1);
				}
				this.MainForm.CloseBar();
				connection.Close();
			}
			// Messages collected during import are shown once, after all products are processed.
			string log = importLog.ToString();
			if (!string.IsNullOrEmpty(log))
			{
				this.MainForm.WriteLogMessage(log, Localizer2.GetLocalizedString("3420"));
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Returns true when there is nothing to overwrite or the user agrees and the renaming
	/// succeeds. Non-Regular radar always passes.
	/// </summary>
	internal bool ConfirmOverwriteFiles()
	{
		DateTime now = System.DateTime.Now;
		bool foundFiles = false;
		try
		{
			if (this.RadarType != RadarDataManager.TRadarType.Regular)
			{
				return true;
			}
			for (int i = 0; i < RadarDataManager.GetRadarProducts().Length; i++)
			{
				string folder = this.GetRootFolder() + "\\" + RadarDataManager.GetRadarProducts()[i].Name;
				if (System.IO.Directory.Exists(folder))
				{
					this.MainForm.ShowRadarWait(string.Format(Localizer2.GetLocalizedString("3421"), RadarDataManager.GetRadarProducts()[i].Name));
					string[] files = System.IO.Directory.GetFiles(folder, "*.shp", SearchOption.TopDirectoryOnly);
					this.MainForm.HideRadarWait();
					for (int j = 0; j < files.Length; j++)
					{
						// The parsed date itself is discarded; any .shp or .txt file whose name
						// yields a date counts as existing output.
						if (RadarDataManager.TryParseFileDate(files[j], ref now))
						{
							foundFiles = true;
							break;
						}
					}
					if (foundFiles)
					{
						break;
					}
					// .txt files are searched only when no .shp file in that folder matched.
					this.MainForm.ShowRadarWait(string.Format(Localizer2.GetLocalizedString("3421"), RadarDataManager.GetRadarProducts()[i].Name));
					files = System.IO.Directory.GetFiles(folder, "*.txt", SearchOption.TopDirectoryOnly);
					this.MainForm.HideRadarWait();
					for (int j = 0; j < files.Length; j++)
					{
						if (RadarDataManager.TryParseFileDate(files[j], ref now))
						{
							foundFiles = true;
							break;
						}
					}
					if (foundFiles)
					{
						break;
					}
				}
			}
			if (foundFiles)
			{
				// Declining the prompt returns false so the caller can stop before writing.
				if (FormMessage.ShowTextWithKindAndIcon(Localizer2.GetLocalizedString("3422"), MessageButtons.YesNo, MessageBoxIcon.Question) != DlgResult.Yes)
				{
					return false;
				}
				if (!this.RenameDuplicateFiles())
				{
					return false;
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Moves each file in every product folder to the name TryGetOutputFile returns. The first
	/// exception stops the loop, and files already moved stay moved.
	/// </summary>
	private bool RenameDuplicateFiles()
	{
		AppHelpers.ShowWaitCursor();
		try
		{
			for (int i = 0; i < RadarDataManager.GetRadarProducts().Length; i++)
			{
				string folder = this.GetRootFolder() + "\\" + RadarDataManager.GetRadarProducts()[i].Name;
				if (System.IO.Directory.Exists(folder))
				{
					this.MainForm.ShowRadarWait(string.Format(Localizer2.GetLocalizedString("3421"), RadarDataManager.GetRadarProducts()[i].Name));
					string[] files = System.IO.Directory.GetFiles(folder, "*.*", SearchOption.TopDirectoryOnly);
					this.MainForm.HideRadarWait();
					ProgressCounter progress = new ProgressCounter(string.Format(Localizer2.GetLocalizedString("3423"), RadarDataManager.GetRadarProducts()[i].Name), files.Length, false);
					for (int j = 0; j < files.Length; j++)
					{
						string fileName = System.IO.Path.GetFileName(files[j]);
						// fileName is passed both as input and as the ref output, so after a true
						// result it holds the destination path.
						if (this.TryGetOutputFile(folder, fileName, ref fileName))
						{
							System.IO.File.Move(files[j], fileName);
						}
						progress.Increment(0);
					}
					progress.Finish();
				}
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
			return false;
		}
		finally
		{
			AppHelpers.ResetCursor();
		}
		return true;
	}

	/// <summary>
	/// Folds an angle into 0 to 360; negative input is mirrored, so -90 gives 270 and 725 gives 5.
	/// A negative multiple of 360 gives 360 rather than 0.
	/// </summary>
	public double NormalizeAngle(double angle)
	{
		int sign;
		if (angle < 0.0)
		{
			sign = -1;
		}
		else
		{
			sign = 1;
		}
		angle = System.Math.Abs(angle);
		while (angle >= 360.0)
		{
			angle -= 360.0;
		}
		if (sign < 0)
		{
			angle = 360.0 - angle;
		}
		return angle;
	}

	/// <summary>
	/// Gives the offset in degrees covered in the given minutes. For example, speed 60 at direction
	/// 90 over 15 minutes: ToRadarAngle gives 360, cosine 1, dx = 15 / 111.195 ≈ 0.134898 and dy
	/// rounds to 0, so the shape moves east.
	/// </summary>
	internal bool ComputeDisplacement(ref double dx, ref double dy, double speed, double direction, int minutes)
	{
		try
		{
			// Bearings are turned into a mathematical angle before cosine and sine are applied.
			direction = this.ToRadarAngle(direction);
			direction = direction * 3.1415926535897931 / 180.0;
			double fullCircle = 6.2831853071795862;
			while (direction > fullCircle)
			{
				direction -= fullCircle;
			}
			double speedX = Math.Cos(direction) * speed;
			double speedY = Math.Sin(direction) * speed;
			dx = speedX * (double)minutes / 60.0;
			dy = speedY * (double)minutes / 60.0;
			// Both axes use the same kilometres-per-degree figure, and the result is rounded to 9
			// decimals.
			double kmPerDegreeX = 111.195;
			double kmPerDegreeY = 111.195;
			dx = Math.Round(dx / kmPerDegreeX, 9);
			dy = Math.Round(dy / kmPerDegreeY, 9);
			return true;
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Moves every shape of the layer by the forecast offset, step by step, and records the path of
	/// the layer centre in the "test point" layer.
	/// </summary>
	public void ShiftPointsByForecast(TGIS_LayerVector layer)
	{
		List<long> uids = new List<long>();
		if (layer == null)
		{
			return;
		}
		try
		{
			this.MainForm.ProjectCtrl.SetFileListEnabled(false);
			// Unsaved edits are reverted so each run starts from the stored geometry.
			if (layer.MustSave())
			{
				layer.RevertAll();
			}
			TGIS_Shape shape = null;
			TGIS_LayerVector trackLayer = (TGIS_LayerVector)this.MainForm.tgis_ViewerWnd_0.Get("test point");
			if (trackLayer == null)
			{
				trackLayer = new TGIS_LayerVector
				{
					DefaultShapeType = TGIS_ShapeType.Point,
					Name = "test point"
				};
				this.MainForm.AddLayerWithRefresh(trackLayer, true);
			}
			if (trackLayer.FindFieldInternal("Name") < 0)
			{
				trackLayer.AddField("Name", TGIS_FieldType.String, 32, 0);
			}
			// Ids are collected first and deleted afterwards, so deleting does not disturb the
			// FindFirst/FindNext walk.
			shape = trackLayer.FindFirst(TGIS_Utils.GisWholeWorld());
			while (shape != null)
			{
				uids.Add(shape.Uid);
				shape = trackLayer.FindNext();
			}
			for (int i = 0; i < uids.Count; i++)
			{
				trackLayer.Delete(uids[i]);
			}
			uids.Clear();
			for (shape = layer.FindFirst(TGIS_Utils.GisWholeWorld()); shape != null; shape = layer.FindNext())
			{
				uids.Add(shape.Uid);
			}
			// These defaults are used when UseCone is off or no wind file can be read; ConeAngle
			// serves as the default speed.
			double direction = this.DefaultDirection;
			double speed = this.ConeAngle;
			bool found = false;
			if (this.UseCone)
			{
				double readDirection = 0.0;
				double readSpeed = 0.0;
				if (this.TryReadSupplementWind(layer.Path, ref readDirection, ref readSpeed))
				{
					direction = readDirection;
					speed = readSpeed;
					found = true;
				}
				string report;
				// The averaged forecast wind is read after the supplement file, so it overrides it
				// when both succeed.
				if (this.TryReadForecastWind(layer.Path, ref readDirection, ref readSpeed, out report))
				{
					direction = readDirection;
					speed = readSpeed;
					found = true;
				}
			}
			// Without a wind reading the layer moves only when AlwaysShift is set.
			if (!this.AlwaysShift && !found)
			{
				return;
			}
			double dx = 0.0;
			double dy = 0.0;
			if (!this.ComputeDisplacement(ref dx, ref dy, speed, direction, this.ForecastInterval))
			{
				return;
			}
			// For example, a length of 120 and an interval of 15 give 8 steps. ForecastInterval
			// must be nonzero or this integer division throws.
			int steps = this.ForecastLength / this.ForecastInterval;
			int stepsX;
			if (this.ForecastLengthType == RadarDataManager.TForecastLength.Manual)
			{
				steps = this.ForecastLength / this.ForecastInterval;
			}
			else
			{
				// In automatic mode, steps count the whole intervals until the layer's edge
				// reaches the rainfall layer's matching edge in the direction of motion. For
				// example, YMin 44.5 against 45.0 with dy 0.1 gives 5.
				TGIS_LayerVector rainfallLayer = (TGIS_LayerVector)this.MainForm.tgis_ViewerWnd_0.Get(this.RainfallLayerName);
				// With no motion the edge distances cannot be divided, so the method stops.
				if (dx == 0.0 && dy == 0.0)
				{
					return;
				}
				if (dx == 0.0)
				{
					double distanceY;
					if (dy > 0.0)
					{
						distanceY = rainfallLayer.Extent.YMin - layer.Extent.YMin;
					}
					else
					{
						distanceY = layer.Extent.YMax - rainfallLayer.Extent.YMax;
					}
					steps = (int)Math.Abs(distanceY / dy);
				}
				else if (dy == 0.0)
				{
					double distanceX;
					if (dx > 0.0)
					{
						distanceX = rainfallLayer.Extent.XMin - layer.Extent.XMin;
					}
					else
					{
						distanceX = layer.Extent.XMax - rainfallLayer.Extent.XMax;
					}
					steps = (int)Math.Abs(distanceX / dx);
				}
				else
				{
					double distanceY;
					if (dy > 0.0)
					{
						distanceY = rainfallLayer.Extent.YMin - layer.Extent.YMin;
					}
					else
					{
						distanceY = layer.Extent.YMax - rainfallLayer.Extent.YMax;
					}
					steps = (int)Math.Abs(distanceY / dy);
					double distanceX;
					if (dx > 0.0)
					{
						distanceX = rainfallLayer.Extent.XMin - layer.Extent.XMin;
					}
					else
					{
						distanceX = layer.Extent.XMax - rainfallLayer.Extent.XMax;
					}
					stepsX = (int)Math.Abs(distanceX / dx);
					// When both axes move, the smaller count is used so the layer stops at the
					// first edge it reaches.
					if (stepsX < steps)
					{
						steps = stepsX;
					}
				}
			}
			// The track starts with a "start" point at the centre of the layer extent.
			TGIS_Point point = TGIS_Utils.GisCenterPoint(layer.Extent);
			shape = trackLayer.CreateShape(TGIS_ShapeType.Point);
			shape = shape.MakeEditable();
			shape.Lock(TGIS_Lock.Extent);
			shape.Reset();
			shape.AddPart();
			shape.AddPoint(point);
			shape.Unlock();
			shape.SetField("Name", "start");
			TGIS_Shape previousShape = shape;
			List<TGIS_Point> points = new List<TGIS_Point>();
			for (int j = 0; j < steps; j++)
			{
				for (int i = 0; i < uids.Count; i++)
				{
					shape = layer.GetShape(uids[i]);
					shape = shape.MakeEditable();
					int count = shape.GetNumParts();
					// Single-part shapes are rebuilt point by point; shapes with more parts are
					// moved as a whole through SetPosition at their shifted centroid.
					if (count == 1)
					{
						points.Clear();
						count = shape.GetNumPoints();
						for (int k = 0; k < count; k++)
						{
							point = shape.GetPoint(0, k);
							point = new TGIS_Point(point.X + dx, point.Y + dy);
							points.Add(point);
						}
						shape.Reset();
						shape.Lock(TGIS_Lock.Extent);
						shape.AddPart();
						for (int k = 0; k < points.Count; k++)
						{
							shape.AddPoint(points[k]);
						}
						shape.Unlock();
					}
					else
					{
						point = shape.Centroid();
						point = new TGIS_Point(point.X + dx, point.Y + dy);
						shape.SetPosition(point, layer, 0.0);
					}
				}
				layer.RecalcExtent();
				// Each track point is the previous point plus the offset and is named with its
				// step number, so the track is a straight line. The viewer is refreshed every
				// step.
				point = previousShape.Centroid();
				point = new TGIS_Point(point.X + dx, point.Y + dy);
				shape = trackLayer.CreateShape(TGIS_ShapeType.Point);
				shape = shape.MakeEditable();
				shape.Lock(TGIS_Lock.Extent);
				shape.Reset();
				shape.AddPart();
				shape.AddPoint(point);
				shape.Unlock();
				shape.SetField("Name", (j + 1).ToString() ?? "");
				previousShape = shape;
				trackLayer.RecalcExtent();
				this.MainForm.RefreshViewer();
			}
		}
		finally
		{
			// The file list is enabled again even after an early return or an exception.
			this.MainForm.ProjectCtrl.SetFileListEnabled(true);
		}
	}

	/// <summary>
	/// Runs the ground export over the gages of the rainfall layer, then reloads the first context
	/// entry whose FilePath equals AccessDatabasePath. Nothing runs if LoadGages fails.
	/// </summary>
	public void ApplyShiftAndReload(string path)
	{
		List<AreaBasedShape> gages = new List<AreaBasedShape>();
		TGIS_LayerVector rainfallLayer = (TGIS_LayerVector)this.MainForm.tgis_ViewerWnd_0.Get(this.RainfallLayerName);
		if (!this.LoadGages(rainfallLayer, gages, true))
		{
			return;
		}
		this.ShowShiftProgress(path, rainfallLayer, gages);
		for (int i = 0; i < this.MainForm.GetContext().list_0.Count; i++)
		{
			if (this.MainForm.GetContext().list_0[i].FilePath == this.AccessDatabasePath)
			{
				FileType fileType;
				this.MainForm.GetContext().method_12(this.MainForm.GetContext().list_0[i].FilePath, true, false, out fileType);
				this.MainForm.Graph.method_96(this.MainForm.Graph.class194_0, this.MainForm.GetContext().list_0[i], true);
				return;
			}
		}
	}

	internal void ShowShiftProgress(string path, TGIS_LayerVector layer, List<AreaBasedShape> shapes)
	{
		// The exporter runs only when ExtendToGround is set.
		if (!this.ExtendToGround)
		{
			return;
		}
		RadarForecastExporter exporter = new RadarForecastExporter(path, layer, shapes);
		exporter.RunForecast();
	}

	/// <summary>
	/// Reads speed, direction and an optional cone from a text forecast. All out values are reset
	/// first, so any failure leaves zeros and TCone.None.
	/// </summary>
	internal bool ParseForecastFile(string path, out double speed, out double direction, out bool hasCone, out double coneWidth, out RadarDataManager.TCone cone)
	{
		char[] separator = new char[]
		{
			' '
		};
		string[] parts;
		double offset;
		coneWidth = 0.0;
		direction = 0.0;
		speed = 0.0;
		cone = RadarDataManager.TCone.None;
		hasCone = false;
		try
		{
			string[] lines = AppHelpers.ReadTextLines(path);
			for (int i = 0; i < lines.Length; i++)
			{
				string text = lines[i];
				if (!string.IsNullOrEmpty(text))
				{
					text = text.Trim();
					if (text.StartsWith("Speed:"))
					{
						// The Speed line must split into exactly three space-separated tokens,
						// with the value second.
						parts = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
						if (parts.Length != 3)
						{
							break;
						}
						speed = Convert.ToDouble(parts[1]);
						// The Direction line must follow directly; if Speed is the last line, the
						// index goes out of range and the catch returns false.
						i++;
						text = lines[i].Trim();
						if (!text.StartsWith("Direction:"))
						{
							break;
						}
						parts = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
						if (parts.Length == 3)
						{
							direction = Convert.ToDouble(parts[1]);
							return true;
						}
						// With seven tokens, the fourth holds the cone offset after a '('. For
						// example, direction 250 with "(-15" gives 265 and TCone.Minus; an offset
						// of zero returns false.
						if (parts.Length == 7)
						{
							direction = Convert.ToDouble(parts[1]);
							text = parts[3];
							if (text.StartsWith("("))
							{
								text = text.Substring(1);
								offset = Convert.ToDouble(text);
								direction -= offset;
								if (offset < 0.0)
								{
									cone = RadarDataManager.TCone.Minus;
								}
								else
								{
									if (!(offset > 0.0))
									{
										return false;
									}
									cone = RadarDataManager.TCone.Plus;
								}
								return true;
							}
						}
						// Whatever the Direction line holds, scanning ends after the Speed line,
						// so a cone line is read only if it comes earlier.
						break;
					}
					else if (text.StartsWith("Cone of probability:"))
					{
						// Skipping 21 characters drops the 20-character label and the character
						// after it.
						text = text.Substring(21).Trim();
						if (text.StartsWith("+/-"))
						{
							parts = text.Split(separator, StringSplitOptions.RemoveEmptyEntries);
							if (parts.Length == 3)
							{
								hasCone = true;
								coneWidth = Convert.ToDouble(parts[1]);
							}
						}
					}
				}
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
		return false;
	}

	/// <summary>
	/// Returns the area-weighted mean Rainfall of the layer cells under the shape. For example, for
	/// an area of 10, a cell with overlap 4 and rainfall 5 plus a cell with overlap 6 and rainfall
	/// 2 give 2 + 1.2 = 3.2.
	/// </summary>
	public double ComputeRainfallAverage(TGIS_LayerVector layer, TGIS_Shape shape, bool clamp)
	{
		double result = 0.0;
		try
		{
			if (shape != null && layer != null)
			{
				double area = shape.Area();
				// A shape with zero area, or a missing layer or shape, gives 0.
				if (area > 0.0)
				{
					TGIS_Topology topology = new TGIS_Topology();
					ShapeExtensions.ConfigureToleranceForCS(topology, layer?.CS);
					double total = 0.0;
					List<long> uids = VectorLayerExtensions.FindShapesWithProgress(layer, shape, null);
					for (int i = 0; i < uids.Count; i++)
					{
						TGIS_Shape cell = layer.GetShape(uids[i]);
						cell.IsFixed = true;
						cell = cell.MakeEditable();
						TGIS_Shape overlap = topology.Combine(shape, cell, TGIS_TopologyCombineType.Intersection, true);
						if (overlap != null)
						{
							result = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(cell, "Rainfall"));
							if (clamp)
							{
								// With clamp, values below MinRainfall count as zero and values
								// above MaxRainfall are capped, both per cell and on the final
								// total.
								if (result < this.MinRainfall)
								{
									result = 0.0;
								}
								if (result > this.MaxRainfall)
								{
									result = this.MaxRainfall;
								}
							}
							double fraction = overlap.Area() / area;
							// An overlap fraction above 1 is dropped, so that cell adds nothing.
							if (fraction > 1.0)
							{
								fraction = 0.0;
							}
							else
							{
								total += result * fraction;
							}
						}
					}
					result = System.Math.Round(total, 3);
					if (clamp)
					{
						if (result < this.MinRainfall)
						{
							result = 0.0;
						}
						if (result > this.MaxRainfall)
						{
							result = this.MaxRainfall;
						}
					}
				}
				else
				{
					result = 0.0;
				}
			}
			else
			{
				result = 0.0;
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
		return result;
	}

	/// <summary>
	/// Clips the current layer to the extent of the "test" layer and sums the Rainfall of the
	/// clipped cells, weighted by how much of the first "test" shape they cover. The pieces are
	/// copied into the "radar" layer.
	/// </summary>
	public void AccumulateRadarRainfall()
	{
		try
		{
			TGIS_LayerVector testLayer = (TGIS_LayerVector)this.MainForm.tgis_ViewerWnd_0.Get("test");
			TGIS_LayerVector radarLayer = (TGIS_LayerVector)this.MainForm.tgis_ViewerWnd_0.Get("radar");
			List<long> uids = AppHelpers.GetAllShapeIds(radarLayer);
			for (int i = 0; i < uids.Count; i++)
			{
				radarLayer.Delete(uids[i]);
			}
			// The area is always the shape with uid 1.
			TGIS_Shape area = testLayer.GetShape(1L);
			area = area.MakeEditable();
			double areaSize = area.Area();
			TGIS_Topology topology = new TGIS_Topology();
			TGIS_LayerVector currentLayer = (TGIS_LayerVector)this.MainForm.GetCurrentLayer();
			TGIS_Extent extent = testLayer.Extent;
			bool hasError = false;
			ViewerExtensions.InvalidateMapSafe(this.MainForm.tgis_ViewerWnd_0);
			// Ids are taken before the clip rectangle is created in the same layer, so the
			// rectangle is not clipped against itself.
			uids = AppHelpers.GetAllShapeIds(currentLayer);
			TGIS_Shape clip = currentLayer.CreateShape(TGIS_ShapeType.Polygon);
			clip.Reset();
			clip.Lock(TGIS_Lock.Extent);
			clip.AddPart();
			TGIS_Point corner = new TGIS_Point(extent.XMin, extent.YMin);
			clip.AddPoint(corner);
			clip.AddPoint(new TGIS_Point(extent.XMin, extent.YMax));
			clip.AddPoint(new TGIS_Point(extent.XMax, extent.YMax));
			clip.AddPoint(new TGIS_Point(extent.XMax, extent.YMin));
			clip.AddPoint(corner);
			clip.Unlock();
			for (int i = 0; i < uids.Count; i++)
			{
				TGIS_Shape shape = currentLayer.GetShape(uids[i]);
				shape = shape.MakeEditable();
				TGIS_Shape clipped = shape.Intersection(clip, true);
				// Every original is deleted; only shapes that intersect the rectangle come back,
				// with their fields copied.
				currentLayer.Delete(uids[i]);
				if (clipped != null)
				{
					clipped = currentLayer.AddShape(clipped);
					clipped.CopyFields(shape);
				}
			}
			currentLayer.Delete(clip.Uid);
			double total = 0.0;
			// The relation string limits the search to cells whose interior meets the area's
			// interior.
			TGIS_Shape cell = currentLayer.FindFirst(area.Extent, "", area, "T********", true);
			while (cell != null)
			{
				cell = cell.MakeEditable();
				TGIS_Shape piece = topology.Combine(area, cell, TGIS_TopologyCombineType.Intersection, false);
				if (piece != null)
				{
					double rainfall = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(cell, "Rainfall"));
					if (this.ClampRainfall)
					{
						if (rainfall < this.MinRainfall)
						{
							rainfall = 0.0;
						}
						if (rainfall > this.MaxRainfall)
						{
							// The cap goes through float, so it carries single precision.
							rainfall = (double)((float)this.MaxRainfall);
						}
					}
					double pieceArea = piece.Area();
					total += rainfall * pieceArea / areaSize;
					// hasError is set when one piece covers the whole area; the current layer is
					// then kept instead of deleted.
					if (pieceArea == areaSize)
					{
						hasError = true;
					}
					clip = radarLayer.AddShape(piece);
				}
				cell = currentLayer.FindNext();
			}
			if (!hasError)
			{
				this.MainForm.DeleteLayerByName(currentLayer.Name);
				ViewerExtensions.InvalidateMapSafe(this.MainForm.tgis_ViewerWnd_0);
			}
			total = System.Math.Round(total, 3);
			// The rounded total is shown as the progress bar caption.
			this.MainForm.SetProgressBar(total + ", Has error = " + hasError, 10);
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Builds AverageRateSeriesIndex colours fading from white toward the end blue. The steps use
	/// integer division before the cast: with 10 colours they are 21, 15 and 5, so index 1 is
	/// (234,240,250). The last entry is forced to the end colour, and the count must be at least 1.
	/// </summary>
	private Color[] BuildRainColorPalette()
	{
		int count = AverageRateSeriesIndex;
		Color[] colors = new Color[AverageRateSeriesIndex];
		Color startColor = Color.White;
		Color endColor = Color.FromArgb(42, 102, 201);
		double stepR = (double)((255 - endColor.R) / AverageRateSeriesIndex);
		double stepG = (double)((255 - endColor.G) / AverageRateSeriesIndex);
		double stepB = (double)((255 - endColor.B) / AverageRateSeriesIndex);
		for (int i = 0; i < count; i++)
		{
			int red = (int)((double)startColor.R - stepR * (double)i);
			int green = (int)((double)startColor.G - stepG * (double)i);
			int blue = (int)((double)startColor.B - stepB * (double)i);
			colors[i] = Color.FromArgb(red, green, blue);
		}
		colors[count - 1] = endColor;
		return colors;
	}

	/// <summary>
	/// Picks a band by the natural log of the value, with band width maxValue / ramp length. For
	/// example, 10 colours and maxValue 5 give a width of 0.5, and value 10 (ln 2.30) picks index
	/// 4. Values of 1 or less, including 0, return the first colour, and logs past the last band
	/// return the last colour.
	/// </summary>
	public Color GetColorForValue(double value, double maxValue)
	{
		int count = this.ColorRamp.Length;
		double step = maxValue / (double)count;
		value = System.Math.Log(value);
		if (value <= 0.0)
		{
			return this.ColorRamp[0];
		}
		int index = 0;
		while (index < count && (value <= (double)index * step || value >= (double)(index + 1) * step))
		{
			index++;
		}
		if (index >= count)
		{
			return this.ColorRamp[count - 1];
		}
		return this.ColorRamp[index];
	}

	/// <summary>
	/// Reads direction and speed from the supplement file next to the layer's shapefile and turns
	/// speed from knots into km/h; direction is returned unchanged.
	/// </summary>
	private bool TryReadSupplementWind(string path, ref double direction, ref double speed)
	{
		try
		{
			string supplementPath = this.BuildShapefilePath(path);
			supplementPath += SupplementFileSuffix;
			if (this.ReadStormSpeedDirection(supplementPath, ref direction, ref speed))
			{
				speed = speed * 1.852;
				return true;
			}
		}
		catch (Exception value)
		{
			Console.Write(value);
		}
		return false;
	}

	/// <summary>
	/// Computes 450 minus the angle and reduces only values above 360. For example, 0 gives 90, 90
	/// gives 360 and 270 gives 180.
	/// </summary>
	private double ToRadarAngle(double angle)
	{
		double result = 360.0 - angle + 90.0;
		while (result > 360.0)
		{
			result -= 360.0;
		}
		return result;
	}

	/// <summary>
	/// Same formula as ToRadarAngle; applying it twice gives back the input, so one function serves
	/// both directions.
	/// </summary>
	public double ToCompassAngle(double angle)
	{
		double result = 360.0 - angle + 90.0;
		while (result > 360.0)
		{
			result -= 360.0;
		}
		return result;
	}

	/// <summary>
	/// Averages the supplement-file winds of the files in the ForecastHours before the layer's file
	/// time, using at most ForecastHours2 readings. On success it returns compass direction, speed
	/// in km/h and a report.
	/// </summary>
	internal bool TryReadForecastWind(string path, ref double direction, ref double speed, out string report)
	{
		report = null;
		StringBuilder reportText = new StringBuilder();
		int found = 0;
		reportText.Append(Localizer2.GetLocalizedString("3432"));
		try
		{
			List<GaugeVelocityCalculator.VelocityVector> vectors = new List<GaugeVelocityCalculator.VelocityVector>();
			double readSpeed = 0.0;
			double readDirection = (double)0f;
			DateTime endTime = System.DateTime.Now;
			if (!RadarDataManager.TryParseLocalFileDate(path, ref endTime))
			{
				return false;
			}
			DateTime startTime = endTime.AddHours(-this.ForecastHours);
			DataTable table = this.LoadTableForRange(startTime, endTime, RadarDataManager.GetRadarProducts()[this.ForecastSourceIndex].Description);
			if (table != null && table.Rows.Count != 0)
			{
				// Rows are walked from last to first; rows whose path gives no date or has no
				// readable supplement are skipped.
				for (int i = table.Rows.Count - 1; i >= 0; i--)
				{
					string filePath = this.BuildShapefilePath(table.Rows[i].ItemArray[0].ToString());
					DateTime fileTime = System.DateTime.Now;
					if (RadarDataManager.TryParseLocalFileDate(filePath, ref fileTime))
					{
						filePath += SupplementFileSuffix;
						if (this.ReadStormSpeedDirection(filePath, ref readDirection, ref readSpeed))
						{
							reportText.AppendLine(string.Format("\t{0}  \t{1} \t {2} \t{3}", new object[]
							{
								System.IO.Path.GetFileNameWithoutExtension(filePath),
								fileTime,
								readSpeed,
								readDirection
							}));
							found++;
							GaugeVelocityCalculator.VelocityVector vector = new GaugeVelocityCalculator.VelocityVector();
							// Each bearing is turned into a mathematical angle so the winds can be
							// added as vectors.
							vector.DirectionDeg = this.ToCompassAngle(readDirection);
							vector.DirectionRad = vector.DirectionDeg * 3.1415926535897931 / 180.0;
							vector.Speed = readSpeed;
							vectors.Add(vector);
						}
						if (found >= this.ForecastHours2)
						{
							break;
						}
					}
				}
				if (vectors.Count == 0)
				{
					return false;
				}
				if (vectors.Count == 1)
				{
					direction = vectors[0].DirectionDeg;
					speed = vectors[0].Speed;
				}
				else
				{
					double sumX = 0.0;
					double sumY = 0.0;
					for (int i = 0; i < vectors.Count; i++)
					{
						sumX += System.Math.Cos(vectors[i].DirectionRad) * vectors[i].Speed;
						sumY += System.Math.Sin(vectors[i].DirectionRad) * vectors[i].Speed;
					}
					double meanX = sumX / (double)vectors.Count;
					double meanY = sumY / (double)vectors.Count;
					// Atan only covers -90 to 90, so when the mean points west the sign of speed
					// comes out negative. For example, mean (-1, 1) gives -45°, speed -1.414,
					// compass 135, then 315 after the flip below, which is the bearing of 135°.
					double angle = System.Math.Atan(meanY / meanX);
					speed = meanY / System.Math.Sin(angle);
					direction = angle * 180.0 / 3.1415926535897931;
				}
				direction = this.ToCompassAngle(direction);
				if (speed < 0.0)
				{
					speed = -speed;
					direction += 180.0;
				}
				if (direction < 0.0)
				{
					direction += 360.0;
				}
				while (direction >= 360.0)
				{
					direction -= 360.0;
				}
				// Speed is turned from knots into km/h and rounded to a whole number, as is the
				// direction; the report lines keep the raw readings.
				speed = System.Math.Round(speed * 1.852);
				direction = System.Math.Round(direction);
				reportText.AppendLine(string.Format("\tSpeed:                    {0} km/hr", speed));
				report = string.Format(Localizer2.GetLocalizedString("3433"), found) + reportText.ToString();
				return true;
			}
			return false;
		}
		catch (Exception value)
		{
			Console.Write(value);
			return false;
		}
	}

	/// <summary>
	/// Returns the .shp files in the source product's Forecast folder whose name holds "_FC[a,b]"
	/// with b equal to hour, so "x_FC[3,1.5]" matches hour 1.5. Returns null when ExtendToGround is
	/// off or the folder is missing.
	/// </summary>
	internal string[] FindForecastFilesForHour(double hour)
	{
		string[] files = null;
		string path = this.BaseOutputFolder;
		List<string> matches = new List<string>();
		char[] separator = new char[]
		{
			','
		};
		if (!this.ExtendToGround)
		{
			return null;
		}
		if (!path.EndsWith("\\"))
		{
			path += "\\";
		}
		string folder = path + RadarDataManager.GetRadarProducts()[this.ForecastSourceIndex].Name + "\\Forecast";
		if (System.IO.Directory.Exists(folder))
		{
			files = System.IO.Directory.GetFiles(folder, "*.shp");
		}
		if (files == null)
		{
			return null;
		}
		for (int i = 0; i < files.Length; i++)
		{
			string name = System.IO.Path.GetFileNameWithoutExtension(files[i]);
			int index = name.IndexOf("_FC[");
			// Index must be above 0, so a tag at the very start of the name is ignored.
			if (index > 0)
			{
				name = name.Substring(index + 4);
				index = name.IndexOf("]");
				if (index > 0)
				{
					name = name.Substring(0, index);
					string[] parts = name.Split(separator);
					// b must equal hour exactly, and text that does not parse counts as 0.
					if (parts.Length == 2 && AppHelpers.ParseDoubleOrZero(parts[1]) == hour)
					{
						matches.Add(files[i]);
					}
				}
			}
		}
		files = matches.ToArray();
		return files;
	}
}
