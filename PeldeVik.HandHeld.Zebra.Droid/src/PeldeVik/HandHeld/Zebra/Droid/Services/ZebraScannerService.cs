/*
 * The scanner service of a Zebra hand-held, on the EMDK: it opens the EMDK, enables the default
 * barcode scanner and keeps a read pending whenever the scanner goes idle. Each scan is handed, as
 * a BarcodeRead with its data and label type, to the source that started listening last and still
 * listens (the page on top), one listener a source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PeldeVik.HandHeld.Zebra.Models;
using PeldeVik.HandHeld.Zebra.Services;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.Barcode;

namespace PeldeVik.HandHeld.Zebra.Droid.Services
{
    public class ZebraScannerService : EMDKManager.IEMDKListener, IScannerService
    {
        private readonly List<(object source, Func<string, Task> onLog, Func<BarcodeRead, Task> onScanCompleted)> _listeners =
            new List<(object, Func<string, Task>, Func<BarcodeRead, Task>)>();
        private EMDKManager _emdkManager;
        private Scanner _scanner;

        public IScannerService StartBarcodeScanner()
        {
            var results = EMDKManager.GetEMDKManager(MainActivity.hhContext, this);
            if (results.StatusCode != EMDKResults.STATUS_CODE.Success)
                Log("EMDKManager request failed: " + results.StatusCode);
            return this;
        }

        public void StartListenBarcodeScanner(object source, Func<string, Task> onLog, Func<BarcodeRead, Task> onScanCompleted)
        {
            lock (_listeners)
            {
                _listeners.RemoveAll(x => x.source == source);
                _listeners.Add((source, onLog, onScanCompleted));
            }
        }

        public void StopBarcodeScanner()
        {
            DeInitScanner();
            _emdkManager?.Release();
            _emdkManager = null;
        }

        public void StopListeningBarcodeScanner(object source)
        {
            lock (_listeners)
                _listeners.RemoveAll(x => x.source == source);
        }

        /// <summary>Raising starts a read as the trigger does; lowering ends the pending read.</summary>
        public void RaiseScannerSoftTrigger(bool raise)
        {
            if (_scanner == null)
                return;
            if (raise && !_scanner.IsReadPending)
                _scanner.Read();
            else if (!raise && _scanner.IsReadPending)
                _scanner.CancelRead();
        }

        public void OnOpened(EMDKManager emdkManager)
        {
            _emdkManager = emdkManager;
            var barcodeManager = (BarcodeManager)_emdkManager.GetInstance(EMDKManager.FEATURE_TYPE.Barcode);
            _scanner = barcodeManager.GetDevice(BarcodeManager.DeviceIdentifier.Default);
            _scanner.Data += Scanner_Data;
            _scanner.Status += Scanner_Status;
            _scanner.Enable();
        }

        public void OnClosed()
        {
            DeInitScanner();
        }

        private void DeInitScanner()
        {
            if (_scanner == null)
                return;
            _scanner.Data -= Scanner_Data;
            _scanner.Status -= Scanner_Status;
            _scanner.CancelRead();
            _scanner.Release();
            _scanner = null;
        }

        private void Scanner_Status(object sender, Scanner.StatusEventArgs e)
        {
            // Idle means the last read has ended: a new read keeps the trigger live.
            if (e.P0.State == StatusData.ScannerStates.Idle && _scanner != null && !_scanner.IsReadPending)
                _scanner.Read();
        }

        private void Scanner_Data(object sender, Scanner.DataEventArgs e)
        {
            var scanDataCollection = e.P0;
            if (scanDataCollection?.Result != EMDKResults.STATUS_CODE.Success)
                return;
            foreach (var scanData in scanDataCollection.GetScanData())
            {
                var barcode = new BarcodeRead(scanData.LabelType.ToString(), scanData.Data);
                Listening()?.onScanCompleted(barcode);
            }
        }

        private (object source, Func<string, Task> onLog, Func<BarcodeRead, Task> onScanCompleted)? Listening()
        {
            lock (_listeners)
                return _listeners.Count == 0 ? ((object, Func<string, Task>, Func<BarcodeRead, Task>)?)null : _listeners[_listeners.Count - 1];
        }

        private void Log(string message)
        {
            Listening()?.onLog?.Invoke(message);
        }
    }
}
