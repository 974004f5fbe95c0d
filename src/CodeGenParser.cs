/*
 * Parses expression text into a chain of FieldBase nodes and evaluates that chain against GIS
 * shapes. ParseText resets the shared cursor state (Source, Position, error fields). It then
 * builds a left-associative binary tree through ParseExpression and NextToken, whose overridable
 * hooks supply operators, keywords, terms and operand nodes. Flatten turns the tree into a
 * post-order list, so walking fourthChild from Root() visits operands before the operator that
 * combines them. EvaluateShape walks that list for one shape, binding AttributeTerm operands
 * through ResolveFromShape, so ParseText must run first. ParsedCondition and its subclasses wrap a
 * nested parser, and AttributeTerm holds one operand: a literal, a layer field value or a time
 * series.
 */
using System;
using System.Text;
using System.Globalization;
using TatukGIS.NDK;
using PCSWMM;
using PCSWMM.Enums;
using PCSWMM.LyrProp;

internal class ExpressionParser
{
    /// <summary>
    /// Zero means no error. ParseText sets it to -99 when input remains after the expression, with
    /// no message; the other failure paths set 1.
    /// </summary>
    internal int ErrorFlag;
    /// <summary>
    /// Net count of open groups. Each closing token 2 seen by ParseExpression lowers it, and
    /// ParseText reports an error when it ends above or below zero.
    /// </summary>
    internal int OpenCount;
    /// <summary>
    /// The two most recent token codes returned by NextToken. ParseCondition and ParseRule also
    /// write them, so a bracketed construct looks as if it ended on token 2.
    /// </summary>
    internal int PreviousToken;
    internal int LastToken;
    /// <summary>
    /// Scanning state shared by every reader method: Source is the text, and Position indexes into
    /// it. A reader leaves Position on the last character it consumed, and NextToken then steps
    /// past it.
    /// </summary>
    internal string Source;
    internal int SourceLength;
    internal int Position;
    /// <summary>
    /// Identifier text from ReadIdentifier. For the bracketed forms it includes both delimiters,
    /// for example "[Max Depth]".
    /// </summary>
    internal string TokenText;
    internal double NumberValue;
    internal string StringValue;
    /// <summary>
    /// Shared term object that ParseTerm returns for a bracketed name when FindTermId gives a
    /// positive id.
    /// </summary>
    internal AttributeTerm Term;
    internal StringBuilder Errors;
    /// <summary>
    /// First node of the post-order chain built by ParseText. It is null until ParseText runs or
    /// when nothing was parsed.
    /// </summary>
    private FieldBase root;
    /// <summary>
    /// Static, so every parser instance sees the same layer.
    /// </summary>
    internal static TatukGIS.NDK.TGIS_LayerVector CurrentLayer;
    internal TatukGIS.NDK.TGIS_Shape CurrentShape;

    internal FieldBase Root()
    {
        return root;
    }

    internal ExpressionParser()
    {
        Errors = new StringBuilder();
    }

    /// <summary>
    /// Follows the fourthChild chain from Root(), so it only reaches nodes after ParseText has
    /// built the chain.
    /// </summary>
    internal void AssignField(TField field)
    {
        for (FieldBase node = Root(); node != null; node = node.fourthChild)
            node.TargetField = field;
    }

    internal void ParseText(string text)
    {
        FieldBase current = null;
        FieldBase last = null;
        this.ErrorFlag = 0;
        OpenCount = 0;
        // The alias refers to this same instance; resetting PreviousToken through it is the same
        // as resetting it directly.
        ExpressionParser parser = this;
        LastToken = 0;
        parser.PreviousToken = 0;
        Source = text;
        SourceLength = Source.Length;
        Position = 0;
        // Reuses one builder per parser, so errors from an earlier parse are cleared rather than
        // carried into this one.
        if (Errors == null)
            Errors = new StringBuilder();
        else if (Errors.Length > 0)
            Errors.Length = 0;
        FieldBase tree = ParseExpression();
        // ParseExpression stops at token 0 or 2, and NextToken does not step over a comma. Text
        // that is left over, such as a trailing comma, marks the parse as failed with -99.
        // ParseCondition relies on this to find where a nested argument ends.
        if (Position < SourceLength)
            this.ErrorFlag = -99;
        if (OpenCount > 0)
        {
            this.ErrorFlag = 1;
            Errors.AppendLine(Localizer2.GetLocalizedString("7893"));
        }
        else if (OpenCount < 0)
        {
            this.ErrorFlag = 1;
            Errors.AppendLine(Localizer2.GetLocalizedString("7629"));
        }
        // After Flatten, current is the tree's top node, which is the last node in post-order.
        Flatten(tree, ref current);
        // Walks backward through thirdChild, dropping the tree links so only the list remains. The
        // loop ends on the first post-order node, which becomes root. Example: for a 3 b the list
        // is a, b, op, and root is a.
        for (; current != null; current = current.thirdChild)
        {
            current.firstChild = null;
            current.secondChild = null;
            last = current;
        }
        root = last;
    }

