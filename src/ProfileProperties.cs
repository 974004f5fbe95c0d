using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;

namespace PCSWMM.Profile
{
	/// <summary>
	/// The display settings of a hydraulic profile: titles, which lines, fills and rows are shown,
	/// the label fields and styles, the vertical range, the key map bounds and the positions the
	/// user gave to labels. A profile chart (ProfileRenderer) owns one; saved profiles keep their
	/// own copy, written to and read from the "[Saved Profiles]" section of the project file.
	/// </summary>
	[Serializable]
	public class ProfileProperties
	{
		/// <summary>The number of data rows under the node and conduit columns.</summary>
		private const int RowCount = 8;

		/// <summary>Marks a saved-profile line written by WriteSavedProfile.</summary>
		private const string SavedPrefix = "P|";

		private const string SavedKey = "Properties";

		[NonSerialized]
		private readonly ProfileRenderer owner;

		public string MainTitle;

		public string SubTitle;

		public bool RulerOn;

		public bool LabelLines;

		public bool UseHGLThickLine;

		public bool ShowWideNodes;

		public bool GroundFillOn;

		public bool GradientFillOn;

		public bool ShowCrossLinks;

		public bool Show2DCrossLinks;

		public bool LabelCrossLinks;

		public bool FitToXAxis;

		public bool EGLOn;

		public bool MaxOn;

		public bool ShowObsHead;

		public bool ShowOverbanks;

		public bool ShowKeymap;

		public bool LinkLabelGround;

		public bool[] NodeRowsVisible = new bool[RowCount];

		public bool[] ConduitRowsVisible = new bool[RowCount];

		public string NodeLabelField;

		public string LinkLabelField;

		public string NodeLabelStyleField;

		public string LinkLabelStyleField;

		public int NodeLabelStyle;

		public int LinkLabelStyle;

		public string DEMLayer;

		/// <summary>The user's vertical range; both zero means the chart's own range.</summary>
		public float YMin;

		public float YMax;

		/// <summary>The chart's own vertical range, set when it is drawn.</summary>
		public float YMinDef;

		public float YMaxDef;

		public RectangleF KeymapBounds;

		/// <summary>Label positions moved by the user, by label key, normalised to the plot.</summary>
		private Dictionary<string, RectangleF> labelBounds = new Dictionary<string, RectangleF>();

		private bool modified;

		public ProfileProperties(ProfileRenderer owner)
		{
			this.owner = owner;
			this.Reset();
		}

		/// <summary>The chart these settings belong to; null for a saved profile's copy.</summary>
		public ProfileRenderer Profile
		{
			get
			{
				return this.owner;
			}
		}

		/// <summary>The defaults: everything shown except the optional lines, no titles, labels by name.</summary>
		public void Reset()
		{
			this.MainTitle = string.Empty;
			this.SubTitle = string.Empty;
			this.RulerOn = false;
			this.LabelLines = true;
			this.UseHGLThickLine = false;
			this.ShowWideNodes = false;
			this.GroundFillOn = true;
			this.GradientFillOn = false;
			this.ShowCrossLinks = false;
			this.Show2DCrossLinks = false;
			this.LabelCrossLinks = false;
			this.FitToXAxis = true;
			this.EGLOn = false;
			this.MaxOn = true;
			this.ShowObsHead = false;
			this.ShowOverbanks = false;
			this.ShowKeymap = false;
			this.LinkLabelGround = false;
			for (int i = 0; i < RowCount; i++)
			{
				this.NodeRowsVisible[i] = true;
				this.ConduitRowsVisible[i] = true;
			}
			this.NodeLabelField = "NONE";
			this.LinkLabelField = "NONE";
			this.NodeLabelStyleField = string.Empty;
			this.LinkLabelStyleField = string.Empty;
			this.NodeLabelStyle = 0;
			this.LinkLabelStyle = 0;
			this.DEMLayer = string.Empty;
			this.YMin = 0f;
			this.YMax = 0f;
			this.KeymapBounds = RectangleF.Empty;
			this.labelBounds.Clear();
			this.modified = false;
		}

		/// <summary>The defaults button of the properties popup: back to the defaults, and redrawn.</summary>
		public void ResetToDefaults()
		{
			this.Reset();
			this.modified = true;
			this.Redraw();
		}

