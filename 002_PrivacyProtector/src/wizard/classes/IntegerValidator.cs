/*
 * WPF validation rule that passes a value only when its text parses as a 32-bit int. A null is
 * treated as empty text and fails.
 */
using System;
using System.Windows.Controls;

namespace PrivacyProtector.wizard.classes {
    using System.ComponentModel;
    using System.Globalization;

    [DesignerCategory("Code")]
    class IntegerValidator : ValidationRule {
        public override ValidationResult Validate(Object value, CultureInfo cultureInfo) {
            string s = "";
            if (value != null) {
                s = value.ToString();
            }

            int i;
            // Parses with the current culture, not the cultureInfo argument.
            if (int.TryParse(s, out i)) {
                return new ValidationResult(true, "");
            }
            else {
                return new ValidationResult(false, "Validation failed");
            }
        }
    }
}
