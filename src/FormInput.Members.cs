using System.Collections.Generic;

/// <summary>
/// Other names under which callers set up the input dialog and read its result.
/// </summary>
public partial class FormInput
{
	internal string string_0
	{
		get { return this.ResultText; }
		set { this.ResultText = value; }
	}

	internal string InputText
	{
		get { return this.ResultText; }
		set { this.ResultText = value; }
	}

	internal bool bool_1
	{
		get { return this.showCancel; }
		set { this.showCancel = value; }
	}

	internal bool IsRequired
	{
		get { return this.showCancel; }
		set { this.showCancel = value; }
	}

	internal bool RequireInput
	{
		get { return this.showCancel; }
		set { this.showCancel = value; }
	}

	internal bool EditMode
	{
		get { return this.showCancel; }
		set { this.showCancel = value; }
	}

	internal bool bool_2
	{
		get { return this.useCombo; }
		set { this.useCombo = value; }
	}

	internal bool AllowMultiline
	{
		get { return this.useCombo; }
		set { this.useCombo = value; }
	}

	internal List<string> list_0
	{
		get { return this.comboItems; }
		set { this.comboItems = value; }
	}

	/// <summary>When set, the dialog can be left with Cancel, giving no value.</summary>
	internal bool AllowEmpty
	{
		get { return this.showCancel; }
		set { this.showCancel = value; }
	}
}
