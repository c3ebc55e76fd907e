using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using LanvaTro.Common.Models;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json;

namespace LanvaTro.Common.ChangeTracking {
    public class PropertyChangedBase : INotifyPropertyChanged, IDisposable {
        #region Declared Variables

        private readonly ConcurrentDictionary<string, List<string>> _notifyOtherProperties = new ConcurrentDictionary<string, List<string>>();

        // Keep track of order of changes so that undo can revert to previous values
        private Stack<string> _changedProperties;

        private bool _disposed;
        private SafeHandle _handle;

        // Records subscriptions to PropertyChanged events of target objects
        private ConcurrentBag<string> _otherObjectSubscriptions;

        // Keep track of the state of all properties used in the derived class
        private Dictionary<string, PropertyValueState> _propertyState;

        #endregion

        #region Constructor

        public PropertyChangedBase() {
            _handle = new SafeFileHandle(IntPtr.Zero, false);
            _changedProperties = new Stack<string>();
            _propertyState = new Dictionary<string, PropertyValueState>();
            _otherObjectSubscriptions = new ConcurrentBag<string>();
        }

        ~PropertyChangedBase() {
            Dispose(false);
        }

        #endregion

        #region Public Methods

        public PropertyChangedBase ClearDirtyFlag(string propertyName) {
            return MarkCurrentValueAsOriginalValue(propertyName);
        }