		/// <summary>
		/// Copies these settings into the target. With copyTitles the titles go as well, with
		/// copyLabels the label fields, styles and positions.
		/// </summary>
		public void CopyTo(ProfileProperties target, bool copyTitles, bool copyLabels)
		{
			if (target == null || target == this)
			{
				return;
			}
			if (copyTitles)
			{
				target.MainTitle = this.MainTitle;
				target.SubTitle = this.SubTitle;
			}
			target.RulerOn = this.RulerOn;
			target.LabelLines = this.LabelLines;
			target.UseHGLThickLine = this.UseHGLThickLine;
			target.ShowWideNodes = this.ShowWideNodes;
			target.GroundFillOn = this.GroundFillOn;
			target.GradientFillOn = this.GradientFillOn;
			target.ShowCrossLinks = this.ShowCrossLinks;
			target.Show2DCrossLinks = this.Show2DCrossLinks;
			target.LabelCrossLinks = this.LabelCrossLinks;
			target.FitToXAxis = this.FitToXAxis;
			target.EGLOn = this.EGLOn;
			target.MaxOn = this.MaxOn;
			target.ShowObsHead = this.ShowObsHead;
			target.ShowOverbanks = this.ShowOverbanks;
			target.ShowKeymap = this.ShowKeymap;
			target.LinkLabelGround = this.LinkLabelGround;
			Array.Copy(this.NodeRowsVisible, target.NodeRowsVisible, RowCount);
			Array.Copy(this.ConduitRowsVisible, target.ConduitRowsVisible, RowCount);
			target.DEMLayer = this.DEMLayer;
			target.YMin = this.YMin;
			target.YMax = this.YMax;
			target.KeymapBounds = this.KeymapBounds;
			if (copyLabels)
			{
				target.NodeLabelField = this.NodeLabelField;
				target.LinkLabelField = this.LinkLabelField;
				target.NodeLabelStyleField = this.NodeLabelStyleField;
				target.LinkLabelStyleField = this.LinkLabelStyleField;
				target.NodeLabelStyle = this.NodeLabelStyle;
				target.LinkLabelStyle = this.LinkLabelStyle;
				target.labelBounds = new Dictionary<string, RectangleF>(this.labelBounds);
			}
			target.modified = true;
		}

		/// <summary>Takes the settings of the source (see CopyTo).</summary>
		public void CopyFrom(ProfileProperties source, bool copyTitles, bool copyLabels)
		{
			source?.CopyTo(this, copyTitles, copyLabels);
		}

		/// <summary>Takes the settings of the source (see CopyTo).</summary>
		public void CopySettingsFrom(ProfileProperties source, bool copyTitles, bool copyLabels)
		{
			this.CopyFrom(source, copyTitles, copyLabels);
		}

		/// <summary>Takes the settings of a saved profile (see CopyTo).</summary>
		public void Assign(ProfileProperties source, bool copyTitles, bool copyLabels)
		{
			this.CopyFrom(source, copyTitles, copyLabels);
		}

		/// <summary>Takes the settings of the source (see CopyTo).</summary>
		public void ApplyProperties(ProfileProperties source, bool copyTitles, bool copyLabels)
		{
			this.CopyFrom(source, copyTitles, copyLabels);
		}

		public void ClearModified()
		{
			this.modified = false;
		}

		/// <summary>The position the user gave the label with this key, if any.</summary>
		public bool TryGetLabelBounds(string key, out RectangleF bounds)
		{
			if (key == null)
			{
				bounds = RectangleF.Empty;
				return false;
			}
			return this.labelBounds.TryGetValue(key, out bounds);
		}

		/// <summary>Keeps the position of the label with this key.</summary>
		public void SetLabelBounds(string key, RectangleF bounds)
		{
			if (key == null)
			{
				return;
			}
			this.labelBounds[key] = bounds;
			this.modified = true;
		}

		/// <summary>A hidden label gives up its kept position, so it is placed afresh when shown.</summary>
		internal void ForgetLabelBounds(LabelOverlay overlay)
		{
			string key = overlay?.GetKey();
			if (key != null && this.labelBounds.Remove(key))
			{
				this.modified = true;
			}
		}

		/// <summary>The titles changed.</summary>
		public void OnTitlesChanged()
		{
			this.modified = true;
		}

		/// <summary>Node labels turned off: their texts are cleared.</summary>
		public void OnNodeLabelsOff()
		{
			this.modified = true;
			this.owner?.ClearNodeLabelText(null);
		}

		/// <summary>The node label field changed: the texts are read again.</summary>
		public void OnNodeLabelFieldChanged()
		{
			this.modified = true;
			this.owner?.UpdateNodeLabels(null);
		}

		/// <summary>Link labels turned off: their texts are cleared.</summary>
		public void OnLinkLabelsOff()
		{
			this.modified = true;
			this.owner?.ClearLinkLabelText(null);
		}

