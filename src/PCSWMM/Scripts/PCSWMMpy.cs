/*
 * Exposes the host application to Python scripts as a single object. Factory methods build
 * geometry, dates, notes, demands, emails and dialogs, and properties hand out wrappers for the
 * open SWMM or EPANET project, the map, graphs and tools. InitProject recreates the SWMM and
 * EPANET wrappers and drops whichever IronPython or CPython scope was attached through
 * SetIronPython or SetCPython; it runs in the constructor and after each project open or close.
 * Values coming from either Python engine are turned into .NET lists by CheckList and GetArray,
 * which the vertex, phone-number and attachment methods rely on. A case-insensitive key store, the
 * output text box and a pip lock are static, so every instance shares them. The rest of the file
 * holds the email object and small classes that give scripts names for WinForms and dialog
 * constants.
 */
using Gigasoft.ProEssentials.Enums;
using IronPython.Modules;
using IronPython.Runtime;
using Microsoft.Scripting.Hosting;
using Nevron.UI.WinForm.Controls;
using PCSWMM.EPANET;
using PCSWMM.Properties;
using PCSWMM.Utility;
using Python.Runtime;
using Python.Runtime.Codecs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;
using NevronColor = Nevron.Drawing.NColor;
using TatukGIS.NDK;
using System.Xml.Serialization;

namespace PCSWMM.Scripts
{
    public class PCSWMMpy
    {
        /// <summary>
        /// Set the RichTextBox for ouput
        /// </summary>
        /// <param name="txtBox"></param>
        internal static void SetOutput(RichTextBox txtBox) { txtOutput = txtBox; }
        /// <summary>
        /// Static, so every instance writes to and clears the same box; clear_output does nothing
        /// while it is null.
        /// </summary>
        static RichTextBox txtOutput;

        #region variables and properties

        /// <summary>
        /// Replaced by InitProject; the SWMM and EPANET getters replace them again whenever a
        /// wrapper reports itself outdated.
        /// </summary>
        PySWMM swmm5;
        PyEPANET epanet;
        /// <summary>
        /// Created on first use by TwoD, Tools and FloodAnalysis and kept afterwards, because
        /// InitProject does not reset these.
        /// </summary>
        Py2DLayerSettings py2D;
        PyTools tools;
        PyFloodAnalysis floodAnalysis;

        internal const string pcpy = "pcpy";
        internal const string pcpyDot = "pcpy.";
        internal const string ClassName = "PCSWMM.Scripts.PCSWMMpy";

        /// <summary>
        /// Backs DataStore. It is created by the first non-null store, with a case-insensitive
        /// comparer. Because it is static, values survive InitProject and are seen by every
        /// instance, including the ones built for run_script.
        /// </summary>
        static Dictionary<string, object> dataTable;


        /// <summary>
        /// Returns the stored value for the key, or null when nothing is stored or the table does
        /// not exist yet; a null or empty key throws.
        /// </summary>
        private object getDataStore(string key)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("Empty key value.");

            if (dataTable != null)
                if (dataTable.ContainsKey(key))
                {
                    object tmp;
                    dataTable.TryGetValue(key, out tmp);
                    return tmp;
                }

            return null;
        }
        /// <summary>
        /// Stores, replaces or removes a value. Null removes an existing key and is otherwise
        /// ignored, so reading back a key after storing null gives null either way. Keys compare
        /// without case: after storing "Run" = 5, storing "run" = null removes it. Project wrappers
        /// are refused with an exception.
        /// </summary>
        private void setDataStore(string key, object value)
        {
            if (string.IsNullOrEmpty(key))
                throw new Exception("Empty key value.");

            if (value is PySWMM)
                throw new Exception("Cannot store current project.");
            if (value is PyEPANET)
                throw new Exception("Cannot store current project.");

            if (dataTable == null)
                dataTable = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

            if (dataTable.ContainsKey(key))
            {
                if (value == null)
                {
                    dataTable.Remove(key);
                    return;
                }

                dataTable[key] = value;
            }
            else if (value != null)
            {
                dataTable.Add(key, value);
            }
        }

        /// <summary>
        /// Get/Set the storage object
        /// </summary>
        public IndexProperty<string, object> DataStore;

        public NPalette Palette => NUIManager.Palette;
        public string ScriptsFolder => ScriptBase.ScriptFolder;
        public string LibFolder => ScriptBase.LibFolder;
        public string PCSWMMFolder => FormMain.string_60;
        public string Language => StringTable.GetLanguage().ToString();

        /// <summary>
        /// Get the SWMM5 project if available. Raise exception if a project is not open. 
        /// </summary>
        public PySWMM SWMM
        {
            // When the wrapper is outdated, InitProject replaces both the SWMM and EPANET wrappers
            // and clears any attached Python scope; the project check then runs on the fresh
            // wrapper.
            get
            {
                if (swmm5.IsOutdated)
                    InitProject();

                swmm5.CheckSWMMProject();
                return swmm5;
            }
            private set { swmm5 = value; }
        }

