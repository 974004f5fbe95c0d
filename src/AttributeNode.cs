/*
 * Parses numeric attribute expressions into trees of FieldBase nodes and evaluates them per item.
 * ReadOperatorToken and MatchKeyword turn characters and words into integer token codes. ReadNode
 * and ParseFactor handle signs, products, powers and function calls on top of the base parser's
 * expression handling, and FindTermId binds bracketed references to AttributeTerm objects. Special
 * functions such as LLOOKUP, ROUND, MAX/MIN and OBJFN become their own node classes that compute
 * their own values. GetValue, ValidateReferences and LoadTimeSeries all walk the node chain that
 * starts at Root() and continues through fourthChild, so the text must be parsed first; problems
 * go to Errors, with ErrorFlag 1 for parse and validation errors and 2 for evaluation errors.
 */
using System;
using System.Linq;
using PCSWMM.Enums;
using PCSWMM;

class AttributeNode : ExpressionParser
{
    /// <summary>
    /// Token and node code for '^', shared by ReadOperatorToken, the power loop in ParseFactor and
    /// case 10 in GetValue; the other operator codes are 1 '(', 2 ')', 3 '+', 4 '-', 5 '*', 6 '/',
    /// 7 number, 8 term and 9 unary minus.
    /// </summary>
    private const int PowerToken = 10;
    /// <summary>
    /// Codes 30 to 40 are the special functions; each equals its FunctionNames index plus 11, and
    /// GetValue asks these nodes for their own value instead of computing it on the stack.
    /// </summary>
    private const int IfCode = 30;
    internal const int AttributeReferenceId = 31;
    private const int LookupCode = 32;
    private const int RoundCode = 33;
    private const int CountCode = 34;
    private const int MaxCode = 35;
    private const int MinCode = 36;
    private const int ObjectiveFunctionCode = 37;
    private const int WeightCode = 38;
    private const int VertexCountCode = 39;
    private const int TimeSeriesValueCode = 40;
    /// <summary>
    /// Number of slots in the value stack that GetValue allocates on every call.
    /// </summary>
    private const int StackSize = 1024;
    internal const string IfKeyword = "if";
    internal const string ConditionKeyword = "Condition";

    /// <summary>
    /// Order matters: MatchKeyword maps index i to code i + 11, so COS is 11, STEP is 29 and
    /// TSVALUE is 40, and the error messages of the ParseXxx methods pick names by index 26 to 29.
    /// Entries are upper case because lookups upper-case the input first.
    /// </summary>
    private static readonly string[] FunctionNames = new string[] { "COS", "SIN", "TAN", "COT", "ABS", "SIGN", "SQRT", "LN", "EXP", "ASIN", "ACOS", "ATAN", "ACOT", "SINH", "COSH", "TANH", "COTH", "LOG10", "STEP", "IF", "CONDITION", "LLOOKUP", "ROUND", "COUNT", "MAX", "MIN", "OBJFN", "WEIGHT", "NumVertices".ToUpper(), "TSValue".ToUpper() };

    /// <summary>
    /// Passed on to nested MAX/MIN parsers, IF and CONDITION parsing, ROUND nodes and AttributeTerm
    /// objects, and used to find time series functions in LoadTimeSeries.
    /// </summary>
    private FileType fileType;

    internal AttributeNode(FileType fileType)
    {
        this.fileType = fileType;
    }

    /// <summary>
    /// Attribute expressions carry no label, so this returns an empty string.
    /// </summary>
    internal override string GetLabel()
    {
        return string.Empty;
    }

