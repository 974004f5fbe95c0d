using PCSWMM;
using PCSWMM.EPANET;
using PCSWMM.Scripts;
using System;
using System.Collections.Generic;

/// <summary>
/// This class extends the ControlRuleParser. Its helps provide general functionallity for delivery intellisense options.
/// </summary>
internal class ScriptCompletionLexer : ControlRuleParser
{
    /// <summary>
    /// The script editor is the text editor this class provides intellisense for.
    /// </summary>
    private FormulaStyler scriptEditor;

    /// <summary>
    /// The active handler contains the rules for when to provide which type of intellisense
    /// </summary>
    private ControlRuleParser.ControlClause activeHandler;

    /// <summary>
    /// Constructor for the intellisense container. Which provides a consistent interface for using custom intellisense in script editors.
    /// </summary>
    /// <param name="scriptEditor">Type of script editor.</param>
    /// <param name="project">Project that can be used for intellisense.</param>
    public ScriptCompletionLexer(FormulaStyler scriptEditor, TProject2 project) : base(project)
    {
        this.scriptEditor = scriptEditor;
    }

    /// <summary>
    /// Highlights an invalid range.
    /// </summary>
    /// <param name="start">Start position.</param>
    /// <param name="count">Count of characters.</param>
    protected override void OnInvalidToken(int start, int count)
    {
        scriptEditor.HighlightRange(start, count);
    }

    /// <summary>
    /// Begins the style process.
    /// </summary>
    /// <param name="index">Index to begin at.</param>
    protected override void OnTokenStart(int index)
    {
        scriptEditor.StartStyling(index);
    }

    /// <summary>
    /// Re-draws the control.
    /// </summary>
    /// <param name="start">Start position.</param>
    /// <param name="count">Count of characters to redraw.</param>
    protected override void OnTokenAccepted(int start, int count)
    {
        scriptEditor.SetStyling(start, count);
    }

    /// <summary>
    /// Styles the current line as a formula.
    /// </summary>
    protected override void OnComment()
    {
        scriptEditor.StyleLineAsFormula();
    }

    /// <summary>
    /// Styles the current line as plain text.
    /// </summary>
    protected override void OnLinkStart()
    {
        scriptEditor.StyleLineAsPlain();
    }

