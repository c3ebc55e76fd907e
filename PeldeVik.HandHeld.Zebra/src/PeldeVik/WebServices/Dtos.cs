namespace PeldeVik.WebServices
{
    // The server's other resources, named by the client interfaces beside HandHeldClient; the app reads none of their fields.
    public class AcctAccountDto { }
    public class AcctCustomerDto { }
    public class AcctCustomerListItemDto { }
    public class AcctVendorDto { }
    public class AcctVendorListItemDto { }
    public class UpdateAcctCustomerRequest { }
    public class UpdateAcctVendorRequest { }
    public class User { }
    public class UserDto { }
}
