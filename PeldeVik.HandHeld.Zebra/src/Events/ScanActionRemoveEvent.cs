/*
 * Carries the ScanAction given to the constructor; only the class itself can reassign it.
 */
using PeldeVik.HandHeld.Zebra.Models;

namespace PeldeVik.HandHeld.Zebra.Events
{
    public class ScanActionRemoveEvent
    {
        public ScanActionRemoveEvent(ScanAction scanAction)
        {
            ScanAction = scanAction;
        }

        public ScanAction ScanAction { get; private set; }
    }
}
