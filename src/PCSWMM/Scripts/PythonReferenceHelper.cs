/*
 * Wraps host application values and services in small public objects that scripts can use.
 * PyDlgResult and PyScrollBars expose enum members as read-only instance properties. PyProgressBar
 * forwards updates to a ProgressCounter. PyScenario reports a scenario's path, lock state, feature
 * switches and engine version, reading live state from the main form when the scenario is the open
 * project and stored flags otherwise. PyTextMessage gathers recipients and text and sends them
 * through ScriptSendSMS once both are present.
 */
using System;
using System.Collections.Generic;

namespace PCSWMM.Scripts
{
    public sealed class PyDlgResult
    {
        public Utility.DlgResult OK
        {
            get { return Utility.DlgResult.OK; }
        }
        public Utility.DlgResult None
        {
            get { return Utility.DlgResult.None; }
        }
        public Utility.DlgResult Cancel
        {
            get { return Utility.DlgResult.Cancel; }
        }
        public Utility.DlgResult Abort
        {
            get { return Utility.DlgResult.Abort; }
        }
        public Utility.DlgResult Retry
        {
            get { return Utility.DlgResult.Retry; }
        }
        public Utility.DlgResult Ignore
        {
            get { return Utility.DlgResult.Ignore; }
        }
        public Utility.DlgResult Yes
        {
            get { return Utility.DlgResult.Yes; }
        }
        public Utility.DlgResult No
        {
            get { return Utility.DlgResult.No; }
        }
        public Utility.DlgResult Yes2All
        {
            get { return Utility.DlgResult.Yes2All; }
        }
        public Utility.DlgResult No2All
        {
            get { return Utility.DlgResult.No2All; }
        }
        public Utility.DlgResult Run
        {
            get { return Utility.DlgResult.Run; }
        }
        public Utility.DlgResult Close
        {
            get { return Utility.DlgResult.Close; }
        }
        public Utility.DlgResult Copy
        {
            get { return Utility.DlgResult.Copy; }
        }
        public Utility.DlgResult Print
        {
            get { return Utility.DlgResult.Print; }
        }
    }
    public sealed class PyScrollBars
    {
        public System.Windows.Forms.ScrollBars None
        {
            get { return System.Windows.Forms.ScrollBars.None; }
        }
        /// <summary>
        /// Returns the same value as None.
        /// </summary>
        public System.Windows.Forms.ScrollBars Nothing
        {
            get { return System.Windows.Forms.ScrollBars.None; }
        }
        public System.Windows.Forms.ScrollBars Vertical
        {
            get { return System.Windows.Forms.ScrollBars.Vertical; }
        }
        public System.Windows.Forms.ScrollBars Horizontal
        {
            get { return System.Windows.Forms.ScrollBars.Horizontal; }
        }
        public System.Windows.Forms.ScrollBars Both
        {
            get { return System.Windows.Forms.ScrollBars.Both; }
        }
    }
    public class PyProgressBar
    {
        private ProgressCounter _progressBar;
        internal PyProgressBar(string text,
                               int maximum)
        {
            _progressBar = new ProgressCounter(text,
                                               maximum,
                                               true);
        }
        /// <summary>
        /// A non-empty new_text replaces the message first; steps above 1 go to Add, while 1 or
        /// less, including 0 and negatives, go to Increment(0).
        /// </summary>
        public void update(int steps = 1,
            string new_text = "")
        {
            if (!string.IsNullOrEmpty(new_text))
            {
                _progressBar.SetMessage(new_text);
            }
            if (steps > 1)
            {
                _progressBar?.Add(steps);
            }
            else
            {
                _progressBar?.Increment(0);
            }
        }
        public void close()
        {
            _progressBar?.Finish();
        }
    }

    public class PyScenario
    {
        private ProjectScenario _csProject;
        private bool[] flags;
        private bool loaded;

        /// <summary>
        /// Indexes into the flag array from LoadFeatureFlags, one per feature switch read by
        /// getSetting.
        /// </summary>
        internal const int ARM = 0;
        internal const int T2D = 1;
        internal const int Erosion = 2;
        internal const int Flood = 3;

        internal PyScenario(ProjectScenario csProject)
        {
            _csProject = csProject;
            // All false until getSetting first loads the stored flags.
            flags = new bool[4];
        }

        public string FullPath
        {
            get
            {
                return _csProject?.InputPath;
            }
        }

        /// <summary>
        /// Needs a non-null scenario, since IsLocked is read without a null check.
        /// </summary>
        public bool ToRun
        {
            get
            {
                return _csProject.IsLocked;
            }
        }

