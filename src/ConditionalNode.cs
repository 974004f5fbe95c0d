/*
 * Evaluates a two-way choice: two attribute operands are compared with Operator, and the result
 * selects the WhenTrue or WhenFalse sub-expression, whose label or value becomes this node's own.
 * TryInitialize checks the operands and branches against a named object and entity type. ReadShape
 * resolves the operands from a shape and evaluates both branches on it. GetText and GetValueAt
 * only compare operand values the AttributeTerm objects already hold, so they depend on an earlier
 * successful ReadShape or TryInitialize.
 */
using TatukGIS.NDK;
using PCSWMM.Enums;

/// <summary>
/// The switches below map Operator as follows: Option0 equal, Option1 not equal, Option2 greater,
/// Option3 greater or equal, Option4 less, Option5 less or equal, and Option6 a match through
/// Clause.IsLikeMatch.
/// </summary>
internal class ConditionalNode : FieldBase
{
  internal AttributeTerm LeftOperand;
  internal AttributeTerm RightOperand;
  internal StatusKind Operator;
  /// <summary>
  /// Both branches must be non-null; if either is missing, TryInitialize and ReadShape return
  /// false.
  /// </summary>
  internal ExpressionParser WhenTrue;
  internal ExpressionParser WhenFalse;
  internal override bool TryInitialize(string objectName, EntityType entityType, out string error)
  {
    // The base implementation sets error first, so the returns below for a null operand or a
    // missing branch keep whatever value it gave.
    base.ReadShape(null, out error);
    if (LeftOperand == null)
    {
      return false;
    }
    if (!LeftOperand.ResolveObject(objectName, entityType))
    {
      error = LeftOperand.ErrorMessage;
      return false;
    }
    if (RightOperand == null)
    {
      return false;
    }
    if (!RightOperand.ResolveObject(objectName, entityType))
    {
      error = RightOperand.ErrorMessage;
      return false;
    }
    if (WhenTrue != null && WhenFalse != null)
    {
      // Option6 matches strings, so both operands must be text; a numeric operand gives a
      // localized error formatted with the operator.
      if (Operator == StatusKind.Option6)
      {
        if (!LeftOperand.IsText() || !RightOperand.IsText())
        {
          error = string.Format(Localizer2.GetLocalizedString("816"), Operator);
          return false;
        }
      }
      else if (Operator != StatusKind.Option0 && Operator != StatusKind.Option1)
      {
        // Option0 and Option1 accept either type, but the ordering operators compare doubles, so
        // any text operand is rejected here.
        if (LeftOperand.IsText() || RightOperand.IsText())
        {
          error = string.Format(Localizer2.GetLocalizedString("4005"), Operator);
          return false;
        }
      }
      // Only AttributeNode branches have references to check against the object; other branch
      // kinds are judged by their existing error state alone.
      if (WhenTrue is AttributeNode)
      {
        ((AttributeNode)WhenTrue).ValidateReferences(objectName, entityType);
      }
      if (WhenTrue.HasError())
      {
        error = WhenTrue.ErrorMessage();
        return false;
      }
      if (WhenFalse is AttributeNode)
      {
        ((AttributeNode)WhenFalse).ValidateReferences(objectName, entityType);
      }
      if (WhenFalse.HasError())
      {
        error = WhenFalse.ErrorMessage();
        return false;
      }
      return true;
    }
    return false;
  }
  /// <summary>
  /// Unlike TryInitialize, error starts as null, so a null operand or a missing branch returns
  /// false with no message. The type rules are the same as in TryInitialize.
  /// </summary>
  internal override bool ReadShape(TGIS_Shape shape, out string error)
  {
    error = null;
    if (LeftOperand == null)
    {
      return false;
    }
    if (!LeftOperand.ResolveFromShape(shape))
    {
      error = LeftOperand.ErrorMessage;
      return false;
    }
    if (RightOperand == null)
    {
      return false;
    }
    if (!RightOperand.ResolveFromShape(shape))
    {
      error = RightOperand.ErrorMessage;
      return false;
    }
    if (WhenTrue != null && WhenFalse != null)
    {
      if (Operator == StatusKind.Option6)
      {
        if (!LeftOperand.IsText() || !RightOperand.IsText())
        {
          error = string.Format(Localizer2.GetLocalizedString("816"), Operator);
          return false;
        }
      }
      else if (Operator != StatusKind.Option0 && Operator != StatusKind.Option1)
      {
        if (LeftOperand.IsText() || RightOperand.IsText())
        {
          error = string.Format(Localizer2.GetLocalizedString("4005"), Operator);
          return false;
        }
      }
      // Both branches are evaluated even though only one is chosen later, so an error in the
      // unused branch still fails the shape.
      WhenTrue.EvaluateShape(shape);
      if (WhenTrue.HasError())
      {
        error = WhenTrue.ErrorMessage();
        return false;
      }
      WhenFalse.EvaluateShape(shape);
      if (WhenFalse.HasError())
      {
        error = WhenFalse.ErrorMessage();
        return false;
      }
      return true;
    }
    return false;
  }
  /// <summary>
  /// Compares the operands at value index 0 and returns the chosen branch's label. An Operator
  /// outside the seven cases returns an empty string.
  /// </summary>
  internal override string GetText()
  {
    string result = string.Empty;
    int num = 0;
    switch (Operator)
    {
      case StatusKind.Option0:
        // The comparison is numeric only when both operands are numeric. Otherwise the TextValue
        // strings are compared with ordinal, case-sensitive ==, so "abc" and "ABC" count as
        // unequal.
        if (LeftOperand.IsNumeric() && RightOperand.IsNumeric())
        {
          if (LeftOperand.GetValueAt(num) == RightOperand.GetValueAt(num))
          {
            result = WhenTrue.GetLabel();
            break;
          }
          result = WhenFalse.GetLabel();
          break;
        }
        if (LeftOperand.TextValue == RightOperand.TextValue)
        {
          result = WhenTrue.GetLabel();
          break;
        }
        result = WhenFalse.GetLabel();
        break;
      case StatusKind.Option1:
        if (LeftOperand.IsNumeric() && RightOperand.IsNumeric())
        {
          if (LeftOperand.GetValueAt(num) != RightOperand.GetValueAt(num))
          {
            result = WhenTrue.GetLabel();
            break;
          }
          result = WhenFalse.GetLabel();
          break;
        }
        if (LeftOperand.TextValue != RightOperand.TextValue)
        {
          result = WhenTrue.GetLabel();
          break;
        }
        result = WhenFalse.GetLabel();
        break;
      case StatusKind.Option2:
        if (LeftOperand.GetValueAt(num) > RightOperand.GetValueAt(num))
        {
          result = WhenTrue.GetLabel();
          break;
        }
        result = WhenFalse.GetLabel();
        break;
      case StatusKind.Option3:
        if (LeftOperand.GetValueAt(num) >= RightOperand.GetValueAt(num))
        {
          result = WhenTrue.GetLabel();
          break;
        }
        result = WhenFalse.GetLabel();
        break;
      case StatusKind.Option4:
        if (LeftOperand.GetValueAt(num) < RightOperand.GetValueAt(num))
        {
          result = WhenTrue.GetLabel();
          break;
        }
        result = WhenFalse.GetLabel();
        break;
      case StatusKind.Option5:
        if (LeftOperand.GetValueAt(num) <= RightOperand.GetValueAt(num))
        {
          result = WhenTrue.GetLabel();
          break;
        }
        result = WhenFalse.GetLabel();
        break;
      case StatusKind.Option6:
        if (Clause.IsLikeMatch(LeftOperand.TextValue, RightOperand.TextValue))
        {
          result = WhenTrue.GetLabel();
          break;
        }
        result = WhenFalse.GetLabel();
        break;
    }
    return result;
  }
  /// <summary>
  /// Mirrors GetText but uses the requested index on both operands and on the chosen branch. For
  /// example, Option2 with left 3 and right 2 at index 1 returns WhenTrue.GetValue(1). An unknown
  /// operator gives 0.0.
  /// </summary>
  internal override double GetValueAt(int index)
  {
    double result = 0.0;
    switch (Operator)
    {
      case StatusKind.Option0:
        if (LeftOperand.IsNumeric() && RightOperand.IsNumeric())
        {
          if (LeftOperand.GetValueAt(index) == RightOperand.GetValueAt(index))
          {
            result = WhenTrue.GetValue(index);
            break;
          }
          result = WhenFalse.GetValue(index);
          break;
        }
        if (LeftOperand.TextValue == RightOperand.TextValue)
        {
          result = WhenTrue.GetValue(index);
          break;
        }
        result = WhenFalse.GetValue(index);
        break;
      case StatusKind.Option1:
        if (LeftOperand.IsNumeric() && RightOperand.IsNumeric())
        {
          if (LeftOperand.GetValueAt(index) != RightOperand.GetValueAt(index))
          {
            result = WhenTrue.GetValue(index);
            break;
          }
          result = WhenFalse.GetValue(index);
          break;
        }
        if (LeftOperand.TextValue != RightOperand.TextValue)
        {
          result = WhenTrue.GetValue(index);
          break;
        }
        result = WhenFalse.GetValue(index);
        break;
      case StatusKind.Option2:
        if (LeftOperand.GetValueAt(index) > RightOperand.GetValueAt(index))
        {
          result = WhenTrue.GetValue(index);
          break;
        }
        result = WhenFalse.GetValue(index);
        break;
      case StatusKind.Option3:
        if (LeftOperand.GetValueAt(index) >= RightOperand.GetValueAt(index))
        {
          result = WhenTrue.GetValue(index);
          break;
        }
        result = WhenFalse.GetValue(index);
        break;
      case StatusKind.Option4:
        if (LeftOperand.GetValueAt(index) < RightOperand.GetValueAt(index))
        {
          result = WhenTrue.GetValue(index);
          break;
        }
        result = WhenFalse.GetValue(index);
        break;
      case StatusKind.Option5:
        if (LeftOperand.GetValueAt(index) <= RightOperand.GetValueAt(index))
        {
          result = WhenTrue.GetValue(index);
          break;
        }
        result = WhenFalse.GetValue(index);
        break;
      case StatusKind.Option6:
        if (Clause.IsLikeMatch(LeftOperand.TextValue, RightOperand.TextValue))
        {
          result = WhenTrue.GetValue(index);
          break;
        }
        result = WhenFalse.GetValue(index);
        break;
    }
    return result;
  }
}