    /// <summary>
    /// Evaluates the expression for one item by running the node chain as postfix code: operands
    /// push onto arr_value, operators pop their operands and push the result. For 2*(3+4) the chain
    /// runs push 2, push 3, push 4, add (7), multiply (14), and the top slot 14 is returned.
    /// </summary>
    internal override double GetValue(int itemIndex)
    {
        double[] arr_value = new double[StackSize];
        int index = 0;
        double arr, arr2;
        FieldBase token = this.Root();
        // The first push goes to slot 1, so slot 0 is a zero sentinel and an empty chain returns
        // 0.
        arr_value[0] = 0;
        for (; token != null; token = token.fourthChild)
        {
            switch (token.index)
            {
                // Codes 3 to 6 pop the right operand, combine it with the left operand below it
                // and leave one value in its place.
                case 3:
                    arr = arr_value[index];
                    index--;
                    arr2 = arr_value[index];
                    arr_value[index] = arr2 + arr;
                    continue;
                case 4:
                    arr = arr_value[index];
                    index--;
                    arr2 = arr_value[index];
                    arr_value[index] = arr2 - arr;
                    continue;
                case 5:
                    arr = arr_value[index];
                    index--;
                    arr2 = arr_value[index];
                    arr_value[index] = arr2 * arr;
                    continue;
                case 6:
                    arr = arr_value[index];
                    index--;
                    arr2 = arr_value[index];
                    // Only division by exactly zero throws; the other math cases follow Math
                    // semantics, so SQRT of a negative gives NaN and LN of zero gives negative
                    // infinity.
                    if (arr == 0)
                        throw new Exception("Divided by zero.");
                    arr_value[index] = arr2 / arr;
                    continue;
                case 7:
                    index++;
                    arr_value[index] = token.numericValue;
                    continue;
                // A term leaf reads its value for the current item from the AttributeTerm bound
                // during parsing.
                case 8:
                    arr = token.sourceTable.GetValueAt(itemIndex);
                    index++;
                    arr_value[index] = arr;
                    continue;
                // Unary minus from ReadNode negates the top value in place without changing the
                // stack depth.
                case 9:
                    arr_value[index] = -arr_value[index];
                    continue;
                // The base sits below the exponent, so 2^3 pushes 2 then 3 and leaves 8 in the
                // lower slot.
                case 10:
                    arr = arr_value[index];
                    arr2 = arr_value[index - 1];
                    arr_value[index - 1] = Math.Pow(arr2, arr);
                    index--;
                    continue;
                // Codes 11 to 29 are the one-argument functions; each replaces the top value with
                // its result.
                case 11:
                    arr = arr_value[index];
                    arr2 = Math.Cos(arr);
                    arr_value[index] = arr2;
                    continue;
                case 12:
                    arr = arr_value[index];
                    arr2 = Math.Sin(arr);
                    arr_value[index] = arr2;
                    continue;
                case 13:
                    arr = arr_value[index];
                    arr2 = Math.Tan(arr);
                    arr_value[index] = arr2;
                    continue;
                case 14:
                    arr = arr_value[index];
                    arr2 = 1.0 / Math.Tan(arr);
                    arr_value[index] = arr2;
                    continue;
                case 15:
                    arr = arr_value[index];
                    arr2 = Math.Abs(arr);
                    arr_value[index] = arr2;
                    continue;
                // SIGN gives -1, 0 or 1, with zero mapping to 0.
                case 16:
                    arr = arr_value[index];
                    double sign;
                    if (arr < 0)
                    {
                        sign = -1.0;
                    }
                    else if (arr > 0)
                    {
                        sign = 1.0;
                    }
                    else
                    {
                        sign = 0.0;
                    }
                    arr_value[index] = sign;
                    continue;
                case 17:
                    arr = arr_value[index];
                    arr2 = Math.Sqrt(arr);
                    arr_value[index] = arr2;
                    continue;
                case 18:
                    arr = arr_value[index];
                    arr2 = Math.Log(arr);
                    arr_value[index] = arr2;
                    continue;
                case 19:
                    arr = arr_value[index];
                    arr2 = Math.Exp(arr);
                    arr_value[index] = arr2;
                    continue;
                case 20:
                    arr = arr_value[index];
                    arr2 = Math.Asin(arr);
                    arr_value[index] = arr2;
                    continue;
                case 21:
                    arr = arr_value[index];
                    arr2 = Math.Acos(arr);
                    arr_value[index] = arr2;
                    continue;
                case 22:
                    arr = arr_value[index];
                    arr2 = Math.Atan(arr);
                    arr_value[index] = arr2;
                    continue;
                // ACOT as pi/2 minus atan, so ACOT(0) is about 1.5708 and results lie between 0
                // and pi.
                case 23:
                    arr = arr_value[index];
                    arr2 = 1.5707963267948966 - Math.Atan(arr);
                    arr_value[index] = arr2;
                    continue;
                // SINH, COSH, TANH and COTH are built from Math.Exp; COTH(0) becomes 2/0 in
                // floating point and yields infinity rather than throwing.
                case 24:
                    arr = arr_value[index];
                    arr2 = (Math.Exp(arr) - Math.Exp(-arr)) / 2.0;
                    arr_value[index] = arr2;
                    continue;
                case 25:
                    arr = arr_value[index];
                    arr2 = (Math.Exp(arr) + Math.Exp(-arr)) / 2.0;
                    arr_value[index] = arr2;
                    continue;
                case 26:
                    arr = arr_value[index];
                    arr2 = (Math.Exp(arr) - Math.Exp(-arr)) / (Math.Exp(arr) + Math.Exp(-arr));
                    arr_value[index] = arr2;
                    continue;
                case 27:
                    arr = arr_value[index];
                    arr2 = (Math.Exp(arr) + Math.Exp(-arr)) / (Math.Exp(arr) - Math.Exp(-arr));
                    arr_value[index] = arr2;
                    continue;
                case 28:
                    arr = arr_value[index];
                    arr2 = Math.Log10(arr);
                    arr_value[index] = arr2;
                    continue;
                // STEP gives 0 for zero or negative input and 1 otherwise, so STEP(0) is 0.
                case 29:
                    arr = arr_value[index];
                    double step = (arr <= 0.0) ? 0.0 : 1.0;
                    arr_value[index] = step;
                    continue;
                // Special-function nodes leave the switch and push the value they compute for the
                // item.
                case 30:
                case 31:
                case 32:
                case 33:
                case 34:
                case 35:
                case 36:
                case 37:
                case 38:
                case 39:
                case 40:
                    break;
                // Any other code is skipped without touching the stack.
                default:
                    continue;
            }
            index++;
            // The node's error is cleared before asking for the value, so only a message raised
            // for this item counts; on failure ErrorFlag 2 is set and the method returns 0.
            token.ClearError();
            arr_value[index] = token.GetValueAt(itemIndex);
            if (token.GetErrorMessage() != null)
            {
                this.ErrorFlag = 2;
                this.Errors.Append(token.GetErrorMessage());
                return 0.0;
            }
        }
        arr = arr_value[index];
        return arr;
    }

