// Stand-in for the TatukGIS engine (TatukGIS.NDK): layer and shape drawing parameters (sections,
// area, line, marker, label, chart, render and pixel settings), fonts, pens and brushes. They keep
// what is set. Only what the program calls.
using System;
using System.Collections.Generic;

namespace TatukGIS.NDK
{
	public class TGIS_ParamsAbstract : TGIS_ObjectDisposable
	{
		/// <summary>Copies the settable values of another parameter object of the same kind.</summary>
		public virtual void Assign(object source)
		{
			if (source == null || !GetType().IsInstanceOfType(source))
			{
				return;
			}
			foreach (System.Reflection.PropertyInfo property in GetType().GetProperties())
			{
				if (!property.CanRead || property.GetIndexParameters().Length != 0)
				{
					continue;
				}
				object value = property.GetValue(source, null);
				if (property.CanWrite)
				{
					property.SetValue(this, value, null);
				}
				else if (value is TGIS_ParamsAbstract nested)
				{
					(property.GetValue(this, null) as TGIS_ParamsAbstract)?.Assign(nested);
				}
			}
		}

		public virtual TGIS_ParamsAbstract CreateCopy()
		{
			TGIS_ParamsAbstract copy = (TGIS_ParamsAbstract)Activator.CreateInstance(GetType());
			copy.Assign(this);
			return copy;
		}
	}

	public class TGIS_ParamsFeature : TGIS_ParamsAbstract
	{
		public TGIS_Color Color { get; set; } = TGIS_Color.Gray;
		public TGIS_Color OutlineColor { get; set; } = TGIS_Color.Black;
		public int OutlineWidth { get; set; } = 1;
		public TGIS_PenStyle OutlineStyle { get; set; } = TGIS_PenStyle.Solid;
		public int Size { get; set; } = 1;
		public int Width { get; set; } = 1;
		public bool ShowLegend { get; set; } = true;
		public string Field { get; set; } = string.Empty;
		public double SmartSize { get; set; }
		public TGIS_Bitmap Bitmap { get; set; }
		public TGIS_SymbolAbstract Symbol { get; set; }
		public TGIS_BrushStyle Pattern { get; set; } = TGIS_BrushStyle.Solid;
	}

	public class TGIS_ParamsArea : TGIS_ParamsFeature
	{
	}

	public class TGIS_ParamsLine : TGIS_ParamsFeature
	{
		public TGIS_PenStyle Style { get; set; } = TGIS_PenStyle.Solid;
	}

	public class TGIS_ParamsMarker : TGIS_ParamsFeature
	{
		public TGIS_MarkerStyle Style { get; set; } = TGIS_MarkerStyle.Box;
	}

	public class TGIS_ParamsLabel : TGIS_ParamsFeature
	{
		public TGIS_LabelPosition Position { get; set; } = TGIS_LabelPosition.MiddleCenter;
		public TGIS_LabelAlignment Alignment { get; set; } = TGIS_LabelAlignment.Center;
		public string Value { get; set; } = string.Empty;
		public TGIS_Font Font { get; } = new TGIS_Font();
		public bool Allocator { get; set; } = true;
		public bool Duplicates { get; set; }
		public double Rotate { get; set; }
		public bool Visible { get; set; } = true;
		public int Height { get; set; }
	}

	public class TGIS_ParamsChart : TGIS_ParamsFeature
	{
		public TGIS_ChartStyle Style { get; set; } = TGIS_ChartStyle.Bar;
		public string Values { get; set; } = string.Empty;
		public string Legend { get; set; } = string.Empty;
		public TGIS_Color[] ColorsInternal { get; set; } = new TGIS_Color[0];
	}

