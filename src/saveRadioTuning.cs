/// <summary>
/// Shows a popup in which the user types or picks a name under which the sensitivity form stores a
/// test location. The caller fills existingNames and savedName before showing it, and the Load
/// handler moves them into the combo box. Saving trims the text, rejects an empty name, and asks
/// before overwriting a name the form already holds. It then closes the popup and calls
/// SaveTestLocation.
/// </summary>
public class saveRadioTuning : MyPopup
{
  private FormSensitivity sensitivityForm;
  internal System.Collections.Generic.List<string> existingNames;
  internal string savedName;
  private System.ComponentModel.IContainer components;
  private Nevron.UI.WinForm.Controls.NButton btnSave;
  private ComboBoxWithDefaultText cmb;
  private System.Windows.Forms.Label label1;

  public saveRadioTuning(FormSensitivity formSensitivity)
  {
    this.sensitivityForm = formSensitivity;
    this.InitializeComponent();
    this.btnSave.Text = Localizer2.GetLocalizedString("6314");
    this.label1.Text = Localizer2.GetLocalizedString("22");
    this.Title = Localizer2.GetLocalizedString("6315");
    this.Load += new System.EventHandler(this.saveRadioTuning_Load);
    this.btnSave.Renderer = (Nevron.UI.WinForm.Controls.NUIRenderer)new ButtonThemeRenderer(this.btnSave);
    LayoutHelpers.FitClientToButton(this.btnSave, this);
  }

  private void saveRadioTuning_Load(object sender, System.EventArgs e)
  {
    // existingNames must be set before the popup loads; a null list makes ToArray throw.
    object[] objArray = this.existingNames.ToArray();
    this.cmb.AddItems(objArray);
    this.cmb.Text = this.savedName;
    this.cmb.Focus();
    this.cmb.EditControl.SelectAll();
    this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
    this.BackColor = Nevron.UI.WinForm.Controls.NUIManager.Palette.Control;
    Nevron.UI.WinForm.Controls.NUIManager.ApplyPalette((System.Windows.Forms.Control) this);
  }

  private void btnSave_Click(object sender, System.EventArgs e)
  {
    string text = this.cmb.Text;
    if (text != null)
      text = text.Trim();
    if (string.IsNullOrEmpty(text))
    {
      FormMessage.ShowTextWithIcon(Localizer2.GetLocalizedString("6316"), System.Windows.Forms.MessageBoxIcon.Hand);
      this.cmb.Focus();
    }
    else
    {
      // If the user declines to overwrite, the popup stays open with the typed text unchanged.
      if (this.sensitivityForm.HasSavedLocation(text) && FormMessage.ShowTextWithKindAndIcon(string.Format(Localizer2.GetLocalizedString("1302"), (object) text), MessageButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) != PCSWMM.Utility.DlgResult.Yes)
        return;
      this.savedName = text;
      // savedName is updated even when there is no popup to close, but in that case nothing is
      // saved.
      if (this.popup == null)
        return;
      this.ClosePopup();
      this.sensitivityForm.SaveTestLocation(text);
    }
  }

  /// <summary>
  /// Returns the trimmed text without any check, so the result may be empty or null.
  /// </summary>
  public string GetEnteredName()
  {
    string text = this.cmb.Text;
    if (text != null)
      text = text.Trim();
    return text;
  }

  protected override void Dispose(bool disposing)
  {
    if (disposing && this.components != null)
      this.components.Dispose();
    base.Dispose(disposing);
  }

  private void InitializeComponent()
  {
    this.btnSave = new Nevron.UI.WinForm.Controls.NButton();
    this.cmb = new ComboBoxWithDefaultText();
    this.label1 = new System.Windows.Forms.Label();
    this.SuspendLayout();
    this.btnSave.Location = new System.Drawing.Point(195, 68);
    this.btnSave.Name = "btnSave";
    this.btnSave.Size = new System.Drawing.Size(75, 23);
    this.btnSave.TabIndex = 62;
    this.btnSave.Text = "Store";
    this.cmb.DefaultText = (string) null;
    this.cmb.Editable = true;
    this.cmb.ListProperties.CheckBoxDataMember = "";
    this.cmb.ListProperties.DataSource = (object) null;
    this.cmb.ListProperties.DisplayMember = "";
    this.cmb.Location = new System.Drawing.Point(6, 43);
    this.cmb.Name = "cmb";
    this.cmb.Size = new System.Drawing.Size(264, 19);
    this.cmb.TabIndex = 60;
    this.label1.AutoSize = true;
    this.label1.Location = new System.Drawing.Point(3, 27);
    this.label1.Name = "label1";
    this.label1.Size = new System.Drawing.Size(38, 13);
    this.label1.TabIndex = 61;
    this.label1.Text = "Name:";
    this.AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
    this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
    this.Controls.Add((System.Windows.Forms.Control) this.btnSave);
    this.Controls.Add((System.Windows.Forms.Control) this.cmb);
    this.Controls.Add((System.Windows.Forms.Control) this.label1);
    this.Name = "saveRadioTuning";
    this.Size = new System.Drawing.Size(279, 97);
    this.Controls.SetChildIndex((System.Windows.Forms.Control) this.label1, 0);
    this.Controls.SetChildIndex((System.Windows.Forms.Control) this.cmb, 0);
    this.Controls.SetChildIndex((System.Windows.Forms.Control) this.btnSave, 0);
    this.ResumeLayout(false);
    this.PerformLayout();
  }
}
