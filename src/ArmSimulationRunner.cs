/*
 * Drives one runoff run for a project file away from the main window. The constructor builds the
 * ProjectFile. Run then creates an off-screen viewer, loads the project data, adds a subcatchment
 * layer to that viewer, asks the exporter to prepare and export, and finally disposes the viewer.
 * Status is reset to 0 and stays there on success or when loading stops the run; it becomes
 * FailedStatus or -111 on failure. Refresh and the layer accessors need the viewer, which exists
 * only while Run is executing.
 */
using System;
using System.Collections.Generic;
using TatukGIS.NDK;
using PCSWMM;
using LyrProp = PCSWMM.LyrProp;

internal class ArmSimulationRunner : ILayerPainter {
	/// <summary>
	/// Status set when preparation fails without completing, or when an exception escapes Run.
	/// </summary>
	public const int FailedStatus = -999;

	private bool enabled;
	private double opacity;
	private double scale;
	private int status;
	private ArmInterfaceExporter exporter;
	private ProjectFile projectFile;
	private TatukGIS.NDK.WinForms.TGIS_ViewerBmp viewer;

	public bool IsEnabled() {
		return this.enabled;
	}

	public void SetEnabled(bool value) {
		this.enabled = value;
	}

	public double GetOpacity() {
		return this.opacity;
	}

	public void SetOpacity(double value) {
		this.opacity = value;
	}

	public double GetScale() {
		return this.scale;
	}

	public void SetScale(double value) {
		this.scale = value;
	}

	internal int GetStatus() {
		return this.status;
	}

	private void SetStatus(int value) {
		this.status = value;
	}

	internal ArmInterfaceExporter GetContext() {
		return this.exporter;
	}

	internal TatukGIS.NDK.WinForms.TGIS_ViewerBmp GetViewer() {
		return this.viewer;
	}

	private void SetViewer(TatukGIS.NDK.WinForms.TGIS_ViewerBmp value) {
		this.viewer = value;
	}

	/// <summary>
	/// MainForm is cleared while the ProjectFile is built and restored in finally, even if
	/// construction throws.
	/// </summary>
	internal ArmSimulationRunner(string fileName) {
		FormMain mainForm = AppContext.MainForm;
		try {
			AppContext.MainForm = null;
			this.projectFile = new ProjectFile(fileName, false);
		} finally {
			AppContext.MainForm = mainForm;
		}
	}

	/// <summary>
	/// Returns false only when preparation fails or an exception is thrown. A project that fails to
	/// load or is not enabled still returns true with status 0. On success it exports, saves a temp
	/// copy only if the project changed, then syncs the layer with the interface settings.
	/// </summary>
	internal bool Run() {
		bool result;
		try {
			this.SetStatus(0);
			if (!this.LoadProject()) {
				result = true;
			} else {
				SubcatchmentLayer subcatchmentLayer = this.AddSubcatchmentLayer();
				bool prepared;
				// When preparation fails, prepared picks the status: if not prepared, the exporter
				// is finished and FailedStatus is set; if prepared, -111 is set.
				if (!this.exporter.TryPrepareRun(out prepared)) {
					if (!prepared) {
						this.exporter.Finish();
						this.SetStatus(FailedStatus);
					} else {
						this.SetStatus(-111);
					}
					result = false;
				} else {
					this.exporter.Export();
					if (this.exporter.Project().HasChanged) {
						FormMain.SaveToTempFile(this.exporter.InterfaceSettings(), this.exporter.Project());
					}
					this.exporter.InterfaceSettings().SyncLayer(subcatchmentLayer);
					result = true;
				}
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
			this.SetStatus(FailedStatus);
			result = false;
		} finally {
			// The viewer is disposed on every exit path, so the layer accessors find no viewer
			// after Run returns.
			if (this.GetViewer() != null) {
				this.GetViewer().Close();
				this.GetViewer().Dispose();
				this.SetViewer(null);
			}
		}
		return result;
	}

	/// <summary>
	/// Creates the viewer first because AddSubcatchmentLayer uses it. The main form's project is
	/// reused when its input path matches ignoring case and surrounding spaces; otherwise a fresh
	/// one is built. The exporter must exist before LoadProjectData, which receives this runner.
	/// Returns the enabled flag after loading, or false on a load failure or exception.
	/// </summary>
	private bool LoadProject() {
		bool result;
		try {
			this.SetViewer(new TatukGIS.NDK.WinForms.TGIS_ViewerBmp());
			TProject project;
			if (AppHelpers.EqualsIgnoreCaseTrimmed(this.projectFile.InputFilePath, AppContext.MainForm.CurrentProjectFile.InputFilePath)) {
				project = AppContext.MainForm.GetProject();
			} else {
				project = this.projectFile.BuildProject();
			}
			this.exporter = new ArmInterfaceExporter(this, project, this.projectFile);
			if (!this.projectFile.LoadProjectData(this, project)) {
				result = false;
			} else {
				result = this.IsEnabled();
			}
		} catch (Exception ex) {
			AppHelpers.ShowErrorDialog(ex, null);
			result = false;
		}
		return result;
	}

	private SubcatchmentLayer AddSubcatchmentLayer() {
		// Layer fields are ordered as selected fields, then field definitions, then total
		// definitions.
		List<FieldCatalog.FieldDefinition> list = RunoffOptions.GetSelectedFields();
		list.AddRange(RunoffOptions.FieldDefinitions());
		list.AddRange(RunoffOptions.TotalDefinitions());
		SubcatchmentLayer result = new SubcatchmentLayer(list.ToArray(), this.projectFile);
		// The layer takes the viewer's coordinate system before being added to it.
		result.CS = this.GetViewer().CS;
		this.GetViewer().Add(result);
		return result;
	}

	public void SaveSubcatchmentFile() {
	}

	public void OpenSubcatchmentFile() {
	}

	public TatukGIS.NDK.TGIS_LayerVector GetSubcatchmentLayer() {
		return (TatukGIS.NDK.TGIS_LayerVector)this.GetViewer().Get("ARM Subcatchments");
	}

	public bool TryGetLayer(out TatukGIS.NDK.TGIS_LayerVector layer) {
		return RunoffSettings.TryGetLayer(this, this.GetViewer(), out layer);
	}

	public void Refresh() {
		// Guarded because the viewer is null outside Run.
		if (this.GetViewer() != null) {
			TatukGIS.NDK.TGIS_LayerVector layer = this.GetSubcatchmentLayer();
			RunoffSettings.SetDefaultFieldValues(layer);
			this.exporter.InterfaceSettings().SyncLayer(layer);
		}
	}

	public void ApplyShapeValue(TatukGIS.NDK.TGIS_Shape shape, FieldCatalog.FieldDefinition field, object value) {
		string fieldName = field.GetFieldName();
		List<LyrProp.TField> fields = LayerFieldConfig.GetFieldsByAttribute(shape.Layer, fieldName);
		ShapeExtensions.SetFieldValue(shape, fieldName, value, fields, false);
	}
}