    /// <summary>
    /// Case-insensitive lookup of a word in FunctionNames that returns its code, index plus 11, or
    /// 0 when the word is not a function; "sqrt" is index 6 and gives 17, the Math.Sqrt case in
    /// GetValue.
    /// </summary>
    internal override int MatchKeyword(string name)
    {
        string upperName = name.ToUpper();
        for (int i = 0; i < AttributeNode.FunctionNames.Length; i++)
        {
            if (AttributeNode.FunctionNames[i] == upperName)
            {
                return i + 11;
            }
        }
        return 0;
    }

    /// <summary>
    /// Maps the character at Position to an operator token code, returning 0 for any character that
    /// is not an operator.
    /// </summary>
    internal override int ReadOperatorToken()
    {
        int result;
        switch (this.Source[this.Position])
        {
            case '(':
                result = 1;
                break;
            case ')':
                result = 2;
                break;
            case '*':
                result = 5;
                break;
            case '+':
                result = 3;
                break;
            case '-':
                result = 4;
                // A minus right before a digit at the start or right after '(' is read as part of
                // a number literal, so "(-3" gives token 7 with value -3 instead of the minus
                // operator.
                if (this.Position < this.SourceLength - 1 && char.IsDigit(this.Source[this.Position + 1]) && (this.LastToken == 0 || this.LastToken == 1))
                {
                    this.Position++;
                    this.NumberValue = -this.ReadNumber();
                    result = 7;
                }
                break;
            case '/':
                result = 6;
                break;
            case '^':
                result = PowerToken;
                break;
            default:
                result = 0;
                break;
        }
        return result;
    }

    /// <summary>
    /// Stores the trimmed name on Term and searches nodes, then links, then subcatchments; the
    /// first match sets ObjectIndex from its type, 0 for a subcatchment. With no match, or no
    /// project, ObjectIndex stays -1, which FindTermId reports as an error.
    /// </summary>
    private void ResolveObjectIndex(string objectName)
    {
        FormMain formMain = AppContext.MainForm;
        objectName = objectName?.Trim();
        this.Term.ObjectName = objectName;
        this.Term.ObjectIndex = -1;
        TBaseNode tBaseNode = formMain.GetActiveProject()?.FindNodeInAnyList(objectName);
        if (tBaseNode != null)
        {
            this.Term.ObjectIndex = tBaseNode.GetShapeLayerType();
            return;
        }
        TLink tLink = formMain.GetActiveProject()?.FindLinkInAnyList(objectName);
        if (tLink != null)
        {
            this.Term.ObjectIndex = tLink.GetTypeIndex();
            return;
        }
        if (formMain.GetProject()?.LookupSubcatch(objectName) != null)
        {
            this.Term.ObjectIndex = 0;
            return;
        }
    }

