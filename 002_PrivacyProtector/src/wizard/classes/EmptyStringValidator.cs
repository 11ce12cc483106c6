/*
 * Validation rule that rejects null and zero-length text and accepts anything else, always with an
 * empty message.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;

namespace PrivacyProtector.wizard.classes
{
    [DesignerCategory("Code")]
    class EmptyStringValidator : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return new ValidationResult(false, "");

            // Whitespace is not trimmed, so "  " passes.
            if (value.ToString().Equals(""))
                return new ValidationResult(false, "");

            return new ValidationResult(true, "");

        }
    }
}
