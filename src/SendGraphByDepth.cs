/*
 * Four pieces of map-editing UI logic live here. ShapePickTool lets the user click a map shape
 * whose name becomes a field value on a set of already chosen shapes: BeginPick must run first to
 * record the chosen shapes' names and show the pick panel, then SetAnchorPoint and HandleClick
 * turn a press-and-release into a map hit test, and ConfirmSelection checks the chosen shapes and
 * reports mismatches. CustomPropertyEditor opens FormIDF from a property grid and copies a changed
 * duration back to every selected shape. UnitTokenExpander is a single shared instance that swaps
 * angle-bracket tokens for unit labels picked by the active project's unit system.
 * AdvanceAnimateProperties is a popup that hosts a layer-properties panel with Apply and Close
 * buttons.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Gigasoft.ProEssentials;
using TatukGIS.NDK;
using TatukGIS.VIEWER;
using PCSWMM;
using PCSWMM.LyrProp;
using PCSWMM.EPANET;

// ================================================
// ShapePickTool.cs
// ================================================


class ShapePickTool
{
	// Fields
	private TGIS_LayerVector layer;
	/// <summary>
	/// Shapes whose field will receive the picked shape's name; the pick works on this list and it
	/// must be non-empty for BeginPick to do anything.
	/// </summary>
	private List<long> shapeUids;
	protected string fieldName;
	protected FormMain mainForm;
	private Point anchorPoint;
	/// <summary>
	/// Case-insensitive map from name to the index of the first shape with that name; TestShape
	/// rejects these names, so a chosen shape can't be picked as its own target.
	/// </summary>
	private Dictionary<string, int> selectedNames;
	/// <summary>
	/// Set once from the target layer's name; when true, FindHit also searches the target layer
	/// after the panel's layers.
	/// </summary>
	private bool searchOwnLayer;
	/// <summary>
	/// Stays null until BeginPick changes the cursor, which makes RestoreCursor do nothing before
	/// then.
	/// </summary>
	private Cursor previousCursor;
	// Constructors
	internal ShapePickTool(TGIS_LayerVector targetLayer, List<long> uids, string targetField)
	{
		layer = targetLayer;
		shapeUids = uids;
		fieldName = targetField;
		mainForm = AppContext.MainForm;
		selectedNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
		searchOwnLayer = mainForm.IsKindZeroLayer(targetLayer?.Name);
	}

	// Methods
	internal void BeginPick()
	{
		if (layer != null && shapeUids.Count != 0)
		{
			// Stops the pick if the pending shape edit can't be ended.
			if (!mainForm.EndShapeEdit())
			{
				return;
			}
			mainForm.draggableTab1.Activate();
			// Runs before the panel is shown so the exclusion names are ready before any click is
			// tested.
			BuildKeyIndex();
			mainForm.MapPanel.ShowOutletPanel(this);
			previousCursor = mainForm.tgis_ViewerWnd_0.Cursor;
			mainForm.tgis_ViewerWnd_0.Cursor = Cursors.Hand;
		}
	}

	/// <summary>
	/// Puts back the cursor saved by BeginPick.
	/// </summary>
	internal void RestoreCursor()
	{
		if (previousCursor != null)
		{
			mainForm.tgis_ViewerWnd_0.Cursor = previousCursor;
		}
	}

	protected virtual void BuildKeyIndex()
	{
		for (int i = 0; i < shapeUids.Count; i++)
		{
			TGIS_Shape shape = layer.GetShape(shapeUids[i]).MakeEditable();
			string name = ShapeExtensions.GetName(shape);
			// Empty names are skipped, and for a duplicate name the first index is kept.
			if (!string.IsNullOrEmpty(name) && !selectedNames.ContainsKey(name))
			{
				selectedNames.Add(name, i);
			}
		}
	}

	internal void SetAnchorPoint(Point point)
	{
		anchorPoint = point;
	}

	/// <summary>
	/// Treats the release as a pick only if it lands within 2 pixels of the anchor on both axes.
	/// With the anchor at (100,100), a release at (102,101) picks, while (103,100) is taken as a
	/// drag and ignored.
	/// </summary>
	internal void HandleClick(Point point)
	{
		try
		{
			if (Math.Abs(point.X - anchorPoint.X) < 3 && Math.Abs(point.Y - anchorPoint.Y) < 3)
			{
				TGIS_Point mapPoint = mainForm.tgis_ViewerWnd_0.ScreenToMap(point);
				PickAt(mapPoint);
			}
		}
		catch (Exception thrown)
		{
			// Errors from conversion or picking are shown to the user and not thrown again.
			AppHelpers.ShowErrorDialog(thrown, null);
		}
	}

	/// <summary>
	/// On a hit, the picked name is written to every chosen shape, the pick panel closes and the
	/// status, attributes and viewer are refreshed.
	/// </summary>
	private void PickAt(TGIS_Point mapPoint)
	{
		string shapeName = null;
		if (FindHit(mapPoint, out shapeName))
		{
			mainForm.ApplyFieldValue(layer, shapeUids, fieldName, ref shapeName);
			mainForm.MapPanel.HideOutletPanel();
			mainForm.RefreshStatusSafe(true);
			mainForm.RefreshAttributesAsync();
			mainForm.RefreshViewer();
		}
	}

	/// <summary>
	/// Searches the panel's layers in order and returns on the first acceptable hit. The target
	/// layer is tried last, and only when searchOwnLayer is set.
	/// </summary>
	protected virtual bool FindHit(TGIS_Point mapPoint, out string shapeName)
	{
		shapeName = null;
		foreach (string id in mainForm.MapPanel.method_137())
		{
			if (TestLayer(id, mapPoint, out shapeName))
			{
				return true;
			}
		}
		if (searchOwnLayer)
		{
			return TestLayer(layer.Name, mapPoint, out shapeName);
		}
		return false;
	}

	private bool TestLayer(string layerName, TGIS_Point mapPoint, out string shapeName)
	{
		TGIS_LayerVector layerVector = (TGIS_LayerVector)mainForm.tgis_ViewerWnd_0.Get(layerName);
		return TestShape(layerVector, mapPoint, out shapeName);
	}

	/// <summary>
	/// A hit counts only if the shape has a non-empty name that isn't one of the chosen shapes. Any
	/// exception is swallowed and reported as no hit, though shapeName may still hold the name of a
	/// rejected shape.
	/// </summary>
	internal bool TestShape(TGIS_LayerVector layerVector, TGIS_Point mapPoint, out string shapeName)
	{
		shapeName = null;
		try
		{
			TGIS_Shape shape = mainForm.FindShapeAt(layerVector, mapPoint);
			if (shape != null)
			{
				shapeName = ShapeExtensions.GetName(shape);
				if (!string.IsNullOrEmpty(shapeName) && !selectedNames.ContainsKey(shapeName))
				{
					return true;
				}
			}
		}
		catch
		{
		}
		return false;
	}

	/// <summary>
	/// Checks every chosen shape with IsFiltered while collecting the names of shapes it returns
	/// false for, and the distinct current field values. For one shape it returns that shape's
	/// field value only if IsFiltered returned true, and otherwise shows a message and returns
	/// null. For several shapes it always shows a message, then returns the shared field value if
	/// all shapes have the same one, or an empty string if they differ.
	/// </summary>
	internal string ConfirmSelection()
	{
		string text = null;
		string result = null;
		Dictionary<string, int> dictionary = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		Dictionary<string, int> unfilteredNames = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		if (layer != null && shapeUids != null && shapeUids.Count != 0)
		{
			List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(layer, fieldName);
			int filteredCount = 0;
			for (int i = 0; i < shapeUids.Count; i++)
			{
				TGIS_Shape shape = layer.GetShape(shapeUids[i]);
				shape = shape.MakeEditable();
				if (IsFiltered(shape, fields))
				{
					filteredCount++;
				}
				else
				{
					text = ShapeExtensions.GetName(shape);
					if (!unfilteredNames.ContainsKey(text))
					{
						unfilteredNames.Add(text, i);
					}
				}
				// Runs for every shape whether it passed IsFiltered or not, so text ends up
				// holding the last shape's field value, which is what is returned below.
				text = AppHelpers.GetShapeFieldString(shape, fieldName);
				if (!dictionary.ContainsKey(text))
				{
					dictionary.Add(text, i);
				}
			}
			if (shapeUids.Count == 1)
			{
				if (filteredCount == 1)
				{
					result = text;
				}
				else
				{
					FormMessage.ShowTextWithIcon(GetSingleShapeMessage(), MessageBoxIcon.Hand);
				}
				return result;
			}
			if (shapeUids.Count == filteredCount)
			{
				FormMessage.ShowTextWithIcon(GetMultipleShapesMessage(filteredCount), MessageBoxIcon.Asterisk);
			}
			else
			{
				FormMessage.ShowTextWithIcon(BuildMismatchMessage(filteredCount, unfilteredNames), MessageBoxIcon.Hand);
			}
			if (dictionary.Count == 1)
			{
				result = text;
			}
			else
			{
				result = string.Empty;
			}
		}
		return result;
	}

	/// <summary>
	/// Delegates to FormMain.AssignOutlet; derived pickers can override this check and the message
	/// texts.
	/// </summary>
	protected virtual bool IsFiltered(TGIS_Shape shape, List<TField> fields)
	{
		return mainForm.AssignOutlet(shape, fields);
	}

	protected virtual string GetSingleShapeMessage()
	{
		TGIS_Shape shape = layer.GetShape(shapeUids[0]);
		shape = shape.MakeEditable();
		return string.Format(Localizer2.GetLocalizedString("594"), ShapeExtensions.GetName(shape));
	}

	protected virtual string GetMultipleShapesMessage(int count)
	{
		return string.Format(Localizer2.GetLocalizedString("595"), count);
	}

	protected virtual string GetListHeaderFormat()
	{
		return Localizer2.GetLocalizedString("596");
	}

	/// <summary>
	/// The header is filled with the passed count and the number of names. At most 10 names follow,
	/// one per line, and the eleventh would be replaced by a localized trailer: with 14 names, 10
	/// are listed and the trailer is added.
	/// </summary>
	private string BuildMismatchMessage(int count, Dictionary<string, int> names)
	{
		string stringValue = string.Format(GetListHeaderFormat(), count, names.Count);
		int listed = 0;
		foreach (string item in names.Keys)
		{
			listed++;
			stringValue = stringValue + "\r\n    " + item;
			if (listed == 10)
			{
				stringValue += Localizer2.GetLocalizedString("597");
				break;
			}
		}
		return stringValue;
	}
}


// ================================================
// CustomPropertyEditor.cs
// ================================================

public class CustomPropertyEditor : System.Drawing.Design.UITypeEditor
{
	/// <summary>
	/// Modal style makes the property grid show a button that opens a dialog instead of editing
	/// inline.
	/// </summary>
	public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(System.ComponentModel.ITypeDescriptorContext context)
	{
		return System.Drawing.Design.UITypeEditorEditStyle.Modal;
	}

	/// <summary>
	/// Acts only for LayerFieldDescriptor properties on a subcatchment layer; any other case
	/// returns value unchanged. The dialog starts from the current name and duration, and each
	/// result is applied only if it differs from what was there.
	/// </summary>
	public override object EditValue(System.ComponentModel.ITypeDescriptorContext context, System.IServiceProvider provider, object value)
	{
		if (context.PropertyDescriptor is PCSWMM.CustomProperty.LayerFieldDescriptor)
		{
			FormMain formMain = AppContext.MainForm;
			string text;
			if (value == null)
			{
				text = string.Empty;
			}
			else
			{
				text = value.ToString();
			}
			TGIS_LayerVector tgisLayerVector = (TGIS_LayerVector)AppContext.MainForm.GetCurrentLayer();
			if (formMain.GetRunoffSettings().IsSubcatchmentLayer(tgisLayerVector))
			{
				// Holds the starting duration; it stays 0.0 when no duration property is listed,
				// and then the duration result is ignored.
				double num = 0.0;
				CustomPropertyItem durationItem = FindDurationProperty();
				FormIDF formIDF = new FormIDF();
				formIDF.LoadFromAttributes();
				formIDF.selectedName = text;
				if (durationItem != null)
				{
					formIDF.selectedDuration = (num = AppHelpers.ToDoubleOrZero(durationItem.GetCurrentValue()));
				}
				formIDF.ShowDialog();
				string newName = formIDF.selectedName;
				double newDuration = formIDF.selectedDuration;
				formIDF.Dispose();
				if (newName != text)
				{
					value = newName;
				}
				if (durationItem != null && num != newDuration)
				{
					// Writes the new duration to the selected shapes first, then updates the grid
					// item so both show the same value.
					this.ApplyDurationToSelection(tgisLayerVector, newDuration);
					durationItem.SetCurrentValue(newDuration);
				}
			}
		}
		return value;
	}

	/// <summary>
	/// Finds the first grid property whose caption equals that of RunoffOptions field definition
	/// 15; returns null if none does.
	/// </summary>
	private CustomPropertyItem FindDurationProperty()
	{
		string propertyName = RunoffOptions.FieldDefinitions()[15].CaptionText;
		CustomPropertyItem result = null;
		for (int i = 0; i < AppContext.customProperty_0.Properties.Count; i++)
		{
			if (AppContext.customProperty_0.Properties[i].GetCaption() == propertyName)
			{
				result = AppContext.customProperty_0.Properties[i];
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Sets field definition 15 on each selected shape to the given duration; does nothing if no
	/// shape is selected. The field list is looked up once and reused for every shape.
	/// </summary>
	private void ApplyDurationToSelection(TGIS_LayerVector layerVector, double duration)
	{
		FormMain formMain = AppContext.MainForm;
		List<long> shapeIds = AppHelpers.GetSelectedShapeIds(layerVector);
		if (shapeIds.Count == 0)
		{
			return;
		}
		string durationField = RunoffOptions.FieldDefinitions()[15].GetLayerFieldName();
		List<TField> fields = LayerFieldConfig.GetFieldsByAttribute(layerVector, durationField);
		for (int i = 0; i < shapeIds.Count; i++)
		{
			TGIS_Shape shape = layerVector.GetShape(shapeIds[i]);
			shape = shape.MakeEditable();
			formMain.SetShapeAttribute(shape, durationField, duration, false, fields, false);
		}
	}
}

// ================================================
// UnitTokenExpander.cs
// ================================================


internal class UnitTokenExpander
{
	// Fields
	private static UnitTokenExpander instance;
	/// <summary>
	/// Working string for the current ExpandTokens call; ReplaceToken rewrites it in place.
	/// </summary>
	private string text;
	/// <summary>
	/// Read by the unit getters, so it must be set by ExpandTokens before any of them runs.
	/// </summary>
	private TBaseProject project;
	// Methods
	internal static UnitTokenExpander Instance()
	{
		if (instance == null)
		{
			instance = new UnitTokenExpander();
		}
		return instance;
	}

	private UnitTokenExpander()
	{
	}

	/// <summary>
	/// Returns source unchanged if it is null or empty or no project is active. The Demand,
	/// Pressure, PipeDiameter and Power tokens are expanded only for TProject2 projects.
	/// </summary>
	internal string ExpandTokens(string source)
	{
		FormMain formMain = AppContext.MainForm;
		project = formMain.GetActiveProject();
		text = source;
		if (!string.IsNullOrEmpty(source) && project != null)
		{
			ReplaceToken("<Head>", new Func<string>(GetDepthUnit));
			ReplaceToken("<ModelHead>", new Func<string>(GetDepthUnit));
			ReplaceToken("<Depth>", new Func<string>(GetDepthUnit));
			ReplaceToken("<ModelDepth>", new Func<string>(GetDepthUnit));
			ReplaceToken("<Flow>", new Func<string>(project.GetFlowUnitsLabel));
			ReplaceToken("<ModelFlow>", new Func<string>(project.GetFlowUnitsLabel));
			ReplaceToken("<Velocity>", new Func<string>(GetVelocityUnit));
			ReplaceToken("<ModelVelocity>", new Func<string>(GetVelocityUnit));
			ReplaceToken("<RainfallVolume>", new Func<string>(GetRainfallUnit));
			ReplaceToken("<ModelRainfallVolume>", new Func<string>(GetRainfallUnit));
			ReplaceToken("<Area>", new Func<string>(GetAreaUnit));
			ReplaceToken("<ModelSubcatchmentArea>", new Func<string>(GetAreaUnit));
			ReplaceToken("<sup2>", (() => PCSWMM.Properties.Resources.strSuper2));
			ReplaceToken("<sup3>", (() => PCSWMM.Properties.Resources.strSuper3));
			if (project is PCSWMM.EPANET.TProject2)
			{
				ReplaceToken("<Demand>", new Func<string>(project.GetFlowUnitsLabel));
				ReplaceToken("<ModelDemand>", new Func<string>(project.GetFlowUnitsLabel));
				ReplaceToken("<Pressure>", new Func<string>(GetPressureUnit));
				ReplaceToken("<ModelPressure>", new Func<string>(GetPressureUnit));
				ReplaceToken("<PipeDiameter>", new Func<string>(GetRainfallUnit));
				ReplaceToken("<ModelPipeDiameter>", new Func<string>(GetRainfallUnit));
				ReplaceToken("<Power>", new Func<string>(GetPowerUnit));
				ReplaceToken("<ModelPower>", new Func<string>(GetPowerUnit));
			}
		}
		return text;
	}

	/// <summary>
	/// Each getter returns its first label when UnitSystem is 0 and its second label for any other
	/// value.
	/// </summary>
	private string GetPowerUnit()
	{
		if (project.UnitSystem == 0)
		{
			return AppConstants.OpenFileLabel;
		}
		return AppConstants.SaveFileLabel;
	}

	private string GetRainfallUnit()
	{
		if (project.UnitSystem == 0)
		{
			return AppConstants.RefreshLabel;
		}
		return AppConstants.CloseLabel;
	}

	private string GetAreaUnit()
	{
		if (project.UnitSystem == 0)
		{
			return AppConstants.DefaultProjectPath;
		}
		return AppConstants.DefaultProjectName;
	}

	private string GetPressureUnit()
	{
		if (project.UnitSystem == 0)
		{
			return AppConstants.ExportLabel;
		}
		return AppConstants.ApplyLabel;
	}

	private string GetDepthUnit()
	{
		if (project.UnitSystem == 0)
		{
			return AppConstants.CancelLabel;
		}
		return AppConstants.ApplyLabel;
	}

	private string GetVelocityUnit()
	{
		if (project.UnitSystem == 0)
		{
			return AppConstants.PrintLabel;
		}
		return AppConstants.ImportLabel;
	}

	/// <summary>
	/// Searches from the start again after each replacement, so every occurrence is replaced in any
	/// letter case, and getValue runs once per occurrence. "&lt;flow&gt;/&lt;FLOW&gt;" becomes the
	/// flow label twice.
	/// </summary>
	private void ReplaceToken(string token, Func<string> getValue)
	{
		if (getValue == null)
		{
			return;
		}
		for (int tokenIndex = text.IndexOf(token, StringComparison.OrdinalIgnoreCase); tokenIndex >= 0; tokenIndex = text.IndexOf(token, StringComparison.OrdinalIgnoreCase))
		{
			text = (((tokenIndex == 0) ? string.Empty : text.Substring(0, tokenIndex)) + getValue() + text.Substring(tokenIndex + token.Length));
		}
	}
}

// ================================================
// AdvanceAnimateProperties.cs
// ================================================

public class AdvanceAnimateProperties : MyPopup
{
	private BaseLayerProperties layerProperties;

	private LayerStyle layerStyle;

	private GradientPicker gradientPicker;

	private System.ComponentModel.IContainer componentContainer;

	private Nevron.UI.WinForm.Controls.NButton btnClose;

	private Nevron.UI.WinForm.Controls.NButton btnApply;

	/// <summary>
	/// The calls must stay in this order: the buttons from InitializeComponent give the panel its
	/// size, and ArrangeButtons sizes the popup from those buttons.
	/// </summary>
	public AdvanceAnimateProperties(GradientPicker picker)
	{
		gradientPicker = picker;
		InitializeComponent();
		CreatePropertiesPanel();
		FormMain.ApplyButtonTheme(this);
		OnPopupShown();
		ArrangeButtons();
		Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette((System.Windows.Forms.Control)this);
		BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
	}

	/// <summary>
	/// The panel fills the space from (6, TitleBarBottom + 6) to the right edge of Close and up to
	/// 6 pixels above it. With Close at (420,500) and 75 wide, the panel is 489 wide.
	/// </summary>
	private void CreatePropertiesPanel()
	{
		layerProperties = new BaseLayerProperties(null);
		Controls.Add(layerProperties);
		layerProperties.Location = new Point(6, TitleBarBottom + 6);
		layerProperties.Width = btnClose.Bounds.Right - layerProperties.Location.X;
		layerProperties.Height = btnClose.Location.Y - 6 - layerProperties.Location.Y;
		layerProperties.animateProperties = this;
	}

	protected override void OnPopupShown()
	{
		btnApply.Text = Localizer2.GetLocalizedString("7516");
		btnClose.Text = Localizer2.GetLocalizedString("168");
		Title = Localizer2.GetLocalizedString("2034");
	}

	/// <summary>
	/// Adds a 9-pixel margin past Close. With Close at (420,500) and 75×23, the popup becomes
	/// 504×532.
	/// </summary>
	private void ArrangeButtons()
	{
		Width = btnClose.Location.X + btnClose.Width + 9;
		Height = btnClose.Location.Y + btnClose.Height + 9;
		btnClose.Click += new EventHandler(btnClose_Click);
		btnApply.Click += new EventHandler(btnApply_Click);
	}

	/// <summary>
	/// Right-aligns the buttons: for width 600, Close moves to x 516 and Apply to 435 (516 − 6 −
	/// 75). The panel then widens to end at Close's right edge, 591.
	/// </summary>
	internal void ResizeLayout(int width)
	{
		Width = width;
		if (Parent != null)
		{
			Parent.Width = width;
		}
		int x = width - 9 - btnClose.Width;
		btnClose.Location = new Point(x, btnClose.Location.Y);
		x = x - 6 - btnApply.Width;
		btnApply.Location = new Point(x, btnApply.Location.Y);
		layerProperties.Width = btnClose.Bounds.Right - layerProperties.Location.X;
	}

	/// <summary>
	/// Must run before Apply is clicked, since the Apply handler uses the style stored here.
	/// </summary>
	internal void Attach(Nevron.UI.WinForm.Controls.NPopup popupHost, LayerStyle style)
	{
		popup = popupHost;
		layerProperties.LoadContext(style);
		layerStyle = style;
	}

	private void btnClose_Click(object sender, System.EventArgs e)
	{
		ClosePopup();
	}

	/// <summary>
	/// Uses the style given to Attach, adds the layer again only if the style reports NeedsRefresh,
	/// then flags the gradient picker as updating and closes. Errors are shown in a dialog and the
	/// popup stays open.
	/// </summary>
	private void btnApply_Click(object sender, System.EventArgs e)
	{
		try
		{
			layerStyle.UseLayerSettings = true;
			if (layerStyle.gclass259_0.NeedsRefresh)
			{
				layerStyle.AddLayer();
			}
			gradientPicker.SetIsUpdating(true);
			ClosePopup();
		}
		catch (System.Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && componentContainer != null)
		{
			componentContainer.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Sets the buttons' starting positions and size; CreatePropertiesPanel and ArrangeButtons take
	/// their measurements from these values.
	/// </summary>
	private void InitializeComponent()
	{
		btnClose = new Nevron.UI.WinForm.Controls.NButton();
		btnApply = new Nevron.UI.WinForm.Controls.NButton();
		SuspendLayout();
		btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		btnClose.Location = new System.Drawing.Point(420, 500);
		btnClose.Name = "btnClose";
		btnClose.Size = new System.Drawing.Size(75, 23);
		btnClose.TabIndex = 35;
		btnClose.Text = "&Close";
		btnClose.UseVisualStyleBackColor = false;
		btnApply.Location = new System.Drawing.Point(339, 500);
		btnApply.Name = "btnApply";
		btnApply.Size = new System.Drawing.Size(75, 23);
		btnApply.TabIndex = 34;
		btnApply.Text = "A&pply";
		btnApply.UseVisualStyleBackColor = false;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		Controls.Add(btnClose);
		Controls.Add(btnApply);
		Name = "AdvanceAnimateProperties";
		Size = new System.Drawing.Size(615, 590);
		Controls.SetChildIndex(btnApply, 0);
		Controls.SetChildIndex(btnClose, 0);
		ResumeLayout(false);
	}
}
