/*
 * Edits the project's land uses: a list on the left holds them, and one property grid, moved
 * between General, Buildup and Washoff tabs, shows the selected one's values. The grid is bound to
 * a CustomProperty whose GetValue and SetValue events read and write the TLanduse kept in the tab
 * control's Tag. The data array is chosen by editMode and by each row's index. Row definitions and
 * help texts are built lazily into static caches. Edits go into the TLanduse objects held by the
 * list items and into two maps of original and current IDs; OK validates IDs, confirms removals,
 * syncs layer fields and saves the list to the project.
 */
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM
{
	public class FormLanduse : HelpAwareForm
	{
		/// <summary>
		/// Matches the literal base name that AddLanduse passes to MakeUniqueId.
		/// </summary>
		internal const string DefaultLanduseId = "Landuse";

		/// <summary>
		/// The three mode constants name the editMode values 0, 1 and 2 that the methods below test
		/// as literals.
		/// </summary>
		private const int GeneralMode = 0;

		private const int BuildupMode = 1;

		private const int WashoffMode = 2;

		/// <summary>
		/// Equals the Data index that LoadGeneralProperties assigns to the button-style row.
		/// </summary>
		internal const int ButtonDataIndex = 3;

		internal const int LabelOffset = 7;

		/// <summary>
		/// Static caches of row definitions and help texts; each stays null until its getter first
		/// builds it, and ResetCaches returns all of them to null.
		/// </summary>
		private static FieldCatalog.FieldDefinition[] generalFields;

		private static FieldCatalog.FieldDefinition[] buildupFields;

		private static FieldCatalog.FieldDefinition[] externalBuildupFields;

		/// <summary>
		/// Choices for the buildup function row; the last entry, ExternalCode, switches the buildup
		/// rows to the external set.
		/// </summary>
		internal static readonly string[] BuildupFunctionNames;

		internal const string ExternalCode = "EXT";

		/// <summary>
		/// Choices offered for rows captioned with localized name 4047, which both buildup row sets
		/// contain.
		/// </summary>
		internal static readonly string[] CurbTypeNames;

		/// <summary>
		/// Indexes into the choice arrays: 0 is NONE in both function lists, and 4 is EXT in
		/// BuildupFunctionNames.
		/// </summary>
		internal const int ZeroItemIndex = 0;

		internal const int OneItemIndex = 1;

		internal const int TwoItemIndex = 2;

		internal const int SecondTwoItemIndex = 2;

		internal const int ThreeItemIndex = 3;

		internal const int SecondThreeItemIndex = 3;

		internal const int FourItemIndex = 4;

		private static FieldCatalog.FieldDefinition[] washoffFields;

		/// <summary>
		/// Choices for the function row whenever editMode is not 1.
		/// </summary>
		internal static readonly string[] WashoffFunctionNames;

		internal const int WashoffNoneIndex = 0;

		internal const int WashoffFirstIndex = 1;

		internal const int WashoffSecondIndex = 2;

		internal const int WashoffThirdIndex = 3;

		internal const int WashoffFourthIndex = 4;

		private static string[] generalDescriptions;

		private static string[] buildupDescriptions;

		private static string[] externalBuildupDescriptions;

		private static string[] washoffDescriptions;

		/// <summary>
		/// Row container bound to the grid; its rows are rebuilt by LoadGeneralProperties and
		/// LoadPollutantProperties, and its value events go through OnGetValue and OnSetValue.
		/// </summary>
		private CustomProperty customProperty;

		/// <summary>
		/// 0 general, 1 buildup, 2 washoff; set when rows are loaded and read by both value
		/// handlers to pick the target array.
		/// </summary>
		private int editMode;

		/// <summary>
		/// ID of the selected land use as currently shown; invalid ID edits are reverted to it, and
		/// the rename path uses it as the old key.
		/// </summary>
		private string currentId;

		/// <summary>
		/// Key of the land use to preselect when the list loads in FormLanduse_Shown; SelectLanduse
		/// overwrites it with each selection.
		/// </summary>
		internal string SelectedLanduseKey;

		/// <summary>
		/// IDs from project list 22, captured on load and offered as choices for rows captioned by
		/// localized name 299.
		/// </summary>
		private string[] timeSeriesIds;

		private FormMain formMain;

		/// <summary>
		/// Set by any accepted edit, add or delete; while false, OK skips validation and saving and
		/// only closes.
		/// </summary>
		private bool isModified;

		/// <summary>
		/// Reverse of originalIdsByCurrent; both maps are filled by LoadAquiferList and are changed
		/// together on add, rename and delete.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> idsByOriginal;

		/// <summary>
		/// Keyed by current ID with the original ID as value, as SyncLayerFields shows by renaming
		/// from value to key; a newly added land use maps its ID to itself.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, string> originalIdsByCurrent;

		private IContainer components;

		private NButton btnOK;

		private NButton btnCancel;

		private ExtendedPropertyGrid grid;

		private Control4 tabControl;

		private NTabPage ntpGeneral;

		private NTabPage ntpBuildup;

		private NTabPage ntpWashoff;

		private Label lblPollut;

		private ComboBoxWithDefaultText cmbPollut;

		private ThemedListBox lstLanduse;

		private NButton btnDel;

		private NButton btnAdd;

		private Label lblList;

		private Label lblProperty;

		/// <summary>
		/// Fills the fixed choice arrays and leaves every lazy cache empty.
		/// </summary>
		static FormLanduse()
		{
			FormLanduse.BuildupFunctionNames = new string[]
			{
				"NONE",
				"POW",
				"EXP",
				"SAT",
				FormLanduse.ExternalCode
			};
			FormLanduse.CurbTypeNames = new string[]
			{
				"AREA",
				"CURB"
			};
			FormLanduse.WashoffFunctionNames = new string[]
			{
				"NONE",
				"EXP",
				"RC",
				"EMC"
			};
			FormLanduse.ResetCaches();
		}

		/// <summary>
		/// Drops all cached rows and help texts, so the next getter call rebuilds them and reads
		/// the localized strings again.
		/// </summary>
		public static void ResetCaches()
		{
			FormLanduse.generalFields = null;
			FormLanduse.buildupFields = null;
			FormLanduse.externalBuildupFields = null;
			FormLanduse.washoffFields = null;
			FormLanduse.generalDescriptions = null;
			FormLanduse.buildupDescriptions = null;
			FormLanduse.externalBuildupDescriptions = null;
			FormLanduse.washoffDescriptions = null;
		}

		/// <summary>
		/// Returns six General rows: ID edit, a button row, a heading that only renames the
		/// category, and three float rows. The order matters, because LoadGeneralProperties maps
		/// index i to Data[i - 3].
		/// </summary>
		internal static FieldCatalog.FieldDefinition[] GetGeneralFields()
		{
			FieldCatalog.FieldDefinition[] result;
			if ((result = FormLanduse.generalFields) == null)
			{
				result = (FormLanduse.generalFields = new FieldCatalog.FieldDefinition[]
				{
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4038"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.String),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("1811"), FieldCatalog.TEditStyle.esButton, TGIS_FieldType.String),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4039"), FieldCatalog.TEditStyle.esHeading, TGIS_FieldType.String),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4040"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4041"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedString("4042"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
				});
			}
			return result;
		}

		/// <summary>
		/// Five buildup rows; row 0 is the function choice, whose stored value decides whether
		/// these or the external rows are shown. The length must match the external and washoff
		/// sets, since LoadPollutantProperties loops over one and indexes the others.
		/// </summary>
		internal static FieldCatalog.FieldDefinition[] GetBuildupFields()
		{
			FieldCatalog.FieldDefinition[] result;
			if ((result = FormLanduse.buildupFields) == null)
			{
				result = (FormLanduse.buildupFields = new FieldCatalog.FieldDefinition[]
				{
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4043"), FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4044"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4045"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4046"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4047"), FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
				});
			}
			return result;
		}

		/// <summary>
		/// Same shape as the buildup set, but rows 2 and 3 become a float row and a time series
		/// choice row (caption 299) for the external function.
		/// </summary>
		internal static FieldCatalog.FieldDefinition[] GetExternalBuildupFields()
		{
			FieldCatalog.FieldDefinition[] result;
			if ((result = FormLanduse.externalBuildupFields) == null)
			{
				result = (FormLanduse.externalBuildupFields = new FieldCatalog.FieldDefinition[]
				{
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4043"), FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4044"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4048"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("299"), FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4047"), FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String)
				});
			}
			return result;
		}

		/// <summary>
		/// Washoff rows indexed in parallel with WashoffData; row 0 takes the washoff function
		/// names.
		/// </summary>
		internal static FieldCatalog.FieldDefinition[] GetWashoffFields()
		{
			FieldCatalog.FieldDefinition[] result;
			if ((result = FormLanduse.washoffFields) == null)
			{
				result = (FormLanduse.washoffFields = new FieldCatalog.FieldDefinition[]
				{
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4043"), FieldCatalog.TEditStyle.esComboList, TGIS_FieldType.String),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3028"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("3042"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4049"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float),
					new FieldCatalog.FieldDefinition(Localizer2.GetLocalizedName("4050"), FieldCatalog.TEditStyle.esEdit, TGIS_FieldType.Float)
				});
			}
			return result;
		}

		/// <summary>
		/// Help texts parallel to GetGeneralFields; the empty entry sits at the heading's index,
		/// which never becomes a row.
		/// </summary>
		private static string[] GetGeneralDescriptions()
		{
			string[] result;
			if ((result = FormLanduse.generalDescriptions) == null)
			{
				result = (FormLanduse.generalDescriptions = new string[]
				{
					Localizer2.GetLocalizedString("4051"),
					Localizer2.GetLocalizedString("4052"),
					"",
					Localizer2.GetLocalizedString("4053"),
					Localizer2.GetLocalizedString("4054"),
					Localizer2.GetLocalizedString("4055")
				});
			}
			return result;
		}

		private static string[] GetBuildupDescriptions()
		{
			string[] result;
			if ((result = FormLanduse.buildupDescriptions) == null)
			{
				result = (FormLanduse.buildupDescriptions = new string[]
				{
					Localizer2.GetLocalizedString("4056"),
					Localizer2.GetLocalizedString("4057"),
					Localizer2.GetLocalizedString("4058"),
					Localizer2.GetLocalizedString("4059"),
					Localizer2.GetLocalizedString("4060")
				});
			}
			return result;
		}

		/// <summary>
		/// Parallel to the external buildup rows; entries 2 and 3 differ from the buildup texts to
		/// match the replaced rows.
		/// </summary>
		private static string[] GetExternalBuildupDescriptions()
		{
			string[] result;
			if ((result = FormLanduse.externalBuildupDescriptions) == null)
			{
				result = (FormLanduse.externalBuildupDescriptions = new string[]
				{
					Localizer2.GetLocalizedString("4056"),
					Localizer2.GetLocalizedString("4057"),
					Localizer2.GetLocalizedString("4061"),
					Localizer2.GetLocalizedString("4062"),
					Localizer2.GetLocalizedString("4060")
				});
			}
			return result;
		}

		private static string[] GetWashoffDescriptions()
		{
			string[] result;
			if ((result = FormLanduse.washoffDescriptions) == null)
			{
				result = (FormLanduse.washoffDescriptions = new string[]
				{
					Localizer2.GetLocalizedString("4063"),
					Localizer2.GetLocalizedString("4064"),
					Localizer2.GetLocalizedString("4065"),
					Localizer2.GetLocalizedString("4066"),
					Localizer2.GetLocalizedString("4067")
				});
			}
			return result;
		}

		/// <summary>
		/// Localizes captions, hooks the value events to the shared CustomProperty and binds it to
		/// the grid. Owner is set here and cleared again in FormLanduse_FormClosing.
		/// </summary>
		public FormLanduse(FormMain mainForm)
		{
			this.HelpTopic = 141;
			this.InitializeComponent();
			this.btnOK.Text = Localizer2.GetLocalizedString("4");
			this.btnCancel.Text = Localizer2.GetLocalizedString("3");
			this.ntpBuildup.Text = Localizer2.GetLocalizedString("4068");
			this.lblPollut.Text = Localizer2.GetLocalizedString("4069");
			this.ntpWashoff.Text = Localizer2.GetLocalizedString("1086");
			this.ntpGeneral.Text = Localizer2.GetLocalizedString("998");
			this.btnDel.Text = Localizer2.GetLocalizedString("3712");
			this.btnAdd.Text = Localizer2.GetLocalizedString("1162");
			this.lblList.Text = Localizer2.GetLocalizedString("290") + AppConstants.ColonSeparator();
			this.lblProperty.Text = Localizer2.GetLocalizedString("2716") + AppConstants.ColonSeparator();
			base.Text = Localizer2.GetLocalizedString("4033");
			base.Owner = mainForm;
			this.formMain = mainForm;
			FormMain.ApplyButtonTheme(this);
			this.customProperty = new CustomProperty();
			this.customProperty.GetValue += this.OnGetValue;
			this.customProperty.SetValue += this.OnSetValue;
			this.grid.SelectedObject = this.customProperty;
			AppHelpers.SetButtonTooltip(this.btnAdd, Localizer2.GetLocalizedString("4071"));
			AppHelpers.SetButtonTooltip(this.btnDel, Localizer2.GetLocalizedString("4072"));
			AppHelpers.SetButtonTooltip(this.btnOK, Localizer2.GetLocalizedString("3717"));
			AppHelpers.SetButtonTooltip(this.btnCancel, Localizer2.GetLocalizedString("3718"));
			this.Shown += new System.EventHandler(this.FormLanduse_Shown);
			// Sizes the client area to end 12 pixels past the Cancel button on the right and at
			// the bottom.
			base.ClientSize = new System.Drawing.Size(this.btnCancel.Bounds.Right + 12, this.btnCancel.Bounds.Bottom + 12);
		}

		/// <summary>
		/// Captures time series IDs, restores the tab order and fills the pollutant combo; the land
		/// use list itself is filled later in FormLanduse_Shown.
		/// </summary>
		private void FormLanduse_Load(object sender, System.EventArgs e)
		{
			System.Collections.Generic.List<string> ids = new System.Collections.Generic.List<string>();
			foreach (PCSWMM.TObject current in this.formMain.GetProject().Lists[22].Values)
			{
				ids.Add(current.ID);
			}
			this.timeSeriesIds = ids.ToArray();
			this.BackColor = NUIManager.Palette.Control;
			this.grid.BackColor = NUIManager.Palette.Control;
			// Clearing and re-adding puts the tabs in General, Buildup, Washoff order, although
			// the designer adds them as Washoff, Buildup, General.
			this.tabControl.TabPages.Clear();
			this.tabControl.TabPages.Add(this.ntpGeneral);
			this.tabControl.TabPages.Add(this.ntpBuildup);
			this.tabControl.TabPages.Add(this.ntpWashoff);
			// With no pollutants, the label shows a message in place of the combo, and the hidden
			// combo gets no items.
			if (this.formMain.GetProject().Lists[26].Count == 0)
			{
				this.lblPollut.Text = Localizer2.GetLocalizedString("4073");
				this.cmbPollut.Visible = false;
			}
			this.cmbPollut.Items.Clear();
			foreach (string current2 in this.formMain.GetProject().Lists[26].Keys)
			{
				this.cmbPollut.Items.Add(current2);
			}
			NUIManager.ApplyPalette(this);
			this.ActiveControl = this.grid;
			AppHelpers.SetDocCommentLines(this.grid, 5);
			this.lstLanduse.IntegralHeight = false;
			// Turning off IntegralHeight lets the list take exactly the tab control's height
			// instead of a whole number of rows.
			this.lstLanduse.Height = this.tabControl.Height;
		}

		/// <summary>
		/// Loads the list after the form is shown, then runs the mouse-up handler so the
		/// preselected item's properties appear. Any failure is shown in an error dialog and leaves
		/// the form open.
		/// </summary>
		private void FormLanduse_Shown(object sender, System.EventArgs e)
		{
			try
			{
				this.Refresh();
				// Fills the list from project list 27, preselects SelectedLanduseKey and creates
				// both ID maps; every later handler that touches the maps depends on this having
				// run.
				FormAquifer.LoadAquiferList(this.lstLanduse, 27, this.SelectedLanduseKey, out this.idsByOriginal, out this.originalIdsByCurrent);
				this.lstLanduse_MouseUp(this.lstLanduse, null);
				this.ActiveControl = this.lstLanduse;
			}
			catch (System.Exception value)
			{
				AppHelpers.ShowErrorDialog(value, null);
			}
		}

		private void FormLanduse_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
		{
			base.Owner = null;
		}

		/// <summary>
		/// Makes a land use current: records its ID, picks the first pollutant and stores the
		/// object in tabControl.Tag, where the value handlers and tab handlers look it up.
		/// </summary>
		private void SelectLanduse(TLanduse landuse)
		{
			this.currentId = landuse.ID;
			this.SelectedLanduseKey = landuse.ID;
			// The first pollutant is selected when any exist. The combo's change handler reloads
			// the properties anyway.
			if (this.cmbPollut.Items.Count > 0)
			{
				this.cmbPollut.SelectedIndex = 0;
			}
			this.tabControl.Tag = landuse;
			this.LoadProperties(landuse);
			// Rebinding refreshes the grid with the rows just loaded.
			this.grid.SelectedObject = this.customProperty;
		}

		/// <summary>
		/// Writes an edited grid value into the current land use. In general mode, row -1 is the
		/// ID, which is checked before anything is written, and rows 0 and up go to Data. In
		/// buildup or washoff mode, the row index picks the slot in BuildupData or WashoffData of
		/// the pollutant named in the combo.
		/// </summary>
		private void OnSetValue(object sender, PropertyEventArgs e)
		{
			string value = e.GetChangedValue().ToString();
			if (value != null)
			{
				value = value.Trim();
			}
			// An empty ID, or one containing separator characters, is refused: the row is put back
			// to currentId, a message appears and the list selection is restored, with isModified
			// left unchanged.
			if (this.editMode == 0 && e.GetPropertyItem().GetRowIndex() == -1)
			{
				if (string.IsNullOrEmpty(value))
				{
					e.SetChangedValue(this.currentId);
					this.grid.Refresh();
					FormMessage.ShowTextWithCaptionAndIcon(Localizer2.GetLocalizedString("4035"), base.Text, MessageBoxIcon.Hand);
					FormAquifer.SelectListItem(this.lstLanduse, this.currentId);
					return;
				}
				if (AppHelpers.ContainsSeparatorChars(value))
				{
					e.SetChangedValue(this.currentId);
					this.grid.Refresh();
					AppHelpers.ShowFailureMessage();
					FormAquifer.SelectListItem(this.lstLanduse, this.currentId);
					return;
				}
			}
			TLanduse tLanduse = (TLanduse)this.tabControl.Tag;
			string pollutant = this.cmbPollut.Text;
			TNonpointSource tNonpointSource = tLanduse.GetOrAddNonpointSource(pollutant);
			// When the pollutant has no source in buildup or washoff mode, the edit is dropped;
			// general mode needs no source, so it carries on.
			if (tNonpointSource == null && this.editMode != 0)
			{
				return;
			}
			int mode = this.editMode;
			if (mode != 0)
			{
				if (mode != 1)
				{
					if (mode == 2)
					{
						tNonpointSource.WashoffData[e.GetPropertyItem().GetRowIndex()] = value;
					}
				}
				else
				{
					tNonpointSource.BuildupData[e.GetPropertyItem().GetRowIndex()] = value;
					// Changing the function row (0) reloads the rows, so choosing EXT swaps in the
					// external row set and choosing another function swaps back.
					if (e.GetPropertyItem().GetRowIndex() == 0)
					{
						this.LoadPollutantProperties(1, tLanduse);
						this.grid.SelectedObject = this.customProperty;
					}
				}
			}
			else
			{
				if (e.GetPropertyItem().GetRowIndex() == -1)
				{
					// Renaming onto another land use's current ID is refused, while keeping the
					// same ID passes. Example: with land uses A and B, renaming A to B is
					// reverted, but A to A is accepted.
					if (!string.Equals(value, this.currentId) && this.originalIdsByCurrent.ContainsKey(value))
					{
						e.SetChangedValue(this.currentId);
						this.grid.Refresh();
						FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4036"), MessageBoxIcon.Hand);
						FormAquifer.SelectListItem(this.lstLanduse, this.currentId);
						return;
					}
					// The object, the list item, both ID maps and currentId all move to the new
					// ID, so later renames and the sync at OK see one consistent name.
					tLanduse.ID = value;
					FormAquifer.RenameListItem(this.lstLanduse, this.currentId, value, this.originalIdsByCurrent, this.idsByOriginal);
					this.currentId = value;
				}
				else
				{
					tLanduse.Data[e.GetPropertyItem().GetRowIndex()] = value;
				}
			}
			// The accepted, trimmed value becomes the row's shown value.
			e.GetPropertyItem().SetCurrentValue(value);
			this.isModified = true;
		}

		/// <summary>
		/// Supplies a row's value from the current land use using the same mapping as OnSetValue.
		/// For combo-style rows it first stores the matching choice list in AppContext.string_0.
		/// Nothing happens while the Tag holds no land use.
		/// </summary>
		private void OnGetValue(object sender, PropertyEventArgs e)
		{
			string[] choices = null;
			CustomPropertyItem field = e.GetPropertyItem();
			TLanduse tLanduse = (TLanduse)this.tabControl.Tag;
			if (tLanduse == null)
			{
				return;
			}
			if (field.GetEditStyle() == 3 || field.GetEditStyle() == 4)
			{
				// Rows are told apart by localized caption, so the function row gets buildup names
				// only in mode 1 and washoff names in any other mode; a caption matching none
				// leaves the list null.
				if (field.GetCaption() == Localizer2.GetLocalizedName("4043"))
				{
					if (this.editMode == 1)
					{
						choices = FormLanduse.BuildupFunctionNames;
					}
					else
					{
						choices = FormLanduse.WashoffFunctionNames;
					}
				}
				else
				{
					if (field.GetCaption() == Localizer2.GetLocalizedName("4047"))
					{
						choices = FormLanduse.CurbTypeNames;
					}
					else
					{
						if (field.GetCaption() == Localizer2.GetLocalizedName("299"))
						{
							choices = this.timeSeriesIds;
						}
					}
				}
				AppContext.string_0 = choices;
			}
			int row = e.GetPropertyItem().GetRowIndex();
			string pollutant = this.cmbPollut.Text;
			TNonpointSource tNonpointSource = tLanduse.GetOrAddNonpointSource(pollutant);
			// Mode 0 reads the ID for row -1 and Data otherwise; modes 1 and 2 set no value when
			// the pollutant has no source.
			switch (this.editMode)
			{
			case 0:
				if (row == -1)
				{
					e.SetChangedValue(tLanduse.ID);
					return;
				}
				e.SetChangedValue(tLanduse.Data[row]);
				return;
			case 1:
				if (tNonpointSource != null)
				{
					e.SetChangedValue(tNonpointSource.BuildupData[e.GetPropertyItem().GetRowIndex()]);
					return;
				}
				break;
			case 2:
				if (tNonpointSource != null)
				{
					e.SetChangedValue(tNonpointSource.WashoffData[e.GetPropertyItem().GetRowIndex()]);
				}
				break;
			default:
				return;
			}
		}

		/// <summary>
		/// Rebuilds the grid rows for whichever tab is selected; any tab other than Buildup or
		/// Washoff, including none, loads the General rows.
		/// </summary>
		private void LoadProperties(TLanduse landuse)
		{
			if (landuse == null)
			{
				return;
			}
			if (this.tabControl.SelectedTab == this.ntpBuildup)
			{
				this.LoadPollutantProperties(1, landuse);
			}
			else
			{
				if (this.tabControl.SelectedTab == this.ntpWashoff)
				{
					this.LoadPollutantProperties(2, landuse);
				}
				else
				{
					this.LoadGeneralProperties(landuse);
				}
			}
			this.customProperty.RefreshRows();
			this.grid.SelectedObject = this.customProperty;
		}

		/// <summary>
		/// Builds buildup (mode 1) or washoff (mode 2) rows for the pollutant in the combo. The
		/// loop length comes from the buildup or external set, so all three five-row sets must keep
		/// equal length; in washoff mode, fields and texts are taken from the washoff arrays at the
		/// same index.
		/// </summary>
		private void LoadPollutantProperties(int mode, TLanduse landuse)
		{
			if (landuse == null)
			{
				return;
			}
			string text = Localizer2.GetLocalizedString("477");
			this.customProperty.Properties.Clear();
			string pollutant = this.cmbPollut.Text;
			// With no pollutant name the grid is left empty, and editMode keeps its previous
			// value.
			if (string.IsNullOrEmpty(pollutant))
			{
				return;
			}
			TNonpointSource tNonpointSource = landuse.GetOrAddNonpointSource(pollutant);
			string[] descriptions;
			FieldCatalog.FieldDefinition[] fields;
			// A stored buildup function of EXT, compared ignoring case and surrounding spaces,
			// picks the external rows; for example, " ext " qualifies.
			if (AppHelpers.EqualsIgnoreCaseTrimmed(tNonpointSource.BuildupData[0], FormLanduse.ExternalCode))
			{
				fields = FormLanduse.GetExternalBuildupFields();
				descriptions = FormLanduse.GetExternalBuildupDescriptions();
			}
			else
			{
				fields = FormLanduse.GetBuildupFields();
				descriptions = FormLanduse.GetBuildupDescriptions();
			}
			this.editMode = mode;
			for (int i = 0; i < fields.Length; i++)
			{
				FieldCatalog.FieldDefinition field;
				if (mode == 1)
				{
					field = fields[i];
				}
				else
				{
					field = FormLanduse.GetWashoffFields()[i];
				}
				int style = (int)field.Style;
				bool readOnly = false;
				Type editorType = null;
				switch (field.Style)
				{
				case FieldCatalog.TEditStyle.esReadOnly:
					readOnly = true;
					break;
				case FieldCatalog.TEditStyle.esEdit:
					break;
				// A heading adds no row; its caption becomes the category for the rows after it.
				case FieldCatalog.TEditStyle.esHeading:
					text = field.CaptionText;
					continue;
				case FieldCatalog.TEditStyle.esComboList:
					editorType = typeof(ComboListEditor);
					break;
				case FieldCatalog.TEditStyle.esComboEdit:
					editorType = typeof(ComboEditEditor);
					break;
				case FieldCatalog.TEditStyle.esButton:
					break;
				}
				Type valueType = field.GetDataType();
				CustomPropertyItem item;
				// The last argument is the row index the value handlers use; here it equals i, so
				// row i maps to WashoffData[i] or BuildupData[i].
				if (mode == 2)
				{
					item = new CustomPropertyItem(field.CaptionText, valueType, text, FormLanduse.GetWashoffDescriptions()[i], tNonpointSource.WashoffData[i], readOnly, editorType, null, style, i);
				}
				else
				{
					item = new CustomPropertyItem(field.CaptionText, valueType, text, descriptions[i], tNonpointSource.BuildupData[i], readOnly, editorType, null, style, i);
				}
				this.customProperty.Properties.Add(item);
			}
		}

		/// <summary>
		/// Builds the General rows. The ID row gets index -1, the button row index 3, and each
		/// remaining row index i - 3. Tracing the six fields, the rows go to ID, Data[3], the
		/// skipped heading, then Data[0], Data[1] and Data[2].
		/// </summary>
		private void LoadGeneralProperties(TLanduse landuse)
		{
			if (landuse == null)
			{
				return;
			}
			// The ID and button rows fall under this tab-prefixed category; the heading then
			// renames the category for the three float rows.
			string catName = "\t" + Localizer2.GetLocalizedString("477");
			this.customProperty.Properties.Clear();
			this.editMode = 0;
			for (int i = 0; i < FormLanduse.GetGeneralFields().Length; i++)
			{
				FieldCatalog.FieldDefinition field = FormLanduse.GetGeneralFields()[i];
				int style = (int)field.Style;
				bool readOnly = false;
				Type editorType = null;
				Type buttonType = null;
				switch (field.Style)
				{
				case FieldCatalog.TEditStyle.esReadOnly:
					readOnly = true;
					break;
				case FieldCatalog.TEditStyle.esEdit:
					break;
				case FieldCatalog.TEditStyle.esHeading:
					catName = field.CaptionText;
					continue;
				case FieldCatalog.TEditStyle.esComboList:
					editorType = typeof(ComboListEditor);
					break;
				case FieldCatalog.TEditStyle.esComboEdit:
					editorType = typeof(ComboEditEditor);
					break;
				case FieldCatalog.TEditStyle.esButton:
					buttonType = typeof(ButtonEditor);
					break;
				}
				Type valueType = field.GetDataType();
				CustomPropertyItem item;
				if (field.CaptionText == Localizer2.GetLocalizedName("4038"))
				{
					item = new CustomPropertyItem(field.CaptionText, valueType, catName, FormLanduse.GetGeneralDescriptions()[i], landuse.ID, readOnly, editorType, buttonType, style, -1);
				}
				else
				{
					if (field.CaptionText == Localizer2.GetLocalizedName("1811"))
					{
						item = new CustomPropertyItem(field.CaptionText, valueType, catName, FormLanduse.GetGeneralDescriptions()[1], landuse.Data[3], readOnly, editorType, buttonType, style, 3);
					}
					else
					{
						item = new CustomPropertyItem(field.CaptionText, valueType, catName, FormLanduse.GetGeneralDescriptions()[i], landuse.Data[i - 3], readOnly, editorType, buttonType, style, i - 3);
					}
				}
				this.customProperty.Properties.Add(item);
			}
		}

		/// <summary>
		/// Creates a land use with one nonpoint source per project pollutant and a unique ID built
		/// from "Landuse" against both maps. It then selects the land use, appends it to the list
		/// and registers the ID as its own original in both maps.
		/// </summary>
		private void AddLanduse()
		{
			TLanduse tLanduse = new TLanduse();
			foreach (System.Collections.Generic.KeyValuePair<string, TObject> current in this.formMain.GetProject().Lists[26])
			{
				TPollutant tPollutant = (TPollutant)current.Value;
				TNonpointSource item = new TNonpointSource
				{
					ID = tPollutant.ID
				};
				tLanduse.NonpointSources.Add(item);
			}
			tLanduse.ID = FormAquifer.MakeUniqueId("Landuse", this.originalIdsByCurrent, this.idsByOriginal);
			this.SelectLanduse(tLanduse);
			FormAquifer.AddListItem(this.lstLanduse, tLanduse, tLanduse.ID);
			this.originalIdsByCurrent.Add(tLanduse.ID, tLanduse.ID);
			this.idsByOriginal.Add(tLanduse.ID, tLanduse.ID);
			this.isModified = true;
		}

		/// <summary>
		/// Leaves the editor disabled and the grid unbound, with nothing to delete.
		/// </summary>
		private void ClearSelection()
		{
			this.btnDel.Enabled = false;
			this.tabControl.Enabled = false;
			this.grid.SelectedObject = null;
		}

		/// <summary>
		/// Applies all edits. When something changed, ID collisions or a No to the removal prompt
		/// can each stop the save and leave the dialog open. Otherwise field sync, saving list 27
		/// and the layer refreshes run in that order before the dialog closes.
		/// </summary>
		private void btnOK_Click(object sender, System.EventArgs e)
		{
			try
			{
				// The form is disabled during the save; the finally block re-enables it on every
				// exit, including the early returns, unless Close has disposed it.
				this.Enabled = false;
				if (this.isModified)
				{
					if (!this.ValidateUniqueIds())
					{
						return;
					}
					if (!this.ConfirmRemovedLanduses())
					{
						return;
					}
					// Project-side renames and field additions happen first, then the list is
					// saved, then field definitions and the subcatchment layer's view state and
					// properties are refreshed.
					this.SyncLayerFields();
					FormAquifer.SaveAquifers(this.lstLanduse, 27);
					this.formMain.gclass27_0.RebuildFieldDefinitions();
					this.formMain.GIStable.RemoveViewState(AppConstants.ObjectTypeNames[0]);
					TGIS_LayerVector subcatchLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
					if (subcatchLayer != null)
					{
						ProjectFile.SaveLayerProperties(subcatchLayer, true);
					}
					if (this.formMain.GetSelectedLayerIndex() == 0)
					{
						this.formMain.RefreshAttributesAsync();
					}
				}
				// Runs whether or not anything changed, and records the selected index as the
				// current item of list 27.
				this.formMain.ApplyStableStateAt(27);
				this.formMain.GetProject().CurrentItem[27] = this.lstLanduse.SelectedIndex;
				this.Enabled = true;
				base.Close();
			}
			catch (System.Exception value)
			{
				AppHelpers.ShowErrorDialog(value, null);
			}
			finally
			{
				if (!base.IsDisposed)
				{
					this.Enabled = true;
				}
			}
		}

		/// <summary>
		/// Moves the one shared grid into the newly selected tab, since a control has only one
		/// parent. General docks it to fill; Buildup and Washoff also receive the pollutant label
		/// and combo, with the grid fixed at a scaled 266 by 279 below them and centred
		/// horizontally. Rows are then reloaded for the new tab.
		/// </summary>
		private void tabControl_SelectedTabChanged(object sender, System.EventArgs e)
		{
			if (this.tabControl.SelectedTab == null)
			{
				// A null selection is replaced by General, so the layout code below always has a
				// tab.
				this.tabControl.SelectedTab = this.ntpGeneral;
			}
			if (this.tabControl.SelectedTab == this.ntpGeneral)
			{
				this.ntpGeneral.Controls.Add(this.grid);
				this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			}
			else
			{
				NTabPage nTabPage = (this.tabControl.SelectedTab == this.ntpBuildup) ? this.ntpBuildup : this.ntpWashoff;
				nTabPage.Controls.Add(this.lblPollut);
				nTabPage.Controls.Add(this.cmbPollut);
				nTabPage.Controls.Add(this.grid);
				this.lblPollut.Location = new System.Drawing.Point(0, AppHelpers.ScaleVertical(7));
				// Right-aligns the combo to a scaled 266 pixels; for example, at a scale of 1 with
				// a 137-wide combo, its left edge is at 129.
				this.cmbPollut.Location = new System.Drawing.Point(AppHelpers.ScaleHorizontal(266) - this.cmbPollut.Width, 4);
				this.grid.Dock = System.Windows.Forms.DockStyle.None;
				this.grid.Size = AppHelpers.ScaleDimensions(266, 279);
				this.grid.Location = new System.Drawing.Point((nTabPage.ClientSize.Width - this.grid.Width) / 2, AppHelpers.ScaleVertical(30));
			}
			TLanduse landuse = (TLanduse)this.tabControl.Tag;
			if (landuse != null)
			{
				this.LoadProperties(landuse);
			}
			// The light line colour is applied only under the default scheme; otherwise the grid
			// keeps its current line colour.
			if (AppHelpers.IsDefaultColorScheme())
			{
				this.grid.LineColor = System.Drawing.Color.LightGray;
			}
		}

		/// <summary>
		/// Switching pollutant reloads the rows, so the buildup and washoff tabs show that
		/// pollutant's data.
		/// </summary>
		private void cmbPollut_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			TLanduse landuse = (TLanduse)this.tabControl.Tag;
			if (landuse != null)
			{
				this.LoadProperties(landuse);
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			base.Close();
		}

		/// <summary>
		/// Adding is refused, with a help message, when either run-manager check returns true.
		/// Otherwise the new land use opens on General with the grid focused.
		/// </summary>
		private void btnAdd_Click(object sender, System.EventArgs e)
		{
			if (this.formMain.GetRealtimeRunManager().method_0() || this.formMain.GetRealtimeRunManager().method_1())
			{
				this.formMain.GetRealtimeRunManager().ShowHelp();
				return;
			}
			this.AddLanduse();
			this.btnDel.Enabled = true;
			this.tabControl.Enabled = true;
			this.tabControl.SelectedTab = this.ntpGeneral;
			FormAquifer.FocusPropertyGrid(this.grid);
		}

		/// <summary>
		/// Removes the selected items from the list and both ID maps, then re-evaluates the
		/// selection to disable or reload the editor. Removals reach the project only at OK, after
		/// ConfirmRemovedLanduses asks.
		/// </summary>
		private void btnDel_Click(object sender, System.EventArgs e)
		{
			FormAquifer.DeleteSelectedAquifers(this.lstLanduse, this.idsByOriginal, this.originalIdsByCurrent);
			this.lstLanduse_MouseUp(null, null);
			this.isModified = true;
		}

		private void SetEditorEnabled(bool enabled)
		{
			this.tabControl.Enabled = enabled;
		}

		/// <summary>
		/// Central selection sync, also called directly with null arguments by other handlers. The
		/// editor is enabled only when exactly one item is selected; that item's Tag land use is
		/// loaded, and its index is stored as the project's current item for list 27.
		/// </summary>
		private void lstLanduse_MouseUp(object sender, MouseEventArgs e)
		{
			if (this.lstLanduse.SelectedItems.Count > 1 || this.lstLanduse.SelectedItems.Count == 0)
			{
				this.SetEditorEnabled(false);
				this.lstLanduse.Refresh();
				return;
			}
			if (this.lstLanduse.SelectedItems.Count != 1)
			{
				return;
			}
			this.SetEditorEnabled(true);
			this.formMain.GetProject().CurrentItem[27] = this.lstLanduse.SelectedIndex;
			if (this.lstLanduse.SelectedIndex >= 0)
			{
				TLanduse landuse = (TLanduse)this.lstLanduse.Items[this.lstLanduse.SelectedIndex].Tag;
				this.SelectLanduse(landuse);
				this.btnDel.Enabled = true;
			}
			else
			{
				this.ClearSelection();
			}
			this.Refresh();
		}

		/// <summary>
		/// Key releases while Alt alone is held are ignored. Ctrl+A selects all and Delete deletes
		/// the selection; the selection is then re-synced in every case, so Ctrl+A disables the
		/// editor whenever it selects more than one item.
		/// </summary>
		private void lstLanduse_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (System.Windows.Forms.Control.ModifierKeys == Keys.Alt)
			{
				return;
			}
			bool ctrlDown = System.Windows.Forms.Control.ModifierKeys == Keys.Control;
			if (e.KeyCode == Keys.A & ctrlDown)
			{
				this.lstLanduse.SelectAll();
			}
			else
			{
				if (e.KeyCode == Keys.Delete)
				{
					this.btnDel_Click(this.btnDel, null);
				}
			}
			this.lstLanduse_MouseUp(sender, null);
		}

		/// <summary>
		/// Asks before dropping land uses that FindRemovedIds reports as gone from the maps.
		/// Returns false only when the user answers No, which aborts OK. On Yes, each removed ID is
		/// passed to RenameLanduse with an empty new name, and an exception there is shown but
		/// still returns true, so the save continues.
		/// </summary>
		private bool ConfirmRemovedLanduses()
		{
			string message = null;
			Dictionary<string, int> removedIds = FormAquifer.FindRemovedIds(27, this.idsByOriginal, out message);
			if (removedIds.Count == 0)
			{
				return true;
			}
			// A single removal formats the message returned by FindRemovedIds into the prompt;
			// several removals format only their count, for example 3.
			if (removedIds.Count == 1)
			{
				message = string.Format(Localizer2.GetLocalizedString("4074"), message);
			}
			else
			{
				message = string.Format(Localizer2.GetLocalizedString("4075"), removedIds.Count);
			}
			if (FormMessage.ShowTextWithKindAndIcon(message, MessageButtons.YesNo, MessageBoxIcon.Question) == Utility.DlgResult.No)
			{
				return false;
			}
			try
			{
				foreach (string key in removedIds.Keys)
				{
					this.formMain.GetProject().RenameLanduse(key, string.Empty, true, false);
				}
			}
			catch (System.Exception value)
			{
				AppHelpers.ShowErrorDialog(value, null);
			}
			return true;
		}

		private void SyncLayerFields()
		{
			// Reads the subcatchment layer's existing fields once into a key-to-index map, which
			// the loop consults and extends.
			TGIS_LayerVector subcatchLayer = (TGIS_LayerVector)this.formMain.tgis_ViewerWnd_0.Get(AppConstants.ObjectTypeNames[0]);
			Dictionary<string, int> fieldIndexes = LayerUtils.GetFieldIndexMap(subcatchLayer);
			// For each current ID: a renamed entry (key differs from value) renames the project's
			// field from the original ID to the new one, even when both IDs shorten to the same
			// key. An entry that was not renamed gets a field added if it is missing. The map is
			// updated after a rename so that a later entry with the same key adds no field.
			foreach (System.Collections.Generic.KeyValuePair<string, string> current in this.originalIdsByCurrent)
			{
				string fieldKey = ProjectLayerSync.BuildShortFieldKey("LU_", current.Key);
				if (!current.Key.Equals(current.Value))
				{
					this.formMain.GetProject().RenameLanduse(current.Value, current.Key, true, false);
					if (!fieldIndexes.ContainsKey(fieldKey))
					{
						fieldIndexes.Add(fieldKey, 0);
					}
				}
				else
				{
					if (!fieldIndexes.ContainsKey(fieldKey))
					{
						this.formMain.gclass27_0.EnsureLayerField("LU_", current.Key);
					}
				}
			}
		}

		/// <summary>
		/// Checks that no two listed IDs map to the same "LU_" field key, comparing keys ignoring
		/// case, so keys differing only in letter case collide. On the first repeat it selects that
		/// later item, shows the General tab and a message, and returns false.
		/// </summary>
		private bool ValidateUniqueIds()
		{
			Dictionary<string, int> seenKeys = new Dictionary<string, int>(System.StringComparer.InvariantCultureIgnoreCase);
			int i = 0;
			while (i < this.lstLanduse.Items.Count)
			{
				string fieldKey = ProjectLayerSync.BuildShortFieldKey("LU_", this.lstLanduse.Items[i].Text);
				if (!seenKeys.ContainsKey(fieldKey))
				{
					seenKeys.Add(fieldKey, i);
					i++;
					continue;
				}
				// Only the offending item is selected, and the mouse-up handler loads it into the
				// editor.
				this.lstLanduse.ClearSelected();
				this.lstLanduse.SelectedIndex = i;
				this.lstLanduse_MouseUp(null, null);
				this.tabControl.SelectedTab = this.ntpGeneral;
				FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("4037"), MessageBoxIcon.Hand);
				return false;
			}
			return true;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout. The constructor replaces the texts set here with localized ones,
		/// FormLanduse_Load resets the designer's tab order, and the constructor recomputes the
		/// client size from the Cancel button.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOK = new NButton();
			this.btnCancel = new NButton();
			this.grid = new ExtendedPropertyGrid();
			this.tabControl = new Control4();
			this.ntpBuildup = new NTabPage();
			this.cmbPollut = new ComboBoxWithDefaultText();
			this.lblPollut = new Label();
			this.ntpWashoff = new NTabPage();
			this.ntpGeneral = new NTabPage();
			this.lstLanduse = new ThemedListBox();
			this.btnDel = new NButton();
			this.btnAdd = new NButton();
			this.lblList = new Label();
			this.lblProperty = new Label();
			this.tabControl.SuspendLayout();
			this.ntpBuildup.SuspendLayout();
			this.ntpGeneral.SuspendLayout();
			base.SuspendLayout();
			this.btnOK.Location = new System.Drawing.Point(299, 375);
			this.btnOK.Name = "btnOK";
			this.btnOK.Size = new System.Drawing.Size(75, 23);
			this.btnOK.TabIndex = 10;
			this.btnOK.Text = "&OK";
			this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(380, 375);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(75, 23);
			this.btnCancel.TabIndex = 11;
			this.btnCancel.Text = "&Cancel";
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.grid.HelpBackColor = System.Drawing.Color.FromArgb(251, 251, 253);
			this.grid.LineColor = System.Drawing.Color.FromArgb(251, 251, 253);
			this.grid.Location = new System.Drawing.Point(0, 0);
			this.grid.Name = "grid";
			this.grid.PropertySort = System.Windows.Forms.PropertySort.Categorized;
			this.grid.Size = new System.Drawing.Size(268, 311);
			this.grid.TabIndex = 6;
			this.grid.ToolbarVisible = false;
			this.tabControl.Controls.Add(this.ntpWashoff);
			this.tabControl.Controls.Add(this.ntpBuildup);
			this.tabControl.Controls.Add(this.ntpGeneral);
			this.tabControl.Location = new System.Drawing.Point(179, 23);
			this.tabControl.Name = "ntc";
			this.tabControl.Padding = new System.Windows.Forms.Padding(4, 29, 4, 4);
			this.tabControl.Selectable = true;
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(276, 344);
			this.tabControl.TabIndex = 4;
			this.tabControl.SelectedTabChanged += new System.EventHandler(this.tabControl_SelectedTabChanged);
			this.ntpBuildup.Controls.Add(this.cmbPollut);
			this.ntpBuildup.Controls.Add(this.lblPollut);
			this.ntpBuildup.Location = new System.Drawing.Point(4, 29);
			this.ntpBuildup.Name = "ntpBuildup";
			this.ntpBuildup.Size = new System.Drawing.Size(268, 311);
			this.ntpBuildup.TabIndex = 2;
			this.ntpBuildup.Text = "Buildup";
			this.cmbPollut.ListProperties.ColumnOnLeft = false;
			this.cmbPollut.Location = new System.Drawing.Point(86, 4);
			this.cmbPollut.Name = "cmbPollut";
			this.cmbPollut.Size = new System.Drawing.Size(137, 22);
			this.cmbPollut.TabIndex = 2;
			this.cmbPollut.SelectedIndexChanged += new System.EventHandler(this.cmbPollut_SelectedIndexChanged);
			this.lblPollut.AutoSize = true;
			this.lblPollut.Location = new System.Drawing.Point(16, 7);
			this.lblPollut.Name = "lblPollut";
			this.lblPollut.Size = new System.Drawing.Size(48, 13);
			this.lblPollut.TabIndex = 0;
			this.lblPollut.Text = "Pollutant";
			this.ntpWashoff.Location = new System.Drawing.Point(4, 29);
			this.ntpWashoff.Name = "ntpWashoff";
			this.ntpWashoff.Size = new System.Drawing.Size(268, 311);
			this.ntpWashoff.TabIndex = 8;
			this.ntpWashoff.Text = "Washoff";
			this.ntpGeneral.Controls.Add(this.grid);
			this.ntpGeneral.Location = new System.Drawing.Point(4, 29);
			this.ntpGeneral.Name = "ntpGeneral";
			this.ntpGeneral.Size = new System.Drawing.Size(268, 311);
			this.ntpGeneral.TabIndex = 7;
			this.ntpGeneral.Text = "General";
			this.lstLanduse.ColumnOnLeft = false;
			this.lstLanduse.Location = new System.Drawing.Point(12, 23);
			this.lstLanduse.Name = "lstLanduse";
			this.lstLanduse.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.lstLanduse.Size = new System.Drawing.Size(153, 344);
			this.lstLanduse.TabIndex = 1;
			this.lstLanduse.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lstLanduse_MouseUp);
			this.lstLanduse.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lstLanduse_KeyUp);
			this.btnDel.Location = new System.Drawing.Point(90, 375);
			this.btnDel.Name = "btnDel";
			this.btnDel.Size = new System.Drawing.Size(75, 23);
			this.btnDel.TabIndex = 3;
			this.btnDel.Text = "&Del";
			this.btnDel.Click += new System.EventHandler(this.btnDel_Click);
			this.btnAdd.Location = new System.Drawing.Point(12, 375);
			this.btnAdd.Name = "btnAdd";
			this.btnAdd.Size = new System.Drawing.Size(75, 23);
			this.btnAdd.TabIndex = 2;
			this.btnAdd.Text = "&Add";
			this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
			this.lblList.AutoSize = true;
			this.lblList.Location = new System.Drawing.Point(9, 7);
			this.lblList.Name = "lblList";
			this.lblList.Size = new System.Drawing.Size(61, 13);
			this.lblList.TabIndex = 0;
			this.lblList.Text = "Land Uses:";
			this.lblProperty.AutoSize = true;
			this.lblProperty.Location = new System.Drawing.Point(181, 7);
			this.lblProperty.Name = "lblProperty";
			this.lblProperty.Size = new System.Drawing.Size(57, 13);
			this.lblProperty.TabIndex = 34;
			this.lblProperty.Text = "Properties:";
			base.AcceptButton = this.btnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			base.CancelButton = this.btnCancel;
			base.ClientSize = new System.Drawing.Size(466, 408);
			base.Controls.Add(this.lblProperty);
			base.Controls.Add(this.lstLanduse);
			base.Controls.Add(this.btnDel);
			base.Controls.Add(this.btnAdd);
			base.Controls.Add(this.lblList);
			base.Controls.Add(this.tabControl);
			base.Controls.Add(this.btnCancel);
			base.Controls.Add(this.btnOK);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "FormLanduse";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Land Use Editor";
			base.Load += new System.EventHandler(this.FormLanduse_Load);
			base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormLanduse_FormClosing);
			this.tabControl.ResumeLayout(false);
			this.ntpBuildup.ResumeLayout(false);
			this.ntpBuildup.PerformLayout();
			this.ntpGeneral.ResumeLayout(false);
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
