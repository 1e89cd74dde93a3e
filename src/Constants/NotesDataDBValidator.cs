using DevExpress.XtraEditors.DXErrorProvider;

namespace BralaNex.Constants
{
    /// <summary>
    /// Validation rules for the account fields of the forms.
    /// </summary>
    public static class NotesDataDBValidator
    {
        /// <summary>
        /// A rule that a password is given; errorText, when set, replaces the default message.
        /// </summary>
        public static ValidationRuleBase CreatePasswordValidationRule(string errorText) =>
            new ConditionValidationRule { ConditionOperator = ConditionOperator.IsNotBlank, ErrorText = errorText ?? "A password is required" };
    }
}
