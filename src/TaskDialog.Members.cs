/*
 * Gives the task dialog many alternative entry points that all forward to a few members for adding
 * buttons, formatting text, configuring and displaying. Configuring and displaying are separate
 * calls. A caller configures through a name such as SetText, SetContent or Configure, then shows
 * the dialog through a parameterless name such as Show or Execute, which returns ShowDialog's
 * integer result.
 */
using System.Drawing;
using Nevron.UI.WinForm.Controls;

/// <summary>
/// Other names under which callers reach the task dialog's members.
/// </summary>
public sealed partial class TaskDialog
{
  /// <summary>
  /// Returns VerificationChecked as it stands at the moment of the call.
  /// </summary>
  public bool IsVerificationChecked() => VerificationChecked;

  public void SetWidth(int width) => PreferredWidth = width;

  /// <summary>
  /// If dialog is null, the help topic is dropped without any error.
  /// </summary>
  public void SetHelpTopic(int topic) => dialog?.SetHelpTopic(topic);

  /// <summary>
  /// All six of these names add a button in the same way through AddButtonWithDetail; the chosen
  /// name does not change the result.
  /// </summary>
  public void AddCommandLink(int id, Image image, string heading, string detail) => AddButtonWithDetail(id, image, heading, detail);

  public void AddCommand(int id, Image image, string heading, string detail) => AddButtonWithDetail(id, image, heading, detail);

  public void AddCommandButton(int id, Image image, string heading, string detail) => AddButtonWithDetail(id, image, heading, detail);

  public void AddOption(int id, Image image, string heading, string detail) => AddButtonWithDetail(id, image, heading, detail);

  public void AddVerificationButton(int id, Image image, string heading, string detail) => AddButtonWithDetail(id, image, heading, detail);

  public void IconDown(int id, Image image, string heading, string detail) => AddButtonWithDetail(id, image, heading, detail);

  /// <summary>
  /// All four formatting names return the same WrapWithFont result for the same text.
  /// </summary>
  public static string FormatTooltip(string text) => WrapWithFont(text);

  public static string FormatContent(string text) => WrapWithFont(text);

  public static string FormatText(string text) => WrapWithFont(text);

  public static string ConvertText(string text) => WrapWithFont(text);

  public static string EnabledItem(string heading, string detail) => BuildHeadedText(heading, detail);

  public static string FormatEnabledItem(string heading, string detail) => BuildHeadedText(heading, detail);

  /// <summary>
  /// These differ from EnabledItem and FormatEnabledItem only in going through the grayscale
  /// builder.
  /// </summary>
  public static string DisabledItem(string heading, string detail) => BuildHeadedTextGrayscale(heading, detail);

  public static string FormatDisabledItem(string heading, string detail) => BuildHeadedTextGrayscale(heading, detail);

  /// <summary>
  /// These three names pass no details text and use the shorter ConfigureDialog.
  /// </summary>
  public void SetText(string title, string text, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialog(title, text, predefinedButtons, defaultButtonId);

  public void SetMessage(string title, string text, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialog(title, text, predefinedButtons, defaultButtonId);

  public void Init(string title, string text, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialog(title, text, predefinedButtons, defaultButtonId);

  public void SetContent(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  public void Configure(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  /// <summary>
  /// Like the other Configure, with an image shown beside the content instead of a details text.
  /// </summary>
  public void Configure(string title, string heading, Image image, TaskDialogButtons predefinedButtons, int defaultButtonId)
  {
    // details is passed as null, so only the heading is set. The image is applied after
    // configuration, and a null image leaves dialog.Content.Image as configuration set it.
    ConfigureDialogWithDetails(title, heading, null, predefinedButtons, defaultButtonId);
    if (image != null)
      dialog.Content.Image = image;
  }

  public void Setup(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  public void SetOptions(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  public void Initialize(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  /// <summary>
  /// Display, and the five-argument Show, Run and ShowTaskDialog, only configure the dialog; they
  /// display nothing and return no result.
  /// </summary>
  public void Display(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  public void Show(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  public void Run(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  public void ShowTaskDialog(string title, string heading, string details, TaskDialogButtons predefinedButtons, int defaultButtonId) => ConfigureDialogWithDetails(title, heading, details, predefinedButtons, defaultButtonId);

  /// <summary>
  /// Each parameterless name calls ShowDialog and returns its integer result.
  /// </summary>
  public int Show() => ShowDialog();

  public int show() => ShowDialog();

  public int Run() => ShowDialog();

  public int Execute() => ShowDialog();

  public int ShowModal() => ShowDialog();

  public int ShowAndWait() => ShowDialog();

  public int ShowAndGetChoice() => ShowDialog();

  public int ShowAndGetResult() => ShowDialog();

  public int ShowChoice() => ShowDialog();

  public int ShowTaskDialog() => ShowDialog();

  /// <summary>
  /// These two also call ShowDialog, so each call shows the dialog again instead of reading a
  /// stored choice.
  /// </summary>
  public int GetSelectedIndex() => ShowDialog();

  public int GetSelectedButton() => ShowDialog();

  /// <summary>
  /// url and text are passed on to SetFooterLink unchanged.
  /// </summary>
  public void SetHelpLink(string url, string text) => SetFooterLink(url, text);
}
