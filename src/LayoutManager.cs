/*
 * Saves the arrangement of the main window and the floating tab windows to an XML file and puts it
 * back later. SaveLayout writes straight from the open windows. LoadLayout reads a file into the
 * shared MainLayout and FormLayouts, and CaptureLayout fills them from the open windows;
 * ApplyLayout then turns them back into window bounds, states and tab placement. One of those two
 * must run before ApplyLayout, or it applies empty layouts. The saved panel widths travel in the
 * same file and are brought into range with ClampWidth, while FormLayout holds one window's part
 * and hands out its tabs.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using PCSWMM;

internal class LayoutManager
{
    /// <summary>
    /// Root element; LoadLayout reads MainForm and Form elements only after it has seen this one.
    /// </summary>
    private const string LayoutElement = "Layout";

    /// <summary>
    /// Element for the main window, read into MainLayout.
    /// </summary>
    private const string MainFormElement = "MainForm";

    /// <summary>
    /// Element for each floating window that had tabs, read into FormLayouts.
    /// </summary>
    private const string FormElement = "Form";

    /// <summary>
    /// Element whose Width attribute holds the project panel width.
    /// </summary>
    private const string ProjectWidthElement = "PrjWidth";

    /// <summary>
    /// Element whose Width attribute holds the attribute panel width.
    /// </summary>
    private const string AttributeWidthElement = "AttrWidth";

    /// <summary>
    /// The main window's saved bounds, state and tab names; LoadLayout or CaptureLayout fills them
    /// and ApplyLayout uses them.
    /// </summary>
    internal FormLayout MainLayout;

    /// <summary>
    /// One entry per floating window, in file or capture order; ApplyLayout lets them take tabs
    /// only after the main window has taken its own.
    /// </summary>
    internal List<FormLayout> FormLayouts;

    /// <summary>
    /// Path last given to LoadLayout, kept even when that file does not exist; IsKnownLayout looks
    /// up its bare file name.
    /// </summary>
    private string filePath;

    /// <summary>
    /// Section last applied; it is ReportSection.Value5 until ApplyLayout replaces it.
    /// </summary>
    internal ReportSection CurrentSection;

    /// <summary>
    /// Project panel width from the file; it is 0 when absent or unreadable until ClampWidth lifts
    /// it into range.
    /// </summary>
    private int projectWidth;

    /// <summary>
    /// Attribute panel width, kept the same way as the project width.
    /// </summary>
    private int attributeWidth;

    internal string FilePath
    {
        get
        {
            return filePath;
        }
        set
        {
            filePath = value;
        }
    }

    internal int ProjectWidth
    {
        get
        {
            return projectWidth;
        }
        set
        {
            projectWidth = value;
        }
    }

    internal int AttributeWidth
    {
        get
        {
            return attributeWidth;
        }
        set
        {
            attributeWidth = value;
        }
    }

    /// <summary>
    /// Starts with empty layouts, so an ApplyLayout before any load leaves the main window where it
    /// is and opens no floating windows.
    /// </summary>
    internal LayoutManager()
    {
        MainLayout = new FormLayout();
        FormLayouts = new List<FormLayout>();
        CurrentSection = ReportSection.Value5;
    }

    /// <summary>
    /// Writes the layout from the open windows, not from MainLayout or FormLayouts, so no capture
    /// is needed first. An empty path writes nothing. Any failure, including a null floatingForms,
    /// ends in the error dialog rather than an exception. The file holds Layout, then MainForm, any
    /// Form elements, then PrjWidth and AttrWidth, each width in a Width attribute.
    /// </summary>
    internal void SaveLayout(string path, TabStrip mainTabStrip, List<FormFloating> floatingForms, int prjWidth, int attrWidth)
    {
        try
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            XmlWriter xmlWriter = null;
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            // CloseOutput lets Close release the file that the writer opened from the path.
            xmlWriterSettings.CloseOutput = true;
            xmlWriterSettings.Indent = true;
            xmlWriter = XmlWriter.Create(path, xmlWriterSettings);
            xmlWriter.WriteStartDocument();
            xmlWriter.WriteStartElement("Layout");
            // The main window goes first; WriteForm writes nothing for it when its tab strip has
            // no tabs.
            WriteForm(AppContext.MainForm, "MainForm", mainTabStrip, xmlWriter);
            for (int i = 0; i < floatingForms.Count; i++)
            {
                // Each floating window uses its own tab strip; one with no tabs is left out of the
                // file.
                WriteForm(floatingForms[i], "Form", floatingForms[i].tabStrip, xmlWriter);
            }
            xmlWriter.WriteStartElement("PrjWidth");
            xmlWriter.WriteAttributeString("Width", prjWidth.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement("AttrWidth");
            xmlWriter.WriteAttributeString("Width", attrWidth.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndDocument();
            xmlWriter.Close();
            xmlWriter = null;
        }
        catch (Exception ex)
        {
            AppHelpers.ShowErrorDialog(ex, null);
        }
    }

    /// <summary>
    /// Writes one window as an element with Location "X,Y", Size "W,H" and State, then its tab
    /// names. A normal window at 10,20 sized 800 by 600 gives Location="10,20" Size="800,600"
    /// State="Normal". A window with no tab strip or no tabs writes nothing.
    /// </summary>
    private void WriteForm(Form form, string elementName, TabStrip tabStrip, XmlWriter xmlWriter)
    {
        if (tabStrip != null && tabStrip.TabCount != 0)
        {
            xmlWriter.WriteStartElement(elementName);
            // A maximized or minimized window stores its restore bounds, so the saved size is the
            // normal one and State is reapplied on load.
            Rectangle rectangle = ((form.WindowState == FormWindowState.Normal) ? form.Bounds : form.RestoreBounds);
            xmlWriter.WriteAttributeString("Location", rectangle.X + "," + rectangle.Y);
            xmlWriter.WriteAttributeString("Size", rectangle.Width + "," + rectangle.Height);
            xmlWriter.WriteAttributeString("State", form.WindowState.ToString());
            tabStrip.WriteTabNames(xmlWriter);
            xmlWriter.WriteEndElement();
        }
    }

    /// <summary>
    /// Reads a file written by SaveLayout into MainLayout, FormLayouts and the two widths. The path
    /// is remembered and the old tab names and floating layouts are cleared before the file is
    /// checked, so a missing file leaves them empty. MainLayout's bounds and state are not cleared,
    /// and they keep their last values when the file has no MainForm. Any error is written to the
    /// console, and what was read before it stays.
    /// </summary>
    internal void LoadLayout(string path)
    {
        // Becomes true at the root Layout element; window elements before it are skipped.
        bool flag = false;
        try
        {
            filePath = path;
            FormLayouts.Clear();
            MainLayout.FormNames.Clear();
            if (!File.Exists(path))
            {
                return;
            }
            FormLayout formLayout = default(FormLayout);
            FileStream fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            try
            {
                // Comments and whitespace are skipped, so the loop sees only real nodes.
                XmlReader xmlReader = XmlReader.Create(fileStream, new XmlReaderSettings
                {
                    IgnoreComments = true,
                    IgnoreWhitespace = true
                });
                while (xmlReader.Read())
                {
                    // Only element starts matter; attribute reads move the reader off the element,
                    // and the next Read carries on from there.
                    if (xmlReader.NodeType != XmlNodeType.Element)
                    {
                        continue;
                    }
                    if (xmlReader.Name == "Layout")
                    {
                        flag = true;
                        continue;
                    }
                    else if (xmlReader.Name == "MainForm")
                    {
                        if (flag)
                        {
                            // The result is not checked here: MainLayout keeps whatever was read,
                            // even empty bounds, which ApplyLayout then skips.
                            ReadFormLayout(xmlReader, MainLayout);
                        }
                        continue;
                    }
                    if (xmlReader.Name == "Form")
                    {
                        if (flag)
                        {
                            // A fresh layout per element, kept only when ReadFormLayout found
                            // bounds, so a Form without Location and Size is dropped.
                            formLayout = new FormLayout();
                            if (ReadFormLayout(xmlReader, formLayout))
                            {
                                FormLayouts.Add(formLayout);
                            }
                        }
                        continue;
                    }
                    if (xmlReader.Name == "AttrWidth")
                    {
                        // Widths are read whether or not Layout has been seen.
                        AttributeWidth = ReadWidth(xmlReader);
                        continue;
                    }
                    if (xmlReader.Name == "PrjWidth")
                    {
                        ProjectWidth = ReadWidth(xmlReader);
                    }
                }
            }
            finally
            {
                if (fileStream != null)
                {
                    ((IDisposable)fileStream).Dispose();
                }
            }
        }
        catch (Exception ex)
        {
            // Load errors go to the console only; the caller gets no signal.
            Console.Write(ex.ToString());
        }
    }

    /// <summary>
    /// Returns the whole number in the element's Width attribute. It returns 0 when there are no
    /// attributes, no Width, a value TryToInt rejects, or any exception. The reader is left on an
    /// attribute, which LoadLayout's next Read moves past.
    /// </summary>
    private int ReadWidth(XmlReader xmlReader)
    {
        try
        {
            if (xmlReader.HasAttributes)
            {
                bool found = false;
                // Stops on Width so that Value below is its text; other attributes are passed
                // over.
                while (xmlReader.MoveToNextAttribute())
                {
                    if (xmlReader.Name == "Width")
                    {
                        found = true;
                        break;
                    }
                }
                if (found && AppHelpers.TryToInt(xmlReader.Value, out var width))
                {
                    return width;
                }
            }
        }
        catch
        {
        }
        return 0;
    }

    /// <summary>
    /// Reads Location, Size and State into formLayout, then the element's tab names, and returns
    /// whether the bounds are non-empty. An element with no attributes returns false and leaves
    /// formLayout untouched. Location="10,20" Size="800,600" gives bounds 10,20,800,600 and true.
    /// </summary>
    private bool ReadFormLayout(XmlReader xmlReader, FormLayout formLayout)
    {
        Rectangle empty = Rectangle.Empty;
        if (xmlReader.HasAttributes)
        {
            while (xmlReader.MoveToNextAttribute())
            {
                if (xmlReader.Name == "Location")
                {
                    string text = xmlReader.Value;
                    // Needs exactly two parts; RemoveEmptyEntries makes "10,,20" count as two,
                    // while "10" leaves X and Y at 0.
                    string[] array2 = text.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (array2.Length == 2)
                    {
                        empty.X = AppHelpers.ToIntOrZero(array2[0]);
                        empty.Y = AppHelpers.ToIntOrZero(array2[1]);
                    }
                }
                else if (xmlReader.Name == "Size")
                {
                    string text = xmlReader.Value;
                    string[] array3 = text.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (array3.Length == 2)
                    {
                        empty.Width = AppHelpers.ToIntOrZero(array3[0]);
                        empty.Height = AppHelpers.ToIntOrZero(array3[1]);
                    }
                }
                else if (xmlReader.Name == "State")
                {
                    string value = xmlReader.Value;
                    // An unknown state name makes Enum.Parse throw, which ends ReadFormLayout and
                    // the whole load in LoadLayout's catch.
                    formLayout.WindowState = (FormWindowState)Enum.Parse(typeof(FormWindowState), value);
                }
            }
            // Bounds are stored after all attributes, so their order in the element does not
            // matter.
            formLayout.Bounds = empty;
            // Cleared first so that a reused layout does not keep tabs from before.
            formLayout.FormNames.Clear();
            Dictionary<string, int> tabNames = TabStrip.ReadTabNames(xmlReader);
            // Only the names are kept, in the order the dictionary gives its keys.
            if (tabNames.Count > 0)
            {
                foreach (string key in tabNames.Keys)
                {
                    formLayout.FormNames.Add(key);
                }
            }
            // Rectangle.IsEmpty needs X, Y, Width and Height all to be 0. A window at 0,0 with no
            // Size counts as missing; one at 10,20 with no Size counts as found, with zero size.
            return !formLayout.Bounds.IsEmpty;
        }
        return false;
    }

    /// <summary>
    /// Refills MainLayout and FormLayouts from the open windows, so ApplyLayout can restore them
    /// later without a file. Unlike SaveLayout, it takes Bounds even for a maximized window and
    /// keeps floating windows with no tabs. Disposed floating windows are skipped, and a null list
    /// leaves FormLayouts empty.
    /// </summary>
    internal void CaptureLayout(List<FormFloating> floatingForms)
    {
        FormMain mainForm = AppContext.MainForm;
        MainLayout.Bounds = mainForm.Bounds;
        MainLayout.WindowState = mainForm.WindowState;
        mainForm.mainTabStrip.GetTabNames(MainLayout.FormNames);
        FormLayouts.Clear();
        if (floatingForms != null)
        {
            for (int i = 0; i < floatingForms.Count; i++)
            {
                if (!floatingForms[i].IsDisposed)
                {
                    FormLayout item = new FormLayout();
                    item.Bounds = floatingForms[i].Bounds;
                    item.WindowState = floatingForms[i].WindowState;
                    floatingForms[i].tabStrip.GetTabNames(item.FormNames);
                    FormLayouts.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// Puts each tab into the window its layout names: the main window first, then each floating
    /// layout in order. The dictionary from BuildLayerDictionary is shared by all TakeForms calls,
    /// which remove what they hand out, so a tab named in two layouts goes to the first. A floating
    /// layout opens a window only when one of its tabs is among the panels GetPanelsForLayout gives
    /// for section.
    /// </summary>
    internal void ApplyLayout(ReportSection section)
    {
        FormMain mainForm = AppContext.MainForm;
        CurrentSection = section;
        Dictionary<string, DraggableTab> dictionary = mainForm.BuildLayerDictionary();
        // A zero size means nothing was read or captured, so the main window stays as it is.
        if (!MainLayout.Bounds.Size.IsEmpty)
        {
            try
            {
                // IsApplying brackets the move and is reset in finally even when a step throws.
                MainLayout.IsApplying = true;
                FormWindowState formWindowState = MainLayout.WindowState;
                // Size and place are set before the state, so a maximized window keeps the saved
                // size as its restore size.
                mainForm.Size = MainLayout.Bounds.Size;
                mainForm.Location = MainLayout.Bounds.Location;
                mainForm.WindowState = formWindowState;
            }
            finally
            {
                MainLayout.IsApplying = false;
            }
        }
        // Runs even when nothing was applied, bringing back a window that lies wholly off screen.
        EnsureOnScreen(mainForm);
        List<DraggableTab> list = MainLayout.TakeForms(dictionary);
        mainForm.mainTabStrip.SetTabs(list.ToArray());
        DraggableTab[] array = mainForm.GetPanelsForLayout(section);
        // Maps each section panel's editorName to its index; names must be unique, since Add
        // throws on a repeat.
        Dictionary<string, int> dictionary2 = new Dictionary<string, int>();
        for (int i = 0; i < array.Length; i++)
        {
            dictionary2.Add(array[i].editorName, i);
        }
        for (int j = 0; j < FormLayouts.Count; j++)
        {
            list = FormLayouts[j].TakeForms(dictionary);
            // Layouts whose tabs are all missing or already taken open no window.
            if (list == null || list.Count == 0)
            {
                continue;
            }
            bool flag = false;
            for (int k = 0; k < list.Count; k++)
            {
                // One tab of this section is enough for the window to be shown.
                if (dictionary2.ContainsKey(list[k].editorName))
                {
                    flag = true;
                    break;
                }
            }
            if (flag)
            {
                // Reuses a live floating window that already holds one of these tabs, or else
                // makes a new one.
                FormFloating formFloating = GetFloatingForm(list, out var isNew);
                FormWindowState formWindowState2 = FormLayouts[j].WindowState;
                if (isNew)
                {
                    // Only a new window takes the saved bounds; a reused one stays where it is.
                    formFloating.Bounds = FormLayouts[j].Bounds;
                }
                // A manual start keeps Show from placing the window itself; a new window's
                // location is set again after Show.
                formFloating.StartPosition = FormStartPosition.Manual;
                formFloating.Show();
                if (isNew)
                {
                    formFloating.Location = FormLayouts[j].Bounds.Location;
                }
                // The state is applied after the window is shown and placed.
                formFloating.WindowState = formWindowState2;
                EnsureOnScreen(formFloating);
                // RefreshItems gets the tabs in the layout's order.
                formFloating.RefreshItems(list);
                formFloating.Refresh();
            }
        }
    }

    /// <summary>
    /// Moves a window to the top-left of its screen's working area only when its bounds miss that
    /// area entirely; errors are ignored. With a 1920 by 1040 area at 0,0, an 800 wide window at
    /// -2000,100 moves to 0,0, while one at 1800,100 stays.
    /// </summary>
    private void EnsureOnScreen(Form form)
    {
        try
        {
            Rectangle workingArea = Screen.GetWorkingArea(form);
            if (!workingArea.IntersectsWith(form.Bounds))
            {
                form.Location = workingArea.Location;
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Returns the first live FormFloating that is the top-level control of one of the tabs'
    /// contents, with isNew false. Otherwise it returns a new FormFloating, not yet shown, with
    /// isNew true. An empty list always gives a new window.
    /// </summary>
    private FormFloating GetFloatingForm(List<DraggableTab> tabs, out bool isNew)
    {
        isNew = false;
        for (int i = 0; i < tabs.Count; i++)
        {
            if (tabs[i].content.TopLevelControl is FormFloating)
            {
                FormFloating formFloating = (FormFloating)tabs[i].content.TopLevelControl;
                if (!formFloating.IsDisposed)
                {
                    return formFloating;
                }
            }
        }
        isNew = true;
        return new FormFloating();
    }

    /// <summary>
    /// True when FilePath's file name without extension, such as Default for Default.xml, is a key
    /// of BuildFileIndexMap. FilePath must be set, because ContainsKey throws on the null name that
    /// a null path gives.
    /// </summary>
    internal bool IsKnownLayout()
    {
        Dictionary<string, int> fileIndex = FormMain.BuildFileIndexMap();
        string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(FilePath);
        return fileIndex.ContainsKey(fileNameWithoutExtension);
    }

    /// <summary>
    /// Brings the project width (true) or the attribute width (false) into the range minWidth to
    /// maxWidth. The minimum is applied first, so if minWidth exceeds maxWidth the result is
    /// maxWidth. A width of 0 from a missing element, with limits 150 and 600, becomes 150.
    /// </summary>
    internal void ClampWidth(bool projectPanel, int minWidth, int maxWidth)
    {
        if (projectPanel)
        {
            if (ProjectWidth < minWidth)
            {
                ProjectWidth = minWidth;
            }
            if (ProjectWidth > maxWidth)
            {
                ProjectWidth = maxWidth;
            }
        }
        else
        {
            if (AttributeWidth < minWidth)
            {
                AttributeWidth = minWidth;
            }
            if (AttributeWidth > maxWidth)
            {
                AttributeWidth = maxWidth;
            }
        }
    }
}

/// <summary>
/// One window's saved part of a layout: bounds, window state and its tab names in order.
/// </summary>
internal class FormLayout
{
    private Rectangle bounds;

    /// <summary>
    /// Set by ApplyLayout while it moves the main window.
    /// </summary>
    private bool isApplying;

    /// <summary>
    /// Tab names in tab order; TakeForms hands tabs out in this order.
    /// </summary>
    internal List<string> FormNames;

    private FormWindowState windowState;

    internal Rectangle Bounds
    {
        get
        {
            return bounds;
        }
        set
        {
            bounds = value;
        }
    }

    internal bool IsApplying
    {
        get
        {
            return isApplying;
        }
        set
        {
            isApplying = value;
        }
    }

    internal FormWindowState WindowState
    {
        get
        {
            return windowState;
        }
        set
        {
            windowState = value;
        }
    }

    internal FormLayout()
    {
        FormNames = new List<string>();
        // Empty bounds mark a layout as not read yet; ApplyLayout skips the main window's size and
        // place while this size is empty.
        bounds = Rectangle.Empty;
        windowState = FormWindowState.Normal;
    }

    /// <summary>
    /// Returns the tabs in available that FormNames names, in FormNames order, and removes each
    /// from available so that no later layout gets it. Unknown names are skipped, and a repeated
    /// name yields its tab once. Names [A, B, C] with available {B, C, D} give [B, C] and leave
    /// {D}.
    /// </summary>
    internal List<DraggableTab> TakeForms(Dictionary<string, DraggableTab> available)
    {
        List<DraggableTab> list = new List<DraggableTab>();
        for (int i = 0; i < FormNames.Count; i++)
        {
            if (available.ContainsKey(FormNames[i]))
            {
                available.TryGetValue(FormNames[i], out var value);
                list.Add(value);
                available.Remove(FormNames[i]);
            }
        }
        return list;
    }
}
