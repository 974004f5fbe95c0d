using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Web;
using System.Windows.Forms;
using Nevron.GraphicsCore;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// An instance of this class provides a decent and highly customizable view of a task dialog.
/// </summary>
public sealed partial class TaskDialog : IDisposable
{
  private Form owner;
  private GDialog0 dialog;
  private List<NPushButtonElement> buttons;
  private bool verificationChecked;
  private bool isOpen;

  /// <summary>
  /// Whether the verification check box was checked when the dialog closed.
  /// </summary>
  public bool VerificationChecked => verificationChecked;

  /// <summary>
  /// The PreferredWidth property.
  /// </summary>
  public int PreferredWidth
  {
    get
    {
      // After ShowDialog the dialog is null, so this reads 0 and the setter does nothing.
      return dialog == null ? 0 : dialog.PreferredWidth;
    }
    set
    {
      if (dialog == null)
        return;
      dialog.PreferredWidth = value;
    }
  }

  public bool IsOpen { get => isOpen; }

  public int DefaultButtonId
  {
    // Reads and writes go through dialog.DefaultButtonId. The Configure methods set
    // dialog.DefaultButtonId directly.
    get => dialog == null ? 0 : dialog.DefaultButtonId;
    set
    {
      if (dialog != null)
        dialog.DefaultButtonId = value;
    }
  }

  /// <summary>
  /// Construction method.
  /// </summary>
  public TaskDialog(Form ownerForm)
  {
    owner = ownerForm;
    verificationChecked = false;
    dialog = new GDialog0();
    // 468 is scaled by the horizontal display scaling.
    dialog.PreferredWidth = AppHelpers.ScaleHorizontal(468);
    buttons = new List<NPushButtonElement>();
  }

  public void Dispose()
  {
    if (dialog != null)
      ((NDisposableObject)dialog).Dispose();
    buttons.Clear();
    buttons = null;
  }

  /// <summary>
  /// Sets text of the verification line.
  /// </summary>
  public void SetVerificationText(string text)
  {
    dialog.Verification.Text = text;
  }

  /// <summary>
  /// Adds a large user button.
  /// </summary>
  public void AddButton(int id, Image image, string text)
  {
    NPushButtonElement nbuttonElement = new NPushButtonElement
    {
      Id = id,
      TreatAsOneEntity = false,
      ImageAlign = ContentAlignment.MiddleLeft,
      TextAlign = ContentAlignment.MiddleLeft,
      Image = image
    };
    // Without an image no ImageSize is set here. AddButtonWithDetail falls back to 48 x 48
    // instead.
    if (image != null)
      nbuttonElement.ImageSize = new NSize(image.Width, image.Height);
    nbuttonElement.ContentAlign = ContentAlignment.MiddleLeft;
    nbuttonElement.Style.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
    nbuttonElement.Text = text;
    nbuttonElement.ContentAlign = ContentAlignment.MiddleLeft;
    buttons.Add(nbuttonElement);
  }

  /// <summary>
  /// Adds a large user button with a heading and a detail text.
  /// </summary>
  public void AddButtonWithDetail(int id, Image image, string heading, string detail)
  {
    NPushButtonElement nbuttonElement = new NPushButtonElement();
    if (image != null)
      nbuttonElement.ImageSize = new NSize(image.Width, image.Height);
    else
      nbuttonElement.ImageSize = new NSize(48, 48);
    nbuttonElement.Id = id;
    nbuttonElement.TreatAsOneEntity = false;
    nbuttonElement.ImageAlign = ContentAlignment.MiddleLeft;
    nbuttonElement.ContentAlign = ContentAlignment.MiddleLeft;
    nbuttonElement.TextAlign = ContentAlignment.MiddleLeft;
    nbuttonElement.Image = image;
    nbuttonElement.Style.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
    nbuttonElement.Text = TaskDialog.BuildHeadedText(heading, detail);
    nbuttonElement.ContentAlign = ContentAlignment.MiddleLeft;
    // Minimum height is the image height after vertical scaling, or 48 before scaling when no
    // image is given.
    nbuttonElement.MinimumSize = new NSize(0, AppHelpers.ScaleVertical(nbuttonElement.ImageSize.Height));
    buttons.Add(nbuttonElement);
  }

  /// <summary>
  /// Wraps the text in the UI font when the language is Chinese.
  /// </summary>
  public static string WrapWithFont(string text)
  {
    // Only Chinese text is wrapped; other languages get the text back unchanged.
    if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
      text = string.Format("<font face='{0}' size='{1}'>{2}</font>", Localizer2.GetFontName(), (object)Localizer2.GetUiFont().Size, text);
    return text;
  }

  public static string WrapWithFontSize(string text, float size)
  {
    if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
      text = string.Format("<font face='{0}' size='{1}'>{2}</font>", Localizer2.GetFontName(), (object)size, text);
    return text;
  }

  /// <summary>
  /// Heading and detail are inserted as markup without encoding. An empty heading gives the detail
  /// alone. Otherwise a transparent shape 3 high sits between heading and detail.
  /// </summary>
  public static string BuildHeadedText(string heading, string detail)
  {
    string hex = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);

