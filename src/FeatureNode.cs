/*
 * Holds a single name for an item that can be sorted, and can write that name after a localized
 * prefix into a rich text box.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Nevron.UI.WinForm.Controls;

[DebuggerDisplay("Name = {Name}")]
internal class FeatureNode : INamed, IComparable
{
	private readonly string name;

	public string Name => name;

	internal FeatureNode(string name)
	{
		this.name = name;
	}

	internal void ShowInRichTextBox(NRichTextBox richTextBox)
	{
		((Control)richTextBox).Text = Localizer2.GetLocalizedString("22") + Name + "\r\n";
	}

	/// <summary>
	/// Orders by name with string.Compare, and ranks this node before any target that is not a
	/// FeatureNode.
	/// </summary>
	public int CompareTo(object target)
	{
		FeatureNode obj = target as FeatureNode;
		if (obj != null)
		{
			return string.Compare(Name, obj.Name);
		}
		return -1;
	}
}
