/*
 * Holds one Python script file: its path, cached text, timestamps, thumbnail and the metadata read
 * from "#" comment header lines (tags, description, display name, interpreter). The constructor
 * fixes the path-derived name and timestamps. The text is read once and kept until it is set to
 * null. ParseScript turns the cached text into an indentation-based outline of classes and
 * functions. SaveScript writes the text back and then rereads the headers from disk through
 * LoadTags, LoadMetadata and ParseMetadataLines. File operations set a busy flag on entry and
 * clear it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PCSWMM.Scripts;
using Microsoft.VisualBasic.FileIO;

public class ScriptFile : PCSWMM.Scripts.IFileItem
{
    /// <summary>
    /// Each header pattern is a "#", optional spaces, the keyword, optional spaces, then one of
    /// ':', '|' or '='. The '|' inside the brackets is literal. The patterns are not anchored, so a
    /// header comment after code on the same line also matches. This one accepts "tag" or "tags"
    /// and needs no word boundary.
    /// </summary>
    private static Regex tagRegex = new Regex("#\\s*tags?\\s*[:|=]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// The \b boundaries stop the keyword from matching inside a longer word, for example
    /// "#subdescription:".
    /// </summary>
    private static Regex descriptionRegex = new Regex("#\\s*\\bdescription\\b\\s*[:|=]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static Regex nameRegex = new Regex("#\\s*\\bname\\b\\s*[:|=]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static Regex interpreterRegex = new Regex("#\\s*\\binterpreter\\b\\s*[:|=]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// Filled by AddTags in header order; duplicates are kept.
    /// </summary>
    private List<string> tags;

    private string interpreter;

    /// <summary>
    /// Starts at AppConstants.ValueLabel rather than empty; ClearDescription sets it to empty
    /// instead.
    /// </summary>
    private string description = AppConstants.ValueLabel;

    private string displayName;

    private string name;

    private string filePath;

    private Image icon;

    private DateTime lastModified;

    /// <summary>
    /// Set together with LastModified by the constructor, LoadScript and SaveScript; the two can
    /// drift because LastModified has a public setter.
    /// </summary>
    private DateTime cachedWriteTime;

    private string script;

    private TPyProject project;

    internal ScriptInfo scriptInfo;

    internal List<TreeNode> treeNodes = new List<TreeNode>();

    /// <summary>
    /// Top-level outline built by ParseScript; the readonly lists are cleared and refilled on each
    /// parse, never replaced.
    /// </summary>
    internal readonly List<PyClass> classes;

    internal readonly List<PyFunction> functions;

    /// <summary>
    /// Set false whenever the text is reloaded or saved, and true only after ParseScript runs on
    /// non-null text.
    /// </summary>
    private bool isParsed;

    private bool isBusy;

    [System.Runtime.CompilerServices.SpecialName]
    public string GetInterpreter()
    {
        return this.interpreter;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetInterpreter(string value)
    {
        this.interpreter = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal string GetInterpreterName()
    {
        // The stored interpreter header may hold two '|'-separated parts; only the part chosen by
        // ExtractHeaderValue is returned.
        return ScriptFile.ExtractHeaderValue(this.GetInterpreter());
    }

    /// <summary>
    /// One part gives that part trimmed, two parts give the second trimmed, and null or three or
    /// more parts give null. Example: "a | b" gives "b", and "a|b|c" gives null.
    /// </summary>
    internal static string ExtractHeaderValue(string value)
    {
        string[] array = value?.Split('|');
        if (array != null)
        {
            if (array.Length == 1)
            {
                return array[0]?.Trim();
            }
            if (array.Length == 2)
            {
                return array[1]?.Trim();
            }
        }
        return null;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string GetDescription()
    {
        return this.description;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetDescription(string value)
    {
        this.description = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string GetDisplayName()
    {
        return this.displayName;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetDisplayName(string value)
    {
        this.displayName = value;
    }

    /// <summary>
    /// Example: display name "Flow Report" with qualified name "Tools \ flow" gives "Flow Report
    /// (Tools \ flow)". An empty display name, or one equal to the qualified name, gives the
    /// qualified name alone.
    /// </summary>
    public virtual string ToolName
    {
        get
        {
            string text = this.GetQualifiedName();
            if (!string.IsNullOrEmpty(this.GetDisplayName()) && !(this.GetDisplayName() == text))
            {
                return string.Format("{0} ({1})", this.GetDisplayName(), text);
            }
            return text;
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    public string GetQualifiedName()
    {
        // With a project the result is "<project> \ <name>", spaces included; without one it is
        // just Name.
        string text = this.Name;
        if (this.GetProject() != null)
        {
            text = this.GetProject().Name + " \\ " + text;
        }
        return text;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal string GetModuleName()
    {
        // Only lengths are compared, so the first ScriptFolder.Length characters are dropped
        // whatever they are. Example: folder "C:\S\" and path "C:\S\pkg\run.py" give "pkg\run",
        // keeping inner separators.
        if (!string.IsNullOrEmpty(this.FilePath) && this.FilePath.Length >= ScriptBase.ScriptFolder.Length)
        {
            string text = this.FilePath.Substring(ScriptBase.ScriptFolder.Length);
            if (text.EndsWith(".py", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.Length - 3);
            }
            return text;
        }
        return this.Name;
    }

    public string Name
    {
        get { return this.name; }
    }

    [System.Runtime.CompilerServices.SpecialName]
    protected void SetName(string value)
    {
        this.name = value;
    }

    public string FilePath
    {
        get { return this.filePath; }
    }

    [System.Runtime.CompilerServices.SpecialName]
    protected void SetStoredFilePath(string value)
    {
        this.filePath = value;
    }

    public Image Icon
    {
        get { return this.icon; }
        set { this.icon = value; }
    }

    public DateTime LastModified
    {
        get { return this.lastModified; }
        set { this.lastModified = value; }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal DateTime GetCachedWriteTime()
    {
        return this.cachedWriteTime;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal void SetCachedWriteTime(DateTime value)
    {
        this.cachedWriteTime = value;
    }

    public string Script
    {
        get { return this.script; }
        set { this.script = value; }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal TPyProject GetProject()
    {
        return this.project;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetProject(TPyProject value)
    {
        this.project = value;
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool GetIsParsed()
    {
        return this.isParsed;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetIsParsed(bool value)
    {
        this.isParsed = value;
    }

    /// <summary>
    /// With a null path, FilePath, Name, timestamps and Icon stay unset. The thumbnail comes from a
    /// sibling file with the same name and a ".thm" extension. tags is created here, so LoadTags
    /// later clears it rather than creating it.
    /// </summary>
    internal ScriptFile(string path, TPyProject project = null)
    {
        this.SetProject(project);
        if (path != null)
        {
            this.SetFilePath(path);
            FileInfo fileInfo = new FileInfo(path);
            DateTime lastWriteTime;
            this.SetCachedWriteTime(lastWriteTime = fileInfo.LastWriteTime);
            this.LastModified = lastWriteTime;
            path = Path.ChangeExtension(path, ".thm");
            this.Icon = PrintPage.LoadThumbnail(path);
        }
        this.tags = new List<string>();
        this.functions = new List<PyFunction>();
        this.classes = new List<PyClass>();
        this.SetIsParsed(false);
    }

    internal void ParseScript()
    {
        this.functions.Clear();
        this.classes.Clear();
        // With no text the lists end up empty and isParsed keeps its previous value, because the
        // method returns before setting it.
        if (this.Script == null)
        {
            return;
        }
        int item;
        string[] array = this.Script.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.None);
        Stack<PyClass> stack = new Stack<PyClass>();
        for (int i = 0; i < array.Length; i++)
        {
            // TrimEnd also removes a lone trailing '\r' that the CRLF/LF split leaves behind.
            string text = array[i]?.TrimEnd(Array.Empty<char>());
            if (!string.IsNullOrWhiteSpace(text))
            {
                string text2 = text.Trim();
                // Comment and blank lines are skipped before the indent check, so they never close
                // a class.
                if (!text2.StartsWith("#"))
                {
                    // Counts leading spaces only; tabs count as zero. Example: "    def f" gives
                    // 4.
                    item = text.TakeWhile(' '.Equals).Count();
                    // At most one class is popped per line. Dedenting out of three nested classes
                    // on one line leaves the middle one on the stack.
                    if (stack.Count > 0 && stack.Peek().Indent > item)
                    {
                        stack.Pop();
                    }
                    if (text2.StartsWith("class "))
                    {
                        // Removes trailing colons, cuts at any colon still left, then takes the
                        // last whitespace-separated token. Example: "class Foo(Base):" gives the
                        // name "Foo(Base)", with the base list kept.
                        text = text.TrimEnd(':');
                        int num = text.IndexOf(':');
                        if (num > 0)
                        {
                            text = text.Substring(0, num);
                        }
                        string[] array2 = text.Split(Array.Empty<char>());
                        PyClass pyClass = new PyClass
                        {
                            Name = array2.Last(),
                            Line = i,
                            Indent = item,
                            Functions = new List<PyFunction>(),
                            SubClasses = new List<PyClass>()
                        };
                        // A class indented deeper than the stack top becomes its subclass.
                        // Otherwise the top is popped and the new class is recorded as top-level,
                        // whatever still lies beneath it on the stack.
                        if (stack.Count > 0)
                        {
                            PyClass pyClass2 = stack.Peek();
                            if (pyClass2.Indent < pyClass.Indent)
                            {
                                pyClass2.SubClasses.Add(pyClass);
                            }
                            else
                            {
                                stack.Pop();
                                this.classes.Add(pyClass);
                            }
                        }
                        else
                        {
                            this.classes.Add(pyClass);
                        }
                        stack.Push(pyClass);
                    }
                    else if (text2.StartsWith("def "))
                    {
                        // A signature spanning several lines is joined until any ':' appears, and
                        // i moves past the lines it consumed so they are not parsed again. Line
                        // keeps the zero-based index of the "def" line.
                        int num2 = i;
                        StringBuilder stringBuilder = new StringBuilder(text2);
                        while (stringBuilder.ToString().IndexOf(':') < 0)
                        {
                            i++;
                            if (i >= array.Length)
                            {
                                break;
                            }
                            stringBuilder.Append(array[i].Trim());
                        }
                        // Dropping "def" and splitting on brackets, commas, spaces and colons
                        // turns "def run(self, x=1):" into Name "run" with Args ["self", "x=1"].
                        string[] array3 = stringBuilder.ToString().Substring(3)
                            .Split(new char[] { '(', ')', ',', ' ', ':' }, StringSplitOptions.RemoveEmptyEntries);
                        PyFunction pyFunction = new PyFunction
                        {
                            Name = array3.First(),
                            Line = num2,
                            Indent = item,
                            Args = array3.Skip(1).ToList()
                        };
                        // A def indented deeper than the current class belongs to it. Otherwise it
                        // is kept only if it matches the indent of the first top-level function.
                        // Example: "def outer" at 0 then "def inner" at 4 outside any class
                        // records only outer.
                        if (stack.Count > 0 && pyFunction.Indent > stack.Peek().Indent)
                        {
                            stack.Peek().Functions.Add(pyFunction);
                        }
                        else if (this.functions.Count == 0 || this.functions[0].Indent == pyFunction.Indent)
                        {
                            this.functions.Add(pyFunction);
                        }
                    }
                }
            }
        }
        this.SetIsParsed(true);
    }

    /// <summary>
    /// Name and display name both come from TPythonBuiltinDebugger.GetScriptName, which discards
    /// any "# name:" header value until the metadata is reloaded. A null path leaves both
    /// unchanged.
    /// </summary>
    public void SetFilePath(string path)
    {
        this.SetStoredFilePath(path);
        if (path != null)
        {
            string scriptName;
            this.SetName(scriptName = TPythonBuiltinDebugger.GetScriptName(path));
            this.SetDisplayName(scriptName);
        }
    }

    public override string ToString()
    {
        return this.Name;
    }

    /// <summary>
    /// Sends the file to the recycle bin; dialogs appear only on errors. Any exception is written
    /// to the console and gives false, and finally always clears the busy flag.
    /// </summary>
    public virtual bool Delete()
    {
        try
        {
            this.BeginOperation();
            FileSystem.DeleteFile(this.FilePath, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            return true;
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            return false;
        }
        finally
        {
            this.EndOperation();
        }
    }

    /// <summary>
    /// Text already cached is never reread, so callers set Script to null to force a reload. On
    /// failure Script becomes empty rather than null, so later calls do not retry.
    /// </summary>
    internal virtual void LoadScript()
    {
        if (this.Script == null)
        {
            try
            {
                this.BeginOperation();
                // .pyb files go through PybFile.GetMetaData with true instead of being read as
                // plain text.
                if (PybFile.Instance.IsPyb(this.FilePath))
                {
                    this.Script = PybFile.Instance.GetMetaData(this.FilePath, true);
                }
                else
                {
                    this.Script = File.ReadAllText(this.FilePath);
                }
                this.SetIsParsed(false);
                DateTime lastWriteTime;
                this.SetCachedWriteTime(lastWriteTime = File.GetLastWriteTime(this.FilePath));
                this.LastModified = lastWriteTime;
            }
            catch (Exception exception)
            {
                this.Script = string.Empty;
                AppHelpers.ShowErrorDialog(exception, null);
            }
            finally
            {
                this.EndOperation();
            }
        }
    }

    /// <summary>
    /// With a project, the target path is resolved by the project, and the startup check compares
    /// the old path before the move. If File.Move throws, for example because the target exists,
    /// the error is shown and FilePath and Name keep their old values.
    /// </summary>
    public bool Rename(string filePath, string name)
    {
        try
        {
            bool flag = false;
            this.BeginOperation();
            if (this.GetProject() != null)
            {
                filePath = this.GetProject().GetFilePath(filePath);
                flag = this.GetProject().StartupFilepath == this.FilePath;
            }
            File.Move(this.FilePath, filePath);
            this.SetFilePath(filePath);
            if (flag)
            {
                this.GetProject().SetStartupFile(filePath);
            }
            return true;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
            return false;
        }
        finally
        {
            this.EndOperation();
        }
    }

    /// <summary>
    /// .pyb files are never written back. Any write error is shown to the user, timestamps and
    /// metadata are left as before, and false is returned.
    /// </summary>
    internal bool SaveScript()
    {
        try
        {
            // This early return skips BeginOperation, but the finally block still calls
            // EndOperation and clears the busy flag.
            if (PybFile.Instance.IsPyb(this.FilePath))
            {
                return true;
            }
            this.BeginOperation();
            if (this.Script == null)
            {
                this.Script = string.Empty;
            }
            // File.CreateText truncates any existing file and writes UTF-8.
            using (StreamWriter streamWriter = File.CreateText(this.FilePath))
            {
                streamWriter.Write(this.Script);
            }
            // Rereads the headers from the file just written, so tag and interpreter changes in
            // the text take effect.
            this.LoadTags();
            this.SetIsParsed(false);
            DateTime lastWriteTime;
            this.SetCachedWriteTime(lastWriteTime = File.GetLastWriteTime(this.FilePath));
            this.LastModified = lastWriteTime;
            return true;
        }
        catch (Exception exception)
        {
            AppHelpers.ShowErrorDialog(exception, null);
            return false;
        }
        finally
        {
            this.EndOperation();
        }
    }

    [System.Runtime.CompilerServices.SpecialName]
    internal bool GetIsBusy()
    {
        return this.isBusy;
    }

    [System.Runtime.CompilerServices.SpecialName]
    private void SetIsBusy(bool value)
    {
        this.isBusy = value;
    }

    internal void BeginOperation()
    {
        this.SetIsBusy(value: true);
    }

    internal void EndOperation()
    {
        this.SetIsBusy(value: false);
    }

    /// <summary>
    /// Adds each tag not yet present as a key with value 8, leaving existing keys untouched.
    /// Returns true only if at least one key was added; a null dictionary or no tags gives false.
    /// </summary>
    internal bool CollectTagsInto(Dictionary<string, int> tagDictionary)
    {
        bool result = false;
        if (tagDictionary == null)
        {
            return result;
        }
        if (this.tags != null && this.tags.Count != 0)
        {
            foreach (string item in this.tags)
            {
                if (!tagDictionary.ContainsKey(item))
                {
                    tagDictionary.Add(item, 8);
                    result = true;
                }
            }
            return result;
        }
        return result;
    }

    /// <summary>
    /// Tags and interpreter are reset before rereading. Description and display name are not, so a
    /// removed header line keeps its last value.
    /// </summary>
    internal virtual void LoadTags()
    {
        if (this.tags == null)
        {
            this.tags = new List<string>();
        }
        else
        {
            this.tags.Clear();
        }
        this.SetInterpreter(null);
        this.LoadMetadata();
    }

    /// <summary>
    /// On success, index points just past the separator, so Substring(index) is the raw value.
    /// Example: "# Tags: a, b" gives " a, b".
    /// </summary>
    internal static bool TryMatchTagHeader(string line, out int index)
    {
        index = -1;
        if (string.IsNullOrEmpty(line))
        {
            return false;
        }
        if (ScriptFile.tagRegex.IsMatch(line))
        {
            Match match = ScriptFile.tagRegex.Match(line);
            index = match.Index + match.Length;
            return true;
        }
        return false;
    }

    internal static bool TryMatchDescriptionHeader(string line, out int index)
    {
        index = -1;
        if (string.IsNullOrEmpty(line))
        {
            return false;
        }
        if (ScriptFile.descriptionRegex.IsMatch(line))
        {
            Match match = ScriptFile.descriptionRegex.Match(line);
            index = match.Index + match.Length;
            return true;
        }
        return false;
    }

    internal static bool TryMatchNameHeader(string line, out int index)
    {
        index = -1;
        if (string.IsNullOrEmpty(line))
        {
            return false;
        }
        if (ScriptFile.nameRegex.IsMatch(line))
        {
            Match match = ScriptFile.nameRegex.Match(line);
            index = match.Index + match.Length;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Splitting .pyb metadata on '\r' and '\n' separately leaves empty entries between CRLF pairs;
    /// they match no header. Any read or parse error is swallowed, leaving whatever metadata was
    /// already set.
    /// </summary>
    private void LoadMetadata()
    {
        try
        {
            string[] array;
            if (PybFile.Instance.IsPyb(this.FilePath))
            {
                array = PybFile.Instance.GetMetaData(this.FilePath, false)?.Split(new char[2] { '\r', '\n' });
            }
            else
            {
                array = File.ReadAllLines(this.FilePath);
            }
            this.ParseMetadataLines(array);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Every line is scanned, not just the top of the file. The first matching header kind wins for
    /// each line. Tags accumulate, while a later description, name or interpreter line overwrites
    /// an earlier one.
    /// </summary>
    internal void ParseMetadataLines(string[] lines)
    {
        try
        {
            if (lines == null)
            {
                return;
            }
            int index = 0;
            string[] array = lines;
            foreach (string text in array)
            {
                if (ScriptFile.TryMatchTagHeader(text, out index))
                {
                    this.AddTags(text.Substring(index));
                }
                else if (ScriptFile.TryMatchDescriptionHeader(text, out index))
                {
                    this.SetDescription(text.Substring(index).Trim());
                }
                else if (ScriptFile.TryMatchNameHeader(text, out index))
                {
                    this.SetDisplayName(text.Substring(index).Trim());
                }
                else if (ScriptFile.TryMatchInterpreterHeader(text, out index))
                {
                    this.SetInterpreter(text.Substring(index).Trim());
                }
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Reads the file as plain text even for .pyb files and collects tag, description and name
    /// lines but not interpreter lines. A read failure gives an empty list.
    /// </summary>
    internal List<string> GetHeaderLines()
    {
        int index = 0;
        List<string> list = new List<string>();
        try
        {
            string[] array = File.ReadAllLines(this.FilePath);
            foreach (string text in array)
            {
                if (ScriptFile.TryMatchTagHeader(text, out index))
                {
                    list.Add(text);
                }
                else if (ScriptFile.TryMatchDescriptionHeader(text, out index))
                {
                    list.Add(text);
                }
                else if (ScriptFile.TryMatchNameHeader(text, out index))
                {
                    list.Add(text);
                }
            }
        }
        catch
        {
        }
        return list;
    }

    /// <summary>
    /// The older Key_PythonTagOld form is checked first with a plain substring search, and index
    /// points just past it. Otherwise the "# interpreter:" pattern is tried.
    /// </summary>
    internal static bool TryMatchInterpreterHeader(string line, out int index)
    {
        index = -1;
        int num = line.IndexOf(PythonNETRunner.Key_PythonTagOld);
        if (num >= 0)
        {
            index = num + PythonNETRunner.Key_PythonTagOld.Length;
            return true;
        }
        if (ScriptFile.interpreterRegex.IsMatch(line))
        {
            Match match = ScriptFile.interpreterRegex.Match(line);
            index = match.Index + match.Length;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Splits on CR, LF, comma and semicolon and drops empty pieces. Example: " a, b;c" adds "a",
    /// "b" and "c".
    /// </summary>
    private void AddTags(string value)
    {
        char[] separator = new char[] { '\r', '\n', ',', ';' };
        foreach (string text in value.Split(separator, StringSplitOptions.RemoveEmptyEntries))
        {
            string text2 = text.Trim();
            if (!string.IsNullOrEmpty(text2))
            {
                this.tags.Add(text2);
            }
        }
    }

    /// <summary>
    /// The "; " separator is one AddTags splits on, so the joined string parses back into the same
    /// tags.
    /// </summary>
    internal string JoinTags()
    {
        if (this.tags != null && this.tags.Count != 0)
        {
            return string.Join("; ", this.tags);
        }
        return string.Empty;
    }

    /// <summary>
    /// Matches by exact, case-sensitive string equality.
    /// </summary>
    internal bool HasTag(string tag)
    {
        if (this.tags != null && this.tags.Count != 0 && this.tags.IndexOf(tag) >= 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Uses string.StartsWith(string), a culture-sensitive comparison.
    /// </summary>
    internal bool HasTagWithPrefix(string prefix)
    {
        if (this.tags != null && this.tags.Count != 0)
        {
            for (int i = 0; i < this.tags.Count; i++)
            {
                if (this.tags[i].StartsWith(prefix))
                {
                    return true;
                }
            }
            return false;
        }
        return false;
    }

    /// <summary>
    /// Does nothing if the file is missing. Otherwise it places a single-file drop list on the
    /// clipboard, holding either the script itself or a temporary zip of it.
    /// </summary>
    internal void CopyToClipboard(bool zipped)
    {
        if (File.Exists(this.FilePath))
        {
            string text;
            if (zipped)
            {
                text = this.CreateZipCopy();
            }
            else
            {
                text = this.FilePath;
            }
            Clipboard.SetFileDropList(new StringCollection { text });
        }
    }

    /// <summary>
    /// Any earlier zip with the same name is deleted first, so the archive holds only this script.
    /// The entry is always named Name + ".py", whatever the real extension.
    /// </summary>
    private string CreateZipCopy()
    {
        string text = Path.Combine(AppHelpers.GetTempDirectory(), this.Name + ".zip");
        if (File.Exists(text))
        {
            File.Delete(text);
        }
        ZipHelper.AddFileToZip(text, this.FilePath, this.Name + ".py", false);
        return text;
    }

    internal void ClearDescription()
    {
        this.SetDescription(string.Empty);
    }
}
