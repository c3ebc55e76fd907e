using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace PeldeVik.WebServices {
    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.17.0.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v12.0.0.0))")]
    public interface IAccountsClient
    {
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<AcctAccountDto>> GetAccountsAsync(System.Guid companyId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<AcctAccountDto>> GetReceivableAccountsAsync(System.Guid companyId, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<AcctAccountDto>> GetPayableAccountsAsync(System.Guid companyId, System.Threading.CancellationToken cancellationToken = default);

    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.17.0.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v12.0.0.0))")]
    public interface ICustomersClient
    {
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<AcctCustomerListItemDto>> GetCustomersAsync(System.Guid companyId, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="body">AcctCustomerDto</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<AcctCustomerDto> AddCustomerAsync(System.Guid companyId, AcctCustomerDto body = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="customerId">AcctCustomerDto.AccountId</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<AcctCustomerDto> GetCustomerAsync(System.Guid companyId, string customerId, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="customerId">body.AccountId</param>
        /// <param name="body">UpdateAcctCustomerRequest</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<AcctCustomerDto> UpdateCustomerAsync(System.Guid companyId, string customerId, UpdateAcctCustomerRequest body = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="customerId">AcctCustomerDto.AccountId</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task DeleteCustomerAsync(System.Guid companyId, string customerId, System.Threading.CancellationToken cancellationToken = default);

    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.17.0.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v12.0.0.0))")]
    public interface IHandHeldClient
    {
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<int> GetInactiveLogoutTimeAsync(System.Guid? companyId = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<string>> GetPermissionsAsync(System.Guid? companyId = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="body">ScanAction</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<PeldeVik.HandHeld.Zebra.Models.ScanAction> GetProductLinesAsync(PeldeVik.HandHeld.Zebra.Models.ScanAction body = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<PeldeVik.HandHeld.Zebra.Models.TargetDetail>> GetTargetDetailAsync(System.Guid? companyId = default, string targetId = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<PeldeVik.HandHeld.Zebra.Models.IdNameItem>> GetUserCompanyListAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<PeldeVik.HandHeld.Zebra.Models.IdNameItem>> GetUserSOShipStationListAsync(System.Guid? companyId = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="body">ScanAction</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<PeldeVik.HandHeld.Zebra.Models.ScanAction> ProcessScanActionAsync(PeldeVik.HandHeld.Zebra.Models.ScanAction body = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="body">TxnActionContext</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<PeldeVik.HandHeld.Zebra.Models.TxnActionContext> ProcessTxnActionAsync(PeldeVik.HandHeld.Zebra.Models.TxnActionContext body = default, System.Threading.CancellationToken cancellationToken = default);

    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.17.0.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v12.0.0.0))")]
    public interface IUsersClient
    {
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<UserDto>> GetAllAsync(System.Threading.CancellationToken cancellationToken = default);

        /// <param name="body">User</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Guid> AddAsync(User body = default, System.Threading.CancellationToken cancellationToken = default);

        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<UserDto>> GetCompanyUsersAsync(System.Guid companyId, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="id">Id of requested user</param>
        /// <returns>Success</returns>
        /// <exception cref="ApiException">Not Found</exception>
        System.Threading.Tasks.Task<User> GetAsync(System.Guid id, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="id">Id of updated user</param>
        /// <param name="body">User</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task UpdateAsync(string id, User body = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="id">Id of the deleted user</param>
        /// <returns>Success</returns>
        /// <exception cref="ApiException">Not Found</exception>
        System.Threading.Tasks.Task DeleteAsync(System.Guid id, System.Threading.CancellationToken cancellationToken = default);

    }

    [System.CodeDom.Compiler.GeneratedCode("NSwag", "13.17.0.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v12.0.0.0))")]
    public interface IVendorsClient
    {
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<System.Collections.Generic.IList<AcctVendorListItemDto>> GetVendorsAsync(System.Guid companyId, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="body">AcctVendorDto</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<AcctVendorDto> AddVendorAsync(System.Guid companyId, AcctVendorDto body = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="vendorId">AcctVendorDto.AccountId</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<AcctVendorDto> GetVendorAsync(System.Guid companyId, string vendorId, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="vendorId">body.AccountId</param>
        /// <param name="body">UpdateAcctVendorRequest</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task<AcctVendorDto> UpdateVendorAsync(System.Guid companyId, string vendorId, UpdateAcctVendorRequest body = default, System.Threading.CancellationToken cancellationToken = default);

        /// <param name="vendorId">AcctVendorDto.AccountId</param>
        /// <returns>Success</returns>
        System.Threading.Tasks.Task DeleteVendorAsync(System.Guid companyId, string vendorId, System.Threading.CancellationToken cancellationToken = default);

    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.17.0.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v12.0.0.0))")]
    public enum TargetType : int
    {
        [System.Runtime.Serialization.EnumMember(Value = "Unknown")]
        Unknown = 0,
        [System.Runtime.Serialization.EnumMember(Value = "Load")]
        Load = 1,
        [System.Runtime.Serialization.EnumMember(Value = "Run")]
        Run = 2,
        [System.Runtime.Serialization.EnumMember(Value = "Location")]
        Location = 3,
        [System.Runtime.Serialization.EnumMember(Value = "PackingLine")]
        PackingLine = 4,
        [System.Runtime.Serialization.EnumMember(Value = "SalesOrder")]
        SalesOrder = 5,
        [System.Runtime.Serialization.EnumMember(Value = "SalesOrderProductLine")]
        SalesOrderProductLine = 6,
        [System.Runtime.Serialization.EnumMember(Value = "TransferOrderShipment")]
        TransferOrderShipment = 7,
        [System.Runtime.Serialization.EnumMember(Value = "TransferOrderReceipt")]
        TransferOrderReceipt = 8,
        [System.Runtime.Serialization.EnumMember(Value = "TransferOrderProductLineShipment")]
        TransferOrderProductLineShipment = 9,
        [System.Runtime.Serialization.EnumMember(Value = "TransferOrderProductLineReceipt")]
        TransferOrderProductLineReceipt = 10,
        [System.Runtime.Serialization.EnumMember(Value = "Tag")]
        Tag = 11,
        [System.Runtime.Serialization.EnumMember(Value = "MasterContainer")]
        MasterContainer = 12,
        [System.Runtime.Serialization.EnumMember(Value = "HybridTag")]
        HybridTag = 13,
        [System.Runtime.Serialization.EnumMember(Value = "PurchaseOrder")]
        PurchaseOrder = 14,
        [System.Runtime.Serialization.EnumMember(Value = "PurchaseOrderReceipt")]
        PurchaseOrderReceipt = 15,
        [System.Runtime.Serialization.EnumMember(Value = "Product")]
        Product = 16,
        [System.Runtime.Serialization.EnumMember(Value = "SupplierReceipt")]
        SupplierReceipt = 17,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "13.17.0.0 (NJsonSchema v10.8.0.0 (Newtonsoft.Json v12.0.0.0))")]
    public enum TxnAction : int
    {
        [System.Runtime.Serialization.EnumMember(Value = "UndoMove")]
        UndoMove = 0,
        [System.Runtime.Serialization.EnumMember(Value = "UnDump")]
        UnDump = 1,
        [System.Runtime.Serialization.EnumMember(Value = "AdjustAmount")]
        AdjustAmount = 2,
        [System.Runtime.Serialization.EnumMember(Value = "UnShip")]
        UnShip = 3,
        [System.Runtime.Serialization.EnumMember(Value = "UnReceive")]
        UnReceive = 4,
        [System.Runtime.Serialization.EnumMember(Value = "UnReceiveBin")]
        UnReceiveBin = 5,
    }

}
