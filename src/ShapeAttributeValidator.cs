/*
 * Checks attribute edits made to a shape and writes them into the matching object of the active
 * project: a subcatchment, a node or a link, found by objectId and objectType. Each Set*Attribute
 * method looks the object up and then branches on the field index. Field 0 renames the object,
 * fields 1 and 2 move or reconnect the geometry, and higher fields are stored only after
 * CheckRequired accepts them. CheckRequired applies per-type rules: some fields must be non-blank,
 * some nonzero and some non-negative, with a separate table for the EPANET engine. On any failure,
 * lastError gets a localized message, loaded on first use and cached in static fields.
 */
using System;
using System.Windows.Forms;
using PCSWMM;
using TatukGIS.NDK;

public partial class ShapeAttributeValidator
{
	/// <summary>
	/// Cached localized messages shared by all instances; null means not loaded yet, so the
	/// matching getter will query Localizer2 on its next call.
	/// </summary>
	private static string firstText;
	private static string secondText;
	private static string requiredValueText;
	private static string zeroNotAllowedText;
	private static string negativeNotAllowedText;
	private static string notFoundMessage;

	private FormMain formMain;
	private TGIS_Shape currentShape;
	private string objectId;
	private string layerName;
	private int objectType;
	/// <summary>
	/// Filled on failure paths, or by the out arguments of rename and reconnect calls, so a caller
	/// can show why a setter returned false.
	/// </summary>
	internal string lastError;
	internal static bool validationSuppressed;

	static ShapeAttributeValidator()
	{
		// Starts every cache as null so that each getter loads its text lazily on first use.
		ResetCachedTexts();
	}

	/// <summary>
	/// Clearing the caches makes each getter read its string from Localizer2 again on its next
	/// call.
	/// </summary>
	public static void ResetCachedTexts()
	{
		firstText = null;
		secondText = null;
		requiredValueText = null;
		zeroNotAllowedText = null;
		negativeNotAllowedText = null;
		notFoundMessage = null;
	}

	/// <summary>
	/// Each getter follows the same pattern: load once by key, then return the cached string.
	/// </summary>
	internal static string GetFirstText()
	{
		if (firstText == null)
		{
			firstText = Localizer2.GetLocalizedString("1123");
		}
		return firstText;
	}

	internal static string GetSecondText()
	{
		if (secondText == null)
		{
			secondText = Localizer2.GetLocalizedString("1124");
		}
		return secondText;
	}

	private static string GetRequiredValueText()
	{
		if (requiredValueText == null)
		{
			requiredValueText = Localizer2.GetLocalizedString("3669");
		}
		return requiredValueText;
	}

	private static string GetZeroNotAllowedText()
	{
		if (zeroNotAllowedText == null)
		{
			zeroNotAllowedText = Localizer2.GetLocalizedString("3670");
		}
		return zeroNotAllowedText;
	}

	private static string GetNegativeNotAllowedText()
	{
		if (negativeNotAllowedText == null)
		{
			negativeNotAllowedText = Localizer2.GetLocalizedString("10656");
		}
		return negativeNotAllowedText;
	}

	internal static string GetNotFoundMessage()
	{
		if (notFoundMessage == null)
		{
			notFoundMessage = Localizer2.GetLocalizedString("3671");
		}
		return notFoundMessage;
	}

	public ShapeAttributeValidator(FormMain mainForm, string layer)
	{
		this.layerName = layer;
		this.formMain = mainForm;
	}

	/// <summary>
	/// Text that does not parse as a number counts as non-negative, so "abc" passes this check.
	/// </summary>
	private bool IsNegative(string value)
	{
		return AppHelpers.TryParseDouble(value, out var num) && num < 0.0;
	}

