namespace PeldeVik.HandHeld.Zebra.Services
{
    /// <summary>The app's own settings that the lock path reads: how many minutes unused before the app locks when it is resumed.</summary>
    public class ApplicationState
    {
        public int LockScreenAfterMinutes { get; set; } = 2;
    }
}
