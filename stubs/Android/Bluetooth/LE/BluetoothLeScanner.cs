// Stand-in for the Android host: Android.Bluetooth.LE, a scanner that finds nothing (no radio here).
using System.Collections.Generic;
using Android.OS;

namespace Android.Bluetooth.LE
{
    public sealed partial class BluetoothLeScanner : Java.Lang.Object
    {
        internal BluetoothLeScanner()
        {
        }

        /// <summary>
        /// Neither overload ever reports a result or a failure to the callback. The real scanner
        /// delivers its findings through the callback.
        /// </summary>
        public void StartScan(ScanCallback callback)
        {
        }

        public void StartScan(IList<ScanFilter> filters, ScanSettings settings, ScanCallback callback)
        {
        }

        public void FlushPendingScanResults(ScanCallback callback)
        {
        }

        public void StopScan(ScanCallback callback)
        {
        }
    }

    public abstract partial class ScanCallback : Java.Lang.Object
    {
        public virtual void OnScanResult(ScanCallbackType callbackType, ScanResult result)
        {
        }

        public virtual void OnBatchScanResults(IList<ScanResult> results)
        {
        }

        public virtual void OnScanFailed(ScanFailure errorCode)
        {
        }
    }

    public sealed partial class ScanResult : Java.Lang.Object
    {
        private ScanResult()
        {
        }

        public BluetoothDevice Device { get; }
    }

    public sealed partial class ScanFilter : Java.Lang.Object
    {
        private ScanFilter()
        {
        }

        public sealed partial class Builder : Java.Lang.Object
        {
            private ParcelUuid _serviceUuid;

            public Builder SetServiceUuid(ParcelUuid serviceUuid)
            {
                _serviceUuid = serviceUuid;
                return this;
            }

            /// <summary>
            /// The service UUID set on this builder is dropped. The real builder makes a filter
            /// that matches it.
            /// </summary>
            public ScanFilter Build() => new ScanFilter();
        }
    }

    public sealed partial class ScanSettings : Java.Lang.Object
    {
        private ScanSettings()
        {
        }

        public sealed partial class Builder : Java.Lang.Object
        {
            private ScanMode _scanMode;

            public Builder SetScanMode(ScanMode scanMode)
            {
                _scanMode = scanMode;
                return this;
            }

            public ScanSettings Build() => new ScanSettings();
        }
    }

    public enum ScanMode
    {
        LowLatency = 2,
    }

    public enum ScanCallbackType
    {
    }

    public enum ScanFailure
    {
    }
}
