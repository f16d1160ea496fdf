/*
 * Service page for a connected device. On creation, when connected, and on refresh it sends
 * READ_ALL_COMMAND. Each successful read fills usage, maintenance and calibration fields from
 * Core.CurrentSiteData. Edits to the maintenance interval and signal are written straight into
 * that site's DataSet and only reach the device when the user uploads with
 * WRITE_FROM_SERVICE_COMMAND. A password change puts the new password into the site data and keeps
 * the old one in _oldPasswordTemp until the write result arrives. A failed write restores the old
 * password and a successful one discards it.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.fragments.service;
using com.synelix.dorrabex.helper;
using com.synelix.dorrabex.uihandler;
using Google.Android.Material.SwitchMaterial;
using DorraBex.bluetooth.commandwrapper;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using static com.synelix.dorrabex.fragments.dialogs.ChooseUploadOrSaveFragment;
using Activity = Android.App.Activity;

namespace com.synelix.dorrabex.fragments.service {
    public class ServiceFragment : ServtoothBtEnabledFragment, IServtoothListenerCallback, ICallback {

        /// <summary>
        /// Parses the interval text field. A result without a value is treated as invalid input.
        /// </summary>
        private readonly NumberHelper _numberHelper = new NumberHelper ();
        private SiteData _currentSiteData;
        /// <summary>
        /// Rebuilt from the data set on every InitView, so which rows are shown follows the latest
        /// reading.
        /// </summary>
        private VisibilityHelper _visibilityHelper;
        /// <summary>
        /// The previous password, held only while a password-change write is pending. It is put
        /// back into the site data on write failure and cleared on success.
        /// </summary>
        private string _oldPasswordTemp;
        private View _buttonsView;

        public ServiceFragment () { }

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate (Resource.Layout.fragment_service_main, container, false);
            InitFocusWorkAround (view, Resource.Id.service_main_date);
            // Without a connection nothing is read here, and OnResume shows the no-connection
            // dialog instead.
            if (BtService.IsConnected)
            {
                StartCommunication (new SingleCommandWrapper (BluetoothCommand.READ_ALL_COMMAND));
            }
            return view;
        }

        public override void OnResume ()
        {
            base.OnResume ();
            if (!BtService.IsConnected)
            {
                ShowNoDataOrConDialog ();
            }
        }

        public void InitView (View view)
        {
            // Keeps a reference to the current site data. Later edits on this page change its
            // DataSet directly.
            _currentSiteData = Core.CurrentSiteData;
            _visibilityHelper = new VisibilityHelper(_currentSiteData.DataSet);
            // the buttons get their handlers once for the view, not again on each reading
            if (view != _buttonsView) {
                _buttonsView = view;
                InitButtons (view, _currentSiteData.DataSet);
            }
            InitPageData (view, false);
        }

        public void InitButtons (View view, DataSet dataSet)
        {
            Button history = view.FindViewById<Button> (Resource.Id.service_operation_overview_history);
            Button incidents = view.FindViewById<Button> (Resource.Id.service_operation_overview_incidents);
            Button events = view.FindViewById<Button> (Resource.Id.service_operation_overview_events);
            Button maintenance = view.FindViewById<Button> (Resource.Id.service_operation_main_maintenance);
            Button sensorCalibration = view.FindViewById<Button>(Resource.Id.service_operation_main_sensor_calibration);
            Button changePassword = view.FindViewById<Button>(Resource.Id.service_operation_main_change_password);

            history.Click += (sender, e) => {
                ResetFocus();
                Core.NavigateTo (ServtoothCore.NAV_SERVICE_EVENT_DETAIL);
            };

            incidents.Click += (sender, e) => {
                ResetFocus();
                Core.NavigateTo (ServtoothCore.NAV_SERVICE_INCIDENT_DETAIL);
            };

            events.Click += (sender, e) => {
                ResetFocus();
                Core.NavigateTo (ServtoothCore.NAV_SERVICE_DATA_SET_DETAIL);
            };

            maintenance.Click += (sender, e) => {
                ResetFocus();
                if (IsAdded)
                {
                    ConfirmSendExecuteCommandFragment.Show(ParentFragmentManager, this, BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS);
                }
            };

            // The calibration handler is only attached when the measuring system is not FLOAT.
            // Otherwise the button gets no click action.
            if (!dataSet.MeasuringSystem.Equals(MeasuringSystem.FLOAT)) {
                sensorCalibration.Click += (sender, e) => {
                    ResetFocus();
                    if (IsAdded)
                    {
                        ConfirmSendExecuteCommandFragment.Show(ParentFragmentManager, this, BluetoothCommand.EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION);
                    }
                };
            }

            changePassword.Click += (sender, e) =>
            {
                ResetFocus();
                if (IsAdded)
                {
                    ChangePasswordFragment.Show(ParentFragmentManager, this);
                }
            };
        }

        /// <summary>
        /// update is false for the first fill after a reading, which also fills usage information.
        /// It is true when refilling after a rejected entry, which skips usage information and
        /// passes false as the last argument to InitEditText and InitSwitch.
        /// </summary>
        public void InitPageData (View view, bool update)
        {
            DataSet dataSet = _currentSiteData.DataSet;
            if (!update) {
                InitUsageInformation (view);
            }
            SetValueForField (view, Resource.Id.service_maintenances_days, _currentSiteData.RealTimeData.Maintenance);
            InitEditText (view, Resource.Id.service_maintenances_interval_days, dataSet.MaintenanceInterval, this, !update);
            InitSwitch (view, Resource.Id.service_maintenances_signal_active, dataSet.MaintenanceSignal, this, !update);
            InitCalibrationData (view);
        }

        private void InitUsageInformation (View view)
        {
            RealTimeData realTimeData = _currentSiteData.RealTimeData;
            SetValueForField (view, Resource.Id.service_overview_pump_one_starts, realTimeData.StartCountOne);
            SetValueForField (view, Resource.Id.service_overview_pump_one_runningtime, realTimeData.OnTimeOne);
            // Pump two rows follow the double flag, while its start count and runtime fields have
            // their own flags.
            ToggleElementVisibility (view, Resource.Id.service_overview_pump_two_entry, _visibilityHelper.VisibilityDouble);
            ToggleElementVisibility (view, Resource.Id.service_overview_pump_two_starts_table_row, _visibilityHelper.VisibilityDouble);
            ToggleElementVisibility(view, Resource.Id.service_overview_starts_pump_two, _visibilityHelper.StartCountTwoVisible);
            ToggleElementVisibility(view, Resource.Id.service_overview_runtime_pump_two, _visibilityHelper.OnTimeTwoVisible);
            // Pump two values are only written when the double section is visible.
            if (_visibilityHelper.VisibilityDouble) {
                SetValueForField (view, Resource.Id.service_overview_pump_two_starts, realTimeData.StartCountTwo);
                SetValueForField(view, Resource.Id.service_overview_pump_two_runningtime, realTimeData.OnTimeTwo);
            }
        }

        private void InitCalibrationData (View view)
        {
            RealTimeData realTimeData = _currentSiteData.RealTimeData;
            // The calibration section, its current value and the calibration button are shown when
            // either the pressure or the FourTwenty flag is set. The level is only written then.
            bool visibility = _visibilityHelper.VisibilityPressure || _visibilityHelper.VisibilityFourTwenty;
            ToggleElementVisibility (view, Resource.Id.service_calibration_entry, visibility);
            ToggleElementVisibility (view, Resource.Id.service_calibration_current_value_field, visibility);
            ToggleElementVisibility (view, Resource.Id.service_calibration_current_value, visibility);
            ToggleElementVisibility (view, Resource.Id.service_operation_main_stopper, visibility);
            ToggleElementVisibility (view, Resource.Id.service_operation_main_sensor_calibration, visibility);
            if (visibility) {
                SetValueForField(view, Resource.Id.service_calibration_value, realTimeData.Level);
            }
        }

        /// <summary>
        /// Save asks whether to upload or save, and refresh reads all data again. Other item ids go
        /// to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected (int itemId)
        {
            if (itemId == Resource.Id.action_save)
            {
                ResetFocus();
                if (IsAdded)
                {
                    ChooseUploadOrSaveFragment.Show(ParentFragmentManager, this, false);
                }
                return true;
            }
            if (itemId == Resource.Id.action_refresh)
            {
                StartCommunication(new SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND));
                return true;
            }
            return base.OnOptionsItemSelected (itemId);
        }

        /// <summary>
        /// Only an upload choice is handled here. Any other choice does nothing on this page.
        /// </summary>
        public void HandleChooseUploadOrSaveCallback(Choice choice)
        {
            if (choice == Choice.UPLOAD && IsAdded)
            {
                StartUploadFragment.Show(ParentFragmentManager, this, BluetoothCommand.WRITE_FROM_SERVICE_COMMAND);
            }
        }

        #region Abstract methods of parent class
        
        internal override string GetTitleForPage (Context c)
        {
            return c.GetString (Resource.String.page_label_service);
        }

        internal override int GetNavRuleOfPage ()
        {
            return ServtoothCore.NAV_SERVICE;
        }

        internal override CommandBarAction[] RequiredActions ()
        {
            return new CommandBarAction[] { CommandBarAction.Refresh, CommandBarAction.Save };
        }

        #endregion

        #region Interface implementations for IServtoothListenerCallback

        /// <summary>
        /// A null value is never equal to the stored interval, so unparsable input always goes past
        /// the early return.
        /// </summary>
        public void MaintenanceIntervalHasChanged (int? newValue)
        {
            DataSet dataSet = _currentSiteData.DataSet;
            if (dataSet.MaintenanceInterval == newValue) {
                return;
            }
            // When the text gave no number, the error dialog is shown. InitPageData with update
            // true then puts the unchanged stored interval back into the fields.
            if (newValue.HasValue) {
                dataSet.MaintenanceInterval = newValue.Value;
            } else {
                if (IsAdded)
                {
                    InputErrorFragment.Show(ParentFragmentManager, GetString(Resource.String.global_value_error), GetString(Resource.String.service_maintainance_error_number));
                }
                InitPageData (View, true);
            }
        }

        public void MaintenanceSignalHasChanged (bool isChecked)
        {
            DataSet dataSet = _currentSiteData.DataSet;
            if (dataSet.MaintenanceSignal == isChecked) {
                return;
            }
            dataSet.MaintenanceSignal = isChecked;
        }

        /// <summary>
        /// This page has no spinners, so changes are ignored.
        /// </summary>
        public void SpinnerValueHasChanged (int elementId, int position)
        {
        }

        public void SwitchValueHasChanged(int elementId, bool isChecked)
        {
            if (elementId == Resource.Id.service_maintenances_signal_active)
            {
                MaintenanceSignalHasChanged(isChecked);
            }
        }

        public void TextFieldHasChanged (int elementId, string newValue)
        {
            // The edited field is recorded as LastFocus before the value is handled. Only the
            // interval field is acted on.
            LastFocus = View.FindViewById (elementId);
            switch (elementId) {
                case Resource.Id.service_maintenances_interval_days:
                MaintenanceIntervalHasChanged (_numberHelper.CastStringToInt (newValue));
                break;
            }
        }
        #endregion

        #region Implementation of callbacks called by Bluetooth connection

        protected override void OnDataUpdated (BluetoothCommand command)
        {
            // A full read rebuilds the page. RunOnUiThread is needed because Android views may
            // only be changed on the UI thread.
            if (command == BluetoothCommand.READ_ALL_COMMAND) {
                //We are in the reading step
                Activity.RunOnUiThread (() => {
                    InitView (View);
                });
            } else if(command == BluetoothCommand.WRITE_FROM_SERVICE_COMMAND || command == BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS) {
                _oldPasswordTemp = null;
                if (IsAdded)
                {
                    BluetoothWriteSuccessDialog.Show(ParentFragmentManager, this);
                }
            }
        }

        protected override void OnDataUpdateFailed (ServtoothFailure failure, BluetoothCommand? command)
        {
            BluetoothCommandHelper commandHelper = new BluetoothCommandHelper ();
            // A null command means the failure is not tied to a specific request.
            if (command == null) {
                //This is a general problem
                if (IsAdded)
                {
                    CommonAlertDialog.Show(ParentFragmentManager, Resource.String.global_warning, GetString(Resource.String.global_bluetooth_general_problem), failure);
                }
            } else if (command.Equals(BluetoothCommand.READ_ALL_COMMAND)) {
                //We are in the reading step
                String message = GetString(Resource.String.global_bluetooth_read_problem);
                if (IsAdded)
                {
                    CommonAlertDialog.Show(ParentFragmentManager, Resource.String.global_warning, message, failure);
                }
            } else if (command.Equals(BluetoothCommand.WRITE_FROM_SERVICE_COMMAND) || commandHelper.IsExecuteCommand(command.Value)) {
                //We are in the writing or executing step
                if (failure.Equals(ServtoothFailure.RECEIVED_ERROR_BYTE)) {
                    if (IsAdded)
                    {
                        CommonAlertDialog.Show(ParentFragmentManager, Resource.String.global_warning, GetString(Resource.String.global_bluetooth_wrong_password));
                    }
                } else if (IsAdded)
                {
                    CommonAlertDialog.Show(ParentFragmentManager, Resource.String.global_warning, GetString(Resource.String.global_bluetooth_general_problem), failure);
                }
                // Undoes a password change whose write failed, so the site data matches the device
                // again.
                if (!String.IsNullOrWhiteSpace(_oldPasswordTemp)) {
                    Core.CurrentSiteData.Password = _oldPasswordTemp;
                    _oldPasswordTemp = null;
                }
            }
        }

        protected override bool ShouldDismissProgressDialog(ServtoothFailure? failure, BluetoothCommand? decodedCommand)
        {
            // The progress dialog is dismissed after every result, success or failure.
            return true;
        }

        #endregion

        /// <summary>
        /// The old password is saved before the new one is set, so OnDataUpdateFailed can restore
        /// it. The upload then carries the new password to the device.
        /// </summary>
        internal void ChangePasswordCallback(string newPassword, string oldPassword)
        {
            _oldPasswordTemp = oldPassword;
            Core.CurrentSiteData.Password = newPassword;
            if (IsAdded)
            {
                StartUploadFragment.Show(ParentFragmentManager, this, BluetoothCommand.WRITE_FROM_SERVICE_COMMAND);
            }
        }
    }
}
