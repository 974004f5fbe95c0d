/*
 * Builds a small toolbar that sits just above the top-right corner of a RichTextBox and edits its
 * text. One command opens a popup gallery of layer fields; clicking a field inserts that field's
 * name into the box. A second command clears the text. A third opens a query builder that starts
 * from the current text and writes back the edited query when confirmed. BindLayer supplies the
 * layer and fills the gallery; until then the query builder does nothing.
 */
using PCSWMM.Properties;
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using TatukGIS.NDK;

internal class RichTextToolbar
{
	private RichTextBox richTextBox;

	private StyledToolbar toolbar;

	private NCommand optionsPopupCommand;

	private NCommand pageCommandOne;

	private NCommand pageCommandTwo;

	private NGalleryPanel fieldGallery;

	private TGIS_LayerVector layer;

	[SpecialName]
	internal bool CommandsEnabled()
	{
		return optionsPopupCommand.Enabled;
	}

	[SpecialName]
	internal void SetCommandsEnabled(bool enabled)
	{
		NCommand firstCommand = optionsPopupCommand;
		// Sets all three commands to the same value; the getter reads only the options command as
		// the shared state.
		bool flag3 = (pageCommandOne.Enabled = (pageCommandTwo.Enabled = enabled));
		firstCommand.Enabled = flag3;
	}

	internal RichTextToolbar(RichTextBox textBox)
	{
		richTextBox = textBox;
		CreateToolbar();
		CreateOptionsPopupCommand();
		CreatePageCommandOne();
		CreatePageCommandTwo();
		CreateFieldGallery();
		// Runs after the commands are added, so the toolbar's size includes them. The toolbar's
		// right edge sits 2 pixels past the box, and its bottom overlaps the box's top by 3.
		toolbar.Location = new Point(textBox.Bounds.Right - toolbar.Width + 2, textBox.Location.Y - toolbar.Height + 3);
	}

	internal void BindLayer(TGIS_LayerVector layerVector, List<ColumnInfo2> columns)
	{
		layer = layerVector;
		FillFieldGallery(columns);
	}

	private void CreateToolbar()
	{
		toolbar = new StyledToolbar();
		toolbar.TabStop = false;
		// Assumes the text box already has a parent, since the toolbar is added as its sibling.
		richTextBox.Parent.Controls.Add(toolbar);
	}

	private void CreateOptionsPopupCommand()
	{
		optionsPopupCommand = new NCommand();
		optionsPopupCommand.Properties.Text = Localizer2.GetLocalizedString("1971");
		optionsPopupCommand.Properties.Style = CommandStyle.ToolBarItem;
		optionsPopupCommand.Properties.ImageInfo.Image = Resources._16_addShape;
		optionsPopupCommand.Properties.DropDownBehavior = DropDownBehavior.CloseOnSelect;
		optionsPopupCommand.Properties.TooltipHeading = false;
		optionsPopupCommand.Properties.TooltipText = $"<b>{optionsPopupCommand.Properties.Text}</b><br/><br/>" + Localizer2.GetLocalizedString("8578");
		optionsPopupCommand.Click += OptionsPopupCommand_Click;
		toolbar.Commands.Add(optionsPopupCommand);
	}

	private void CreatePageCommandOne()
	{
		pageCommandOne = new NCommand();
		pageCommandOne.Properties.Text = Localizer2.GetLocalizedString("243");
		pageCommandOne.Properties.Style = CommandStyle.ToolBarItem;
		pageCommandOne.Properties.ImageInfo.Image = Resources._16_deleteShape;
		pageCommandOne.Properties.TooltipHeading = false;
		pageCommandOne.Click += PageCommandOne_Click;
		toolbar.Commands.Add(pageCommandOne);
	}

	private void CreatePageCommandTwo()
	{
		pageCommandTwo = new NCommand();
		pageCommandTwo.Properties.Text = Localizer2.GetLocalizedString("39");
		pageCommandTwo.Properties.Style = CommandStyle.ToolBarItem;
		pageCommandTwo.Properties.ImageInfo.Image = Resources._16_Tools;
		pageCommandTwo.Properties.DropDownBehavior = DropDownBehavior.CloseOnSelect;
		pageCommandTwo.Properties.TooltipHeading = false;
		pageCommandTwo.Click += PageCommandTwo_Click;
		toolbar.Commands.Add(pageCommandTwo);
	}

