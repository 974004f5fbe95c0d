/*
 * Turns radar product shapefiles into per-shape rainfall values and finds each file's peak. Each
 * calculation loads the file as a TatukGIS vector layer and attaches it to the off-screen viewer.
 * It then adds or renames attribute fields and walks the shapes, writing derived values. Afterward
 * it saves and removes the layer, deletes sidecar files, records the rounded peak through
 * UpdateMaxRainfall and closes the viewer. CalculateRainfall carries state across calls in
 * LastMultiplier, LastPower, LastCoefficientTime, LastBias and LastFileTime, so later files within
 * an hour reuse earlier coefficients or bias. The header and rename helpers read station, product
 * and time from file contents.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;
using TatukGIS.NDK;
using TatukGIS.NDK.WinForms;

public partial class RadarDataManager
{
	/// <summary>
	/// Converts each shape's dBZ to reflectivity Z, then to rain rate R, then to rainfall R times
	/// bias, and returns the largest rainfall rounded to 2 decimals. It returns 0 without touching
	/// the layer when creation yields null or the file is missing. When the date cannot be parsed
	/// it returns 0 without calling UpdateMaxRainfall or writing a details file. biasReport may be
	/// null.
	/// </summary>
	private double CalculateRainfall(string filePath, int productIndex, bool useLastBias, StringBuilder biasReport, bool appendValues)
	{
		string dbzField = "dBZ";
		string zField = "Z";
		string rateField = "R";
		string multiplierField = "A";
		string powerField = "b";
		string biasField = "Bias";
		string rainfallField = "Rainfall";
		double result = 0.0;
		double bias = 0.0;
		StringBuilder report = new StringBuilder();
		StringBuilder coefficientReport = new StringBuilder();
		bool productBiasUsed = false;
		bool previousBiasUsed = false;
		string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
		// The layer is created before the existence check, so a missing file is caught either by a
		// null layer or by the check below.
		TGIS_LayerVector layer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(fileNameWithoutExtension, filePath);
		if (layer == null)
		{
			this.UpdateMaxRainfall(filePath, result);
			return result;
		}
		if (!File.Exists(filePath))
		{
			this.UpdateMaxRainfall(filePath, result);
			return result;
		}
		DateTime dateTime;
		if (!RainfallDataHelper.TryGetDate(filePath, out dateTime))
		{
			return result;
		}
		// For UF radar the report header uses the first default UF parameter name, so productIndex
		// only selects the name for other radar types.
		if (this.RadarType == RadarDataManager.TRadarType.UF)
		{
			report.AppendLine(UfImporter.GetDefaultParameters()[0].Name);
		}
		else
		{
			report.AppendLine(RadarDataManager.GetRadarProducts()[productIndex].Name);
		}
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("3310"), Path.GetFileName(filePath)));
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("3311"), dateTime));
		report.AppendLine();
		bool coefficientsRead = false;
		// ScaleFactor and BaseArea are the configured a and b of the Z-R relation, used unless
		// newer coefficients are found.
		double coefficientA = this.ScaleFactor;
		double coefficientB = this.BaseArea;
		// Supplement coefficients are tried only for N0B radar with AutoRefresh2 set. On success
		// they are cached with the file time so later files can reuse them.
		if (this.AutoRefresh2 && this.RadarType == RadarDataManager.TRadarType.N0B && this.TryReadReflectivityCoefficients(filePath, out coefficientA, out coefficientB, coefficientReport))
		{
			this.LastMultiplier = coefficientA;
			this.LastPower = coefficientB;
			this.LastCoefficientTime = dateTime;
			coefficientsRead = true;
		}
		// A failed supplement read sets both coefficients to 0 through its out parameters, so this
		// branch must assign them again.
		if (!coefficientsRead)
		{
			TimeSpan timeSpan = dateTime - this.LastCoefficientTime;
			// Reuse needs the file to be strictly between 0 and 1 hour after the cached read, and
			// both cached values above 0. Example: cache at 10:00 and file at 10:30 gives 0.5 h,
			// so the cache is used. A file at 10:00 or 11:00 falls back to the configured values.
			if (this.BiasOptions.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0 && this.LastMultiplier > 0.0 && this.LastPower > 0.0)
			{
				coefficientA = this.LastMultiplier;
				coefficientB = this.LastPower;
				coefficientReport.AppendLine(Localizer2.GetLocalizedString("3315"));
				coefficientReport.AppendLine(Localizer2.GetLocalizedString("3316"));
				coefficientReport.AppendLine(string.Format(Localizer2.GetLocalizedString("3317"), this.LastMultiplier));
				coefficientReport.AppendLine(string.Format(Localizer2.GetLocalizedString("3318"), this.LastPower));
				coefficientReport.AppendLine();
			}
			else
			{
				coefficientA = this.ScaleFactor;
				coefficientB = this.BaseArea;
				this.AppendCoefficientInfo(coefficientReport);
			}
		}
		try
		{
			// Later steps use the layer returned by AddLayerToViewer, not the one created above.
			layer = this.AddLayerToViewer(layer);
			try
			{
				Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(layer);
				// Both renames test the field map read before either rename, so the map does not
				// reflect renamed fields.
				if (dictionary.ContainsKey("value") && !dictionary.ContainsKey(dbzField))
				{
					layer.RenameField("value", dbzField, 20, 5);
				}
				if (dictionary.ContainsKey(zField) && !dictionary.ContainsKey(dbzField))
				{
					layer.RenameField(zField, dbzField, 20, 5);
				}
				// This checks the field map taken before any rename. If dBZ was not listed, Z was
				// renamed to dBZ or never existed, so a new Z field is added here.
				if (!dictionary.ContainsKey(zField) || !dictionary.ContainsKey(dbzField))
				{
					layer.AddField(zField, TGIS_FieldType.Float, 20, 5);
				}
				// Missing output fields are added as Float with width 20 and 5 decimals. Existing
				// fields are reused and overwritten below.
				if (!dictionary.ContainsKey(multiplierField))
				{
					layer.AddField(multiplierField, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(powerField))
				{
					layer.AddField(powerField, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(rateField))
				{
					layer.AddField(rateField, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(biasField))
				{
					layer.AddField(biasField, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(rainfallField))
				{
					layer.AddField(rainfallField, TGIS_FieldType.Float, 20, 5);
				}
			}
			catch (Exception ex)
			{
				// A field error is only logged; the shape loop still runs, and writes to a missing
				// field go wherever SetShapeAttribute sends them.
				report.AppendLine("Failed creating fields:\t" + ex.Message);
			}
			List<long> list = AppHelpers.GetAllShapeIds(layer);
			int progressStep = list.Count;
			this.MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), fileNameWithoutExtension), progressStep);
			// The progress bar advances about once per 1% of shapes. With fewer than 100 shapes,
			// progressStep is 0 and it steps on every shape.
			progressStep /= 100;
			int counter = 0;
			// Bias choice, in order: 1.0 when bias is not applied, so rainfall equals rate. Next,
			// LastBias when the caller asks for it. Next, LastBias if the file is within an hour
			// after LastGageTime. For N0B with ExportEnabled2, a gage bias from the supplement
			// file, then LastBias within an hour of LastFileTime. Otherwise BiasOptions.Scale.
			if (!this.BiasOptions.BiasApplied)
			{
				bias = 1.0;
			}
			else
			{
				TimeSpan timeSpan = dateTime - this.LastGageTime;
				if (!useLastBias)
				{
					if (this.BiasOptions.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0)
					{
						bias = this.LastBias;
						previousBiasUsed = true;
					}
					else
					{
						bias = 0.0;
						if (this.ExportEnabled2 && this.RadarType == RadarDataManager.TRadarType.N0B)
						{
							// A bias read from the supplement is cached only when
							// BiasOptions.IsEnabled, which is also what the one-hour reuse checks
							// require.
							if (this.TryReadGageBias(filePath, ref bias))
							{
								productBiasUsed = true;
								if (this.BiasOptions.IsEnabled)
								{
									this.LastBias = bias;
									this.LastFileTime = dateTime;
								}
							}
							else
							{
								timeSpan = dateTime - this.LastFileTime;
								if (this.BiasOptions.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0)
								{
									bias = this.LastBias;
									previousBiasUsed = true;
								}
								else
								{
									bias = (double)this.BiasOptions.Scale;
								}
							}
						}
						else
						{
							bias = (double)this.BiasOptions.Scale;
						}
					}
				}
				else
				{
					bias = this.LastBias;
				}
			}
			for (int i = 0; i < list.Count; i++)
			{
				// Null shapes are skipped and do not advance the progress counter.
				TGIS_Shape shape = layer.GetShape(list[i]);
				if (shape != null)
				{
					// All attribute writes go to the shape returned by MakeEditable.
					shape = shape.MakeEditable();
					// A missing or unparsable dBZ reads as 0, giving Z = 10^0 = 1. Example: 40 dBZ
					// gives Z = 10^4 = 10000.
					float dbz = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, dbzField));
					double value = Math.Pow(10.0, (double)(dbz / 10f));
					// Inverts Z = a·R^b to get the rain rate, R = (Z/a)^(1/b), where num is a and
					// coefficientB is b. Example: Z = 10000, a = 300, b = 1.4 gives R = 33.33^(0.714),
					// about 12.2.
					double rate = Math.Pow(value / coefficientA, 1.0 / coefficientB);
					if (rate < 0.0)
					{
						rate = 0.0;
					}
					// Values are rounded to 3 decimals and turned to text with the current
					// culture's number format.
					string value2 = Math.Round(value, 3).ToString();
					this.MainForm.SetShapeAttribute(shape, zField, value2, false, null, false);
					value2 = Math.Round(rate, 3).ToString();
					this.MainForm.SetShapeAttribute(shape, rateField, value2, false, null, false);
					this.MainForm.SetShapeAttribute(shape, multiplierField, coefficientA.ToString(), false, null, false);
					this.MainForm.SetShapeAttribute(shape, powerField, coefficientB.ToString(), false, null, false);
					// Example: rate 12.2 with bias 0.8 gives rainfall 9.76.
					double rainfall = rate * bias;
					value2 = Math.Round(rainfall, 3).ToString();
					this.MainForm.SetShapeAttribute(shape, rainfallField, value2, false, null, false);
					// Bias keeps 6 decimals so small correction factors are not flattened.
					value2 = Math.Round(bias, 6).ToString();
					this.MainForm.SetShapeAttribute(shape, biasField, value2, false, null, false);
					if (rainfall > result)
					{
						result = rainfall;
					}
					counter++;
					// Steps when the counter passes progressStep. Example: 1000 shapes gives
					// progressStep 10, so the bar steps on every 11th shape.
					if (counter > progressStep)
					{
						counter = 0;
						this.MainForm.Step(i);
					}
				}
			}
			if (appendValues)
			{
				// Runs only after every shape has its Rainfall value written.
				this.AppendRainfallValues(layer, dateTime);
			}
		}
		catch (Exception ex2)
		{
			report.AppendLine("Failed calculating rainfall:\t" + ex2.Message);
		}
		finally
		{
			// Runs even after a failure, so the layer is saved, removed from the viewer and its
			// sidecars deleted. layer is already non-null here because of the early return.
			this.MainForm.SetCaption(string.Format(Localizer2.GetLocalizedString("797"), layer?.Name));
			this.RemoveLayer(layer, report);
			this.DeleteShapeSidecarFiles(filePath);
		}
		this.MainForm.CloseBar();
		try
		{
			// The returned peak, the buffers and the report all use this 2-decimal value.
			result = Math.Round(result, 2);
			this.UpdateMaxRainfall(filePath, result);
			if (this.ImportBuffers != null)
			{
				// Products 1 and 5 each fill their own set of parallel lists: time, bias, peak,
				// ActiveIndex and LagHours. All five are appended together so the lists stay
				// aligned. Other products add nothing here.
				if (productIndex == 1)
				{
					this.ImportBuffers.TimeStamps2.Add(dateTime);
					this.ImportBuffers.Values6.Add((float)bias);
					this.ImportBuffers.Values9.Add((float)result);
					this.ImportBuffers.Values7.Add((float)this.ActiveIndex);
					this.ImportBuffers.Values8.Add((float)this.BiasOptions.LagHours);
				}
				else if (productIndex == 5)
				{
					this.ImportBuffers.TimeStamps4.Add(dateTime);
					this.ImportBuffers.Values14.Add((float)bias);
					this.ImportBuffers.Values17.Add((float)result);
					this.ImportBuffers.Values15.Add((float)this.ActiveIndex);
					this.ImportBuffers.Values16.Add((float)this.BiasOptions.LagHours);
				}
				// Coefficients are recorded independently of the branch above, only for the
				// product matching CoefficientRadarIndex.
				if (productIndex == this.CoefficientRadarIndex)
				{
					this.ImportBuffers.Values10.Add((float)coefficientA);
					this.ImportBuffers.Values11.Add((float)coefficientB);
				}
			}
			this.AppendBiasReport(this.BiasOptions, useLastBias, previousBiasUsed, productBiasUsed, bias, biasReport);
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("3313"), result));
			report.AppendLine();
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("3314"), DateTime.Now));
			report.AppendLine();
		}
		catch (Exception ex3)
		{
			report.AppendLine("Failed adding bias, max rainfall, etc.:\t" + ex3.Message);
		}
		// The details file is overwritten each run with the main report, then the coefficient
		// section, then the optional bias section.
		string text = this.GetDetailsPath(filePath);
		try
		{
			FileStream fileStream = new FileStream(text, FileMode.Create, FileAccess.Write);
			StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream);
			streamWriter.Write(report.ToString());
			streamWriter.Write(coefficientReport.ToString());
			if (biasReport != null)
			{
				streamWriter.Write(biasReport.ToString());
			}
			// Write errors only go to the console, so they never change the returned peak.
			streamWriter.Close();
			fileStream.Close();
		}
		catch (Exception ex4)
		{
			Console.Write(ex4.Message);
		}
		this.CloseViewer();
		return result;
	}

	/// <summary>
	/// Appends to the full path including its extension, e.g. "scan.shp" gives
	/// "scan.shp_details.txt".
	/// </summary>
	private string GetDetailsPath(string filePath)
	{
		return filePath + "_details.txt";
	}

	/// <summary>
	/// Viewer work is marshalled to the form's UI thread with a blocking Invoke when called from
	/// another thread.
	/// </summary>
	internal void CloseViewer()
	{
		if (this.MainForm.InvokeRequired)
		{
			RadarDataManager.CloseViewerHandler method = new RadarDataManager.CloseViewerHandler(this.TryCloseViewer);
			this.MainForm.Invoke(method, new object[0]);
			return;
		}
		this.TryCloseViewer();
	}

	/// <summary>
	/// If closing throws, a fresh viewer replaces the old one so later layer loads still have a
	/// viewer.
	/// </summary>
	private void TryCloseViewer()
	{
		try
		{
			this.viewerBmp.Close();
		}
		catch
		{
			this.viewerBmp = new TGIS_ViewerBmp();
		}
	}

	/// <summary>
	/// Converts the "value" field from inches to millimetres into Rainfall and returns the peak in
	/// mm, rounded to 2 decimals. A missing file still records 0 and writes a details file noting
	/// the absence. A null layer returns 0 with no details file. Any other exception is printed and
	/// the current peak returned.
	/// </summary>
	private double CalculateRainfallInches(string filePath)
	{
		string rainfallField = "Rainfall";
		double result = 0.0;
		DateTime timestamp = DateTime.Now;
		StringBuilder details = new StringBuilder();
		try
		{
			// If the name holds no parsable date, the report shows the current time.
			RadarDataManager.TryParseLocalFileDate(filePath, ref timestamp);
			// The header uses the name of product 6 regardless of the file given.
			details.AppendLine(RadarDataManager.GetRadarProducts()[6].Name);
			details.AppendLine(string.Format(Localizer2.GetLocalizedString("3310"), Path.GetFileName(filePath)));
			details.AppendLine(string.Format(Localizer2.GetLocalizedString("3311"), timestamp));
			details.AppendLine();
			if (!File.Exists(filePath))
			{
				details.AppendLine(Localizer2.GetLocalizedString("3319"));
			}
			else
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
				TGIS_LayerVector layer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(fileNameWithoutExtension, filePath);
				if (layer == null)
				{
					this.UpdateMaxRainfall(filePath, result);
					return result;
				}
				try
				{
					layer = this.AddLayerToViewer(layer);
					try
					{
						Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(layer);
						if (!dictionary.ContainsKey(rainfallField))
						{
							layer.AddField(rainfallField, TGIS_FieldType.Float, 20, 5);
						}
					}
					catch (Exception ex)
					{
						details.AppendLine("Failed creating fields:\t" + ex.Message);
					}
					List<long> list = AppHelpers.GetAllShapeIds(layer);
					int progressStep = list.Count;
					this.MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), fileNameWithoutExtension), progressStep);
					progressStep /= 100;
					int counter = 0;
					for (int i = 0; i < list.Count; i++)
					{
						TGIS_Shape shape = layer.GetShape(list[i]);
						if (shape != null)
						{
							shape = shape.MakeEditable();
							// Example: 0.5 inches becomes 12.7 mm. Unparsable values become 0.
							double rainfallMm = (double)AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, "value"));
							rainfallMm *= 25.4;
							if (rainfallMm < 0.0)
							{
								rainfallMm = 0.0;
							}
							string value = Math.Round(rainfallMm, 3).ToString();
							this.MainForm.SetShapeAttribute(shape, rainfallField, value, false, null, false);
							if (rainfallMm > result)
							{
								result = rainfallMm;
							}
							counter++;
							if (counter > progressStep)
							{
								counter = 0;
								this.MainForm.Step(i);
							}
						}
					}
				}
				catch (Exception ex2)
				{
					details.AppendLine("Failed calculating rainfall:\t" + ex2.Message);
				}
				finally
				{
					// layer is not null here because a null layer returns before the
					// try.
					this.MainForm.SetCaption(string.Format(Localizer2.GetLocalizedString("797"), layer.Name));
					this.RemoveLayer(layer, details);
					this.DeleteShapeSidecarFiles(filePath);
				}
				this.MainForm.CloseBar();
			}
			result = Math.Round(result, 2);
			this.UpdateMaxRainfall(filePath, result);
			// Same path that GetDetailsPath builds.
			string detailsPath = filePath + "_details.txt";
			try
			{
				FileStream fileStream = new FileStream(detailsPath, FileMode.Create, FileAccess.Write);
				StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream);
				streamWriter.Write(details.ToString());
				streamWriter.Close();
				fileStream.Close();
			}
			catch (Exception ex3)
			{
				Console.Write(ex3.Message);
			}
			details = null;
			this.CloseViewer();
		}
		catch (Exception ex4)
		{
			Console.Write(ex4.Message);
		}
		return result;
	}

	/// <summary>
	/// Layer removal touches the viewer, so it runs on the UI thread with a blocking Invoke when
	/// needed.
	/// </summary>
	public void RemoveLayer(TGIS_LayerVector layer, StringBuilder log)
	{
		if (this.MainForm.InvokeRequired)
		{
			RadarDataManager.LayerReportHandler method = new RadarDataManager.LayerReportHandler(this.RemoveLayerCore);
			this.MainForm.Invoke(method, new object[]
			{
				layer,
				log
			});
			return;
		}
		this.RemoveLayerCore(layer, log);
	}

	/// <summary>
	/// The name is read before saving so the viewer entry can be deleted afterward. A save failure
	/// skips the delete and is logged only if a log is given.
	/// </summary>
	private void RemoveLayerCore(TGIS_LayerVector layer, StringBuilder log)
	{
		try
		{
			string name = layer.Name;
			ProjectFile.SaveLayerSafely(layer);
			this.viewerBmp.Delete(name);
		}
		catch (Exception ex)
		{
			if (log != null)
			{
				log.AppendLine("Failed saving shape file: \t" + ex.Message);
			}
		}
	}

	/// <summary>
	/// Copies the rate field R into Rainfall, clamped at 0 and rounded to 3 decimals, with no
	/// coefficients or bias. Returns the peak rounded to 2 decimals. A raw "value" field is renamed
	/// to R first, and fields here use width 32.
	/// </summary>
	private double CalculateRawRainfall(string filePath)
	{
		string rateField = "R";
		string rainfallField = "Rainfall";
		double result = 0.0;
		DateTime timestamp = DateTime.Now;
		try
		{
			if (!File.Exists(filePath))
			{
				this.UpdateMaxRainfall(filePath, result);
				return result;
			}
			RadarDataManager.TryParseLocalFileDate(filePath, ref timestamp);
			string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
			TGIS_LayerVector layer = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(fileNameWithoutExtension, filePath);
			try
			{
				layer = this.AddLayerToViewer(layer);
				try
				{
					Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(layer);
					if (dictionary.ContainsKey("value") && !dictionary.ContainsKey(rateField))
					{
						layer.RenameField("value", rateField, 32, 5);
					}
					if (!dictionary.ContainsKey(rainfallField))
					{
						layer.AddField(rainfallField, TGIS_FieldType.Float, 32, 5);
					}
				}
				catch (Exception ex)
				{
					Console.Write(ex.ToString());
				}
				List<long> list = AppHelpers.GetAllShapeIds(layer);
				int progressStep = list.Count;
				this.MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), fileNameWithoutExtension), progressStep);
				progressStep /= 100;
				int counter = 0;
				for (int i = 0; i < list.Count; i++)
				{
					TGIS_Shape shape = layer.GetShape(list[i]);
					if (shape != null)
					{
						shape = shape.MakeEditable();
						// After the rename above, R holds what was the "value" field.
						double rate = (double)AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(shape, rateField));
						if (rate < 0.0)
						{
							rate = 0.0;
						}
						string value = Math.Round(rate, 3).ToString();
						this.MainForm.SetShapeAttribute(shape, rainfallField, value, false, null, false);
						if (rate > result)
						{
							result = rate;
						}
						counter++;
						if (counter > progressStep)
						{
							counter = 0;
							this.MainForm.Step(i);
						}
					}
				}
			}
			catch (Exception ex2)
			{
				Console.Write(ex2.Message);
			}
			finally
			{
				this.MainForm.SetCaption(string.Format(Localizer2.GetLocalizedString("797"), layer?.Name));
				// A null log means save failures here are not recorded.
				this.RemoveLayer(layer, null);
				this.DeleteShapeSidecarFiles(filePath);
			}
			this.MainForm.CloseBar();
			result = Math.Round(result, 2);
			this.UpdateMaxRainfall(filePath, result);
			this.CloseViewer();
		}
		catch (Exception ex3)
		{
			Console.Write(ex3.Message);
		}
		return result;
	}

	/// <summary>
	/// Looks for the gage/radar bias in a supplement text file. Its name is the upper-cased
	/// station, "_", product 8's code, the file name from character 8 on, and ".shp_sup.txt",
	/// inside the product 8 folder under the root. Names shorter than 8 characters throw before any
	/// reading. Returns false, leaving bias unchanged, when nothing is found.
	/// </summary>
	private bool TryReadGageBias(string filePath, ref double bias)
	{
		string text = "GAGE/RADAR BIAS ESTIMATE";
		int num = 8;
		if (string.IsNullOrEmpty(filePath))
		{
			return false;
		}
		string supplementName = Path.GetFileNameWithoutExtension(filePath);
		supplementName = this.StationId.ToUpper() + "_" + RadarDataManager.GetRadarProducts()[num].Code + supplementName.Substring(8) + ".shp_sup.txt";
		string supplementPath = this.GetRootFolder() + "\\" + RadarDataManager.GetRadarProducts()[num].Name + "\\";
		if (!this.TryGetOutputFile(supplementPath, supplementName, ref supplementPath))
		{
			return false;
		}
		if (!File.Exists(supplementPath))
		{
			return false;
		}
		StreamReader reader = new StreamReader(new FileStream(supplementPath, FileMode.Open, FileAccess.Read));
		try
		{
			string line = reader.ReadLine();
			while (!reader.EndOfStream)
			{
				line = line.Trim();
				// The label match ignores case. The number is the text after the last space.
				// Example: "GAGE/RADAR BIAS ESTIMATE 0.85" gives 0.85. A parse error skips to the
				// next line.
				int position = line.IndexOf(text, StringComparison.InvariantCultureIgnoreCase);
				if (position >= 0)
				{
					try
					{
						position = line.LastIndexOf(' ');
						if (position > 0)
						{
							string value = line.Substring(position);
							bias = Convert.ToDouble(value);
							return true;
						}
					}
					catch
					{
					}
				}
				line = reader.ReadLine();
			}
		}
		finally
		{
			reader.Close();
			reader = null;
		}
		return false;
	}

	/// <summary>
	/// Reads the Z-R multiplier and power from the matching N1P supplement file in the product 8
	/// folder, using the same naming as the bias lookup. Both outs are 0 unless both values are
	/// found and positive. On success it appends a coefficient section to report.
	/// </summary>
	private bool TryReadReflectivityCoefficients(string filePath, out double multiplier, out double power, StringBuilder report)
	{
		string text = "REFLECT-TO-PRECIP RATE CONVERSION MULTIPLICATIVE COEFFICIENT";
		string text2 = "REFLECT-TO-PRECIP RATE CONVERSION POWER COEFFICIENT";
		double num = 0.0;
		double num2 = 0.0;
		power = num;
		multiplier = num2;
		string supplementName = Path.GetFileNameWithoutExtension(filePath);
		supplementName = this.StationId.ToUpper() + "_N1P" + supplementName.Substring(8) + ".shp_sup.txt";
		string supplementPath = this.GetRootFolder() + "\\" + RadarDataManager.GetRadarProducts()[8].Name + "\\";
		if (!this.TryGetOutputFile(supplementPath, supplementName, ref supplementPath))
		{
			return false;
		}
		if (!File.Exists(supplementPath))
		{
			return false;
		}
		StreamReader reader = new StreamReader(new FileStream(supplementPath, FileMode.Open, FileAccess.Read));
		bool flag = false;
		bool powerFound = false;
		bool multiplierFound = flag;
		double num3 = 0.0;
		double powerValue = 0.0;
		double multiplierValue = num3;
		try
		{
			string line = reader.ReadLine();
			while (!reader.EndOfStream)
			{
				line = line.Trim();
				// One line can match either label. Each value is the text after the last space and
				// counts only if it parses and is above 0.
				int position = line.IndexOf(text, StringComparison.InvariantCultureIgnoreCase);
				if (position >= 0)
				{
					try
					{
						position = line.LastIndexOf(' ');
						if (position > 0)
						{
							multiplierValue = Convert.ToDouble(line.Substring(position));
							if (multiplierValue > 0.0)
							{
								multiplierFound = true;
							}
						}
					}
					catch
					{
					}
				}
				position = line.IndexOf(text2, StringComparison.InvariantCultureIgnoreCase);
				if (position >= 0)
				{
					try
					{
						position = line.LastIndexOf(' ');
						if (position > 0)
						{
							powerValue = Convert.ToDouble(line.Substring(position));
							if (powerValue > 0.0)
							{
								powerFound = true;
							}
						}
					}
					catch
					{
					}
				}
				// Reading stops as soon as both coefficients are found. Later lines cannot
				// override them.
				if (multiplierFound && powerFound)
				{
					break;
				}
				line = reader.ReadLine();
			}
		}
		finally
		{
			reader.Close();
			reader = null;
		}
		if (multiplierFound && powerFound)
		{
			multiplier = multiplierValue;
			power = powerValue;
			report.AppendLine(Localizer2.GetLocalizedString("3315"));
			report.AppendLine(Localizer2.GetLocalizedString("3320"));
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("3317"), multiplier));
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("3318"), power));
			report.AppendLine();
			return true;
		}
		return false;
	}

	/// <summary>
	/// Names the coefficient set when ScaleFactor and BaseArea exactly equal a preset pair.
	/// Otherwise it uses the generic localized label.
	/// </summary>
	private void AppendCoefficientInfo(StringBuilder report)
	{
		string text = Localizer2.GetLocalizedString("110");
		for (int i = 0; i < FormOptions.presetNames.Length; i++)
		{
			double presetMultiplier = Convert.ToDouble(FormOptions.presetCoefficients[i, 0]);
			double presetPower = Convert.ToDouble(FormOptions.presetCoefficients[i, 1]);
			if (this.ScaleFactor == presetMultiplier && this.BaseArea == presetPower)
			{
				text = FormOptions.presetNames[i];
				break;
			}
		}
		report.AppendLine(Localizer2.GetLocalizedString("3315"));
		report.AppendLine(string.Format("       {0}", text));
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("3317"), this.ScaleFactor));
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("3318"), this.BaseArea));
		report.AppendLine();
	}

	/// <summary>
	/// Returns true with headerName set only when the file exists, its header station matches
	/// StationId ignoring case and whitespace, and the header text yields a date. Every failure
	/// leaves headerName null and productCode possibly set by the header read. A mismatch with an
	/// empty header station is not logged.
	/// </summary>
	public bool TryValidateRadarFile(string filePath, out string headerName, out int productCode, StringBuilder log)
	{
		productCode = -1;
		headerName = null;
		string text = null;
		try
		{
			if (!File.Exists(filePath))
			{
				text = string.Format(Localizer2.GetLocalizedString("376"), filePath);
			}
			else
			{
				string headerStation;
				string header = this.ReadRadarFileHeader(filePath, out productCode, out headerStation);
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(headerStation, this.StationId))
				{
					if (!string.IsNullOrEmpty(headerStation))
					{
						text = string.Format("File {0} has a different station ID {1} than {2}.", Path.GetFileName(filePath), headerStation, this.StationId.ToUpper());
					}
				}
				else
				{
					DateTime timestamp = DateTime.Now;
					if (RadarDataManager.TryParseFileDate(header, ref timestamp))
					{
						headerName = header;
						return true;
					}
					text = string.Format(Localizer2.GetLocalizedString("3347"), Path.GetFileName(filePath));
				}
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
		finally
		{
			if (log != null && text != null)
			{
				// The message is logged in finally, so it is added even when an exception occurred
				// after it was set.
				log.AppendLine(text);
			}
		}
		return false;
	}

	/// <summary>
	/// Reads the first 50 bytes as ASCII and requires "SDUS" in them, otherwise returning null. It
	/// joins the 30 header bytes from that marker with the decoded payload. From the result it
	/// takes the station (character 7 plus characters 24–26), the product tag (characters 21–23),
	/// the product code and the scan time. It returns "station_tag_date_HHmm", or null on any
	/// error.
	/// </summary>
	private string ReadRadarFileHeader(string filePath, out int productCode, out string stationId)
	{
		BinaryReader binaryReader = null;
		productCode = -1;
		stationId = null;
		string result;
		try
		{
			binaryReader = new BinaryReader(new FileStream(filePath, FileMode.Open, FileAccess.Read));
			string text = null;
			byte[] headerBytes = binaryReader.ReadBytes(50);
			text = Encoding.ASCII.GetString(headerBytes);
			int markerIndex = text.IndexOf("SDUS");
			if (markerIndex == -1)
			{
				markerIndex = text.IndexOf("NXUS");
				result = null;
			}
			else
			{
				byte[] textHeader = new byte[30];
				if (markerIndex >= 0)
				{
					// A marker past byte 20 leaves fewer than 30 bytes to copy, so Array.Copy
					// throws and the method returns null.
					Array.Copy(headerBytes, markerIndex, textHeader, 0, 30);
				}
				byte[] payload = BinaryDataReader.ReadPayload(binaryReader);
				byte[] product = new byte[textHeader.Length + payload.Length];
				Array.Copy(textHeader, 0, product, 0, textHeader.Length);
				Array.Copy(payload, 0, product, textHeader.Length, payload.Length);
				binaryReader.Close();
				binaryReader = null;
				binaryReader = new BinaryReader(new MemoryStream(product));
				byte[] bytes = binaryReader.ReadBytes(30);
				string headerText = Encoding.ASCII.GetString(bytes);
				if (!(headerText.Substring(0, 4) != "SDUS"))
				{
					stationId = headerText[7].ToString() + headerText.Substring(24, 3);
					string productTag = headerText.Substring(21, 3);
					binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
					// Skips 16-bit big-endian words until the first -1. The fixed sequence of
					// reads after it then lands on the product code, the day count and the seconds
					// of day.
					while (RadarImporter.ReadBigEndianInt16(binaryReader) != -1)
					{
					}
					RadarImporter.ReadBigEndianInt32(binaryReader);
					RadarImporter.ReadBigEndianInt32(binaryReader);
					RadarImporter.ReadBigEndianInt16(binaryReader);
					productCode = (int)RadarImporter.ReadBigEndianInt16(binaryReader);
					RadarImporter.ReadBigEndianInt16(binaryReader);
					RadarImporter.ReadBigEndianInt16(binaryReader);
					RadarImporter.ReadBigEndianInt16(binaryReader);
					RadarImporter.ReadBigEndianInt16(binaryReader);
					short numDaysSinceEpoch = RadarImporter.ReadBigEndianInt16(binaryReader);
					int secondsOfDay = (int)RadarImporter.ReadBigEndianInt32(binaryReader);
					binaryReader.Close();
					binaryReader = null;
					int year = (int)RadarCodeConverter.DaysToDate(numDaysSinceEpoch);
					// secondsOfDay is seconds since midnight. Example: 45296 s gives hour 12 and minute
					// 34.
					int hour = secondsOfDay / 3600;
					int minute = secondsOfDay / 60 % 60;
					return string.Format("{0}_{1}_{2}_{3}{4}", new object[]
					{
						stationId,
						productTag,
						year,
						AppHelpers.FormatTwoDigits(hour),
						AppHelpers.FormatTwoDigits(minute)
					});
				}
				result = null;
			}
		}
		catch (Exception ex)
		{
			Console.Write("RadarFile.GetL3Header(): " + ex.Message);
			result = null;
		}
		finally
		{
			if (binaryReader != null)
			{
				binaryReader.Close();
			}
		}
		return result;
	}

	/// <summary>
	/// Renames a shapefile set using station, product and time found in text files. The station is
	/// the second token of the source's first line. The product is the first 3 characters of its
	/// third line. Date and time are the last two tokens of the first line of the shape's
	/// "_sup.txt" file. Nothing happens unless shapePath exists. A failure partway leaves the
	/// earlier moves done and is only printed.
	/// </summary>
	public void RenameRadarFiles(string sourcePath, string shapePath)
	{
		char[] separator = new char[]
		{
			'\t',
			' '
		};
		string[] timeFormats = new string[]
		{
			"HH:mm"
		};
		try
		{
			if (File.Exists(shapePath))
			{
				FileStream stream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read);
				StreamReader reader = new StreamReader(stream);
				string text = reader.ReadLine();
				string[] tokens = text.Split(separator);
				string station = tokens[1];
				text = reader.ReadLine();
				text = reader.ReadLine();
				reader.Close();
				string product = text.Substring(0, 3);
				FileStream stream2 = new FileStream(shapePath + "_sup.txt", FileMode.Open, FileAccess.Read);
				StreamReader supplementReader = new StreamReader(stream2);
				text = supplementReader.ReadLine();
				supplementReader.Close();
				DateTimeFormatInfo dateTimeFormatInfo = new DateTimeFormatInfo();
				dateTimeFormatInfo.SetAllDateTimePatterns(AppConstants.DateFormats, 'd');
				dateTimeFormatInfo.SetAllDateTimePatterns(timeFormats, 't');
				text = text.Trim();
				tokens = text.Split(separator);
				// The date part is parsed with AppConstants.DateFormats and the time with "HH:mm".
				// Example: a last token "14:05" ends the new name with "_1405".
				string stamp = tokens[tokens.Length - 2] + " " + tokens[tokens.Length - 1];
				DateTime dateTime = DateTime.Parse(stamp, dateTimeFormatInfo);
				string newName = string.Concat(new string[]
				{
					station,
					"_",
					product,
					"_",
					dateTime.Year.ToString(),
					AppHelpers.FormatTwoDigits(dateTime.Month),
					AppHelpers.FormatTwoDigits(dateTime.Day),
					"_",
					AppHelpers.FormatTwoDigits(dateTime.Hour),
					AppHelpers.FormatTwoDigits(dateTime.Minute)
				});
				string directoryName = Path.GetDirectoryName(shapePath);
				string fileName = Path.GetFileName(sourcePath);
				// Old names are the source file name, including any extension, plus the shapefile
				// suffix, in the shape's folder.
				string oldPath = directoryName + "\\" + fileName + ".shp";
				string newPath = directoryName + "\\" + newName + ".shp";
				File.Move(oldPath, newPath);
				oldPath += "_sup.txt";
				newPath += "_sup.txt";
				File.Move(oldPath, newPath);
				oldPath = directoryName + "\\" + fileName + ".dbf";
				newPath = directoryName + "\\" + newName + ".dbf";
				File.Move(oldPath, newPath);
				oldPath = directoryName + "\\" + fileName + ".prj";
				newPath = directoryName + "\\" + newName + ".prj";
				File.Move(oldPath, newPath);
				oldPath = directoryName + "\\" + fileName + ".shx";
				newPath = directoryName + "\\" + newName + ".shx";
				File.Move(oldPath, newPath);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	/// <summary>
	/// The SQL kind goes through AccessTableExporter's station table, and the Access kind ensures
	/// the readings table at AccessDatabasePath. Any other kind does nothing. Errors are shown in
	/// the main form instead of thrown.
	/// </summary>
	internal void SaveToDatabase()
	{
		try
		{
			if (this.DatabaseKind == RadarDataManager.DatabaseType.SQL)
			{
				new AccessTableExporter(this.MainForm, false).EnsureStationTable(this);
			}
			else if (this.DatabaseKind == RadarDataManager.DatabaseType.Access)
			{
				AccessDatabase.EnsureReadingsTable(this.AccessDatabasePath);
			}
		}
		catch (Exception ex)
		{
			this.MainForm.ShowError(ex.Message);
		}
	}
}