    internal void EvaluateShape(TatukGIS.NDK.TGIS_Shape shape)
    {
        // Errors are cleared for every shape, so they describe only the shape just evaluated.
        Errors.Length = 0;
        this.ErrorFlag = 0;
        FieldBase node = Root();
        // Stored so that overriding members can reach the shape being evaluated.
        CurrentShape = shape;
        for (; node != null; node = node.fourthChild)
        {
            // Term nodes (token 8) read their value from the shape through their AttributeTerm.
            // Any failure there stops the walk, while a failed ReadShape on another node is
            // recorded and the walk goes on.
            if (node.index == 8)
            {
                if (node.sourceTable == null)
                {
                    this.ErrorFlag = 1;
                    Errors.AppendLine(Localizer2.GetLocalizedString("3786"));
                    break;
                }
                if (!node.sourceTable.ResolveFromShape(shape))
                {
                    this.ErrorFlag = 1;
                    Errors.AppendLine(node.sourceTable.ErrorMessage);
                    break;
                }
            }
            else if (!node.ReadShape(shape, out string message))
            {
                this.ErrorFlag = 1;
                if (!string.IsNullOrEmpty(message))
                    Errors.AppendLine("\t" + message);
            }
        }
    }

    /// <summary>
    /// Default hooks for a parser with no grammar. ReadNode returns null with token 0, so
    /// ParseExpression ends at once. FindTermId's -1 makes TermToken return 0. ReadOperatorToken
    /// and MatchKeyword return 0, so NextToken falls through to classifying the character.
    /// </summary>
    internal virtual double GetValue(int index)
    {
        return 0.0;
    }

    internal virtual string GetLabel()
    {
        return string.Empty;
    }

    internal virtual FieldBase ReadNode(out int token)
    {
        token = 0;
        return null;
    }

    internal virtual string ReadString()
    {
        return string.Empty;
    }

    internal virtual int FindTermId(string text)
    {
        return -1;
    }

    internal virtual int MatchKeyword(string text)
    {
        return 0;
    }

    internal virtual int ReadOperatorToken()
    {
        return 0;
    }

    /// <summary>
    /// Builds a left-associative tree with no precedence between tokens 3 and 4. Example: a, 3, b,
    /// 4, c becomes ((a 3 b) 4 c). ReadNode returns each operand together with the token that
    /// follows it. The loop ends at end of input (0) or at a close (2). Any other token sets
    /// ErrorFlag and returns the partial tree.
    /// </summary>
    internal FieldBase ParseExpression()
    {
        int token;
        FieldBase left = ReadNode(out token);
        while (token != 0)
        {
            if (token == 2)
                break;
            if (token == 3 || token == 4)
            {
                int operatorToken = token;
                FieldBase right = ReadNode(out token);
                FieldBase node = new FieldBase();
                // On an error the new node and the right operand are dropped, and the tree built
                // so far is returned.
                if (this.ErrorFlag != 0)
                    return left;
                node.firstChild = left;
                node.secondChild = right;
                node.index = operatorToken;
                left = node;
                if (left.index == 8)
                    left.sourceTable = Term;
            }
            else
            {
                this.ErrorFlag = 1;
                return left;
            }
        }
        // Only a close ends the loop with token 2; reaching the end of input leaves OpenCount
        // unchanged.
        if (token == 2)
            this.OpenCount--;
        return left;
    }

    /// <summary>
    /// Returns 0 at end of input, 6 for a string, 7 for a number and 8 for a known term. Other
    /// codes come from ReadOperatorToken or MatchKeyword. An unknown identifier or a comma yields
    /// 0. The operator hook runs before the character is classified, so a subclass can claim any
    /// character first.
    /// </summary>
    internal int NextToken()
    {
        // Spaces, tabs and line breaks between tokens are skipped.
        while (this.Position < this.SourceLength && (this.Source[this.Position] == ' ' || this.Source[this.Position] == '\t' || this.Source[this.Position] == '\r' || this.Source[this.Position] == '\n')) {
            this.Position++;
        }
        int result;
        if (this.Position >= this.SourceLength) {
            result = 0;
        }
        else {
            int token = this.ReadOperatorToken();
            if (token == 0) {
                // '[' and '{' open bracketed names, which always go through the term lookup rather
                // than the keyword lookup.
                if (this.Source[this.Position] != '[' && this.Source[this.Position] != '{') {
                    if (char.IsLetter(this.Source[this.Position])) {
                        this.ReadIdentifier();
                        // A keyword match takes precedence over a term of the same name.
                        token = this.MatchKeyword(this.TokenText);
                        if (token == 0) {
                            token = this.TermToken();
                        }
                    }
                    else if (char.IsDigit(this.Source[this.Position])) {
                        token = 7;
                        this.NumberValue = this.ReadNumber();
                    }
                    else if (this.Source[this.Position] == '"') {
                        token = 6;
                        this.StringValue = this.ReadString();
                    }
                    else {
                        // A comma gives token 0 without an error, so a comma ends a nested
                        // expression cleanly.
                        if (this.Source[this.Position] != ',') {
                            this.ErrorFlag = 1;
                            this.Errors.AppendLine(this.DescribeChar(this.Source[this.Position]) + "Invalid character: " + this.Source[this.Position]);
                        }
                    }
                }
                else {
                    this.ReadIdentifier();
                    token = this.TermToken();
                }
            }
            // When a string read has run to the end of the text, the closing quote was not found.
            if (token == 6 && this.Position >= this.Source.Length) {
                this.ErrorFlag = 1;
                this.Errors.AppendLine("Missing end \".");
            }
            else if (this.Source[this.Position] != ',') {
                this.Position++;
            }
            this.PreviousToken = this.LastToken;
            this.LastToken = token;
            result = token;
        }
        return result;
    }

    protected virtual string DescribeChar(char character)
    {
        return string.Empty;
    }

