// Stand-in for the Zebra EMDK for Xamarin (Symbol.XamarinEMDK): the scanner device's SDK, with the
// members the app's ZebraScannerService calls. There is no scanner: a tester feeds barcodes with
// Scanner.Feed (the launcher's "scan <data> [type]" lines), which reach every enabled scanner with
// a read pending. EMDKDevice.MapJar does what a Zebra device's system does: it maps the EMDK's
// com.symbol.emdk.jar into the process, where MainActivity looks for it.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using Android.Content;

namespace Symbol.XamarinEMDK
{
    public class EMDKResults
    {
        public enum STATUS_CODE { Success, Failure }

        public STATUS_CODE StatusCode { get; internal set; }
    }

    public class EMDKManager
    {
        public enum FEATURE_TYPE { Barcode }

        public interface IEMDKListener
        {
            void OnOpened(EMDKManager emdkManager);
            void OnClosed();
        }

        private IEMDKListener _listener;

        /// <summary>Opens the EMDK for the listener; it is told through OnOpened, and fails where the EMDK is not on the device.</summary>
        public static EMDKResults GetEMDKManager(Context context, IEMDKListener listener)
        {
            if (!EMDKDevice.IsPresent)
                return new EMDKResults { StatusCode = EMDKResults.STATUS_CODE.Failure };
            var manager = new EMDKManager { _listener = listener };
            // OnOpened runs before GetEMDKManager returns in this stub, whereas on a device the
            // EMDK calls it later, once its service has connected.
            listener.OnOpened(manager);
            return new EMDKResults { StatusCode = EMDKResults.STATUS_CODE.Success };
        }

        public object GetInstance(FEATURE_TYPE featureType) => new Barcode.BarcodeManager();

        public void Release()
        {
            var listener = _listener;
            _listener = null;
            listener?.OnClosed();
        }
    }

    /// <summary>The device's side: whether its system has mapped the EMDK jar into this process.</summary>
    public static class EMDKDevice
    {
        private static MemoryMappedFile _jar;
        private static MemoryMappedViewAccessor _view;

        public static bool IsPresent => _view != null;

        public static void MapJar()
        {
            if (IsPresent) return;
            var path = Path.Combine(Path.GetTempPath(), "emdk-" + Environment.ProcessId, "com.symbol.emdk.jar");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "EMDK stand-in");
            _jar = MemoryMappedFile.CreateFromFile(path, FileMode.Open);
            _view = _jar.CreateViewAccessor(0, 0, MemoryMappedFileAccess.Read);
        }

        public static void UnmapJar()
        {
            _view?.Dispose();
            _jar?.Dispose();
            _view = null;
            _jar = null;
        }
    }
}

namespace Symbol.XamarinEMDK.Barcode
{
    public enum LabelType { UNDEFINED, CODE128, CODE39, EAN13, UPCA, QRCODE, DATAMATRIX, GS1_128 }

    public class BarcodeManager
    {
        public enum DeviceIdentifier { Default }

        public Scanner GetDevice(DeviceIdentifier deviceIdentifier) => new Scanner();
    }

    public class StatusData
    {
        public enum ScannerStates { Idle, Waiting, Scanning, Disabled }

        public StatusData(ScannerStates state) { State = state; }
        public ScannerStates State { get; }
    }

    public class ScanDataCollection
    {
        public class ScanData
        {
            public ScanData(string data, LabelType labelType) { Data = data; LabelType = labelType; }
            public string Data { get; }
            public LabelType LabelType { get; }
        }

        private readonly IList<ScanData> _scanData;

        public ScanDataCollection(IList<ScanData> scanData) { _scanData = scanData; }

        /// <summary>
        /// This stub always reports Success, so a failed or cancelled read never shows up here,
        /// unlike the EMDK, whose result reflects how the read ended.
        /// </summary>
        public EMDKResults.STATUS_CODE Result => EMDKResults.STATUS_CODE.Success;

        public IList<ScanData> GetScanData() => _scanData;
    }

    public class Scanner
    {
        public class DataEventArgs : EventArgs
        {
            public DataEventArgs(ScanDataCollection p0) { P0 = p0; }
            public ScanDataCollection P0 { get; }
        }

        public class StatusEventArgs : EventArgs
        {
            public StatusEventArgs(StatusData p0) { P0 = p0; }
            public StatusData P0 { get; }
        }

        private static readonly List<Scanner> _enabled = new List<Scanner>();

        public event EventHandler<DataEventArgs> Data;
        public event EventHandler<StatusEventArgs> Status;

        public bool IsEnabled { get; private set; }
        public bool IsReadPending { get; private set; }

        public void Enable()
        {
            lock (_enabled) _enabled.Add(this);
            IsEnabled = true;
            Status?.Invoke(this, new StatusEventArgs(new StatusData(StatusData.ScannerStates.Idle)));
        }

        public void Read()
        {
            // In this stub, a read on a scanner that is not enabled throws
            // InvalidOperationException, whereas the EMDK throws its own ScannerException.
            if (!IsEnabled) throw new InvalidOperationException("The scanner is not enabled");
            IsReadPending = true;
            Status?.Invoke(this, new StatusEventArgs(new StatusData(StatusData.ScannerStates.Waiting)));
        }

        public void CancelRead() => IsReadPending = false;

        public void Disable()
        {
            lock (_enabled) _enabled.Remove(this);
            IsEnabled = false;
            IsReadPending = false;
            Status?.Invoke(this, new StatusEventArgs(new StatusData(StatusData.ScannerStates.Disabled)));
        }

        public void Release() => Disable();

        /// <summary>A barcode under the trigger: each enabled scanner with a read pending reads it, then goes idle.</summary>
        public static int Feed(string data, LabelType labelType = LabelType.CODE128)
        {
            Scanner[] scanners;
            lock (_enabled) scanners = _enabled.ToArray();
            var delivered = 0;
            foreach (var scanner in scanners)
            {
                if (!scanner.IsReadPending) continue;
                scanner.IsReadPending = false;
                scanner.Status?.Invoke(scanner, new StatusEventArgs(new StatusData(StatusData.ScannerStates.Scanning)));
                scanner.Data?.Invoke(scanner, new DataEventArgs(new ScanDataCollection(new[] { new ScanDataCollection.ScanData(data, labelType) })));
                scanner.Status?.Invoke(scanner, new StatusEventArgs(new StatusData(StatusData.ScannerStates.Idle)));
                delivered++;
            }
            return delivered;
        }
    }
}