	public class TGIS_ParamsRender : TGIS_ParamsAbstract
	{
		public string Expression { get; set; } = string.Empty;
		public double MinVal { get; set; }
		public double MaxVal { get; set; }
		public double MinValEx { get; set; }
		public double MaxValEx { get; set; }
		public int Round { get; set; }
		public int Zones { get; set; }
		public int ZonesEx { get; set; }
		public TGIS_Color StartColor { get; set; } = TGIS_Color.White;
		public TGIS_Color EndColor { get; set; } = TGIS_Color.Black;
		public TGIS_Color StartColorEx { get; set; } = TGIS_Color.White;
		public TGIS_Color EndColorEx { get; set; } = TGIS_Color.Black;
		public TGIS_Color ColorDefault { get; set; } = TGIS_Color.Gray;
		public int StartSize { get; set; }
		public int EndSize { get; set; }
		public int StartSizeEx { get; set; }
		public int EndSizeEx { get; set; }
		public int SizeDefault { get; set; }
		public string Chart { get; set; } = string.Empty;
	}

	public class TGIS_ParamsPixel : TGIS_ParamsAbstract
	{
		public TatukGIS.RTL.TStrings AltitudeMapZones { get; } = new TatukGIS.RTL.TStringList();
		public TatukGIS.RTL.TStrings TransparentZones { get; } = new TatukGIS.RTL.TStringList();
		public bool GridShadow { get; set; }
		public bool Antialias { get; set; }
		public TGIS_Color GridNoValue { get; set; } = TGIS_Color.None;
		public bool GrayScale { get; set; }
		public bool ShowLegend { get; set; } = true;
		public string Legend { get; set; } = string.Empty;
	}

	/// <summary>One set of drawing parameters of a layer (a layer keeps a list of them).</summary>
	public class TGIS_ParamsSection : TGIS_ParamsAbstract
	{
		public bool Visible { get; set; } = true;
		public double MinScale { get; set; }
		public double MaxScale { get; set; }
		public double MinZoom { get; set; }
		public double MaxZoom { get; set; }
		public string Query { get; set; } = string.Empty;
		public string Legend { get; set; } = string.Empty;
		public string Style { get; set; } = string.Empty;
		public string Group { get; set; } = string.Empty;
	}

	public class TGIS_ParamsSectionVector : TGIS_ParamsSection
	{
		public TGIS_ParamsArea Area { get; } = new TGIS_ParamsArea();
		public TGIS_ParamsLine Line { get; } = new TGIS_ParamsLine();
		public TGIS_ParamsMarker Marker { get; } = new TGIS_ParamsMarker();
		public TGIS_ParamsLabel Labels { get; } = new TGIS_ParamsLabel();
		public TGIS_ParamsChart Chart { get; } = new TGIS_ParamsChart();
		public TGIS_ParamsRender Render { get; } = new TGIS_ParamsRender();
	}

	public class TGIS_ParamsSectionPixel : TGIS_ParamsSection
	{
		public TGIS_ParamsPixel Pixel { get; } = new TGIS_ParamsPixel();
	}

	/// <summary>The sections of a layer's parameters; one of them is selected.</summary>
	public class TGIS_ParamsList
	{
		private readonly List<TGIS_ParamsSection> sections = new List<TGIS_ParamsSection>();
		private readonly Func<TGIS_ParamsSection> factory;
		private int selected;

		public TGIS_ParamsList()
			: this(() => new TGIS_ParamsSectionVector())
		{
		}

		internal TGIS_ParamsList(Func<TGIS_ParamsSection> factory)
		{
			this.factory = factory;
			sections.Add(factory());
		}

		public int Count => sections.Count;

		public TGIS_ParamsSection this[int index]
		{
			get { return sections[index]; }
			set { sections[index] = value; }
		}

		public TGIS_ParamsSection get_Items(int index)
		{
			return sections[index];
		}

		public void set_Items(int index, TGIS_ParamsSection value)
		{
			sections[index] = value;
		}

		public int Selected
		{
			get { return selected; }
			set { selected = Math.Max(0, Math.Min(value, sections.Count - 1)); }
		}

		internal TGIS_ParamsSection Current
		{
			get { return sections[selected]; }
			set { sections[selected] = value; }
		}

