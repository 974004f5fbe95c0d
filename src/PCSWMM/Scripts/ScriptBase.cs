/*
 * Provides the shared plumbing for script commands: folder locations for user scripts and the
 * Python library, a static project provider, and error text prefixed with the command's Python
 * call. Subclasses override GetMethodBody and Run, and SetError combines the two so a failure
 * reads as call text, a colon, then the message. ScriptReplace applies an expression to one field
 * of the current layer. It validates the layer and field, parses the expression with a parser
 * chosen by field type, and picks all or only selected shapes. It then leaves evaluation and
 * writing to FormReplace, recording failures as its error instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using TatukGIS.NDK;
using PCSWMM.LyrProp;

namespace PCSWMM.Scripts {
  /// <summary>
  /// Base class of python scripts.
  /// </summary>
  internal class ScriptBase {
    internal const string Ext_py = ".py";

    /// <summary>
    /// Both folders are cached on first use and stay null until then.
    /// </summary>
    static string scriptFolder = null;
    static string libFolder = null;

    internal static string ScriptFolder {
      get {
        if (scriptFolder == null) {
          initFolder();
        }
        // Recreates the folder if it was removed after the path was cached.
        if (!Directory.Exists(scriptFolder))
          Directory.CreateDirectory(scriptFolder);
        return scriptFolder;
      }
    }
    internal static string LibFolder {
      get {
        if (libFolder==null) {
          // The library folder sits beside the executable: an executable in folder X gives X\Lib.
          string path = Application.ExecutablePath;
          path = Path.GetDirectoryName(path);
          if (!path.EndsWith(@"\"))
            path += @"\";
          libFolder = path + "Lib";
        }

        return libFolder;
      }
    }

    /// <summary>
    /// Static, so it is shared by every script; the constructor fills it only when empty, and
    /// SetMainform replaces it for all scripts.
    /// </summary>
    protected static IProjectProvider mainForm;
    internal FileRegistry Series => mainForm?.GetContext();
    internal string ErrorMsg { get; private set; }

    internal ScriptBase() {
      if (mainForm == null)
        mainForm = AppContext.MainForm;
    }

    public void SetMainform(IProjectProvider main) {
      mainForm = main;
    }

    internal virtual string GetMethodBody() {
      return string.Empty;
    }

    internal virtual void Run() {
      //do nothing.
    }
    protected void SetError(string message) {
      // Builds call text, ": " and the message with trailing whitespace trimmed, e.g.
      // "pcpy.AddLayer('x', 'Point'): Invalid layer file path: x"; a null message leaves just the
      // prefix and ": ".
      ErrorMsg = GetMethodBody() + ": " + message?.TrimEnd();
    }

    protected bool ValidateSWMM5Project() {
        if (mainForm.GetProject() == null) {
            SetError(Localizer2.GetLocalizedString("8315"));
            return false;
        }
        return true;
    }
    protected bool ValidateEPANETProject() {
      if (mainForm.GetEpanetProject() == null) {
        SetError(ModelConstants.ToLegacyTitle(Localizer2.GetLocalizedString("2514"),true));
        return false;
      }
      return true;
    }

    static void initFolder() {
      // The trailing separator lets GetScriptPath append a script name directly.
      scriptFolder = Path.Combine(AppHelpers.GetAppDataDirectory(), "Scripts") + Path.DirectorySeparatorChar;
      if (!Directory.Exists(scriptFolder))
        Directory.CreateDirectory(scriptFolder);
    }

    /// <summary>
    /// Get path of the custom script.
    /// </summary>
    /// <param name="scriptName"></param>
    /// <returns></returns>
    internal static string GetScriptPath(string scriptName) {
      // .pyb names are combined with the folder as given; other names get .py appended, so "clean"
      // becomes ScriptFolder + "clean.py".
      if (PybFile.Instance.IsPyb(scriptName))
        return Path.Combine(ScriptFolder, scriptName);
      return ScriptFolder + scriptName +Ext_py;
    }
  }

  /// <summary>
  /// Replace attriute in a layer.
  /// </summary>
  internal class ScriptReplace : ScriptBase {
    private string dstField;
    private string expression;
    private bool replaceAll;

    internal ScriptReplace(string dstField, string expression, bool replaceAll) {
      this.dstField = dstField;
      this.expression = expression;
      this.replaceAll = replaceAll;
    }

    internal override string GetMethodBody() {
      // replaceAll is formatted with bool.ToString, giving True or False in the call text.
      return "pcpy" + string.Format(".Map.replace('{0}', '{1}', {2})", dstField, expression, replaceAll);
    }

    /// <summary>
    /// Any exception is caught and recorded through SetError, so Run never throws.
    /// </summary>
    internal override void Run() {
      try {
        if (!validateField(out TatukGIS.NDK.TGIS_LayerVector currLayer))
          return;
        ExpressionParser expr = getExpression(currLayer);
        if (expr == null)
          return;

        List<long> layerUids;
        if (replaceAll)
          layerUids = AppHelpers.GetAllShapeIds(currLayer);
        else
          layerUids = AppHelpers.GetSelectedShapeIds(currLayer);
        // An empty id list, such as nothing being selected when replaceAll is false, records an
        // error and stops.
        if (layerUids.Count == 0) {
          SetError(string.Format(Localizer2.GetLocalizedString("1110"), currLayer.Name));
          return;
        }

        List<bool> listOfValues = new List<bool>();
        List<int> listOfIndices = new List<int>();
        FormReplace.CollectFieldFlags(currLayer, dstField, listOfValues, listOfIndices);

        int numShapesWhichFailed;
        ObjectEntry[] listOfResults = FormReplace.BuildResults(listOfIndices, listOfValues, currLayer, layerUids, dstField, expr, out numShapesWhichFailed);

        StringBuilder messageBox = new StringBuilder();
        FormReplace.ApplyToLayer(listOfResults, listOfValues, listOfIndices, currLayer, dstField, messageBox);
        if (messageBox.Length > 0)
          SetError(messageBox.ToString());
        
      } catch (Exception error) {
        SetError(error.Message);
      }
    }

    private bool validateField(out TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector) {
      tgis_LayerVector = getCurrentLayer();
      if (tgis_LayerVector == null)
        return false;

      // Makes the destination field editable when it exists; a missing field is reported later by
      // getExpression.
      TField.FindField(tgis_LayerVector, dstField)?.EnsureEditable();
      return true;
    }

    private TatukGIS.NDK.TGIS_LayerVector getCurrentLayer() {
      FormMain form1 = AppContext.MainForm;

      TatukGIS.NDK.TGIS_LayerVector currLayer = null;
      if(form1.GetCurrentLayer() is TatukGIS.NDK.TGIS_LayerVector)
        currLayer = (TatukGIS.NDK.TGIS_LayerVector)form1.GetCurrentLayer();
      if (currLayer == null) {
        SetError(Localizer2.GetLocalizedString("697"));
        return null;
      }
      // For layers whose name the main form knows, the Name field (matched ignoring case and
      // surrounding spaces) cannot be replaced.
      if(form1.IsKnownLayerName(currLayer.Name)&& AppHelpers.EqualsIgnoreCaseTrimmed(dstField, "Name")) {
        SetError("Cannot replace name field.");
        return null;
      }
      return currLayer;
    }

    private ExpressionParser getExpression(TatukGIS.NDK.TGIS_LayerVector tgis_LayerVector) {
      if (tgis_LayerVector == null)
        return null;

      int fldIndex = tgis_LayerVector.FindFieldInternal(dstField);
      if (fldIndex < 0) {
        string errorString = Localizer2.GetLocalizedString("6090");
        errorString = string.Format(errorString, dstField, tgis_LayerVector.Caption);
        SetError(errorString);
        return null;
      }

      var srcFldInfo = tgis_LayerVector.FieldInfo(fldIndex);

      ExpressionParser parser;
      // Float and Number fields are parsed with AttributeNode and all other types with
      // FunctionParser; the expression is split into lines and rejoined before parsing.
      if (srcFldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Float ||
          srcFldInfo.FieldType == TatukGIS.NDK.TGIS_FieldType.Number)
        parser = new AttributeNode(null);
      else
        parser = new FunctionParser();

      parser.ParseText(FormReplace.JoinExpressionLines(PCSWMM.User_Controls.TExpressionFavorite.SplitLines(expression)));

      if (parser.HasError()) {
        SetError(parser.ErrorMessage());
        return null;
      }
      return parser;
    }
  }
}
