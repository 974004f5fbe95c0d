/*
 * Parses and evaluates text expressions built from string literals, numbers, field references and
 * the functions LEFT, RIGHT, SUBSTRING, REPLACE, LLOOKUP, CONDITION and IF, joined by '+' or '&'
 * as concatenation. Token readers turn characters into numbers: 1 '(', 2 ')', 3 '+', 4 '&', 6
 * string, 7 number, 8 field, 10 and above keywords. ParseOperand and ParseFunction build nodes
 * from those tokens; a function's leftover input text goes to a fresh FunctionParser. GetLabel
 * walks the node chain with a string stack, reading fields from CurrentShape. Errors go into
 * ErrorFlag and Errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PCSWMM.Enums;
using TatukGIS.NDK;

internal class FunctionParser : ExpressionParser
{
  /// <summary>
  /// A name's array position plus 10 is its token number, so LEFT is 10 and IF is 16; FunctionNode
  /// and GetLabel test these same numbers.
  /// </summary>
  private static readonly string[] FunctionNames = new string[]{"LEFT", "RIGHT", "SUBSTRING", "REPLACE", "LLOOKUP", "CONDITION", "IF"};

  private const int IfToken = 16;
  /// <summary>
  /// Slot 0 holds an empty base entry, leaving room for 1023 pushed values.
  /// </summary>
  private const int StackSize = 1024;
  internal FunctionParser()
  {
  }

  /// <summary>
  /// The arithmetic characters '-', '*', '/' and '^' get the text-type message; other characters
  /// use the base description.
  /// </summary>
  protected override string DescribeChar(char character)
  {
    if (character != '-' && character != '*' && character != '/' && character != '^')
    {
      return base.DescribeChar(character);
    }
    return "Mathematical operations not permitted for attributes assigned a Text data type.\r\n";
  }
  /// <summary>
  /// Walks the chain linked through fourthChild as a stack machine: values are pushed, and a '+' or
  /// '&amp;' node pops the top two and pushes their concatenation. Operands must therefore come
  /// before the operator that joins them. For example, "A", then a field holding "B", then '&amp;'
  /// leaves "AB". A function error stops the walk, sets ErrorFlag to 2, appends the message and
  /// returns empty.
  /// </summary>
  internal override string GetLabel()
  {
    string[] array = new string[StackSize];
    FieldBase node = Root();
    array[0] = string.Empty;
    int num = 0;
    for (; node != null; node = node.fourthChild)
    {
      switch (node.index)
      {
        case 3:
        case 4:
        {
          string right = array[num];
          num--;
          string left = array[num];
          array[num] = left + right;
          continue;
        }

        case 6:
          num++;
          array[num] = node.displayName;
          continue;

        case 7:
          num++;
          array[num] = string.Empty + node.numericValue;
          continue;

        case 8:
          num++;
          array[num] = node.sourceTable.ReadFieldText(CurrentShape);
          continue;

        case 10:
        case 11:
        case 12:
        case 13:
        case 14:
        case 15:
        case 16:
          break;

        default:
          continue;
      }

      num++;
      // Clearing first means only an error raised by this GetText call stops the walk.
      node.ClearError();
      array[num] = node.GetText();
      if (node.GetErrorMessage() != null)
      {
        break;
      }
    }
    string result;
    if (node == null)
    {
      result = array[num];
    }
    else
    {
      ErrorFlag = 2;
      Errors.Append(node.GetErrorMessage());
      result = string.Empty;
    }
    return result;
  }
  /// <summary>
  /// Always 0.0; this parser's result is read as text through GetLabel.
  /// </summary>
  internal override double GetValue(int index)
  {
    return 0.0;
  }
  /// <summary>
  /// After a function token (above 9), a 0 token at the end of the source ends the expression with
  /// null. After a 0 or 1 token, a leading '+' or '&amp;' is skipped, so "(&amp; x)" reads like
  /// "(x)".
  /// </summary>
  internal override FieldBase ReadNode(out int token)
  {
    token = NextToken();
    if (PreviousToken != 0 && PreviousToken != 1)
    {
      if (PreviousToken > 9 && token == 0 && Position >= SourceLength)
      {
        return null;
      }
    }
    else if (token == 3 || token == 4)
    {
      token = NextToken();
    }
    return ParseOperand(ref token);
  }
  /// <summary>
  /// '(' opens a nested expression, and tokens 6, 7 and 8 become string, number and field leaves.
  /// Keyword tokens must be followed by '(' and then go to ParseRule (CONDITION), ParseCondition
  /// (IF) or ParseFunction. Any other token below 6 sets ErrorFlag to 1. On success, the next token
  /// is read for the caller.
  /// </summary>
  private FieldBase ParseOperand(ref int token)
  {
    FieldBase result;
    if (token == 1)
    {
      OpenCount++;
      result = ParseExpression();
    }
    else
    {
      if (token < 6)
      {
        ErrorFlag = 1;
        return null;
      }
      int num = token;
      if (token == 6 || token == 7 || token == 8)
      {
        result = new FieldBase
        {
          index = num
        };
        if (result.index == 8)
        {
          result.sourceTable = Term;
        }
        else if (token == 7)
        {
          result.numericValue = NumberValue;
        }
        else if (token == 6)
        {
          result.displayName = StringValue;
        }
      }
      else
      {
        token = NextToken();
        if (token != 1)
        {
          ErrorFlag = 1;
          return null;
        }
        if (num == 15)
        {
          result = ParseRule(null, false);
          result.index = 15;
          PreviousToken = 15;
        }
        else if (num == IfToken)
        {
          result = ParseCondition(IfToken, null, true);
        }
        else
        {
          result = ParseFunction(num);
        }
      }
    }
    token = NextToken();
    return result;
  }
  /// <summary>
  /// Removes constant arguments from the end of the text ReadBracketed returns and parses the rest
  /// as the function's input. For "[Name], 1, 3", SUBSTRING stores [1, 3] and leaves "[Name]". num
  /// is the expected argument count, or -1 if the last argument could not be taken, so a mismatch
  /// reports invalid parameters.
  /// </summary>
  private FieldBase ParseFunction(int functionId)
  {
    FunctionNode node = new FunctionNode();
    node.index = functionId;
    string text = ReadBracketed();
    List<AttributeTerm> list = new List<AttributeTerm>();
    int num = -1;
    AttributeTerm item;
    string text2 = "Invalid function parameters: " + text;
    if (functionId == 10 || functionId == 11)
    {
      if (TryTakeLastArgument(ref text, true, out item))
      {
        list.Add(item);
        num = list.Count;
      }
    }
    else if (functionId == 12)
    {
      if (TryTakeLastArgument(ref text, true, out item))
      {
        list.Add(item);
        int num2 = text.LastIndexOf(',');
        if (num2 >= 0)
        {
          item = ParseTerm(text.Substring(num2 + 1), null);
          // The piece before the next comma becomes a start argument only if ParseTerm yields a
          // numeric Option2 term with CheckEnabled off; otherwise it stays part of the input
          // expression.
          if (item.TermKind() == ChoiceKind.Option2 && item.IsNumeric() && !item.CheckEnabled)
          {
            list.Insert(0, item);
            text = text.Substring(0, num2);
          }
        }
        num = list.Count;
      }
    }
    else if (functionId == 13)
    {
      if (TryTakeLastArgument(ref text, false, out item))
      {
        list.Add(item);
        if (TryTakeLastArgument(ref text, false, out item))
        {
          list.Insert(0, item);
          num = list.Count;
        }
      }
    }
    else if (functionId == 14)
    {
      // LLOOKUP keeps its whole argument text in the lookup node. Clearing text and setting the
      // expected count to 0 skips both the inner parse and the count error.
      LookupAggregateNode lookup = new LookupAggregateNode(text, this);
      lookup.index = functionId;
      string lookupError;
      if (!lookup.TryInitialize(out lookupError))
      {
        ErrorFlag = 1;
        Errors.AppendLine(lookupError);
      }
      node = lookup;
      text = null;
      num = 0;
    }
    if (list.Count != num)
    {
      ErrorFlag = 1;
      Errors.AppendLine(text2);
    }
    // The text functions need input text left over after their arguments are removed.
    if (string.IsNullOrEmpty(text) && functionId >= 10 && functionId <= 13)
    {
      ErrorFlag = 1;
      Errors.AppendLine(text2 + " (Empty string)");
    }
    if (!string.IsNullOrEmpty(text))
    {
      text = text.Trim();
      node.Parser = new FunctionParser();
      node.Parser.ParseText(text);
      if (node.Parser.HasError())
      {
        ErrorFlag = 1;
        Errors.AppendLine(node.Parser.ErrorMessage() + AppConstants.ColonSeparator() + text);
      }
    }
    for (num = 0; num < list.Count; num++)
    {
      node.AddArgument(list[num]);
    }
    PreviousToken = functionId;
    LastToken = 2;
    return node;
  }
  /// <summary>
  /// Cuts the piece after the last comma out of arguments and stores it as an int when numeric, or
  /// as a double-quoted string with its quotes stripped. Returns false if there is no comma, the
  /// piece is empty, it is not an integer, or it is not quoted.
  /// </summary>
  private bool TryTakeLastArgument(ref string arguments, bool numeric, out AttributeTerm term)
  {
    int num = 0;
    term = new AttributeTerm(null);
    int num2 = arguments.LastIndexOf(',');
    if (num2 >= 0)
    {
      string text = arguments.Substring(num2 + 1).Trim();
      if (string.IsNullOrEmpty(text))
      {
        return false;
      }
      if (numeric)
      {
        try
        {
          num = Convert.ToInt32(text);
        }
        catch
        {
          bool result = false;
          return result;
        }
      }
      else
      {
        if (text.Length == 0)
        {
          return false;
        }
        if (text[0] != '"' || text[text.Length - 1] != '"')
        {
          return false;
        }
        // A lone quote means the comma found sits inside a quoted comma. For [A], "," the piece is
        // widened to "," and the separator before it is searched for instead.
        if (text.Length == 1)
        {
          if (num2 <= 0 || arguments[num2 - 1] != text[0])
          {
            return false;
          }
          text = arguments.Substring(num2 - 1);
          arguments = arguments.Substring(0, num2 - 1);
          num2 = arguments.LastIndexOf(',');
          if (num2 < 0)
          {
            return false;
          }
        }
        text = text.Substring(1, text.Length - 2);
      }
      arguments = arguments.Substring(0, num2);
      term.RawText = text;
      term.SetIsText(!numeric);
      if (numeric)
      {
        term.NumericValue = (double)num;
      }
      return true;
    }
    return false;
  }
  /// <summary>
  /// Collects characters up to the next quote or the end of the source, leaving Position on the
  /// closing quote. There is no escape for an embedded quote. Without an opening quote it returns
  /// empty and does not move.
  /// </summary>
  internal override string ReadString()
  {
    if (Position < SourceLength && Source[Position] == '"')
    {
      Position++;
      string text = "";
      while (Position < SourceLength)
      {
        if (Position >= SourceLength || Source[Position] == '"')
        {
          break;
        }
        text += Source[Position].ToString();
        Position++;
      }
      return text;
    }
    return string.Empty;
  }
  /// <summary>
  /// Only a name that IsBracketed accepts becomes a field term, with its outer two characters
  /// removed, and returns 1. Anything else returns -1 and records errors, starting with the
  /// text-type message if AttributeNode knows the name as a function.
  /// </summary>
  internal override int FindTermId(string name)
  {
    int result = -1;
    Term = null;
    if (name != null)
    {
      string text = name.Trim();
      if (ExpressionParser.IsBracketed(text))
      {
        text = text.Substring(1, text.Length - 2);
        Term = new AttributeTerm(null);
        Term.CheckEnabled = true;
        Term.RawText = text;
        result = 1;
      }
    }
    if (result < 0)
    {
      ErrorFlag = 1;
      if (AttributeNode.IsKnownFunction(name))
      {
        Errors.AppendLine("Mathematical operations not permitted for attributes assigned a Text data type.");
      }
      Errors.AppendLine(Localizer2.GetLocalizedString("4462") + AppConstants.ColonSeparator() + name);
      if (Term != null && Term.ErrorMessage != null)
      {
        Errors.AppendLine(Term.ErrorMessage);
      }
    }
    return result;
  }
  internal static bool IsKnownFunction(string name)
  {
    if (name != null)
    {
      string text = name.ToUpper().Trim();
      for (int i = 0; i < FunctionNames.Length; i++)
      {
        if (FunctionNames[i] == text)
        {
          return true;
        }
      }
    }
    return false;
  }
  /// <summary>
  /// "substring" gives 12; a non-keyword gives 0. Unlike IsKnownFunction, this does not trim.
  /// </summary>
  internal override int MatchKeyword(string word)
  {
    string text = word.ToUpper();
    int i;
    for (i = 0; i < FunctionNames.Length; i++)
    {
      if (FunctionNames[i] == text)
      {
        i += 10;
        return i;
      }
    }
    return 0;
  }
  /// <summary>
  /// Classifies the current character without advancing Position; any character other than '&amp;',
  /// '(', ')' or '+' gives 0.
  /// </summary>
  internal override int ReadOperatorToken()
  {
    int result;
    switch (Source[Position])
    {
      case '&':
        result = 4;
        break;
      case '(':
        result = 1;
        break;
      case ')':
        result = 2;
        break;
      case '+':
        result = 3;
        break;
      default:
        result = 0;
        break;
    }
    return result;
  }
}