        /// <summary>
        /// Get the EPANET project if available. Raise exception if a project is not open. 
        /// </summary>
        public PyEPANET EPANET
        {
            // Same refresh as SWMM: an outdated EPANET wrapper also resets the SWMM wrapper and
            // the Python scopes before the check.
            get
            {
                if (epanet.IsOutdated)
                    InitProject();

                epanet.CheckEPANETProject();
                return epanet;
            }
            private set { epanet = value; }
        }

        /// <summary>
        /// Visualization funcitons for 2D flow modeling and flood analysis
        /// </summary>
        public Py2DLayerSettings TwoD
        {
            // Reading SWMM here refreshes and checks the project first; the settings object is
            // then created once and reused.
            get
            {
                if (SWMM == null)
                    throw new Exception("Please open a PCSWMM/SWMM5 project first.");
                if (py2D == null)
                    py2D = new Py2DLayerSettings();
                return py2D;
            }
        }

        public PyTools Tools
        {
            get
            {
                if (tools == null)
                    tools = new PyTools();
                return tools;
            }
        }

        public PyFloodAnalysis FloodAnalysis
        {
            // Same project check as TwoD before the analysis object is created or reused.
            get
            {
                if (SWMM == null)
                    throw new Exception("Please open a PCSWMM/SWMM5 project first.");
                if (floodAnalysis == null)
                    floodAnalysis = new PyFloodAnalysis();
                return floodAnalysis;
            }
        }

        /// <summary>
        /// Created once in the constructor; Graph and Map receive this instance.
        /// </summary>
        public readonly PyGIS Map;
        public readonly PyTimeseries Graph;
        public readonly PyEnum Enum;
        public readonly PyBaseInterpreter Interpreter;
        public readonly Color Color;

        /// <summary>
        /// Static cache: the file version is read on first access and then shared by all instances.
        /// </summary>
        static string version = null;
        public string Version
        {
            get
            {
                if (string.IsNullOrEmpty(version))
                    version = FormWelcome.GetFileVersion();
                return version;
            }
        }
        #endregion

        public PyEvent Event()
        {
            return new PyEvent();
        }
        public PyEvent Event(DateTime start, DateTime end)
        {
            return new PyEvent(start, end);
        }

        #region Class forms

        /// <summary>
        /// The default button set const_9 is the one PyButtonType calls RunClose.
        /// </summary>
        public PyForm Form(string caption = null, Action<int> action = null, MessageButtons button_type = MessageButtons.const_9, FormBorderStyle border_style = FormBorderStyle.Fixed3D)
        {
            return new PyForm(caption, action, border_style, button_type);
        }
        /// <summary>
        /// Show a message box and return the button the user chose.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="title"></param>
        /// <param name="icon_type"></param>
        /// <returns></returns>
        public DlgResult show_messagebox(string message, string title, MessageBoxIcon icon_type = MessageBoxIcon.None, MessageButtons button_type = MessageButtons.const_0)
        {
            // Messages containing an anchor tag go to the legacy dialog; all others use the
            // captioned one. The default const_0 is the set PyButtonType calls OK.
            if (AppHelpers.ContainsAnchorTag(message))
                return FormMessage.ShowTextLegacy(message, title, button_type, icon_type);
            return FormMessage.ShowTextWithKindCaption(message, title, button_type, icon_type);
        }
        #endregion

        #region Class Cordiante System

        public TatukGIS.NDK.TGIS_Point Vertex(double x, double y)
        {
            return new TGIS_Point(x, y);
        }

        /// <summary>
        /// Arguments come as the x range then the y range, but TGIS_Extent takes both minimums
        /// first, so Extent(0, 10, 5, 20) builds TGIS_Extent(0, 5, 10, 20).
        /// </summary>
        public PyExtent Extent(double min_x, double max_x, double min_y, double max_y)
        {
            return new PyExtent(new TGIS_Extent(min_x, min_y, max_x, max_y));
        }

        #endregion

        #region Class Pair
        public PyPair Pair(object key, object val)
        {
            return new PyPair(key, val);
        }
        #endregion

        #region Class Geometry

        /// <summary>
        /// xy.Point(5, 4)
        /// </summary>
        /// <param name="arg1">x</param>
        /// <param name="arg2">y</param>
        /// <returns></returns>
        public PyGeometry Point(object arg1, object arg2)
        {
            return Point(new TatukGIS.NDK.TGIS_Point(TypeHelper.ToDouble(arg1), TypeHelper.ToDouble(arg2)));
        }

        /// <summary>
        /// script.Point(ee.Vertex(325537.256353, 4716947.977930))
        /// </summary>
        /// <param name="vertex"></param>
        /// <returns></returns>
        public PyGeometry Point(TGIS_Point vertex)
        {
            TGIS_ShapePoint point = new TGIS_ShapePoint();
            AppHelpers.SetShapePoint(point, vertex);

            return new PyGeometry(point);
        }