    /// <summary>
    /// Parses one factor and any ^ chain after it, starting from the given token; on return token
    /// holds the first token after the factor, which ReadNode tests for * and /. Errors set
    /// ErrorFlag 1 and mostly return null.
    /// </summary>
    private FieldBase ParseFactor(ref int token)
    {
        FieldBase result;
        if (token == 1)
        {
            this.OpenCount++;
            result = this.ParseExpression();
        }
        else
        {
            // Operators, ')' and unknown tokens cannot start a factor; codes 7 and 8 are leaves,
            // and any other code reaching the later branch is treated as a function keyword.
            if (token < 7 || token == 9)
            {
                this.ErrorFlag = 1;
                return null;
            }
            int functionCode = token;
            // A number leaf keeps the value the tokenizer just read; a term leaf keeps the
            // AttributeTerm that FindTermId left in Term.
            if (token == 7 || token == 8)
            {
                result = new FieldBase();
                result.index = functionCode;
                if (result.index == 8)
                {
                    result.sourceTable = this.Term;
                }
                else if (result.index == 7)
                {
                    result.numericValue = this.NumberValue;
                }
            }
            else
            {
                // Every function keyword must be followed directly by '('.
                token = this.NextToken();
                if (token != 1)
                {
                    this.ErrorFlag = 1;
                    return null;
                }
                if (functionCode == IfCode)
                {
                    // IF is parsed as a condition and CONDITION as a rule, both by base-class
                    // parsers given this file type.
                    result = this.ParseCondition(IfCode, this.fileType, false);
                }
                else if (functionCode == AttributeReferenceId)
                {
                    result = this.ParseRule(this.fileType, true);
                }
                else if (functionCode == LookupCode)
                {
                    // LLOOKUP takes the raw text inside its brackets rather than a parsed
                    // expression; PreviousToken and LastToken are then set as if ')' had just been
                    // read, so tokenizing continues as after a closed group.
                    string lookupArgument = this.ReadBracketed();
                    LookupAggregateNode lookupNode = new LookupAggregateNode(lookupArgument, this);
                    lookupNode.index = functionCode;
                    string lookupError;
                    if (!lookupNode.TryInitialize(out lookupError))
                    {
                        this.ErrorFlag = 1;
                        this.Errors.AppendLine(lookupError);
                    }
                    result = lookupNode;
                    this.PreviousToken = functionCode;
                    this.LastToken = 2;
                }
                else if (functionCode == RoundCode)
                {
                    string roundArgument = this.ReadBracketed();
                    RoundingCondition roundingNode = new RoundingCondition();
                    roundingNode.Configure(roundArgument, this.fileType, out string roundError);
                    if (roundError != null)
                    {
                        this.ErrorFlag = 1;
                        this.Errors.AppendLine(roundError);
                    }
                    roundingNode.index = functionCode;
                    result = roundingNode;
                    this.PreviousToken = functionCode;
                    this.LastToken = 2;
                }
                else if (functionCode == CountCode)
                {
                    // COUNT takes no argument: the token after '(' must be ')' at once, otherwise
                    // an error is recorded but the node is still returned.
                    ConstantCondition countNode = new ConstantCondition();
                    this.PreviousToken = token;
                    token = this.NextToken();
                    if (token != 2 || this.PreviousToken != 1)
                    {
                        this.ErrorFlag = 1;
                        this.Errors.AppendLine("() is reqired after Count.");
                    }
                    countNode.index = functionCode;
                    result = countNode;
                    this.LastToken = 2;
                }
                else if (functionCode == MaxCode || functionCode == MinCode)
                {
                    result = this.ParseMinMax(functionCode);
                }
                else if (functionCode == ObjectiveFunctionCode)
                {
                    result = this.ParseObjectiveFunction();
                }
                else if (functionCode == WeightCode)
                {
                    result = this.ParseWeight();
                }
                else if (functionCode == VertexCountCode)
                {
                    result = this.ParseVertexCount();
                }
                else if (functionCode == TimeSeriesValueCode)
                {
                    result = this.ParseTimeSeriesValue();
                }
                else
                {
                    // Ordinary one-argument functions parse their argument as a full expression up
                    // to the matching ')' and store it as firstChild.
                    this.OpenCount++;
                    result = new FieldBase();
                    result.firstChild = this.ParseExpression();
                    result.index = functionCode;
                    if (result.index == 8)
                    {
                        result.sourceTable = this.Term;
                    }
                }
            }
        }
        token = this.NextToken();
        // Powers bind tighter than * and / and chain to the left: 2^3^2 builds (2^3)^2 and
        // evaluates to 64, not 512.
        while (token == PowerToken)
        {
            token = this.NextToken();
            FieldBase exponent;
            if (token == 1)
            {
                this.OpenCount++;
                exponent = this.ParseExpression();
            }
            else
            {
                // Without parentheses an exponent can only be a number or a term; a function call
                // as exponent has to be wrapped in parentheses.
                if (token != 7 && token != 8)
                {
                    this.ErrorFlag = 1;
                    return null;
                }
                exponent = new FieldBase();
                exponent.index = token;
                exponent.numericValue = this.NumberValue;
                if (exponent.index == 8)
                {
                    exponent.sourceTable = this.Term;
                }
            }
            result = new FieldBase
            {
                firstChild = result,
                secondChild = exponent,
                index = PowerToken
            };
            token = this.NextToken();
        }
        return result;
    }