		/// <summary>The link label field or position changed: the texts are read again.</summary>
		public void OnLinkLabelFieldChanged()
		{
			this.modified = true;
			this.owner?.UpdateLinkLabels(null);
		}

		/// <summary>The DEM layer changed.</summary>
		public void OnDemLayerChanged()
		{
			this.modified = true;
			this.Redraw();
		}

		/// <summary>Observed heads were turned on or off.</summary>
		public void OnObservedHeadsChanged()
		{
			this.modified = true;
			this.Redraw();
		}

		private void Redraw()
		{
			this.owner?.RefreshChart();
		}

		/// <summary>
		/// Writes the settings as one line for the "[Saved Profiles]" section:
		/// Properties=profile name=P|key:value|key:value...  Nothing is written without a name.
		/// </summary>
		public void WriteSavedProfile(Action<string> writeLine, string profileName)
		{
			if (writeLine == null || string.IsNullOrEmpty(profileName))
			{
				return;
			}
			StringBuilder builder = new StringBuilder();
			builder.Append(SavedKey).Append('=').Append(profileName).Append('=').Append(SavedPrefix);
			foreach (KeyValuePair<string, string> pair in this.ToPairs())
			{
				builder.Append(Escape(pair.Key)).Append(':').Append(Escape(pair.Value)).Append('|');
			}
			writeLine(builder.ToString());
		}

		/// <summary>Reads back a line written by WriteSavedProfile; other lines of the section are left alone.</summary>
		public void ReadSavedProfile(string input, PCSWMM.User_Controls.TProfileFavorite favorite)
		{
			if (input == null || !input.StartsWith(SavedPrefix, StringComparison.Ordinal))
			{
				return;
			}
			foreach (string item in input.Substring(SavedPrefix.Length).Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int colon = item.IndexOf(':');
				if (colon > 0)
				{
					this.SetPair(Unescape(item.Substring(0, colon)), Unescape(item.Substring(colon + 1)));
				}
			}
			this.modified = false;
		}

		private IEnumerable<KeyValuePair<string, string>> ToPairs()
		{
			CultureInfo invariant = CultureInfo.InvariantCulture;
			yield return Pair("MainTitle", this.MainTitle);
			yield return Pair("SubTitle", this.SubTitle);
			yield return Pair("RulerOn", this.RulerOn.ToString());
			yield return Pair("LabelLines", this.LabelLines.ToString());
			yield return Pair("UseHGLThickLine", this.UseHGLThickLine.ToString());
			yield return Pair("ShowWideNodes", this.ShowWideNodes.ToString());
			yield return Pair("GroundFillOn", this.GroundFillOn.ToString());
			yield return Pair("GradientFillOn", this.GradientFillOn.ToString());
			yield return Pair("ShowCrossLinks", this.ShowCrossLinks.ToString());
			yield return Pair("Show2DCrossLinks", this.Show2DCrossLinks.ToString());
			yield return Pair("LabelCrossLinks", this.LabelCrossLinks.ToString());
			yield return Pair("FitToXAxis", this.FitToXAxis.ToString());
			yield return Pair("EGLOn", this.EGLOn.ToString());
			yield return Pair("MaxOn", this.MaxOn.ToString());
			yield return Pair("ShowObsHead", this.ShowObsHead.ToString());
			yield return Pair("ShowOverbanks", this.ShowOverbanks.ToString());
			yield return Pair("ShowKeymap", this.ShowKeymap.ToString());
			yield return Pair("LinkLabelGround", this.LinkLabelGround.ToString());
			yield return Pair("NodeRowsVisible", JoinFlags(this.NodeRowsVisible));
			yield return Pair("ConduitRowsVisible", JoinFlags(this.ConduitRowsVisible));
			yield return Pair("NodeLabelField", this.NodeLabelField);
			yield return Pair("LinkLabelField", this.LinkLabelField);
			yield return Pair("NodeLabelStyleField", this.NodeLabelStyleField);
			yield return Pair("LinkLabelStyleField", this.LinkLabelStyleField);
			yield return Pair("NodeLabelStyle", this.NodeLabelStyle.ToString(invariant));
			yield return Pair("LinkLabelStyle", this.LinkLabelStyle.ToString(invariant));
			yield return Pair("DEMLayer", this.DEMLayer);
			yield return Pair("YMin", this.YMin.ToString("R", invariant));
			yield return Pair("YMax", this.YMax.ToString("R", invariant));
			yield return Pair("KeymapBounds", JoinRectangle(this.KeymapBounds));
			foreach (KeyValuePair<string, RectangleF> label in this.labelBounds)
			{
				yield return Pair("Label." + label.Key, JoinRectangle(label.Value));
			}
		}