    private int TermToken()
    {
        // Any non-negative id from FindTermId, including 0, counts as a term.
        return this.FindTermId(this.TokenText) >= 0 ? 8 : 0;
    }

    /// <summary>
    /// A leading '[' or '{' reads through the matching closer, and Position is left on it.
    /// Otherwise the method collects letters and digits, then steps back one so Position sits on
    /// the last character taken.
    /// </summary>
    private void ReadIdentifier()
    {
        this.TokenText = "";
        if (this.Position >= this.SourceLength || this.Source[this.Position] != '[' || !this.ReadUntil(']')) {
            if (this.Position < this.SourceLength && this.Source[this.Position] == '{' && this.ReadUntil('}'))
            {
                return;
            }
            while (this.Position < this.SourceLength) {
                char c = this.Source[this.Position];
                if (char.IsLetter(c) || char.IsDigit(c)) {
                    this.TokenText += c;
                    this.Position++;
                    continue;
                }
                break;
            }
            // The guard keeps Position from going negative when nothing was read at the start of
            // the text.
            if (this.Position > 0) {
                this.Position--;
            }
        }
    }

    /// <summary>
    /// Post-order walk: left subtree, right subtree, then the node. Each node is linked back to the
    /// previously visited node through thirdChild and forward through fourthChild. The previous
    /// reference carries the tail of the list across the recursion.
    /// </summary>
    private void Flatten(FieldBase node, ref FieldBase previous)
    {
        if (node != null) {
            this.Flatten(node.firstChild, ref previous);
            this.Flatten(node.secondChild, ref previous);
            node.fourthChild = null;
            node.thirdChild = previous;
            if (previous != null) {
                previous.fourthChild = node;
            }
            previous = node;
        }
    }

    /// <summary>
    /// Reads digits, an optional fraction and an optional exponent with a sign, then steps back so
    /// Position sits on the last character. Example: "1.5e-3)" builds "1.5E-3", returns 0.0015 and
    /// leaves Position on '3'.
    /// </summary>
    internal double ReadNumber()
    {
        int badExponent = 0;
        string digits = "";
        while (this.Position < this.SourceLength && char.IsDigit(this.Source[this.Position])) {
            char c = this.Source[this.Position];
            digits += c;
            this.Position++;
        }
        if (this.Position < this.SourceLength) {
            if (this.Source[this.Position] == '.') {
                digits += ".";
                this.Position++;
                while (this.Position < this.SourceLength && char.IsDigit(this.Source[this.Position])) {
                    char c2 = this.Source[this.Position];
                    digits += c2;
                    this.Position++;
                }
            }
            if (this.Position < this.SourceLength && (this.Source[this.Position] == 'e' || this.Source[this.Position] == 'E')) {
                digits += "E";
                this.Position++;
                // An 'e' with no digits after it, as in "2e" or "2e+x", makes the whole number
                // read as 0.0 without recording an error.
                if (this.Position >= this.SourceLength) {
                    badExponent = 1;
                }
                else {
                    if (this.Source[this.Position] == '-' || this.Source[this.Position] == '+') {
                        char c3 = this.Source[this.Position];
                        digits += c3;
                        this.Position++;
                    }
                    if (this.Position >= this.SourceLength || !char.IsDigit(this.Source[this.Position])) {
                        badExponent = 1;
                    }
                    else {
                        while (this.Position < this.SourceLength && char.IsDigit(this.Source[this.Position])) {
                            char c4 = this.Source[this.Position];
                            digits += c4;
                            this.Position++;
                        }
                    }
                }
            }
        }
        this.Position--;
        if (badExponent != 0) {
            return 0.0;
        }
        // Invariant culture, so '.' is always the decimal separator whatever the user's locale.
        return Convert.ToDouble(digits, CultureInfo.InvariantCulture);
    }

    internal static bool IsBracketed(string text)
    {
        // True only when the text starts and ends with a matching pair of square brackets or a
        // matching pair of braces. Example: "[Depth]" is true, while "[Depth" and "[x}" are false.
        return text != null && ((text.StartsWith("[") && text.EndsWith("]")) || (text.StartsWith("{") && text.EndsWith("}")));
    }

    /// <summary>
    /// Unbracketed text becomes a literal term. Quoted text becomes a text term with the quotes
    /// stripped and lowercased, and anything else is converted to a number. Example: "\"Pipe\""
    /// gives TextValue "pipe", and "3.5" gives NumericValue 3.5. A bracketed name returns the
    /// shared Term, and anything else returns null.
    /// </summary>
    internal AttributeTerm ParseTerm(string text, FileType fileType)
    {
        if (text != null) {
            text = text.Trim();
            if (!IsBracketed(text)) {
                AttributeTerm term = new AttributeTerm(fileType);
                // RawText keeps the trimmed original, quotes included.
                term.RawText = text;
                if (text.StartsWith("\"") && text.EndsWith("\"")) {
                    term.SetIsText(true);
                    text = text.Substring(1, text.Length - 2).ToLower();
                }
                else {
                    term.SetIsText(false);
                }
                term.TextValue = text;
                if (!term.IsNumeric()) {
                    return term;
                }
                // A failed conversion records an error but still returns the term, with
                // NumericValue left at its default.
                try {
                    term.NumericValue = Convert.ToDouble(text, CultureInfo.InvariantCulture);
                    return term;
                }
                catch {
                    ErrorFlag = 1;
                    Errors.AppendLine(string.Format(Localizer2.GetLocalizedString("1111"), string.Empty, text));
                    return term;
                }
            }
            if (FindTermId(text) > 0) {
                return Term;
            }
        }
        return null;
    }