        /// <summary>
        /// A .NET vertex array binds to this params overload; any other value, such as a Python
        /// list, takes the object overload and is converted by GetVertices.
        /// </summary>
        public PyGeometry Line(params TatukGIS.NDK.TGIS_Point[] list_of_vertex)
        {
            return newLine(list_of_vertex);
        }
        public PyGeometry Line(object list_of_vertex)
        {
            return newLine(GetVertices(list_of_vertex));
        }
        /// <summary>
        /// Shared by both Line overloads; all vertices become one arc shape.
        /// </summary>
        private PyGeometry newLine(TGIS_Point[] vertices)
        {
            TGIS_ShapeArc shape = new TGIS_ShapeArc();
            AppHelpers.SetShapePoints(shape, vertices);

            return new PyGeometry(shape);
        }

        /// <summary>
        /// Accepts the same inputs as the object Line overload, converted by GetVertices.
        /// </summary>
        public PyGeometry Polygon(object list_of_vertex)
        {
            TGIS_ShapePolygon polygon = new TGIS_ShapePolygon();
            AppHelpers.SetShapePoints(polygon, GetVertices(list_of_vertex));

            return new PyGeometry(polygon);
        }

        /// <summary>
        /// An existing TGIS_Point array is returned as is. Anything else goes through GetArray, and
        /// a result with no points throws. That includes null and a list of plain numbers, whose
        /// items are not points and are dropped.
        /// </summary>
        internal static TatukGIS.NDK.TGIS_Point[] GetVertices(object list_of_vertex)
        {
            if (list_of_vertex is TatukGIS.NDK.TGIS_Point[])
                return (TatukGIS.NDK.TGIS_Point[])list_of_vertex;

            List<TatukGIS.NDK.TGIS_Point> vertices = GetArray<TatukGIS.NDK.TGIS_Point>(list_of_vertex);
            if (vertices.Count == 0)
                throw new Exception("Invalid vertex list.");

            return vertices.ToArray();
        }
        #endregion

        #region Class DateTime, DateTimeValue, DateValue
        public DateTime Date(int year, int month, int day)
        {
            return new DateTime(year, month, day);
        }
        public DateTime DateTime(int year, int month, int day, int hours, int minutes, int seconds)
        {
            return new DateTime(year, month, day, hours, minutes, seconds);
        }

        /// <summary>
        /// Accepts a .NET or Python date/time through getTime; the value goes through
        /// TypeHelper.ToSingle.
        /// </summary>
        public PyDateTimeValue DateTimeValue(object time, object value)
        {
            return new PyDateTimeValue(getTime(time), TypeHelper.ToSingle(value));
        }
        /// <summary>
        /// Converts a .NET DateTime or one of the Python datetime types. Sub-second parts of Python
        /// values are dropped, and any other input, including null, throws.
        /// </summary>
        static DateTime getTime(object time)
        {
            if (time is DateTime dateTime)
                return dateTime;

            else if (time is PythonDateTime.datetime)
            {
                // In Python a datetime is also a date, so it is tested before date; the reverse
                // order would lose its time of day.
                PythonDateTime.datetime pyDateTime = time as PythonDateTime.datetime;
                return new DateTime(pyDateTime.year, pyDateTime.month, pyDateTime.day, pyDateTime.hour, pyDateTime.minute, pyDateTime.second);
            }
            else if (time is PythonDateTime.date)
            {
                PythonDateTime.date pyDate = time as PythonDateTime.date;
                return new DateTime(pyDate.year, pyDate.month, pyDate.day);
            }
            else if (time is PythonDateTime.time)
            {
                // A bare time has no date, so the local clock's current date is used: 14:30:00
                // read on any day gives that day at 14:30:00.
                DateTime now = System.DateTime.Now;
                PythonDateTime.time time1 = time as PythonDateTime.time;
                return new DateTime(now.Year, now.Month, now.Day, time1.hour, time1.minute, time1.second);
            }
            throw new Exception("Invalid date/time: " + time?.ToString());
        }
        #endregion

        #region Class Attribute
        public PyAttribute Attribute(string name, string type, int width = 50)
        {
            return new PyAttribute(name, type, width);
        }
        #endregion

        #region Class Email and Messenger
        public PyEmail Email()
        {
            return new PyEmail();
        }
        public PyTextMessage TextMessage()
        {
            return new PyTextMessage();
        }
        #endregion

        #region Class CoordinateSystem

        public PyCoordinateSystem CoordinateSystem(string prj_file_name)
        {
            return new PyCoordinateSystem(prj_file_name);
        }
        public PyCoordinateSystem CoordinateSystem(int epsg)
        {
            return new PyCoordinateSystem(epsg);
        }
        #endregion

        #region Class Geometry (again!)

        public PyGeometry Geometry(string type)
        {
            // Case and surrounding spaces are ignored, so " Polygon " works; a null type stays
            // null and falls through to the exception.
            type = type?.ToLower().Trim();
            if (type == "polygon")
                return new PyGeometry(new TGIS_ShapePolygon());
            if (type == "line")
                return new PyGeometry(new TGIS_ShapeArc());
            if (type == "point")
                return new PyGeometry(new TGIS_ShapePoint());

            throw new Exception("Invalid shape type: " + type + Environment.NewLine + "point, line or polygon is required.");
        }

        #endregion

