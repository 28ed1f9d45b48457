/*
 * Rejects a value that converts to a negative 32-bit integer, with a message. Every other outcome
 * returns a valid result, even a failed conversion.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace OPCUASimulator.Classes
{
public class NumberValidationRules : ValidationRule
{
  public override ValidationResult Validate(object value, CultureInfo cultureInfo)
  {
    var text = "";
    try
    {
      var num = Convert.ToInt32(value);
      if (num < 0)
        return new ValidationResult(false, "Just positive values allowed");
    }
    catch (Exception ex)
    {
      text = ex.Message;
    }

    return new ValidationResult(true, text);
  }
}
}
