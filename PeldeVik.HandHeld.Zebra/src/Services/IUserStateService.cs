/*
 * Contract for the signed-in user's session: login state, the chosen company and SO ship station
 * with their candidate lists, inactivity tracking, scan action history, and permission and feature
 * checks. Feature names the capabilities that HasFeature answers for.
 */
using LanvaTro.Common.XamarinForms.Models;
using PeldeVik.HandHeld.Zebra.Models;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Threading.Tasks;

namespace PeldeVik.HandHeld.Zebra.Services {

    public enum Feature {
        ItemAction,
        History,
        ShippingAction,
        BinPack,
        ItemDetail,
        UnShipTag,
        ReceiveBin
    }

    public interface IUserStateService {
        bool IsLoggedIn { get; }

        /// <summary>
        /// The selection is exposed both as an item and as its id string.
        /// </summary>
        IdNameItem SelectedCompany { get; }
        string SelectedCompanyId { get; }
        IList<IdNameItem> UsersCompanies { get; }

        IdNameItem SelectedSOShipStation { get; }
        string SelectedSOShipStationId { get; }

        IList<IdNameItem> UsersSOShipStations { get; }

        void BumpLastActive();
        Task CheckWhenActive();
        /// <summary>
        /// These take no new value, so the implementation itself picks the selection and reports
        /// success as a bool.
        /// </summary>
        Task<bool> ChangeCompany();
        Task<bool> ChangeSOShipStation();

        /// <summary>
        /// The server uri comes with the credentials, so each login names its target server.
        /// </summary>
        Task<bool> Authenticate(string username, string password, string uri, SpinnerContext context);
        List<ScanAction> GetHistoricalActions();
        ScanAction GetLastItemAction();
        bool HasActionPermission(ItemAction action);
        bool HasFeature(Feature feature);

        Task Logout();

        void SetCurrentJwt(JwtSecurityToken jwt);
    }
}
