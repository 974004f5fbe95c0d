/*
 * Gives the realtime run manager extra internal names for its flags, settings and commands, each
 * forwarding to a member declared elsewhere in the class. Properties read and write the same
 * storage as their targets, so a value set under one name is seen under the other.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;
using PCSWMM;
using PCSWMM.Properties;
using PCSWMM.Timeseries;
using TatukGIS.NDK;

/// <summary>
/// Other names under which the realtime run manager's parts are reached.
/// </summary>
public partial class RealtimeRunManager
{
	internal bool bool_0 { get { return IsRealtimeRun; } set { IsRealtimeRun = value; } }
	internal bool bool_3 { get { return RunOnPeriod; } set { RunOnPeriod = value; } }
	internal bool bool_4 { get { return UseSql; } set { UseSql = value; } }
	internal bool bool_5 { get { return RestartEnabled; } set { RestartEnabled = value; } }
	internal bool bool_9 { get { return IsTicking; } set { IsTicking = value; } }
	internal DateTime dateTime_2 { get { return RestartTime; } set { RestartTime = value; } }
	internal string string_30 { get { return RealtimeDatabase; } set { RealtimeDatabase = value; } }
	internal string string_31 { get { return RestartDay; } set { RestartDay = value; } }
	internal TimeseriesLink timeseriesLink_0 { get { return SqlLink; } set { SqlLink = value; } }

	internal bool method_0() { return IsDisabled(); }
	internal bool method_1() { return IsRunning(); }
	internal string method_27(DateTime now) { return GetNextRunMessage(now); }

	/// <summary>
	/// IsBusy, IsQueued, IsPaused and IsPending all return IsDisabled(), so they always agree with
	/// method_0; only IsActive reports IsRunning().
	/// </summary>
	internal bool IsBusy() { return IsDisabled(); }
	internal bool IsQueued() { return IsDisabled(); }
	internal bool IsPaused() { return IsDisabled(); }
	internal bool IsActive() { return IsRunning(); }
	/// <summary>
	/// All three message methods run ShowHelp, so each shows the same thing.
	/// </summary>
	internal void ShowBusyMessage() { ShowHelp(); }
	internal void ShowBusyWarning() { ShowHelp(); }
	internal void ShowRunningMessage() { ShowHelp(); }
	internal void Reset() { ResetRun(); }
	/// <summary>
	/// Cancel only calls StopTimer; it does not call ResetRun, which is what Reset uses.
	/// </summary>
	internal void Cancel() { StopTimer(); }
	internal void AppendLog(string message) { AppendToRunLog(message); }
	internal bool IsPending() { return IsDisabled(); }
	/// <summary>
	/// DatabasePath and string_30 both store into RealtimeDatabase.
	/// </summary>
	internal string DatabasePath { get { return RealtimeDatabase; } set { RealtimeDatabase = value; } }
}