        /// <summary>
        /// Get the input file for importing or exporting rainfall, runoff, and routing time series (".dat"). 
        /// Raise exception if the input parameter is invalid.
        /// </summary>
        /// <param name="useOrSave">'use' for importing or 'save' for exporting.</param>
        /// <param name="type">'rain', 'runoff', or 'routing'.</param>
        /// <param name="fileName">The input file path.</param>
        /// <returns></returns>
        public PyInterfaceFile InterfaceFile(string useOrSave, string type, string fileName)
        {
            // Both keywords are checked against the FormFileSelector lists before the file name is
            // checked.
            useOrSave = PyValidate.CheckList(FormFileSelector.UseSaveKeywords, useOrSave, null);
            type = PyValidate.CheckList(FormFileSelector.FileTypeKeywords, type, null);
            if (string.IsNullOrEmpty(fileName))
                throw new Exception("Interface file name is required.");

            return new PyInterfaceFile(useOrSave, type, fileName);
        }

        #region Class EPANET

        public PyEPANETInputFile open_epanet_input(string input_file)
        {
            // The file is read here, so a missing or unreadable file fails at this call; the
            // loaded project is wrapped for scripting.
            InpFileLoader loader = new InpFileLoader(null);
            loader.Load(input_file, null);
            return new PyEPANETInputFile(loader.Project());
        }
        public PyEPANETInputFile create_epanet_input(string input_file)
        {
            // Nothing is read or written here; the new empty project only carries the path.
            return new PyEPANETInputFile(new PCSWMM.EPANET.TProject2() { FilePath = input_file });
        }
        #endregion

        #region Class SWMM

        public PySWMMInputFile open_swmm_input(string input_file)
        {
            // Loads the input file at this call and wraps the resulting project.
            ProjectInputReader project = new ProjectInputReader(null);
            project.LoadFile(input_file, null);
            return new PySWMMInputFile(project.Project());
        }
        public PySWMMInputFile create_swmm_input(string input_file)
        {
            // Nothing is read or written here; the project starts from default options and only
            // carries the path.
            TProject project = new TProject();
            project.SetDefaultOptions();
            project.FilePath = input_file;
            return new PySWMMInputFile(project);
        }

        #endregion

        #region Class PyDateTimeValue

        public PyDateTimeValue DateTimeValue(string date, string time, object value)
        {
            // Unlike the other DateTimeValue overload, date and time arrive as text and are
            // assigned before SetTime runs; the value is converted with ToSingle and cast to
            // float.
            PyDateTimeValue dateTimeValue = new PyDateTimeValue() { Date = date, Time = time, Value = (float)TypeHelper.ToSingle(value) };
            dateTimeValue.SetTime();
            return dateTimeValue;
        }

        #endregion

        #region Class PyDemand

        /// <summary>
        /// Create a demand.
        /// </summary>
        /// <param name="demand"></param>
        /// <param name="pattern">A valid time-pattern ID.</param>
        /// <param name="category"></param>
        /// <returns></returns>
        public PyDemand Demand(object demand, string pattern, string category)
        {
            // The pattern ID is validated only when one is given, so an empty pattern is allowed.
            // The demand is kept as text via ToString, and a null demand stays null.
            if (!string.IsNullOrEmpty(pattern))
                PyValidate.CheckName(pattern);

            return new PyDemand(new PCSWMM.EPANET.TDemand(null)
            {
                Demand = demand?.ToString(),
                Pattern = pattern,
                Category = category
            });
        }

        #endregion

        #region Class PyNote

        public PyNote Note(string content, string author = null)
        {
            return GetNote(content, author);
        }

        /// <summary>
        /// Empty or null content gives null instead of a note. Only a null author is replaced by
        /// the current user's display name, so an empty author stays empty. The creation time is
        /// the local clock at this call.
        /// </summary>
        internal static PyNote GetNote(string content, string author = null)
        {
            if (string.IsNullOrEmpty(content))
                return null;

            if (author == null) author = FormMain.userDisplayName;

            return new PyNote(new TNote()
            {
                CreateDate = System.DateTime.Now,
                Author = author,
                Contents = content
            });
        }
        #endregion

        #region Class enum

        /// <summary>
        /// Exposed under the name enum. The enum type comes from the first argument's runtime type,
        /// so a script passes any member of the wanted enum plus a member name, parsed without
        /// regard to case. Passing FormBorderStyle.Fixed3D with "sizable" returns
        /// FormBorderStyle.Sizable. Any failure, including a null first argument, is reported as
        /// one invalid-type exception.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("enum")]
        public object this[object enum_prop, string value]
        {
            get
            {
                Type type = enum_prop?.GetType();
                try
                {
                    return System.Enum.Parse(type, value, true);
                }
                catch
                {
                }
                throw new Exception(string.Format("Invalid {0} type: '{1}'", type, value));
            }
        }
        #endregion

        #region Messenger

        /// <summary>
        /// Send the text message.
        /// </summary>
        /// <param name="messenger"></param>
        public void send_text_message(PyTextMessage messenger)
        {
            // A null messenger is ignored.
            messenger?.Send();
        }

        /// <summary>
        /// Send the email.
        /// </summary>
        /// <param name="email"></param>
        public void send_email(PyEmail email)
        {
            // A null email is ignored; otherwise Send validates it before anything is sent.
            email?.Send();
        }
        #endregion