    /// <summary>
    /// Builds an OBJFN node from the raw bracket text; the node checks its argument when
    /// constructed, and any message is reported as OBJFN(argument): message while the node is still
    /// returned.
    /// </summary>
    private FieldBase ParseObjectiveFunction()
    {
        string argument = this.ReadBracketed();
        TimeSeriesStatistic statistic = new TimeSeriesStatistic(argument);
        statistic.index = ObjectiveFunctionCode;
        if (statistic.GetErrorMessage() != null)
        {
            this.ErrorFlag = 1;
            this.Errors.AppendLine(string.Format("{0}({1}): {2}", AttributeNode.FunctionNames[26], argument, statistic.GetErrorMessage()));
        }
        return statistic;
    }

    /// <summary>
    /// Same pattern as OBJFN for WEIGHT: raw bracket text in, node checks itself, error reported
    /// with the name and argument.
    /// </summary>
    private FieldBase ParseWeight()
    {
        string argument = this.ReadBracketed();
        WeightFunction weight = new WeightFunction(argument);
        weight.index = WeightCode;
        if (weight.GetErrorMessage() != null)
        {
            this.ErrorFlag = 1;
            this.Errors.AppendLine(string.Format("{0}({1}): {2}", AttributeNode.FunctionNames[27], argument, weight.GetErrorMessage()));
        }
        return weight;
    }

    /// <summary>
    /// Same pattern for TSVALUE, reported under the name at index 29.
    /// </summary>
    private FieldBase ParseTimeSeriesValue()
    {
        string argument = this.ReadBracketed();
        TimeSeriesValueFunction timeSeriesValue = new TimeSeriesValueFunction(argument);
        timeSeriesValue.index = TimeSeriesValueCode;
        if (timeSeriesValue.GetErrorMessage() != null)
        {
            this.ErrorFlag = 1;
            this.Errors.AppendLine(string.Format("{0}({1}): {2}", AttributeNode.FunctionNames[29], argument, timeSeriesValue.GetErrorMessage()));
        }
        return timeSeriesValue;
    }

    /// <summary>
    /// NUMVERTICES takes no argument; any non-blank text inside its brackets is reported as an
    /// error, though the node is still returned.
    /// </summary>
    private FieldBase ParseVertexCount()
    {
        VertexCountField vertexCount = new VertexCountField();
        string argument = this.ReadBracketed()?.Trim();
        if (!string.IsNullOrEmpty(argument))
        {
            this.ErrorFlag = 1;
            this.Errors.AppendLine(string.Format("{0}({1}): {2}", AttributeNode.FunctionNames[28], argument, Localizer2.GetLocalizedString("9243")));
        }
        vertexCount.index = VertexCountCode;
        return vertexCount;
    }

