/*
 * Exposes one property of another object through a single Value property, built from a getter
 * delegate and a setter delegate. AttachValidationAndPropertyChanged subscribes to the target's
 * error and change events. It filters them to the chosen property name and raises them again under
 * the name "Value", so a binding on Value sees the target property's validation and updates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace LanvaTro.Common.Collections
{
    public class ObjectConverter<T> : Common.ChangeTracking.PropertyChangedBase, INotifyDataErrorInfo
    {
        private readonly Func<T> _getFunc;
        private readonly Action<T> _setFunc;

        private INotifyDataErrorInfo _validationObject;
        private string _validationPropName;

        public ObjectConverter(Func<T> getFunc, Action<T> setFunc)
        {
            _getFunc = getFunc;
            _setFunc = setFunc;
        }

        /// <summary>
        /// For IDataError pass through
        /// </summary>
        public ObjectConverter<T> AttachValidationAndPropertyChanged(string propName, object targetObj)
        {
            if (targetObj is INotifyDataErrorInfo obj)
            {
                _validationPropName = propName;
                _validationObject = obj;
                // Each call adds new handlers that capture propName, so attaching twice raises
                // every forwarded event twice.
                obj.ErrorsChanged += (sender, args) =>
                {
                    if(args.PropertyName == propName )
                        ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs("Value"));
                };
            }

            if (targetObj is INotifyPropertyChanged pObj)
            {
                pObj.PropertyChanged += (sender, args) =>
                {
                    if (args.PropertyName == propName)
                        NotifyOfPropertyChanged("Value");
                };
            }

            return this;
        }

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        /// <summary>
        /// Reflects the target object's overall HasErrors, not just the attached property; it is
        /// false when nothing has been attached.
        /// </summary>
        public bool HasErrors => _validationObject?.HasErrors ?? false;

        public T Value
        {
            get => _getFunc();
            set
            {
                // The setter delegate runs first, so listeners that read Value on the change event
                // see the new value.
                _setFunc(value);
                NotifyOfPropertyChanged();
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (!HasErrors)
                return new List<string>();

            // Ignores the propertyName argument and always asks for the errors of the attached
            // property.
            return _validationObject?.GetErrors(_validationPropName);
        }
    }
}
