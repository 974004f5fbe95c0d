/*
 * Re-applies localized text to the map control's toolbar commands, labels and buttons, then
 * measures the new command texts to work out a compact and a full toolbar width. It also rebuilds
 * the table of edit mode names and fills the edit submenu, enabling each entry from the current
 * layer. RefreshLocalizedUi suspends layout on every toolbar panel and hides the separator lines
 * while it works, and its finally block restores both even if a step throws. PopulateCommandGroup
 * uses mainForm, which RefreshLocalizedUi fills, and fixes its enabled states from the current
 * layer, its selection and FormMain.IsNetworkLoaded. Disposal ends the message filter
 * registration.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;
using TatukGIS.NDK;

public partial class MapControl : UserControl, ITabHost, IListHost, IFavoriteStore, IMessageFilter, IGraphicsPainter, INamedLayer
{
	/// <summary>
	/// Runs when the control is disposed; because the class is an IMessageFilter, the filter
	/// registration is ended here so it does not outlive the control.
	/// </summary>
	private void MapControl_Disposed(object sender, EventArgs e)
	{
		UnregisterMessageFilter();
	}

	/// <summary>
	/// Does not build a menu itself: it hands exitEditCommand to AppHelpers.ClickToolbarCommand.
	/// RefreshLocalizedUi sets that command's text, tooltip, menu font and mnemonic underlines.
	/// </summary>
	public void ShowMenu()
	{
		AppHelpers.ClickToolbarCommand(exitEditCommand);
	}

	/// <summary>
	/// Rewrites every localized caption and tooltip, then recomputes compactToolbarWidth,
	/// fullToolbarWidth and editModeNames from the new texts. It can run again after a language
	/// change. reloadChildren only decides whether headerControl and shapeSplitForm are also
	/// re-localized. Several steps read texts set earlier in the same call, so the order of
	/// assignments matters.
	/// </summary>
	internal void RefreshLocalizedUi(bool reloadChildren)
	{
		// The separators' visibility is captured before the try, so finally can give each line
		// back exactly the state it had, whatever happens in between.
		bool[] array = new bool[4]
		{
			separatorLine0.Visible,
			separatorLine1.Visible,
			separatorLine2.Visible,
			separatorLine3.Visible
		};
		try
		{
			// isProcessingMouse stays true for the whole refresh and is set back to false in
			// finally.
			isProcessingMouse = true;
			// Each panel suspended here is resumed in finally. toolbarDecorator is suspended first
			// and resumed last, so the outer layout runs once, after all inner panels have
			// resumed.
			toolbarDecorator.SuspendLayout();
			Commands.SuspendLayout();
			toolbarPanel0.SuspendLayout();
			toolbarPanel1.SuspendLayout();
			toolbarPanel2.SuspendLayout();
			toolbarPanel4.SuspendLayout();
			toolbarPanel3.SuspendLayout();
			toolbarPanel5.SuspendLayout();
			ImportExport.SuspendLayout();
			toolbarPanel6.SuspendLayout();
			toolbarPanel7.SuspendLayout();
			// The separators stay hidden while captions change width, and finally restores them
			// from the saved array.
			separatorLine0.Visible = false;
			separatorLine1.Visible = false;
			separatorLine2.Visible = false;
			separatorLine3.Visible = false;
			Name = Localizer2.GetLocalizedString("471");
			lblLocation.Text = null;
			lblTime.Text = Localizer2.GetLocalizedString("910") + AppConstants.ColonSeparator();
			btnRotate.Text = Localizer2.GetLocalizedString("1963");
			label5.Text = Localizer2.GetLocalizedString("3275") + AppConstants.ColonSeparator();
			label4.Text = Localizer2.GetLocalizedString("2146");
			label2.Text = Localizer2.GetLocalizedString("2213");
			chkReverse.Text = Localizer2.GetLocalizedString("2214");
			label12.Text = Localizer2.GetLocalizedString("2146");
			btnTranslate.Text = Localizer2.GetLocalizedString("1961");
			label8.Text = Localizer2.GetLocalizedString("2215");
			label9.Text = Localizer2.GetLocalizedString("2146");
			label11.Text = Localizer2.GetLocalizedString("2213");
			lblSnapLayer.Text = Localizer2.GetLocalizedString("2216");
			lblSnapDist.Text = Localizer2.GetLocalizedString("2217");
			lblMode.Text = Localizer2.GetLocalizedString("8344") + AppConstants.ColonSeparator();
			// The Tag keeps a copy of the localized mode caption, colon included.
			lblMode.Tag = lblMode.Text;
			// This keeps at least 6 pixels between the label and the text box by moving the label
			// left, never right. Example: txtSnapDist at X=200 and a 120-wide label at X=90 give a
			// right edge of 210, and 216 > 200, so the label moves to X=200-6-120=74.
			if (lblSnapDist.Bounds.Right + 6 > txtSnapDist.Location.X)
			{
				lblSnapDist.Location = new Point(txtSnapDist.Location.X - 6 - lblSnapDist.Width, lblSnapDist.Location.Y);
			}
			btnStraighten.Text = Localizer2.GetLocalizedString("8892");
			// Most tooltips follow this pattern: a bold title, two line breaks, then the body
			// text, passed through TaskDialog.FormatTooltip. command2 and command3 below use the
			// same markup without FormatTooltip.
			saveCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2228")) + Localizer2.GetLocalizedString("2229"));
			saveCommand.Properties.Text = Localizer2.GetLocalizedString("218");
			command1.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2230")) + Localizer2.GetLocalizedString("2231"));
			command1.Properties.Text = Localizer2.GetLocalizedString("199");
			command10.Properties.Text = Localizer2.GetLocalizedString("2232") + "...";
			command2.Properties.Text = Localizer2.GetLocalizedString("2234");
			command2.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", command2.Properties.Text) + Localizer2.GetLocalizedString("10394");
			command3.Properties.Text = Localizer2.GetLocalizedString("442");
			command3.Properties.TooltipText = string.Format("<b>{0}</b><br/><br/>", command3.Properties.Text) + Localizer2.GetLocalizedString("10395");
			command7.Properties.Text = Localizer2.GetLocalizedString("2235");
			command8.Properties.Text = Localizer2.GetLocalizedString("2236");
			command9.Properties.Text = Localizer2.GetLocalizedString("7779") + "...";
			command4.Properties.Text = Localizer2.GetLocalizedString("165");
			command4.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("10396")) + Localizer2.GetLocalizedString("10397"));
			command5.Properties.Text = Localizer2.GetLocalizedString("872");
			command6.Properties.Text = Localizer2.GetLocalizedString("159") + "...";
			exitEditCommand.Properties.Text = Localizer2.GetLocalizedString("1619");
			exitEditCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", exitEditCommand.Properties.Text) + Localizer2.GetLocalizedString("2241"));
			command39.Properties.Text = Localizer2.GetLocalizedString("2242");
			command39.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", command39.Properties.Text) + Localizer2.GetLocalizedString("2243"));
			command15.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2244")) + Localizer2.GetLocalizedString("2245"));
			command15.Properties.Text = Localizer2.GetLocalizedString("1285");
			// In French, command15's caption is cut to its first six characters plus a period.
			// Substring(0, 6) needs the French text to have at least six characters.
			if (Localizer2.GetLanguage() == Localizer2.Languages.French)
			{
				command15.Properties.Text = command15.Properties.Text.Substring(0, 6) + ".";
			}
			editCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2246")) + Localizer2.GetLocalizedString("2247"));
			editCommand.Properties.Text = Localizer2.GetLocalizedString("599");
			drawCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2248")) + Localizer2.GetLocalizedString("2249"));
			drawCommand.Properties.Text = Localizer2.GetLocalizedString("37");
			command18.Properties.Text = Localizer2.GetLocalizedString("2250");
			// The tooltip body joins several localized strings in sequence; command21 below does
			// the same with four.
			command18.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2251")) + Localizer2.GetLocalizedString("2252") + Localizer2.GetLocalizedString("2253") + Localizer2.GetLocalizedString("2254"));
			command19.Properties.Text = Localizer2.GetLocalizedString("2251");
			command20.Properties.Text = Localizer2.GetLocalizedString("2255");
			command21.Properties.Text = Localizer2.GetLocalizedString("2256");
			command21.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2257")) + Localizer2.GetLocalizedString("2258") + Localizer2.GetLocalizedString("2259") + Localizer2.GetLocalizedString("2260") + Localizer2.GetLocalizedString("2261"));
			command22.Properties.Text = Localizer2.GetLocalizedString("2262");
			command23.Properties.Text = Localizer2.GetLocalizedString("2263");
			command24.Properties.Text = Localizer2.GetLocalizedString("2264");
			command25.Properties.Text = Localizer2.GetLocalizedString("2265");
			discardCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2266")) + Localizer2.GetLocalizedString("2267"));
			discardCommand.Properties.Text = Localizer2.GetLocalizedString("2052");
			command35.Properties.Text = Localizer2.GetLocalizedString("2268");
			command35.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", command35.Properties.Text) + Localizer2.GetLocalizedString("2269"));
			command36.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2270")) + Localizer2.GetLocalizedString("2271"));
			command36.Properties.Text = Localizer2.GetLocalizedString("2272");
			animateCommand.Properties.Text = Localizer2.GetLocalizedString("2172");
			animateCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2273")) + Localizer2.GetLocalizedString("2274"));
			command38.Properties.Text = Localizer2.GetLocalizedString("2275");
			command38.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2276")) + Localizer2.GetLocalizedString("2277"));
			command27.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2278")) + Localizer2.GetLocalizedString("2279"));
			command27.Properties.Text = Localizer2.GetLocalizedString("2280");
			command28.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2281")) + Localizer2.GetLocalizedString("2282"));
			command28.Properties.Text = Localizer2.GetLocalizedString("312");
			command29.Properties.Text = Localizer2.GetLocalizedString("84");
			command29.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("2283")) + Localizer2.GetLocalizedString("2284"));
			command30.Properties.Text = Localizer2.GetLocalizedString("2288");
			command30.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", command30.Properties.Text) + Localizer2.GetLocalizedString("2289"));
			command31.Properties.Text = Localizer2.GetLocalizedString("451");
			command31.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", command31.Properties.Text) + Localizer2.GetLocalizedString("2290"));
			clipboardCommand.Properties.Text = Localizer2.GetLocalizedString("993");
			clipboardCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", clipboardCommand.Properties.Text) + Localizer2.GetLocalizedString("2291"));
			command33.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", Localizer2.GetLocalizedString("669")) + Localizer2.GetLocalizedString("2292"));
			command33.Properties.Text = Localizer2.GetLocalizedString("35");
			// Same French shortening as command15, here to four characters plus a period, so the
			// text must have at least four characters.
			if (Localizer2.GetLanguage() == Localizer2.Languages.French)
			{
				command33.Properties.Text = command33.Properties.Text.Substring(0, 4) + ".";
			}
			command41.Properties.Text = Localizer2.GetLocalizedString("488") + "...";
			command43.Properties.Text = Localizer2.GetLocalizedString("2294");
			command53.Properties.Text = Localizer2.GetLocalizedString("9099");
			command44.Properties.Text = Localizer2.GetLocalizedString("2295");
			command45.Properties.Text = Localizer2.GetLocalizedString("2296");
			command46.Properties.Text = Localizer2.GetLocalizedString("2297");
			command42.Properties.Text = Localizer2.GetLocalizedString("1045") + "...";
			command47.Properties.Text = Localizer2.GetLocalizedString("2228") + "...";
			// The chained assignment gives command48 and command51 the same caption; command49 and
			// command52 work the same way on the next line.
			command48.Properties.Text = (command51.Properties.Text = Localizer2.GetLocalizedString("2299"));
			command49.Properties.Text = (command52.Properties.Text = Localizer2.GetLocalizedString("243"));
			command54.Properties.Text = Localizer2.GetLocalizedString("10918") + "...";
			command55.Properties.Text = Localizer2.GetLocalizedString("1294") + "...";
			command56.Properties.Text = Localizer2.GetLocalizedString("10265") + "...";
			command57.Properties.Text = Localizer2.GetLocalizedString("2304");
			command58.Properties.Text = Localizer2.GetLocalizedString("2305");
			command59.Properties.Text = Localizer2.GetLocalizedString("2306");
			command60.Properties.Text = Localizer2.GetLocalizedString("2307");
			command61.Properties.Text = Localizer2.GetLocalizedString("5160");
			command62.Properties.Text = Localizer2.GetLocalizedString("10453");
			command63.Properties.Text = Localizer2.GetLocalizedString("10454");
			command64.Properties.Text = Localizer2.GetLocalizedString("10455");
			command65.Properties.Text = Localizer2.GetLocalizedString("10456");
			command66.Properties.Text = Localizer2.GetLocalizedString("10457");
			command67.Properties.Text = Localizer2.GetLocalizedString("10458");
			command68.Properties.Text = Localizer2.GetLocalizedString("13");
			command69.Properties.Text = Localizer2.GetLocalizedString("2308");
			command70.Properties.Text = Localizer2.GetLocalizedString("2309");
			command71.Properties.Text = Localizer2.GetLocalizedString("10266");
			command72.Properties.Text = Localizer2.GetLocalizedString("2310");
			command73.Properties.Text = Localizer2.GetLocalizedString("703") + "...";
			command50.Properties.Text = Localizer2.GetLocalizedString("2228") + "...";
			// These four captions come from RunoffLabel, FlowLabel, LossesLabel and SnowLabel.
			// Their tooltip bodies are entries 0 to 3 of ColumnLabels(), so that call must return
			// at least four items; it is called once for each tooltip.
			stepBackCommand.Properties.Text = RunoffLabel();
			stepBackCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", stepBackCommand.Properties.Text) + ColumnLabels()[0]);
			moveCommand.Properties.Text = FlowLabel();
			moveCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", moveCommand.Properties.Text) + ColumnLabels()[1]);
			stepForwardCommand.Properties.Text = LossesLabel();
			stepForwardCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", stepForwardCommand.Properties.Text) + ColumnLabels()[2]);
			rewindCommand.Properties.Text = SnowLabel();
			rewindCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", rewindCommand.Properties.Text) + ColumnLabels()[3]);
			loopCommand.Properties.Text = Localizer2.GetLocalizedString("2218");
			loopCommand.Properties.TooltipText = TaskDialog.FormatTooltip(string.Format("<b>{0}</b><br/><br/>", loopCommand.Properties.Text) + Localizer2.GetLocalizedString("2219"));
			navigateCommand.Properties.Text = (navigateToolCommand.Properties.Text = Localizer2.GetLocalizedString("2221"));
			digitizeCommand.Properties.Text = (digitizeToolCommand.Properties.Text = Localizer2.GetLocalizedString("2222"));
			finishShapeCommand.Properties.Text = Localizer2.GetLocalizedString("2223");
			cancelShapeCommand.Properties.Text = Localizer2.GetLocalizedString("2224");
			undoCommand.Properties.Text = (applyEditCommand.Properties.Text = Localizer2.GetLocalizedString("2225"));
			popupButtonCommand.Properties.Text = Localizer2.GetLocalizedString("1967");
			showPointNumbersCommand.Properties.Text = Localizer2.GetLocalizedString("2226");
			dissolveCommand.Properties.Text = Localizer2.GetLocalizedString("2227");
			cancelSplitCommand.Properties.Text = Localizer2.GetLocalizedString("32");
			command26.Properties.Text = Localizer2.GetLocalizedString("2220");
			editShapesCommand.Properties.Text = Localizer2.GetLocalizedString("599");
			translateCommand.Properties.Text = Localizer2.GetLocalizedString("1961");
			rotateCommand.Properties.Text = Localizer2.GetLocalizedString("1963");
			command96.Properties.Text = Localizer2.GetLocalizedString("1965");
			command97.Properties.Text = Localizer2.GetLocalizedString("1967");
			command98.Properties.Text = Localizer2.GetLocalizedString("1969");
			command99.Properties.Text = Localizer2.GetLocalizedString("1971");
			command103.Properties.Text = Localizer2.GetLocalizedString("1973");
			closeSplitCommand.Properties.Text = Localizer2.GetLocalizedString("2877");
			command105.Properties.Text = Localizer2.GetLocalizedString("2286");
			// This copies closeSplitCommand's caption, so it must stay after that command's text
			// is assigned above.
			confirmSplitCommand.Properties.Text = closeSplitCommand.Properties.Text;
			straightenCommand.Properties.Text = Localizer2.GetLocalizedString("8892");
			simplifyCommand.Properties.Text = Localizer2.GetLocalizedString("592");
			densifyCommand.Properties.Text = Localizer2.GetLocalizedString("10636");
			snapControl.ApplyLocalizedText();
			overlayCheckBox.Text = Localizer2.GetLocalizedString("10640");
			AppHelpers.ResizeCheckBoxToText(overlayCheckBox);
			clipboard.ApplyLocalizedText();
			// The localized text loses its last character, then "..." is appended; for example
			// "abc:" becomes "abc...". Text of one character or less is kept whole, so "x" becomes
			// "x...". The same key also captions lblSnapLayer above, in full.
			string text = Localizer2.GetLocalizedString("6626");
			if (text.Length > 1)
			{
				text = text.Substring(0, text.Length - 1);
			}
			command11.Properties.Text = text + "...";
			text = Localizer2.GetLocalizedString("2216");
			if (text.Length > 1)
			{
				text = text.Substring(0, text.Length - 1);
			}
			snapLayerCommand.Properties.Text = text + "...";
			text = Localizer2.GetLocalizedString("7233");
			if (text.Length > 1)
			{
				text = text.Substring(0, text.Length - 1);
			}
			command13.Properties.Text = text + "...";
			command14.Properties.Text = Localizer2.GetLocalizedString("6015") + "...";
			// For English only, these captions are title-cased. This must come after every one of
			// them, including the "..." ones, has received its final text.
			if (Localizer2.GetLanguage() == Localizer2.Languages.English)
			{
				command26.Properties.Text = AppHelpers.TitleCaseWords(command26.Properties.Text);
				command41.Properties.Text = AppHelpers.TitleCaseWords(command41.Properties.Text);
				command47.Properties.Text = AppHelpers.TitleCaseWords(command47.Properties.Text);
				command50.Properties.Text = AppHelpers.TitleCaseWords(command50.Properties.Text);
				command19.Properties.Text = AppHelpers.TitleCaseWords(command19.Properties.Text);
				command20.Properties.Text = AppHelpers.TitleCaseWords(command20.Properties.Text);
				command11.Properties.Text = AppHelpers.TitleCaseWords(command11.Properties.Text);
				snapLayerCommand.Properties.Text = AppHelpers.TitleCaseWords(snapLayerCommand.Properties.Text);
				command13.Properties.Text = AppHelpers.TitleCaseWords(command13.Properties.Text);
				command14.Properties.Text = AppHelpers.TitleCaseWords(command14.Properties.Text);
				command68.Properties.Text = AppHelpers.TitleCaseWords(command68.Properties.Text);
			}
			// moveCommand is disabled on every refresh, whatever state it had before.
			moveCommand.Enabled = false;
			// The compact width starts at a base of 248 and adds the measured width of each of the
			// 14 commands below. Example: 14 commands of 50 each give 248+700=948.
			compactToolbarWidth = 248;
			NCommand[] measuredCommands = new NCommand[14]
			{
				exitEditCommand,
				command39,
				saveCommand,
				command1,
				command2,
				command15,
				editCommand,
				drawCommand,
				discardCommand,
				command35,
				command36,
				animateCommand,
				command38,
				command29
			};
			// Widths are measured with a Graphics object for the Commands bar's window and with
			// Commands.Font, which is the font the toolbar draws with.
			Graphics graphics = Graphics.FromHwnd(Commands.Handle);
			for (int num = 0; num < measuredCommands.Length; num++)
			{
				compactToolbarWidth += MeasureCommandWidth(graphics, measuredCommands[num]);
			}
			// The full width starts 12 below the compact width (+12-24) and adds the clipboard and
			// command33 buttons. Example: 948 becomes 936, then 936+60+40=1036 if those two
			// measure 60 and 40.
			fullToolbarWidth = compactToolbarWidth + 12 - 24;
			fullToolbarWidth += MeasureCommandWidth(graphics, clipboardCommand);
			fullToolbarWidth += MeasureCommandWidth(graphics, command33);
			// mainForm is filled lazily from AppContext.MainForm. If it is still null, the menu
			// fonts keep whatever they had, and PopulateCommandGroup, which reads mainForm,
			// depends on this having succeeded.
			if (mainForm == null)
			{
				mainForm = AppContext.MainForm;
			}
			if (mainForm != null)
			{
				exitEditCommand.Properties.MenuOptions.Font = mainForm.Font;
				discardCommand.Properties.MenuOptions.Font = mainForm.Font;
				command2.Properties.MenuOptions.Font = mainForm.Font;
				command21.Properties.MenuOptions.Font = mainForm.Font;
				command18.Properties.MenuOptions.Font = mainForm.Font;
			}
			// The dictionary is replaced on each refresh and filled from editCommand's subcommands
			// whose Tag is an EditModes value. Subcommands without such a tag are skipped. Two
			// subcommands with the same tag would make Add throw, which ends the refresh at this
			// point; finally still runs.
			editModeNames = new System.Collections.Generic.Dictionary<EditModes, string>();
			foreach (NCommand command in editCommand.Commands)
			{
				object tag = command.Properties.Tag;
				if (tag is EditModes)
				{
					EditModes key = (EditModes)tag;
					editModeNames.Add(key, command.Properties.Text);
				}
			}
			AppHelpers.ResizeCheckAndRadioButtons(pnlMove);
			legend.LocalizeCommands();
			infoLabel.Text = Localizer2.GetLocalizedString("5166");
			// Only when reloadChildren is true are the header favorite and the split form
			// re-localized.
			if (reloadChildren)
			{
				headerControl.UpdateFavorite(Localizer2.GetLocalizedString("9100"), Localizer2.GetLocalizedString("471"));
				shapeSplitForm.LocalizeText();
			}
			// hintMessage, statusMessage and detailsHeader are stored as strings; detailsHeader
			// ends with a colon and CRLF, so text can follow on the next line.
			hintMessage = Localizer2.GetLocalizedString("9847");
			statusMessage = Localizer2.GetLocalizedString("10117");
			cancelCommand.Properties.Text = Localizer2.GetLocalizedString("32");
			detailsHeader = Localizer2.GetLocalizedString("89") + AppConstants.ColonSeparator() + "\r\n";
			splitLayerCheckBox.Text = Localizer2.GetLocalizedString("10069");
			AppHelpers.ResizeCheckAndRadioButtons(splitPanel);
			lblMaxDistance.Text = Localizer2.GetLocalizedString("10641") + AppConstants.ColonSeparator();
			btnSimplify.Text = Localizer2.GetLocalizedString("592");
			btnUndoSimplify.Text = Localizer2.GetLocalizedString("5854");
			// The layer and unit labels for simplify and densify start empty after each refresh.
			lblLayerToSimplify.Text = (lblUnits.Text = string.Empty);
			// The densify panel reuses the captions already set for simplify (lblMaxDistance here,
			// btnUndoSimplify two lines below), so these lines depend on that order.
			lblMaxDensifyDistance.Text = lblMaxDistance.Text;
			btnDensify.Text = Localizer2.GetLocalizedString("10636");
			btnUndoDensify.Text = btnUndoSimplify.Text;
			lblLayerToDensify.Text = (lblDencifyUnits.Text = string.Empty);
			// LayoutMainPanels runs after all captions and check boxes are resized, so it sees the
			// new text sizes.
			LayoutMainPanels();
			AppHelpers.AddMnemonicUnderlines(exitEditCommand);
		}
		catch
		{
		}
		finally
		{
			// The finally block restores state in reverse: panels resume, separators get back
			// their saved visibility, and toolbarDecorator resumes last.
			isProcessingMouse = false;
			Commands.ResumeLayout();
			toolbarPanel0.ResumeLayout();
			toolbarPanel1.ResumeLayout();
			toolbarPanel2.ResumeLayout();
			toolbarPanel4.ResumeLayout();
			toolbarPanel3.ResumeLayout();
			toolbarPanel5.ResumeLayout();
			ImportExport.ResumeLayout();
			toolbarPanel6.ResumeLayout();
			toolbarPanel7.ResumeLayout();
			separatorLine0.Visible = array[0];
			separatorLine1.Visible = array[1];
			separatorLine2.Visible = array[2];
			separatorLine3.Visible = array[3];
			toolbarDecorator.ResumeLayout();
		}
	}

	/// <summary>
	/// The width is the text's measured width in Commands.Font, truncated to an int, plus 12 pixels
	/// of padding, with a floor of 38. Example: 20.7 gives 20+12=32, which is raised to 38; 80.4
	/// gives 92. Empty text gives 12, which also becomes 38.
	/// </summary>
	private int MeasureCommandWidth(Graphics graphics, NCommand command)
	{
		int num = (int)graphics.MeasureString(command.Properties.Text, Commands.Font).Width;
		num += 12;
		if (num < 38)
		{
			num = 38;
		}
		return num;
	}

	/// <summary>
	/// Empties parentCommand's submenu and refills it with the shared edit commands, then sets each
	/// one's Enabled state. Because the same command objects are reused, calling this for another
	/// parent changes the enabled state seen by every parent that holds them. Enabled states are
	/// computed fresh on each call.
	/// </summary>
	internal void PopulateCommandGroup(NCommand parentCommand, bool includeDefault)
	{
		parentCommand.Commands.Clear();
		// With includeDefault, command26 comes first and editShapesCommand is marked as beginning
		// a group after it. BeginGroup is only set here.
		if (includeDefault)
		{
			parentCommand.Commands.Add(command26);
			editShapesCommand.Properties.BeginGroup = true;
		}
		// The same thirteen commands are added on every call, and only their Enabled flags change.
		// editShapesCommand and command26 are never disabled here.
		ListBoxExtensions.AddCommands(parentCommand.Commands, new NCommand[] { editShapesCommand, translateCommand, rotateCommand, command96, command97, command98, command99, straightenCommand, simplifyCommand, densifyCommand, command103, closeSplitCommand, command105 });
		// flag becomes true only when the current layer is a TGIS_LayerVector and
		// AppHelpers.HasSelectedShapes reports a selection. A non-vector layer or no layer leaves
		// vectorLayer null.
		bool flag = false;
		TGIS_LayerVector vectorLayer = null;
		// mainForm is read without a null check, so RefreshLocalizedUi or other code must have set
		// it before this runs.
		if (mainForm.GetCurrentLayer() != null)
		{
			if (mainForm.GetCurrentLayer() is TGIS_LayerVector currentLayer)
			{
				vectorLayer = currentLayer;
				flag = AppHelpers.HasSelectedShapes(vectorLayer);
			}
		}
		// Translate depends on the selection alone, whether or not FormMain.IsNetworkLoaded is
		// true.
		translateCommand.Enabled = flag;
		// When no network is loaded, or the current layer is not a vector layer, every command
		// below is disabled. Only translate, editShapesCommand and command26 keep their own rules.
		if (FormMain.IsNetworkLoaded)
		{
			if (vectorLayer == null)
			{
				rotateCommand.Enabled = false;
				command96.Enabled = false;
				command97.Enabled = false;
				command98.Enabled = false;
				command99.Enabled = false;
				command103.Enabled = false;
				closeSplitCommand.Enabled = (command105.Enabled = false);
				straightenCommand.Enabled = false;
				simplifyCommand.Enabled = (densifyCommand.Enabled = false);
			}
			else
			{
				// Rotate needs both VectorLayerExtensions.HasDefaultShapeBit32 on the layer and a
				// selection.
				rotateCommand.Enabled = VectorLayerExtensions.HasDefaultShapeBit32(vectorLayer) && flag;
				// command96 is enabled only for polygon layers. The next three commands are
				// enabled for any vector layer.
				command96.Enabled = vectorLayer.DefaultShapeType == TGIS_ShapeType.Polygon;
				command97.Enabled = true;
				command98.Enabled = true;
				command99.Enabled = true;
				// isModelLayer comes from the layer's name: its index from GetLayerNameIndex is
				// passed to IsLayerTypeEnabled.
				bool isModelLayer = mainForm.IsLayerTypeEnabled(mainForm.GetLayerNameIndex(vectorLayer.Name));
				// command103 and the closeSplitCommand/command105 pair are never enabled together:
				// isModelLayer turns on one and off the other. The pair also requires a non-empty
				// GisViewer.
				command103.Enabled = isModelLayer;
				closeSplitCommand.Enabled = (command105.Enabled = (!GisViewer.IsEmpty && !isModelLayer));
				// Straighten needs a selection on a line layer. Simplify and densify accept arc
				// or polygon layers and need no selection.
				straightenCommand.Enabled = flag && vectorLayer.DefaultShapeType == TGIS_ShapeType.Arc;
				simplifyCommand.Enabled = (densifyCommand.Enabled = vectorLayer.DefaultShapeType == TGIS_ShapeType.Arc || vectorLayer.DefaultShapeType == TGIS_ShapeType.Polygon);
			}
		}
		else
		{
			rotateCommand.Enabled = false;
			command96.Enabled = false;
			command97.Enabled = false;
			command98.Enabled = false;
			command99.Enabled = false;
			command103.Enabled = false;
			closeSplitCommand.Enabled = (command105.Enabled = false);
			straightenCommand.Enabled = false;
			simplifyCommand.Enabled = false;
			densifyCommand.Enabled = false;
		}
	}
}