    /// <summary>
    /// Splits the bracket text of MAX or MIN into comma-separated arguments by parsing each one
    /// with a nested AttributeNode and checking where that parse stopped. For "1, 2+3" the first
    /// parse stops at the comma at position 1 and "1" becomes an item, then "2+3" is parsed to its
    /// end, giving two items.
    /// </summary>
    private FieldBase ParseMinMax(int functionCode)
    {
        MinMaxNode minMax = new MinMaxNode();
        minMax.index = functionCode;
        if (functionCode == MaxCode)
        {
            minMax.IsMaximum = true;
        }
        else
        {
            minMax.IsMaximum = false;
        }
        string arguments = this.ReadBracketed();
        // Header line for any error: the fixed status text, the separator and the whole argument
        // list.
        string text2 = AppConstants.StatusRunningText + AppConstants.ColonSeparator() + arguments;
        string remaining = arguments.Trim();
        while (true)
        {
            AttributeNode item = new AttributeNode(this.fileType);
            item.ParseText(remaining);
            int position = item.Position;
            // A nested parse that fails exactly at a comma has only reached the end of its
            // argument; any other failure adds the header and then the nested message indented
            // under it.
            if (item.HasError() && (position < 0 || position >= remaining.Length || remaining[position] != ','))
            {
                this.ErrorFlag = 1;
                this.Errors.AppendLine(text2);
                text2 = item.ErrorMessage();
                if (!string.IsNullOrEmpty(text2))
                {
                    this.Errors.AppendLine("\t" + text2);
                }
                return minMax;
            }
            // Stopping at anything other than a comma or the end of the text means the nested
            // parser left text it could not use.
            if (position < 0 || (position < remaining.Length && remaining[position] != ','))
            {
                this.ErrorFlag = 1;
                this.Errors.AppendLine(text2);
                return minMax;
            }
            minMax.Items.Add(item);
            // Reaching the end finishes the list; the tokenizer state is then set as if ')' had
            // been read, as for LLOOKUP.
            if (position >= remaining.Length)
            {
                this.PreviousToken = minMax.index;
                this.LastToken = 2;
                return minMax;
            }
            remaining = remaining.Substring(position + 1).Trim();
        }
    }

    /// <summary>
    /// Parses a product: an optional leading sign, then factors joined by * and / and grouped to
    /// the left, so 8/4/2 is (8/4)/2 = 1. A sign is taken only at the start or right after '('; '+'
    /// is dropped and '-' wraps the whole product, so -2*3 becomes -(2*3).
    /// </summary>
    internal override FieldBase ReadNode(out int token)
    {
        int negate = 0;
        token = this.NextToken();
        if ((this.PreviousToken == 0 || this.PreviousToken == 1) && (token == 4 || token == 3))
        {
            negate = ((token == 4) ? 1 : 0);
            token = this.NextToken();
        }
        FieldBase left = this.ParseFactor(ref token);
        while (token == 5 || token == 6)
        {
            int operatorToken = token;
            token = this.NextToken();
            FieldBase right = this.ParseFactor(ref token);
            FieldBase combined = new FieldBase();
            // An error raised while parsing the right-hand factor abandons the whole product with
            // null.
            if (this.ErrorFlag != 0)
            {
                return null;
            }
            combined.firstChild = left;
            combined.secondChild = right;
            combined.index = operatorToken;
            if (combined.index == 8)
            {
                combined.sourceTable = this.Term;
            }
            left = combined;
        }
        if (negate != 0)
        {
            FieldBase negation = new FieldBase();
            if (this.ErrorFlag != 0)
            {
                return null;
            }
            negation.firstChild = left;
            negation.secondChild = null;
            negation.index = 9;
            left = negation;
        }
        return left;
    }