    /// <summary>
    /// Position is expected just past an opening parenthesis, so depth starts at 1. The scan ends
    /// at the matching ')' and leaves Position after it. Example: for "a&gt;1,(b),c)rest" it
    /// returns "a&gt;1,(b),c". If the closer is never found, Position moves to the end and an error
    /// is recorded.
    /// </summary>
    internal string ReadBracketed()
    {
        int start = Position;
        int end = SourceLength;
        int depth = 1;
        for (int i = start; i < SourceLength; i++) {
            // For FunctionParser instances, parentheses inside double-quoted text do not change
            // the depth.
            if (this is FunctionParser && Source[i] == '"') {
                i++;
                while (i < SourceLength && Source[i] != '"') {
                    i++;
                }
                if (i >= SourceLength) {
                    break;
                }
                if (i < SourceLength - 1) {
                    i++;
                }
                if (Source[i] == '(') {
                    depth++;
                }
                else if (Source[i] == ')') {
                    depth--;
                }
                if (depth == 0) {
                    end = i + 1;
                    break;
                }
            }
            else {
                if (Source[i] == '(') {
                    depth++;
                }
                else if (Source[i] == ')') {
                    depth--;
                }
                if (depth == 0) {
                    end = i + 1;
                    break;
                }
            }
        }
        Position = end;
        if (depth > 0) {
            ErrorFlag = 1;
            Errors.AppendLine("Missing close bracket.");
        }
        // The length minus one drops the closing parenthesis from the returned text.
        string text = Source.Substring(start, end - start - 1);
        // One outer pair of parentheses that wraps the whole text is removed.
        if (text.StartsWith("(") && text.EndsWith(")")) {
            text = text.Substring(1, text.Length - 2);
        }
        return text;
    }

    internal bool HasError()
    {
        return ErrorFlag != 0;
    }

    internal string ErrorMessage()
    {
        if (Errors.Length > 0) {
            return Errors.ToString();
        }
        // Used when a failure added no text, such as the -99 leftover-input case.
        return Localizer2.GetLocalizedString("8294");
    }

    /// <summary>
    /// Parses "comparison, whenTrue, whenFalse" from the bracketed text into a ConditionalNode.
    /// Each branch gets its own nested parser. Example: "Depth&gt;2, 1, 0" gives the comparison
    /// "Depth&gt;2" and branch texts "1, 0" and then "0".
    /// </summary>
    protected FieldBase ParseCondition(int tokenIndex, FileType fileType, bool useFunctions)
    {
        ConditionalNode node = new ConditionalNode();
        node.index = tokenIndex;
        string conditionText = this.ReadBracketed();
        string whenTrueText;
        string arg = AppConstants.StatusRunningText + AppConstants.ColonSeparator() + conditionText;
        int position;
        // The comparison ends at the first comma, and position receives that comma's index.
        if (!this.TryParseComparison(node, conditionText, fileType, out position)) {
            this.ErrorFlag = 1;
            this.Errors.AppendLine(arg);
            return node;
        }
        whenTrueText = conditionText.Substring(position + 1).Trim();
        if (useFunctions) {
            node.WhenTrue = new FunctionParser();
        }
        else {
            node.WhenTrue = new AttributeNode(fileType);
        }
        node.WhenTrue.ParseText(whenTrueText);
        // A nested parser fails by design when it stops at the comma before the next argument,
        // because text is left over. Only a stop somewhere other than on a comma counts as a real
        // failure.
        if (node.WhenTrue.HasError()) {
            position = node.WhenTrue.Position;
            if (position < 0 || position >= whenTrueText.Length || whenTrueText[position] != ',') {
                this.ErrorFlag = 1;
                this.Errors.AppendLine(arg);
                arg = node.WhenTrue.ErrorMessage();
                if (!string.IsNullOrEmpty(arg)) {
                    this.Errors.AppendLine("\t" + arg);
                }
                return node;
            }
        }
        position = node.WhenTrue.Position;
        // A missing comma means the false branch is absent.
        if (position < 0 || position >= whenTrueText.Length || whenTrueText[position] != ',') {
            this.ErrorFlag = 1;
            this.Errors.AppendLine(arg);
            return node;
        }
        whenTrueText = whenTrueText.Substring(position + 1).Trim();
        if (useFunctions) {
            node.WhenFalse = new FunctionParser();
        }
        else {
            node.WhenFalse = new AttributeNode(fileType);
        }
        node.WhenFalse.ParseText(whenTrueText);
        if (node.WhenFalse.HasError()) {
            this.ErrorFlag = 1;
            this.Errors.AppendLine(arg);
            arg = node.WhenFalse.ErrorMessage();
            if (!string.IsNullOrEmpty(arg)) {
                this.Errors.AppendLine("\t" + arg);
            }
            return node;
        }
        // Marks the construct as closed so surrounding token tracking treats it as ending on a
        // close.
        this.PreviousToken = node.index;
        this.LastToken = 2;
        return node;
    }