	/// <summary>
	/// Null, empty and whitespace-only strings all count as missing; "  " returns false.
	/// </summary>
	private bool HasValue(string value)
	{
		if (value != null && value.Trim().Length > 0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Only a value that parses to exactly 0.0 counts, so "0" and "0.00" do; unparsable text does
	/// not.
	/// </summary>
	private bool IsZero(string value)
	{
		if (AppHelpers.TryParseDouble(value, out var num) && num == 0.0)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// result starts true, so object types and field indices not listed here always pass. For
	/// example, type 3 with field 12 blank returns false and sets the required-value message.
	/// </summary>
	private bool CheckRequired(int fieldIndex, string value, string linkId = null)
	{
		bool result = true;
		if (formMain.IsEpanetEngine())
		{
			return CheckRequiredEpanet(fieldIndex, value);
		}
		switch (objectType)
		{
		case 2:
			if (fieldIndex == 6)
			{
				result = HasValue(value);
			}
			break;
		case 3:
			if (fieldIndex >= 7 && fieldIndex <= 18)
			{
				result = HasValue(value);
			}
			break;
		case 4:
			if (fieldIndex >= 7 && fieldIndex <= 11)
			{
				result = HasValue(value);
			}
			break;
		case 5:
			if (fieldIndex == 7 || fieldIndex == 11)
			{
				result = HasValue(value);
			}
			break;
		case 6:
			if (fieldIndex == 7 || fieldIndex == 12 || fieldIndex == 14 || (fieldIndex >= 16 && fieldIndex <= 18))
			{
				result = HasValue(value);
			}
			break;
		// For type 7, fields 7–9, 13, 15 and 16 need a value. Fields 19–22 must also not be
		// negative, and this is checked first, so "-1" in field 20 gives the negative message
		// instead. Other fields pass.
		case 7:
			if (fieldIndex != 7 && fieldIndex != 8 && fieldIndex != 9 && fieldIndex != 13 && fieldIndex != 15 && fieldIndex != 16)
			{
				if (fieldIndex != 19 && fieldIndex != 20 && fieldIndex != 21 && fieldIndex != 22)
				{
					break;
				}
				if (IsNegative(value))
				{
					lastError = ShapeAttributeValidator.GetNegativeNotAllowedText();
					return false;
				}
			}
			result = HasValue(value);
			break;
		// For type 8, the zero test runs before the required test, so "0" in field 17 is rejected
		// even though 17 is not in the required range 5–13. A zero in field 6 is allowed when
		// linkId names a type-8 link whose IsStreetOrIrregular is true.
		case 8:
			if ((fieldIndex == 17 || fieldIndex == 5 || fieldIndex == 6) && IsZero(value))
			{
				if (fieldIndex == 6 && linkId != null)
				{
					TLink tLink = formMain.GetActiveProject().FindLink(8, linkId);
					if (tLink != null && tLink.IsStreetOrIrregular())
					{
						return true;
					}
				}
				result = false;
				lastError = ShapeAttributeValidator.GetZeroNotAllowedText();
				return false;
			}
			if (fieldIndex >= 5 && fieldIndex <= 13)
			{
				result = HasValue(value);
			}
			break;
		case 10:
			if (fieldIndex >= 7 && fieldIndex <= 10)
			{
				result = HasValue(value);
			}
			break;
		case 11:
			if (fieldIndex >= 6 && fieldIndex <= 12)
			{
				result = HasValue(value);
			}
			break;
		case 12:
			if (fieldIndex == 5 || fieldIndex == 8 || fieldIndex == 9)
			{
				result = HasValue(value);
			}
			break;
		}
		if (!result)
		{
			lastError = ShapeAttributeValidator.GetRequiredValueText();
		}
		return result;
	}

	/// <summary>
	/// Uses the same pattern as the SWMM table but covers object types 0–5; unlisted types and
	/// fields pass.
	/// </summary>
	private bool CheckRequiredEpanet(int fieldIndex, string value)
	{
		bool result = true;
		int num = objectType;
		switch (num)
		{
		case 0:
			if (fieldIndex == 5 || fieldIndex == 6 || (fieldIndex >= 9 && fieldIndex <= 11))
			{
				result = HasValue(value);
			}
			break;
		case 1:
			if (fieldIndex == 5 || fieldIndex == 7 || fieldIndex == 8)
			{
				result = HasValue(value);
			}
			break;
		case 2:
			if (fieldIndex >= 5 && fieldIndex <= 10)
			{
				result = HasValue(value);
			}
			else if (fieldIndex >= 13 && fieldIndex <= 16)
			{
				result = HasValue(value);
			}
			break;
		case 3:
			if (fieldIndex >= 5 && fieldIndex <= 8)
			{
				result = HasValue(value);
			}
			else if (fieldIndex == 10 || fieldIndex == 11)
			{
				result = HasValue(value);
			}
			break;
		case 4:
			if (fieldIndex == 7 || fieldIndex == 6 || fieldIndex == 11)
			{
				result = HasValue(value);
			}
			break;
		case 5:
			if (fieldIndex == 5 || fieldIndex == 9 || fieldIndex == 7)
			{
				result = HasValue(value);
			}
			break;
		}
		if (!result)
		{
			lastError = ShapeAttributeValidator.GetRequiredValueText();
		}
		return result;
	}

	/// <summary>
	/// Without an active project, the edit is accepted and nothing is written.
	/// </summary>
	private bool SetSubcatchmentAttribute(int fieldIndex, string value)
	{
		bool result = true;
		TBaseProject tBaseProject = formMain.GetActiveProject();
		if (tBaseProject == null)
		{
			return true;
		}
		TSubcatch tSubcatch = tBaseProject.FindSubcatch(objectId);
		if (tSubcatch == null)
		{
			lastError = string.Format(ShapeAttributeValidator.GetNotFoundMessage(), objectId, layerName);
			return false;
		}
		if (fieldIndex == 0)
		{
			// A rename is skipped when the new text matches the shape's current name after
			// trimming and ignoring case, so "S1 " against "s1" returns true with no change.
			string shapeName = (currentShape == null) ? null : ShapeExtensions.GetName(currentShape);
			if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, value))
			{
				return true;
			}
			result = formMain.GetActiveProject().TryRenameObject(3, tSubcatch.ID, value, out lastError);
		}
		else if (fieldIndex == 1 || fieldIndex == 2)
		{
			// The coordinate edit moves the shape itself and stores nothing in the subcatchment's
			// data.
			MoveShapeAlongAxis(currentShape, fieldIndex, value);
		}
		else if (fieldIndex == 6)
		{
			// Field 6 is written directly, without CheckRequired.
			tSubcatch.Data[fieldIndex] = value;
		}
		else if (fieldIndex >= 3 && fieldIndex < FieldCatalog.GetSubcatchmentFields().Length)
		{
			// When the required check fails, the value is dropped and false is returned to the
			// caller.
			if (fieldIndex < tSubcatch.Data.Length && CheckRequired(fieldIndex, value, null))
			{
				// Field 3 maps to GeneralNotes instead of the data array.
				if (fieldIndex == 3)
				{
					tSubcatch.GeneralNotes = value;
				}
				else
				{
					tSubcatch.Data[fieldIndex] = value;
				}
			}
			else if (fieldIndex < tSubcatch.Data.Length)
			{
				result = false;
			}
		}
		else if (fieldIndex == 999)
		{
			// Index 999 is used as a marker for the infiltration model rather than a data slot.
			tSubcatch.InfilModel = value;
		}
		else
		{
			// Any other index is accepted without storing anything.
			result = true;
		}
		return result;
	}

	internal static void MoveShapeAlongAxis(TGIS_Shape shape, int axis, string value)
	{
		// Input that does not parse as a number is ignored, and the shape stays where it is.
		if (!AppHelpers.TryParseDouble(value, out var num))
		{
			return;
		}
		FormMain mainForm = AppContext.MainForm;
		TGIS_Point point = shape.Centroid();
		// The centroid, read in the viewer's system while the shape is unlocked, is converted into
		// the layer's system, in which the user typed and the shape is offset. For
		// example, typing X=500 with the centroid at 480 gives deltaX=20 and deltaY=0.
		if (!((TGIS_Layer)shape.Layer).CS.Equals(mainForm.tgis_ViewerWnd_0.CS) && shape.LockLevel < TGIS_Lock.Projection)
		{
			point = ((TGIS_Layer)shape.Layer).CS.FromCS(mainForm.tgis_ViewerWnd_0.CS, point);
		}
		double deltaX;
		double deltaY;
		// Axis 1 moves along X and any other value moves along Y, so only one coordinate changes
		// per call.
		if (axis == 1)
		{
			deltaX = num - point.X;
			deltaY = 0.0;
		}
		else
		{
			deltaY = num - point.Y;
			deltaX = 0.0;
		}
		mainForm.gclass27_0.OffsetShapeGeometry(shape, deltaX, deltaY);
	}

	/// <summary>
	/// Works like the subcatchment setter, but the node is found by type and id. The upper field
	/// bound comes from GetSubTypeCode, so indices above it are accepted without storing anything.
	/// </summary>
	private bool SetNodeAttribute(int fieldIndex, string value)
	{
		bool result = true;
		TBaseProject tBaseProject = formMain.GetActiveProject();
		if (tBaseProject == null)
		{
			return true;
		}
		result = true;
		TBaseNode tBaseNode = tBaseProject.LookupNode(objectType, objectId);
		if (tBaseNode == null)
		{
			lastError = string.Format(ShapeAttributeValidator.GetNotFoundMessage(), objectId, layerName);
			return false;
		}
		int num = tBaseNode.GetSubTypeCode();
		if (fieldIndex == 0)
		{
			string shapeName = (currentShape == null) ? null : ShapeExtensions.GetName(currentShape);
			if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, value))
			{
				return true;
			}
			result = formMain.GetActiveProject().TryRenameObject(objectType, tBaseNode.ID, value, out lastError);
		}
		else
		{
			if (fieldIndex == 1 || fieldIndex == 2)
			{
				// The coordinate change is passed to ShapeMeasures.SetNodeCoordinate, and its
				// result is returned as is.
				return ShapeMeasures.SetNodeCoordinate(currentShape, tBaseNode, fieldIndex, value);
			}
			// As for subcatchments, a failed required check here returns false, and the value is
			// not stored.
			if (fieldIndex >= 3 && fieldIndex <= num)
			{
				if (CheckRequired(fieldIndex, value, null))
				{
					if (fieldIndex == 3)
					{
						tBaseNode.GeneralNotes = value;
					}
					else
					{
						tBaseNode.Data[fieldIndex] = value;
					}
				}
				else
				{
					result = false;
				}
			}
		}
		return result;
	}

	private bool SetLinkAttribute(int fieldIndex, string value, string linkId)
	{
		bool result = true;
		TBaseProject tBaseProject = formMain.GetActiveProject();
		// For the SWMM engine, field 28 of type 8 links is accepted before any lookup and is never
		// stored.
		if (formMain.IsSwmmEngine() && objectType == 8 && fieldIndex == 28)
		{
			return true;
		}
		if (tBaseProject == null)
		{
			return true;
		}
		TLink tLink = tBaseProject.FindLink(objectType, objectId);
		if (tLink == null)
		{
			lastError = string.Format(ShapeAttributeValidator.GetNotFoundMessage(), objectId, layerName);
			return false;
		}
		int fieldCount = tLink.GetFieldCount();
		if (fieldIndex == 0)
		{
			string shapeName = (currentShape == null) ? null : ShapeExtensions.GetName(currentShape);
			if (AppHelpers.EqualsIgnoreCaseTrimmed(shapeName, value))
			{
				return true;
			}
			result = formMain.GetActiveProject().TryRenameObject(objectType, tLink.ID, value, out lastError);
		}
		else if (fieldIndex == 1 || fieldIndex == 2)
		{
			// Editing an end field reconnects the link. The new value goes into Data only if the
			// reconnection succeeds, so a failed reconnect leaves the stored end unchanged.
			result = ShapeMeasures.ReconnectLink(currentShape, objectType, objectId, fieldIndex, value, out lastError);
			if (result)
			{
				tLink.Data[fieldIndex] = value;
			}
		}
		else if (fieldIndex >= 3 && fieldIndex <= fieldCount)
		{
			// linkId is passed through so that CheckRequired can exempt street or irregular links
			// from the zero rule on field 6.
			if (CheckRequired(fieldIndex, value, linkId))
			{
				if (fieldIndex == 3)
				{
					tLink.GeneralNotes = value;
				}
				else if (fieldIndex < tLink.Data.Length)
				{
					tLink.Data[fieldIndex] = value;
				}
			}
			else
			{
				result = false;
			}
		}
		return result;
	}
}
