/*
 * Represents one scan request: the scanned item, where it is going, the intended action, a
 * string-keyed data bag and the transaction options that can be run against it. The constructor
 * resolves its services from the Xamarin.Forms DependencyService. TxnButtons turns each option
 * into a button whose delegate may prompt for an amount, then publishes a spinner event and runs
 * the client call through the execution broker. It then reports the outcome in a dialog and, on a
 * returned result, publishes an event to remove this action. The static factories build a fresh
 * request or carry a previous one forward to the next item scan.
 */
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Events;
using LanvaTro.Common.I18N;
using LanvaTro.Common.Models;
using LanvaTro.Common.XamarinForms.Services;
using PeldeVik.HandHeld.Zebra.Events;
using PeldeVik.HandHeld.Zebra.Services;
using PeldeVik.WebServices;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PeldeVik.HandHeld.Zebra.Models
{
   public class ScanAction
   {
      #region Services

      public readonly IMobileDialogService _dialogService;
      public readonly IExecutionBroker _execBroker;
      public readonly IHandHeldClient _handHeldClient;
      public readonly ITranslationService _translationService;

      private readonly IEventAggregatorService _eventAggregator;
      private readonly IUserStateService _stateService;

      #endregion Services

      /// <summary>
      /// Every instance, including those built by the factories and by CreateRequestFromPrevious,
      /// resolves its own service references here.
      /// </summary>
      public ScanAction()
      {
         _translationService = DependencyService.Resolve<ITranslationService>();
         _execBroker = DependencyService.Resolve<IExecutionBroker>();
         _handHeldClient = DependencyService.Resolve<IHandHeldClient>();
         _dialogService = DependencyService.Resolve<IMobileDialogService>();
         _eventAggregator = DependencyService.Resolve<IEventAggregatorService>();
         _stateService = DependencyService.Resolve<IUserStateService>();
      }

      #region Data Properties

      /// <summary>
      /// Holds values keyed by ScanActionDataItem names through the indexer below. BinTag and the
      /// AdjustAmount prompt both read from it by key, so they depend on those keys having been
      /// filled.
      /// </summary>
      public SerializableDictionary<string, string> Data { get; set; } = new SerializableDictionary<string, string>();

      public List<InformationRequest> InformationRequests { get; set; } = new List<InformationRequest>();

      public List<ProcessedTarget> ProcessedTargets { get; set; } = new List<ProcessedTarget>();

      /// <summary>
      /// Captured when the instance is constructed.
      /// </summary>
      public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.Now;

      /// <summary>
      /// Drives TxnButtons, with one button per entry, so an empty array yields no buttons.
      /// </summary>
      public TxnAction[] TxnOptions { get; set; } = Array.Empty<TxnAction>();

      /// <summary>
      /// Company Id.
      /// </summary>
      public string CompanyId { get; set; }

      /// <summary>
      /// ERP SO Order's ShipStation Id.
      /// </summary>
      public string SOShipStationId { get; set; }

      public string ErrorText { get; set; }
      public bool IsError { get; set; }

      /// <summary>
      /// The action to perform with the scanned item.
      /// </summary>
      public ItemAction ItemAction { get; set; }

      /// <summary>
      /// Display-only properties are excluded from JSON so only the data fields are serialized.
      /// </summary>
      [JsonIgnore]
      public string ItemActionDisplay => _translationService.Translate(ItemAction.ToStringPascalWithSpaces());

      /// <summary>
      /// The scan for the item, which may reference a GTIN, Part Number or other Id.
      /// </summary>
      public string ItemScan { get; set; }

      public bool RequestCompleted { get; set; }

      public string Target { get; set; }

      /// <summary>
      /// The officially scanned target type ie where the item is being transferred to.
      /// </summary>
      public TargetType TargetType { get; set; }

      [JsonIgnore]
      private string _targetDisplay;

      [JsonIgnore]
      public string TargetDisplay
      {
         // Falls back to Target while no separate display text has been set.
         get => _targetDisplay ?? Target;
         set => _targetDisplay = value;
      }

      [JsonIgnore]
      public string TargetTypeDisplay => _translationService.Translate(TargetType.ToStringPascalWithSpaces());

      [JsonIgnore]
      public string ScanActionHeaderDisplay { get; set; }

      /// <summary>
      /// Lazy iterator, so each enumeration creates new TxnButton objects and closures, each
      /// closure capturing its own opt.
      /// </summary>
      [JsonIgnore]
      public IEnumerable<TxnButton> TxnButtons
      {
         get
         {
            foreach (var opt in TxnOptions)
            {
               yield return new TxnButton(opt,
                async () =>
                {
                  _stateService.BumpLastActive();
                  // Guards the finally block so the hide-spinner event is only published after the
                  // show event. Returns from the amount prompt happen before this is set, so they
                  // publish neither event.
                  bool spinnerStarted = false;
                  // This source travels in the spinner event and also goes to both the broker and
                  // the client call, so one cancellation stops the whole operation.
                  var source = new CancellationTokenSource();
                  string spinnerText = await _translationService.TranslateAsync($"Executing {opt} Action, Please Wait");

                  try
                  {
                     var parameters = new List<SerializableKeyValuePair<string, string>>();

                     if (opt == TxnAction.AdjustAmount)
                     {
                        string title = await _translationService.TranslateAsync("Enter Amount");

                        string msg = await _translationService.TranslateAsync("Enter the amount you wish to adjust.");

                        // Numeric prompt prefilled with the current Quantity entry from Data.
                        string input = await _dialogService.DisplayPromptAsync(title, msg, "OK", "Cancel", null, -1, Keyboard.Numeric, Data[ScanActionDataItem.Quantity.ToString()]);

                        // A null input means the prompt was cancelled, so it returns silently. An
                        // empty or unparsable input instead shows an error.
                        if (input is null) return;
                        _stateService.BumpLastActive();
                        if (input.IsNotNullOrEmpty() && decimal.TryParse(input, out decimal adjustAmount))
                        {
                           // The parsed value is sent back as text formatted with the current
                           // culture, under the parameter name EnteredAmount.
                           parameters.Add(new SerializableKeyValuePair<string, string>("EnteredAmount", adjustAmount.ToString()));
                        }
                        else
                        {
                           string error = await _translationService.TranslateAsync("Entered amount was not valid");

                           await _dialogService.ShowError(error);

                           return;
                        }
                     }

                     spinnerStarted = true;
                     await _eventAggregator.PublishAsync(new TxnExecutionEvent(true, spinnerText, source));

                     Trace.WriteLine($"Calling ProcessTxnAction with TokenSource Cancellation Requested value: {source.Token.IsCancellationRequested}");

                     // The client call runs through the broker, and its outcome is read from
                     // txnResult.IsError and txnResult.Content below.
                     var txnResult = await _execBroker.TryBackgroundExecute(() => _handHeldClient.ProcessTxnActionAsync(new TxnActionContext(opt, this, parameters.ToArray()), source.Token), cToken:source.Token);

                     // If the token was cancelled while the call ran, no result dialog is shown,
                     // but the finally block still hides the spinner.
                     if (source.Token.IsCancellationRequested)
                     {
                        Trace.WriteLine("Cancelling ProcessTxnAction");
                        return;
                     }

                     // A failure reported by the broker shows the exception message and publishes
                     // no remove event, so the action stays in place for another try.
                     if (txnResult.IsError)
                     {
                        Trace.WriteLine(txnResult.Exception.ToString());
                        string text = await _translationService.TranslateAsync(txnResult.Exception?.Message);

                        await _dialogService.ShowError(text);
                     }
                     else
                     {
                        // On success the translated template's {0} is filled with the spaced
                        // action name, an alert is shown and the action is removed.
                        if (txnResult?.Content?.IsError == false)
                        {
                           string success = await _translationService.TranslateAsync("{0} was successfull!");

                           string title = string.Format(success, opt.ToStringPascalWithSpaces());
                           string okText = await _translationService.TranslateAsync("Ok");

                           await _dialogService.DisplayAlert("Success", title, okText);

                           await _eventAggregator.PublishAsync(new ScanActionRemoveEvent(this));
                        }
                        else if (txnResult.Content.IsError)
                        {
                           string text = await _translationService.TranslateAsync(txnResult.Content.ErrorText);

                           await _dialogService.ShowError(text);

                           await _eventAggregator.PublishAsync(new ScanActionRemoveEvent(this));
                        }
                     }
                  }
                  finally
                  {
                     if (spinnerStarted)
                     {
                        Trace.WriteLine("ProcessTxn Finally Block. Publish TxnEvent to cancel spinner.");
                        // The source is cancelled once the work has ended, before the hide event
                        // is published with that same source.
                        source.Cancel();
                        _stateService.BumpLastActive();
                        await _eventAggregator.PublishAsync(new TxnExecutionEvent(false, spinnerText, source));
                     }
                  }
               });
            }
         }
      }

      /// <summary>
      /// Pairs a display title with the delegate built in TxnButtons. Its constructor is internal,
      /// so code outside this assembly cannot create one.
      /// </summary>
      public class TxnButton
      {
         internal TxnButton(TxnAction action, Func<Task> execute)
         {
            Title = action.ToStringPascalWithSpaces();
            Execute = execute;
         }

         public Func<Task> Execute { get; private set; }
         public string Title { get; private set; }
      }

      /// <summary>
      /// Optional fill level, set only by the second CreateNewRequest overload and carried over by
      /// CreateRequestFromPrevious.
      /// </summary>
      public decimal? PercentFull { get; set; }

      [JsonIgnore]
      public string BinTag => this.Data["BinTag"];

      /// <summary>
      /// Uses the enum member's name as the Data key, so this[ScanActionDataItem.Quantity] and
      /// Data["Quantity"] read and write the same entry.
      /// </summary>
      [JsonIgnore]
      internal string this[ScanActionDataItem dataItem]
      {
         get => this.Data[dataItem.ToString()];
         set => this.Data[dataItem.ToString()] = value;
      }

      #endregion Data Properties

      /// <summary>
      /// Leaves PercentFull null. ItemAction defaults to Unknown when no action is passed.
      /// </summary>
      public static ScanAction CreateNewRequest(string companyId
          , string SOShipStationId
          , string item
          , string target
          , ItemAction itemAction = ItemAction.Unknown)
      {
         return new ScanAction
         {
            CompanyId = companyId,
            SOShipStationId = SOShipStationId,
            ItemScan = item,
            Target = target,
            TargetDisplay = target,
            ItemAction = itemAction
         };
      }

      /// <summary>
      /// Same as the overload above but also records the fill percentage.
      /// </summary>
      public static ScanAction CreateNewRequest(string companyId
          , string SOShipStationId
          , string item
          , string target
          , decimal pctFull
          , ItemAction itemAction = ItemAction.Unknown)
      {
         return new ScanAction
         {
            CompanyId = companyId,
            SOShipStationId = SOShipStationId,
            ItemScan = item,
            Target = target,
            TargetDisplay = target,
            ItemAction = itemAction,
            PercentFull = pctFull
         };
      }

      /// <summary>
      /// Builds the next request from an earlier one, for a new item scan.
      /// </summary>
      public static ScanAction CreateRequestFromPrevious(ScanAction action, string item, bool retainData)
      {
         // Starts from the copy that Apply makes of the source, then replaces the parts that must
         // not be shared.
         var req = new ScanAction().Apply(action);
         // A new list is built so that the source action's list is never modified through the
         // copy.
         req.InformationRequests = new List<InformationRequest>();

         // When retainData is false, the collected data is discarded by giving the copy an empty
         // dictionary.
         if (!retainData)
         {
            req.Data = new SerializableDictionary<string, string>();
         }

         foreach (var info in action.InformationRequests)
         {
            // Only tagged information requests are carried over, each as a copy made by Apply.
            // Untagged ones are dropped.
            if (info.Tag != null)
            {
               req.InformationRequests.Add(new InformationRequest().Apply(info));
            }
         }

         req.ItemScan = item;
         // The new item scan starts over as not completed. PercentFull is taken directly from the
         // source action.
         req.RequestCompleted = false;
         req.PercentFull = action.PercentFull;
         return req;
      }
   }
}
