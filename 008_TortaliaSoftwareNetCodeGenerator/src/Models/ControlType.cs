/*
 * Kinds of user interface control, each with an explicit number from 1 to 16, so stored values
 * stay fixed if members are reordered.
 */
namespace TortaliaSoftware.NetCodeGenerator.Logic.Models
{
    public enum ControlType
    {
        CheckBox = 1,
        CurrencyInput = 2,
        DateInput = 3,
        DropDown = 4,
        EmailInput = 5,
        GroupBox = 6,
        IntegerInput = 7,
        PhoneInput = 8,
        PostalCodeInput = 9,
        RadioButton = 10,
        TextAreaInput = 11,
        TextInput = 12,
        UrlInput = 13,
        Label = 14,
        Form = 15,
        Button = 16
    }

}