        /// <summary>
        /// Call this method to mark all tracked values as clean.
        /// Optionally, you can specify fields to clear, letting other changes be determined
        /// by tracked values.
        /// </summary>
        public virtual PropertyChangedBase ClearDirtyFlags(params string[] inParams) {
            if (inParams.Any()) {
                _propertyState.Values.Where(x => inParams.Contains(x.PropertyName)).ToList().ForEach(x => { x.ClearChangeHistory(); });
            } else {
                MarkCurrentValuesAsOriginalValues();
            }

            return this;
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Use this method to tell the tracker this property is not a field we need to track
        /// This will stop it from being reported as dirty or included in GetPublicChanges
        /// For example, calculated fields shouldn't be tracked
        /// </summary>
        public virtual PropertyChangedBase DoNotTrack([CallerMemberName] string propertyName = null) {
            if (_propertyState.TryGetValue(propertyName, out PropertyValueState val)) {
                val.DoNotTrack = true;
            } else {
                object defaultValue = GetDefault(GetType().GetProperty(
                                                        propertyName,
                                                        BindingFlags.NonPublic
                                                      | BindingFlags.Public
                                                      | BindingFlags.Instance
                                                       )
                                                 .PropertyType);

                _propertyState[propertyName] = new PropertyValueState(propertyName, defaultValue, true);
            }

            OnPropertyChanged(propertyName);
            return this;
        }

        public T GetAndSubscribeTo<T>(Expression<Func<T>> selectorExpression, PropertyChangedBase targetObj = null, [CallerMemberName] string propertyName = null) {
            targetObj = targetObj ?? this;

            // Get property name from expression
            if (!(selectorExpression.Body is MemberExpression body)) {
                throw new ArgumentException("The body must be a member expression");
            }

            SubscribeToOtherProperties(new List<string> { body.Member.Name }, targetObj, propertyName);

            PropertyInfo prop = targetObj.GetType().GetProperty(body.Member.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (prop.IsNull()) {
                throw new Exception("Could not find property " + GetType().Name + "." + body.Member.Name);
            }

            return (T)prop.GetValue(targetObj);
        }

        public object GetDefault(Type t) {
            return GetType().GetMethod(nameof(GetDefaultGeneric)).MakeGenericMethod(t).Invoke(this, null);
        }

        public T GetDefaultGeneric<T>() {
            return default;
        }

        /// <summary>
        /// Get the changed values of all public properties
        /// </summary>
        public List<SerializableKeyValuePair<string, object>> GetPublicChanges() {
            var retVal = new List<SerializableKeyValuePair<string, object>>();
            foreach (KeyValuePair<string, PropertyValueState> kvp in _propertyState.Where(x => x.Value.IsDirty)) {
                if (GetType().GetProperty(kvp.Key).IsNotNull()) {
                    retVal.Add(new SerializableKeyValuePair<string, object>(kvp.Key, kvp.Value.Value));
                }
            }

            return retVal;
        }

        public PropertyChangedBase MarkCurrentValueAsOriginalValue(string propertyName) {
            if (_propertyState.TryGetValue(propertyName, out PropertyValueState val)) {
                val.ClearChangeHistory();
            }

            return this;
        }

        public virtual PropertyChangedBase MarkCurrentValuesAsOriginalValues() {
            _propertyState.Values.ToList().ForEach(x => { x.ClearChangeHistory(); });
            _changedProperties.Clear();
            return this;
        }

        public PropertyChangedBase NotifyPropertiesChanged(params string[] inPropertyNames) {
            if (inPropertyNames.IsNotNull() && inPropertyNames.Any()) {
                inPropertyNames.ToList().ForEach(x => { NotifyOfPropertyChanged(x); });
            } else {
                GetType().GetProperties().ToList().ForEach(x => { NotifyOfPropertyChanged(x.Name); });
            }

            return this;
        }

        [OnDeserialized]
        public void OnDeserializedMethod(StreamingContext context) {
            MarkCurrentValuesAsOriginalValues();
        }

        /// <summary>
        /// Reverts all tracked values to their original values
        /// </summary>
        public PropertyChangedBase RevertAllToOriginalValues() {
            _changedProperties.Clear();
            _propertyState.Values.ToList().ForEach(x => {
                x.Revert();
                NotifyOfPropertyChanged(x.PropertyName);
            });

            return this;
        }

        public PropertyChangedBase RevertPropertyToOriginalValues(string propertyName) {
            if (_propertyState.TryGetValue(propertyName, out PropertyValueState val)) {
                val.Revert();
                NotifyOfPropertyChanged(propertyName);
            }

            return this;
        }

        public void UndoLastChange() {
            if (_changedProperties.Any()) {
                string last = _changedProperties.Pop();
                if (_propertyState.TryGetValue(last, out PropertyValueState val)) {
                    val.Undo();
                    NotifyOfPropertyChanged(last);
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// A list of all properties that have changed and do not match the original value
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        [XmlIgnore]
        public List<string> DirtyProperties {
            get { return _propertyState.Where(x => x.Value.IsDirty).Select(x => x.Key).ToList(); }
        }

        /// <summary>
        /// Tells us whether or not this object is "dirty"
        /// Dirty just means at least one of it's properties has changed
        /// since the last time we called MarkCurrentValuesAsOriginalValues
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        [XmlIgnore]
        public virtual bool IsDirty {
            get { return _propertyState.Values.Any(x => x.IsDirty); }
        }

        /// <summary>
        /// Retrieves a readonly collection of modified values that are currently being tracked by the object.
        /// </summary>
        [IgnoreDataMember]
        [JsonIgnore]
        [XmlIgnore]
        public ReadOnlyCollection<IPropertyValueState> ValueStates {
            get { return _propertyState.Values.Where(x => x.IsDirty).ToList<IPropertyValueState>().AsReadOnly(); }
        }

        #endregion

        #region Public Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Disposable Pattern

        protected virtual void Dispose(bool disposing) {
            if (_disposed) {
                return;
            }

            if (disposing) {
                // Dispose other managed resources.
                _handle.Dispose();

                _propertyState?.Select(x => x.Key)
                              .ToList()
                              .ForEach(x => { _propertyState.Remove(x); });

                _propertyState = null;
            }

            _disposed = true;
        }

        #endregion

        #region PropertyValueState class
        protected class PropertyValueState : IPropertyValueState {
            /// <summary>
            /// Keeps track of changes that can be redone
            /// </summary>
            private Stack<dynamic> _redoValues = new Stack<dynamic>();

            /// <summary>
            /// Keeps track of changes that are undoable
            /// </summary>
            private Stack<dynamic> _values = new Stack<dynamic>();

            /// <summary>
            /// Indicates a value whose change history has never been cleared
            /// </summary>
            public bool IsNew { get; private set; } = true;

            public PropertyValueState(string propertyName) {
                PropertyName = propertyName;
            }

            public PropertyValueState(string propertyName, object value, bool doNotTrack = false) {
                PropertyName = propertyName;
                _values.Push(value);
                DoNotTrack = doNotTrack;
            }

            public bool DoNotTrack { get; internal set; }

            public bool IsDirty {
                get { return !DoNotTrack && (IsNew || OriginalValue != Value); }
            }

            public dynamic OriginalValue => _values.Last();

            public string PropertyName { get; private set; }

            /// <summary>
            /// Gets or sets the current value of the property being tracked
            /// </summary>
            public dynamic Value {
                get { return _values.First(); }
                set {
                    if (ValueType.IsNotNull() && (ValueType.IsValueType || (ValueType.IsGenericType && ValueType.GetGenericTypeDefinition() != typeof(Nullable<>)))) {
                        if (value == null || !value.Equals(_values.First())) {
                            _values.Push(value);
                            _redoValues.Clear();
                        }
                    } else if ((value == null && _values.FirstOrDefault() != null) || (value != null && !value.Equals(_values.First()))) {
                        _values.Push(value);
                        _redoValues.Clear();
                    }
                }
            }

            /// <summary>
            /// List of all values that have been assigned to this property value state
            /// </summary>
            public ReadOnlyCollection<object> ValueHistory => _values.ToList().AsReadOnly();

            /// <summary>
            /// Gets the Property type (Int32, DateTime, Double, etc)
            /// </summary>
            [JsonIgnore]
            public Type ValueType => Value?.GetType();

            /// <summary>
            /// Clears all history, keeping only the current value
            /// </summary>
            public void ClearChangeHistory() {
                if (_values.Count() > 1) {
                    object currvalue = Value;
                    _values.Clear();
                    _values.Push(currvalue);
                }

                IsNew = false;
            }

            /// <summary>
            /// Redo a change we undid
            /// </summary>
            public void Redo() {
                if (_redoValues.Count() > 0) {
                    _values.Push(_redoValues.Pop());
                }
            }

            /// <summary>
            /// Remove all changes made to this property
            /// </summary>
            public void Revert() {
                if (_values.Count() > 1) {
                    object original = OriginalValue;
                    _values.Clear();
                    _values.Push(original);
                }
            }

            /// <summary>
            /// Undo a change made to this property by popping the stack.
            /// </summary>
            public void Undo() {
                if (_values.Count() > 1) {
                    _redoValues.Push(_values.Pop());
                }
            }
        }

        #endregion

        #region IPropertyValueState interface

        public interface IPropertyValueState {
            bool IsDirty { get; }

            object OriginalValue { get; }

            string PropertyName { get; }

            ReadOnlyCollection<object> ValueHistory { get; }

            Type ValueType { get; }

            void ClearChangeHistory();

            void Redo();

            void Revert();

            void Undo();
        }

        #endregion

        #region Functions

        /// <summary>
        /// Get the value of the property with this name from the inner collection. If it doesn't exist, it will be created with a default value.
        /// </summary>
        protected virtual dynamic get(Func<dynamic> defaultFunc = null, [CallerMemberName] string propertyName = null) {
            if (_propertyState.TryGetValue(propertyName, out PropertyValueState val)) {
                return val.Value ?? GetDefault(GetType().GetProperty(
                                                   propertyName,
                                                   BindingFlags.NonPublic
                                                 | BindingFlags.Public
                                                 | BindingFlags.Instance
                                                  )
                                                 .PropertyType);
            } else {
                // Make sure there is a value
                dynamic retVal = defaultFunc?.Invoke()
                              ?? GetDefault(GetType().GetProperty(
                                                propertyName,
                                                BindingFlags.NonPublic
                                              | BindingFlags.Public
                                              | BindingFlags.Instance
                                               )
                                             .PropertyType);
                _propertyState[propertyName] = new PropertyValueState(propertyName, retVal);
                return retVal;
            }
        }

        protected dynamic Get(Func<dynamic> defaultFunc = null, [CallerMemberName] string propertyName = null) => get(defaultFunc, propertyName);

        protected T Get<T>(Func<T> defaultFunc = null, [CallerMemberName] string propertyName = null) => (T)get(defaultFunc == null ? null : new Func<dynamic>(() => defaultFunc()), propertyName);

        protected PropertyChangedBase Set(dynamic value, [CallerMemberName] string propertyName = null) => set(value, propertyName);

        protected PropertyChangedBase Set<T>(T value, Expression<Func<T>> selectorExpression) => set(value, ((MemberExpression)selectorExpression.Body).Member.Name);

        /// <summary>
        /// Invoke PropertyChanged event using compiler supplied name or name from a lambda expression
        /// </summary>
        protected virtual PropertyChangedBase NotifyOfPropertyChanged<T>(Expression<Func<T>> selectorExpression) {
            // Get property name from expression
            if (!(selectorExpression.Body is MemberExpression body)) {
                throw new ArgumentException("The body must be a member expression");
            }

            return OnPropertyChanged(body.Member.Name);
        }

        /// <summary>
        /// Invokes PropertyChanged event using compiler supplied name
        /// </summary>
        protected virtual PropertyChangedBase NotifyOfPropertyChanged([CallerMemberName] string propertyName = null) {
            return OnPropertyChanged(propertyName);
        }

        protected virtual PropertyChangedBase set(dynamic value, [CallerMemberName] string propertyName = null) {
            set_WithoutNotify((object)value, propertyName);
            OnPropertyChanged(propertyName);
            return this;
        }

        protected virtual PropertyChangedBase set_WithoutNotify(dynamic value, [CallerMemberName] string propertyName = null) {
            if (_propertyState.TryGetValue(propertyName, out PropertyValueState val)) {
                int recorded = val.ValueHistory.Count;
                val.Value = value;
                // An unchanged value records nothing, so there is no change for UndoLastChange to take back
                if (val.ValueHistory.Count > recorded) {
                    _changedProperties.Push(propertyName);
                }
            } else {
                _propertyState[propertyName] = new PropertyValueState(propertyName, value);
                _changedProperties.Push(propertyName);
            }

            return this;
        }

        /// <summary>
        /// Set's the private property, then notifies.  Example... set with validation that does not fire... not showing in UI
        /// </summary>
        protected virtual PropertyChangedBase SetPropertyAndNotify<T>(Expression<Func<T>> selectorExpression, object value, params Expression<Func<T>>[] notifyAdditionalselectorExpressions) {
            // Get property name from expression
            if (!(selectorExpression.Body is MemberExpression body)) {
                throw new ArgumentException("The body must be a member expression");
            }

            SetPropertyAndNotify(body.Member.Name, value);

            if (notifyAdditionalselectorExpressions.IsNotNull()) {
                notifyAdditionalselectorExpressions.Select(x => x.Body as MemberExpression).Where(x => x.IsNotNull()).ToList().ForEach(x => OnPropertyChanged(x.Member.Name));
            }

            return this;
        }

        /// <summary>
        /// Set's the private property, then notifies.  Example... set with validation that does not fire... not showing in UI
        /// </summary>
        protected virtual PropertyChangedBase SetPropertyAndNotify(string propertyName, object value, params string[] notifyAdditionalPropertyNames) {
            GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(this, value);

            OnPropertyChanged(propertyName);

            if (notifyAdditionalPropertyNames.IsNotNull()) {
                notifyAdditionalPropertyNames.ToList().ForEach(x => OnPropertyChanged(x));
            }

            return this;
        }

        /// <summary>
        /// Tells us to pass along changes, where the targetObj.otherProperty changes so do we
        /// </summary>
        /// <param name="otherProperties"></param>
        /// <param name="targetObj"></param>
        /// <param name="propertyName"></param>
        protected PropertyChangedBase SubscribeToOtherProperties(List<string> otherProperties, PropertyChangedBase targetObj = null, [CallerMemberName] string propertyName = null) {
            targetObj = targetObj ?? this;

            if (targetObj.Equals(this)) {
                if (!_notifyOtherProperties.ContainsKey(propertyName)) {
                    _notifyOtherProperties[propertyName] = otherProperties;
                } else {
                    _notifyOtherProperties[propertyName].AddRange(otherProperties.Where(x => !_notifyOtherProperties[propertyName].Contains(x)));
                }
            } else {
                string subscription = $"{targetObj.GetHashCode()}_{string.Join(",", otherProperties)}_{propertyName}";
                if (!_otherObjectSubscriptions.Contains(subscription)) {
                    targetObj.PropertyChanged += (s, args) => {
                        if (otherProperties.Contains(args.PropertyName)) {
                            NotifyOfPropertyChanged(propertyName);
                        }
                    };

                    _otherObjectSubscriptions.Add(subscription);
                }
            }

            return this;
        }

        private PropertyChangedBase OnPropertyChanged(string name, List<string> alreadyNotified = null) {
            alreadyNotified = alreadyNotified ?? new List<string>();

            if (!alreadyNotified.Contains(name)) {
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
                alreadyNotified.Add(name);
            } else {
                return this;
            }

            // Call any notifications for other properties that are supposed to notify
            // if the homolog property has changed
            foreach (string prop in _notifyOtherProperties.Where(x => x.Value.Contains(name)).Select(x => x.Key)) {
                OnPropertyChanged(prop, alreadyNotified);
            }

            return this;
        }

        #endregion
    }
}
