/*
 * Declares a callback for changes to a PropertyValidationRule.
 */
namespace LanvaTro.Common.Validation
{
    public interface IValidationRuleErrorInfo
    {
        void NotifyRuleChanged(PropertyValidationRule rule);
    }
}