    /// <summary>
    /// Turns bracketed text into an AttributeTerm held in Term and returns 1, or returns -1 after
    /// recording errors. Text of the form [X:Y] names an object X and its attribute Y, which must
    /// resolve to a known object and bind; other bracketed text is stored whole as RawText with
    /// CheckEnabled set and is accepted without further checks here.
    /// </summary>
    internal override int FindTermId(string termText)
    {
        int result = -1;
        this.Term = null;
        if (termText != null)
        {
            string term = termText.Trim();
            if (ExpressionParser.IsBracketed(term))
            {
                // Drops the first and last characters, the enclosing brackets.
                term = term.Substring(1, term.Length - 2);
                int colonIndex = term.IndexOf(':');
                this.Term = new AttributeTerm(this.fileType);
                // A colon at index 0 is not taken as a separator, so such text counts as a plain
                // attribute name.
                if (colonIndex > 0)
                {
                    this.Term.CheckEnabled = false;
                    string objectName = term.Substring(0, colonIndex);
                    this.Term.RawText = term.Substring(colonIndex + 1);
                    this.ResolveObjectIndex(objectName);
                    if (this.Term.ObjectIndex < 0)
                    {
                        this.ErrorFlag = 1;
                        this.Errors.AppendLine(string.Format(Localizer2.GetLocalizedString("2649"), string.Empty, objectName));
                        // Returning here skips the generic messages below, so an unknown object
                        // gets only this message.
                        return result;
                    }
                    if (this.Term.BindValue())
                    {
                        result = 1;
                    }
                }
                else
                {
                    this.Term.CheckEnabled = true;
                    this.Term.RawText = term;
                    result = 1;
                }
            }
        }
        if (result < 0)
        {
            this.ErrorFlag = 1;
            // Adds an extra line when FunctionParser recognizes the text as one of its functions.
            if (FunctionParser.IsKnownFunction(termText))
            {
                this.Errors.AppendLine("Text operations not permitted for attributes assigned a Number data type.");
            }
            this.Errors.AppendLine(Localizer2.GetLocalizedString("4462") + AppConstants.ColonSeparator() + termText);
            if (this.Term != null && this.Term.ErrorMessage != null)
            {
                this.Errors.AppendLine(this.Term.ErrorMessage);
            }
        }
        return result;
    }

    /// <summary>
    /// Like MatchKeyword, but it trims the name, treats null as unknown and returns only whether
    /// the name is in FunctionNames.
    /// </summary>
    internal static bool IsKnownFunction(string name)
    {
        if (name == null)
        {
            return false;
        }
        name = name.ToUpper().Trim();
        for (int i = 0; i < AttributeNode.FunctionNames.Length; i++)
        {
            if (AttributeNode.FunctionNames[i] == name)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Resets the errors, then walks the node chain and checks each node against the category and
    /// entity type. Non-term nodes that fail are recorded and the walk goes on, collecting every
    /// message; a term with no AttributeTerm, or whose object cannot be resolved, stops the walk at
    /// once.
    /// </summary>
    internal void ValidateReferences(string category, EntityType entityType)
    {
        this.Errors.Length = 0;
        this.ErrorFlag = 0;
        FieldBase node = this.Root();
        while (node != null)
        {
            if (node.index != 8)
            {
                string error;
                bool initialized = node.TryInitialize(category, entityType, out error);
                if (!initialized)
                {
                    this.ErrorFlag = 1;
                    if (!string.IsNullOrEmpty(error))
                    {
                        this.Errors.AppendLine("\t" + error);
                    }
                }
            }
            else
            {
                if (node.sourceTable == null)
                {
                    this.ErrorFlag = 1;
                    this.Errors.AppendLine(Localizer2.GetLocalizedString("3786"));
                    return;
                }
                if (!node.sourceTable.ResolveObject(category, entityType))
                {
                    this.ErrorFlag = 1;
                    this.Errors.AppendLine(node.sourceTable.ErrorMessage);
                    return;
                }
            }
            node = node.fourthChild;
        }
    }

    /// <summary>
    /// For every term whose text starts with TS_ in any case, looks up the function named by the
    /// rest of the text in fileType, so TS_abc looks up abc, and loads it if it is not loaded yet;
    /// names not found are skipped without an error.
    /// </summary>
    internal void LoadTimeSeries(string category)
    {
        FieldBase node = this.Root();
        while (node != null)
        {
            if (node.index == 8 && node.sourceTable != null)
            {
                string rawText = node.sourceTable.RawText;
                if (rawText.StartsWith("TS_", StringComparison.InvariantCultureIgnoreCase))
                {
                    string functionName = rawText.Substring(3);
                    FunctionType functionType = null;
                    if (this.fileType.TryFindFunction(category, functionName, out functionType) && !functionType.Loaded)
                    {
                        functionType.Load(functionType.Index);
                    }
                }
            }
            node = node.fourthChild;
        }
    }
}