        #region ProgressBar
        public PyProgressBar ProgressBar(string text, int count)
        {
            return new PyProgressBar(text, count);
        }
        #endregion

        #region MyRegion

        public void close_project()
        {
            // Closing runs synchronously on the UI thread through Invoke. InitProject afterwards
            // gives scripts fresh SWMM and EPANET wrappers and detaches the Python scope, so
            // start_jupyterlab needs SetCPython again.
            FormMain mainForm = AppContext.MainForm;
            mainForm.Invoke(new Action(() =>
            {
                mainForm.CloseProjectInternal(true, false, true, true, true, null);
            }));
            InitProject();
        }
        public void exit_pcswmm()
        {
            // Closes the main form directly; no InitProject call follows.
            AppContext.MainForm.CloseMainForm();
        }
        public void open_project(string project_file_path)
        {
            FormMain mainForm = AppContext.MainForm;
            // The project is opened only when CloseProjectInternal reports that the current one
            // was closed; InitProject runs either way.
            mainForm.Invoke(new Action(() =>
            {
                if (mainForm.CloseProjectInternal(true, false, true, true, false, project_file_path))
                {
                    mainForm.OpenProject(project_file_path);
                }
            }));
            InitProject();
        }

        public void new_swmm_project(string input_file)
        {
            // The path is checked first, so creation is not attempted when the file or its .chi
            // companion exists; the new file is then opened like any project.
            validateInputPath(input_file);
            AppContext.MainForm.CreateSwmmProject(input_file, null);
            open_project(input_file);
        }
        public void new_epanet_project(string input_file)
        {
            // Same order as new_swmm_project: path check, creation, then open_project.
            validateInputPath(input_file);
            AppContext.MainForm.CreateEpanetProject(input_file, null);
            open_project(input_file);
        }
        /// <summary>
        /// The path must end in .inp in any case, and neither it nor the .chi file beside it may
        /// exist; for model.inp the check also looks for model.chi. The failure message comes from
        /// the localized string table.
        /// </summary>
        void validateInputPath(string input_file)
        {
            if (!input_file.EndsWith(".inp", StringComparison.OrdinalIgnoreCase))
                throw new Exception("Invalid project file path: " + input_file);

            string chiFile = Path.ChangeExtension(input_file, ".chi");
            if (File.Exists(input_file) || File.Exists(chiFile))
                throw new Exception(string.Format(StringTable.GetLocalizedString("896"), input_file));
            
        }
        #endregion

        public void run_script(string scriptName)
        {
            // Each call builds its own ScriptExec around this instance, so the called script works
            // with the same object; its console output goes to that executor's ConsoleOut.
            ScriptExec exec = new ScriptExec(this, null);
            ScriptCallScript script = new ScriptCallScript(scriptName, exec.ConsoleOut);
            exec.RunScript(script);
        }
        public void create_report(string reportName)
        {
            // The report runs the same way, on a new executor bound to this instance.
            ScriptExec exec = new ScriptExec(this, null);
            ScriptCreateReport script = new ScriptCreateReport(reportName);
            exec.RunScript(script);
        }

        /// <summary>
        /// Send a text message to the given cell numbers.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="list_of_cell_numbers"></param>
        public void send_text_message(string text, object list_of_cell_numbers)
        {
            ScriptExec exec = new ScriptExec(this, null);
            // The numbers may be a Python list, a .NET list or one string, all through GetArray;
            // non-string items are dropped.
            List<string> numbers = GetArray<string>(list_of_cell_numbers);
            ScriptSendSMS script = new ScriptSendSMS(text, numbers);
            exec.RunScript(script);
        }

        /// <summary>
        /// Send an email with the given attachments.
        /// </summary>
        /// <param name="emails"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="list_of_attachment_files"></param>
        public void send_email(string emails, string subject, string body, object list_of_attachment_files)
        {
            // Attachments accept the same kinds of input as the phone numbers. All checks happen
            // in Send, so a missing file or empty subject throws there before anything is sent.
            PyEmail pyEmail = new PyEmail();
            pyEmail.To = emails;
            pyEmail.Subject = subject;
            pyEmail.Body = body;
            foreach (string file in GetArray<string>(list_of_attachment_files))
            {
                pyEmail.attach_file(file);
            }
            pyEmail.Send();
        }

        /// <summary>
        /// Clear (delete) all text in the output text box. 
        /// </summary>
        public void clear_output()
        {
            try
            {
                // Clear runs on the thread of the box's parent. With no box or no parent nothing
                // happens, and any failure is swallowed.
                txtOutput?.Parent?.Invoke(new Action(txtOutput.Clear));
            }
            catch { }
        }

        public void start_jupyterlab()
        {
            // JupyterLab needs a CPython scope, set by SetCPython, and an interpreter reporting
            // exactly version 3.10.10.
            if (scopeCPython == null || Interpreter.Version != "3.10.10")
                throw new Exception("Invalid python version (" + Interpreter.Version + ").");

            // A background thread does not keep the process alive once the foreground threads end.
            Thread.CurrentThread.IsBackground = true;

            PythonNETRunner pythonNETRunner = new PythonNETRunner(null, this);
            // ShowJupyterLabUrl is passed to StartJupyter as the callback that reports the
            // address.
            PythonNETRunner.StartJupyter(scopeCPython, pythonNETRunner, ShowJupyterLabUrl);
        }

