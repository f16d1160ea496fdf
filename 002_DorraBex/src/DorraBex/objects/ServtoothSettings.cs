/*
 * settings held as plain internal properties, with defaults set in the field initialisers. Only
 * UseRuntimeLogger adds logic, gating its stored value on ShowInternalTestSite.
 */
using DorraBex.enums;
using System;

namespace DorraBex.objects
{
    public class ServtoothSettings : ServtoothObject
    {
        /// <summary>
        /// Language starts as an empty string, unlike the other string settings, which start null.
        /// </summary>
        private string _language = "";

        /// <summary>
        /// WLAN-only sync and the internal PDF viewer default to true. Every other flag starts
        /// false, and LastDataSetSync starts at DateTime.MinValue.
        /// </summary>
        private bool _dataSetSyncOnlyWlan = true;

        private SyncInterval _dataSetSyncInterval;

        private DateTime _lastDataSetSync;

        private string? _currentOnlineDataSetVersion;

        private bool _advancedErrorReporting;

        private bool _privacyUsageData;

        private bool _useInternalPdfViewer = true;

        private string? _acceptedVersionOfPrivacy;

        private string? _activeAppVersion;

        private bool _showInternalTestSite;

        private bool _useRuntimeLogger;

        internal string Language { get => _language; set => _language = value; }

        internal bool DataSetSyncOnlyWlan { get => _dataSetSyncOnlyWlan; set => _dataSetSyncOnlyWlan = value; }

        internal SyncInterval DataSetSyncInterval { get => _dataSetSyncInterval; set => _dataSetSyncInterval = value; }

        internal DateTime LastDataSetSync { get => _lastDataSetSync; set => _lastDataSetSync = value; }

        internal string? CurrentOnlineDataSetVersion { get => _currentOnlineDataSetVersion; set => _currentOnlineDataSetVersion = value; }

        internal bool AdvancedErrorReporting { get => _advancedErrorReporting; set => _advancedErrorReporting = value; }

        internal bool PrivacyUsageData { get => _privacyUsageData; set => _privacyUsageData = value; }

        internal bool UseInternalPdfViewer { get => _useInternalPdfViewer; set => _useInternalPdfViewer = value; }

        internal string? AcceptedVersionOfPrivacy { get => _acceptedVersionOfPrivacy; set => _acceptedVersionOfPrivacy = value; }

        internal string? ActiveAppVersion { get => _activeAppVersion; set => _activeAppVersion = value; }

        internal bool ShowInternalTestSite { get => _showInternalTestSite; set => _showInternalTestSite = value; }

        /// <summary>
        /// the setter stores the value as given, but the getter returns true only when
        /// ShowInternalTestSite is also true. Setting it true with the test site hidden reads
        /// false; showing the test site later makes it read true without setting it again.
        /// </summary>
        internal bool UseRuntimeLogger
        {
            get => _showInternalTestSite && _useRuntimeLogger;
            set => _useRuntimeLogger = value;
        }

        public ServtoothSettings() : base()
        {

        }
    }
}
