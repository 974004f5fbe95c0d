/*
 * Gives the layer appearance panel's fields further names, with each property reading and writing
 * one private field, so two names for the same field always agree. It also declares the field for
 * the label toolbar's add command.
 */
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Other names under which the layer appearance panel's parts are reached, and the label add
/// command that the label toolbar creates.
/// </summary>
public partial class BaseLayerProperties
{
	private NCommand labelAddCommand;

	/// <summary>
	/// gclass259_0 and currentLayer both wrap layerSettings; only gclass259_0 is visible outside
	/// the class.
	/// </summary>
	internal LayerSettings gclass259_0
	{
		get { return this.layerSettings; }
		set { this.layerSettings = value; }
	}

	private LayerSettings currentLayer
	{
		get { return this.layerSettings; }
		set { this.layerSettings = value; }
	}

	internal GalleryDragPanel gclass201_0
	{
		get { return this.gallery; }
		set { this.gallery = value; }
	}

	/// <summary>
	/// A read-only view of the same gallery that gclass201_0 sets.
	/// </summary>
	private GalleryDragPanel classGallery => this.gallery;

	internal LayerStyle gclass313_0
	{
		get { return this.layerStyle; }
		set { this.layerStyle = value; }
	}

	private ScrollableDataGridView gclass101_0
	{
		get { return this.scenarioGrid; }
		set { this.scenarioGrid = value; }
	}

	private LabelFavoritesControl gcontrol5_0
	{
		get { return this.labelFavorites; }
		set { this.labelFavorites = value; }
	}

	/// <summary>
	/// Static, so the field definitions are shared by every instance of the panel.
	/// </summary>
	private static FieldCatalog.FieldDefinition[][] gclass38_0
	{
		get { return fieldDefinitions; }
		set { fieldDefinitions = value; }
	}

	/// <summary>
	/// The four toolbar properties and three list item properties below are plain renames; setting
	/// one replaces the underlying field itself.
	/// </summary>
	private StyledToolbar minScaleToolbar
	{
		get { return this.scaleBarOne; }
		set { this.scaleBarOne = value; }
	}

	private StyledToolbar maxScaleToolbar
	{
		get { return this.scaleBarTwo; }
		set { this.scaleBarTwo = value; }
	}

	private StyledToolbar labelToolbar
	{
		get { return this.labelCommandBar; }
		set { this.labelCommandBar = value; }
	}

	private StyledToolbar pixelToolbar
	{
		get { return this.pixelCommandBar; }
		set { this.pixelCommandBar = value; }
	}

	private ListItem[] alignmentItems
	{
		get { return this.listItems; }
		set { this.listItems = value; }
	}

	private ListItem followItem
	{
		get { return this.listItemOne; }
		set { this.listItemOne = value; }
	}

	private ListItem alternateFollowItem
	{
		get { return this.listItemTwo; }
		set { this.listItemTwo = value; }
	}
}