        #region Install

        // Only one pip runs at a time in the environment; a later install waits for the running one.
        private static readonly SemaphoreSlim installLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Installs the Jupyter base modules into the default interpreter. True when pip succeeded.
        /// </summary>
        internal System.Threading.Tasks.Task<bool> InstallJupyter()
        {
            return InstallWheel(PyInterpreter.JupyterBaseModules());
        }

        /// <summary>
        /// Installs the MCP server package into the default interpreter. True when pip succeeded.
        /// </summary>
        internal System.Threading.Tasks.Task<bool> InstallisMcpServer()
        {
            return InstallWheel("mcp");
        }

        /// <summary>
        /// Installs the comma-separated modules into the default interpreter on a background task.
        /// </summary>
        internal async System.Threading.Tasks.Task<bool> InstallWheel(string modules)
        {
            // Waits asynchronously on the static lock, so requests from any instance queue up; the
            // release in finally frees it even when pip throws.
            await installLock.WaitAsync();
            try
            {
                // Pip runs on a thread-pool task so the caller's thread is not blocked; its
                // success flag is the returned value.
                return await System.Threading.Tasks.Task.Run(() => DefaultPythonInterpreter.GetInstance().InstallModules(modules, null));
            }
            finally
            {
                installLock.Release();
            }
        }

        #endregion

        #region Translate

        public string translate(string text_in_English)
        {
            try
            {
                // English text needs no lookup, and any error from the localizer falls back to the
                // English text.
                if (StringTable.GetLanguage() == StringTable.Languages.English)
                    return text_in_English;
                return Localizer.Translate(text_in_English);
            }
            catch { return text_in_English; }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// Initialize a class to accesses pcswmmpy functions.
        /// </summary>
        internal PCSWMMpy()
        {
            // Must run first, because it creates the SWMM and EPANET wrappers that the SWMM and
            // EPANET properties read.
            InitProject();

            Graph = new PyTimeseries(this);
            Map = new PyGIS(this);

            Enum = new PyEnum();

            // Scripts index DataStore like a dictionary; reads and writes go to getDataStore and
            // setDataStore on the static table.
            DataStore = new IndexProperty<string, object>(getDataStore, setDataStore);

            Interpreter = new PyBaseInterpreter();
        }
        #endregion

        #region Set scope
        /// <summary>
        /// Called from the constructor, from the SWMM and EPANET getters when a wrapper is
        /// outdated, and after closing or opening a project. It leaves the 2D, tools and flood
        /// objects, Map, Graph and the DataStore as they are.
        /// </summary>
        internal void InitProject()
        {
            // Clear SWMM and EPANET projects in enviornment
            SWMM = new PySWMM(this);
            EPANET = new PyEPANET();

            scopeCPython = null;
            engineIronPython = null;
            scopeIronPython = null;
        }
        /// <summary>
        /// At most one kind of scope is set at a time; SetIronPython and SetCPython each clear the
        /// other kind.
        /// </summary>
        PyModule scopeCPython;
        ScriptEngine engineIronPython;
        ScriptScope scopeIronPython;
        internal void SetIronPython(ScriptEngine engine, ScriptScope scope)
        {
            engineIronPython = engine;
            scopeIronPython = scope;
            scopeCPython = null;
        }
        internal void SetCPython(PyModule scope)
        {
            scopeCPython = scope;
            engineIronPython = null;
            scopeIronPython = null;
        }
        #endregion

        #region Python lists

        /// <summary>
        /// Convert a Python list or iterable into a .NET list of T; other values are returned unchanged.
        /// </summary>
        internal static object CheckList<T>(object entities)
        {
            // Only Python.NET objects are converted here; IronPython lists and .NET values pass
            // through unchanged to GetArray.
            if (entities is PyObject pyObject)
            {
                try
                {
                    // The GIL is held while the object is decoded and copied, since both steps
                    // read the Python object.
                    using (Py.GIL())
                    {
                        PyType pyType = pyObject.GetPythonType();
                        ListDecoder listDecoder = ListDecoder.Instance;
                        // The list decoder is tried before the generic iterable decoder. An object
                        // neither can decode, a failed decode or any exception leaves the original
                        // object as the result.
                        if (listDecoder.CanDecode(pyType, typeof(IList<T>)))
                        {
                            if (listDecoder.TryDecode<IList<T>>(pyObject, out IList<T> list))
                                copyList(list);
                        }
                        else if (IterableDecoder.Instance.CanDecode(pyType, typeof(IEnumerable<T>))
                            && IterableDecoder.Instance.TryDecode<IEnumerable<T>>(pyObject, out IEnumerable<T> items))
                        {
                            copyItems(items);
                        }
                    }
                }
                catch { }
            }
            return entities;

            // Copies into a plain List<T>; an empty result keeps the original object.
            void copyItems(IEnumerable<T> items)
            {
                List<T> copy = new List<T>();
                foreach (T item in items)
                    copy.Add(item);
                if (copy.Count > 0)
                    entities = copy;
            }

            // Indexes the decoded list up to its count, read once, with the same empty rule as
            // copyItems.
            void copyList(IList<T> list)
            {
                List<T> copy = new List<T>();
                int count = list.Count;
                for (int i = 0; i < count; i++)
                    copy.Add(list[i]);
                if (copy.Count > 0)
                    entities = copy;
            }
        }

        /// <summary>
        /// Get the items of type T from a list, array or single value. Doubles are accepted where T is float.
        /// </summary>
        internal static List<T> GetArray<T>(object entities)
        {
            // A Python.NET sequence decoded by CheckList is already a List<T> and is returned
            // directly.
            entities = CheckList<T>(entities);
            if (entities is List<T> result)
                return result;

            // IronPython passes float values as double, so when T is float those are narrowed;
            // other mismatched items are dropped silently.
            bool isFloat = typeof(T) == typeof(float);
            List<T> items = new List<T>();

            if (entities is IronPython.Runtime.PythonList pythonList)
            {
                foreach (object item in pythonList)
                    addItem(item);
            }
            else if (entities is IList list)
            {
                foreach (object item in list)
                    addItem(item);
            }
            else if (entities is T single)
            {
                // A single value of type T becomes a one-item list; any other input, including
                // null, gives an empty list.
                items.Add(single);
            }
            return items;

            // With T float, the IronPython list [1.5, "a", 2] gives [1.5f]: "a" is not a number
            // and 2 is an int rather than a double, so both are skipped.
            void addItem(object item)
            {
                if (item is T value)
                    items.Add(value);
                else if (isFloat && item is double number)
                    items.Add((T)(object)(float)number);
            }
        }

        #endregion

        internal static void ShowJupyterLabUrl()
        {
            // Closes the application's bar first. The URL uses the port in the lab_port
            // environment variable, and the dialog is shown on the UI thread.
            AppContext.MainForm.CloseBar();

            string title = StringTable.GetLocalizedString("10763");
            string url = $" http://localhost:{Environment.GetEnvironmentVariable("lab_port")}/lab";

            AppContext.MainForm.Invoke(new Action(() =>
            {
                AppHelpers.ShowSuccessDialog("JupyterLab", title, url, null);
            }));
        }

    }

