/*
 * Runs a batch of file imports synchronously and loads each item they produce as radar data onto
 * the gage layer, with progress display, cancellation and a collected log. RunImport hands every
 * path to the supplied importFile delegate. That delegate can report items through a callback and
 * can also return one; either way an item is loaded only when the gage layer was found and filter
 * accepts it. AppendLog adds text to the same log that RunImport writes out at the end. The log is
 * never cleared here, so each write includes everything appended on this instance so far.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TatukGIS.NDK;
using System.Windows.Forms;

namespace PCSWMM
{
    internal class BatchImportRunner
    {
        private FormMain formMain;
        private RadarDataManager radarDataManager;
        private StringBuilder log = new StringBuilder();

        internal BatchImportRunner()
        {
            formMain = AppContext.MainForm;
            radarDataManager = formMain.radarDataManager;
        }

        internal void AppendLog(string message)
        {
            log.AppendLine(message);
        }

        /// <summary>
        /// Does nothing for a null or empty array, and then writes no log either. Cancellation is
        /// checked only before each file, so a file already handed to importFile runs to the end.
        /// </summary>
        internal void RunImport(string[] files, Func<string, Action<string>, string> importFile, Func<string, bool> filter, string progressCaption)
        {
            bool flag = false;
            if (files != null && files.Length != 0)
            {
                string text = "";
                radarDataManager.CancelRequested = false;
                try
                {
                    // flag2 records whether the gage layer and its shapes were found. Without them
                    // nothing is loaded, but importFile still runs for every file.
                    bool flag2 = radarDataManager.TryGetGageLayer(true, out TGIS_LayerVector layer, out List<AreaBasedShape> shapes);
                    // method_13 is called only when the layer was found. When it returns true, the
                    // refresh timer is switched off, and flag makes the finally block turn it back
                    // on, even after an exception.
                    if (flag2 && (flag = formMain.Graph.method_13()))
                    {
                        formMain.Graph.SetRefreshTimerEnabled(false);
                    }

                    formMain.ShowRadarProgress(progressCaption, files.Length);

                    for (int k = 0; k < files.Length; k++)
                    {
                        if (radarDataManager.CancelRequested)
                        {
                            break;
                        }

                        formMain.SetRadarProgressValue(k + 1);

                        string text2 = importFile(files[k], item =>
                        {
                            if (item != null && flag2 && filter(item))
                            {
                                formMain.ProjectCtrl.LoadRadarData(item, layer, shapes, true);
                            }
                        });
                        // The returned path goes through the same checks as items passed to the
                        // callback, so an importer can report items either way.
                        if (text2 != null && flag2 && filter(text2))
                        {
                            formMain.ProjectCtrl.LoadRadarData(text2, layer, shapes, true);
                        }
                    }

                    formMain.HideRadarProgress();
                    // After the loop the graph is refreshed from the SQL link or from the Access
                    // file path. Any other database kind gets no refresh, and none happens when
                    // the layer was missing.
                    if (flag2)
                    {
                        if (radarDataManager.DatabaseKind == RadarDataManager.DatabaseType.SQL)
                        {
                            formMain.Graph.UpdateTimeseriesLink(formMain, formMain.radarDataManager.PrimaryTimeseriesLink, false);
                        }
                        else if (radarDataManager.DatabaseKind == RadarDataManager.DatabaseType.Access)
                        {
                            formMain.Graph.UpdateFileByPath(radarDataManager.AccessDatabasePath, false);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the whole batch: the remaining files are skipped, the
                    // graph refresh above does not run, and both the progress and wait displays
                    // are hidden.
                    log.AppendLine(string.Format(Localizer2.GetLocalizedString("3346"), text, ex.Message));
                    log.AppendLine();
                    log.AppendLine(ex.StackTrace);

                    formMain.HideRadarProgress();
                    formMain.HideRadarWait();
                }
                finally
                {
                    if (flag)
                    {
                        formMain.Graph.SetRefreshTimerEnabled(true);
                    }
                }

                string text3 = log.ToString();
                if (!string.IsNullOrEmpty(text3))
                {
                    formMain.WriteLogMessage(text3, Localizer2.GetLocalizedString("3349"));
                }
            }
        }
    }
}
