// Stand-in for DevExpress built on WinForms: DevExpress.XtraEditors.DXErrorProvider, rule-based validation shown through an ErrorProvider.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace DevExpress.XtraEditors.DXErrorProvider
{
    /// <summary>A check on one control's value; ErrorText is shown next to the control when it fails.</summary>
    public abstract class ValidationRuleBase
    {
        public string ErrorText { get; set; } = "Invalid value";

        public abstract bool Validate(Control control, object value);
    }

    public enum ConditionOperator { None, IsNotBlank, IsBlank, Equals, NotEquals }

    /// <summary>A rule comparing the value with blank or with Value1.</summary>
    public class ConditionValidationRule : ValidationRuleBase
    {
        public ConditionOperator ConditionOperator { get; set; }
        public object Value1 { get; set; }

        public override bool Validate(Control control, object value)
        {
            bool blank = value == null || value is DBNull || string.IsNullOrWhiteSpace(Convert.ToString(value));
            switch (ConditionOperator)
            {
                case ConditionOperator.IsNotBlank: return !blank;
                case ConditionOperator.IsBlank: return blank;
                case ConditionOperator.Equals: return Equals(Convert.ToString(value), Convert.ToString(Value1));
                case ConditionOperator.NotEquals: return !Equals(Convert.ToString(value), Convert.ToString(Value1));
                default: return true;
            }
        }
    }

    public enum CompareControlOperator { None, Equals, NotEquals }

    /// <summary>A rule comparing the value with the text of another control (e.g. a password and its confirmation).</summary>
    public class CompareAgainstControlValidationRule : ValidationRuleBase
    {
        public Control Control { get; set; }
        public CompareControlOperator CompareControlOperator { get; set; }

        public override bool Validate(Control control, object value)
        {
            bool same = Equals(Convert.ToString(value), Control?.Text);
            return CompareControlOperator == CompareControlOperator.Equals ? same
                : CompareControlOperator != CompareControlOperator.NotEquals || !same;
        }
    }

    /// <summary>Holds one rule per control; Validate runs them all and marks the failing controls.</summary>
    public class DXValidationProvider : Component
    {
        private readonly Dictionary<Control, ValidationRuleBase> _rules = new Dictionary<Control, ValidationRuleBase>();
        private readonly ErrorProvider _errors = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };

        public DXValidationProvider() { }

        public DXValidationProvider(IContainer container) : this() { container?.Add(this); }

        /// <summary>Sets (or, with null, removes) the rule of a control.</summary>
        public void SetValidationRule(Control control, ValidationRuleBase rule)
        {
            if (control == null) return;
            if (rule == null) { _rules.Remove(control); _errors.SetError(control, ""); }
            else _rules[control] = rule;
        }

        /// <summary>Runs every rule; returns true when all pass.</summary>
        public bool Validate()
        {
            bool allValid = true;
            foreach (var pair in _rules)
            {
                bool valid = pair.Value.Validate(pair.Key, ValueOf(pair.Key));
                _errors.SetError(pair.Key, valid ? "" : pair.Value.ErrorText);
                allValid &= valid;
            }
            return allValid;
        }

        private static object ValueOf(Control control)
        {
            switch (control)
            {
                case LookUpEdit lookUp: return lookUp.EditValue;
                case CheckEdit check: return check.Checked;
                case DateEdit date: return date.EditValue;
                case SpinEdit spin: return spin.Value;
                case RadioGroup radio: return radio.EditValue;
                case BaseEdit edit: return edit.EditValue;
                default: return control.Text;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _errors.Dispose();
            base.Dispose(disposing);
        }
    }
}