    /// <summary>
    /// Splits the text before the first comma into left and right operands around a LIKE or a
    /// comparison operator. LIKE is checked first, without regard to case, and needs a space on
    /// each side and some text before it. Example: "Name LIKE \"ab*\"" gives left "Name" and right
    /// "\"ab*\"".
    /// </summary>
    private bool TryParseComparison(ConditionalNode node, string text, FileType fileType, out int commaIndex)
    {
        commaIndex = text.IndexOf(',');
        if (commaIndex < 0)
        {
            return false;
        }
        string condition = text.Substring(0, commaIndex);
        int length = condition.IndexOf(" LIKE ", StringComparison.InvariantCultureIgnoreCase);
        string left;
        string right;
        if (length > 0) {
            node.Operator = StatusKind.Option6;
            left = condition.Substring(0, length);
            right = condition.Substring(length + 6);
        }
        else {
            StatusKind kind;
            if (TryParseOperator(condition, out kind, out left, out right)) {
                node.Operator = kind;
            }
        }
        if (length >= condition.Length) {
            return false;
        }
        // Neither LIKE nor an operator was found.
        if (left == null || right == null) {
            return false;
        }
        node.LeftOperand = ParseTerm(left, fileType);
        node.RightOperand = ParseTerm(right, fileType);
        return node.LeftOperand != null && node.RightOperand != null;
    }

    /// <summary>
    /// Splits at the first '=', '&lt;' or '&gt;'. The kinds are: '=' Option0, '&lt;&gt;' Option1,
    /// '&gt;' Option2, '&gt;=' Option3, '&lt;' Option4 and '&lt;=' Option5. Option6 means no
    /// operator and makes the method return false. Example: "x&lt;&gt;3" gives left "x", Option1
    /// and right "3". The operands are not trimmed here.
    /// </summary>
    internal static bool TryParseOperator(string text, out StatusKind kind, out string left, out string right)
    {
        left = (right = null);
        kind = StatusKind.Option6;
        for (int i = 0; i < text.Length; i++) {
            if (text[i] == '=') {
                kind = StatusKind.Option0;
                left = text.Substring(0, i);
                right = text.Substring(i + 1);
                break;
            }
            if (text[i] == '<') {
                left = text.Substring(0, i);
                i++;
                if (text[i] == '=') {
                    kind = StatusKind.Option5;
                    right = text.Substring(i + 1);
                    break;
                }
                if (text[i] == '>') {
                    kind = StatusKind.Option1;
                    right = text.Substring(i + 1);
                    break;
                }
                kind = StatusKind.Option4;
                right = text.Substring(i);
                break;
            }
            if (text[i] == '>') {
                left = text.Substring(0, i);
                i++;
                if (text[i] == '=') {
                    kind = StatusKind.Option3;
                    right = text.Substring(i + 1);
                    break;
                }
                kind = StatusKind.Option2;
                right = text.Substring(i);
                break;
            }
        }
        return kind != StatusKind.Option6;
    }

    /// <summary>
    /// Reads a bracketed rule. It has a header checked by FieldFilter, followed by clauses of the
    /// form "label: body" separated by CRLF, and each clause is handed to AddClause. A clause needs
    /// a non-empty label, because the loop stops when ':' is missing or comes first.
    /// </summary>
    internal FieldBase ParseRule(FileType fileType, bool useFunctions)
    {
        FieldFilter filter = new FieldFilter(fileType);
        filter.index = 31;
        string ruleText = this.ReadBracketed();
        string errorMessage = AppConstants.StatusReadyText + AppConstants.ColonSeparator() + ruleText;
        int offset;
        if (!filter.TryParseHeader(ruleText, out offset)) {
            this.ErrorFlag = 1;
            this.Errors.AppendLine(errorMessage);
            return filter;
        }
        string remainder = ruleText.Substring(offset).Trim();
        offset = remainder.IndexOf(':');
        while (offset > 0) {
            ruleText = remainder.Substring(0, offset);
            remainder = remainder.Substring(offset + 1);
            offset = remainder.IndexOf("\r\n");
            string clauseError;
            // When no CRLF follows, the rest of the text is the last clause body.
            if (offset <= 0) {
                if (!filter.AddClause(ruleText, remainder, useFunctions, out clauseError)) {
                    this.ErrorFlag = 1;
                    this.Errors.AppendLine(errorMessage);
                    if (!string.IsNullOrEmpty(clauseError)) {
                        this.Errors.AppendLine(clauseError);
                    }
                    return filter;
                }
                break;
            }
            string clauseBody = remainder.Substring(0, offset);
            remainder = remainder.Substring(offset + 2);
            // A body containing a Condition with unclosed parentheses takes in the following lines
            // until the parentheses balance. Example: the body "Condition(a>1," with remainder
            // "2,3)\r\nNext: x" becomes "Condition(a>1,\r\n2,3)", leaving "Next: x".
            offset = clauseBody.IndexOf("Condition", StringComparison.InvariantCultureIgnoreCase);
            if (offset >= 0) {
                int depth = 0;
                for (int i = offset; i < clauseBody.Length; i++) {
                    if (clauseBody[i] == '(') {
                        depth++;
                    } else if (clauseBody[i] == ')') {
                        depth--;
                    }
                }
                if (depth > 0) {
                    int endIndex;
                    for (endIndex = 0; endIndex < remainder.Length; endIndex++) {
                        if (remainder[endIndex] == '(') {
                            depth++;
                        } else if (remainder[endIndex] == ')') {
                            depth--;
                            if (depth <= 0) {
                                break;
                            }
                        }
                    }
                    // The parentheses never balanced before the text ran out.
                    if (depth != 0) {
                        this.ErrorFlag = 1;
                        this.Errors.AppendLine(errorMessage);
                        return filter;
                    }
                    if (endIndex + 1 < remainder.Length) {
                        clauseBody = clauseBody + "\r\n" + remainder.Substring(0, endIndex + 1);
                        remainder = remainder.Substring(endIndex + 1).Trim();
                    }
                    else {
                        clauseBody = clauseBody + "\r\n" + remainder;
                        remainder = string.Empty;
                    }
                }
            }
            if (!filter.AddClause(ruleText, clauseBody, useFunctions, out clauseError)) {
                this.ErrorFlag = 1;
                this.Errors.AppendLine(errorMessage);
                if (!string.IsNullOrEmpty(clauseError)) {
                    this.Errors.AppendLine(clauseError);
                }
                return filter;
            }
            offset = remainder.IndexOf(':');
        }
        this.PreviousToken = filter.index;
        this.LastToken = 2;
        return filter;
    }

