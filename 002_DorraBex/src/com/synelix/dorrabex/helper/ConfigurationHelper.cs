using Android.Graphics;
using Android.Media;
using Android.Runtime;
using com.synelix.dorrabex.fragments.configuration;
using com.synelix.dorrabex.core;
using DorraBex.helper;
using DorraBex.objects;
using Java.Util.Functions;

namespace com.synelix.dorrabex.helper
{
    /// <summary>
    /// Helper handling the state of a dataset during its configuration.
    /// Should only be used during configuration fragments, as the state always links to the last
    /// opened configuration window.
    /// </summary>
	public class ConfigurationHelper
    {
         /// <summary>
         /// Singleton that lives from CreateAndInit until Destroy. GetInstance returns null outside
         /// that span.
         /// </summary>
         private static ConfigurationHelper INSTANCE;
         private readonly DataSetHelper _dataSetHelper = new DataSetHelper();

        private ServtoothCore _core;
        private VisibilityHelper _visibilityHelper;
        private DataSet _activeDataSet;
        private string _activeBluetoothName;

        private bool _configureConnectedDevice;

        private SiteParameterFragment _registeredSiteParameterFragment;
        private ConfigurationFragment _registeredConfigurationFragment;

        internal DataSet ActiveDataSet
        {
            get => _activeDataSet;
            set {
                // A null value becomes an empty DataSet, so after Init _activeDataSet is never
                // null.
                if (value != null)
                {
                    // We do not set _activeDataSet to value, as we only need the identifying metadata.
                    // We otherwise would need to clone the entire custom data set upon opening the configuration window.
                    _activeDataSet = value.CloneWithIdentity();
                }
                else
                {
                    _activeDataSet = new DataSet();
                }
            }
        }

        internal string ActiveBluetoothName
        {
            get => _activeBluetoothName;
            set {
                if (value != null)
                {
                    _activeBluetoothName = value;
                }
                else
                {
                    // Null is stored as an empty string, so readers never receive null.
                    _activeBluetoothName = "";
                }
            }
        }

        /// <summary>
        /// Property indicating if the user requested the configuration of the connected device. Updated during init.
        /// </summary>
        public bool ConfigureConnectedDevice
        {
            get => _configureConnectedDevice;
            set => _configureConnectedDevice = value;
        }

        /// <summary>
        /// Property to retreive the visibility helper.
        /// </summary>
        internal VisibilityHelper VisibilityHelper
        {
            get => _visibilityHelper;
            set => _visibilityHelper = value;
        }

        /// <summary>
        /// Property to set the reference of the site parameter fragment
        /// </summary>
        internal SiteParameterFragment RegisteredSiteParameterFragment
        {
            set => _registeredSiteParameterFragment = value;
        }

        /// <summary>
        /// Property to set the reference of the configuration fragment
        /// </summary>
        internal ConfigurationFragment RegisteredConfigurationFragment
        {
            set => _registeredConfigurationFragment = value;
        }

        private ConfigurationHelper() {}


        /// <summary>
        /// Inits the configuration helper. Checks if history data set or current connected device should be used,
        /// creates and initializes a configuration state object. Creates a new visibility helper.
        /// </summary>
        private void Init()
        {
            _core = ServtoothCore.GetInstance();
            // The connected device is configured only when no stored data set id is active.
            _configureConnectedDevice = _core.NavigationActivity.BtService.IsConnected && !_core.ConfigurationActiveId.HasValue;

            // The data set is loaded only when none is held. ReloadActiveDataSet clears it to
            // force loading again, while the visibility helper is always rebuilt.
            if (_activeDataSet == null)
            {
                DataSet dataSet;
                string bluetoothName;

                // Sources in order of priority: the pending holder info, the connected device, the
                // stored data set by id, and finally an empty data set.
                if (ConfigurationMainFragment.InfoTBUHolder.GetInstance().HasInfo())
                {
                    // Reading resets the holder, so its info is used by only one Init.
                    var info = ConfigurationMainFragment.InfoTBUHolder.GetInstance().ReadAndResetInfo();
                    dataSet = info.Value.Item1;
                    bluetoothName = info.Value.Item2;

                    if (string.IsNullOrWhiteSpace(bluetoothName))
                    {
                        // We need to reset the name of the bt device if it was empty due to opening the configuration of a custom data set on a connected dataset
                        if (!string.IsNullOrWhiteSpace(_core.CurrentSiteData?.BluetoothName))
                        {
                            bluetoothName = _core.CurrentSiteData.BluetoothName;
                        }
                    }
                }
                else if (_configureConnectedDevice)
                {
                    var siteData = _core.CurrentSiteData;
                    dataSet = siteData?.DataSet?.CloneWithIdentity();
                    bluetoothName = siteData?.BluetoothName;
                }
                else if (_core.ConfigurationActiveId != null)
                {
                    dataSet = _core.DataHandler.GetDataSet((long) _core.ConfigurationActiveId);
                    bluetoothName = null;
                }
                else
                {
                    dataSet = null;
                    bluetoothName = null;
                }

                ActiveDataSet = dataSet;
                ActiveBluetoothName = bluetoothName;
            }

            _visibilityHelper = new VisibilityHelper(ActiveDataSet);
        }

        internal void DataSetHasChanged()
        {
            // Editing a non-custom data set detaches it from its stored entry by clearing the name
            // and setting the id to -1.
            if (!_activeDataSet.IsCustomDataSet())
            {
                _activeDataSet.DataSetName = "";
                _activeDataSet.Id = -1L;
            }
        }

        internal void ReloadActiveDataSet()
        {
            _activeDataSet = null;
            Init();
        }

        /// <summary>
        /// Updates all views in the configuration windows
        /// </summary>
        internal void UpdateViews()
        {
            // CleanUp runs before the visibility helper is rebuilt, so visibility reflects the
            // cleaned data. Fragments that were never registered are skipped.
            _dataSetHelper.CleanUp(_activeDataSet);
            _visibilityHelper = new VisibilityHelper(_activeDataSet);

            _registeredConfigurationFragment?.UpdateView();
            _registeredSiteParameterFragment?.UpdateView();
        }

        /// <summary>
        /// Configuration helper initialization
        /// </summary>
        internal static void CreateAndInit()
        {
            // Repeated calls keep the existing state. Destroy must be called first to start over.
            if (INSTANCE == null)
            {
                INSTANCE = new ConfigurationHelper();
                INSTANCE.Init();
            }
        }

        /// <summary>
        /// Returns the instance of the config helper
        /// </summary>
        /// <returns>The instance</returns>
        internal static ConfigurationHelper GetInstance()
        {
            return INSTANCE;
        }

        internal static void Destroy()
        {
            INSTANCE = null;
        }
    }
}
