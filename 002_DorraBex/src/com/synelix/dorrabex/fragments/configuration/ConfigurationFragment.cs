/*
 * Shows the active pump data set from the shared ConfigurationHelper as a page of spinners and a
 * description field, and writes each user change back into that data set. OnCreateView and
 * UpdateView both pass through ToggleVisibilityOfFields and InitPage, which map data set values to
 * spinner positions. The spinner and text callbacks map positions back to values, mark the set as
 * changed and ask the helper to refresh its views. The _currentPos fields link the two directions:
 * InitPage records each position before selecting it, and a change handler does nothing when the
 * reported position equals the recorded one. The outlet list is cached, and it is cleared when the
 * measuring system or the data set changes, because its length depends on the measuring system.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;

using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.helper;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.helper;
using com.synelix.dorrabex.uihandler;

using DorraBex.objects;

using System;
using System.Collections.Generic;

namespace com.synelix.dorrabex.fragments.configuration
{
    internal class ConfigurationFragment : ServtoothFragment, IServtoothListenerCallback, ChooseDataSetFragment.ICallback, ViewPagerAdapter.IViewPagerFragmnent
    {
        /// <summary>
        /// Obtained from ConfigurationHelper.GetInstance in OnCreateView; every handler reads and
        /// writes the data set through it.
        /// </summary>
        private ConfigurationHelper _helper;
        /// <summary>
        /// Local copy of the helper's active data set, refreshed at the start of OnCreateView and
        /// UpdateView; the change handlers write to _helper.ActiveDataSet directly.
        /// </summary>
        private DataSet _activeDataSet;

        private readonly StringifyHelper _stringifyHelper = new StringifyHelper();

        /// <summary>
        /// Lazily built spinner item lists, filled from string resources on first use and then
        /// reused; only _outlet230VoltList is ever cleared again.
        /// </summary>
        private List<string> _siteTypeList;
        private List<string> _measuringSystemList;
        private List<string> _engineProtectionList;
        private List<string> _compressorList;
        private List<string> _outlet230VoltList;

        /// <summary>
        /// Last position shown or chosen for each spinner, used both to select the spinner in
        /// InitPage and to ignore callbacks that repeat the current position.
        /// </summary>
        private int _currentPosSiteType;
        private int _currentPosMeasuringSystem;
        private int _currentPosEngineProtection;
        private int _currentPosExternalEngineProtection;
        private int _currentPosCompressor;
        private int _currentPosOutlet230Volt;

        public ConfigurationFragment() : base()
        {
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The view is inflated before the helper check, so the bare layout is still returned
            // when no helper exists.
            View view = inflater.Inflate(Resource.Layout.fragment_configuration, container, false);
            _helper = ConfigurationHelper.GetInstance();

            // Without a helper, no data set is loaded, no fields are filled and the fragment is
            // not registered.
            if (_helper == null)
            {
                return view;
            }

            _activeDataSet = _helper.ActiveDataSet;
            ToggleVisibilityOfFields(view);
            InitPage(view, false);

            // Gives the helper a reference to this instance once the page has been filled.
            _helper.RegisteredConfigurationFragment = this;

            return view;
        }

        public override void OnDetach()
        {
            base.OnDetach();
        }

        /// <summary>
        /// Rebuilds the same view in place with update set to true, so the choose-data-set click
        /// handler is not attached a second time.
        /// </summary>
        public void UpdateView()
        {
            _activeDataSet = _helper.ActiveDataSet;
            ToggleVisibilityOfFields(View);
            InitPage(View, true);
        }

        private void ToggleVisibilityOfFields(View view)
        {
            // Visibility comes from the helper's VisibilityHelper, except for the choose button,
            // which is shown only when ConfigureConnectedDevice is true.
            DorraBex.helper.VisibilityHelper visibilityHelper = _helper.VisibilityHelper;

            ToggleElementVisibility(view, Resource.Id.settings_configuration_chooseDataSetButton, _helper.ConfigureConnectedDevice);
            ToggleElementVisibility(view, Resource.Id.settings_configuration_dataSetDescriptionRow, visibilityHelper.DataSetDescriptionVisible);
            ToggleElementVisibility(view, Resource.Id.settings_configuration_engineProtectionRow, visibilityHelper.EngineProtectionVisible);
            ToggleElementVisibility(view, Resource.Id.settings_configuration_externalEngineProtectionRow, visibilityHelper.ExternalEngineProtectionVisible);
            ToggleElementVisibility(view, Resource.Id.settings_configuration_compressorRow, visibilityHelper.CompressorVisible);
            ToggleElementVisibility(view, Resource.Id.settings_configuration_outlet230VoltRow, visibilityHelper.Outlet230VoltVisible);
        }

        private void InitPage(View view, bool update)
        {
            InitRowBackgrounds(view, Resource.Id.settings_configuration_layout);

            // The name field is read-only text here; the description is an edit field that reports
            // back through TextFieldHasChanged.
            SetValueForField(view, Resource.Id.settings_configuration_dataSetNameField, _stringifyHelper.GetDatasetNameUI(Context, _activeDataSet));
            InitEditText(view, Resource.Id.settings_configuration_dataSetDescriptionField, _activeDataSet.DataSetDescription, this, !update);

            Button chooseDataSetButton = view.FindViewById<Button>(Resource.Id.settings_configuration_chooseDataSetButton);

            // Each spinner gets this fragment as its listener, and its changes return through
            // SpinnerValueHasChanged keyed by the spinner's resource id.
            Spinner siteTypeSpinner = InitSpinner(view, Resource.Id.settings_configuration_siteTypeSpinner,
                    CreateSiteTypeList(), this, !update);
            Spinner measuringSystemSpinner = InitSpinner(view, Resource.Id.settings_configuration_measuringSystemSpinner,
                    CreateMeasuringSystemList(), this, !update);
            Spinner engineProtectionSpinner = InitSpinner(view, Resource.Id.settings_configuration_engineProtectionSpinner,
                    CreateEngineProtectionList(), this, !update);
            // Reuses the same cached list instance as the engine protection spinner, so both show
            // the same two entries.
            Spinner externalEngineProtectionSpinner = InitSpinner(view,
                    Resource.Id.settings_configuration_externalEngineProtectionSpinner, CreateEngineProtectionList(),
                    this, !update);
            Spinner compressorSpinner = InitSpinner(view, Resource.Id.settings_configuration_compressorSpinner,
                    CreateCompressornList(), this, !update);
            Spinner outlet230VoltSpinner = InitSpinner(view, Resource.Id.settings_configuration_outlet230VoltSpinner,
                    CreateOutlet230VoltList(), this, true, !update);

            // Attached only on the first build; UpdateView passes update as true, so repeated
            // refreshes do not stack handlers on the button.
            if (!update) chooseDataSetButton.Click += delegate {
                ResetFocus();

                // The dialog needs ParentFragmentManager, so it is shown only while the fragment
                // is attached; the chosen set returns through HandleChooseDataSetCallback.
                if (IsAdded)
                {
                    ChooseDataSetFragment.Show(
                            ParentFragmentManager, this, _activeDataSet.DataSetName);
                }
            };

            // Position 0 is single pump and 1 is dual, matching the order in CreateSiteTypeList
            // and the mapping in SiteTypeChanged.
            if (_activeDataSet.SinglePump)
            {
                _currentPosSiteType = 0;
            }
            else
            {
                _currentPosSiteType = 1;
            }

            // The position is stored before selecting, so if the spinner reports this selection
            // back, SiteTypeChanged sees an equal position and returns without marking the set
            // changed.
            siteTypeSpinner.SetSelection(_currentPosSiteType);

            DorraBex.enums.MeasuringSystem currentMeasuringSystem = _activeDataSet.MeasuringSystem;

            // Order must match CreateMeasuringSystemList and MeasuringSystemChanged: 4-20 mA is 0,
            // float is 1, pressure is 2. A value not listed here leaves the previous position
            // unchanged.
            switch (currentMeasuringSystem)
            {
                case (DorraBex.enums.MeasuringSystem.FOUR_TWENTY_MA):
                    _currentPosMeasuringSystem = 0;
                    break;
                case (DorraBex.enums.MeasuringSystem.FLOAT):
                    _currentPosMeasuringSystem = 1;
                    break;
                case (DorraBex.enums.MeasuringSystem.PRESSURE):
                    _currentPosMeasuringSystem = 2;
                    break;
            }

            measuringSystemSpinner.SetSelection(_currentPosMeasuringSystem);

            // For both protection spinners and the compressor spinner, position 0 means false and
            // 1 means true.
            if (_activeDataSet.EngineProtection)
            {
                _currentPosEngineProtection = 1;
            }
            else
            {
                _currentPosEngineProtection = 0;
            }

            engineProtectionSpinner.SetSelection(_currentPosEngineProtection);

            if (_activeDataSet.ExternalEngineProtection)
            {
                _currentPosExternalEngineProtection = 1;
            }
            else
            {
                _currentPosExternalEngineProtection = 0;
            }

            externalEngineProtectionSpinner.SetSelection(_currentPosExternalEngineProtection);

            if (_activeDataSet.HasCompressor)
            {
                _currentPosCompressor = 1;
            }
            else
            {
                _currentPosCompressor = 0;
            }

            compressorSpinner.SetSelection(_currentPosCompressor);

            DorraBex.enums.Outlet230Volt currentOutlet230Volt = _activeDataSet.Outlet230Volt;

            // If the measuring system is not a pressure system the outlet option with compressor control can not be
            // used; therefore it is reseted
            if ((currentOutlet230Volt == DorraBex.enums.Outlet230Volt.COMPRESSOR) && (currentMeasuringSystem != DorraBex.enums.MeasuringSystem.PRESSURE))
            {
                // The reset is written into the data set itself, so the stored value and the shown
                // list agree. For example, a set with COMPRESSOR and FLOAT ends up as UNUSED at
                // position 0.
                currentOutlet230Volt = DorraBex.enums.Outlet230Volt.UNUSED;
                _activeDataSet.Outlet230Volt = currentOutlet230Volt;
            }

            // Position 3 only exists when the list was built for a pressure system; the reset
            // above ensures that COMPRESSOR reaches this switch only in that case.
            switch (currentOutlet230Volt)
            {
                case (DorraBex.enums.Outlet230Volt.UNUSED):
                    _currentPosOutlet230Volt = 0;
                    break;
                case (DorraBex.enums.Outlet230Volt.ALARM):
                    _currentPosOutlet230Volt = 1;
                    break;
                case (DorraBex.enums.Outlet230Volt.POWER_OUTLET):
                    _currentPosOutlet230Volt = 2;
                    break;
                case (DorraBex.enums.Outlet230Volt.COMPRESSOR):
                    _currentPosOutlet230Volt = 3;
                    break;
            }

            outlet230VoltSpinner.SetSelection(_currentPosOutlet230Volt);
        }

        /// <summary>
        /// The Create methods build each list once per fragment instance from string resources and
        /// then return the cached list.
        /// </summary>
        private List<string> CreateSiteTypeList()
        {
            if (_siteTypeList == null)
            {
                _siteTypeList = new List<string>
                {
                    GetString(Resource.String.app_configuration_siteType_single),
                    GetString(Resource.String.app_configuration_siteType_dual)
                };
            }

            return _siteTypeList;
        }

        private List<string> CreateMeasuringSystemList()
        {
            if (_measuringSystemList == null)
            {
                _measuringSystemList = new List<string>
                {
                    GetString(Resource.String.app_configuration_measuringSystem_milliAmpere),
                    GetString(Resource.String.app_configuration_measuringSystem_float),
                    GetString(Resource.String.app_configuration_measuringSystem_pressure)
                };
            }

            return _measuringSystemList;
        }

        private List<string> CreateEngineProtectionList()
        {
            if (_engineProtectionList == null)
            {
                _engineProtectionList = new List<string>
                {
                    GetString(Resource.String.app_configuration_dryRunProtection_without),
                    GetString(Resource.String.app_configuration_dryRunProtection_with)
                };
            }

            return _engineProtectionList;
        }

        /// <summary>
        /// Filled with the same two strings as the engine protection list, so it reads as
        /// without/with.
        /// </summary>
        private List<string> CreateCompressornList()
        {
            if (_compressorList == null)
            {
                _compressorList = new List<string>
                {
                    GetString(Resource.String.app_configuration_dryRunProtection_without),
                    GetString(Resource.String.app_configuration_dryRunProtection_with)
                };
            }

            return _compressorList;
        }

        /// <summary>
        /// The fourth entry, compressor control, is added only if the active set measures pressure
        /// when the list is built. With FLOAT the list has three entries, at positions 0 to 2.
        /// </summary>
        private List<string> CreateOutlet230VoltList()
        {
            if (_outlet230VoltList == null)
            {
                _outlet230VoltList = new List<string>
                {
                    GetString(Resource.String.app_configuration_230VoltOutput_unused),
                    GetString(Resource.String.app_configuration_230VoltOutput_alarm),
                    GetString(Resource.String.app_configuration_230VoltOutput_powerOutput),
                };

                // Null-conditional, so with no active data set the comparison is false and the
                // list keeps three entries.
                if (_activeDataSet?.MeasuringSystem == DorraBex.enums.MeasuringSystem.PRESSURE)
                {
                    _outlet230VoltList.Add(GetString(Resource.String.app_configuration_230VoltOutput_compressorControl));
                }
            }

            return _outlet230VoltList;
        }

        internal override string GetTitleForPage(Context c)
        {
            return c.GetString(Resource.String.viewPager_title_configuration);
        }

        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_PCM_CONFIGURATION;
        }

        public void DataSetDescriptionHasChanged (string newValue)
        {
            // A repeat of the stored text is ignored; a null value always passes this check and is
            // stored.
            if ((newValue != null) && _helper.ActiveDataSet.DataSetDescription.Equals(newValue))
            {
                return;
            }

            // Unlike the spinner handlers, this one refreshes only its own page through UpdateView
            // instead of calling _helper.UpdateViews.
            _helper.DataSetHasChanged();
            _helper.ActiveDataSet.DataSetDescription = newValue;
            UpdateView();
        }

        private void SiteTypeChanged(int position)
        {
            // Guards against callbacks that repeat the position already shown, including any that
            // InitPage triggers when it selects positions.
            if (position == _currentPosSiteType)
            {
                return;
            }

            _currentPosSiteType = position;
            _helper.DataSetHasChanged();

            // Any position other than 0 is treated as dual pump.
            if (position == 0)
            {
                _helper.ActiveDataSet.SinglePump = true;
            }
            else
            {
                _helper.ActiveDataSet.SinglePump = false;
            }

            _helper.UpdateViews();
        }

        private void MeasuringSystemChanged(int position)
        {
            if (position == _currentPosMeasuringSystem)
            {
                return;
            }

            _currentPosMeasuringSystem = position;
            _helper.DataSetHasChanged();

            // Positions outside 0 to 2 update the recorded position and mark the set changed, but
            // leave the measuring system as it was.
            if (position == 0)
            {
                _helper.ActiveDataSet.MeasuringSystem = DorraBex.enums.MeasuringSystem.FOUR_TWENTY_MA;
            }
            else if (position == 1)
            {
                _helper.ActiveDataSet.MeasuringSystem = DorraBex.enums.MeasuringSystem.FLOAT;
            }
            else if (position == 2)
            {
                _helper.ActiveDataSet.MeasuringSystem = DorraBex.enums.MeasuringSystem.PRESSURE;
            }

            // Update the settings based on the data set version
            if(_helper.ActiveDataSet.DataSetVersion == 1)
            {
                _helper.ActiveDataSet.HasCompressor = (position == 2);
            }
            else if(_helper.ActiveDataSet.DataSetVersion >= 2)
            {
                // From version 2 on, clearing the cache makes the next InitPage rebuild the outlet
                // list, adding or removing the compressor entry for the new measuring system.
                _outlet230VoltList = null;
            }

            _helper.UpdateViews();
        }

        private void EngineProtectionChanged(int position)
        {
            if (position == _currentPosEngineProtection)
            {
                return;
            }

            _currentPosEngineProtection = position;
            _helper.DataSetHasChanged();

            // Position 0 disables engine protection; any other position enables it.
            if (position == 0)
            {
                _helper.ActiveDataSet.EngineProtection = false;
            }
            else
            {
                _helper.ActiveDataSet.EngineProtection = true;
            }

            _helper.UpdateViews();
        }

        private void ExternalEngineProtectionChanged(int position)
        {
            if (position == _currentPosExternalEngineProtection)
            {
                return;
            }

            _currentPosExternalEngineProtection = position;
            _helper.DataSetHasChanged();

            // Position 0 disables external engine protection; any other position enables it.
            if (position == 0)
            {
                _helper.ActiveDataSet.ExternalEngineProtection = false;
            }
            else
            {
                _helper.ActiveDataSet.ExternalEngineProtection = true;
            }

            _helper.UpdateViews();
        }

        private void CompressorChanged(int position)
        {
            if (position == _currentPosCompressor)
            {
                return;
            }

            _currentPosCompressor = position;
            _helper.DataSetHasChanged();

            // Position 0 clears the compressor flag; any other position sets it.
            if (position == 0)
            {
                _helper.ActiveDataSet.HasCompressor = false;
            }
            else
            {
                _helper.ActiveDataSet.HasCompressor = true;
            }

            _helper.UpdateViews();
        }

        private void Outlet230VoltChanged(int position)
        {
            if (position == _currentPosOutlet230Volt)
            {
                return;
            }

            _currentPosOutlet230Volt = position;
            _helper.DataSetHasChanged();

            // The inverse of the outlet mapping in InitPage; a position with no case leaves the
            // outlet value unchanged, though the set is still marked changed.
            switch (position)
            {
                case 0:
                    _helper.ActiveDataSet.Outlet230Volt = DorraBex.enums.Outlet230Volt.UNUSED;
                    break;
                case 1:
                    _helper.ActiveDataSet.Outlet230Volt = DorraBex.enums.Outlet230Volt.ALARM;
                    break;
                case 2:
                    _helper.ActiveDataSet.Outlet230Volt = DorraBex.enums.Outlet230Volt.POWER_OUTLET;
                    break;
                case 3:
                    _helper.ActiveDataSet.Outlet230Volt = DorraBex.enums.Outlet230Volt.COMPRESSOR;
                    break;
            }

            _helper.UpdateViews();
        }

        // Implementation of the IServtoothListenerCallback interface 

        public void SpinnerValueHasChanged(int elementId, int position)
        {
            // Spinner ids not listed here are ignored.
            switch(elementId)
            {
                case Resource.Id.settings_configuration_siteTypeSpinner:
                    SiteTypeChanged(position);
                    break;
                case Resource.Id.settings_configuration_measuringSystemSpinner:
                    MeasuringSystemChanged(position);
                    break;
                case Resource.Id.settings_configuration_engineProtectionSpinner:
                    EngineProtectionChanged(position);
                    break;
                case Resource.Id.settings_configuration_externalEngineProtectionSpinner:
                    ExternalEngineProtectionChanged(position);
                    break;
                case Resource.Id.settings_configuration_compressorSpinner:
                    CompressorChanged(position);
                    break;
                case Resource.Id.settings_configuration_outlet230VoltSpinner:
                    Outlet230VoltChanged(position);
                    break;
            }
        }

        /// <summary>
        /// Kept empty so the class still implements the whole listener interface.
        /// </summary>
        public void SwitchValueHasChanged(int elementId, Boolean isChecked)
        {
            // Not required anymore here, because elements are in another page
        }

        public void TextFieldHasChanged(int elementId, string newValue)
        {
            // Only the description field is handled; other ids are ignored.
            switch(elementId)
            {
                case Resource.Id.settings_configuration_dataSetDescriptionField:
                    DataSetDescriptionHasChanged(newValue);
                    break;
            }
        }

        // Implementation of the ChooseDataSetFragment.ICallback interface

        public void HandleChooseDataSetCallback(DataSet dataSet)
        {
            // A null result leaves the current data set and views as they are.
            if (dataSet == null)
            {
                return;
            }

            _helper.ActiveDataSet = dataSet;
            // The new set may use a different measuring system, so the outlet list is cleared to
            // be rebuilt with the matching entries on the next page build.
            _outlet230VoltList = null;
            _helper.UpdateViews();
        }

        /// <summary>
        /// Implementation of the IViewPagerFragmnent interface
        /// </summary>
        /// <returns>A new created instance of this page</returns>
        public ServtoothFragment GetNewInstance()
        {
            // The new instance holds no state of its own; it loads the active data set from the
            // helper when its view is created.
            return new ConfigurationFragment();
        }
    }
}