		/// <summary>Adds a section, a copy of the first one, and selects it.</summary>
		public void Add()
		{
			TGIS_ParamsSection section = factory();
			section.Assign(sections[0]);
			sections.Add(section);
			selected = sections.Count - 1;
		}

		/// <summary>Deletes the selected section (the last one stays).</summary>
		public void Delete()
		{
			if (sections.Count > 1)
			{
				sections.RemoveAt(selected);
			}
			selected = Math.Min(selected, sections.Count - 1);
		}

		public void ClearAndSetDefaults()
		{
			Clear();
		}

		/// <summary>Leaves one default section.</summary>
		public void Clear()
		{
			sections.Clear();
			sections.Add(factory());
			selected = 0;
		}

		public void Assign(TGIS_ParamsList source)
		{
			sections.Clear();
			foreach (TGIS_ParamsSection section in source.sections)
			{
				sections.Add((TGIS_ParamsSection)section.CreateCopy());
			}
			selected = source.selected;
		}

		/// <summary>
		/// Writes nothing in this stub, so the target list is left as it was, whereas TatukGIS
		/// writes the settings of every section into it as text.
		/// </summary>
		public void SaveToStrings(TatukGIS.RTL.TStrings target)
		{
		}

		/// <summary>
		/// Reads nothing in this stub, so the sections keep their current values, whereas TatukGIS
		/// loads the section settings from the strings.
		/// </summary>
		public void LoadFromStrings(TatukGIS.RTL.TStrings source)
		{
		}

		/// <summary>
		/// Does nothing in this stub, whereas TatukGIS stores the sections in the config.
		/// </summary>
		public void SaveToConfig(TGIS_ConfigIni config)
		{
		}

		/// <summary>
		/// Does nothing in this stub, so the sections are not loaded from the config as TatukGIS
		/// loads them.
		/// </summary>
		public void LoadFromConfig(TGIS_ConfigIni config)
		{
		}
	}

	public class TGIS_Font : TGIS_ObjectDisposable
	{
		public string Name { get; set; } = "Arial";
		public int Size { get; set; } = 8;
		public TGIS_FontStyle Style { get; set; } = TGIS_FontStyle.Regular;
		public TGIS_Color Color { get; set; } = TGIS_Color.Black;

		public void Assign(TGIS_Font source)
		{
			if (source == null)
			{
				return;
			}
			Name = source.Name;
			Size = source.Size;
			Style = source.Style;
			Color = source.Color;
		}

		public void LoadFromFont(System.Drawing.Font font)
		{
			Name = font.Name;
			Size = (int)Math.Round(font.SizeInPoints);
			TGIS_FontStyle style = TGIS_FontStyle.Regular;
			if (font.Bold) style |= TGIS_FontStyle.Bold;
			if (font.Italic) style |= TGIS_FontStyle.Italic;
			if (font.Underline) style |= TGIS_FontStyle.Underline;
			if (font.Strikeout) style |= TGIS_FontStyle.StrikeOut;
			Style = style;
		}
	}

	public class TGIS_Pen : TGIS_ObjectDisposable
	{
		public TGIS_Color Color = TGIS_Color.Black;
		public TGIS_PenStyle Style { get; set; } = TGIS_PenStyle.Solid;
		public int Width { get; set; } = 1;
		public TGIS_LineJoin LineJoin { get; set; } = TGIS_LineJoin.Round;
		public TGIS_LineCap LineCap { get; set; } = TGIS_LineCap.Round;

		public void Assign(TGIS_Pen source)
		{
			if (source == null)
			{
				return;
			}
			Color = source.Color;
			Style = source.Style;
			Width = source.Width;
			LineJoin = source.LineJoin;
			LineCap = source.LineCap;
		}
	}

	public class TGIS_Brush : TGIS_ObjectDisposable
	{
		public TGIS_Color Color = TGIS_Color.White;
		public TGIS_BrushStyle Style { get; set; } = TGIS_BrushStyle.Solid;

		public void Assign(TGIS_Brush source)
		{
			if (source == null)
			{
				return;
			}
			Color = source.Color;
			Style = source.Style;
		}
	}
}
