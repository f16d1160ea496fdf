/*
 * Shows live test readings from a connected controller and lets the user write a stored data set
 * and a new Bluetooth name to it. While the page is resumed and connected, a repeated
 * TEST_READ_DATA command runs and each result refreshes the fields from
 * Core.CurrentSiteData.InternalTestData. Two actions first send a single READ_ALL_COMMAND and park
 * their follow-up in _doOnRACompletion; DoOnRa runs it when that command succeeds or fails, either
 * disconnecting and leaving the page or opening the upload form. A successful data set write
 * disconnects and returns to the connect page. _pageActive gates click handlers and view refreshes
 * once the page is paused, detached or being left.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.helper;
using com.synelix.dorrabex.fragments.dialogs;
using com.synelix.dorrabex.uihandler;
using DorraBex.bluetooth.commandwrapper;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;

namespace com.synelix.dorrabex.fragments.internalTest
{
    public class InternalTestFragment : ServtoothBtEnabledFragment
    {
        /// <summary>
        /// Static, so the name of the last successfully started upload survives new instances and
        /// is preselected in the spinner; it starts with a fixed default.
        /// </summary>
        private static string SELECTED_DATA_SET = "1P-SD-EX";

        private readonly Random _random;
        /// <summary>
        /// Follow-up to run once the next READ_ALL_COMMAND finishes; NOTHING means that command's
        /// result is ignored.
        /// </summary>
        private enum DoOnRACompletion
        {
            LEAVE_PAGE,
            OPEN_CONFIG,
            NOTHING
        }

        private List<DataSet> _dataSets;

        /// <summary>
        /// Rebuilt on every read, in the same order as _dataSets, so a spinner position maps
        /// straight back to a data set; empty when no data sets are loaded.
        /// </summary>
        private List<string> DataSetNames
        {
            get
            {
                List<string> names = new List<string>();
                if (_dataSets != null)
                {
                    foreach (DataSet dataSet in _dataSets)
                    {
                        names.Add(dataSet.DataSetName);
                    }
                }

                return names;
            }
        }
        /// <summary>
        /// Both fields are volatile because they are read from command callbacks, which may run off
        /// the UI thread, as RefreshView's marshalling shows.
        /// </summary>
        private volatile DoOnRACompletion _doOnRACompletion = DoOnRACompletion.NOTHING;
        private volatile bool _pageActive = true;

        public InternalTestFragment()
        {
            _random = new Random();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
           
            View view = inflater.Inflate(Resource.Layout.page_internal_test_view, container, false);

            InitView(view);

            return view;
        }

        public override void OnResume()
        {
            base.OnResume();

            // Polling only starts when already connected; otherwise InitView has already shown the
            // no-data dialog.
            if (BtService.IsConnected)
            {
                StartCommunication();
            }
        }

        public override void OnPause()
        {
            base.OnPause();

            if (BtService.IsConnected)
            {
                // Marked inactive before the read-all, so its result neither refreshes the view
                // nor, with no follow-up pending, dismisses the progress dialog.
                _pageActive = false;

                StartCommunication(new SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND), true);
            }
        }

        public override void OnDetach()
        {
            base.OnDetach();

            _pageActive = false;
        }

        private void StartCommunication()
        {
            // Re-marks the page active, which both resuming and the Resume action rely on after a
            // pause.
            _pageActive = true;

            StartCommunication(new RepeatedCommandWrapper(BluetoothCommand.TEST_READ_DATA, false), true);
        }

        private void InitView(View view)
        {
            SiteData siteData = Core.CurrentSiteData;
            // Without site data or a connection only the dialog is shown and no handlers are
            // attached, including those of the upload form.
            if (siteData == null || !BtService.IsConnected)
            {
                ShowNoDataOrConDialog();

                return;
            }

            TextView boardVersion = (TextView)view.FindViewById(Resource.Id.board_version_label);
            Button uploadDataSetBtn = (Button)view.FindViewById(Resource.Id.upload_data_set_btn);

            // A blank Bluetooth name hides the whole row instead of showing an empty label.
            if (!string.IsNullOrWhiteSpace(siteData.BluetoothName))
            {
                boardVersion.Text = siteData.BluetoothName;
            }
            else
            {
                HideElement(view, Resource.Id.board_version_layout);
            }

            InitRowBackgrounds(view, Resource.Id.parent_layout);

            _dataSets = Core.DataHandler.GetDataSetList();

            if (_dataSets == null || _dataSets.Count == 0)
            {
                // With no stored data sets the upload button is hidden, so the upload form cannot
                // be opened.
                uploadDataSetBtn.Visibility = ViewStates.Gone;
            }
            else
            {
                uploadDataSetBtn.Visibility = ViewStates.Visible;

                uploadDataSetBtn.Click += (sender, e) =>
                {
                    if (_pageActive)
                    {
                        // The form is not opened here; it opens from DoOnRa once the read-all has
                        // answered.
                        _doOnRACompletion = DoOnRACompletion.OPEN_CONFIG;

                        StartCommunication(new SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND), false);
                    }
                };
            }

            UpdateView(view);

            InitUploadDataSetView(view);
        }

        private void UpdateView(View view)
        {
            InternalTestData internalTestData = Core.CurrentSiteData?.InternalTestData;

            if (internalTestData == null)
            {
                return;
            }

            // Each flag group becomes a slash-joined 0/1 string; for example, levels one and three
            // active give "1/0/1/0".
            string level = CombineAsBinary(internalTestData.LevelOneActive, internalTestData.LevelTwoActive, internalTestData.LevelThreeActive, internalTestData.LevelFourActive);
            string spinRemoteLock = CombineAsBinary(internalTestData.SpinActive, internalTestData.RemoteLockActive);
            string regulators = CombineAsBinary(internalTestData.RegulatorOneActive, internalTestData.RegulatorTwoActive);
            string pumpOne = CombineAsBinary(internalTestData.PumpOneActive, internalTestData.PumpOneMalfunctioning);
            string pumpTwo = CombineAsBinary(internalTestData.PumpTwoActive, internalTestData.PumpTwoMalfunctioning);
            string alarmPiezoBluetooth = CombineAsBinary(internalTestData.AlarmActive, internalTestData.PiezoActive, internalTestData.BluetoothActive);

            SetValueForField(view, Resource.Id.level_value, level);
            SetValueForField(view, Resource.Id.spin_remote_lock_value, spinRemoteLock);
            SetValueForField(view, Resource.Id.regulator_value, regulators);
            SetValueForField(view, Resource.Id.power_fail_value, AsBinary(internalTestData.PowerFailActive));
            SetValueForField(view, Resource.Id.battery_voltage_value, internalTestData.BatteryVoltage);
            SetValueForField(view, Resource.Id.current_pump_one_value, internalTestData.CurrentPumpOne);
            SetValueForField(view, Resource.Id.current_pump_two_value, internalTestData.CurrentPumpTwo);
            SetValueForField(view, Resource.Id.pressure_value, internalTestData.PressureValue);
            SetValueForField(view, Resource.Id.four_twenty_ma_value, internalTestData.FourTwentyMaValue);
            SetValueForField(view, Resource.Id.temp_pump_one_value, internalTestData.TempPumpOne);
            SetValueForField(view, Resource.Id.temp_pump_two_value, internalTestData.TempPumpTwo);
            SetValueForField(view, Resource.Id.pump_one_value, pumpOne);
            SetValueForField(view, Resource.Id.pump_two_value, pumpTwo);
            SetValueForField(view, Resource.Id.desiccant_value, AsBinary(internalTestData.CompressorOrSecondaryAlarmActive));
            SetValueForField(view, Resource.Id.alarm_piezo_bluetooth, alarmPiezoBluetooth);
            SetValueForField(view, Resource.Id.raw_bytes, internalTestData.RawBytes);
        }

        /// <summary>
        /// The first value gets no separator and each later one is prefixed by "/". Example: (true,
        /// false) gives "1/0"; no values give an empty string.
        /// </summary>
        private string CombineAsBinary(params bool[] values)
        {
            string separator = "";
            string result = "";

            foreach (bool value in values)
            {
                result += separator + AsBinary(value);

                separator = "/";
            }

            return result;
        }

        private string AsBinary(bool active)
        {
            return active ? "1" : "0";
        }

        private string GetBtNameForUpload()
        {
            // The upper bound is exclusive, so the value is 0 to 65535 and X4 always yields four
            // uppercase hex digits: 43981 becomes "PCM-ABCD" and 10 becomes "PCM-000A".
            int lastPartOfBtName = _random.Next(0, 65536);

            return "PCM-" + lastPartOfBtName.ToString("X4");
        }

        #region overridden methods

        internal override string GetTitleForPage(Context c)
        {
            return c.GetString(Resource.String.info_page_title);
        }

        internal override int GetNavRuleOfPage()
        {
            return ServtoothCore.NAV_INTERNAL_TEST_PAGE;
        }

        internal override CommandBarAction[] RequiredActions()
        {
            return new CommandBarAction[]
            {
                CommandBarAction.Pause,
                CommandBarAction.Disconnect
            };
        }

        #endregion overridden methods

        #region abstract methods

        /// <summary>
        /// Command callbacks may arrive on a background thread, so the update is posted to the UI
        /// thread; with no activity attached nothing is done.
        /// </summary>
        internal override void RefreshView()
        {
            if (Activity == null)
            {
                return;
            }

            Activity.RunOnUiThread(() => { UpdateView(View); });
        }

        #endregion abstract methods

        #region action bar

        public override bool OnOptionsItemSelected(int itemId)
        {
            if (itemId == Resource.Id.action_pause)
            {
                ShowResumeAction();
                HidePauseAction();

                ToggleVisibilityOfActions();

                // Stops the polling; the Resume action restarts it through StartCommunication.
                BtService.StopCommunication();

                return true;
            }

            if (itemId == Resource.Id.action_resume)
            {
                HideResumeAction();
                ShowPauseAction();

                ToggleVisibilityOfActions();

                StartCommunication();

                return true;
            }

            if (itemId == Resource.Id.action_disconnect)
            {
                // Disconnecting is deferred: the read-all runs first, then DoOnRa disconnects and
                // goes to the start page.
                _doOnRACompletion = DoOnRACompletion.LEAVE_PAGE;
                _pageActive = false;

                StartCommunication(new SingleCommandWrapper(BluetoothCommand.READ_ALL_COMMAND), false);

                return true;
            }

            return base.OnOptionsItemSelected(itemId);
        }

        #endregion action bar

        #region command callbacks

        protected override void OnDataUpdated(BluetoothCommand command)
        {
            // Read-all results are only used to run the pending follow-up, not to refresh the
            // view.
            if (command == BluetoothCommand.READ_ALL_COMMAND)
            {
                DoOnRa();
            }
            else if (command == BluetoothCommand.WRITE_DATA_SET_COMMAND)
            {
                // A successful write ends the session: disconnect, then go back to the connect
                // page on the UI thread.
                BtService.DoDisconnect();

                Activity?.RunOnUiThread(() => { Core.NavigateTo(ServtoothCore.NAV_CONNECT); });
            }
            else
            {
                if (_pageActive)
                {
                    UpdateOnlineIndicator(View, Resource.Id.internal_online_indicator, true);

                    RefreshView();
                }
            }
        }

        protected override void OnDataUpdateFailed(ServtoothFailure failure, BluetoothCommand? decodedCommand)
        {
            // A failed read-all still runs the follow-up, so leaving the page or opening the form
            // does not stall on a read error.
            if (decodedCommand == BluetoothCommand.READ_ALL_COMMAND)
            {
                DoOnRa();
            }
            else if (decodedCommand == BluetoothCommand.WRITE_DATA_SET_COMMAND)
            {
                if (IsAdded)
                {
                    CommonAlertDialog.Show(ParentFragmentManager, Resource.String.title_error, GetString(Resource.String.info_upload_data_set_error), failure);
                }
            }
            else
            {
                if (_pageActive)
                {
                    UpdateOnlineIndicator(View, Resource.Id.internal_online_indicator, false);
                }
            }
        }

        private void DoOnRa()
        {
            // Each follow-up runs at most once, because the flag returns to NOTHING afterwards
            // whichever branch ran.
            if (this._doOnRACompletion == DoOnRACompletion.LEAVE_PAGE)
            {
                BtService.DoDisconnect();

                Activity?.RunOnUiThread(() => { Core.NavigateTo(ServtoothCore.NAV_START); });
            }
            else if (this._doOnRACompletion == DoOnRACompletion.OPEN_CONFIG)
            {
                // Opening the form switches the bar to Resume and marks the device as offline.
                ShowResumeAction();
                HidePauseAction();

                ToggleVisibilityOfActions();

                UpdateOnlineIndicator(View, Resource.Id.internal_online_indicator, false);

                ShowUploadDataSetView();
            }

            _doOnRACompletion = DoOnRACompletion.NOTHING;
        }

        protected override bool ShouldDismissProgressDialog(ServtoothFailure? failure, BluetoothCommand? decodedCommand)
        {
            // The progress dialog stays up only while the page is inactive with no follow-up
            // pending, as for the read-all sent on pause.
            return _pageActive || _doOnRACompletion != DoOnRACompletion.NOTHING;
        }

        #endregion command callbacks

        private void InitUploadDataSetView(View view)
        {
            Button writeMainConfigurationBtn = (Button)view.FindViewById(Resource.Id.write_main_configuration_btn);
            Button cancelWriteMainConfigurationBtn = (Button)view.FindViewById(Resource.Id.cancel_write_main_configuration_btn);

            writeMainConfigurationBtn.Click += (sender, e) =>
            {
                if (_pageActive)
                {
                    StartUploadBtnClicked();
                }
            };

            cancelWriteMainConfigurationBtn.Click += (sender, e) =>
            {
                if (_pageActive)
                {
                    // Cancel returns to the readings layout without sending anything to the
                    // device.
                    ResetFocus();
                    HideKeyboard();

                    ShowElement(View, Resource.Id.online_indicator_parent_layout);
                    HideElement(View, Resource.Id.write_main_configuration_parent_layout);
                }
            };
        }

        private void ShowUploadDataSetView()
        {
            EditText boardVersionValue = (EditText)View.FindViewById(Resource.Id.board_version_value);
            Spinner dataSetSpinner = (Spinner)View.FindViewById(Resource.Id.data_set);

            List<string> dataSetNames = DataSetNames;

            boardVersionValue.Text = GetBtNameForUpload();
            dataSetSpinner.Adapter = new uihandler.SpinnerAdapter(Context, Resource.Layout.view_spinner_row, dataSetNames);

            // Preselects the last uploaded or default data set when its name is still in the list;
            // otherwise the spinner keeps its first entry.
            if(SELECTED_DATA_SET != null)
            {
                int currentDataSetPosition = dataSetNames.IndexOf(SELECTED_DATA_SET);

                if(currentDataSetPosition >= 0)
                {
                    dataSetSpinner.SetSelection(currentDataSetPosition);
                }
            }

            // Any error text from an earlier attempt is hidden when the form opens.
            HideElement(View, Resource.Id.write_main_configuration_error_field);
            HideElement(View, Resource.Id.online_indicator_parent_layout);
            ShowElement(View, Resource.Id.write_main_configuration_parent_layout);
        }

        private void StartUploadBtnClicked()
        {
            if (!_pageActive)
            {
                return;
            }

            EditText boardVersionValue = (EditText)View.FindViewById(Resource.Id.board_version_value);
            Spinner dataSetSpinner = (Spinner)View.FindViewById(Resource.Id.data_set);

            DataSet dataSet = GetSelectedDataSet(dataSetSpinner);
            string btName = boardVersionValue.Text;

            ValidationHelper validationHelper = new ValidationHelper();

            ServtoothFailure? btNameError = validationHelper.ValidateBluetoothName(btName);
            HashSet<ServtoothFailure> dataSetErrors = validationHelper.Validate(dataSet, btName);

            // The name check wins: data set errors are only shown when the name is valid, and then
            // only one of them.
            if (btNameError != null)
            {
                ShowError(Resource.String.error_upload_data_set_bt_name, btNameError);
            }
            else if (dataSetErrors != null && dataSetErrors.Count > 0)
            {
                ServtoothFailure? firstFailure = dataSetErrors.First();

                ShowError(Resource.String.error_upload_data_set_values, firstFailure);
            }
            else
            {
                UploadDataSet(dataSet, btName);

                // Remembered only once the upload has started, so failed validation keeps the
                // previous choice.
                SELECTED_DATA_SET = dataSet.DataSetName;

                ShowElement(View, Resource.Id.online_indicator_parent_layout);
                HideElement(View, Resource.Id.write_main_configuration_parent_layout);
            }

            // Runs on every outcome, so the keyboard closes even when an error is shown.
            HideKeyboard();
        }

        private void ShowError(int errorMessageId, ServtoothFailure? failure)
        {
            ServtoothCore core = ServtoothCore.GetInstance();

            TextView errorElement = (TextView)View.FindViewById(Resource.Id.write_main_configuration_error_field);

            if(errorElement != null)
            {
                string errorText = GetString(errorMessageId);
                string errorCodeLabel = GetString(Resource.String.error_upload_data_set_with_error_code);

                // The label's %%ERROR_NUMBER%% placeholder is replaced with the core's code for
                // the failure, and the label is added on its own line below the message.
                errorCodeLabel = errorCodeLabel.Replace("%%ERROR_NUMBER%%", core.GetErrorCodeForFailure(failure));

                errorText += "\n" + errorCodeLabel;

                errorElement.Text = errorText;
                errorElement.Visibility = ViewStates.Visible;
            }
        }

        private DataSet GetSelectedDataSet(Spinner dataSetSpinner)
        {
            int selectedPosition = dataSetSpinner.SelectedItemPosition;

            DataSet selectedDataSet = null;

            // Relies on the spinner being built from DataSetNames in _dataSets order; a position
            // past the end yields null.
            if (selectedPosition < _dataSets.Count)
            {
                selectedDataSet = _dataSets[selectedPosition];
            }

            return selectedDataSet;
        }

        private void UploadDataSet(DataSet dataSet, string btName)
        {
            // The chosen data set and name are stored on the current site data before the write
            // starts; the command is not given them directly.
            Core.CurrentSiteData.DataSet = dataSet;
            Core.CurrentSiteData.BluetoothName = btName;

            // Success or failure of this write arrives in OnDataUpdated or OnDataUpdateFailed as
            // WRITE_DATA_SET_COMMAND.
            RepeatOnErrorCommandWrapper commandWrapper = new RepeatOnErrorCommandWrapper(BluetoothCommand.WRITE_DATA_SET_COMMAND);

            StartCommunication(commandWrapper);
        }
    }
}
