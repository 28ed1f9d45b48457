/*
 * Rejects a value whose TConvert.ToString text is null or empty, with a message. Other values, and
 * any exception, yield a valid result.
 */
using System;
using System.Globalization;
using System.Windows.Controls;
using T.Library;

namespace OPCUASimulator.Classes
{
public class TextValidationRule : ValidationRule
{
  public override ValidationResult Validate(object value, CultureInfo cultureInfo)
  {
    var text = "";
    try
    {
      if (string.IsNullOrEmpty(TConvert.ToString(value)))
        return new ValidationResult(false, "TextBox can not be empty");
    }
    catch (Exception ex)
    {
      text = ex.Message;
    }

    return new ValidationResult(true, text);
  }
}
}
