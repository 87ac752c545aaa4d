/*
 * Read/write naming settings a view exposes: file and control naming conventions as strings, and
 * one prefix and one suffix string for each control kind. Because each member has a setter, logic
 * can fill the view and later read back the user's edits.
 */
namespace TortaliaSoftware.NetCodeGenerator.Logic.Views
{
    public interface ICodeNamingConventionsView
    {
        /// <summary>
        /// Both conventions are plain strings, not the FileNameOption or ControlNameOption enums.
        /// </summary>
        string FileNamingConvention { get; set; }
        string ControlNamingConvention { get; set; }

        /// <summary>
        /// The sixteen prefixes, and the sixteen suffixes below, pair one to one with the
        /// ControlType members; PostalCodePrefix and TextAreaPrefix drop the Input part of
        /// PostalCodeInput and TextAreaInput.
        /// </summary>
        string CheckBoxPrefix { get; set; }

        string CurrencyInputPrefix { get; set; }

        string DateInputPrefix { get; set; }

        string DropDownPrefix { get; set; }

        string EmailInputPrefix { get; set; }

        string FormPrefix { get; set; }

        string GroupBoxPrefix { get; set; }

        string IntegerInputPrefix { get; set; }

        string LabelPrefix { get; set; }

        string PhoneInputPrefix { get; set; }

        string PostalCodePrefix { get; set; }

        string RadioButtonPrefix { get; set; }

        string TextAreaPrefix { get; set; }

        string TextInputPrefix { get; set; }

        string UrlInputPrefix { get; set; }

        string ButtonPrefix { get; set; }


        string CheckBoxSuffix { get; set; }

        string CurrencyInputSuffix { get; set; }

        string DateInputSuffix { get; set; }

        string DropDownSuffix { get; set; }

        string EmailInputSuffix { get; set; }

        string FormSuffix { get; set; }

        string GroupBoxSuffix { get; set; }

        string IntegerInputSuffix { get; set; }

        string LabelSuffix { get; set; }

        string PhoneInputSuffix { get; set; }

        string PostalCodeSuffix { get; set; }

        string RadioButtonSuffix { get; set; }

        string TextAreaSuffix { get; set; }

        string TextInputSuffix { get; set; }

        string UrlInputSuffix { get; set; }

        string ButtonSuffix { get; set; }

    }
}
