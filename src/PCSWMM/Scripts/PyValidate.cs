using System;
using TatukGIS.NDK;

namespace PCSWMM.Scripts
{
	internal class PyValidate
	{
		internal static string SetField(TGIS_Shape shape, string fieldName, object value)
		{
			if (shape != null)
			{
				// When the layer defines no field of this name, the value is stored as given,
				// without the editable step or numeric formatting.
				LyrProp.TField tfield = LyrProp.TField.FindField(shape.Layer, fieldName);
				if (tfield != null)
				{
					tfield.EnsureEditable();
					// The formatted value replaces the input, so the returned text reflects what
					// was stored rather than what the caller passed.
					value = tfield.FormatNumericValue(value);
				}
				shape.SetField(fieldName, value);
				// This runs after the write so that expressions depending on this field see the
				// new value.
				ShapeExtensions.ApplyAutoExpressionsForField(shape, fieldName);
			}
			// A null shape skips all writing, but the value is still returned as text, or as null.
			if (value == null)
			{
				return null;
			}
			return value.ToString();
		}

		internal static void CheckName(string name)
		{
			if (AppHelpers.ContainsSeparatorChars(name))
			{
				throw new Exception(string.Format("Invalid name: '{0}'", name));
			}
		}

		internal static bool ValidateName(string name, out string errMsg)
		{
			errMsg = string.Empty;
			if (string.IsNullOrEmpty(name))
			{
				errMsg = Localizer2.GetLocalizedString("6316");
				return false;
			}
			// The checks run in the order empty, over 255 characters, then separator characters,
			// so only the first failure is reported.
			if (name.Length > 255)
			{
				errMsg = string.Format(Localizer2.GetLocalizedString("3677"), Localizer2.GetLocalizedString("119").ToLower(), Localizer2.GetLocalizedString("299").ToLower());
				return false;
			}
			if (AppHelpers.ContainsSeparatorChars(name))
			{
				errMsg = string.Format(Localizer2.GetLocalizedString("3678"), new object[]
				{
					Localizer2.GetLocalizedString("299").ToLower(),
					Localizer2.GetLocalizedString("119").ToLower(),
					name
				});
				return false;
			}
			return true;
		}

		internal static string CheckTag(string tag)
		{
			if (tag != null && tag.IndexOf(' ') > 0)
			{
				throw new Exception(string.Format("Tag cannot contain spaces: '{0}'", tag));
			}
			return tag;
		}

		internal static string CheckNumber(object value)
		{
			try
			{
				Convert.ToDouble(value);
				return value.ToString();
			}
			catch
			{
			}
			throw new Exception("Invalid number: " + ((value != null) ? value.ToString() : null));
		}

		/// <summary>
		/// Accepts any value convertible to a whole number and returns the caller's original text.
		/// </summary>
		internal static string CheckInteger(object value)
		{
			try
			{
				double number = Convert.ToDouble(value);
				// NaN fails the equality because NaN never equals itself, and infinity survives
				// Truncate unchanged, so it is excluded explicitly. For example, "4.0" passes and
				// returns "4.0", while 4.5 throws.
				if (number == Math.Truncate(number) && !double.IsInfinity(number))
				{
					return value.ToString();
				}
			}
			catch
			{
			}
			throw new Exception("Invalid integer: " + ((value != null) ? value.ToString() : null));
		}

		internal static void CheckPercent(object percent)
		{
			if (!ShapeAttributeValidator.IsPercentage(percent))
			{
				throw new Exception(string.Format("{0} is invalid percent (0-100 is required).", percent));
			}
		}

		internal static void Check1(object value)
		{
			bool inRange = false;
			try
			{
				double number = Convert.ToDouble(value);
				if (number >= 0.0 && number <= 1.0)
				{
					inRange = true;
				}
			}
			catch
			{
			}
			if (!inRange)
			{
				throw new Exception(string.Format("{0} is invalid value (0-1 is required).", value));
			}
		}

		internal static string CheckList(string[] values, string value, string propertyName = null)
		{
			int index = 0;
			// The entry that is returned is the list's own spelling, not the caller's text.
			while (index < values.Length && !AppHelpers.EqualsIgnoreCaseTrimmed(values[index], value))
			{
				index++;
			}
			if (index < values.Length)
			{
				return values[index];
			}
			string message;
			if (propertyName == null)
			{
				if (string.IsNullOrEmpty(value))
				{
					message = "Value is not assigned.";
				}
				else
				{
					message = string.Format("Invalid value: {0}.", value);
				}
			}
			else if (string.IsNullOrEmpty(value))
			{
				message = string.Format("{0} is not assigned.", propertyName);
			}
			else
			{
				message = string.Format("{0} is invalid value for {1}.", value, propertyName);
			}
			// Example: value "X" with propertyName "Mode" and values {"A","B"} gives "X is invalid
			// value for Mode." followed by the line "Valid value is 'A', 'B'.".
			throw new Exception(message + "\r\nValid value is '" + string.Join("', '", values) + "'.");
		}

		internal static void CheckPollutant(string pollutant, TProject project)
		{
			// With no project to look in, any pollutant name is accepted.
			if (project == null)
			{
				return;
			}
			if (!project.Lists[26].ContainsKey(pollutant))
			{
				throw new Exception(string.Format("Pollutant '{0}' does not exist.", pollutant));
			}
		}

		internal static void CheckLID(string LIDName, TProject project)
		{
			// The separator check runs before the project check, so a bad name throws even when no
			// project is supplied.
			PyValidate.CheckName(LIDName);
			if (project == null)
			{
				return;
			}
			if (!project.Lists[32].ContainsKey(LIDName))
			{
				throw new Exception(string.Format("LID Control '{0}' does not exist.", LIDName));
			}
		}
	}
}