        /// <summary>
        /// The open project answers from the main form's runoff settings; any other scenario uses
        /// the flags stored with its project file. The three properties below follow the same rule.
        /// </summary>
        public bool IsARMEnabled
        {
            get
            {
                if (!isCurrentProject())
                {
                    return getSetting(ARM);
                }
                return AppContext.MainForm.GetRunoffSettings().IsEnabled();
            }
        }

        public bool Is2DEnabled
        {
            get
            {
                if (!isCurrentProject())
                {
                    return getSetting(T2D);
                }
                return AppContext.MainForm.GetMeshBuilder().bool_4;
            }
        }

        public bool IsErosionEnabled
        {
            get
            {
                if (!isCurrentProject())
                {
                    return getSetting(Erosion);
                }
                return AppContext.MainForm.GetErosionLabels().enabled;
            }
        }

        public bool IsFloodAnalysisEnabled
        {
            get
            {
                if (!isCurrentProject())
                {
                    return getSetting(Flood);
                }
                return AppContext.MainForm.GetTransectManager().bool_0;
            }
        }

        /// <summary>
        /// The engine check uses the main window, not the scenario; the version comes from the main
        /// window when the scenario is the open project and from the scenario otherwise. Null when
        /// the scenario or its project is missing or the engine matches neither test.
        /// </summary>
        public string Version
        {
            get
            {
                var mainWindow = AppContext.MainForm;
                if (_csProject != null 
                    && _csProject.gclass1_0 != null)
                {
                    if (mainWindow.IsEpanetEngine())
                    {
                        if (_csProject.gclass1_0.InputFilePath == mainWindow.gclass1_0.InputFilePath)
                        {
                            return FormMain.GetEpanetVersionText(mainWindow.gclass1_0.epanetVersion);
                        }
                        else
                        {
                            return FormMain.GetEpanetVersionText(_csProject.gclass1_0.epanetVersion);
                        }
                    }
                    else if (mainWindow.IsSwmmEngine())
                    {
                        if (_csProject.gclass1_0.InputFilePath == mainWindow.gclass1_0.InputFilePath)
                        {
                            return FormMain.GetSwmmVersionText(mainWindow.gclass1_0.swmmVersion);
                        }
                        else
                        {
                            return FormMain.GetSwmmVersionText(_csProject.gclass1_0.swmmVersion);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Matches by InputFilePath string equality, which is ordinal and case-sensitive.
        /// </summary>
        private bool isCurrentProject()
        {
            ProjectFile activeProject = AppContext.MainForm.gclass1_0;
            return _csProject != null
                && _csProject.gclass1_0 != null
                && activeProject != null
                && _csProject.gclass1_0.InputFilePath == activeProject.InputFilePath;
        }

        /// <summary>
        /// Flags load once, on first use, and stay cached for the object's lifetime; index must
        /// fall within the loaded array. Without a scenario project it returns false and loads
        /// nothing.
        /// </summary>
        private bool getSetting(int index)
        {
            if (_csProject != null && _csProject.gclass1_0 != null)
            {
                if (!loaded)
                {
                    loaded = true;
                    flags = _csProject.gclass1_0.LoadFeatureFlags();
                }
                return flags[index];
            }
            return false;
        }
    }

    public class PyTextMessage
    {
        private List<string> lstNumbers;
        /// <summary>
        /// Either one string of numbers separated by ';' or ',' or any value PCSWMMpy.GetArray can
        /// turn into a string list.
        /// </summary>
        public object CellNumbers { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Throws before sending when no number is found or Text is null or empty.
        /// </summary>
        internal void Send()
        {
            validateInputs();
            ScriptSendSMS.SendMessage(lstNumbers,
                                      Text);
        }
        private void validateInputs()
        {
            getCellPhoneNumbers();
            if (lstNumbers == null || lstNumbers.Count == 0)
            {
                throw new Exception("Empty phone number.");
            }
            if (string.IsNullOrEmpty(Text))
            {
                throw new Exception("Empty text message.");
            }
        }
        private void getCellPhoneNumbers()
        {
            var stp1 = CellNumbers as string;
            if (stp1 != null)
            {
                // Example: "111;;222, 333" gives "111", "222" and " 333"; empty parts are dropped
                // but spaces are kept.
                string[] strNumbers = stp1.Split(new Char[] { ';', ',' },
                                     StringSplitOptions.RemoveEmptyEntries);
                lstNumbers = new List<string>();
                lstNumbers.AddRange(strNumbers);
            }
            else
            {
                lstNumbers = PCSWMMpy.GetArray<string>(CellNumbers);
            }
        }
    }
}