    /// <summary>
    /// Searches from the character after Position for the closer. On success, TokenText spans both
    /// delimiters and Position rests on the closer. Example: in "[Max Depth]+1" with Position at 0,
    /// the closer is at 10, TokenText is "[Max Depth]" and Position becomes 10.
    /// </summary>
    private bool ReadUntil(char closing)
    {
        int closeIndex = Source.IndexOf(closing, Position + 1);
        if (closeIndex > Position) {
            TokenText = Source.Substring(Position, closeIndex - Position + 1);
            Position = closeIndex;
            return true;
        }
        ErrorFlag = 1;
        Errors.AppendLine(string.Format("Missing '{0}'", closing));
        return false;
    }
}

/// <summary>
/// Adapts a nested ExpressionParser to the FieldBase interface, so a sub-expression can appear as
/// one node in an outer chain.
/// </summary>
internal class ParsedCondition : FieldBase
{
    internal ExpressionParser Parser;

    /// <summary>
    /// A null Parser fails. Only AttributeNode parsers have their references checked against the
    /// named object, and any other parser type succeeds here.
    /// </summary>
    internal override bool TryInitialize(string objectName, EntityType entityType, out string message)
    {
        base.ReadShape(null, out message);
        if (Parser == null)
            return false;
        if (Parser is AttributeNode)
        {
            AttributeNode attributeNode = (AttributeNode)Parser;
            attributeNode.ValidateReferences(objectName, entityType);
            if (Parser.HasError())
            {
                message = Parser.ErrorMessage();
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Runs the whole nested chain for this shape and passes its error text up to the caller.
    /// </summary>
    internal override bool ReadShape(TatukGIS.NDK.TGIS_Shape shape, out string message)
    {
        message = null;
        if (Parser == null)
            return false;
        Parser.EvaluateShape(shape);
        if (Parser.HasError())
        {
            message = Parser.ErrorMessage();
            return false;
        }
        return true;
    }
}

internal class RoundingCondition : ParsedCondition
{
    internal int Decimals;

    /// <summary>
    /// Math.Round with no rounding mode rounds a midpoint to the even neighbour. Example: 2.5 with
    /// Decimals 0 gives 2.
    /// </summary>
    internal override double GetValueAt(int index)
    {
        return Math.Round(this.Parser.GetValue(index), Decimals);
    }

    /// <summary>
    /// Splits at the last comma, so the expression itself may contain commas. Example: "Depth*2, 1"
    /// sets Decimals to 1 and parses "Depth*2". Without a comma it returns early and Parser stays
    /// null, so ReadShape later returns false.
    /// </summary>
    internal void Configure(string text, FileType fileType, out string message)
    {
        message = null;
        int commaIndex = text.LastIndexOf(',');
        if (commaIndex < 0)
        {
            message = string.Format(Localizer2.GetLocalizedString("8275"), 2);
            return;
        }
        string s = text.Substring(commaIndex + 1).Trim();
        text = text.Substring(0, commaIndex).Trim();
        try
        {
            this.Decimals = Convert.ToInt32(s);
        }
        catch
        {
            // A bad digit count is reported, but parsing still continues. A later parse error
            // replaces this message.
            message = s + AppConstants.ColonSeparator() + Localizer2.GetLocalizedString("7495");
        }
        Parser = new AttributeNode(fileType);
        Parser.ParseText(text);
        if (!Parser.HasError())
            return;
        message = Parser.ErrorMessage();
    }
}

internal class ConstantCondition : ParsedCondition
{
    /// <summary>
    /// Static, so every ConstantCondition returns the same value.
    /// </summary>
    internal static int ConstantValue;

    internal override double GetValueAt(int index)
    {
        return (double)ConstantCondition.ConstantValue;
    }

    /// <summary>
    /// Needs nothing from the shape, so it always succeeds.
    /// </summary>
    internal override bool ReadShape(TatukGIS.NDK.TGIS_Shape shape, out string message)
    {
        message = null;
        return true;
    }
}

/// <summary>
/// One operand of a condition. TermKind is Option2 for a literal, Option0 once bound to a layer
/// field and Option1 for a time series. Its value is bound either to a named object through
/// ResolveObject and BindValue, or to the current shape through ResolveFromShape.
/// </summary>
internal class AttributeTerm
{
    internal string ObjectName;
    internal int ObjectIndex;
    internal TimeSeriesType TimeSeries;
    internal double NumericValue;
    internal string TextValue;
    internal string RawText;
    /// <summary>
    /// While false, ResolveObject and ResolveFromShape succeed without binding anything, so the
    /// term keeps its literal values.
    /// </summary>
    internal bool CheckEnabled;
    internal string ErrorMessage;
    private FileType fileType;
    private ChoiceKind kind;
    /// <summary>
    /// False until SetIsText(false) or a binding sets it, so a new term reports itself as text.
    /// </summary>
    private bool isNumeric;
    private TField field;

    public bool IsNumeric()
    {
        return isNumeric;
    }

    public bool IsText()
    {
        return !isNumeric;
    }

    public void SetIsText(bool isText)
    {
        isNumeric = !isText;
    }

    public ChoiceKind TermKind()
    {
        return kind;
    }

    internal AttributeTerm(FileType ownerFile)
    {
        kind = ChoiceKind.Option2;
        CheckEnabled = false;
        fileType = ownerFile;
    }

    /// <summary>
    /// Finds the named node, link or subcatchment in the project and takes a layer index for it.
    /// Subcatchments use index 0. Other entity types get -1 and fail without a message. On success
    /// it binds the value through BindValue.
    /// </summary>
    internal bool ResolveObject(string objectName, EntityType entityType)
    {
        FormMain formMain = AppContext.MainForm;
        if (!CheckEnabled)
        {
            return true;
        }
        ObjectName = objectName;
        switch (entityType)
        {
            case EntityType.Nodes:
                TBaseNode node = formMain.GetActiveProject()?.FindNodeInAnyList(objectName);
                if (node == null)
                {
                    ErrorMessage = string.Format(Localizer2.GetLocalizedString("1881"), objectName);
                    return false;
                }
                ObjectIndex = node.GetShapeLayerType();
                break;
            case EntityType.Links:
                TLink link = formMain.GetActiveProject()?.FindLinkInAnyList(objectName);
                if (link == null)
                {
                    ErrorMessage = string.Format(Localizer2.GetLocalizedString("2861"), objectName);
                    return false;
                }
                ObjectIndex = link.GetTypeIndex();
                break;
            case EntityType.Subcatchments:
                if (formMain.GetProject()?.LookupSubcatch(objectName) == null)
                {
                    ErrorMessage = string.Format(Localizer2.GetLocalizedString("2658"), objectName);
                    return false;
                }
                ObjectIndex = 0;
                break;
            default:
                ObjectIndex = -1;
                break;
        }
        if (ObjectIndex < 0)
        {
            return false;
        }
        return BindValue();
    }

    /// <summary>
    /// Needs both RawText and ObjectName. A "TS_" prefix binds the rest of the name as a time
    /// series for the object. Any other name is read as a field of the object's shape on the layer
    /// chosen by ObjectIndex.
    /// </summary>
    internal bool BindValue()
    {
        ErrorMessage = null;
        if (string.IsNullOrEmpty(RawText) || string.IsNullOrEmpty(ObjectName))
        {
            return false;
        }
        RawText = RawText.Trim();
        if (RawText.StartsWith("TS_", StringComparison.InvariantCultureIgnoreCase))
        {
            kind = ChoiceKind.Option1;
            isNumeric = true;
            string item = RawText.Substring(3);

            string layer_name;
            // The function group is chosen by ObjectIndex and by engine and layer settings before
            // the function name is looked up.
            if (ObjectIndex == 0 && AppContext.MainForm.IsSwmmEngine())
            {
                layer_name = AppConstants.OpenMenuLabel;
            }
            else if (AppContext.MainForm.IsLayerTypeEnabled(ObjectIndex))
            {
                layer_name = AppConstants.SaveMenuLabel;
            }
            else
            {
                layer_name = AppConstants.PrintMenuTitle;
            }

            FunctionType functionType;
            if (fileType.TryFindFunction(layer_name, item, out functionType))
            {
                TimeSeriesType timeSeriesType;
                if (functionType.TryGetLocation(ObjectName, out timeSeriesType))
                {
                    TimeSeries = timeSeriesType;
                    // Loads the series only when it is not already loaded, so later GetValueAt
                    // calls can index it.
                    if (!TimeSeries.IsLoaded)
                    {
                        timeSeriesType.EnsureLoaded();
                    }
                    return true;
                }
                ErrorMessage = string.Format(Localizer2.GetLocalizedString("6072"), ObjectName + " (" + item + ")");
            }
            else
            {
                ErrorMessage = string.Format(Localizer2.GetLocalizedString("6072"), item);
            }
            return false;
        }
        kind = ChoiceKind.Option0;

        FormMain formMain = AppContext.MainForm;
        // ObjectIndex selects the layer name, so it must be a valid index into GetLayerNames().
        var layer = (TatukGIS.NDK.TGIS_LayerVector)formMain.tgis_ViewerWnd_0.Get(formMain.GetLayerNames()[ObjectIndex]);
        if (layer == null)
            return false;

        field = TField.FindField(layer, RawText);
        int fieldIndex = layer.FindField(RawText);
        if (fieldIndex < 0)
        {
            ErrorMessage = string.Format(Localizer2.GetLocalizedString("1108"), RawText, layer.Caption);
            return false;
        }
        TGIS_FieldInfo tgis_FieldInfo = layer.FieldInfo(fieldIndex);
        // Only Float and Number fields count as numeric; every other field type is compared as
        // text.
        isNumeric = ((tgis_FieldInfo.FieldType == TGIS_FieldType.Float) || (tgis_FieldInfo.FieldType == TGIS_FieldType.Number));
        TGIS_Shape tgis_Shape = formMain.gclass27_0.method_60(ObjectIndex, ObjectName);
        if (tgis_Shape == null)
        {
            ErrorMessage = string.Format(Localizer2.GetLocalizedString("2649"), layer.Caption, ObjectName);
            return false;
        }
        TextValue = ReadFieldText(tgis_Shape);
        if (isNumeric)
        {
            NumericValue = AppHelpers.ToDoubleOrZero(tgis_Shape.GetField(RawText));
        }
        else if (TextValue != null)
        {
            // Text is lowercased to match ParseTerm, which lowercases quoted literals, so text
            // comparisons ignore case.
            TextValue = TextValue.ToLower();
        }
        return true;
    }

    /// <summary>
    /// Binds the term to the shape being evaluated. GIS_UID, GIS_Area, GIS_Length and GIS_COORD_Z
    /// are matched after trimming and without regard to case, and read geometry values. Any other
    /// name is read as a field of the shape's own layer, with the same numeric and lowercasing
    /// rules as BindValue.
    /// </summary>
    internal bool ResolveFromShape(TGIS_Shape shape)
    {
        ErrorMessage = null;
        if (string.IsNullOrEmpty(RawText))
        {
            return false;
        }
        if (!CheckEnabled)
        {
            return true;
        }

        if (AppHelpers.EqualsIgnoreCaseTrimmed(RawText, "GIS_UID"))
        {
            isNumeric = true;
            NumericValue = shape.Uid;
            TextValue = NumericValue.ToString();
            return true;
        }

        if (AppHelpers.EqualsIgnoreCaseTrimmed(RawText, "GIS_Area"))
        {
            isNumeric = true;
            NumericValue = shape.AreaCS();
            // A negative AreaCS result falls back to Area() with no scaling. Otherwise the value
            // is multiplied by 10.76391 when the project's UnitSystem is 0.
            if (NumericValue < 0.0)
            {
                NumericValue = shape.Area();
            }
            else
            {
                TBaseProject project = AppContext.MainForm.GetActiveProject();
                if (project != null && project.UnitSystem == 0)
                {
                    NumericValue *= 10.76391;
                }
            }
            TextValue = NumericValue.ToString();
            return true;
        }

        if (AppHelpers.EqualsIgnoreCaseTrimmed(RawText, "GIS_Length"))
        {
            isNumeric = true;
            NumericValue = shape.LengthCS();
            // Same fallback as for area. The length is multiplied by 3.28084 when UnitSystem is 0.
            if (NumericValue < 0.0)
            {
                NumericValue = shape.Length();
            }
            else
            {
                TBaseProject project = AppContext.MainForm.GetActiveProject();
                if (project != null && project.UnitSystem == 0)
                {
                    NumericValue *= 3.28084;
                }
            }
            TextValue = NumericValue.ToString();
            return true;
        }

        if (AppHelpers.EqualsIgnoreCaseTrimmed(RawText, "GIS_COORD_Z"))
        {
            isNumeric = true;
            NumericValue = shape.PointsZMax;
            TextValue = NumericValue.ToString();
            return true;
        }

        TGIS_LayerVector layerVector = shape.Layer;
        field = TField.FindField(layerVector, RawText);
        int fieldIndex = layerVector.FindField(RawText);
        if (fieldIndex < 0)
        {
            ErrorMessage = string.Format(Localizer2.GetLocalizedString("1108"), RawText, layerVector.Caption);
            return false;
        }
        TGIS_FieldInfo tgis_FieldInfo = layerVector.FieldInfo(fieldIndex);
        isNumeric = ((tgis_FieldInfo.FieldType == TGIS_FieldType.Float) || (tgis_FieldInfo.FieldType == TGIS_FieldType.Number));
        TextValue = ReadFieldText(shape);
        kind = ChoiceKind.Option0;
        if (isNumeric)
        {
            NumericValue = AppHelpers.ToDoubleOrZero(shape.GetField(RawText));
        }
        else if (TextValue != null)
        {
            TextValue = TextValue.ToLower();
        }
        return true;
    }

    /// <summary>
    /// Reads the field as a string and uses the field's currency formatting when the field is known
    /// and FormatCurrency succeeds.
    /// </summary>
    internal string ReadFieldText(TGIS_Shape shape)
    {
        string text = AppHelpers.GetShapeFieldString(shape, RawText);
        string displayText;
        if (field != null && field.FormatCurrency(text, out displayText))
        {
            text = displayText;
        }

        return text;
    }

    /// <summary>
    /// Option0 field terms return NumericValue. When CheckEnabled is set and the field is text, the
    /// text is converted with the current culture instead, and a failure throws. Option1 returns
    /// the time-series value at index. Literals return NumericValue.
    /// </summary>
    internal double GetValueAt(int index)
    {
        if (TermKind() == ChoiceKind.Option0)
        {
            double result;
            if (CheckEnabled && IsText())
            {
                try
                {
                    result = Convert.ToDouble(TextValue);
                }
                catch
                {
                    throw new Exception(string.Format(Localizer2.GetLocalizedString("1111"), RawText, string.Empty, TextValue));
                }
            }
            else
            {
                result = NumericValue;
            }
            return result;
        }
        if (TermKind() == ChoiceKind.Option1)
        {
            return TimeSeries.Value[index];
        }
        return NumericValue;
    }
}