    /// <summary>
    /// Collects the recipient, subject, body and attachment paths from a script. Nothing is checked
    /// until Send, which runs validateInputs and then hands the data to MessageSender.
    /// </summary>
    public class PyEmail
    {
        List<string> attachments;

        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }

        internal PyEmail()
        {
            attachments = new List<string>();
        }
        public override string ToString()
        {
            return "To: " + To + Environment.NewLine +
                "Subject: " + Subject + Environment.NewLine +
                "Body: " + Body;
        }

        internal void Send()
        {
            // Validation comes first, so an invalid email throws before a sender is built; the
            // send is then started with SendEmailAsync.
            validateInputs();

            MessageSender email = getEmailObject();
            email.SendEmailAsync();
        }
        private MessageSender getEmailObject()
        {
            MessageSender email = new MessageSender();
            email.Recipient = To;
            email.Subject = Subject;
            email.Body = Body;
            email.Attachments = attachments;
            return email;
        }
        void validateInputs()
        {
            // To and Subject must be non-empty; the body may be empty.
            if (string.IsNullOrEmpty(To))
                throw new Exception("Invalid email: empty To list.");
            if (string.IsNullOrEmpty(Subject))
                throw new Exception("Invalid email: empty subject.");

            // Sizes are summed in bytes and divided by 1024 twice to get megabytes, and the total
            // must stay below 5. Two 3 MB files (6 MB) fail, and a total of exactly 5,242,880
            // bytes also fails.
            double totalSize = 0;
            foreach (string file in attachments)
            {
                // Each path must be non-empty and exist when Send is called, not when it was
                // attached.
                if (string.IsNullOrEmpty(file)) throw new Exception("Invalid email attachment: empty file path.");
                if (!File.Exists(file)) throw new Exception("Invalid email attachment: file doesn't exist. File path: " + file);

                FileInfo file_info = new FileInfo(file);
                totalSize += file_info.Length;
            }
            totalSize /= 1024.0;
            totalSize /= 1024.0;
            if (totalSize >= 5)
                throw new Exception("Invalid email attachment: file size exceeds limit (5M).");

        }

