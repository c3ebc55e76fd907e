namespace PeldeVik.HandHeld.Zebra.Services
{
    /// <summary>Named by UserStateService's lock constructor; it calls no member of it.</summary>
    public interface ISecurityService
    {
    }
}
