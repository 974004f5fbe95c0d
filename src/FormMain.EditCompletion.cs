using PCSWMM;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

public partial class FormMain {
	/// <summary>
	/// Finishes the viewer's current shape edit: validates the shape, commits it, refreshes layer
	/// and UI state, and returns the map to select mode. Returns false only when
	/// ShapeEditor.ValidateShape rejects the shape or an exception is shown. With no shape in the
	/// editor it still marks the form dirty, updates tool state and returns true.
	/// </summary>
	internal bool EndShapeEdit() {
		TatukGIS.NDK.TGIS_Shape shape = null;
		bool wasEditing = false;
		try {
			// Cleared on every call. CaptureVectorLayer sets it again further down, but only when
			// the current layer is vector and ncommand_17 is checked.
			this.tgis_LayerVector_0 = null;
			if (this.tgis_ViewerWnd_0 != null && this.tgis_ViewerWnd_0.Editor != null && this.tgis_ViewerWnd_0.Editor.CurrentShape != null) {
				wasEditing = true;
				shape = (TatukGIS.NDK.TGIS_Shape)this.tgis_ViewerWnd_0.Editor.CurrentShape;
				// From here on the method works on the instance MakeEditable returns, not on the
				// editor's object.
				shape = shape.MakeEditable();
				if (this.MapPanel.ncommand_17.Checked) {
					VectorLayerExtensions.GetOrCreateLayerWrapper(shape.Layer).RefreshShape(shape, null);
				}
				// Both flags are reset before validation, so they stay reset even when validation
				// fails.
				this.IsSelectionCleared = false;
				this.IsGeometryChanged = false;
				// A rejected shape returns before EndEdit, so the editor keeps the shape and none
				// of the later steps run.
				if (!this.ShapeEditor.ValidateShape(shape)) {
					return false;
				}
				// Validation can leave the editor with no current shape. The local is then cleared
				// so the multi-part, mesh and snap steps below are skipped.
				if (this.tgis_ViewerWnd_0.Editor.CurrentShape == null) {
					shape = null;
					if (this.MapPanel.method_15()) {
						this.BeginPolygonShape();
					}
				} else {
					if (!this.IsDrawingArea) {
						this.RefreshStatusSafe(this.IsKnownLayerName(shape.Layer.Name));
					}
					if (this.GIStable.IsGisLayerBound()) {
						this.GIStable.isSynchronized = true;
					}
					// EndEdit commits the geometry before the selection is invalidated and the
					// extent recalculated, so both see the final shape.
					this.tgis_ViewerWnd_0.Editor.EndEdit();
					shape.Layer.InvalidateSelection();
					((TatukGIS.NDK.TGIS_Layer)shape.Layer).RecalcExtent();
					VectorLayerExtensions.AssignDefaultNames(shape.Layer);
					// The gallery is refreshed only when exactly one shape of the layer is
					// selected.
					if (AppHelpers.HasSingleSelectedShape(shape.Layer)) {
						this.layerCtrl.gclass283_0.RefreshGallery();
					}
				}
			}
			// Non-null only when a shape was being edited and the editor still held it after
			// validation.
			if (shape != null) {
				// Multi-part link shapes may be deleted, restored or rebuilt here, depending on
				// the user's answer to the split prompt.
				this.ProcessMultiPartShape(shape);
				// Mesh attributes are updated only while mesh building is active (bool_4) and the
				// shape belongs to the mesh builder's layer (string_54).
				if (this.GetMeshBuilder().bool_4 && shape.Layer.Name == this.GetMeshBuilder().string_54) {
					this.GetMeshBuilder().UpdateShapeAttributes(shape);
				}
				this.MapPanel.RegisterSnapShape(shape);
			}
			if (this.GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector && this.MapPanel.ncommand_17.Checked) {
				this.CaptureVectorLayer();
			}
			// Set on every successful pass, even when nothing was being edited.
			this.IsDirty = true;
			if (wasEditing) {
				this.RefreshAttributesAsync();
			}
			// Leaves shape-edit mode by switching back to the select tool and the viewer's Select
			// mode.
			if (this.IsEditingShape) {
				this.IsEditingShape = false;
				this.MapPanel.CheckSelectTool();
				this.tgis_ViewerWnd_0.Mode = TatukGIS.NDK.TGIS_ViewerMode.Select;
				this.tgis_ViewerWnd_0.InvalidateSelection();
			}
			if (this.MapPanel.ncommand_17.Checked || this.MapPanel.ncommand_16.Checked) {
				this.MapPanel.UpdateCommandStates2();
			}
			// A PolygonVolumeTool stored in the viewer's Tag gets to pick the polygon. Any other
			// Tag value is cleared.
			if (!this.MapPanel.method_22() && this.tgis_ViewerWnd_0 != null) {
				PolygonVolumeTool volumeTool = this.tgis_ViewerWnd_0.Tag as PolygonVolumeTool;
				if (volumeTool != null) {
					volumeTool.TryPickPolygon();
				} else {
					TatukGIS.NDK.WinForms.TGIS_ViewerWnd viewer = this.tgis_ViewerWnd_0;
					if (viewer != null) {
						ViewerExtensions.ClearViewerTag(viewer);
					}
				}
			}
			return true;
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
		return false;
	}

	/// <summary>
	/// Runs only when the current layer is vector and its default shape type is Polygon. A new,
	/// empty polygon is passed to ShapeEditor.RestorePoints and then to
	/// MapPanel.UnregisterSnapShape.
	/// </summary>
	private void BeginPolygonShape() {
		TatukGIS.NDK.TGIS_LayerVector layer = this.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
		if (layer != null && layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon) {
			TatukGIS.NDK.TGIS_Shape shape = new TatukGIS.NDK.TGIS_ShapePolygon();
			this.ShapeEditor.RestorePoints(shape);
			this.MapPanel.UnregisterSnapShape(shape);
		}
	}

	/// <summary>
	/// Records the current vector layer in tgis_LayerVector_0, the field EndShapeEdit clears at its
	/// start. A non-vector current layer leaves the field as it is.
	/// </summary>
	private void CaptureVectorLayer() {
		TatukGIS.NDK.TGIS_LayerVector layer = this.GetCurrentLayer() as TatukGIS.NDK.TGIS_LayerVector;
		if (layer != null) {
			this.tgis_LayerVector_0 = layer;
		}
	}

	/// <summary>
	/// Stores the negated margin on the editor, so 5 becomes -5. Does nothing while no viewer
	/// exists.
	/// </summary>
	internal void SetSnapMargin(int margin) {
		if (this.tgis_ViewerWnd_0 == null) {
			return;
		}
		this.tgis_ViewerWnd_0.Editor.SnapMargin = -margin;
	}

	/// <summary>
	/// Deletes the editor's current vertex when the given point lies within MapPanel.method_332's
	/// tolerance of a neighbouring vertex. The previous vertex is checked first, then the next one.
	/// Any exception is ignored.
	/// </summary>
	private void RemoveNearbyVertex(TatukGIS.NDK.TGIS_Point point) {
		try {
			int pointPos = this.tgis_ViewerWnd_0.Editor.PointPos;
			double tolerance = this.MapPanel.method_332();
			// Example with pointPos 3: if vertex 2 is close, vertex 3 is deleted and the position
			// moves to 2. If only vertex 4 is close, vertex 3 is deleted and the position stays 3,
			// which now holds the former vertex 4.
			if (pointPos > 0) {
				TatukGIS.NDK.TGIS_Point3D previous = this.tgis_ViewerWnd_0.Editor.get_Point(pointPos - 1);
				TatukGIS.NDK.TGIS_Point previousPoint = new TatukGIS.NDK.TGIS_Point(previous.X, previous.Y);
				if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, previousPoint) < tolerance) {
					this.tgis_ViewerWnd_0.Editor.DeletePointEx(pointPos);
					this.tgis_ViewerWnd_0.Editor.PointPos = pointPos - 1;
				} else if (pointPos < this.tgis_ViewerWnd_0.Editor.PointCount - 1) {
					TatukGIS.NDK.TGIS_Point3D next = this.tgis_ViewerWnd_0.Editor.get_Point(pointPos + 1);
					TatukGIS.NDK.TGIS_Point nextPoint = new TatukGIS.NDK.TGIS_Point(next.X, next.Y);
					if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, nextPoint) < tolerance) {
						this.tgis_ViewerWnd_0.Editor.DeletePointEx(pointPos);
						this.tgis_ViewerWnd_0.Editor.PointPos = pointPos;
					}
				}
			} else if (pointPos < this.tgis_ViewerWnd_0.Editor.PointCount - 1) {
				TatukGIS.NDK.TGIS_Point3D next = this.tgis_ViewerWnd_0.Editor.get_Point(pointPos + 1);
				TatukGIS.NDK.TGIS_Point nextPoint = new TatukGIS.NDK.TGIS_Point(next.X, next.Y);
				if (TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, nextPoint) < tolerance) {
					this.tgis_ViewerWnd_0.Editor.DeletePointEx(pointPos);
					this.tgis_ViewerWnd_0.Editor.PointPos = pointPos;
				}
			}
		} catch {
		}
	}

	/// <summary>
	/// Acts only on shapes with more than one part that lie in a link layer of the active project.
	/// Any other shape returns at once.
	/// </summary>
	private void ProcessMultiPartShape(TatukGIS.NDK.TGIS_Shape shape) {
		if (shape.GetNumParts() <= 1) {
			return;
		}
		if (this.GetActiveProject() == null) {
			return;
		}
		if (!this.GetActiveProject().IsLinkLayerName(shape.Layer.Name)) {
			return;
		}
		// A shape without a name is treated as newly drawn, which changes both the prompt text and
		// what Cancel does.
		bool isNew = string.IsNullOrEmpty(ShapeExtensions.GetName(shape));
		if (this.AskSplitParts(shape, isNew) == PCSWMM.Utility.DlgResult.Cancel) {
			// Cancel on a new shape deletes it through DeleteNodesAndLinks. Cancel on an existing
			// shape restores its points and selects it again. Any other answer goes to
			// ConnectShapeNodes.
			if (isNew) {
				List<long> uids = new List<long> {
					shape.Uid
				};
				this.DeleteNodesAndLinks(shape.Layer, uids, null);
				this.RefreshViewer();
			} else {
				this.ShapeEditor.RestorePoints(shape);
				ShapeExtensions.Select(shape);
			}
		} else {
			this.ConnectShapeNodes(shape);
		}
	}

	/// <summary>
	/// Builds a prompt that gives the part count and the layer's display label, and labels the
	/// buttons to match a new or an existing shape. The answer is read from the static
	/// FormMessage.LastResult after the modal dialog closes and before the form is disposed.
	/// </summary>
	private PCSWMM.Utility.DlgResult AskSplitParts(TatukGIS.NDK.TGIS_Shape shape, bool isNew) {
		string caption;
		string message;
		string layerLabel = this.GetLayerDisplayName(shape.Layer);
		string shapeName = ShapeExtensions.GetName(shape);
		message = string.Format(Localizer2.GetLocalizedString("587"), shape.GetNumParts()) + "\r\n\r\n";
		if (isNew) {
			caption = string.Format(Localizer2.GetLocalizedString("588"), layerLabel, shapeName);
			message += string.Format(Localizer2.GetLocalizedString("589"), layerLabel.ToLower());
		} else {
			caption = string.Format(Localizer2.GetLocalizedString("599") + " {0}: {1}", layerLabel, shapeName);
			message += string.Format(Localizer2.GetLocalizedString("591"), layerLabel.ToLower());
		}
		FormMessage formMessage = new FormMessage(message, caption, MessageButtons.OKCancel, MessageBoxIcon.Question);
		formMessage.SetYesText(Localizer2.GetLocalizedString("592"));
		if (isNew) {
			formMessage.SetCancelText(Localizer2.GetLocalizedString("35"), true);
		} else {
			formMessage.SetCancelText(Localizer2.GetLocalizedString("593"), true);
		}
		formMessage.ShowDialog();
		PCSWMM.Utility.DlgResult result = FormMessage.LastResult;
		formMessage.Dispose();
		return result;
	}

	/// <summary>
	/// Looks up the shapes named in the InletNode and OutletNode fields, takes their centroids
	/// through gclass27_0, and passes both points to AppHelpers.SetShapeLine. The shape is then
	/// selected. Failures are shown in a dialog.
	/// </summary>
	private void ConnectShapeNodes(TatukGIS.NDK.TGIS_Shape shape) {
		try {
			TatukGIS.NDK.TGIS_Point inletPoint = this.gclass27_0.GetShapeCentroid(AppHelpers.GetShapeFieldString(shape, "InletNode"));
			TatukGIS.NDK.TGIS_Point outletPoint = this.gclass27_0.GetShapeCentroid(AppHelpers.GetShapeFieldString(shape, "OutletNode"));
			AppHelpers.SetShapeLine(shape, inletPoint, outletPoint);
			ShapeExtensions.Select(shape);
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Maps a layer name to its display label through the engine's object index. EPANET uses the
	/// group index into InletLabelList, other engines the standard type index into DisplayLabels. A
	/// name with no valid index is returned unchanged.
	/// </summary>
	private string GetLayerDisplayName(TatukGIS.NDK.TGIS_LayerVector layer) {
		int num;
		string layerName = layer.Name;
		if (this.IsEpanetEngine()) {
			num = ModelConstants.GetObjectGroupIndex(layerName);
			if (num >= 0 && num < ModelConstants.InletLabelList().Length) {
				layerName = ModelConstants.InletLabelList()[num];
			}
		} else {
			num = FormMain.GetStandardTypeIndex(layerName);
			if (num >= 0 && num < AppConstants.ObjectTypeNames.Length) {
				layerName = AppConstants.DisplayLabels()[num];
			}
		}
		return layerName;
	}

	/// <summary>
	/// Accepts 0 to 5 for EPANET and 0 to 9 for SWMM. Under any other engine every index is
	/// rejected.
	/// </summary>
	internal bool IsValidLayerType(int index) {
		if (this.IsEpanetEngine()) {
			return index >= 0 && index <= 5;
		}
		return this.IsSwmmEngine() && index >= 0 && index <= 9;
	}

	internal bool IsKnownLayerName(string name) {
		if (this.IsEpanetEngine()) {
			return ModelConstants.IsNodeLayerName(name);
		}
		return this.IsSwmmEngine() && this.IsNameInList(name);
	}

	/// <summary>
	/// Compares the name against each entry of AppConstants.ObjectTypeNames with
	/// EqualsIgnoreCaseTrimmed and stops at the first match.
	/// </summary>
	public bool IsNameInList(string name) {
		bool result = false;
		string[] array = AppConstants.ObjectTypeNames;
		for (int i = 0; i < array.Length; i++) {
			if (AppHelpers.EqualsIgnoreCaseTrimmed(name, array[i])) {
				result = true;
				break;
			}
		}
		return result;
	}

	internal bool IsKindFourLayer(string name) {
		return this.IsSwmmEngine() && FormMain.GetStandardTypeIndex(name) == 4;
	}

	internal bool IsKindZeroLayer(string name) {
		return this.IsSwmmEngine() && FormMain.GetStandardTypeIndex(name) == 0;
	}

	internal bool IsKindZeroIndex(int index) {
		return this.IsSwmmEngine() && index == 0;
	}

	internal bool IsKindEightIndex(int index) {
		return this.IsSwmmEngine() && index == 8;
	}

	/// <summary>
	/// The same kind uses a different index per engine: 6 under SWMM, 4 under EPANET.
	/// </summary>
	internal bool IsKindSixIndex(int index) {
		if (this.IsSwmmEngine()) {
			return index == 6;
		}
		return this.IsEpanetEngine() && index == 4;
	}

	/// <summary>
	/// Index 5 under SWMM corresponds to group index 3 under EPANET. GetActiveVectorLayer and
	/// IsKindFiveIndex use the same pairing.
	/// </summary>
	internal bool IsKindFiveName(string name) {
		if (this.IsSwmmEngine()) {
			return FormMain.GetStandardTypeIndex(name) == 5;
		}
		return this.IsEpanetEngine() && ModelConstants.GetObjectGroupIndex(name) == 3;
	}

	internal bool IsKindFiveIndex(int index) {
		if (this.IsSwmmEngine()) {
			return index == 5;
		}
		return this.IsEpanetEngine() && index == 3;
	}

	/// <summary>
	/// The direct cast yields null when the layer is missing and throws when the named layer is not
	/// vector.
	/// </summary>
	internal TatukGIS.NDK.TGIS_LayerVector GetActiveVectorLayer() {
		if (this.IsEpanetEngine()) {
			return (TatukGIS.NDK.TGIS_LayerVector)this.tgis_ViewerWnd_0.Get(ModelConstants.ObjectGroupNames[3]);
		}
		return (TatukGIS.NDK.TGIS_LayerVector)this.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
	}

	/// <summary>
	/// Shows a task dialog before a layer update, with an accept button (id 0), an optional
	/// alternative (id 8) and a cancel button (id 1). The dialog appears only while
	/// IsStartupComplete is set, the settings flag is clear, and the project does not combine
	/// const_3 map units with a layer whose coordinate system is unknown.
	/// </summary>
	internal void ConfirmLayerUpdate(TatukGIS.NDK.TGIS_LayerVector layer, bool offerAlternative, out bool alternativeChosen) {
		alternativeChosen = false;
		if (this.GetActiveProject() != null && layer != null) {
			if (FormMain.IsStartupComplete && !this.GetSettingsFlag()) {
				if (this.GetActiveProject().MapDimension.Units != FieldCatalog.MapUnitKind.const_3 || !(((TatukGIS.NDK.TGIS_Layer)layer).CS is TatukGIS.NDK.TGIS_CSUnknownCoordinateSystem)) {
					TaskDialog dialog = new TaskDialog(this);
					string instruction;
					if (this.IsEpanetEngine()) {
						instruction = Localizer2.GetLocalizedString("9265");
					} else {
						instruction = Localizer2.GetLocalizedString("582");
					}
					dialog.AddButtonWithDetail(0, Resources.greenCheckMark48, Localizer2.GetLocalizedString("578"), Localizer2.GetLocalizedString("579"));
					if (offerAlternative) {
						string title;
						string description;
						// The alternative button's text depends on the layer: one text for polygon
						// layers, and otherwise one for EPANET and one for other engines.
						if (layer.DefaultShapeType == TatukGIS.NDK.TGIS_ShapeType.Polygon) {
							title = Localizer2.GetLocalizedString("10064");
							description = Localizer2.GetLocalizedString("10065");
						} else if (this.IsEpanetEngine()) {
							title = Localizer2.GetLocalizedString("10470");
							description = Localizer2.GetLocalizedString("10471");
						} else {
							title = Localizer2.GetLocalizedString("10066");
							description = Localizer2.GetLocalizedString("10067");
						}
						dialog.AddButtonWithDetail(8, Resources.greenCheckMark1_48, title, description);
					}
					dialog.AddButtonWithDetail(1, Resources.cancel48, Localizer2.GetLocalizedString("580"), Localizer2.GetLocalizedString("581"));
					dialog.ConfigureDialogWithDetails(FormMain.ProjectPrefix, instruction, null, Nevron.UI.WinForm.Controls.TaskDialogButtons.None, 0);
					dialog.SetVerificationText(Localizer2.GetLocalizedString("5551"));
					int result = dialog.ShowDialog();
					// The out flag is true only when the alternative button (8) was pressed.
					alternativeChosen = (result == 8);
					// A checked verification box clears the static IsStartupComplete for any
					// result except 2, which keeps this dialog from showing again. If the
					// alternative was chosen, IsProjectSaved is also set.
					if (dialog.VerificationChecked && result != 2) {
						FormMain.IsStartupComplete = false;
						if (alternativeChosen) {
							this.IsProjectSaved = true;
						}
					}
					// Accepting sets the settings flag, which also suppresses the dialog on later
					// calls.
					if (result == 0) {
						this.SetSettingsFlag(true);
						this.UpdateAutoLengthButton();
					}
				}
			}
			return;
		}
	}

	/// <summary>
	/// Writes nothing when FindRainGageName finds no single candidate, because AssignRainGage
	/// ignores null or empty names.
	/// </summary>
	internal void AssignDefaultRecord(TatukGIS.NDK.TGIS_Shape shape) {
		this.AssignRainGage(shape, this.FindRainGageName(shape), null);
	}

	internal void AssignRainGage(TatukGIS.NDK.TGIS_Shape shape, string rainGage, List<PCSWMM.LyrProp.TField> fields = null) {
		if (string.IsNullOrEmpty(rainGage)) {
			return;
		}
		// Callers that assign many shapes can pass the field list once instead of looking it up
		// for each shape.
		if (fields == null) {
			fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "RainGage");
		}
		this.SetShapeAttribute(shape, "RainGage", rainGage, true, fields, false);
	}

	/// <summary>
	/// Uses the project list at index 2. An empty list gives null, and a list with one entry gives
	/// that entry's ID. With more entries, the result is the value shared by the other shapes of
	/// the layer.
	/// </summary>
	internal string FindRainGageName(TatukGIS.NDK.TGIS_Shape shape) {
		string gageName = null;
		if (this.GetProject().Lists[2].Count == 0) {
			return null;
		}
		if (this.GetProject().Lists[2].Count == 1) {
			foreach (TObject tobject in this.GetProject().Lists[2].Values) {
				gageName = tobject.ID;
			}
		} else {
			gageName = this.FindSharedRainGage(shape.Layer, shape.Uid);
		}
		return gageName;
	}

	/// <summary>
	/// Returns the RainGage value that every other shape in the layer agrees on. Blank values and
	/// "*" are ignored. Example: A, A, "*", blank gives A; A then B gives null at once. No usable
	/// value at all also gives null. The comparison is case-sensitive.
	/// </summary>
	private string FindSharedRainGage(TatukGIS.NDK.TGIS_LayerVector layer, long excludedUid) {
		List<long> uids = AppHelpers.GetAllShapeIds(layer);
		string sharedGage = null;
		int i;
		for (i = 0; i < uids.Count; i++) {
			if (uids[i] != excludedUid) {
				string gage = AppHelpers.GetShapeFieldString(layer.GetShape(uids[i]).MakeEditable(), "RainGage");
				if (!string.IsNullOrWhiteSpace(gage) && !(gage == "*")) {
					if (sharedGage == null) {
						sharedGage = gage;
					} else if (sharedGage != gage) {
						sharedGage = null;
						break;
					}
				}
			}
		}
		return sharedGage;
	}

	/// <summary>
	/// ShapePickTool decides the result. The viewer and attributes are refreshed afterwards
	/// whatever it returns.
	/// </summary>
	internal string PickOutletName(TatukGIS.NDK.TGIS_LayerVector layer, List<long> uids) {
		ShapePickTool pickTool = new ShapePickTool(layer, uids, "Outlet");
		string result = pickTool.ConfirmSelection();
		this.RefreshViewer();
		this.RefreshAttributesAsync();
		return result;
	}

	/// <summary>
	/// Tries three strategies in order: shapes found in layers 1 to 4, the outlet nodes of shapes
	/// in layer 5, then a distance buffer. The first one that yields a name is written to Outlet.
	/// Returns false and writes nothing when all three fail.
	/// </summary>
	internal bool AssignOutlet(TatukGIS.NDK.TGIS_Shape shape, List<PCSWMM.LyrProp.TField> fields = null) {
		if (fields == null) {
			fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, "Outlet");
		}
		string outlet;
		if (this.FindOutletInLayers(shape, out outlet)) {
			this.SetShapeAttribute(shape, "Outlet", outlet, true, fields, false);
			return true;
		}
		if (this.FindOutletByNode(shape, out outlet)) {
			this.SetShapeAttribute(shape, "Outlet", outlet, true, fields, false);
			return true;
		}
		if (this.FindOutletByBuffer(shape, out outlet)) {
			this.SetShapeAttribute(shape, "Outlet", outlet, true, fields, false);
			return true;
		}
		return false;
	}

	/// <summary>
	/// For each shape in the ObjectTypeNames[5] layer that FindShapesWithProgress returns for this
	/// shape, follows its OutletNode field to the named shape. That shape's centroid, name and
	/// InvertElev are collected, and the lowest InvertElev is tracked for PickNearestOutlet.
	/// </summary>
	private bool FindOutletByNode(TatukGIS.NDK.TGIS_Shape shape, out string outlet) {
		outlet = null;
		TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[5]);
		if (layer == null) {
			return false;
		}
		List<ShapeRecord2> list = new List<ShapeRecord2>();
		double num = double.MaxValue;
		List<long> uids = VectorLayerExtensions.FindShapesWithProgress(layer, shape, null);
		for (int i = 0; i < uids.Count; i++) {
			TatukGIS.NDK.TGIS_Shape candidate = layer.GetShape(uids[i]);
			candidate = candidate.MakeEditable();
			candidate = this.gclass27_0.FindShapeInAnyLayer(AppHelpers.GetShapeFieldString(candidate, "OutletNode"));
			if (candidate != null) {
				candidate = candidate.MakeEditable();
				ShapeRecord2 record = new ShapeRecord2 {
					Point = candidate.Centroid(),
					Label = ShapeExtensions.GetName(candidate),
					MaxX = AppHelpers.ToDoubleOrZero(candidate.GetField("InvertElev"))
				};
				if (record.MaxX < num) {
					num = record.MaxX;
				}
				list.Add(record);
			}
		}
		return this.PickNearestOutlet(list, shape.Centroid(), num, ref outlet);
	}

	/// <summary>
	/// Same collection as FindOutletByNode, but the candidates are taken directly from the layers
	/// at ObjectTypeNames indexes 1 to 4, and each candidate's own InvertElev is used.
	/// </summary>
	private bool FindOutletInLayers(TatukGIS.NDK.TGIS_Shape shape, out string outlet) {
		outlet = null;
		List<ShapeRecord2> list = new List<ShapeRecord2>();
		double num = double.MaxValue;
		for (int i = 1; i <= 4; i++) {
			TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
			if (layer != null) {
				List<long> uids = VectorLayerExtensions.FindShapesWithProgress(layer, shape, null);
				for (int j = 0; j < uids.Count; j++) {
					TatukGIS.NDK.TGIS_Shape candidate = layer.GetShape(uids[j]);
					candidate = candidate.MakeEditable();
					ShapeRecord2 record = new ShapeRecord2 {
						Point = candidate.Centroid(),
						Label = ShapeExtensions.GetName(candidate),
						MaxX = AppHelpers.ToDoubleOrZero(candidate.GetField("InvertElev"))
					};
					if (record.MaxX < num) {
						num = record.MaxX;
					}
					list.Add(record);
				}
			}
		}
		return this.PickNearestOutlet(list, shape.Centroid(), num, ref outlet);
	}

	/// <summary>
	/// Keeps only the records whose MaxX equals lowestValue exactly. One match wins outright. Ties
	/// go to the record whose centroid is nearest the point. Example: inverts 10.2, 9.8 and 9.8 at
	/// distances 40 and 15 select the 9.8 record at 15. lowestValue is reused for the distance
	/// search.
	/// </summary>
	private bool PickNearestOutlet(List<ShapeRecord2> records, TatukGIS.NDK.TGIS_Point point, double lowestValue, ref string outlet) {
		if (records == null || records.Count == 0) {
			return false;
		}
		List<ShapeRecord2> list = new List<ShapeRecord2>();
		for (int i = 0; i < records.Count; i++) {
			if (records[i].MaxX == lowestValue) {
				list.Add(records[i]);
			}
		}
		if (list.Count == 1) {
			outlet = list[0].Label;
			return true;
		}
		if (list.Count > 1) {
			lowestValue = double.MaxValue;
			int nearestIndex = -1;
			for (int j = 0; j < list.Count; j++) {
				double distance = TatukGIS.NDK.TGIS_Utils.GisPoint2Point(point, list[j].Point);
				if (distance < lowestValue) {
					nearestIndex = j;
					lowestValue = distance;
				}
			}
			if (nearestIndex >= 0) {
				outlet = list[nearestIndex].Label;
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Buffers the shape by 25 under SI units or 75 otherwise. Shapes in layers 1 to 4 whose
	/// interior meets the buffer's interior (DE-9IM pattern "T********") become candidates. The
	/// candidate closest to the original shape wins, and the earliest one wins a tie.
	/// </summary>
	private bool FindOutletByBuffer(TatukGIS.NDK.TGIS_Shape shape, out string outlet) {
		outlet = null;
		double num;
		if (this.GetProject().UnitSystem == FieldCatalog.TUnitSystem.SI) {
			num = 25.0;
		} else {
			num = 75.0;
		}
		TatukGIS.NDK.TGIS_Shape buffer = new TatukGIS.NDK.TGIS_Topology().MakeBuffer(shape, num);
		// With no buffer there are no candidates, so the method fails without searching.
		if (buffer == null) {
			return false;
		}
		List<ShapeRecord2> list = new List<ShapeRecord2>();
		for (int i = 1; i <= 4; i++) {
			TatukGIS.NDK.TGIS_LayerVector layer = (TatukGIS.NDK.TGIS_LayerVector)this.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[i]);
			if (layer != null) {
				TatukGIS.NDK.TGIS_Shape candidate = layer.FindFirst(buffer.Extent, "", buffer, "T********", true);
				while (candidate != null) {
					candidate = candidate.MakeEditable();
					ShapeRecord2 item = new ShapeRecord2 {
						Point = candidate.Centroid(),
						Label = ShapeExtensions.GetName(candidate),
						MaxX = candidate.Distance2Shape(shape)
					};
					list.Add(item);
					candidate = layer.FindNext();
				}
			}
		}
		int nearestIndex = -1;
		num = double.MaxValue;
		for (int j = 0; j < list.Count; j++) {
			if (list[j].MaxX < num) {
				nearestIndex = j;
				num = list[j].MaxX;
			}
		}
		if (nearestIndex >= 0) {
			outlet = list[nearestIndex].Label;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Saves the project first and stops if the save fails. The chosen scenario ids come from the
	/// dialog's Tag, which is read before the form is disposed. RunScenario is called only for OK
	/// with a non-empty list.
	/// </summary>
	internal void ShowScenarioDialog(bool eventScenario) {
		List<int> list = null;
		try {
			if (!this.SaveProject()) {
				return;
			}
			DialogResult dialogResult;
			if (eventScenario) {
				using (FormEventScenario formEventScenario = new FormEventScenario(this)) {
					dialogResult = formEventScenario.ShowDialog();
					if (formEventScenario.Tag is List<int>) {
						list = (formEventScenario.Tag as List<int>);
					}
				}
			} else {
				using (FormDesignStormScenario formDesignStormScenario = new FormDesignStormScenario(this)) {
					dialogResult = formDesignStormScenario.ShowDialog();
					if (formDesignStormScenario.Tag is List<int>) {
						list = (formDesignStormScenario.Tag as List<int>);
					}
				}
			}
			if (dialogResult == DialogResult.OK && list != null && list.Count > 0) {
				this.RunScenario(list, true);
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Same flow as ShowScenarioDialog, but scenarios are run while the dialog form is still
	/// undisposed.
	/// </summary>
	internal void ShowSourceTracingDialog() {
		List<int> list = null;
		try {
			if (!this.SaveProject()) {
				return;
			}
			using (FormSourceTracingScenarios formSourceTracingScenarios = new FormSourceTracingScenarios()) {
				DialogResult dialogResult = formSourceTracingScenarios.ShowDialog();
				if (formSourceTracingScenarios.Tag is List<int>) {
					list = (formSourceTracingScenarios.Tag as List<int>);
				}
				if (dialogResult == DialogResult.OK && list != null && list.Count > 0) {
					this.RunScenario(list, true);
				}
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Unlike the scenario dialogs, this one does not save the project before it opens.
	/// </summary>
	internal void ShowPushChangesDialog(Dictionary<string, int> changes, bool pushAll) {
		List<int> list = null;
		try {
			using (FormPushChanges formPushChanges = new FormPushChanges(this, changes, pushAll)) {
				DialogResult dialogResult = formPushChanges.ShowDialog();
				if (formPushChanges.Tag is List<int>) {
					list = (formPushChanges.Tag as List<int>);
				}
				if (dialogResult == DialogResult.OK && list != null && list.Count > 0) {
					this.RunScenario(list, true);
				}
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	/// <summary>
	/// Writes the current project out under filePath. A failure, the copy of the project's files
	/// included, is either appended to errors (when errors is not null) or shown in a dialog, and
	/// the method returns false.
	/// </summary>
	internal bool OpenProjectFile(string filePath, DisaggregationEngine.StormEvent stormEvent, double eventValue, bool copyAll, bool replaceNotes, string notes, StringBuilder errors) {
		bool result;
		try {
			AppHelpers.ShowWaitCursor();
			ProjectFile projectFile = new ProjectFile(filePath, false);
			try {
				this.gclass1_0.CopyProjectFiles(projectFile, copyAll);
			} catch (Exception ex) {
				// The message is written to the console and the exception rethrown, so the outer
				// handler reports it.
				Console.Write(ex.Message);
				throw;
			}
			TBaseProject tbaseProject = this.GetActiveProject();
			// The storm event's date range is applied only under SWMM.
			if (stormEvent != null && this.IsSwmmEngine()) {
				this.GetProject().ApplyDateRange(stormEvent, eventValue);
			}
			// Stays -1 when no context entry points at the ARM file, and then no path is restored
			// after the save.
			int num = -1;
			string savedNotes = null;
			try {
				// The supplied notes replace the title only while the input file is written. The
				// finally block puts the saved text back even when writing fails.
				if (replaceNotes) {
					if (tbaseProject.NotesObj != null) {
						savedNotes = tbaseProject.NotesObj.BuildText(true);
					}
					tbaseProject.SetTitle(notes);
				}
				ArmInterfaceExporter.RemoveInflowReferences(this.GetProject(), this.gclass1_0);
				// The matching context entry is repointed at the new file's ARM path for the
				// write. It is set back once the new project has been saved.
				for (int i = 0; i < this.GetContext().list_0.Count; i++) {
					if (AppHelpers.EqualsIgnoreCaseTrimmed(this.GetContext().list_0[i].FilePath, this.gclass1_0.ArmFilePath)) {
						this.GetContext().list_0[i].FilePath = projectFile.ArmFilePath;
						num = i;
						break;
					}
				}
				ProjectTextExporter exporter = tbaseProject.CreateInputWriter(this.gclass1_0.swmmVersion);
				exporter.title = Path.GetFileNameWithoutExtension(projectFile.InputFilePath) + " - ";
				exporter.ShouldSkipLine(projectFile.InputFilePath);
			} finally {
				if (replaceNotes && savedNotes != null) {
					tbaseProject.SetTitle(savedNotes);
					savedNotes = null;
				}
			}
			// The new ProjectFile takes the current project's settings and is saved with auto-save
			// enabled. The live project keeps its own paths.
			projectFile.CopyFrom(this.gclass1_0);
			projectFile.autoSaveEnabled = true;
			projectFile.SaveProject(true, null, true);
			if (num >= 0) {
				this.GetContext().list_0[num].FilePath = this.gclass1_0.ArmFilePath;
			}
			AppHelpers.ResetCursor();
			result = true;
		} catch (Exception ex2) {
			if (errors != null) {
				errors.AppendLine(string.Format(Localizer2.GetLocalizedString("8430"), Localizer2.GetLocalizedString("5603").ToLower()) + ": " + filePath + "\r\n" + AppHelpers.GetExceptionDetails(ex2));
			} else {
				AppHelpers.ShowErrorDialog(ex2, null);
			}
			result = false;
		} finally {
			// The cursor is reset on every path, including failures.
			AppHelpers.ResetCursor();
		}
		return result;
	}

	/// <summary>
	/// A missing or empty folder shows an error and returns false. An existing folder that
	/// IsLeafProjectFolder flags needs the user's OK. Any other existing folder passes.
	/// </summary>
	internal static bool ValidateProjectFolder(string folder) {
		if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder)) {
			if (AppHelpers.IsLeafProjectFolder(new DirectoryInfo(folder))) {
				FormMessage formMessage = new FormMessage(string.Format(Localizer2.GetLocalizedString("603"), Path.GetFileName(folder)), null, MessageButtons.OKCancel, MessageBoxIcon.Question);
				formMessage.SetYesText(Localizer2.GetLocalizedString("604"));
				formMessage.ShowDialog();
				PCSWMM.Utility.DlgResult dlgResult = FormMessage.LastResult;
				formMessage.Dispose();
				if (dlgResult != PCSWMM.Utility.DlgResult.OK) {
					return false;
				}
			}
			return true;
		}
		FormMessage.ShowTextWithIcon(string.Format(Localizer2.GetLocalizedString("602"), folder), MessageBoxIcon.Hand);
		return false;
	}

	private void SaveProjectAs2() {
		using (SaveFileDialog saveFileDialog = new SaveFileDialog()) {
			try {
				saveFileDialog.Filter = Localizer2.GetLocalizedString("605");
				saveFileDialog.Title = Localizer2.GetLocalizedString("606");
				saveFileDialog.InitialDirectory = this.gclass1_0.BaseDirectory;
				saveFileDialog.FileName = this.gclass1_0.ProjectName;
				if (saveFileDialog.ShowDialog() == DialogResult.Cancel) {
					return;
				}
				string fileName = saveFileDialog.FileName;
				// Choosing the project's own INI path (case-insensitive, trimmed) just saves in
				// place.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(fileName, this.gclass1_0.IniFilePath)) {
					this.SaveProject();
					return;
				}
				// The temporary file is removed before the project path changes, and the project
				// is saved under the new path afterwards.
				this.gclass1_0.DeleteTempTspFile();
				this.gclass1_0.SetProjectPath(fileName);
				this.gclass1_0.SaveProject(true, null, true);
				this.BackstageView.AddRecentFile(fileName, null);
				this.gclass1_0.RefreshPending = false;
				this.UpdateTitle(fileName);
			} catch (Exception ex) {
				AppHelpers.ShowErrorDialog(ex, null);
			}
		}
	}

	/// <summary>
	/// True when the project keeps temp files, when the radar manager has a shape file, or when a
	/// project exists under SWMM or EPANET.
	/// </summary>
	internal bool HasOpenProject() {
		return (this.gclass1_0 != null && this.gclass1_0.KeepTempFiles) || (this.radarDataManager != null && this.radarDataManager.HasShapeFile()) || ((this.IsSwmmEngine() || this.IsEpanetEngine()) && this.gclass1_0 != null);
	}

	internal bool SaveProject2() {
		if (!this.HasOpenProject()) {
			FormMessage.ShowTextWithIcon(KeyStore.FirstKey, MessageBoxIcon.Hand);
			return false;
		}
		// A grid edit that cannot be committed stops the save before anything is written.
		if (!this.GIStable.TryCommitGridEdit()) {
			return false;
		}
		// While either realtime run check holds, help is shown and the save returns false.
		if (!this.GetRealtimeRunManager().method_0() && !this.GetRealtimeRunManager().method_1()) {
			// Projects that keep temp files go through Save As, and this branch returns true
			// whatever the dialog outcome.
			if (this.gclass1_0 != null && this.gclass1_0.KeepTempFiles) {
				this.SaveProjectAs2();
				return true;
			}
			if (this.gclass1_0 != null && (this.IsSwmmEngine() || this.IsEpanetEngine())) {
				string path;
				if (!this.PromptSaveProjectPath(out path)) {
					return false;
				}
				return this.SwitchToProjectFile(path);
			} else if (this.radarDataManager != null && this.radarDataManager.HasShapeFile()) {
				return this.SaveProjectToNewFile();
			}
		} else {
			this.GetRealtimeRunManager().ShowHelp();
		}
		return false;
	}

	/// <summary>
	/// Moves the live project to a new input file: its files are copied, paths updated, the input
	/// file and project written, linked files copied, and panels and scenarios reloaded. The
	/// auto-save timer is stopped for the switch, and the finally block restarts it on every path.
	/// </summary>
	internal bool SwitchToProjectFile(string filePath) {
		bool result;
		try {
			if (this.IsAutoSaveBlocked()) {
				result = false;
			} else {
				this.StopAutoSaveTimer();
				// The current input path (case-insensitive, trimmed) only triggers a normal save.
				if (AppHelpers.EqualsIgnoreCaseTrimmed(filePath, this.gclass1_0.InputFilePath)) {
					this.SaveProject();
					result = true;
				} else {
					ProjectFile projectFile = new ProjectFile(filePath, false);
					this.gclass1_0.CopyProjectFiles(projectFile, true);
					this.gclass1_0.AddScenarioIfMissing(projectFile.InputFilePath);
					this.gclass1_0.RefreshLinkedScenarios();
					if (this.IsSwmmEngine()) {
						// Under SWMM the context entry for the old ARM file is repointed at the
						// new one. Unlike in OpenProjectFile, it is not set back.
						ArmInterfaceExporter.RemoveInflowReferences(this.GetProject(), this.gclass1_0);
						for (int i = 0; i < this.GetContext().list_0.Count; i++) {
							if (AppHelpers.EqualsIgnoreCaseTrimmed(this.GetContext().list_0[i].FilePath, this.gclass1_0.ArmFilePath)) {
								this.GetContext().list_0[i].FilePath = projectFile.ArmFilePath;
								break;
							}
						}
					}
					int num;
					if (this.GetContext().method_9(this.gclass1_0.ExtraLayerPath, out num)) {
						this.GetContext().list_0.RemoveAt(num);
					}
					// Paths are updated before the writer runs, so the input file and project file
					// are written at the new location.
					this.gclass1_0.UpdatePaths(projectFile.InputFilePath);
					this.gclass1_0.CopyModelToTemp();
					this.ForceSave = false;
					ProjectTextExporter exporter = this.GetActiveProject().CreateInputWriter(this.gclass1_0.swmmVersion);
					exporter.title = Path.GetFileNameWithoutExtension(this.gclass1_0.InputFilePath) + " - ";
					exporter.ShouldSkipLine(this.gclass1_0.InputFilePath);
					this.GetActiveProject().FilePath = projectFile.InputFilePath;
					this.gclass1_0.PackagePath = null;
					this.gclass1_0.SaveProject(true, null, true);
					// The notes file is saved only when the documentation has unsaved changes. The
					// flag is cleared either way.
					if (this.Documentation.hasUnsavedChanges) {
						PoiLayerManager.SavePoiFile(this.GetNotes(), false, null, null, null);
					}
					this.Documentation.hasUnsavedChanges = false;
					// Called with the live project after UpdatePaths, so the copied files become
					// the layers' new sources.
					this.CopyLinkedFiles(this.gclass1_0);
					this.HydraulicPanel.ResetSession(false);
					this.Graph.ClearAll(false);
					// The context list is emptied after use, and the project is then refreshed and
					// its scenarios reloaded.
					this.GetContext().list_0.Clear();
					this.gclass1_0.SaveAndRefresh();
					this.gclass1_0.LoadScenarios(true);
					this.gclass1_0.RegisterOutputFiles();
					this.gclass1_0.RefreshPending = false;
					this.InitializeProjectState();
					result = true;
				}
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
			result = false;
		} finally {
			this.RestartAutoSaveTimer();
		}
		return result;
	}

	/// <summary>
	/// Copies each layer's linked data file into projectFile's folder. The new name is the layer's
	/// output name plus the source file's extension. Files that already sit at the target path, and
	/// the ARM file itself, are not copied. Existing targets are overwritten. A file that cannot be
	/// copied is skipped and its file type stays on the original file; every layer is reassigned.
	/// </summary>
	private void CopyLinkedFiles(ProjectFile projectFile) {
		// Collects every layer found by name, whether or not its file gets copied, so that each
		// one gets AssignPath at the end.
		List<PcswmmVectorLayer> list = new List<PcswmmVectorLayer>();
		try {
			string directoryName = projectFile.BaseDirectory;
			foreach (string text in projectFile.GetLayerNames(false)) {
				PcswmmVectorLayer layer = VectorLayerExtensions.FindLayerByName(this.tgis_ViewerWnd_0, text) as PcswmmVectorLayer;
				if (layer != null) {
					list.Add(layer);
					PCSWMM.FileType fileType;
					if (this.TryGetFileType(layer, out fileType) && !AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, projectFile.ArmFilePath)) {
						// Example: an output path whose file name is "Junctions" and a source
						// "data.csv" give "Junctions.csv" in the project's base directory.
						string text2 = Path.Combine(directoryName, Path.GetFileName(projectFile.GetOutputPath(text)) + Path.GetExtension(fileType.FilePath));
						if (!AppHelpers.EqualsIgnoreCaseTrimmed(fileType.FilePath, text2)) {
							try {
								File.Copy(fileType.FilePath, text2, true);
							} catch {
								// A failed copy skips to the next layer, and its file type keeps
								// pointing at the original file.
								continue;
							}
							// File types are repointed and reloaded only when projectFile is the
							// live project object; this is a reference comparison.
							if (projectFile == this.gclass1_0) {
								fileType.FilePath = text2;
								fileType.Fns.Clear();
								fileType.LoadContents(false);
								this.Graph.GetTreeNodeForFile(fileType);
							}
						}
					}
				}
			}
			// AssignPath runs for every collected layer, including those that were not copied.
			foreach (PcswmmVectorLayer copiedLayer in list) {
				copiedLayer.AssignPath();
			}
		} catch {
		}
	}
}
