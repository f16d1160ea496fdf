/*
 * Runs a time-limited Bluetooth LE scan and hands each found device to a DorraBexBluetoothService.
 * StartScan stores the service and schedules StopScan on the main looper after SEARCH_TIME_OUT. It
 * then starts either the Lollipop-and-later scanner with a ServtoothScanCallback, or the older
 * adapter scan with this object as callback. Results from both paths meet in ScanCallbackHandler,
 * which wraps the device in a ServtoothLEDevice and calls FoundNewDevice. StopScan stops whichever
 * API was used, calls HandleScanFinished with the same UUID-filter flag, and clears the scanning
 * state so the next StartScan can run.
 */
using System;
using System.Collections.Generic;

using Android.Bluetooth;
using Android.Bluetooth.LE;
using Android.OS;
using Android.Runtime;
using Java.Util;

using com.synelix.dorrabex.core.objects;
using static Android.Bluetooth.LE.ScanMode;

using Build = Android.OS.Build;

namespace com.synelix.dorrabex.core.bluetooth.internals
{
    class BluetoothLESearchHandler : Java.Lang.Object, BluetoothAdapter.ILeScanCallback
    {
        private readonly BluetoothLEHelper _helper;
        /// <summary>
        /// True from just before the platform scan starts until StopScan completes. StartScan
        /// returns early while it is set, so a second scan never overlaps a running one.
        /// </summary>
        private bool _mScanning;
        private Handler _searchHandler;
        private ScanCallback _scanCallback;
        private bool _withUUIDs;
        /// <summary>
        /// Set at the start of StopScan, so the timer and any direct call stop and report a scan
        /// only once. StartScan resets it.
        /// </summary>
        private bool _scanHasFinished;
        private DorraBexBluetoothService _btService;

        public BluetoothLESearchHandler ( ) : base ( )
        {
            _helper = new BluetoothLEHelper ( );
            _withUUIDs = false;
            _scanHasFinished = false;
        } // EoC BluetoothLESearchHandler

        /// <summary>
        /// With withUUIDs true, only devices advertising a service from GetRelevantServiceUUIDs are
        /// reported; with false, every advertising device is.
        /// </summary>
        public void StartScan (DorraBexBluetoothService btService, bool withUUIDs)
        {
            if(_mScanning) {
                return;
            }

            _withUUIDs = withUUIDs;
            _btService = btService;
            _scanHasFinished = false;

            BluetoothAdapter btAdapter = _helper.GetBluetoothManager(btService).Adapter;

            // The stop is posted to the main looper, so after the 3000 ms timeout StopScan runs on
            // the main thread, whichever thread started the scan.
            _searchHandler = new Handler ( Looper.MainLooper );
            _searchHandler.PostDelayed ( ( ) => StopScan ( btService ), BluetoothLEHelper.SEARCH_TIME_OUT );

            // Lollipop and later use BluetoothLeScanner. StopScan makes the same version check, so
            // the matching stop call is used.
            if ( Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var btLEScanner = btAdapter.BluetoothLeScanner;
                _scanCallback = new ServtoothScanCallback(this);

                _mScanning = true;

                // Filtered scans also pass low-latency settings; the unfiltered scan uses the
                // platform defaults.
                if (_withUUIDs) {
                    btLEScanner.StartScan ( GetScanFilterList ( ), GetScanSettings ( ), _scanCallback );
                } else {
                    btLEScanner.StartScan ( _scanCallback );
                }
            }
            else
            {
                _mScanning = true;
    
                if (_withUUIDs) {
                    UUID[] FilterUUIDs = _helper.GetRelevantServiceUUIDs();
                    btAdapter.StartLeScan(FilterUUIDs, this);
                } else {
                    btAdapter.StartLeScan(this);
                }
            }
        } // EoM StartScan

