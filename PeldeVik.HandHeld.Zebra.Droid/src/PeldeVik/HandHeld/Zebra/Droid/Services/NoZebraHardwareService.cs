/*
 * The scanner service of a device without Zebra hardware: there is no scanner to start or stop,
 * so a listener is only told so and no barcode is ever delivered.
 */
using System;
using System.Threading.Tasks;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;

namespace PeldeVik.HandHeld.Zebra.Droid.Services
{
    public class NoZebraHardwareService : IScannerService
    {
        public IScannerService StartBarcodeScanner()
        {
            return this;
        }

        public void StartListenBarcodeScanner(object source, Func<string, Task> onLog, Func<BarcodeRead, Task> onScanCompleted)
        {
            onLog?.Invoke("No Zebra scanner on this device");
        }

        public void StopBarcodeScanner()
        {
        }

        public void StopListeningBarcodeScanner(object source)
        {
        }

        public void RaiseScannerSoftTrigger(bool raise)
        {
        }
    }
}
