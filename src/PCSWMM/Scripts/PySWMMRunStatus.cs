/*
 * Gives scripts the continuity errors from a simulation report file. CheckReportTime reloads only
 * when the file's last write time is newer than the last load. Loading resets both quality
 * dictionaries and takes the runoff, routing and groundwater quantity errors from
 * FormMain.ReadContinuityErrors. It then scans the report text for the runoff and routing quality
 * tables. Pollutant names from the line above each table heading go into a shared list, which
 * readQualityError pairs with the error values.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace PCSWMM.Scripts
{
    public class PySWMMRunStatus
    {
        private string header_Section = "*****************";
        private string header_Error = "Continuity Error (%)";

        /// <summary>
        /// Starts at DateTime.MinValue, so the first check of an existing file always loads it.
        /// Until that load, the quality dictionaries are null.
        /// </summary>
        private DateTime lastRpt;

        private List<string> pollutants = new List<string>();

        public double RunoffQuantityError { get; private set; }

        public double RoutingQuantityError { get; private set; }

        public double GroundWaterError { get; private set; }

        public IronPython.Runtime.PythonDictionary RunoffQualityErrors { get; private set; }

        public IronPython.Runtime.PythonDictionary RoutingQualityErrors { get; private set; }

        internal void CheckReportTime(string rptFile)
        {
            // A missing file leaves all properties as they were.
            if (System.IO.File.Exists(rptFile))
            {
                DateTime current = System.IO.File.GetLastWriteTime(rptFile);
                if (current > lastRpt)
                {
                    loadReportFile(rptFile);
                    lastRpt = current;
                }
            }
        }

        private void loadReportFile(string rptFile)
        {
            RoutingQualityErrors = new PythonDictionaryExt();
            RunoffQualityErrors = new PythonDictionaryExt();

            double GET_FLOW_BALANCE_ERROR, GET_SEWER_ERROR, GET_GROUNDWATER_ERROR, GET_LID_ERROR;
            FormMain.ReadContinuityErrors(rptFile, out GET_FLOW_BALANCE_ERROR, out GET_SEWER_ERROR, out GET_GROUNDWATER_ERROR, out GET_LID_ERROR);

            // A value of -999 from ReadContinuityErrors is stored as 0. The LID error is read but
            // not kept.
            RunoffQuantityError = (GET_FLOW_BALANCE_ERROR == -999) ? 0 : GET_FLOW_BALANCE_ERROR;
            RoutingQuantityError = (GET_SEWER_ERROR == -999) ? 0 : GET_SEWER_ERROR;
            GroundWaterError = (GET_GROUNDWATER_ERROR == -999) ? 0 : GET_GROUNDWATER_ERROR;

            loadQualityError(rptFile);
        }

        private void loadQualityError(string rptFile)
        {
            string Content1 = "Runoff Quality Continuity";
            string Content2 = "Quality Routing Continuity";
            string Content3 = "Subcatchment Runoff Summary";
            string Content4 = "Node Depth Summary";

            string text;
            string text2 = null;

            try
            {
                if (System.IO.File.Exists(rptFile))
                {
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(rptFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        using (System.IO.StreamReader streamReader = new System.IO.StreamReader(fileStream, Encoding.Default))
                        {
                            while (!streamReader.EndOfStream)
                            {
                                text = streamReader.ReadLine();
                                text = text.Trim();

                                // Scanning stops at the first subcatchment runoff or node depth
                                // summary heading, so quality tables after it are not read.
                                if (text.StartsWith(Content3) || text.StartsWith(Content4))
                                {
                                    break;
                                }

                                if (text.StartsWith(Content1))
                                {
                                    // text2 is the previous trimmed line, which holds the
                                    // pollutant names. readQualityError then consumes lines from
                                    // the same reader, and the scan resumes after them.
                                    getPollutants(text2);
                                    readQualityError(streamReader, true);
                                }
                                else if (text.StartsWith(Content2))
                                {
                                    getPollutants(text2);
                                    readQualityError(streamReader, false);
                                }

                                text2 = text;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the scan. It is written to the console, and the dictionaries
                // keep whatever was added so far.
                Console.Write(ex.ToString());
            }
        }

        private void getPollutants(string lastLine)
        {
            pollutants.Clear();

            string[] words = getTokensFromLine(lastLine);

            // The first token is skipped. For example, "**** TSS TP" gives TSS and TP.
            for (int i = 1; i < words.Length; i++)
            {
                pollutants.Add(words[i]);
            }
        }

        private string[] getTokensFromLine(string line)
        {
            // Splits only on spaces and drops empty entries; tabs are not treated as separators.
            char[] delimiter = new char[] { ' ' };
            return line.Split(delimiter, StringSplitOptions.RemoveEmptyEntries);
        }


        private void readQualityError(System.IO.StreamReader streamReader, bool isRunoff)
        {
            string[] tokens;

            string text = streamReader.ReadLine();
            if (text == null)
            {
                return;
            }
            text = text.Trim();
            // The line after the heading must start with the asterisk rule, otherwise no errors
            // are read.
            if (text.StartsWith(header_Section))
            {
                while (text != null)
                {
                    text = text.Trim();
                    if (text.StartsWith(header_Error))
                    {
                        break;
                    }
                    // A blank line before the "Continuity Error (%)" row ends the table with
                    // nothing recorded, and so does the end of the file.
                    if (string.IsNullOrEmpty(text))
                    {
                        return;
                    }
                    text = streamReader.ReadLine();
                }

                if (text == null)
                {
                    return;
                }

                tokens = getTokensFromLine(text);
                // The row needs four label tokens plus one value per pollutant. With TSS and TP,
                // "Continuity Error (%) ..... 0.12 -0.40" has six tokens and records TSS 0.12 and
                // TP -0.40. Any other token count records nothing, and unparsable values become 0.
                if (tokens.Length == pollutants.Count + 4)
                {
                    for (int i = 0; i < pollutants.Count; i++)
                    {
                        if (isRunoff)
                        {
                            RunoffQualityErrors.Add(pollutants[i], AppHelpers.ParseDoubleOrZero(tokens[i + 4]));
                        }
                        else
                        {
                            RoutingQualityErrors.Add(pollutants[i], AppHelpers.ParseDoubleOrZero(tokens[i + 4]));
                        }
                    }
                }
            }
        }
    }
}