        public void StopScan (DorraBexBluetoothService btService)
        {
            // Returns when the scan was already stopped or never started, for example when the
            // timer fires after a direct StopScan. HandleScanFinished is then not called a second
            // time.
            if(_scanHasFinished || !_mScanning) {
                return;
            }

            _scanHasFinished = true;

            BluetoothAdapter btAdapter = _helper.GetBluetoothManager(btService).Adapter;

            if ( Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop )
            {
                var btLEScanner = btAdapter.BluetoothLeScanner;

                // The scanner is null while Bluetooth is turned off. In that case no stop call is
                // made, but the finish is still reported below.
                if ( _scanCallback != null && btLEScanner != null )
                {
                    // Flushing first delivers any batched results to the callback before the
                    // scanner stops.
                    btLEScanner.FlushPendingScanResults(_scanCallback);
                    btLEScanner.StopScan ( _scanCallback );
                }
            }
            else
            {
                btAdapter.StopLeScan(this);
            }
            // _mScanning is cleared only after this call returns. A StartScan made from inside
            // HandleScanFinished therefore returns without scanning.
            btService.HandleScanFinished(_withUUIDs);

            _mScanning = false;
        }// EoM StopScan

        /// <summary>
        /// Callback for the pre-Lollipop API. Signal strength and scan record are ignored; only the
        /// device is forwarded.
        /// </summary>
        public void OnLeScan(BluetoothDevice device, int rssi, byte[] scanRecord)
        {
            ScanCallbackHandler ( device );
        } // EoM OnLeScan

        /// <summary>
        /// Null devices, and devices reported before any StartScan has stored a service, are
        /// dropped. Repeated reports of the same device are forwarded each time.
        /// </summary>
        private void ScanCallbackHandler(BluetoothDevice device)
        {
            if( device != null && _btService != null) {
                _btService.FoundNewDevice(new ServtoothLEDevice(device));
            }
        } // EoM ScanCallbackHandler

        /// <summary>
        /// Builds one filter per service UUID, so a device passes if it advertises any of them.
        /// </summary>
        private List<ScanFilter> GetScanFilterList()
        {
            UUID[] FilterUUIDs = _helper.GetRelevantServiceUUIDs();
            List<ScanFilter> scanFilter = new List<ScanFilter>();

            for(int i = 0; i < FilterUUIDs.Length; i++)
            {
                var builder = new ScanFilter.Builder();
                builder.SetServiceUuid(new ParcelUuid(FilterUUIDs[i]));
                scanFilter.Add(builder.Build());
            }
            return scanFilter;
        } // EoM GetScanFilterList

        /// <summary>
        /// Low-latency mode scans most aggressively, which suits the short 3000 ms window.
        /// </summary>
        private ScanSettings GetScanSettings()
        {
            var builder = new ScanSettings.Builder();

            builder.SetScanMode(LowLatency);

            return builder.Build();
        } // EoM GetScanSettings

        /// <summary>
        /// Adapter from the Lollipop ScanCallback API back to the outer handler. Single and batched
        /// results both go through ScanCallbackHandler; null results and null lists are skipped.
        /// </summary>
        private class ServtoothScanCallback : ScanCallback
        {
            private readonly BluetoothLESearchHandler _callcback;

            internal ServtoothScanCallback(BluetoothLESearchHandler callcback)
            {
                _callcback = callcback;
            } // EoC ServtoothScanCallback

            public override void OnScanResult(ScanCallbackType callbackType, ScanResult result)
            {
                base.OnScanResult(callbackType, result);
                if (result != null)
                {
                    _callcback.ScanCallbackHandler(result.Device);
                }
            } // EoM OnScanResult

            public override void OnBatchScanResults(IList<ScanResult> results)
            {
                base.OnBatchScanResults(results);
                if(results != null)
                {
                    foreach (ScanResult result in results)
                    {
                        _callcback.ScanCallbackHandler(result.Device);
                    }
                }
            } // EoM OnBatchScanResults

            public override void OnScanFailed(ScanFailure errorCode)
            {
                base.OnScanFailed(errorCode);
            } // EoM OnScanFailed

        } // EoC ServtoothScanCallback
    } // EoC BluetoothLESearchHandler

} // EoN com.synelix.dorrabex.core.bluetooth.internals
