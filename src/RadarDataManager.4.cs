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
	private double CalculateRainfall(string filePath, int productIndex, bool useLastBias, StringBuilder biasReport, bool appendValues)
	{
		string left = "dBZ";
		string left2 = "Z";
		string left3 = "R";
		string left4 = "A";
		string left5 = "b";
		string left6 = "Bias";
		string left7 = "Rainfall";
		double result = 0.0;
		double num5 = 0.0;
		StringBuilder stringBuilder = new StringBuilder();
		StringBuilder stringBuilder2 = new StringBuilder();
		bool flag = false;
		bool flag2 = false;
		string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
		TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(fileNameWithoutExtension, filePath);
		// These early exits return 0 before any report is written. A date that cannot be parsed
		// also skips UpdateMaxRainfall.
		if (tgis_LayerVector == null)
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
		if (this.RadarType == RadarDataManager.TRadarType.UF)
		{
			stringBuilder.AppendLine(UfImporter.GetDefaultParameters()[0].Name);
		}
		else
		{
			stringBuilder.AppendLine(RadarDataManager.GetRadarProducts()[productIndex].Name);
		}
		stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3310"), Path.GetFileName(filePath)));
		stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3311"), dateTime));
		stringBuilder.AppendLine();
		bool flag3 = false;
		double num = this.ScaleFactor;
		double num2 = this.BaseArea;
		// Per-file coefficients come from the matching supplementary text file only for N0B radar
		// with the option enabled. When they are read, they become the cached "last" values that
		// later files may reuse.
		if (this.AutoRefresh2 && this.RadarType == RadarDataManager.TRadarType.N0B && this.TryReadReflectivityCoefficients(filePath, out num, out num2, stringBuilder2))
		{
			this.LastMultiplier = num;
			this.LastPower = num2;
			this.LastCoefficientTime = dateTime;
			flag3 = true;
		}
		if (!flag3)
		{
			// A later file within one hour of the last file that carried coefficients reuses them.
			// A zero or negative gap, or one of an hour or more, falls back to the configured
			// defaults.
			TimeSpan timeSpan = dateTime - this.LastCoefficientTime;
			if (this.BiasOptions.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0 && this.LastMultiplier > 0.0 && this.LastPower > 0.0)
			{
				num = this.LastMultiplier;
				num2 = this.LastPower;
				stringBuilder2.AppendLine(Localizer2.GetLocalizedString("3315"));
				stringBuilder2.AppendLine(Localizer2.GetLocalizedString("3316"));
				stringBuilder2.AppendLine(string.Format(Localizer2.GetLocalizedString("3317"), this.LastMultiplier));
				stringBuilder2.AppendLine(string.Format(Localizer2.GetLocalizedString("3318"), this.LastPower));
				stringBuilder2.AppendLine();
			}
			else
			{
				num = this.ScaleFactor;
				num2 = this.BaseArea;
				this.AppendCoefficientInfo(stringBuilder2);
			}
		}
		try
		{
			tgis_LayerVector = this.AddLayerToViewer(tgis_LayerVector);
			try
			{
				Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(tgis_LayerVector);
				// Source grids may name reflectivity "value" or "Z". Either one is renamed to dBZ
				// so the loop always reads dBZ, and a fresh Z column is added afterwards to hold
				// linear Z.
				if (dictionary.ContainsKey("value") && !dictionary.ContainsKey(left))
				{
					tgis_LayerVector.RenameField("value", left, 20, 5);
				}
				if (dictionary.ContainsKey(left2) && !dictionary.ContainsKey(left))
				{
					tgis_LayerVector.RenameField(left2, left, 20, 5);
				}
				// This checks the field map taken before any rename. If dBZ was not listed, Z was
				// renamed to dBZ or never existed, so a new Z field is added here.
				if (!dictionary.ContainsKey(left2) || !dictionary.ContainsKey(left))
				{
					tgis_LayerVector.AddField(left2, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(left4))
				{
					tgis_LayerVector.AddField(left4, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(left5))
				{
					tgis_LayerVector.AddField(left5, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(left3))
				{
					tgis_LayerVector.AddField(left3, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(left6))
				{
					tgis_LayerVector.AddField(left6, TGIS_FieldType.Float, 20, 5);
				}
				if (!dictionary.ContainsKey(left7))
				{
					tgis_LayerVector.AddField(left7, TGIS_FieldType.Float, 20, 5);
				}
			}
			catch (Exception ex)
			{
				stringBuilder.AppendLine("Failed creating fields:\t" + ex.Message);
			}
			List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector);
			int num3 = list.Count;
			this.MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), fileNameWithoutExtension), num3);
			// The progress bar advances about once per 1% of shapes. With fewer than 100 shapes,
			// num3 is 0 and it steps on every shape.
			num3 /= 100;
			int num4 = 0;
			// Bias selection order: no bias (1.0) when bias is off; the caller's last bias when
			// useLastBias is set; a cached bias under an hour old; the bias read from the file; a
			// cached file bias under an hour old; otherwise the configured scale.
			if (!this.BiasOptions.BiasApplied)
			{
				num5 = 1.0;
			}
			else
			{
				TimeSpan timeSpan = dateTime - this.LastGageTime;
				if (!useLastBias)
				{
					if (this.BiasOptions.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0)
					{
						num5 = this.LastBias;
						flag2 = true;
					}
					else
					{
						// Zero is only a placeholder; every branch below overwrites it.
						num5 = 0.0;
						if (this.ExportEnabled2 && this.RadarType == RadarDataManager.TRadarType.N0B)
						{
							if (this.TryReadGageBias(filePath, ref num5))
							{
								flag = true;
								if (this.BiasOptions.IsEnabled)
								{
									this.LastBias = num5;
									this.LastFileTime = dateTime;
								}
							}
							else
							{
								timeSpan = dateTime - this.LastFileTime;
								if (this.BiasOptions.IsEnabled && timeSpan.TotalHours > 0.0 && timeSpan.TotalHours < 1.0)
								{
									num5 = this.LastBias;
									flag2 = true;
								}
								else
								{
									num5 = (double)this.BiasOptions.Scale;
								}
							}
						}
						else
						{
							num5 = (double)this.BiasOptions.Scale;
						}
					}
				}
				else
				{
					num5 = this.LastBias;
				}
			}
			for (int i = 0; i < list.Count; i++)
			{
				TGIS_Shape tgis_Shape = tgis_LayerVector.GetShape(list[i]);
				if (tgis_Shape != null)
				{
					tgis_Shape = tgis_Shape.MakeEditable();
					float num6 = AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(tgis_Shape, left));
					// Reflectivity is stored in dBZ, a log scale; 10^(dBZ/10) converts it back to
					// linear Z. Example: 40 dBZ gives Z = 10^4 = 10000.
					double value = Math.Pow(10.0, (double)(num6 / 10f));
					// Inverts Z = a·R^b to get the rain rate, R = (Z/a)^(1/b), where num is a and
					// num2 is b. Example: Z = 10000, a = 300, b = 1.4 gives R = 33.33^(0.714),
					// about 12.2.
					double num7 = Math.Pow(value / num, 1.0 / num2);
					// Math.Pow of a positive base is never negative, so this clamp only matters if
					// a is negative. NaN fails the comparison and is written as it is.
					if (num7 < 0.0)
					{
						num7 = 0.0;
					}
					string value2 = Math.Round(value, 3).ToString();
					this.MainForm.SetShapeAttribute(tgis_Shape, left2, value2, false, null, false);
					value2 = Math.Round(num7, 3).ToString();
					this.MainForm.SetShapeAttribute(tgis_Shape, left3, value2, false, null, false);
					this.MainForm.SetShapeAttribute(tgis_Shape, left4, num.ToString(), false, null, false);
					this.MainForm.SetShapeAttribute(tgis_Shape, left5, num2.ToString(), false, null, false);
					// Rainfall is the rain rate scaled by the gauge bias chosen above. A bias of 0
					// makes every cell zero and a bias of 1 leaves R unchanged.
					double num8 = num7 * num5;
					value2 = Math.Round(num8, 3).ToString();
					this.MainForm.SetShapeAttribute(tgis_Shape, left7, value2, false, null, false);
					value2 = Math.Round(num5, 6).ToString();
					this.MainForm.SetShapeAttribute(tgis_Shape, left6, value2, false, null, false);
					// Only cells whose shape could be read count toward the file peak. With no
					// shapes the peak stays 0.
					if (num8 > result)
					{
						result = num8;
					}
					num4++;
					if (num4 > num3)
					{
						num4 = 0;
						this.MainForm.Step(i);
					}
				}
			}
			if (appendValues)
			{
				this.AppendRainfallValues(tgis_LayerVector, dateTime);
			}
		}
		catch (Exception ex2)
		{
			stringBuilder.AppendLine("Failed calculating rainfall:\t" + ex2.Message);
		}
		finally
		{
			// The layer is removed and its sidecar files deleted even when the calculation throws.
			// This lets the next file reuse the same layer name.
			this.MainForm.SetCaption(string.Format(Localizer2.GetLocalizedString("797"), tgis_LayerVector?.Name));
			this.RemoveLayer(tgis_LayerVector, stringBuilder);
			this.DeleteShapeSidecarFiles(filePath);
		}
		this.MainForm.CloseBar();
		try
		{
			// The peak is stored rounded to 2 decimals, while cell values keep 3.
			result = Math.Round(result, 2);
			this.UpdateMaxRainfall(filePath, result);
			if (this.ImportBuffers != null)
			{
				// Product indexes 1 and 5 each feed their own parallel buffer lists, so every list
				// in a group gets exactly one entry per file to keep the lists aligned.
				if (productIndex == 1)
				{
					this.ImportBuffers.TimeStamps2.Add(dateTime);
					this.ImportBuffers.Values6.Add((float)num5);
					this.ImportBuffers.Values9.Add((float)result);
					this.ImportBuffers.Values7.Add((float)this.ActiveIndex);
					this.ImportBuffers.Values8.Add((float)this.BiasOptions.LagHours);
				}
				else if (productIndex == 5)
				{
					this.ImportBuffers.TimeStamps4.Add(dateTime);
					this.ImportBuffers.Values14.Add((float)num5);
					this.ImportBuffers.Values17.Add((float)result);
					this.ImportBuffers.Values15.Add((float)this.ActiveIndex);
					this.ImportBuffers.Values16.Add((float)this.BiasOptions.LagHours);
				}
				if (productIndex == this.CoefficientRadarIndex)
				{
					this.ImportBuffers.Values10.Add((float)num);
					this.ImportBuffers.Values11.Add((float)num2);
				}
			}
			this.AppendBiasReport(this.BiasOptions, useLastBias, flag2, flag, num5, biasReport);
			stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3313"), result));
			stringBuilder.AppendLine();
			stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3314"), DateTime.Now));
			stringBuilder.AppendLine();
		}
		catch (Exception ex3)
		{
			stringBuilder.AppendLine("Failed adding bias, max rainfall, etc.:\t" + ex3.Message);
		}
		string text = this.GetDetailsPath(filePath);
		try
		{
			// FileMode.Create overwrites any earlier details report for this file.
			FileStream fileStream = new FileStream(text, FileMode.Create, FileAccess.Write);
			StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream);
			streamWriter.Write(stringBuilder.ToString());
			streamWriter.Write(stringBuilder2.ToString());
			if (biasReport != null)
			{
				streamWriter.Write(biasReport.ToString());
			}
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

	private string GetDetailsPath(string filePath)
	{
		return filePath + "_details.txt";
	}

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

	private void TryCloseViewer()
	{
		try
		{
			// If closing the viewer fails, it is replaced with a new one so later layers do not
			// land in a broken viewer.
			this.viewerBmp.Close();
		}
		catch
		{
			this.viewerBmp = new TGIS_ViewerBmp();
		}
	}

	private double CalculateRainfallInches(string filePath)
	{
		string text = "Rainfall";
		double result = 0.0;
		DateTime timestamp = DateTime.Now;
		StringBuilder stringBuilder = new StringBuilder();
		try
		{
			RadarDataManager.TryParseLocalFileDate(filePath, ref timestamp);
			stringBuilder.AppendLine(RadarDataManager.GetRadarProducts()[6].Name);
			stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3310"), Path.GetFileName(filePath)));
			stringBuilder.AppendLine(string.Format(Localizer2.GetLocalizedString("3311"), timestamp));
			stringBuilder.AppendLine();
			if (!File.Exists(filePath))
			{
				stringBuilder.AppendLine(Localizer2.GetLocalizedString("3319"));
			}
			else
			{
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(filePath);
				TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(fileNameWithoutExtension, filePath);
				if (tgis_LayerVector == null)
				{
					this.UpdateMaxRainfall(filePath, result);
					return result;
				}
				try
				{
					tgis_LayerVector = this.AddLayerToViewer(tgis_LayerVector);
					try
					{
						Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(tgis_LayerVector);
						if (!dictionary.ContainsKey(text))
						{
							tgis_LayerVector.AddField(text, TGIS_FieldType.Float, 20, 5);
						}
					}
					catch (Exception ex)
					{
						stringBuilder.AppendLine("Failed creating fields:\t" + ex.Message);
					}
					List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector);
					int num = list.Count;
					this.MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), fileNameWithoutExtension), num);
					num /= 100;
					int num2 = 0;
					for (int i = 0; i < list.Count; i++)
					{
						TGIS_Shape tgis_Shape = tgis_LayerVector.GetShape(list[i]);
						if (tgis_Shape != null)
						{
							tgis_Shape = tgis_Shape.MakeEditable();
							double num3 = (double)AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(tgis_Shape, "value"));
							// Converts inches to millimetres. Example: 0.5 in becomes 12.7 mm.
							num3 *= 25.4;
							if (num3 < 0.0)
							{
								num3 = 0.0;
							}
							string value = Math.Round(num3, 3).ToString();
							this.MainForm.SetShapeAttribute(tgis_Shape, text, value, false, null, false);
							if (num3 > result)
							{
								result = num3;
							}
							num2++;
							if (num2 > num)
							{
								num2 = 0;
								this.MainForm.Step(i);
							}
						}
					}
				}
				catch (Exception ex2)
				{
					stringBuilder.AppendLine("Failed calculating rainfall:\t" + ex2.Message);
				}
				finally
				{
					// tgis_LayerVector is not null here because a null layer returns before the
					// try.
					this.MainForm.SetCaption(string.Format(Localizer2.GetLocalizedString("797"), tgis_LayerVector.Name));
					this.RemoveLayer(tgis_LayerVector, stringBuilder);
					this.DeleteShapeSidecarFiles(filePath);
				}
				this.MainForm.CloseBar();
			}
			result = Math.Round(result, 2);
			this.UpdateMaxRainfall(filePath, result);
			string text2 = filePath + "_details.txt";
			try
			{
				FileStream fileStream = new FileStream(text2, FileMode.Create, FileAccess.Write);
				StreamWriter streamWriter = AppHelpers.CreateStreamWriter(fileStream);
				streamWriter.Write(stringBuilder.ToString());
				streamWriter.Close();
				fileStream.Close();
			}
			catch (Exception ex3)
			{
				Console.Write(ex3.Message);
			}
			stringBuilder = null;
			this.CloseViewer();
		}
		catch (Exception ex4)
		{
			Console.Write(ex4.Message);
		}
		return result;
	}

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

	private double CalculateRawRainfall(string filePath)
	{
		string text = "R";
		string text2 = "Rainfall";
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
			// Unlike the other calculations, this one does not check for a null layer. A failure
			// lands in the outer catch and returns 0.
			TGIS_LayerVector tgis_LayerVector = (TGIS_LayerVector)TGIS_Utils.GisCreateLayer(fileNameWithoutExtension, filePath);
			try
			{
				tgis_LayerVector = this.AddLayerToViewer(tgis_LayerVector);
				try
				{
					Dictionary<string, int> dictionary = LayerUtils.GetFieldIndexMap(tgis_LayerVector);
					if (dictionary.ContainsKey("value") && !dictionary.ContainsKey(text))
					{
						// Raw products already hold rain rate in "value"; it is renamed to R and
						// copied into Rainfall, clamped at zero.
						tgis_LayerVector.RenameField("value", text, 32, 5);
					}
					if (!dictionary.ContainsKey(text2))
					{
						tgis_LayerVector.AddField(text2, TGIS_FieldType.Float, 32, 5);
					}
				}
				catch (Exception ex)
				{
					Console.Write(ex.ToString());
				}
				List<long> list = AppHelpers.GetAllShapeIds(tgis_LayerVector);
				int num = list.Count;
				this.MainForm.SetProgressBar(string.Format(Localizer2.GetLocalizedString("2643"), fileNameWithoutExtension), num);
				num /= 100;
				int num2 = 0;
				for (int i = 0; i < list.Count; i++)
				{
					TGIS_Shape tgis_Shape = tgis_LayerVector.GetShape(list[i]);
					if (tgis_Shape != null)
					{
						tgis_Shape = tgis_Shape.MakeEditable();
						double num3 = (double)AppHelpers.ParseFloatOrZero(AppHelpers.GetShapeFieldString(tgis_Shape, text));
						if (num3 < 0.0)
						{
							num3 = 0.0;
						}
						string value = Math.Round(num3, 3).ToString();
						this.MainForm.SetShapeAttribute(tgis_Shape, text2, value, false, null, false);
						if (num3 > result)
						{
							result = num3;
						}
						num2++;
						if (num2 > num)
						{
							num2 = 0;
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
				this.MainForm.SetCaption(string.Format(Localizer2.GetLocalizedString("797"), tgis_LayerVector?.Name));
				this.RemoveLayer(tgis_LayerVector, null);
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

	private bool TryReadGageBias(string filePath, ref double bias)
	{
		string text = "GAGE/RADAR BIAS ESTIMATE";
		int num = 8;
		if (string.IsNullOrEmpty(filePath))
		{
			return false;
		}
		string text2 = Path.GetFileNameWithoutExtension(filePath);
		// The companion file name combines the upper-case station, the product-8 prefix and the
		// source name with its first 8 characters dropped. Names shorter than 8 characters throw
		// here.
		text2 = this.StationId.ToUpper() + "_" + RadarDataManager.GetRadarProducts()[num].Code + text2.Substring(8) + ".shp_sup.txt";
		string text3 = this.GetRootFolder() + "\\" + RadarDataManager.GetRadarProducts()[num].Name + "\\";
		if (!this.TryGetOutputFile(text3, text2, ref text3))
		{
			return false;
		}
		if (!File.Exists(text3))
		{
			return false;
		}
		StreamReader streamReader = new StreamReader(new FileStream(text3, FileMode.Open, FileAccess.Read));
		try
		{
			string text4 = streamReader.ReadLine();
			// The loop checks EndOfStream before it examines the current line, so the last line of
			// the file is never searched.
			while (!streamReader.EndOfStream)
			{
				text4 = text4.Trim();
				int num2 = text4.IndexOf(text, StringComparison.InvariantCultureIgnoreCase);
				if (num2 >= 0)
				{
					try
					{
						// The value is taken as the text after the last space on the matching
						// line. A parse failure is ignored and the search continues.
						num2 = text4.LastIndexOf(' ');
						if (num2 > 0)
						{
							string value = text4.Substring(num2);
							bias = Convert.ToDouble(value);
							return true;
						}
					}
					catch
					{
					}
				}
				text4 = streamReader.ReadLine();
			}
		}
		finally
		{
			streamReader.Close();
			streamReader = null;
		}
		return false;
	}

	private bool TryReadReflectivityCoefficients(string filePath, out double multiplier, out double power, StringBuilder report)
	{
		string text = "REFLECT-TO-PRECIP RATE CONVERSION MULTIPLICATIVE COEFFICIENT";
		string text2 = "REFLECT-TO-PRECIP RATE CONVERSION POWER COEFFICIENT";
		double num = 0.0;
		double num2 = 0.0;
		power = num;
		multiplier = num2;
		string text3 = Path.GetFileNameWithoutExtension(filePath);
		text3 = this.StationId.ToUpper() + "_N1P" + text3.Substring(8) + ".shp_sup.txt";
		string text4 = this.GetRootFolder() + "\\" + RadarDataManager.GetRadarProducts()[8].Name + "\\";
		if (!this.TryGetOutputFile(text4, text3, ref text4))
		{
			return false;
		}
		if (!File.Exists(text4))
		{
			return false;
		}
		StreamReader streamReader = new StreamReader(new FileStream(text4, FileMode.Open, FileAccess.Read));
		bool flag = false;
		bool flag2 = false;
		bool flag3 = flag;
		double num3 = 0.0;
		double num4 = 0.0;
		double num5 = num3;
		try
		{
			string text5 = streamReader.ReadLine();
			while (!streamReader.EndOfStream)
			{
				text5 = text5.Trim();
				int num6 = text5.IndexOf(text, StringComparison.InvariantCultureIgnoreCase);
				if (num6 >= 0)
				{
					try
					{
						num6 = text5.LastIndexOf(' ');
						if (num6 > 0)
						{
							num5 = Convert.ToDouble(text5.Substring(num6));
							// A coefficient counts only if it is positive, because a zero or
							// negative a or b would make the Z-R inversion meaningless.
							if (num5 > 0.0)
							{
								flag3 = true;
							}
						}
					}
					catch
					{
					}
				}
				num6 = text5.IndexOf(text2, StringComparison.InvariantCultureIgnoreCase);
				if (num6 >= 0)
				{
					try
					{
						num6 = text5.LastIndexOf(' ');
						if (num6 > 0)
						{
							num4 = Convert.ToDouble(text5.Substring(num6));
							if (num4 > 0.0)
							{
								flag2 = true;
							}
						}
					}
					catch
					{
					}
				}
				if (flag3 && flag2)
				{
					break;
				}
				text5 = streamReader.ReadLine();
			}
		}
		finally
		{
			streamReader.Close();
			streamReader = null;
		}
		if (flag3 && flag2)
		{
			multiplier = num5;
			power = num4;
			report.AppendLine(Localizer2.GetLocalizedString("3315"));
			report.AppendLine(Localizer2.GetLocalizedString("3320"));
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("3317"), multiplier));
			report.AppendLine(string.Format(Localizer2.GetLocalizedString("3318"), power));
			report.AppendLine();
			return true;
		}
		return false;
	}

	private void AppendCoefficientInfo(StringBuilder report)
	{
		string text = Localizer2.GetLocalizedString("110");
		// This looks up a named preset whose a and b match the configured values exactly. If none
		// matches, the localized default label is kept.
		for (int i = 0; i < FormOptions.string_3.Length; i++)
		{
			double num = Convert.ToDouble(FormOptions.string_4[i, 0]);
			double num2 = Convert.ToDouble(FormOptions.string_4[i, 1]);
			if (this.ScaleFactor == num && this.BaseArea == num2)
			{
				text = FormOptions.string_3[i];
				break;
			}
		}
		report.AppendLine(Localizer2.GetLocalizedString("3315"));
		report.AppendLine(string.Format("       {0}", text));
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("3317"), this.ScaleFactor));
		report.AppendLine(string.Format(Localizer2.GetLocalizedString("3318"), this.BaseArea));
		report.AppendLine();
	}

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
				string text2;
				string text3 = this.ReadRadarFileHeader(filePath, out productCode, out text2);
				// A station mismatch is logged only when the header yields a station. An
				// unreadable header fails without any message.
				if (!AppHelpers.EqualsIgnoreCaseTrimmed(text2, this.StationId))
				{
					if (!string.IsNullOrEmpty(text2))
					{
						text = string.Format("File {0} has a different station ID {1} than {2}.", Path.GetFileName(filePath), text2, this.StationId.ToUpper());
					}
				}
				else
				{
					DateTime timestamp = DateTime.Now;
					if (RadarDataManager.TryParseFileDate(text3, ref timestamp))
					{
						headerName = text3;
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
				log.AppendLine(text);
			}
		}
		return false;
	}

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
			byte[] array = binaryReader.ReadBytes(50);
			text = Encoding.ASCII.GetString(array);
			// Only headers with SDUS in the first 50 bytes are parsed; NXUS is searched for but
			// still returns null.
			int num = text.IndexOf("SDUS");
			if (num == -1)
			{
				num = text.IndexOf("NXUS");
				result = null;
			}
			else
			{
				byte[] array2 = new byte[30];
				if (num >= 0)
				{
					// Keeps the 30-byte text header starting at SDUS and appends the rest of the
					// product from BinaryDataReader, so the big-endian fields below are read from
					// one buffer.
					Array.Copy(array, num, array2, 0, 30);
				}
				byte[] array3 = BinaryDataReader.ReadPayload(binaryReader);
				byte[] array4 = new byte[array2.Length + array3.Length];
				Array.Copy(array2, 0, array4, 0, array2.Length);
				Array.Copy(array3, 0, array4, array2.Length, array3.Length);
				binaryReader.Close();
				binaryReader = null;
				binaryReader = new BinaryReader(new MemoryStream(array4));
				byte[] bytes = binaryReader.ReadBytes(30);
				string text2 = Encoding.ASCII.GetString(bytes);
				if (!(text2.Substring(0, 4) != "SDUS"))
				{
					// The station ID is built from header character 7 plus characters 24 to 26.
					// Characters 21 to 23 give the product tag.
					stationId = text2[7].ToString() + text2.Substring(24, 3);
					string text3 = text2.Substring(21, 3);
					binaryReader.BaseStream.Seek(0L, SeekOrigin.Begin);
					// Skips halfwords up to the -1 block divider, which marks the start of the
					// product description fields read next.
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
					int num2 = (int)RadarImporter.ReadBigEndianInt32(binaryReader);
					binaryReader.Close();
					binaryReader = null;
					int year = (int)RadarCodeConverter.DaysToDate(numDaysSinceEpoch);
					// num2 is seconds since midnight. Example: 45296 s gives hour 12 and minute
					// 34.
					int num3 = num2 / 3600;
					int num4 = num2 / 60 % 60;
					return string.Format("{0}_{1}_{2}_{3}{4}", new object[]
					{
						stationId,
						text3,
						year,
						AppHelpers.FormatTwoDigits(num3),
						AppHelpers.FormatTwoDigits(num4)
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

	public void RenameRadarFiles(string sourcePath, string shapePath)
	{
		char[] separator = new char[]
		{
			'\t',
			' '
		};
		string[] array = new string[]
		{
			"HH:mm"
		};
		try
		{
			if (File.Exists(shapePath))
			{
				FileStream stream = new FileStream(sourcePath, FileMode.Open, FileAccess.Read);
				StreamReader streamReader = new StreamReader(stream);
				string text = streamReader.ReadLine();
				// The station is the second token of the first line, and the product is the first
				// 3 characters of the third line.
				string[] array2 = text.Split(separator);
				string text2 = array2[1];
				text = streamReader.ReadLine();
				text = streamReader.ReadLine();
				streamReader.Close();
				string text3 = text.Substring(0, 3);
				FileStream stream2 = new FileStream(shapePath + "_sup.txt", FileMode.Open, FileAccess.Read);
				StreamReader streamReader2 = new StreamReader(stream2);
				text = streamReader2.ReadLine();
				streamReader2.Close();
				DateTimeFormatInfo dateTimeFormatInfo = new DateTimeFormatInfo();
				dateTimeFormatInfo.SetAllDateTimePatterns(AppConstants.DateFormats, 'd');
				dateTimeFormatInfo.SetAllDateTimePatterns(array, 't');
				text = text.Trim();
				array2 = text.Split(separator);
				// The date and time are the last two whitespace-separated tokens of the first
				// supplementary line.
				string text4 = array2[array2.Length - 2] + " " + array2[array2.Length - 1];
				DateTime dateTime = DateTime.Parse(text4, dateTimeFormatInfo);
				string text5 = string.Concat(new string[]
				{
					text2,
					"_",
					text3,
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
				string text6 = directoryName + "\\" + fileName + ".shp";
				string text7 = directoryName + "\\" + text5 + ".shp";
				// All five files are moved under the new name. If one move fails, the moves
				// already done stay and the rest are skipped.
				File.Move(text6, text7);
				text6 += "_sup.txt";
				text7 += "_sup.txt";
				File.Move(text6, text7);
				text6 = directoryName + "\\" + fileName + ".dbf";
				text7 = directoryName + "\\" + text5 + ".dbf";
				File.Move(text6, text7);
				text6 = directoryName + "\\" + fileName + ".prj";
				text7 = directoryName + "\\" + text5 + ".prj";
				File.Move(text6, text7);
				text6 = directoryName + "\\" + fileName + ".shx";
				text7 = directoryName + "\\" + text5 + ".shx";
				File.Move(text6, text7);
			}
		}
		catch (Exception ex)
		{
			Console.Write(ex.ToString());
		}
	}

	internal void SaveToDatabase()
	{
		try
		{
			if (this.DatabaseKind == RadarDataManager.DatabaseType.SQL)
			{
				new AccessTableExporter(this.MainForm, false).method_12(this);
			}
			else if (this.DatabaseKind == RadarDataManager.DatabaseType.Access)
			{
				AccessDatabase.smethod_33(this.AccessDatabasePath);
			}
		}
		catch
		{
		}
	}
}
