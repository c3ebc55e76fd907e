/*
 * Validation driven by property changes: a PropertyValidationRule evaluates a predicate over one
 * or more INotifyPropertyChanged objects and keeps IsError current. Each PropertyValidationBinding
 * names a target object and the properties whose changes re-run the rule. When a run flips
 * IsError, every bound target that implements IValidationRuleErrorInfo is told through
 * NotifyRuleChanged. Disposing the rule detaches its handlers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using LanvaTro.Common.Models;
using Microsoft.Win32.SafeHandles;

namespace LanvaTro.Common.Validation
{
    public class DefaultPropertyValidationRules
    {

        public DefaultPropertyValidationRules()
        {
        }

        public static Func<string, bool> IsEmailAddress = x =>
	        Regex.Match(x, @"^(?(\"")(\"".+?(?<!\\)\""@)|(([0-9a-z]((\.(?!\.))|[-!#\$%&'\*\+/=\?\^`\{\}\|~\w])*)(?<=[0-9a-z])@))(?(\[)(\[(\d{1,3}\.){3}\d{1,3}\])|(([0-9a-z][-\w]*[0-9a-z]*\.)+[a-z0-9][\-a-z0-9]{0,22}[a-z0-9]))$", RegexOptions.IgnoreCase).Success;
    }

	public class PropertyValidationBinding : PropertyBinding
	{
		public PropertyValidationBinding(INotifyPropertyChanged targetObj, params string[] targetProperties) : base(targetObj, targetProperties)
		{
			// Holds only the constructor's names; names added later through AlsoValidateOn do not
			// appear here.
			ValidationProperties = targetProperties.ToList().AsReadOnly();
		}

		/// <summary>
		/// Adds names to SubscribeProperties, so changes to them also re-run the rule, and returns
		/// the same binding for chaining.
		/// </summary>
		public PropertyValidationBinding AlsoValidateOn(params string[] targetProperties)
		{
			var newBinding = SubscribeProperties.ToList();
			newBinding.AddRange(targetProperties);
			SubscribeProperties = newBinding.AsReadOnly();
			return this;
		}
		public ReadOnlyCollection<string> ValidationProperties { get; }
	}



	public class PropertyValidationRule : IDisposable
	{

		private readonly Func<string> _errorText;
		private readonly Func<bool> _validationRule;

		/// <summary>
		/// The delegate runs on every read, so the text can reflect the current state.
		/// </summary>
		public string ErrorText => _errorText();
		public bool IsError { get; private set; }

		public PropertyValidationBinding[] Bindings { get; }

		public PropertyValidationRule(PropertyValidationBinding binding, Func<string> errorText, Func<bool> validationRule) : this(new[] { binding }, errorText, validationRule)
		{
		}

		private SafeHandle _handle = new SafeFileHandle(IntPtr.Zero, false);
		public PropertyValidationRule(PropertyValidationBinding[] bindings, Func<string> errorText, Func<bool> validationRule)
		{
			Bindings = bindings;
			_errorText = errorText;
			_validationRule = validationRule;

			// IsError starts false, so the first run reports a change only when the rule fails; in
			// that case each target is notified as it is subscribed.
			TryRunValidation(out var stateChanged);
			foreach (var binding in Bindings)
			{
				binding.TargetObj.PropertyChanged += TargetObj_PropertyChanged;
				if (binding.TargetObj is IValidationRuleErrorInfo validateObj && stateChanged)
					validateObj.NotifyRuleChanged(this);
			}

		}


		private bool _disposed;

		private void TargetObj_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (_disposed) return;
			// Only the subscribed names of bindings whose target is the sender count, yet a
			// resulting state change notifies the targets of every binding.
			var otherProps = Bindings.Where(x => ReferenceEquals(x.TargetObj, sender)).SelectMany(x => x.SubscribeProperties).Distinct();
			if (otherProps.Contains(e.PropertyName) && TryRunValidation(out var stateChanged) && stateChanged)
			{
				foreach (var binding in Bindings)
					if (binding.TargetObj is IValidationRuleErrorInfo validateObj)
						validateObj.NotifyRuleChanged(this);

			}

		}
		private bool TryRunValidation(out bool stateChanged)
		{
			try
			{
				var wasError = IsError;
				IsError = !_validationRule();
				stateChanged = wasError != IsError;
			}
			catch
			{
				// A throwing rule leaves IsError at its previous value and reports no change.
				stateChanged = false;
				return false;
			}

			return true;
		}

		#region IDisposable Support
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (_disposed) return;
			if (disposing)
			{
				_handle.Dispose();
				// Detaching each handler stops the target objects from invoking this rule and from
				// holding a reference to it.
				foreach (var binding in Bindings)
					binding.TargetObj.PropertyChanged -= TargetObj_PropertyChanged;
			}

			_disposed = true;
		}
		#endregion

	}
}
