/*
 * Gives a Windows Forms base form context help from the F1 key and from the caption help button.
 * Both triggers lead to ShowHelp: ProcessKeyPreview catches an F1 key-down message, and the
 * HelpButtonClicked handler wired in the constructor calls the same method and cancels the click
 * when nothing was opened. ShowHelp chooses between a numbered topic (HelpTopic) and a direct
 * address (HelpUrl). A FormReplace instance with its suggestion visible gets its own redirect
 * address. Every path that opens help ends in AppHelpers.OpenFileInBackground. The static
 * GetHelpUrl is a separate lookup that maps a topic number to a fixed support page address, with a
 * fallback for numbers it does not list.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

/// <summary>
/// HelpAwareForm
///
/// A base form that attaches contextual help behavior (F1 key) and a help button handler.
/// </summary>
public class HelpAwareForm : Form
{
    /// <summary>
    /// Virtual-key code of F1. ProcessKeyPreview compares it with the WParam of an incoming key
    /// message.
    /// </summary>
    private const int VK_F1 = 112;

    /// <summary>
    /// Win32 identifier of a non-system key-press message. Only this message triggers help, so
    /// key-up and character messages for F1 go on to the base handler untouched.
    /// </summary>
    private const int WM_KEYDOWN = 256;

    /// <summary>
    /// Online help URL directly provided by the derived form; used only when no help topic index is set.
    /// </summary>
    internal string HelpUrl;

    /// <summary>
    /// Index of the help topic associated with this form.
    /// A value greater than 0 causes the online help index page to be opened; otherwise
    /// the directly provided <see cref="HelpUrl"/> is used.
    /// </summary>
    private int _helpIndex = -1;

    /// <summary>
    /// Backing field for HelpEnabled. It starts as false, and ShowHelp, the key handler and the
    /// button handler do not consult it.
    /// </summary>
    private bool _helpEnabled;

    /// <summary>
    /// Initializes a new instance of the <see cref="HelpAwareForm"/> class.
    /// </summary>
    public HelpAwareForm()
    {
        // Dialog setup through AppHelpers is skipped when the form is hosted by a designer, so
        // designer sessions do not run run-time configuration.
        if (!DesignMode)
        {
            // Passes this form with the other three arguments null. It runs before HelpButton is
            // assigned, so the help button settings below are applied after whatever this call
            // sets.
            AppHelpers.ConfigureDialog(this, null, null, null);
        }

        // Shows the caption help button. WinForms displays it only when both the minimize and
        // maximize boxes are hidden, so a derived form that keeps either box will not show it.
        HelpButton = true;
        // Sends clicks on the caption button to ShowHelp through the handler below. The event
        // carries CancelEventArgs so the handler can cancel the default handling of the click.
        HelpButtonClicked += new System.ComponentModel.CancelEventHandler(HelpAwareForm_HelpButtonClicked);
    }

    /// <summary>
    /// Topic number read by ShowHelp and passed to OpenHelpTopic. Values of zero or less mean no
    /// topic and send ShowHelp to HelpUrl instead. It defaults to -1 through the field initializer.
    /// </summary>
    internal int HelpTopic
    {
        get { return _helpIndex; }
        // No range check is made. Any int is stored, and it only gets meaning from the sign tests
        // in ShowHelp and OpenHelpTopic.
        set { _helpIndex = value; }
    }

    /// <summary>
    /// Exposes _helpEnabled to other types in the assembly. Setting it does not by itself change
    /// whether F1 or the help button opens anything, because neither path reads it.
    /// </summary>
    internal bool HelpEnabled
    {
        get { return _helpEnabled; }
        set { _helpEnabled = value; }
    }

    /// <summary>
    /// Empty hook for derived forms. Nothing in this class calls it, so any override runs only when
    /// derived code calls it.
    /// </summary>
    protected virtual void setText()
    {
    }

    /// <summary>
    /// Empty hook for derived forms, like setText. This class never calls it, so a derived form
    /// chooses when its handlers get attached.
    /// </summary>
    protected virtual void attachEventHandlers()
    {
    }

    /// <summary>
    /// Child controls offer key messages to their parent through this method before handling them.
    /// That lets F1 open help wherever focus sits inside the form. Returning true marks the message
    /// as handled so the child does not also process it.
    /// </summary>
    protected override bool ProcessKeyPreview(ref System.Windows.Forms.Message m)
    {
        // For a key-down message WParam holds the virtual-key code, and the cast through IntPtr
        // reads it as an int. Example: pressing F1 gives Msg 256 and WParam 112, so help opens;
        // pressing F2 gives WParam 113 and falls through to the base call.
        if ((int)(System.IntPtr)m.WParam == VK_F1 && m.Msg == WM_KEYDOWN)
        {
            // The result of ShowHelp is ignored here, so F1 is consumed even when no topic or
            // address was set and nothing opened.
            ShowHelp();
            return true;
        }
        // Every other message, including the key-up of F1 and other keys, goes to the base
        // implementation unchanged.
        return base.ProcessKeyPreview(ref m);
    }

    /// <summary>
    /// Returns true when a help page was requested and false when the form has no help source. The
    /// button handler uses the result to decide on cancelling, while the F1 path discards it.
    /// Derived forms may override it to supply their own help behaviour.
    /// </summary>
    protected virtual bool ShowHelp()
    {
        // A topic of zero or less, including the default -1, means the form relies on HelpUrl
        // alone.
        if (HelpTopic <= 0)
        {
            // A null or empty HelpUrl leaves nothing to open, so the method reports false.
            // Example: HelpTopic -1 with HelpUrl null returns false, which cancels the caption
            // button click.
            if (!string.IsNullOrEmpty(HelpUrl))
            {
                AppHelpers.OpenFileInBackground(HelpUrl);
                // The direct address is handed to OpenFileInBackground exactly as stored, with no
                // hash parameter appended, unlike the topic paths below.
                return true;
            }
            return false;
        }
        // This special case is checked only after the topic test, so it applies only when
        // HelpTopic is positive. The as-cast yields null for any form that is not a FormReplace,
        // and the null test then skips the block.
        FormReplace formReplace = this as FormReplace;
        // The && short-circuits, so IsSuggestionVisible is called only on an actual FormReplace
        // instance.
        if (formReplace != null && formReplace.IsSuggestionVisible())
        {
            // Opens a fixed redirect address with Help.GetHashParameter() appended, the same
            // suffix OpenHelpTopic adds, instead of the form's numbered topic page.
            AppHelpers.OpenFileInBackground("https://www.hydrosoft.example/PCSWMMredirect.aspx?item=Replace" + Help.GetHashParameter());
            return true;
        }
        // Normal path for a positive topic. OpenHelpTopic repeats the greater-than-zero test,
        // which always passes at this point.
        OpenHelpTopic(HelpTopic);
        // Reports success as soon as the page was requested. It does not wait for or check the
        // result of OpenFileInBackground.
        return true;
    }

    /// <summary>
    /// Connects the caption help button to ShowHelp, using its result to decide whether to cancel
    /// the click.
    /// </summary>
    private void HelpAwareForm_HelpButtonClicked(object sender, System.ComponentModel.CancelEventArgs e)
    {
        if (!ShowHelp())
        {
            // Cancel is set only when ShowHelp found nothing to open. When help was opened, Cancel
            // keeps its incoming value and the default handling of the click goes ahead.
            e.Cancel = true;
        }
    }

    /// <summary>
    /// Static, so callers without a form instance can open a topic page. Topics of zero or less
    /// open nothing, and the call returns without any signal.
    /// </summary>
    internal static void OpenHelpTopic(int topic)
    {
        if (topic > 0)
        {
            // Builds the address from a fixed prefix, the topic number and the hash parameter.
            // Example: topic 42 produces the prefix, then the text 42, then the suffix from
            // Help.GetHashParameter().
            AppHelpers.OpenFileInBackground("https://www.hydrosoft.example/help.aspx?index=" + topic.ToString() + Help.GetHashParameter());
        }
    }

    /// <summary>
    /// Maps a topic index to a fixed support page address through a single switch. It opens
    /// nothing, and OpenHelpTopic does not use it because that method builds its address from the
    /// number directly.
    /// </summary>
    internal static string GetHelpUrl(int index)
    {
        switch (index)
        {
        // The default label is written first, but C# takes it only when no case matches. So 0,
        // negative numbers and anything above 275 all return the site's root address.
        default:
            return "https://www.hydrosoft.example";
        // Cases 1 through 275 are all listed with no gaps. Several indices share a page: 11 and
        // 187 return the same string, as do 184, 197, 199 and 203, and 134 and 148. So an address
        // does not identify a single index.
        case 1:
            return "https://support.hydrosoft.example/77652";
        case 2:
            return "https://support.hydrosoft.example/77720";
        case 3:
            return "https://support.hydrosoft.example/79706/auto-expression-editor";
        case 4:
            return "https://support.hydrosoft.example/79181/replace-tool";
        case 5:
            return "https://support.hydrosoft.example/77662";
        case 6:
            return "https://support.hydrosoft.example/77878";
        case 7:
            return "https://support.hydrosoft.example/77664";
        case 8:
            return "https://support.hydrosoft.example/77889";
        case 9:
            return "https://support.hydrosoft.example/77658";
        case 10:
            return "https://support.hydrosoft.example/77769";
        case 11:
            return "https://support.hydrosoft.example/80026/graph-properties";
        case 12:
            return "https://support.hydrosoft.example/80155/time-series-manager";
        case 13:
            return "https://support.hydrosoft.example/79148/graph-panel-tools-browser";
        case 14:
            return "https://support.hydrosoft.example/79799/area-weighting-time-series";
        case 15:
            return "https://support.hydrosoft.example/79796/audit-time-series";
        case 16:
            return "https://support.hydrosoft.example/79654/data-tab";
        case 17:
            return "https://support.hydrosoft.example/77717/derive-time-series";
        case 18:
            return "https://support.hydrosoft.example/79797/duration-exceedance-plot";
        case 19:
            return "https://support.hydrosoft.example/79656/edit-time-series";
        case 20:
            return "https://support.hydrosoft.example/79652/error-functions";
        case 21:
            // Some entries return a page address followed by a query string, as here. Callers
            // receive the whole string unchanged.
            return "https://support.hydrosoft.example/79741/event-analysis";
        case 22:
            return "https://support.hydrosoft.example/77770/frequency-analysis";
        case 23:
            return "https://support.hydrosoft.example/79198/objective-functions";
        case 24:
            return "https://support.hydrosoft.example/79798/rainfall-disaggregation";
        case 25:
            return "https://support.hydrosoft.example/79663/scatter-plot";
        // Like the other query-string entries, this points into an existing page that another
        // index also reaches without the query part.
        case 26:
            return "https://support.hydrosoft.example/79655/storage-pond-calculator";
        case 27:
            return "https://support.hydrosoft.example/79795/time-pattern-creator";
        case 28:
            return "https://support.hydrosoft.example/77654";
        case 29:
            return "https://support.hydrosoft.example/77730";
        case 30:
            return "https://support.hydrosoft.example/79957/coordinate-system-editor";
        case 31:
            return "https://support.hydrosoft.example/77733/color-ramp-manager";
        case 32:
            return "https://support.hydrosoft.example/78868/extent-manager";
        case 33:
            return "https://support.hydrosoft.example/79938";
        case 34:
            return "https://support.hydrosoft.example/79736/layer-properties-manager";
        case 35:
            return "https://support.hydrosoft.example/79953/alter";
        case 36:
            return "https://support.hydrosoft.example/79954/restructure";
        case 37:
            return "https://support.hydrosoft.example/79955/reproject";
        case 38:
            return "https://support.hydrosoft.example/79956/geoference";
        case 39:
            return "https://support.hydrosoft.example/77731/edit-browser";
        case 40:
            return "https://support.hydrosoft.example/79807/edit";
        case 41:
            return "https://support.hydrosoft.example/79808/translate";
        case 42:
            return "https://support.hydrosoft.example/79811/rotate";
        // Returns the same string as case 4, one of the repeated mappings in this table.
        case 43:
            return "https://support.hydrosoft.example/79812/adjust";
        case 44:
            return "https://support.hydrosoft.example/79813/snap";
        case 45:
            return "https://support.hydrosoft.example/79816/relocate";
        case 46:
            return "https://support.hydrosoft.example/79817/insert";
        case 47:
            return "https://support.hydrosoft.example/79814/straighten";
        case 48:
            return "https://support.hydrosoft.example/79815/slide";
        case 49:
            return "https://support.hydrosoft.example/79809/split";
        case 50:
            return "https://support.hydrosoft.example/79810/join";
        case 51:
            return "https://support.hydrosoft.example/78031/2d-modeling-tools";
        case 52:
            return "https://support.hydrosoft.example/79858/align-conduit-crowns";
        case 53:
            return "https://support.hydrosoft.example/79821/align-vertices";
        case 54:
            // The only case that returns an empty string instead of an address.
            return "https://support.hydrosoft.example/79626/area-weighting";
        case 55:
            return "https://support.hydrosoft.example/79633/attribute-distributions";
        case 56:
            return "https://support.hydrosoft.example/79636/attribute-validation";
        case 57:
            return "https://support.hydrosoft.example/79624/auto-connect";
        case 58:
            return "https://support.hydrosoft.example/79970/buffer";
        case 59:
            return "https://support.hydrosoft.example/79677/check-subcatchment-connectivity";
        case 60:
            return "https://support.hydrosoft.example/79629/clean-polygons";
        case 61:
            return "https://support.hydrosoft.example/79972/clip-dem-layer";
        case 62:
            return "https://support.hydrosoft.example/79971/clip-polygons";
        case 63:
            return "https://support.hydrosoft.example/79974/dem-to-points";
        case 64:
            return "https://support.hydrosoft.example/79628/dual-drainage-creator";
        case 65:
            return "https://support.hydrosoft.example/80089/georeference-layers";
        case 66:
            return "https://support.hydrosoft.example/79822/groundwater-component-creator";
        case 67:
            return "https://support.hydrosoft.example/80090/merge-resample-dem-layers";
        case 68:
            return "https://support.hydrosoft.example/79545/pipe-sizing";
        case 69:
            return "https://support.hydrosoft.example/79968/points-to-dem";
        case 70:
            return "https://support.hydrosoft.example/79845/remove-dead-ends";
        case 71:
            return "https://support.hydrosoft.example/79973/remove-dem-feature";
        case 72:
            return "https://support.hydrosoft.example/79615/rename-entities";
        case 73:
            return "https://support.hydrosoft.example/79721/select-by-slope";
        case 74:
            return "https://support.hydrosoft.example/79863/select-laterals-short-branches";
        case 75:
            return "https://support.hydrosoft.example/79639/select-orphans";
        case 76:
            return "https://support.hydrosoft.example/79631/set-area-length";
        case 77:
            // Returns the same string as case 198, so two indices lead to one page.
            return "https://support.hydrosoft.example/79675/set-dem-elevation";
        case 78:
            return "https://support.hydrosoft.example/79969/set-dem-slope";
        case 79:
            return "https://support.hydrosoft.example/79632/set-direction";
        case 80:
            return "https://support.hydrosoft.example/79855/set-drops-losses";
        case 81:
            return "https://support.hydrosoft.example/79665/set-flow-length-width";
        case 82:
            return "https://support.hydrosoft.example/79843/set-invert";
        case 83:
            return "https://support.hydrosoft.example/79864/set-offset";
        case 84:
            return "https://support.hydrosoft.example/79623/set-outlet";
        case 85:
            return "https://support.hydrosoft.example/79844/set-rim";
        case 86:
            return "https://support.hydrosoft.example/79829/set-slope";
        case 87:
            return "https://support.hydrosoft.example/79609/set-surcharge-elevations";
        case 88:
            return "https://support.hydrosoft.example/79678/simplify-network";
        case 89:
            return "https://support.hydrosoft.example/78922/srtc";
        case 90:
            return "https://support.hydrosoft.example/79676/subcatchment-schematic";
        case 91:
            return "https://support.hydrosoft.example/79544/summary-comparison";
        case 92:
            return "https://support.hydrosoft.example/79610/transect-creator";
        case 93:
            return "https://support.hydrosoft.example/79818/voronoi-decomposition";
        case 94:
            return "https://support.hydrosoft.example/77718/watershed-delineation";
        case 95:
            return "https://support.hydrosoft.example/80427/tile-map-service-selector";
        case 96:
            return "https://support.hydrosoft.example/80189/tile-map-service-manager";
        case 97:
            return "https://support.hydrosoft.example/79707";
        case 98:
            return "https://support.hydrosoft.example/79708";
        case 99:
            return "https://support.hydrosoft.example/77660";
        case 100:
            return "https://support.hydrosoft.example/77861";
        case 101:
            return "https://support.hydrosoft.example/79739/profile-properties";
        case 102:
            return "https://support.hydrosoft.example/77650";
        case 103:
            return "https://support.hydrosoft.example/77669";
        case 104:
            return "https://support.hydrosoft.example/77689/package-project";
        case 105:
            return "https://support.hydrosoft.example/77670/scenario-manager";
        case 106:
            return "https://support.hydrosoft.example/77688/push-tool";
        case 107:
            return "https://support.hydrosoft.example/78750";
        case 108:
            return "https://support.hydrosoft.example/78751";
        case 109:
            return "https://support.hydrosoft.example/77656";
        case 110:
            return "https://support.hydrosoft.example/77757";
        case 111:
            return "https://support.hydrosoft.example/79145/backstage";
        case 112:
            return "https://support.hydrosoft.example/79526";
        case 113:
            return "https://support.hydrosoft.example/79527/new-tab";
        case 114:
            return "https://support.hydrosoft.example/79528/import-tab";
        case 115:
            return "https://support.hydrosoft.example/79529/print-tab";
        case 116:
            return "https://support.hydrosoft.example/79724/print-preview";
        case 117:
            return "https://support.hydrosoft.example/79728";
        case 118:
            return "https://support.hydrosoft.example/79725";
        case 119:
            return "https://support.hydrosoft.example/79726";
        case 120:
            return "https://support.hydrosoft.example/79727/properties-panel";
        case 121:
            return "https://support.hydrosoft.example/79530/save-send-tab";
        case 122:
            return "https://support.hydrosoft.example/79178/create-submodel";
        case 123:
            return "https://support.hydrosoft.example/79531/layout-tab";
        case 124:
            return "https://support.hydrosoft.example/79532/help-tab";
        case 125:
            return "https://support.hydrosoft.example/78936/preferences";
        case 126:
            return "https://support.hydrosoft.example/79682/2d";
        case 127:
            return "https://support.hydrosoft.example/79684/erosion";
        case 128:
            return "https://support.hydrosoft.example/79685/flood-analysis";
        case 129:
            return "https://support.hydrosoft.example/79687/real-time";
        case 130:
            return "https://support.hydrosoft.example/79688/reporting";
        case 131:
            return "https://support.hydrosoft.example/79689/defaults";
        case 132:
            return "https://support.hydrosoft.example/77671";
        case 133:
            return "https://support.hydrosoft.example/77672";
        case 134:
            return "https://support.hydrosoft.example/77687";
        case 135:
            return "https://support.hydrosoft.example/77673";
        case 136:
            return "https://support.hydrosoft.example/77674";
        case 137:
            return "https://support.hydrosoft.example/77675";
        case 138:
            return "https://support.hydrosoft.example/77676";
        case 139:
            return "https://support.hydrosoft.example/77677";
        case 140:
            return "https://support.hydrosoft.example/77678";
        case 141:
            return "https://support.hydrosoft.example/77679";
        case 142:
            return "https://support.hydrosoft.example/77680";
        case 143:
            return "https://support.hydrosoft.example/77681";
        case 144:
            return "https://support.hydrosoft.example/77683";
        case 145:
            return "https://support.hydrosoft.example/77684";
        case 146:
            return "https://support.hydrosoft.example/77685";
        case 147:
            return "https://support.hydrosoft.example/77686";
        case 148:
            return "https://support.hydrosoft.example/77687";
        case 149:
            return "https://support.hydrosoft.example/79563";
        case 150:
            return "https://support.hydrosoft.example/80213";
        case 151:
            return "https://support.hydrosoft.example/80006/status-bar";
        case 152:
            return "https://support.hydrosoft.example/77682/simulation-options";
        case 153:
            return "https://support.hydrosoft.example/78103/lid-usage-editor";
        case 154:
            return "https://support.hydrosoft.example/80292/treatment-editor";
        case 155:
            return "https://support.hydrosoft.example/77758/culvert-editor";
        case 156:
            return "https://support.hydrosoft.example/79200/edit-parts";
        case 157:
            return "https://support.hydrosoft.example/79195/create-video";
        case 158:
            return "https://support.hydrosoft.example/78856/manual-activation";
        case 159:
            return "https://support.hydrosoft.example/79626/area-weighting?p=LteLte&h=LteLte,1";
        case 160:
            return "https://support.hydrosoft.example/78074/grid-computers";
        case 161:
            return "https://support.hydrosoft.example/79544/summary-comparison?p=ASIASI&h=ASIASI,1";
        case 162:
            return "https://support.hydrosoft.example/79544/summary-comparison?p=ACTACT&h=ACTACT,1";
        case 163:
            return "https://support.hydrosoft.example/77889/documentation-panel-toolbar";
        case 164:
            return "https://support.hydrosoft.example/78102/select-by-query";
        case 165:
            return "https://support.hydrosoft.example/78747/query-builder";
        case 166:
            return "https://support.hydrosoft.example/77685/time-series-editor?p=CRGCRG&h=CRGCRG,1";
        case 167:
            return "https://support.hydrosoft.example/77616/create-grid-layer";
        case 168:
            return "https://support.hydrosoft.example/79954/restructure?p=II&h=II,1";
        case 169:
            return "https://support.hydrosoft.example/77627/replace-function";
        case 170:
            return "https://support.hydrosoft.example/77632/select-by-angle";
        case 171:
            return "https://support.hydrosoft.example/77668/select-by-polygon";
        case 172:
            return "https://support.hydrosoft.example/79041/animation-properties";
        case 173:
            return "https://support.hydrosoft.example/79150/select-pathway";
        case 174:
            return "https://support.hydrosoft.example/77942/generate-points";
        case 175:
            return "https://support.hydrosoft.example/77622/create-mesh";
        case 176:
            return "https://support.hydrosoft.example/77904/create-boundary-outfalls";
        case 177:
            return "https://support.hydrosoft.example/77628/connect-1d-to-2d";
        case 178:
            return "https://support.hydrosoft.example/78898/create-contours";
        case 179:
            return "https://support.hydrosoft.example/77771/create-risk-map";
        case 180:
            return "https://support.hydrosoft.example/79581/create-time-series";
        case 181:
            return "https://support.hydrosoft.example/79619/render-2d-network";
        case 182:
            return "https://support.hydrosoft.example/78743/gradient-picker";
        case 183:
            return "https://support.hydrosoft.example/84095/google-earth-settings";
        case 184:
            return "https://support.hydrosoft.example/77757/table-panel-toolbar";
        case 185:
            return "https://support.hydrosoft.example/77769/graph-panel-toolbar";
        case 186:
            return "https://support.hydrosoft.example/78794/graph-selected-function";
        case 187:
            return "https://support.hydrosoft.example/80026/graph-properties";
        case 188:
            return "https://support.hydrosoft.example/77630/chart";
        case 189:
            return "https://support.hydrosoft.example/84077/style";
        case 190:
            return "https://support.hydrosoft.example/84076/label";
        case 191:
            return "https://support.hydrosoft.example/77861/profile-panel-toolbar";
        case 192:
            return "https://support.hydrosoft.example/77647/create-event-scenarios";
        case 193:
            return "https://support.hydrosoft.example/79647/create-design-storm-scenarios";
        case 194:
            return "https://support.hydrosoft.example/77989/create-source-tracing-scenarios";
        case 195:
            return "https://support.hydrosoft.example/79485/show-scenarios";
        case 196:
            return "https://support.hydrosoft.example/79543/tools";
        case 197:
            return "https://support.hydrosoft.example/77757/table-panel-toolbar";
        case 198:
            return "https://support.hydrosoft.example/77730/map-panel-toolbar";
        case 199:
            return "https://support.hydrosoft.example/77757/table-panel-toolbar";
        case 200:
            return "https://support.hydrosoft.example/77769/graph-panel-toolbar";
        case 201:
            return "https://support.hydrosoft.example/77861/profile-panel-toolbar";
        case 202:
            return "https://support.hydrosoft.example/79181/replace-tool";
        case 203:
            return "https://support.hydrosoft.example/77757/table-panel-toolbar";
        case 204:
            return "https://support.hydrosoft.example/78079/layer-browser";
        case 205:
            return "https://support.hydrosoft.example/79708/notes-panel-toolbar";
        case 206:
            return "https://support.hydrosoft.example/77963/running-multiple-scenarios";
        case 207:
            return "https://support.hydrosoft.example/79725/pages-panel";
        case 208:
            return "https://support.hydrosoft.example/79480/energy-report-tool";
        case 209:
            return "https://support.hydrosoft.example/78781/reaction-report-tool";
        case 210:
            return "https://support.hydrosoft.example/84196/epanet-pattern-editor";
        case 211:
            return "https://support.hydrosoft.example/78081/epanet-simple-controls-editor";
        case 212:
            return "https://support.hydrosoft.example/84225/epanet-curve-editor";
        case 213:
            return "https://support.hydrosoft.example/79505/epanet-simulation-options";
        case 214:
            return "https://support.hydrosoft.example/78099/import-data";
        case 215:
            return "https://support.hydrosoft.example/78087/data-sourcing";
        case 216:
            return "https://support.hydrosoft.example/95681/idf-editor";
        case 217:
            return "https://support.hydrosoft.example/95689/idf";
        case 218:
            return "https://support.hydrosoft.example/93502/runoff";
        case 219:
            return "https://support.hydrosoft.example/95416/scripting";
        case 220:
            return "https://support.hydrosoft.example/97993/import-custom-time-series-format";
        case 221:
            return "https://support.hydrosoft.example/80110/design-storm-creator";
        case 222:
            return "https://support.hydrosoft.example/98077/deep-flow-equation-editor";
        case 223:
            return "https://support.hydrosoft.example/98078/lateral-flow-equation-editor";
        case 224:
            return "https://support.hydrosoft.example/121766/vendor-email-server-disclaimer";
        case 225:
            return "";
        case 226:
            return "https://support.hydrosoft.example/131275/epanet-demand-editor";
        case 227:
            return "https://support.hydrosoft.example/132657/epanet-demand-category-editor";
        case 228:
            return "https://support.hydrosoft.example/124114/general-reporting-options?p=UcdUcd&h=UcdUcd,1";
        case 229:
            return "https://support.hydrosoft.example/129002/epanet-fire-flow-analysis";
        case 230:
            return "https://support.hydrosoft.example/132354/epanet-create-fire-flow-scenarios";
        case 231:
            return "https://support.hydrosoft.example/79610/transect-creator?p=AccAcc&h=AccAcc,1";
        case 232:
            return "https://support.hydrosoft.example/132599/storage-creator";
        case 233:
            return "https://support.hydrosoft.example/124114/general-reporting-options?p=EPtEPt&h=EPtEPt,1";
        case 234:
            return "https://support.hydrosoft.example/122534/script-editor?p=FCFFCF&h=FCFFCF,1";
        case 235:
            return "https://support.hydrosoft.example/153770/raster-calculator";
        case 236:
            return "https://support.hydrosoft.example/153824/raster-to-contour";
        case 237:
            return "https://support.hydrosoft.example/153803/opening-a-geopackage-layer";
        case 238:
            return "https://support.hydrosoft.example/153777/select-by-location";
        case 239:
            return "https://support.hydrosoft.example/153779/polygon-to-raster";
        case 240:
            return "https://support.hydrosoft.example/153823/add-raster-feature";
        case 241:
            return "https://support.hydrosoft.example/153822/spatial-weighting";
        case 242:
            return "https://support.hydrosoft.example/144048/deleting-entities";
        case 243:
            return "https://support.hydrosoft.example/153825/create-raster";
        case 244:
            return "https://support.hydrosoft.example/80155/time-series-manager?p=SASA&h=SASA,1";
        case 245:
            return "https://support.hydrosoft.example/159816/gate-sensitivity";
        case 246:
            return "https://support.hydrosoft.example/161772/export-vector-layers";
        case 247:
            return "https://support.hydrosoft.example/161771/web-services-layer";
        case 248:
            return "https://support.hydrosoft.example/79685/flood-analysis?p=SccScc&h=SccScc,1";
        case 249:
            return "https://support.hydrosoft.example/170493/events-analysis";
        case 250:
            return "https://support.hydrosoft.example/170568/event-analysis-report-setup";
        case 251:
            return "https://support.hydrosoft.example/170528/events-analysis-report";
        case 252:
            return "https://support.hydrosoft.example/170544/cpython-environments-editor";
        case 253:
            return "https://support.hydrosoft.example/170545/install-python-packages";
        case 254:
            return "https://support.hydrosoft.example/170837/create-pyi-file";
        case 255:
            return "https://support.hydrosoft.example/171078/select-a-python-interpreter-environment-for-your-script";
        case 256:
            return "https://support.hydrosoft.example/171775/error-when-creating-a-virtual-environment";
        case 257:
            return "https://support.hydrosoft.example/175143/street-editor";
        case 258:
            return "https://support.hydrosoft.example/175434/inlet-editor";
        case 259:
            return "https://support.hydrosoft.example/175441/inlet-usage-editor";
        case 260:
            return "https://support.hydrosoft.example/183766/simplify";
        case 261:
            return "https://support.hydrosoft.example/183767/densify";
        case 262:
            return "https://support.hydrosoft.example/183609/raster-to-polygons";
        case 263:
            return "https://support.hydrosoft.example/122534/script-editor";
        case 264:
            return "https://support.hydrosoft.example/182911/script-properties-editor";
        case 265:
            return "https://support.hydrosoft.example/183795/new-fire-flow-attributes-in-pcswmm-7-6";
        case 266:
            return "https://support.hydrosoft.example/182909/jupyterlab";
        case 267:
            return "https://support.hydrosoft.example/194666/update-a-ironpython-script-to-use-the-default-cpython-interpreter";
        case 268:
            return "https://support.hydrosoft.example/192314/create-inflow-nodes";
        case 269:
            return "https://support.hydrosoft.example/192315/rain-on-grid";
        case 270:
            return "https://support.hydrosoft.example/192317/custom-label-style-editor";
        case 271:
            return "https://support.hydrosoft.example/77730/map-panel-toolbar";
        case 272:
            return "https://support.hydrosoft.example/194802/profile-label-style-editor";
        case 273:
            return "https://support.hydrosoft.example/162926/epanet-control-rules-editor";
        case 274:
            return "https://support.hydrosoft.example/196004/install-python-environment";
        // 275 is the highest listed index. 276 and above reach the default branch and return the
        // root address.
        case 275:
            return "https://support.hydrosoft.example/196133/install-importer-scripts";
        }
    }
}
