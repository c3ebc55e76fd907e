/*
 * Tracks the failing validation rules for an object and exposes them through INotifyDataErrorInfo.
 * Rules report changes through NotifyRuleChanged, which keeps each failing rule once in a locked
 * list. It then raises ErrorsChanged for every distinct property listed under ValidationProperties
 * by the rule's bindings that target this object.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;
using LanvaTro.Common.ChangeTracking;


namespace LanvaTro.Common.Validation
{
    public class ValidationPropertyChangedBase : PropertyChangedBase, IValidationRuleErrorInfo, INotifyDataErrorInfo
    {
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        private List<PropertyValidationRule> _rules = new List<PropertyValidationRule>();

        public bool HasErrors => _rules.Any(x => x.IsError);
        
        public void NotifyRuleChanged(PropertyValidationRule rule)
        {
            lock (_rules)
            {
                if (rule.IsError && _rules.Contains(rule) == false)
                    _rules.Add(rule);
                else if (rule.IsError == false && _rules.Contains(rule))
                    _rules.Remove(rule);
            }

            // Raised on every notification, even when the list did not change, and outside the
            // lock.
            RaiseErrorsChanged(new[] { rule });
        }

        private void RaiseErrorsChanged(IEnumerable<PropertyValidationRule> rules)
        {
            rules.SelectMany(r => r.Bindings.Where(x => x.TargetObj == this))
                 .SelectMany(x => x.ValidationProperties).Distinct().ToList()
                 .ForEach(x => ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(x)));
        }

        public void ClearRules()
        {
            List<PropertyValidationRule> cleared;
            lock (_rules)
            {
                // The snapshot is taken under the lock so that ErrorsChanged can be raised for the
                // removed rules after the lock is released.
                cleared = _rules.ToList();
                _rules.Clear();
            }

            RaiseErrorsChanged(cleared);
        }

        public IEnumerable GetErrors(string propertyName)
        {
            lock (_rules)
            {
                // Matches the property name across all of a rule's bindings, not only the bindings
                // whose TargetObj is this object.
                return _rules.Where(x => x.IsError 
                                     && x.Bindings.SelectMany(b => b.ValidationProperties).Distinct().Contains(propertyName))
                             .Select(x => x.ErrorText).ToList();
            }
        }

        public string GetAllErrors()
        {
            return string.Join(Environment.NewLine, _rules.Where(x => x.IsError).Select(x => x.ErrorText));
        }
    }
}