		private void SetPair(string key, string value)
		{
			CultureInfo invariant = CultureInfo.InvariantCulture;
			bool flag;
			bool.TryParse(value, out flag);
			switch (key)
			{
				case "MainTitle": this.MainTitle = value; break;
				case "SubTitle": this.SubTitle = value; break;
				case "RulerOn": this.RulerOn = flag; break;
				case "LabelLines": this.LabelLines = flag; break;
				case "UseHGLThickLine": this.UseHGLThickLine = flag; break;
				case "ShowWideNodes": this.ShowWideNodes = flag; break;
				case "GroundFillOn": this.GroundFillOn = flag; break;
				case "GradientFillOn": this.GradientFillOn = flag; break;
				case "ShowCrossLinks": this.ShowCrossLinks = flag; break;
				case "Show2DCrossLinks": this.Show2DCrossLinks = flag; break;
				case "LabelCrossLinks": this.LabelCrossLinks = flag; break;
				case "FitToXAxis": this.FitToXAxis = flag; break;
				case "EGLOn": this.EGLOn = flag; break;
				case "MaxOn": this.MaxOn = flag; break;
				case "ShowObsHead": this.ShowObsHead = flag; break;
				case "ShowOverbanks": this.ShowOverbanks = flag; break;
				case "ShowKeymap": this.ShowKeymap = flag; break;
				case "LinkLabelGround": this.LinkLabelGround = flag; break;
				case "NodeRowsVisible": SplitFlags(value, this.NodeRowsVisible); break;
				case "ConduitRowsVisible": SplitFlags(value, this.ConduitRowsVisible); break;
				case "NodeLabelField": this.NodeLabelField = value; break;
				case "LinkLabelField": this.LinkLabelField = value; break;
				case "NodeLabelStyleField": this.NodeLabelStyleField = value; break;
				case "LinkLabelStyleField": this.LinkLabelStyleField = value; break;
				case "NodeLabelStyle": int.TryParse(value, NumberStyles.Integer, invariant, out this.NodeLabelStyle); break;
				case "LinkLabelStyle": int.TryParse(value, NumberStyles.Integer, invariant, out this.LinkLabelStyle); break;
				case "DEMLayer": this.DEMLayer = value; break;
				case "YMin": float.TryParse(value, NumberStyles.Float, invariant, out this.YMin); break;
				case "YMax": float.TryParse(value, NumberStyles.Float, invariant, out this.YMax); break;
				case "KeymapBounds": this.KeymapBounds = SplitRectangle(value); break;
				default:
					if (key.StartsWith("Label.", StringComparison.Ordinal))
					{
						this.labelBounds[key.Substring(6)] = SplitRectangle(value);
					}
					break;
			}
		}

		private static KeyValuePair<string, string> Pair(string key, string value)
		{
			return new KeyValuePair<string, string>(key, value ?? string.Empty);
		}

		private static string JoinFlags(bool[] flags)
		{
			StringBuilder builder = new StringBuilder(flags.Length);
			foreach (bool flag in flags)
			{
				builder.Append(flag ? '1' : '0');
			}
			return builder.ToString();
		}

		private static void SplitFlags(string value, bool[] flags)
		{
			for (int i = 0; i < flags.Length && i < value.Length; i++)
			{
				flags[i] = value[i] == '1';
			}
		}

		private static string JoinRectangle(RectangleF bounds)
		{
			CultureInfo invariant = CultureInfo.InvariantCulture;
			return string.Join(",", bounds.X.ToString("R", invariant), bounds.Y.ToString("R", invariant), bounds.Width.ToString("R", invariant), bounds.Height.ToString("R", invariant));
		}

		private static RectangleF SplitRectangle(string value)
		{
			string[] parts = value.Split(',');
			float[] numbers = new float[4];
			for (int i = 0; i < 4; i++)
			{
				if (i >= parts.Length || !float.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]))
				{
					return RectangleF.Empty;
				}
			}
			return new RectangleF(numbers[0], numbers[1], numbers[2], numbers[3]);
		}

		/// <summary>Keeps '|', ':', '=' and line breaks out of the saved text.</summary>
		private static string Escape(string text)
		{
			return Uri.EscapeDataString(text);
		}

		private static string Unescape(string text)
		{
			return Uri.UnescapeDataString(text);
		}
	}
}