	private void CreateFieldGallery()
	{
		fieldGallery = new NGalleryPanel();
		fieldGallery.Size = AppHelpers.ScaleDimensions(288, 518);
		fieldGallery.ItemSize = new NSize(AppHelpers.ScaleHorizontal(268), LayoutHelpers.RowHeight);
		fieldGallery.ItemLayout = GalleryPanelLayout.OneRow;
		fieldGallery.ShowFocusRect = false;
		fieldGallery.SelectionMode = GalleryPanelSelectionMode.None;
		fieldGallery.ShadowInfo.Draw = false;
		fieldGallery.FillInfo.FillStyle = FillStyle.Solid;
		fieldGallery.FillInfo.Color = AppContext.MainForm.color_3;
		fieldGallery.ItemClick += FieldGallery_ItemClick;
	}

	private void FillFieldGallery(List<ColumnInfo2> columns)
	{
		fieldGallery.Items.Clear();
		foreach (ColumnInfo2 item in columns)
		{
			string text = "<b>" + item.caption + "</b>";
			// Shows the raw name in brackets only when the caption differs; Tag always keeps the
			// name that gets inserted.
			if (item.caption != item.name)
			{
				text = text + " [" + item.name + "]";
			}
			NGalleryItem nGalleryItem = new NGalleryItem();
			nGalleryItem.Label.Text = text;
			nGalleryItem.Label.Tag = item.name;
			fieldGallery.Items.Add(nGalleryItem);
		}
		// Fits the height to the items plus one spare row, with 1 pixel per row. For example, 3
		// items at row height 20 give (3+1)*(20+1)=84. The gallery only shrinks to that value if
		// it is below the current height, so it never grows past the starting height.
		int num = (fieldGallery.Items.Count + 1) * (fieldGallery.ItemSize.Height + 1);
		if (num < fieldGallery.Height)
		{
			fieldGallery.Height = num;
		}
	}

	private void FieldGallery_ItemClick(object sender, NGalleryItemEventArgs e)
	{
		((NPopup)fieldGallery.Tag).Close();
		string fieldName = (string)e.Item.Label.Tag;
		FormLayerSection.InsertSnippet(richTextBox, fieldName, true, false);
	}

	private void ShowFieldPopup()
	{
		try
		{
			if (MyPopup.CanActivate())
			{
				NPopup nPopup = AppContext.MainForm.CreatePopup(toolbar.Parent);
				nPopup.PlacementTarget = toolbar;
				nPopup.PlacementInfo.Offset = new NPoint(2, -2);
				nPopup.HostedControl = fieldGallery;
				nPopup.Rounding = Nevron.UI.PopupRounding.None;
				nPopup.Size = new NSize(fieldGallery.Size.Width, fieldGallery.Size.Height);
				// Stores the popup where FieldGallery_ItemClick can find and close it.
				fieldGallery.Tag = nPopup;
				nPopup.Display();
				MyPopup.lastClickTime = DateTime.Now;
				nPopup.Dispose();
				nPopup = null;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void ShowQueryBuilder()
	{
		try
		{
			if (layer != null)
			{
				FormBuildQuery formBuildQuery = new FormBuildQuery(AppContext.MainForm);
				// Starts the builder from the current text, so existing queries can be edited
				// rather than retyped.
				formBuildQuery.ResultQuery = richTextBox.Text;
				object topLevelControl = richTextBox.TopLevelControl;
				if (topLevelControl is Form form)
				{
					// Only sets the owner when the text box sits inside a Form.
					formBuildQuery.Owner = form;
				}
				formBuildQuery.InitializeForLayer(layer);
				// Any result other than OK leaves the text unchanged.
				if (formBuildQuery.ShowDialog() == DialogResult.OK)
				{
					richTextBox.Text = formBuildQuery.ResultQuery;
				}
				formBuildQuery.Dispose();
				formBuildQuery = null;
			}
		}
		catch (Exception ex)
		{
			AppHelpers.ShowErrorDialog(ex, null);
		}
	}

	private void OptionsPopupCommand_Click(object sender, CommandEventArgs e)
	{
		ShowFieldPopup();
	}

	private void PageCommandOne_Click(object sender, CommandEventArgs e)
	{
		richTextBox.Text = null;
	}

	private void PageCommandTwo_Click(object sender, CommandEventArgs e)
	{
		ShowQueryBuilder();
	}
}
