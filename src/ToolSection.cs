/*
 * Groups tool specifications under a section name and a direction kind. BuildCommand turns the
 * section into a parent menu command with one child per item. Every child shares the given click
 * handler and carries its tool type in Tag, so the handler can tell the tools apart.
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using System.Diagnostics;

#nullable disable

[DebuggerDisplay("{SectionName}: {Items.Length}")]
internal class ToolSection
{
  internal string SectionName;
  internal ToolSpecification[] Items;
  /// <summary>
  /// The kind is set only from the constructor, through SetKind.
  /// </summary>
  private DirectionKind kind;

  internal DirectionKind GetKind() => this.kind;

  private void SetKind(DirectionKind value) => this.kind = value;

  internal ToolSection(string sectionName, ToolSpecification[] items, DirectionKind kind)
  {
    this.SectionName = sectionName;
    this.Items = items;
    this.SetKind(kind);
  }

  internal NCommand BuildCommand(CommandEventHandler clickHandler)
  {
    // The parent command's Tag holds the section itself, and the parent gets no click handler.
    // Each child's caption gets "..." appended.
    NCommand ncommand1 = new DefaultSizeCommand();
    ncommand1.Properties.Text = this.SectionName;
    ncommand1.Properties.Tag = (object) this;
    for (int index = 0; index < this.Items.Length; ++index)
    {
      NCommand ncommand2 = new NCommand();
      ncommand2.Properties.Text = this.Items[index].Caption + "...";
      ncommand2.Properties.Tag = (object) this.Items[index].ToolsType;
      ncommand2.Click += clickHandler;
      ncommand1.Commands.Add(ncommand2);
    }
    return ncommand1;
  }
}
