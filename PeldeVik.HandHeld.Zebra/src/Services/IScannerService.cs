/*
 * Contract for the hardware barcode scanner: start and stop the device, then attach or detach
 * listeners that receive log text and completed reads asynchronously.
 */
using PeldeVik.HandHeld.Zebra.Models;
using System;
using System.Threading.Tasks;

namespace PeldeVik.HandHeld.Zebra.Services {

    public interface IScannerService {
        /// <summary>
        /// Returns the service so that a listen call can follow directly.
        /// </summary>
        IScannerService StartBarcodeScanner();
        void StartListenBarcodeScanner(object source, Func<string, Task> onLog, Func<BarcodeRead, Task> onScanCompleted);
        void StopBarcodeScanner();
        /// <summary>
        /// Takes the same source object that was passed when listening started.
        /// </summary>
        void StopListeningBarcodeScanner(object source);
        void RaiseScannerSoftTrigger(bool raise);
    }
}
