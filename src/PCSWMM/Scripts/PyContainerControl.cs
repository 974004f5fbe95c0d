/*
 * Lets scripts build a form by stacking controls down a container. Each add method places its
 * control at the current X and Y cursor, and addToForm attaches it, hands out increasing tab
 * indexes and usually moves the Y cursor down by the control's height plus the margin. Controls
 * are named from their labels with get_ctrl_name, so the private label indexer can find them
 * later; display_attributes uses that lookup to fill attribute combo boxes from the layer picked
 * in another combo box. setContainer must run before any add method. Text boxes and combo boxes
 * read remembered values from a static dictionary, keyed by control name. PyTabControl wraps a tab
 * control, and each PyTabPage is a container of its own with its own cursor.
 */
using IronPython.Runtime;
using IronPython.Runtime.Operations;
using Microsoft.Web.WebView2.WinForms;
using Nevron.System;
using Nevron.UI;
using Nevron.UI.WinForm.Controls;
using PCSWMM.Properties;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
    /// <summary>
    /// Layout builder shared by script dialogs and tab pages; holds a vertical cursor, a fixed left
    /// edge and a running tab index for one container.
    /// </summary>
    public class PyContainerControl
    {
        /// <summary>
        /// Static, so every instance and every tab page shares it; created once in setContainer
        /// with case-insensitive keys and read by both loadLastingSetting overloads using the
        /// control's Name.
        /// </summary>
        protected static Dictionary<string, string> stringSettings;
        /// <summary>
        /// Fixed height of the checkbox and radio button controls.
        /// </summary>
        protected const int defY = 18;
        /// <summary>
        /// Top edge for the next control; addToForm advances it, and several add methods add one
        /// more margin after their control.
        /// </summary>
        protected int YPosition;
        /// <summary>
        /// Left edge for every new control; the layout code reads it but never changes it, only the
        /// CurrentX setter does.
        /// </summary>
        int currentX = 25;


        Control container;

        /// <summary>
        /// Default width for text boxes, combo boxes, lists, grids, tree views and tab controls.
        /// </summary>
        int boxWidth = 200;

        /// <summary>
        /// Vertical gap that addToForm leaves below each control that moves the cursor.
        /// </summary>
        int margin = LayoutHelpers.ControlGap;

        /// <summary>
        /// The setter ignores negative values, so assigning -5 leaves the cursor where it was.
        /// </summary>
        public int CurrentY
        {
            get { return YPosition; }
            set
            {
                if (value >= 0)
                    YPosition = value;
            }
        }
        public int CurrentX
        {
            get { return currentX; }
            set
            {
                if (value >= 0)
                    currentX = value;
            }
        }

        /// <summary>
        /// Values of 20 or less are ignored and the previous width is kept.
        /// </summary>
        public int BoxWidth
        {
            get { return boxWidth; }
            set
            {
                if (value > 20)
                    boxWidth = value;
            }
        }

        /// <summary>
        /// Values of 2 or less are ignored, so the gap never falls below 3 once set through this
        /// property.
        /// </summary>
        public int VerticalSpace
        {
            get { return margin; }
            set
            {
                if (value > 2)
                    margin = value;
            }
        }

        /// <summary>
        /// Starts at 0 for each instance and is incremented once per control in addToForm, so tab
        /// order follows the order of adding.
        /// </summary>
        int tabIndex;
        /// <summary>
        /// Must be called before any add method, because they all add to this container; the shared
        /// settings dictionary is created only by the first call in the process.
        /// </summary>
        internal void setContainer(Control container)
        {
            this.container = container;

            if (stringSettings == null)
                stringSettings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Creates a WebView2 at the cursor, or throws when none can be created. If a callback is
        /// given, each navigation start turns the target URL's query into a PythonDictionary and
        /// passes it to the callback. A bool result of False cancels the navigation and True lets
        /// it go on; any other result, including None, leaves it unchanged.
        /// </summary>
        public WebView2 add_browser2(int width, int height, Func<PythonDictionary, object> func = null)
        {
            WebView2 web = FormBrowser.CreateWebView2Control();
            if (web == null)
            {
                throw new Exception("WebView2 browser not supported.");
            }

            web.Location = new Point(currentX, YPosition);
            web.Size = new Size(width, height);
            addToForm(web);
            if (func != null)
            {
                web.NavigationStarting += (s, e) =>
                {
                    try
                    {
                        Uri url = new Uri(e.Uri);

                        // The query is taken without its leading question mark. For example,
                        // page.html?a=1&b=2 gives a as "1" and b as "2". A repeated key such as
                        // a=1&a=2 comes back as the single comma-joined value "1,2", because
                        // NameValueCollection joins values that way.
                        var query = System.Web.HttpUtility.ParseQueryString(url.GetComponents(UriComponents.Query, UriFormat.SafeUnescaped));

                        PythonDictionary pydict = new PythonDictionary();
                        foreach (var k in query)
                        {
                            var key = k.ToString();
                            var val = query[key];

                            if (!pydict.ContainsKey(key))
                            {
                                pydict.Add(key, val);
                            }
                        }

                        var result = func(pydict);
                        // The is-check also rejects null, so only a real boolean from the script
                        // can change the navigation.
                        if (result != null && result is bool){
                            var cont = (bool)result;
                            e.Cancel = !cont;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Errors from parsing or from the script are only written to the console,
                        // and the navigation goes ahead.
                        Console.Write(ex.ToString());
                    }
                };
                
            }
            return web;
        }

        /// <summary>
        /// Same query-to-callback scheme as add_browser2, but on the legacy WebBrowser's Navigating
        /// event, where the target already arrives as a Uri.
        /// </summary>
        public WebBrowser add_browser(int width, int height, Func<PythonDictionary, object> func = null)
        {
            WebBrowser browser = addBrowser(width, height);

            if (func != null)
            {
                browser.Navigating += (sender, e) =>
                {
                    try
                    {
                        var query = System.Web.HttpUtility.ParseQueryString(e.Url.GetComponents(UriComponents.Query, UriFormat.SafeUnescaped));

                        PythonDictionary pydict = new PythonDictionary();
                        foreach (var k in query)
                        {
                            var key = k.ToString();
                            var val = query[key];

                            if (!pydict.ContainsKey(key))
                            {
                                pydict.Add(key, val);
                            }
                        }

                        var result = func(pydict);
                        if (result != null && result is bool)
                        {
                            var cont = (bool)result;
                            e.Cancel = !cont;
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.Write(ex.ToString());
                    }
                };
            }
            return browser;
        }

        /// <summary>
        /// Places a BrowserControl at the cursor with its context menu and drag-and-drop turned
        /// off, and moves the cursor below it.
        /// </summary>
        private BrowserControl addBrowser(int width, int height)
        {
            BrowserControl webbrowser = new BrowserControl();
            webbrowser.IsWebBrowserContextMenuEnabled = false;
            webbrowser.AllowWebBrowserDrop = false;
            webbrowser.Location = new Point(currentX, YPosition);
            webbrowser.Size = new Size(width, height);
            addToForm(webbrowser);
            return webbrowser;
        }

        
        /// <summary>
        /// A width of 0 means BoxWidth. A height of 0 fills what is left of the container below the
        /// cursor, less one gap: a client height of 500 with the cursor at 100 gives 400 minus
        /// ControlGap. The returned wrapper adds the pages.
        /// </summary>
        public PyTabControl add_tab_control(int width = 0, int height = 0)
        {
            if (width == 0)
                width = boxWidth;
            if (height == 0)
            {
                height = container.ClientRectangle.Height - LayoutHelpers.ControlGap - YPosition;
            }

            Control4 tabControl = new Control4();
            tabControl.Width = width;
            tabControl.Height = height;
            tabControl.Location = new System.Drawing.Point(currentX, YPosition);
            addToForm(tabControl);
            return new PyTabControl(tabControl);
        }

        /// <summary>
        /// Loads the image and sizes the box. With both sizes 0 it uses the image's own size,
        /// centered. With one size 0 it derives that size from the aspect ratio. With both sizes
        /// given the image is stretched to fit.
        /// </summary>
        public PictureBox add_image(string image_filepath, int width = 0, int height = 0)
        {
            var image = AppHelpers.LoadImageFromFile(image_filepath);

            var pictureBox = new PictureBox();
            pictureBox.BackgroundImage = image;
            pictureBox.BackgroundImageLayout = ImageLayout.Stretch;
            pictureBox.Location = new System.Drawing.Point(currentX, YPosition);

            if (width == 0 && height == 0)
            {
                width = image.Width;
                height = image.Height;
                pictureBox.BackgroundImageLayout = ImageLayout.Center;
            }
            else if (width == 0)
            {
                // Multiplying by 1.0 makes the math floating point so the ratio isn't truncated
                // early; only the final cast truncates. A 400x200 image with height 50 gives width
                // 400*50/200 = 100.
                width = (int)((image.Width * 1.0) * height / image.Height);
            }
            else if (height == 0)
            {
                height = (int)((image.Height * 1.0) * width / image.Width);
            }
            

            pictureBox.Size = new Size(width, height);
            addToForm(pictureBox);
            return pictureBox;
        }

        /// <summary>
        /// Passes true so that, unlike addButton's default, a script button moves the cursor down.
        /// </summary>
        public HighlightableButton add_button(string text, int width = 75)
        {
            return addButton(text, width, true);
        }

        /// <summary>
        /// Makes a 23-wide button with no text, drawn with the alternate renderer; an unknown or
        /// null image name leaves it without an image.
        /// </summary>
        public HighlightableButton add_icon_button(string image_name)
        {
            var button = addButton(string.Empty, 23, true);
            var image = ResolveIconImage(image_name);
            button.Image = image;
            button.SetUseAltRenderer(true);
            return button;
        }

        /// <summary>
        /// By default this does not move the cursor, which lets addButtonAfterBox put the button
        /// beside a text box. The Name comes from the text, so an empty text gives an empty name.
        /// </summary>
        protected HighlightableButton addButton(string text, int width = 75, bool updateY = false)
        {
            HighlightableButton button = new HighlightableButton();
            button.Name = get_ctrl_name(text);
            button.Size = new System.Drawing.Size(width, 23);
            button.Location = new System.Drawing.Point(currentX, YPosition);
            setButtonLabel(button, text);
            addToForm(button, updateY);
            return button;
        }

        /// <summary>
        /// Only widens the button, to the measured text width plus FormMargin; a short label never
        /// shrinks it below the requested width.
        /// </summary>
        void setButtonLabel(HighlightableButton button, string text)
        {
            button.Text = text;
            int length = AppHelpers.MeasureTextWidth(text, button.Font) + LayoutHelpers.FormMargin;
            if (length > button.Width)
                button.Width = length;
        }
        
        /// <summary>
        /// Same as add_listbox, with a checkbox shown beside each item.
        /// </summary>
        public ThemedListBox add_checklistbox(string label, object items, int height = 200)
        {
            var listbox = add_listbox(label, items, height);
            listbox.CheckBoxes = true;
            return listbox;
        }

        /// <summary>
        /// Adds a caption label, then the list below it. The extra margin is added after the list's
        /// location is fixed and before addToForm adds its own, so the list is followed by two
        /// gaps.
        /// </summary>
        public ThemedListBox add_listbox(string label, object items = null, int height = 200)
        {
            add_label(label);

            ThemedListBox list_items = new ThemedListBox();
            list_items.Name = get_ctrl_name(label);

            list_items.Location = new System.Drawing.Point(currentX, YPosition);
            // Turned off so the list keeps exactly the requested height instead of snapping to
            // whole rows.
            list_items.IntegralHeight = false;
            list_items.Size = new System.Drawing.Size(BoxWidth, height);
            populateList(list_items, items);
            YPosition += margin;

            addToForm(list_items);

            return list_items;
        }

        /// <summary>
        /// Converts the script value to a list. Objects of type TObject are shown by their ID and
        /// others as themselves, and each original object is kept in the item's Tag. A null or
        /// empty list adds nothing.
        /// </summary>
        void populateList(ThemedListBox list, object items)
        {
            var lizt = PCSWMMpy.GetArray<object>(items);
            if (lizt != null && lizt.Count > 0)
            {
                var objs = new List<NListBoxItem>();
                foreach (var l in lizt)
                {
                    NListBoxItem box;
                    var a = l as TObject;
                    box = a != null ? new NListBoxItem(a.ID) : new NListBoxItem(l);
                    box.Tag = l;
                    objs.Add(box);
                }
                list.AddItems((NListBoxItem[])objs.ToArray());
            }
        }

        /// <summary>
        /// Hooks the layer combo box so that each selection change looks up the chosen layer by its
        /// text and replaces the items of every receiving combo box with that layer's field names.
        /// It returns without hooking anything when the layer control can't be resolved or no
        /// receivers are given. Each call adds another handler.
        /// </summary>
        public void display_attributes(object layer_label, object attribute_labels)
        {
            var layerCtrl = getLayerControl(layer_label);
            if (layerCtrl == null)
                return;

            var receivers = getAttributes(attribute_labels);
            if (receivers.Count == 0)
                return;

            layerCtrl.SelectedIndexChanged += (sender, e) =>
            {
                // The as-cast yields null for a missing layer or a non-vector layer, and then the
                // receivers are left unchanged.
                var layer = AppContext.MainForm.tgis_ViewerWnd_0.Get(layerCtrl.Text) as TatukGIS.NDK.TGIS_LayerVector;
                if (layer != null)
                {
                    var fields = AppContext.MainForm.GIStable.GetFieldsForLayer(layer, true, false);
                    var attrs = new List<string>();
                    for (int i = 0; i < fields.Count; i++)
                    {
                        attrs.Add(fields[i].name);
                    }

                    populateReceivers(receivers, attrs);
                }

            };
        }

        /// <summary>
        /// Wraps a single control passed directly; anything else goes through label resolution in
        /// getReceivers.
        /// </summary>
        List<System.Windows.Forms.Control> getAttributes(object attribute_labels)
        {
            if (attribute_labels is Control ctrl)
                return new List<Control> { ctrl };
            else
                return getReceivers(attribute_labels);
        }

        /// <summary>
        /// Accepts the combo box itself or a label to look up. A label that matches some other kind
        /// of control, or nothing at all, gives null.
        /// </summary>
        ComboBoxWithDefaultText getLayerControl(object layer_label)
        {
            
            if (layer_label is ComboBoxWithDefaultText comboBox)
                return comboBox;

            var receiver = this[layer_label.ToString()];
            if (receiver is ComboBoxWithDefaultText box)
                return box;

            return null;
        }

        /// <summary>
        /// Clears and refills only the receivers that are ComboBoxWithDefaultText; other controls,
        /// and null entries from failed lookups, are skipped.
        /// </summary>
        void populateReceivers(List<Control> receivers, List<string> attrs)
        {
            foreach (var control in receivers)
            {
                if (control is ComboBoxWithDefaultText box)
                {
                    box.Items.Clear();
                    foreach (var attribute in attrs)
                    {
                        box.Items.Add(attribute);
                    }
                    box.Refresh();
                }
            }
        }

        /// <summary>
        /// For a sequence, each element is either taken as a control or looked up by its text, and
        /// a failed lookup adds null. A plain string is not an IEnumerable of object, so it takes
        /// the single-label branch. Any other value gives an empty list.
        /// </summary>
        List<Control> getReceivers(object attribute_labels)
        {
            var controls = new List<Control>();

            if (attribute_labels is IEnumerable<object> labels)
            {
                foreach (var l in labels)
                {
                    var control = l as Control;
                    if (control != null)
                        controls.Add(control);
                    else
                        controls.Add(this[l.ToString()]);
                }
            }
            else if (attribute_labels is string label)
                controls.Add(this[label]);

            return controls;
        }


        /// <summary>
        /// Converts the label to a control name and searches only the container's direct children.
        /// It returns null when there is no match or more than one, as with two controls added
        /// under the same label.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("ctrl_by_label")]
        Control this[string label]
        {
            get
            {
                string name = get_ctrl_name(label);
                var controls = container.Controls.Find(name, false);
                if (controls != null && controls.Length == 1)
                    return controls[0];
                return null;
            }
        }

        /// <summary>
        /// Spaces and dots become underscores and colons are dropped: "Input file: v1.2" becomes
        /// "Input_file_v1_2". Different labels can therefore map to the same name.
        /// </summary>
        string get_ctrl_name(string label)
        {
            return label.Replace(" ", "_").Replace(".", "_").Replace(":", "");
        }

        /// <summary>
        /// Adds nothing for a null or empty title; otherwise adds a label and switches it to the
        /// bold version of its font.
        /// </summary>
        void addBoldTitle(string title)
        {
            if (string.IsNullOrEmpty(title))
                return;

            var lbl = add_label(title);
            lbl.Font = new Font(lbl.Font.Name, lbl.Font.Size, FontStyle.Bold);
        }

        /// <summary>
        /// Adds the control, optionally advances the cursor by the control's height plus the
        /// margin, assigns the next tab index, and then lets checkFormWidth react to the control's
        /// bounds.
        /// </summary>
        private void addToForm(Control control, bool updateY = true)
        {
            container.Controls.Add(control);
            if (updateY)
                YPosition = YPosition + control.Height + margin;
            control.TabIndex = tabIndex;
            tabIndex++;
            checkFormWidth(control);
        }

        /// <summary>
        /// Empty here; derived classes can override it to react to each placed control.
        /// </summary>
        protected virtual void checkFormWidth(Control control)
        {
        }

        /// <summary>
        /// The Name is set before loadLastingSetting because the lookup is keyed by it. Only a null
        /// default loads the remembered text; an empty string is kept as given.
        /// </summary>
        CaptionTextBox addTextbox(string label, string default_value)
        {
            CaptionTextBox textBox;
            textBox = new CaptionTextBox();
            textBox.Location = new System.Drawing.Point(currentX, YPosition);
            textBox.Size = new System.Drawing.Size(boxWidth, 20);
            textBox.Name = get_ctrl_name(label);
            textBox.Text = default_value;

            if (default_value == null)
                loadLastingSetting(textBox);

            addToForm(textBox);

            return textBox;
        }

        ComboBoxWithDefaultText addComboBox()
        {
            ComboBoxWithDefaultText comboBox;
            comboBox = new ComboBoxWithDefaultText();
            comboBox.Location = new System.Drawing.Point(currentX, YPosition);
            comboBox.Size = new System.Drawing.Size(boxWidth, 21);
            addToForm(comboBox);
            return comboBox;
        }

        /// <summary>
        /// The button is added without moving the cursor, made square at its own height, and moved
        /// right of the text box, centered on it vertically. With a 20-high box and a 23-high
        /// button the offset is (20-23)/2 = -1 under integer division. checkFormWidth runs again
        /// because the button moved after addToForm checked it.
        /// </summary>
        HighlightableButton addButtonAfterBox(CaptionTextBox textbox)
        {
            HighlightableButton button;
            button = addButton("");
            button.Size = new System.Drawing.Size(button.Height, button.Height);
            button.Image = PCSWMM.Properties.Resources._16_openProject;

            button.Border.Style = BorderStyle3D.Flat;
            button.ButtonProperties.ShowFocusRect = false;
            button.TransparentBackground = true;

            button.Location = new System.Drawing.Point(textbox.Bounds.Right + margin, textbox.Location.Y + (textbox.Height - button.Height) / 2);
            checkFormWidth(button);
            return button;
        }

        /// <summary>
        /// Text with an anchor tag becomes a rich label built by Form1.CreateLabel; other text
        /// becomes an auto-sized plain Label. Both move the cursor below the label.
        /// </summary>
        public Control add_label(string text)
        {
            if (AppHelpers.ContainsAnchorTag(text))
            {
                var richLabel = Form1.CreateLabel(text);
                richLabel.Location = new Point(currentX, YPosition);
                addToForm(richLabel);
                return richLabel;
            }
            else
            {
                var label = new Label();
                label.Text = text;
                label.AutoSize = true;
                label.Location = new System.Drawing.Point(currentX, YPosition);
                addToForm(label);
                return label;
            }
        }

        /// <summary>
        /// An empty title is skipped, but the description label is still added, and one more gap
        /// follows both.
        /// </summary>
        public void add_title(string title, string description = null)
        {
            addBoldTitle(title);
            add_label(description);

            YPosition += margin;
        }

        /// <summary>
        /// The grid's background follows the container's, and each later BackColorChanged reapplies
        /// the palette. Users can't add, delete or reorder rows and columns or resize rows.
        /// </summary>
        public DataGridView add_grid(string label, int height)
        {
            add_label(label);
            var grid = new DataGridView();
            grid.Name = get_ctrl_name(label);
            grid.Location = new System.Drawing.Point(currentX, YPosition);
            grid.Size = new System.Drawing.Size(BoxWidth, height);
            grid.BackgroundColor = container.BackColor;
            container.BackColorChanged += (sender, e) =>{ AppHelpers.ApplyPaletteToGrid(grid); grid.BackgroundColor = container.BackColor; };

            grid.BorderStyle = System.Windows.Forms.BorderStyle.None;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AllowUserToOrderColumns = false;
            grid.AllowUserToResizeRows = false;
            grid.RowHeadersVisible = false;
            addToForm(grid);
            return grid;
        }

        /// <summary>
        /// Caption label, then the text box, then one extra gap beyond the one addToForm leaves.
        /// </summary>
        public CaptionTextBox add_textbox(string label, string default_value = null)
        {
            add_label(label);
            var tb = addTextbox(label, default_value);
            YPosition += margin;
            return tb;
        }

        /// <summary>
        /// Sets the text only when a value is stored under this box's name; otherwise the existing
        /// text stays.
        /// </summary>
        void loadLastingSetting(CaptionTextBox textbox)
        {
            if (stringSettings.ContainsKey(textbox.Name))
            {
                string val;
                stringSettings.TryGetValue(textbox.Name, out val);
                textbox.Text = val;
            }
        }

        /// <summary>
        /// For type "folder", matched exactly and case-sensitively, the button opens a folder
        /// browser. For "save" or "open", in any case and with surrounding spaces trimmed, it opens
        /// the matching file dialog. Any other type makes the click do nothing. The chosen path
        /// goes into the text box.
        /// </summary>
        public CaptionTextBox add_textbox_with_button(string label, string type, string default_value = null, object file_types = null)
        {
            add_label(label);
            var textbox = addTextbox(label, default_value);

            var button = addButtonAfterBox(textbox);
            
            YPosition += margin;

            button.Click += (sender, e) =>
            {
                if (type == "folder")
                {
                    Form form2 = null;
                    // The owner is the text box's top-level Form, or null when the box isn't
                    // hosted in a Form.
                    Form form3 = textbox.TopLevelControl as Form;
                    if (form3 != null)
                    {
                        form2 = form3;
                    }
                    FileDialogs.BrowseForFolder(textbox.Text, textbox, form2, null);
                    return;
                }
                using (FileDialog fileDialog = getFileDialog(type, out bool isSave))
                {
                    if (fileDialog == null)
                        return;

                    string error = null;
                    try
                    {
                        fileDialog.Filter = BuildFileFilter(file_types, isSave, out error);
                    }
                    catch
                    {
                        // An invalid filter entry sets error before BuildFileFilter throws, so its
                        // message is rethrown. Any other failure falls back to an empty filter.
                        if (error != null)
                            throw new Exception(error);
                        else
                            fileDialog.Filter = string.Empty;
                    }

                    // The text box changes only when the user confirms with OK.
                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {
                        textbox.Text = fileDialog.FileName;
                    }
                }
            };
            return textbox;
        }
        /// <summary>
        /// isSave is true only for "save". A null or unrecognized type gives a null dialog, which
        /// the caller treats as doing nothing.
        /// </summary>
        FileDialog getFileDialog(string type, out bool isSave)
        {
            type = type?.ToLower().Trim();
            if (type == "save"){
                isSave = true;
                return new SaveFileDialog();
            }
            isSave = false;
            if (type == "open")
                return new OpenFileDialog();
            return null;
        }


        /// <summary>
        /// The Name is set before loadLastingSetting because the lookup is keyed by it. Unlike the
        /// list box, items are added as given, without the TObject ID mapping.
        /// </summary>
        public ComboBoxWithDefaultText add_combobox(string label, object items, bool editable = false)
        {
            add_label(label);
            var comboBox = addComboBox();
            
            comboBox.Name = get_ctrl_name(label);
            comboBox.Editable = editable;
            populateList(comboBox.Items, items);
            YPosition += margin;
            loadLastingSetting(comboBox);
            return comboBox;
        }

        /// <summary>
        /// Adds each converted item as is; a null conversion adds nothing.
        /// </summary>
        void populateList(NListBoxItemCollection itemCollection, object items)
        {
            var objs = PCSWMMpy.GetArray<object>(items);
            if (objs == null)
                return;

            foreach (var o in objs)
            {
                itemCollection.Add(o);
            }
        }

        /// <summary>
        /// Selects the item matching the stored value. When nothing matches and the box is
        /// editable, it puts the raw value in as text instead.
        /// </summary>
        void loadLastingSetting(ComboBoxWithDefaultText combox)
        {
            if (stringSettings.ContainsKey(combox.Name))
            {
                string val;
                stringSettings.TryGetValue(combox.Name, out val);
                combox.SelectMatchingItem(val);
                if (combox.SelectedIndex < 0 && combox.Editable)
                    combox.Text = val;
            }
        }

        /// <summary>
        /// Width is the measured label width plus 20 for the box, not BoxWidth, and the height is
        /// defY.
        /// </summary>
        public NCheckBox add_checkbox(string label, bool markChecked = false)
        {
            NCheckBox checkBox = new NCheckBox();
            checkBox.Name = get_ctrl_name(label);
            checkBox.ButtonProperties.BorderOffset = 2;
            checkBox.Location = new System.Drawing.Point(currentX, YPosition);
            checkBox.Size = new System.Drawing.Size(TextRenderer.MeasureText(label, checkBox.Font).Width + 20, defY);
            checkBox.Text = label;
            checkBox.Checked = markChecked;

            addToForm(checkBox);
            return checkBox;
        }

        /// <summary>
        /// Adds a caption label, then a multi-select tree below it, returned as its NTreeView base
        /// type.
        /// </summary>
        public NTreeView add_treeview(string label, int height = 200)
        {
            add_label(label);
            var treeView = new MultiSelectTreeView();
            treeView.Name = get_ctrl_name(label);

            treeView.Location = new System.Drawing.Point(currentX, YPosition);
            treeView.Size = new System.Drawing.Size(BoxWidth, height);
            treeView.Text = label;

            addToForm(treeView);

            return treeView;
        }


        /// <summary>
        /// Sized the same way as add_checkbox: measured text plus 20 wide and defY high.
        /// </summary>
        public NRadioButton add_radiobutton(string label, bool markChecked = false)
        {
            NRadioButton radioButton = new NRadioButton();
            radioButton.Name = get_ctrl_name(label);
            radioButton.ButtonProperties.BorderOffset = 2;
            radioButton.Location = new System.Drawing.Point(currentX, YPosition);
            radioButton.Size = new System.Drawing.Size(TextRenderer.MeasureText(label, radioButton.Font).Width + 20, defY);
            radioButton.Text = label;
            radioButton.Checked = markChecked;
            addToForm(radioButton);
            return radioButton;
        }

        /// <summary>
        /// Matches the name case-insensitively against a fixed set of icon names; an unknown or
        /// null name returns null.
        /// </summary>
        internal static Image ResolveIconImage(string imageName)
        {
            imageName = imageName?.ToLower();
            switch (imageName)
            {
                case "new":
                    {
                        return Resources._16_newProject;
                    }
                case "save":
                    {
                        return Resources._16_save;
                    }
                case "open":
                    {
                        return Resources._16_openProject;
                    }
                case "cut":
                    {
                        return Resources._16_cut;
                    }
                case "copy":
                    {
                        return Resources._16_copy;
                    }
                case "paste":
                    {
                        return Resources._16_paste;
                    }
                case "update":
                    {
                        return Resources._16_pull_h;
                    }
                case "add":
                    {
                        return Resources._16_addShape;
                    }
                case "remove":
                    {
                        return Resources._16_remove;
                    }
                case "delete":
                    {
                        return Resources._16_deleteShape;
                    }
                case "setting":
                    {
                        return Resources._16_options;
                    }
            }
            return null;
        }

        /// <summary>
        /// A string is either a keyword, a filter with "|" returned as is, or an extension; "csv"
        /// becomes "*.csv|*.csv". The string is lower-cased first, so a passed-through filter loses
        /// its capitals. A sequence builds one description/pattern pair per entry: ["Text (*.txt)",
        /// "csv"] gives "Text (*.txt)|*.txt|*.csv|*.csv". An entry with a space and no
        /// parenthesized extension sets error and throws. A null file_types gives an empty filter.
        /// </summary>
        internal static string BuildFileFilter(object file_types, bool isSave, out string error)
        {
            error = null;
            if (file_types == null)
                return string.Empty;

            var statement = file_types as string;
            if (statement != null)
            {
                var mainForm = AppContext.MainForm;
                statement = statement.ToLower();
                switch (statement)
                {
                    case "all":
                    case "al":
                    case "all_layer":
                        return mainForm.OpenFileFilter;
                    case "input":
                    case "input_file":
                        return "SWMM5/EPANET Input Files(*.inp)| *.inp";
                    case "image_layer":
                    case "il":
                        {
                            if (isSave)
                                return "Windows Bitmap(*.bmp)|*.BMP|JPEG File Interchange Format (*.jpg)|*.JPG|Portable Network Graphic (*.png)|*.PNG|Tag Image File Format (*.tiff)|*.TIF";
                            return mainForm.pixelFileFilter;
                        }
                    case "vector_layer":
                    case "vector":
                    case "vl":
                        {
                            if (isSave)
                                return AppHelpers.GetShapefileFilter(true);
                            return mainForm.string_57;
                        }
                    case "raster_layer":
                    case "raster":
                    case "rl":
                        {
                            if (isSave)
                                return "Arcinfo Float Binary Grid (*.FLT)|*.FLT|Arcinfo ASCII Grid (*.GRD)|*.GRD";
                            return AppHelpers.GetRasterFilter();
                        }
                    default:
                        break;
                }
                if (statement.Contains("|"))
                    return statement;
                if (!statement.StartsWith("*."))
                    statement = "*." + statement;
                return statement + "|" + statement;
            }
            var strs = PCSWMMpy.GetArray<string>(file_types)?.ToArray<string>();
            if (strs != null)
            {
                string extension;
                string filter = string.Empty;
                string[] strArrays = strs;
                for (int i = 0; i < strArrays.Length; i++)
                {
                    var value = strArrays[i];
                    if (tryParseFilter(value, "(*.", out extension, ref statement))
                        statement = value;
                    else if (tryParseFilter(value, "(.", out extension, ref statement))
                    {
                        // For "Data (.dat)" the extension ".dat" is turned into "*.dat" in both
                        // the description and the pattern, giving "Data (*.dat)".
                        statement = value.Replace(extension, "*" + extension);
                        extension = "*" + extension;
                    }
                    else if (!value.Contains(" "))
                    {
                        if (!value.StartsWith("*."))
                            statement = extension = "*." + value;
                        else
                            statement = extension = value;
                    }
                    else
                    {
                        error = "Invalid filter: " + value + "\r\nFilter format:    description (*.ext)";
                        throw new Exception(error);
                    }
                    filter = filter + statement + "|" + extension + "|";
                }
                // Drops the trailing separator left by the last pair.
                filter = filter.TrimEnd(new char[] { '|' });
                return filter;
            }
            return string.Empty;
        }

        /// <summary>
        /// Needs the marker after some description (index above 0) and a closing parenthesis at the
        /// end. For "Text (*.txt)" it takes "*.txt)" after the opening parenthesis, cuts the ")" to
        /// get "*.txt", and sets statement back to the whole item.
        /// </summary>
        private static bool tryParseFilter(string item, string marker, out string extension, ref string statement)
        {
            int markerIndex = item.IndexOf(marker);
            if (markerIndex > 0 && item.EndsWith(")"))
            {
                statement = item.Substring(markerIndex + 1);
                extension = statement.Substring(0, statement.Length - 1);
                statement = item;
                return true;
            }
            extension = null;
            return false;
        }
    }

    /// <summary>
    /// Exposes the tab control created by add_tab_control; add_page appends a styled page with the
    /// given caption and returns a PyTabPage for laying out controls on it.
    /// </summary>
    public class PyTabControl
    {
        public NTabControl TabControl { get; private set; }
        internal PyTabControl(Control4 tabControl)
        {
            this.TabControl = tabControl;
        }
        public PyTabPage add_page(string caption)
        {
            StyledTabPage tabPage = new StyledTabPage();
            tabPage.Text = caption;

            this.TabControl.TabPages.Add(tabPage);
            return new PyTabPage(tabPage);
        }
    }

    /// <summary>
    /// Lays out controls on one tab page with its own cursor and tab order. The Y cursor starts at
    /// 18 and X keeps its default, while the settings dictionary is shared with every other
    /// container.
    /// </summary>
    public class PyTabPage: PyContainerControl
    {
        public NTabPage TabPage { get; private set; }
        internal PyTabPage(NTabPage tabPage)
        {
            this.TabPage = tabPage;
            
            setContainer(tabPage);
            CurrentY = 18;
        }
    }
}
