/*
 * Applies a text function, selected by index 10 to 13 (LEFT, RIGHT, SUBSTRING, REPLACE), to the
 * string produced by Parser.GetLabel, using the constant arguments added in order through
 * AddArgument.
 */
using System;
using System.Collections.Generic;

internal class FunctionNode : ParsedCondition
{
  protected List<AttributeTerm> Arguments;
  internal FunctionNode()
  {
    Arguments = new List<AttributeTerm>();
  }
  internal void AddArgument(AttributeTerm argument)
  {
    Arguments.Add(argument);
  }
  /// <summary>
  /// Empty input returns empty. For indexes 10 to 12, an unexpected argument count also returns
  /// empty rather than an error.
  /// </summary>
  internal override string GetText()
  {
    int num;
    string text = string.Empty;
    string text2 = Parser.GetLabel();
    if (string.IsNullOrEmpty(text2))
    {
      return text;
    }
    // For "ABCDE", n=3 gives "ABC", n of 5 or more gives the whole string, and n of 0 or less
    // gives empty.
    if (index == 10)
    {
      if (Arguments.Count == 1)
      {
        num = (int)Arguments[0].NumericValue;
        if (num >= text2.Length)
        {
          text = text2;
        }
        else if (num > 0)
        {
          text = text2.Substring(0, num);
        }
      }
    }
    else if (index == 11)
    {
      if (Arguments.Count == 1)
      {
        num = (int)Arguments[0].NumericValue;
        if (num > 0)
        {
          // For "ABCDE", n=2 gives start 3 and so "DE"; n at or above the length returns the whole
          // string.
          int num2 = text2.Length - num;
          if (num2 <= 0)
          {
            text = text2;
          }
          else
          {
            text = text2.Substring(num2);
          }
        }
      }
    }
    else if (index == 12)
    {
      if (Arguments.Count == 1)
      {
        num = (int)Arguments[0].NumericValue;
        // A single argument is a start offset: on "ABCDE", 2 gives "CDE", 0 or less gives the
        // whole string, and 5 or more gives empty.
        if (num <= 0)
        {
          text = text2;
        }
        else if (num < text2.Length)
        {
          text = text2.Substring(num);
        }
      }
      else if (Arguments.Count == 2)
      {
        num = (int)Arguments[0].NumericValue;
        if (num < 0)
        {
          num = 0;
        }
        int num3 = (int)Arguments[1].NumericValue;
        // A negative length counts back from the end and ignores the start: -2 keeps "ABC", and -5
        // or lower gives empty.
        if (num3 < 0)
        {
          num3 = text2.Length + num3;
          if (num3 > 0)
          {
            text = text2.Substring(0, num3);
          }
        }
        else if (num < text2.Length && num3 > 0)
        {
          // Start 1 with length 3 gives "BCD"; a length running past the end, such as 10, gives
          // "BCDE".
          if (num + num3 <= text2.Length)
          {
            text = text2.Substring(num, num3);
          }
          else
          {
            text = text2.Substring(num);
          }
        }
      }
    }
    else if (index == 13)
    {
      string oldText = Arguments[0].RawText;
      string newText = Arguments[1].RawText;
      // string.Replace throws on a null or empty search string, so in that case the input is
      // returned unchanged.
      text = string.IsNullOrEmpty(oldText) ? text2 : text2.Replace(oldText, newText);
    }
    return text;
  }
}