        /// <summary>
        /// Add the attachment file to the email. 
        /// </summary>
        /// <param name="filePath"></param>
        public void attach_file(string filePath)
        {
            // Paths are stored without checks; validateInputs checks them at Send.
            attachments.Add(filePath);
        }
    }

    /// <summary>
    /// Groups the constant holders that scripts reach through the Enum field; the constructor
    /// creates each Py wrapper object.
    /// </summary>
    public sealed class PyEnum
    {
        public readonly PyAnchor Anchor;
        public readonly PyFormBorderStyle FormBorderStyle;
        public readonly PyFormStartPosition FormStartPosition;
        public readonly PyDockStyle Dock;
        public readonly PyIconType IconType;
        public readonly PyButtonType ButtonType;
        public readonly PyDlgResult DlgResult;
        public readonly PyScrollBars ScrollBars;
        public readonly TatukGIS.NDK.TGIS_MarkerStyle PointStyle;
        public readonly TatukGIS.NDK.TGIS_PenStyle LineStyle;
        public readonly TatukGIS.NDK.TGIS_BrushStyle FillStyle;
        public readonly TatukGIS.NDK.TGIS_LabelPosition LabelPosition;
        public readonly TatukGIS.NDK.TGIS_LabelAlignment LabelAlignment;
        public readonly PyOutputExtent OutputExtent;

        public PyEnum()
        {
            Anchor = new PyAnchor();
            FormBorderStyle = new PyFormBorderStyle();
            FormStartPosition = new PyFormStartPosition();
            Dock = new PyDockStyle();
            IconType = new PyIconType();
            ButtonType = new PyButtonType();
            DlgResult = new PyDlgResult();
            ScrollBars = new PyScrollBars();
            OutputExtent = new PyOutputExtent();
        }
    }

    public sealed class PyAnchor
    {
        /// <summary>
        /// AnchorStyles is a flags enum, so scripts can combine these values with bitwise or.
        /// </summary>
        public AnchorStyles Left => AnchorStyles.Left;
        public AnchorStyles Right => AnchorStyles.Right;
        public AnchorStyles Top => AnchorStyles.Top;
        public AnchorStyles Bottom => AnchorStyles.Bottom;
    }
    public sealed class PyFormBorderStyle
    {
        public FormBorderStyle None => FormBorderStyle.None;
        /// <summary>
        /// Alias of None: in Python 3 None is a keyword, so FormBorderStyle.None cannot be written
        /// as an attribute in a script.
        /// </summary>
        public FormBorderStyle Nothing => FormBorderStyle.None;
        public FormBorderStyle Sizable => FormBorderStyle.Sizable;
        public FormBorderStyle FixedSingle => FormBorderStyle.FixedSingle;
        public FormBorderStyle Fixed3D => FormBorderStyle.Fixed3D;
        public FormBorderStyle FixedDialog => FormBorderStyle.FixedDialog;
        public FormBorderStyle FixedToolWindow => FormBorderStyle.FixedToolWindow;
        public FormBorderStyle SizableToolWindow => FormBorderStyle.SizableToolWindow;
    }
    public sealed class PyFormStartPosition
    {
        public FormStartPosition CenterParent => FormStartPosition.CenterParent;
        public FormStartPosition CenterScreen => FormStartPosition.CenterScreen;
        public FormStartPosition Manual => FormStartPosition.Manual;
    }
    public sealed class PyDockStyle
    {
        public DockStyle Fill => DockStyle.Fill;
        public DockStyle None => DockStyle.None;
        public DockStyle Top => DockStyle.Top;
        public DockStyle Bottom => DockStyle.Bottom;
        public DockStyle Left => DockStyle.Left;
        public DockStyle Right => DockStyle.Right;
    }
    public sealed class PyButtonType
    {
        /// <summary>
        /// Script names for the dialog button sets; const_0 (OK) and const_9 (RunClose) are the
        /// defaults of show_messagebox and Form.
        /// </summary>
        public MessageButtons AbortRetryIgnore => MessageButtons.const_2;
        public MessageButtons OK => MessageButtons.const_0;
        public MessageButtons OKCancel => MessageButtons.const_1;
        public MessageButtons YesNoCancel => MessageButtons.const_3;
        public MessageButtons YesNo => MessageButtons.YesNo;
        public MessageButtons RetryCancel => MessageButtons.const_5;
        public MessageButtons Yes2AllYesNoCancel => MessageButtons.const_6;
        public MessageButtons Yes2AllYesNo => MessageButtons.const_7;
        public MessageButtons Yes2AllYesNoNo2All => MessageButtons.const_8;
        public MessageButtons RunClose => MessageButtons.const_9;
        public MessageButtons RunCancel => MessageButtons.const_10;
        public MessageButtons PrintClose => MessageButtons.const_11;
        public MessageButtons CopyClose => MessageButtons.const_12;
        public MessageButtons PrintCopyClose => MessageButtons.const_13;
        public MessageButtons Close => MessageButtons.const_14;
        public MessageButtons None => MessageButtons.const_15;
        /// <summary>
        /// Alias of None, for the same Python keyword reason as in PyFormBorderStyle.
        /// </summary>
        public MessageButtons Nothing => MessageButtons.const_15;
    }
    public sealed class PyIconType
    {
        /// <summary>
        /// In WinForms, Hand has the same value as Error, Asterisk as Information and Exclamation
        /// as Warning; Important is this class's name for the last.
        /// </summary>
        public MessageBoxIcon Error => MessageBoxIcon.Hand;
        public MessageBoxIcon Question => MessageBoxIcon.Question;
        public MessageBoxIcon Information => MessageBoxIcon.Asterisk;
        public MessageBoxIcon Important => MessageBoxIcon.Exclamation;
    }
}
