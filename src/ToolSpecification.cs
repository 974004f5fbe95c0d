/*
 * Holds one tool's caption, specification text, tool type and sort order. On construction, one
 * trailing character is dropped from the specification when it ends with
 * AppConstants.SentenceEnd().
 */
using Nevron.UI.WinForm.Controls;
using PCSWMM.Enums;
using System.Diagnostics;

#nullable disable

[DebuggerDisplay("{Caption}: {Specification}")]
internal class ToolSpecification
{
  internal string Caption;
  internal string Specification;
  internal TToolsType ToolsType;
  private int sortOrder;

  public int GetSortOrder() => this.sortOrder;

  internal void SetSortOrder(int value) => this.sortOrder = value;

  /// <summary>
  /// If the caller gives no sortOrder, it is -1.
  /// </summary>
  internal ToolSpecification(string caption, string specification, TToolsType toolsType, int sortOrder = -1)
  {
    this.Caption = caption;
    this.Specification = specification;
    this.ToolsType = toolsType;
    this.SetSortOrder(sortOrder);
    this.TrimSentenceEnd();
  }

  private void TrimSentenceEnd()
  {
    if (this.Specification == null || !this.Specification.EndsWith(AppConstants.SentenceEnd()))
      return;
    // Cuts exactly one character, whatever the length of the SentenceEnd string. A null
    // Specification is left as is.
    this.Specification = this.Specification.Substring(0, this.Specification.Length - 1);
  }
}