    string str;
    if (string.IsNullOrEmpty(heading))
    {
      if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
        str = string.Format("<font face='{0}' size='10' color='{1}'>{2}</font>", (object)Localizer2.GetFontName(), (object)hex, (object)detail);
      else
        str = string.Format("<font color='{0}'>{1}</font>", (object)hex, (object)detail);
    }
    else if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
      str = string.Format("<font face='{3}' size='13' color='{0}'>{1}</font><br/><shape shape='0' size='2000,3' color='transparent'></shape><font face='{3}' size='10' color='{0}'>{2}</font>", new object[4]
      {
        hex,
        heading,
        detail,
        Localizer2.GetFontName()
      });
    else
      str = string.Format("<font size='11' color='{0}'>{1}</font><br/><shape shape='0' size='2000,3' color='transparent'></shape><font color='{0}'>{2}</font>", (object)hex, (object)heading, (object)detail);
    return str;
  }

  public static string BuildHeadedTextGrayscale(string heading, string detail)
  {
    // Same layout as BuildHeadedText but without the spacer shape, and with the text colour turned
    // grey.
    string hex = AppHelpers.ColorToHex(NColorHelper.ToGrayScale(NUIManager.Palette.ControlText));
    string str;
    if (Localizer2.GetLanguage() == Localizer2.Languages.Chinese)
      str = string.Format("<font face='{3}' size='13' color='{0}'>{1}</font><br/><font face='{3}' size='10' color='{0}'>{2}</font>", new object[4]
      {
        hex,
        heading,
        detail,
        Localizer2.GetFontName()
      });
    else
      str = string.Format("<font size='11' color='{0}'>{1}</font><br/><font color='{0}'>{2}</font>", (object)hex, (object)heading, (object)detail);
    return str;
  }

  /// <summary>
  /// Sets the title, the content text, the predefined buttons and the default button.
  /// </summary>
  public void ConfigureDialog(
    string title,
    string text,
    TaskDialogButtons predefinedButtons,
    int defaultButtonId)
  {
    dialog.Title = title;
    dialog.PredefinedButtons = predefinedButtons;
    NLabelElement content = dialog.Content;
    content.Style.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
    content.Text = TaskDialog.WrapWithFontSize(text, 12f);
    dialog.DefaultButtonId = defaultButtonId;
  }

  /// <summary>
  /// Sets the title, a bold heading, the details text, the predefined buttons and the default button.
  /// </summary>
  public void ConfigureDialogWithDetails(
    string title,
    string heading,
    string details,
    TaskDialogButtons predefinedButtons,
    int defaultButtonId)
  {
    dialog.Title = title;
    dialog.PredefinedButtons = predefinedButtons;
    NLabelElement content = dialog.Content;
    if (!string.IsNullOrEmpty(heading))
    {
      string hex = AppHelpers.ColorToHex(NUIManager.Palette.ControlText);
      content.Style.TextRenderingHint = TextRenderingHint.ClearTypeGridFit;
      string format = "<font size='11' color='{0}'><b>{1}</b></font>";
      content.Text = string.Format(format, (object)hex, (object)heading);
    }
    if (!string.IsNullOrEmpty(details))
    {
      // Checked before encoding, because encoding turns "<br/>" into "&lt;br/&gt;". Only those
      // line breaks are restored; any other markup shows as text.
      bool flag = details.IndexOf("<br/>") >= 0;
      details = HttpUtility.HtmlEncode(details);
      if (flag)
        details = details.Replace("&lt;br/&gt;", "<br/>");
      // The heading stays unencoded, and a blank line separates it from the details.
      content.Text = content.Text != null ? content.Text + "<br/><br/>" + details : details;
    }
    content.Text = TaskDialog.WrapWithFontSize(content.Text, 12f);
    // Text width plus 28, capped at 1024, and it only ever widens the dialog: 700 gives 728, 1100
    // gives 1024.
    int width = content.PreferredSize.Width + 28;
    if (width > 1024)
      width = 1024;
    if (PreferredWidth < width)
      PreferredWidth = width;
    dialog.DefaultButtonId = defaultButtonId;
  }

  /// <summary>
  /// Shows the dialog.
  /// </summary>
  public int ShowDialog()
  {
    // Returned unchanged when Show throws.
    int result = 2;
    Form form = owner;
    isOpen = true;
    try
    {
      dialog.LargeUserButtons = buttons.ToArray();
      if (form == null)
        form = AppContext.MainForm;
      // The dialog is owned by the form only on the form's UI thread. Otherwise, or with no form,
      // it is shown centred on the screen.
      if (form != null && !form.InvokeRequired)
      {
        result = dialog.Show(form);
      }
      else
      {
        dialog.DisplayPosition = TaskDialogDisplayPosition.ScreenCenter;
        result = dialog.Show();
      }
      // Read before disposal. The dialog is then disposed and set to null, so an instance shows
      // only once; configuring it afterwards throws NullReferenceException.
      verificationChecked = dialog.Verification != null && dialog.Verification.CheckState == CheckState.Checked;
      ((NDisposableObject)dialog).Dispose();
      dialog = null;
      isOpen = false;
    }
    catch (Exception ex)
    {
      isOpen = false;
      AppHelpers.ShowErrorDialog(ex, null);
    }
    return result;
  }

  /// <summary>
  /// set Footer of task dialog.
  /// </summary>
  public void SetFooterLink(string url, string text)
  {
    // Both are encoded so markup characters in them appear as text, not as tags.
    url = HttpUtility.HtmlEncode(url);
    text = HttpUtility.HtmlEncode(text);
    text = string.Format("<a href = '{0}'>", (object)url) + text + "</a>";
    dialog.Footer.Text = text;
    dialog.Footer.Image = (Image)PCSWMM.Properties.Resources.help;
    dialog.Footer.ImageSize = new NSize(16, 16);
    // Each call adds another handler, so calling twice opens the link twice.
    dialog.Footer.HyperLinkClick += new NHyperLinkEventHandler(OnFooterLinkClick);
  }

  private void OnFooterLinkClick(object sender, NHyperLinkEventArgs e) => AppHelpers.OpenFileInBackground(e.Url);
}
