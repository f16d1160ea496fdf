using System;
using System.IO;
using System.Text;
using QualeVel;
using DorraBex.enums;
using DorraBex.objects;

namespace DorraBex.core
{
    /// <summary>
    /// The app state that the pages share: the connected unit, its readout and the authentication against it.
    /// </summary>
    abstract class DorraBexCore
    {
#if DEBUG
        internal static readonly bool DEBUG_OVERRIDE = true;
#else
        internal static readonly bool DEBUG_OVERRIDE = false;
#endif

        internal const string HOMA_XML_URL = "https://datasets.vendor.example/app2.0/appData.xml";

        protected static DorraBexCore _instance;

        protected readonly SynelixLogger _logger;

        private SiteData _currentSiteData;
        private HistoricData _currentHistoricData;
        private long? _configurationActiveId;
        private long? _dataSetViewActiveId;

        private bool _authenticated;
        private bool _isInternalTestUser;

        internal SiteData CurrentSiteData { get => _currentSiteData; set => _currentSiteData = value; }

        internal HistoricData CurrentHistoricData { get => _currentHistoricData; set => _currentHistoricData = value; }

        internal long? ConfigurationActiveId { get => _configurationActiveId; set => _configurationActiveId = value; }

        internal long? DataSetViewActiveId { get => _dataSetViewActiveId; set => _dataSetViewActiveId = value; }

        internal bool Authenticated => _authenticated;

        internal bool IsInternalTestUser => _isInternalTestUser;

        protected DorraBexCore()
        {
            _logger = new SynelixLogger(GetType());
        }

        /// <summary>
        /// A unit that never got a data set: its nominal current is 0, which no valid data set has.
        /// </summary>
        internal bool IsUnconfiguredSite()
        {
            return _currentSiteData?.DataSet == null || _currentSiteData.DataSet.NominalCurrentOne == 0;
        }

        internal bool Authenticate(string pwd, bool internalTest)
        {
            if (!CheckPassword(pwd))
            {
                return false;
            }

            _authenticated = true;
            if (internalTest)
            {
                _isInternalTestUser = true;
            }

            return true;
        }

        internal void ResetAuthentication()
        {
            _authenticated = false;
            _isInternalTestUser = false;
        }

        /// <summary>
        /// Checks the given password against the one the connected unit reported.
        /// </summary>
        internal bool CheckPassword(string pwd)
        {
            return pwd != null && pwd.Equals(_currentSiteData?.Password);
        }

        internal string GetErrorCodeForFailure(ServtoothFailure? failure)
        {
            return failure.HasValue ? ((uint)failure.Value).ToString("X4") : "";
        }

        internal void CopyStream(Stream input, Stream output)
        {
            input.CopyTo(output);
        }

        /// <summary>
        /// Turns a data set file that DorraBexXmlWriter encoded (Base64 of the UTF-8 xml) back into the xml, in place.
        /// </summary>
        internal void DecodeFile(string path)
        {
            string encoded = File.ReadAllText(path, Encoding.UTF8);
            File.WriteAllBytes(path, Convert.FromBase64String(encoded.Trim()));
        }

        protected abstract void DestroyInstance();

        internal static DorraBexCore GetInstance()
        {
            if (_instance == null)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.GET_INSTANCE_BEFORE_CREATE);
            }

            return _instance;
        }

        internal static bool IsInitialized()
        {
            return _instance != null;
        }

        internal static void Destroy()
        {
            _instance?.DestroyInstance();
            _instance = null;
        }
    }
}