    /// <summary>
    /// Returns a string from the script editor.
    /// </summary>
    /// <returns></returns>
    internal string CheckForAutoComplete(string keyValue)
    {
        string returnString = null;
        try
        {
            // The state last set by SwitchIntellisenseState picks the next list, so the order in
            // which the word-count overload and this overload are called decides what gets
            // offered.
            switch (activeHandler)
            {
                case ControlRuleParser.ControlClause.Category1:
                    returnString = SwitchIntellisenseState(ControlRuleParser.ControlClause.Category3);
                    break;
                case ControlRuleParser.ControlClause.Category2:
                    returnString = SwitchIntellisenseState(ControlRuleParser.ControlClause.Category7);
                    break;
                case ControlRuleParser.ControlClause.Category3:
                    returnString = SwitchIntellisenseState(ControlRuleParser.ControlClause.Category4);
                    break;
                case ControlRuleParser.ControlClause.Category4:
                    returnString = SwitchIntellisenseState(ControlRuleParser.ControlClause.Category5);
                    break;
                case ControlRuleParser.ControlClause.Category5:
                    returnString = SwitchIntellisenseState(ControlRuleParser.ControlClause.Category6, keyValue);
                    break;
                case ControlRuleParser.ControlClause.Category6:
                    if (keyValue == ControlRuleParser.NodeKeyword)
                    {
                        returnString = SwitchIntellisenseState(ControlRuleParser.ControlClause.Category2);
                    }
                    else
                    {
                        returnString = SwitchIntellisenseState(ControlRuleParser.ControlClause.Category9);
                    }
                    break;
                case ControlRuleParser.ControlClause.Category9:
                    string[] lineParts = scriptEditor.GetFunctionNames();
                    // Needs more than five words because the fifth word, index 4, is tested
                    // against the time keyword.
                    if (lineParts != null && lineParts.Length > 5)
                    {
                        // This check is case-sensitive and tests whether the time option list
                        // starts with the fifth word, unlike the word-count overload, which
                        // ignores case.
                        if (ControlRuleParser.TimeOptions.StartsWith(lineParts[4]))
                        {
                            return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category8);
                        }
                    }
                    break;
            }
        }
        catch
        {
        }
        return returnString;
    }

    /// <summary>
    /// Checks the current line an returns a string value for the auto complete window.
    /// </summary>
    /// <returns>Values for the auto complete window.</returns>
    internal string CheckForAutoComplete(string[] lineParts)
    {
        // The number of words already on the line decides the clause: fewer than two gives the
        // link keyword, two gives link names, three gives statuses and four gives conditions.
        if (lineParts.Length < 2)
        {
            return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category1);
        }
        if (lineParts.Length == 2)
        {
            return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category3);
        }
        if (lineParts.Length == 3)
        {
            return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category4);
        }
        if (lineParts.Length == 4)
        {
            return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category5);
        }
        if (lineParts.Length == 5)
        {
            // The fourth word, index 3, is passed so the next list can depend on whether it was
            // the IF keyword.
            return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category6, lineParts[3]);
        }
        if (lineParts.Length == 6)
        {
            // On a six-word line the fifth word decides the list: the node keyword leads to node
            // names, anything else to clock times.
            if (lineParts[4] == ControlRuleParser.NodeKeyword)
            {
                return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category2);
            }
            return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category9);
        }
        if (lineParts.Length == 7)
        {
            // Prefix tests ignore case, so a partly typed or lower-case word still matches its
            // keyword.
            if (ControlRuleParser.TimeOptions.StartsWith(lineParts[4], StringComparison.OrdinalIgnoreCase))
            {
                return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category8);
            }
            if (ControlRuleParser.NodeKeyword.StartsWith(lineParts[4], StringComparison.OrdinalIgnoreCase))
            {
                return SwitchIntellisenseState(ControlRuleParser.ControlClause.Category7);
            }
        }
        // Lines of eight or more words, and seven-word lines whose fifth word matches neither
        // keyword, give no list.
        return null;
    }

    /// <summary>
    /// Completion type and sets the required state for the AutoComplete window to function correctly.
    /// </summary>
    /// <param name="type">Completion type to use.</param>
    /// <param name="previousWord">Previous word used to choose the completion values.</param>
    /// <returns>String data for the AutoComplete window.</returns>
    private string SwitchIntellisenseState(ControlRuleParser.ControlClause type, string previousWord = null)
    {
        string autoList = null;
        TBaseProject project = AppContext.MainForm.GetActiveProject();
        switch (type)
        {
            case ControlRuleParser.ControlClause.Category1:
                autoList = ControlRuleParser.LinkKeyword;
                break;
            case ControlRuleParser.ControlClause.Category2:
                // The false argument to the index map is kept as shown; only the map's keys, the
                // names, are used for the list.
                autoList = ScriptEditorHelper.GetKeyword(scriptEditor.GetSourceText(), project.GetNodeIndexMap(false).Keys);
                break;
            case ControlRuleParser.ControlClause.Category3:
                autoList = ScriptEditorHelper.GetKeyword(scriptEditor.GetSourceText(), project.GetLinkIndexMap(false).Keys);
                break;
            case ControlRuleParser.ControlClause.Category4:
                autoList = ControlRuleParser.StatusOptions;
                break;
            case ControlRuleParser.ControlClause.Category5:
                autoList = ControlRuleParser.ConditionOptions;
                break;
            case ControlRuleParser.ControlClause.Category6:
                // After the IF keyword the node keyword is offered; after any other word,
                // including a null one, the time options are offered.
                if (previousWord == ControlRuleParser.IfKeyword)
                {
                    autoList = ControlRuleParser.NodeKeyword;
                }
                else
                {
                    autoList = ControlRuleParser.TimeOptions;
                }
                break;
            case ControlRuleParser.ControlClause.Category7:
                autoList = ControlRuleParser.LevelOptions;
                break;
            case ControlRuleParser.ControlClause.Category8:
                autoList = ControlRuleParser.ClockOptions;
                break;
            case ControlRuleParser.ControlClause.Category9:
                List<string> values = new List<string>();
                // Builds 24 half-hour times from 1:00 to 12:30; i runs 1 to 12 and adds ":00" and
                // ":30" for each, e.g. 12 gives "12:00" and "12:30".
                for (int i = 1; i < 13; i++)
                {
                    values.Add(i.ToString() + ":00");
                    values.Add(i.ToString() + ":30");
                }
                // Only the times that match the text being typed are offered, the same way node
                // and link names are filtered.
                autoList = ScriptEditorHelper.GetKeyword(scriptEditor.GetSourceText(), values);
                break;
            // Category0 leaves the list null, yet it still becomes the active clause below.
            case ControlRuleParser.ControlClause.Category0:
                break;
        }
        // Recorded even when the returned list is null, so the key-based overload advances from
        // this clause next time, whatever the list held.
        activeHandler = type;
        return autoList;
    }
}
