/*
 * Provides a "?" help control in two forms. The first is a standalone toolbar holding one command
 * that opens a fixed help topic, placed in the top right corner of a host control by AttachTo. The
 * second is a "?" command added to an existing toolbar by AddToToolbar; it carries its topic
 * number in the command's Tag and is handled by a shared static click handler.
 */
using Nevron.GraphicsCore;
using Nevron.UI.WinForm.Controls;
using System;
using System.Drawing;
using System.Windows.Forms;

public class HelpButton : StyledToolbar
{
    public HelpButton()
    {
        // -1 until AttachTo assigns a topic.
        this.helpTopic = -1;
        // Anchoring to top and right keeps the button in the host's corner when the host is
        // resized.
        this.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.DefaultCommandStyle = CommandStyle.Text;
        this.Name = "barHelp";
        this.optionsPopupCommand = HelpButton.CreateHelpCommand();
        this.optionsPopupCommand.Click += this.optionsPopupCommand_Click;
        this.Commands.Add(this.optionsPopupCommand);
    }

    private static NCommand CreateHelpCommand()
    {
        return new NCommand
        {
            Properties = 
            {
                Text = "?",
                TooltipHeading = false,
                TooltipText = Localizer2.GetLocalizedString("2393")
            }
        };
    }

    internal static HelpButton AttachTo(Control control, int topic)
    {
        HelpButton button = new HelpButton();
        control.Controls.Add(button);
        button.helpTopic = topic;
        // Placed after being added to the host, flush with the right edge of the host's client
        // area.
        button.Location = new Point(control.ClientRectangle.Width - button.Width, 0);
        return button;
    }

    internal static void AddToToolbar(NToolbar toolbar, int topic)
    {
        NCommand ncommand = HelpButton.CreateHelpCommand();
        // The topic travels in Tag, so one static handler serves every toolbar that gets this
        // command.
        ncommand.Properties.Tag = topic;
        ncommand.Properties.Style = CommandStyle.Text;
        ncommand.Click += HelpButton.HelpCommand_Click;
        toolbar.Commands.Add(ncommand);
    }

    private static void HelpCommand_Click(object sender, CommandEventArgs e)
    {
        try
        {
            NCommand ncommand = (NCommand)sender;
            // Commands whose Tag is not an int are ignored.
            if (ncommand.Properties.Tag is int)
            {
                HelpAwareForm.OpenHelpTopic((int)ncommand.Properties.Tag);
            }
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    private void optionsPopupCommand_Click(object sender, CommandEventArgs e)
    {
        HelpAwareForm.OpenHelpTopic(this.helpTopic);
    }

    private int helpTopic;

    private NCommand optionsPopupCommand;
}
