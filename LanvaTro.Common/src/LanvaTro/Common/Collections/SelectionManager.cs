/*
 * Keeps a list of items loaded through a cache, plus a selected item picked from that list, and
 * can tie both to one property of another object's validation. Callers set it up with the chained
 * setters and then call Initialize, or Reinitialize to pass a forced flag to the cache. Initialize
 * fetches the items, orders them, merges them into the existing ListItems and then applies the
 * item selector. AttachValidation must run before Initialize, because the event subscriptions to
 * the validation object are made only there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using LanvaTro.Common.Caching;
using LanvaTro.Common.ChangeTracking;

namespace LanvaTro.Common.Collections
{
	public class SelectionManager<T> : PropertyChangedBase, INotifyDataErrorInfo
	{
		private readonly ICacheService _cacheService;

		private readonly Func<CacheKey> _contextFunc;

		private readonly EventHandler<DataErrorsChangedEventArgs> _errorsChangedEventHandler;
		private readonly Func<Task<IEnumerable<T>>> _objectRetriever;

		private readonly PropertyChangedEventHandler _propertyChangedEventHandler;

		private Func<T, T, bool> _equalityFunc;

		private bool _ignorePropertyChanged;

		private Func<MvvmCollection<T>, T> _itemSelector;

		private Action<T> _onSelectionChangedHandler;

		private Func<IEnumerable<T>, IEnumerable<T>> _orderedListselector;

		private Action<MvvmCollection<T>, IEnumerable<T>, Func<T, T, bool>> _REOCMergeMethod;

		private Func<INotifyDataErrorInfo> _validationObjectFunc = () => null;

		private string _validationPropName;

		public SelectionManager(Func<CacheKey> contextFunc, Func<Task<IEnumerable<T>>> objectRetriever)
		{
			_cacheService = new CacheService(null);

			_contextFunc = contextFunc;
			_objectRetriever = objectRetriever;

			// Default equality used when merging lists and comparing selections; SetEqualityFunc
			// replaces it.
			_equalityFunc = (x, y) => x.Equals(y);

			_orderedListselector = (list) => list;

			// Default merge updates the current collection in place from the fetched items rather
			// than replacing the collection object.
			_REOCMergeMethod =
				(cur, target, mergeFunc) => { cur.SetEqualTo(target, mergeFunc); };

			// Forwards an error change on the watched property as error changes on both
			// SelectedItem and ListItems, so bindings to either one revalidate.
			_errorsChangedEventHandler = (sender, args) => {
				if (args.PropertyName == _validationPropName)
				{
					ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(
						nameof(SelectedItem)
					));

					ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(
						nameof(ListItems)
					));
				}
			};

			_propertyChangedEventHandler = (sender, args) => {
				// Set while the selection-changed handler runs, so a handler that writes the
				// watched property does not start a second selection pass inside the first.
				if (_ignorePropertyChanged)
				{
					return;
				}

				if (args.PropertyName == this._validationPropName)
				{
					RefreshSelectedItem();
				}
			};
		}
		public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;


		/// <summary>
		/// Reports false when no validation object is attached or the function returns null.
		/// </summary>
		public bool HasErrors =>
			_validationObjectFunc.Invoke()
				?.HasErrors ?? false;


		public MvvmCollection<T> ListItems
		{
			// The getter creates an empty collection on first read, so Initialize can merge into
			// it before anything else has been stored.
			get => get(() => new MvvmCollection<T>());
			private set => set(value);
		}

		public T SelectedItem
		{
			get => get();
			set {
				// Equal values return early, so setting the same item again does not raise a
				// change or call the handler.
				if (get() == value)
					return;

				set(value);

				_ignorePropertyChanged = true;
				_onSelectionChangedHandler?.Invoke(value);
				_ignorePropertyChanged = false;
			}
		}

		public SelectionManager<T> AttachValidation(string propName, Func<INotifyDataErrorInfo> targetObjFunc)
		{
			this._validationPropName = propName;
			_validationObjectFunc = targetObjFunc;

			return this;
		}

		public SelectionManager<T> ClearSelected()
		{
			SelectedItem = default(T);

			return this;
		}

		public SelectionManager<T> FirePropertyChanged()
		{
			NotifyOfPropertyChanged(nameof(ListItems));

			NotifyOfPropertyChanged(nameof(SelectedItem));

			return this;
		}

		/// <summary>
		/// The requested property name is ignored: whatever is asked, the errors of the one watched
		/// property are returned, or an empty list when there are none.
		/// </summary>
		public IEnumerable GetErrors(string propertyName)
		{
			if (HasErrors == false)
				return new List<string>();

			return _validationObjectFunc.Invoke()
				?.GetErrors(_validationPropName);
		}


		public Task<SelectionManager<T>> Initialize()
		{
			return Initialize(false);
		}

		/// <summary>
		/// if any fresh population is needed, call this.
		/// </summary>
		public async Task<SelectionManager<T>> Initialize(bool force)
		{
			// Each handler is removed before it is added, so calling Initialize repeatedly leaves
			// only one subscription on the same object.
			if (_validationObjectFunc.Invoke()
				.IsNotNull())
			{
				_validationObjectFunc.Invoke()
						.ErrorsChanged -=
					_errorsChangedEventHandler;

				_validationObjectFunc.Invoke()
						.ErrorsChanged +=
					_errorsChangedEventHandler;


				// The property-changed link is optional and is made only if the validation object
				// also implements INotifyPropertyChanged.
				var validationObject =
					_validationObjectFunc.Invoke() as INotifyPropertyChanged;
				if (validationObject.IsNotNull())
				{
					validationObject.PropertyChanged -=
						_propertyChangedEventHandler;


					validationObject.PropertyChanged +=
						_propertyChangedEventHandler;
				}
			}


			// The cache key is evaluated on every call, so a changed context loads a different
			// list; force is passed through unchanged.
			var items =
				await _cacheService.TryCache(
					_contextFunc.Invoke(),
					_objectRetriever,
					force);

			items = _orderedListselector(items)
				.ToMvvmCollection();

			// The merge fills the same ListItems instance, and the notification after it tells
			// bindings that its contents have changed.
			_REOCMergeMethod(ListItems, items, _equalityFunc);

			NotifyOfPropertyChanged(nameof(ListItems));

			if (_itemSelector.IsNotNull())
			{
				var rightItem = _itemSelector(ListItems);

				// With nothing selected, the selector's choice is taken as is, even when that
				// choice is null.
				if (SelectedItem.IsNull())
				{
					SelectedItem = rightItem;
				}
				else
				{
					// When Equals already matches, the method returns early with the selection
					// unchanged.
					if (SelectedItem.Equals(rightItem))
						return this;

					// A null choice, or one the equality function treats as different, replaces
					// the current selection.
					if (rightItem.IsNull() ||
					    _equalityFunc(SelectedItem, rightItem) == false)
					{
						SelectedItem = rightItem;
					}
				}
			}

			return this;
		}


		/// <summary>
		///     To reset the selected property, and does nothing if a selection method is
		///     not present
		/// </summary>
		public SelectionManager<T> RefreshSelectedItem()
		{
			// Only runs when an item selector is set; it is also called when the validation
			// object's watched property changes.
			if (_itemSelector != null)
				SetSelectedItem(_itemSelector);

			return this;
		}

		public Task<SelectionManager<T>> Reinitialize()
		{
			return Initialize(true);
		}

		/// <summary>
		///     Sets the equality function between the items.
		///     Default : x.Equals(y)
		/// </summary>
		public SelectionManager<T> SetEqualityFunc(Func<T, T, bool> equalityFunc)
		{
			_equalityFunc = equalityFunc;

			return this;
		}

		/// <summary>
		///     Sets the method that picks the selected item from the list.
		/// </summary>
		public SelectionManager<T> SetItemSelector(Func<MvvmCollection<T>, T> itemSelector)
		{
			_itemSelector = itemSelector;

			return this;
		}

		/// <summary>
		///     The orderedListSelelector is for situations where the received
		///     enumerable needs Linq to order it
		///     Enumerable.OrderedBy see: http://linqsamples.com/linq-sorting/orderby
		/// </summary>
		public SelectionManager<T> SetListSelector(Func<IEnumerable<T>, IEnumerable<T>> orderedListselector)
		{
			_orderedListselector = orderedListselector;

			return this;
		}

		/// <summary>
		///     What to do on selection of an item.
		/// </summary>
		public SelectionManager<T> SetOnSelectionChangedHandler(
			Action<T> onSelectionChangedHandler = null)
		{
			_onSelectionChangedHandler = onSelectionChangedHandler;

			return this;
		}

		/// <summary>
		///     This method is used to custom-replace the merge of the received list
		///     into the current list.
		///     Default - MvvmCollection<T>.SetEqualTo(target, equalityFunc);
		/// </summary>
		public SelectionManager<T> SetREOCMergeMethod(
			Action<MvvmCollection<T>, IEnumerable<T>, Func<T, T, bool>> REOCMergeMethod)
		{
			_REOCMergeMethod = REOCMergeMethod;

			return this;
		}

		/// <summary>
		///     Selects the item returned by the given method, or clears the selection
		///     if it returns null
		/// </summary>
		public SelectionManager<T> SetSelectedItem(Func<MvvmCollection<T>, T> selectionMethodOverride)
		{
			var rightItem = selectionMethodOverride(ListItems);

			// A null result clears the selection through ClearSelected, which sets it to
			// default(T).
			if (rightItem is null)
			{
				ClearSelected();
			}
			else
			{
				// An item the equality function treats as matching the current selection is not
				// assigned, so the handler does not fire for an equivalent item.
				if (SelectedItem.IsNull() ||
				    _equalityFunc(rightItem, SelectedItem) == false)
				{
					SelectedItem = rightItem;
				}
			}

			return this;
		}
	}
}
