/*
 * Keeps the signed-in user's session. Authenticate signs in against the saved server and picks a
 * company and an SO ship station, asking the user when there are several. It then loads the idle
 * logout limit and the permissions, and marks the user logged in only when both selections exist.
 * A 10-second timer compares the last activity stamp with that limit and logs out once it is
 * exceeded. Scan actions arriving through subscribed events form a capped history that is cleared
 * when Authenticate runs to its end and on every company change.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LanvaTro.Common.ErrorHandling;
using LanvaTro.Common.Events;
using Xamarin.Essentials;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Events;
using LanvaTro.Common.I18N;
using PeldeVik.WebServices;
using Timer = System.Timers.Timer;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;
using LanvaTro.Common.XamarinForms.Services;
using LanvaTro.Common.XamarinForms.Models;
using PeldeVik.HandHeld.Zebra.ViewModels;

namespace PeldeVik.HandHeld.Zebra.Services
{
    public partial class UserStateService : IUserStateService, IHandleEvent<ScanActionSuccessEvent>, IHandleEvent<ScanActionRemoveEvent>
    {
        /// <summary>
        /// Permission names loaded for the selected company; HasActionPermission matches ItemAction
        /// names against them exactly, case included.
        /// </summary>
        IList<string> _activePermissions = new List<string>();
        readonly IMobileDialogService _dialogService;
        readonly IExecutionBroker _execBroker;

        readonly IHandHeldClient _handHeldClient;
        /// <summary>
        /// Reassigned rather than trimmed in place by HandleEvent, so it never holds more than the
        /// 100 newest actions.
        /// </summary>
        List<ScanAction> _historyActions = new List<ScanAction>();

        /// <summary>
        /// The actions GetLastItemAction counts as item actions; any other ScanAction kind is
        /// skipped when finding the latest one.
        /// </summary>
        readonly List<ItemAction> ItemActions = new List<ItemAction>
        {
            ItemAction.Move,
            ItemAction.Dump,
            ItemAction.Ship,
            ItemAction.TransferShip
        };

        JwtSecurityToken _jwt;
        DateTimeOffset _lastActiveTimestamp = DateTimeOffset.Now;
        /// <summary>
        /// Idle minutes before automatic logout; stays 10 until Authenticate loads the company's
        /// value, and zero or less turns the timer check off.
        /// </summary>
        int _logoutMinutes = 10;
        readonly Timer _logoutTimer;
        readonly INavigationService _navigationService;
        readonly ITranslationService _translationService;

        readonly ISetLoginWebApiConfiguration _webConfig;

        public UserStateService(IHandHeldClient handHeldClient, ISetLoginWebApiConfiguration webConfig,
            IExecutionBroker execBroker, IMobileDialogService dialogService, ITranslationService translationService,
            IEventAggregatorService eventAggregatorService, INavigationService navigationService, IApplication application)
        {
            _application = application;
            _navigationService = navigationService;
            _translationService = translationService;
            _dialogService = dialogService;
            _execBroker = execBroker;
            _webConfig = webConfig;
            _handHeldClient = handHeldClient;
            // This subscription is what routes ScanActionSuccessEvent and ScanActionRemoveEvent
            // into the HandleEvent methods below.
            eventAggregatorService.Subscribe(this);
            // Checks for inactivity every 10000 ms, so a logout can come up to about 10 seconds
            // after the limit passes; Elapsed is raised on a background thread.
            _logoutTimer = new Timer(10000d);
            _logoutTimer.Elapsed += _logoutTimer_Elapsed;
            _logoutTimer.Start();
        }

        public bool IsLoggedIn { get; private set; }
        public IList<IdNameItem> UsersCompanies { get; private set; } = new List<IdNameItem>();
        public IList<IdNameItem> UsersSOShipStations { get; private set; } = new List<IdNameItem>();

        public IdNameItem SelectedCompany
        {
            // SingleOrDefault throws if two companies share the selected Id, and gives null before
            // any company is chosen.
            get { return UsersCompanies.SingleOrDefault(x => x.Id == SelectedCompanyId); }
        }

        public IdNameItem SelectedSOShipStation
        {
            get { return UsersSOShipStations.SingleOrDefault(x => x.Id == SelectedSOShipStationId); }
        }

        public string SelectedCompanyId { get; private set; }
        public string SelectedSOShipStationId { get; private set; }

        public async Task<bool> Authenticate(string username, string password, string uri, SpinnerContext context)
        {
            var ret = false;

            try
            {
                // Falls back to a placeholder name when no server has been saved under the
                // ServerName preference.
                var serverName = Preferences.Get(PreferenceKeys.ServerName, "<EnterServer>");
                _webConfig.SetLoginCredential(username, password, serverName);

                // The token is checked before the response is looked at, so a cancelled login
                // returns false before any error or choice is shown.
                var response = await _execBroker.TryBackgroundExecute(() => _handHeldClient.GetUserCompanyListAsync(context.Token),
                        null, true, context.Token);

                if (context.Token.IsCancellationRequested)
                    return false;

                // Proceeds only for a successful, non-empty list; an empty list shows the "No
                // companies" message, and other failures fall through to clear history and return
                // false.
                if (response.DisplayErrorToUser(this).IsSuccess && response.Content.IsNotNull() && response.Content.Any())
                {
                    UsersCompanies = response.Content;
                    // A single company is selected without asking.
                    if (UsersCompanies.Count == 1)
                        SelectedCompanyId = UsersCompanies.First().Id;
                    else
                    {
                        var choice = await _dialogService.DisplayActionSheet(
                            await _translationService.TranslateAsync("Choose a company"),
                            await _translationService.TranslateAsync("Cancel"),
                            null, UsersCompanies.Select(x => x.Name).ToArray());

                        // The choice is matched back by name, so with duplicate names the first
                        // one wins; a cancelled sheet matches no company and ends the login with
                        // false.
                        SelectedCompanyId = UsersCompanies.FirstOrDefault(x => x.Name == choice)?.Id;
                        if (SelectedCompanyId.IsNullOrEmpty())
                            return false;
                    }

                    // Guid.Parse throws for an Id that isn't a GUID; that exception lands in the
                    // catch block below and is reported as an authentication failure.
                    var shipStationsResponse = await _execBroker.TryBackgroundExecute(() =>
                            _handHeldClient.GetUserSOShipStationListAsync(Guid.Parse(SelectedCompanyId), context.Token),
                        null, true, context.Token);

                    if (context.Token.IsCancellationRequested)
                        return false;

                    // When this list fails or is empty, SelectedSOShipStationId keeps whatever
                    // value it already had, and the final check decides on that value.
                    if (shipStationsResponse.DisplayErrorToUser(this).IsSuccess && shipStationsResponse.Content.IsNotNull() &&
                        shipStationsResponse.Content.Any())
                    {
                        UsersSOShipStations = shipStationsResponse.Content;
                        if (UsersSOShipStations.Count == 1)
                            SelectedSOShipStationId = UsersSOShipStations.First().Id;
                        else
                        {
                            var shipstationChoice = await _dialogService.DisplayActionSheet(
                                await _translationService.TranslateAsync("Choose a SO Ship Station"),
                                await _translationService.TranslateAsync("Cancel"), null,
                                UsersSOShipStations.Select(x => x.Name).ToArray());

                            // Unlike the company choice, cancelling here doesn't return early: the
                            // Id becomes null and the login later completes with false.
                            SelectedSOShipStationId = UsersSOShipStations.FirstOrDefault(x => x.Name ==
                                shipstationChoice)?.Id;
                        }
                    }

                    // These two calls don't go through the broker, so any exception they throw
                    // also goes to the catch block.
                    _logoutMinutes = await _handHeldClient.GetInactiveLogoutTimeAsync(Guid.Parse(SelectedCompany.Id));
                    _activePermissions = await _handHeldClient.GetPermissionsAsync(Guid.Parse(SelectedCompany.Id));
                    BumpLastActive();
                    // Both selections are required: for example, a chosen company with a cancelled
                    // ship station gives ret false and IsLoggedIn false, even though the
                    // permissions were loaded.
                    ret = (SelectedCompanyId.IsNotNullOrEmpty() && SelectedSOShipStationId.IsNotNullOrEmpty());
                    IsLoggedIn = ret;
                }
                else
                {
                    if (response.Content.IsNotNull() && response.Content.Count() == 0)
                    {
                        await _dialogService.ShowError($"No companies assigned to this user", null);
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                await _dialogService.ShowError("Failed to Authenticate with the server", e);
                return false;
            }

            // Reached only when no early return happened, so a cancelled or failed selection
            // leaves the previous history in place.
            _historyActions.Clear();
            return ret;
        }

        /// <summary>
        /// The logout timer measures idle time from this stamp, which Authenticate also sets on
        /// sign-in.
        /// </summary>
        public void BumpLastActive()
        {
            _lastActiveTimestamp = DateTimeOffset.Now;
        }

        public async Task<bool> ChangeCompany()
        {
            // Offers every company except the current one, so the sheet is empty when the user has
            // only one.
            var choice = await _dialogService.DisplayActionSheet(
                await _translationService.TranslateAsync("Choose a company"),
                await _translationService.TranslateAsync("Cancel"),
                null, UsersCompanies.Where(x => x.Id != SelectedCompanyId).Select(x => x.Name).ToArray());

            var ret = UsersCompanies.FirstOrDefault(x => x.Name == choice)?.Id;

            // A cancelled sheet gives null, which keeps the current company and makes the method
            // return false.
            SelectedCompanyId = ret ?? SelectedCompanyId;
            // The history is cleared even when the choice was cancelled.
            _historyActions.Clear();
            return ret.IsNotNullOrEmpty();
        }

        public async Task<bool> ChangeSOShipStation()
        {
            // Same pattern as ChangeCompany, applied to ship stations, but the scan history is
            // left intact.
            var choice = await _dialogService.DisplayActionSheet(
                await _translationService.TranslateAsync("Choose a SO Ship Station"),
                await _translationService.TranslateAsync("Cancel"),
                null, UsersSOShipStations.Where(x => x.Id != SelectedSOShipStationId).Select(x => x.Name).ToArray());

            var ret = UsersSOShipStations.FirstOrDefault(x => x.Name == choice)?.Id;

            SelectedSOShipStationId = ret ?? SelectedSOShipStationId;
            return ret.IsNotNullOrEmpty();
        }

        public List<ScanAction> GetHistoricalActions()
        {
            // Returns a new newest-first list, so callers can't change the stored history through
            // it.
            return _historyActions.OrderByDescending(x => x.Timestamp).ToList();
        }

        public ScanAction GetLastItemAction()
        {
            // Null when the history holds no Move, Dump, Ship or TransferShip action.
            return _historyActions.Where(x => ItemActions.Contains(x.ItemAction)).OrderByDescending(x => x.Timestamp)
                .FirstOrDefault();
        }

        public Task HandleEvent(ScanActionSuccessEvent eventData)
        {
            // Actions with no processed targets are not recorded.
            if (eventData.ScanAction.ProcessedTargets.Count() > 0)
            {
                _historyActions.Add(eventData.ScanAction);
                // Keeps the 100 newest by Timestamp: adding a 101st drops whichever is oldest,
                // which can be the new action itself if its timestamp is the earliest.
                _historyActions = _historyActions.OrderByDescending(x => x.Timestamp).Take(100).ToList();
            }

            return Task.CompletedTask;
        }

        public Task HandleEvent(ScanActionRemoveEvent eventData)
        {
            // Removes by the list's equality check; an action that isn't in the history is
            // ignored.
            _historyActions.Remove(eventData.ScanAction);
            return Task.CompletedTask;
        }

        public bool HasActionPermission(ItemAction action)
        {
            // Compares the enum member name, so ItemAction.Ship is checked as "Ship".
            return _activePermissions.Contains(action.ToString());
        }

        public bool HasFeature(Feature feature)
        {
            // Without a token set through SetCurrentJwt, no feature is enabled.
            if (_jwt == null)
                return false;

            // Matches the claim value to the enum name, ignoring case.
            return _jwt.Claims.Any(x => x.Type == "LanvaTro.Envio.AllowedFeature" &&
                                        x.Value.ToLower() == feature.ToString().ToLower());
        }

        public async Task Logout()
        {
            // Cleared first so that later timer ticks don't call Logout again while navigation is
            // pending.
            IsLoggedIn = false;
            // Navigation is queued on the UI thread because the timer calls this from a background
            // thread; the returned task completes without waiting for the login page.
            MainThread.BeginInvokeOnMainThread(async () =>
            {
                await _navigationService.PresentAsNavigatableMainPage(await Xamarin.Forms.DependencyService.Resolve<LoginViewModel>().InitializeAsync());
            });
        }

        public void SetCurrentJwt(JwtSecurityToken jwt)
        {
            _jwt = jwt;
        }

        async void _logoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Zero or negative minutes disable automatic logout, and nothing happens while no one
            // is logged in.
            if (_logoutMinutes > 0 && IsLoggedIn)
            {
                // For example, with a 10-minute limit, last activity 11 minutes ago is earlier
                // than now minus 10 minutes, so the user is logged out.
                if (_lastActiveTimestamp < DateTimeOffset.Now.AddMinutes(_logoutMinutes * -1))
                {
                    await Logout();
                }
            }
        }
    }
}
