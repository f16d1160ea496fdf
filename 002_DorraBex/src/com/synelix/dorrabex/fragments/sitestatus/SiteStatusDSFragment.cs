/*
 * Fills a read-only page with a site's data set parameters, taken from Core.CurrentSiteData when
 * AsSiteStatus is true (the default) and from Core.CurrentHistoricData otherwise. Init picks the
 * source and checks it with CheckIntegrity. Only if that passes does it write labels, common
 * values, pump one values and, unless the data set is single-pump, pump two values. Rows are then
 * shown or hidden through a VisibilityHelper built from the same site data. RefreshView repeats
 * Init on the existing view while the fragment is visible. AsSiteStatus must be set before the
 * view is created and also picks the navigation rule the page reports.
 */
using Android.Content;
using Android.Views;
using Android.OS;
using Android.Widget;

using com.synelix.dorrabex.core;
using DorraBex.helper;
using DorraBex.objects;
using QualeVel.Internals;
using com.synelix.dorrabex.uihandler;
using com.synelix.dorrabex.core.helper;

namespace com.synelix.dorrabex.fragments.sitestatus
{

    /// <summary>
    /// Also serves as a view pager page; GetNewInstance supplies fresh copies for the pager.
    /// </summary>
    public class SiteStatusDSFragment : ServtoothFragment, ViewPagerAdapter.IViewPagerFragmnent
    {

        // helper

        readonly StringifyHelper _stringifyHelper = new StringifyHelper ();

        // variables

        bool _asSiteStatus;
        /// <summary>
        /// Built in Init from the displayed site data. It stays null until some data passes the
        /// integrity check, and it is only used after that check.
        /// </summary>
        VisibilityHelper _visibilityHelper;

        /// <summary>
        /// Chooses live or historic data. It is read on every Init, so changing it affects the next
        /// refresh as well as later navigation.
        /// </summary>
        internal bool AsSiteStatus {
            get {
                return _asSiteStatus;
            }
            set {
                _asSiteStatus = value;
            }
        }

        // constructor

        public SiteStatusDSFragment ()
                    : base ()
        {
            // Live site status is the default; a history page must set AsSiteStatus to false.
            _asSiteStatus = true;
        }

        // create callbacks

        public override View OnCreateView (LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate (Resource.Layout.Fab_Site_Status_DS, container, false);

            // Values are written first; the row background setup then receives the description
            // section id.
            Init (view);
            InitRowBackgrounds (view, Resource.Id.fab_siteStatus_sec_datasetDescription);

            return view;
        }

        // init callbacks

        void Init (View view)
        {

            SiteData initialData;
            // Chooses between the live site snapshot and the historic one currently selected in
            // Core.
            if (_asSiteStatus) {
                initialData = Core.CurrentSiteData;
            } else {
                initialData = Core.CurrentHistoricData;
            }

            // Missing data or a failed integrity check writes nothing. The view then keeps its
            // inflated contents, or on refresh the values from the last successful Init.
            if ((initialData != null) && initialData.CheckIntegrity ()) {

                var dataSet = initialData.DataSet;
                _visibilityHelper = new VisibilityHelper (initialData);

                InitCommonLabels (view);
                InitCommonValues (view, initialData);
                InitPumpOneValues (view, dataSet);
                // Pump two value fields are filled only for two-pump data sets. Whether their rows
                // show is decided separately by the visibility helper.
                if (!dataSet.SinglePump) {
                    InitPumpTwoValues (view, dataSet);
                }

                // Visibility is applied after all values are written and depends only on the
                // helper's flags.
                ToggleVisibilityOfFields (view);

            }

        }

        /// <summary>
        /// Builds composite labels. The nominal current labels append the RMS or peak sign, and the
        /// level labels join base or peak load with off or on level. Spaces inside the sign become
        /// no-break spaces (U+00A0) so the sign is not split across lines.
        /// </summary>
        void InitCommonLabels (View view)
        {
            ((TextView)view.FindViewById (Resource.Id.fab_siteStatus_ds_nominalCurrentOneLabel)).Text = GetString (Resource.String.nominalCurrent) + " " + GetString (Resource.String.signRms).Replace (" ", "\u00A0");
            ((TextView)view.FindViewById (Resource.Id.fab_siteStatus_ds_nominalCurrentTwoLabel)).Text = GetString (Resource.String.nominalCurrent) + " " + GetString (Resource.String.signPeak).Replace (" ", "\u00A0");

            ((TextView)view.FindViewById (Resource.Id.fab_siteStatus_ds_offLevelBaseLabel)).Text = GetString (Resource.String.baseLoad) + " " + GetString (Resource.String.offLevel);
            ((TextView)view.FindViewById (Resource.Id.fab_siteStatus_ds_offLevelPeakLabel)).Text = GetString (Resource.String.peakLoad) + " " + GetString (Resource.String.offLevel);

            ((TextView)view.FindViewById (Resource.Id.fab_siteStatus_ds_onLevelBaseLabel)).Text = GetString (Resource.String.baseLoad) + " " + GetString (Resource.String.onLevel);
            ((TextView)view.FindViewById (Resource.Id.fab_siteStatus_ds_onLevelPeakLabel)).Text = GetString (Resource.String.peakLoad) + " " + GetString (Resource.String.onLevel);
        }

        void InitCommonValues (View view, SiteData siteData)
        {
            // Context for the stringify helpers that turn data set values into localized text.
            var ctx = this.Context;
            var dataSet = siteData.DataSet;

            // Header

            SetValueForField (view, Resource.Id.fab_siteStatus_ds_bleName, siteData.BluetoothName);
            // The PCM version field combines the software and hardware versions through the
            // helper.
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_1_versionPCM, _stringifyHelper.StringifyPCMVersions (siteData.VersionPCMSoftware, siteData.VersionPCMHardware));

            // Common features
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_datasetName, _stringifyHelper.GetDatasetNameUI (ctx, dataSet));
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_siteType, _stringifyHelper.GetSiteTypeUI (ctx, dataSet));
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_measuringSystem, _stringifyHelper.GetMeasuringSystemUI (ctx, dataSet));
            // Boolean data set flags go through the yes/no variant of the setter.
            SetValueForFieldYesNo (view, Resource.Id.fab_siteStatus_ds_engineProtection, dataSet.EngineProtection);
            SetValueForFieldYesNo (view, Resource.Id.fab_siteStatus_ds_atexMode, dataSet.AtexMode);
            SetValueForFieldYesNo (view, Resource.Id.fab_siteStatus_ds_peakLoad, dataSet.PeakLoad);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_switchOverMode, _stringifyHelper.GetSwitchOverUI (ctx, dataSet));

            // Numeric values are passed with the string resource id of their unit. The time values
            // use the overload with an extra boolean argument.
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_measuringRange, dataSet.MeasuringRange, Resource.String.unitAmpere);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_floatType, _stringifyHelper.GetFloatTypeUI (dataSet));
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_stoppingTime, dataSet.StoppingTime, true, Resource.String.unitSecond);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_maxOnTime, dataSet.MaxOnTime, true, Resource.String.unitMinute);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_startDelay, dataSet.StartDelay, true, Resource.String.unitSecond);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_alarmDelay, dataSet.AlarmDelay, true, Resource.String.unitSecond);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_forcedStartInterval, dataSet.ForcedStartInterval, true, Resource.String.unitDay);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_forcedStartDuration, dataSet.ForcedStartDuration, true, Resource.String.unitSecond);
            SetValueForFieldYesNo (view, Resource.Id.fab_siteStatus_ds_compressor, dataSet.HasCompressor);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_alarmHandling, _stringifyHelper.GetAlarmHandlingUI (ctx, dataSet));
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_alarmLevel, dataSet.AlarmLevel, Resource.String.unitAmpere);
            // The description is shown as stored in the data set, without a helper.
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_datasetDescription, dataSet.DataSetDescription);
            SetValueForFieldYesNo (view, Resource.Id.fab_siteStatus_ds_sensorEngineProtection, dataSet.ExternalEngineProtection);
            // Unlike the other helper calls, this one receives only the outlet value, not the
            // whole data set.
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_outlet230volt, _stringifyHelper.GetOutlet230VoltUI (ctx, dataSet.Outlet230Volt));
            SetValueForFieldYesNo (view, Resource.Id.fab_siteStatus_ds_dryRunningProtection, dataSet.DryRunningProtection);
            SetValueForFieldYesNo (view, Resource.Id.fab_siteStatus_ds_leakageMonitoring, dataSet.LeakageMonitoring);
            SetValueForFieldYesNo (view, Resource.Id.fab_siteStatus_ds_stopOnLeakage, dataSet.StopOnLeakage);

        }

        void InitPumpOneValues (View view, DataSet currentDataSet)
        {
            var ctx = this.Context;

            // Pump one shows its nominal current, relay mode and base-load off and on levels.
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_nominalCurrentOne, currentDataSet.NominalCurrentOne, Resource.String.unitAmpere, true);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_relayOneMode, _stringifyHelper.GetRelayPumpOneUI (ctx, currentDataSet));
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_offLevelBase, currentDataSet.OffLevelBase, Resource.String.unitAmpere);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_onLevelBase, currentDataSet.OnLevelBase, Resource.String.unitAmpere);

        }

        void InitPumpTwoValues (View view, DataSet currentDataSet)
        {
            var ctx = this.Context;

            // Pump two mirrors pump one, using the peak-load levels instead of the base-load ones.
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_nominalCurrentTwo, currentDataSet.NominalCurrentTwo, Resource.String.unitAmpere, true);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_relayTwoMode, _stringifyHelper.GetRelayPumpTwoUI (ctx, currentDataSet));
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_offLevelPeak, currentDataSet.OffLevelPeak, Resource.String.unitAmpere);
            SetValueForField (view, Resource.Id.fab_siteStatus_ds_onLevelPeak, currentDataSet.OnLevelPeak, Resource.String.unitAmpere);
        }

        void ToggleVisibilityOfFields (View view)
        {
            // Each call shows or hides one element according to a single helper flag.
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_engineProtection, _visibilityHelper.EngineProtectionVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_compressor, _visibilityHelper.CompressorVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_nominalCurrentTwo, _visibilityHelper.NominalCurrentTwoVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_peakLoad, _visibilityHelper.PeakLoadVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_switchOverMode, _visibilityHelper.SwitchOverVisible);

            // Value, label and unit of the measuring range share one flag so they appear together;
            // the float type value, label and row work the same way below.
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_measuringRange, _visibilityHelper.MeasuringRangeVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_measuringRangeLabel, _visibilityHelper.MeasuringRangeVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_measuringRangeUnit, _visibilityHelper.MeasuringRangeVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_floatType, _visibilityHelper.FloatTypeVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_floatTypeLabel, _visibilityHelper.FloatTypeVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_floatTypeRow, _visibilityHelper.FloatTypeVisible);
            // Stopping-time value and unit are shown when either the pressure or the FourTwenty
            // flag of the helper is set.
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_stoppingTime, _visibilityHelper.VisibilityPressure || _visibilityHelper.VisibilityFourTwenty);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_stoppingTimeUnit, _visibilityHelper.VisibilityPressure || _visibilityHelper.VisibilityFourTwenty);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_offLevelPeak, _visibilityHelper.OffLevelPeakVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_offLevelBase, _visibilityHelper.OffLevelBaseVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_onLevelPeak, _visibilityHelper.OnLevelPeakVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_onLevelBase, _visibilityHelper.OnLevelBaseVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_alarmLevel, _visibilityHelper.AlarmLevelVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_maxOnTime, _visibilityHelper.MaxOnTimeVisible);

            // Second toggle of the stopping-time value, this time by StoppingTimeVisible; the unit
            // field depends only on the toggle above.
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_stoppingTime, _visibilityHelper.StoppingTimeVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_startDelay, _visibilityHelper.StartDelayVisible);

            // The relay two row follows the helper, independently of the SinglePump check in Init.
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_relayTwoMode, _visibilityHelper.RelayPumpTwoVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_1_versionPCM, _visibilityHelper.VersionPCMVisible);

            // The last flags cover optional protection and leakage features, each row toggled on
            // its own.
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_sensorEngineProtection, _visibilityHelper.ExternalEngineProtectionVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_outlet230volt, _visibilityHelper.Outlet230VoltVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_dryRunningProtection, _visibilityHelper.DryRunningProtectionVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_leakageMonitoring, _visibilityHelper.LeakageMonitoringVisible);
            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_stopOnLeakage, _visibilityHelper.StopOnLeakageVisible);

            ToggleElementVisibility (view, Resource.Id.fab_siteStatus_ds_datasetDescription, _visibilityHelper.DataSetDescriptionVisible);
        }

        /// <summary>
        /// Re-reads the core data into the view created by OnCreateView, but only while the
        /// fragment is visible.
        /// </summary>
        internal override void RefreshView ()
        {
            if (IsVisible) {
                Init (View);
            }
        }

        internal override string GetTitleForPage (Context c)
        {
            // Title for the properties tab of the site status pager.
            return c.GetString (Resource.String.siteStatus_title_eigenschaften);
        }

        internal override int GetNavRuleOfPage ()
        {
            // Live mode reports the site status rule and historic mode the history detail rule.
            if (AsSiteStatus) {
                return ServtoothCore.NAV_SITE_STATUS;
            } else {
                return ServtoothCore.NAV_HISTORY_DETAIL;
            }
        }

        #region IViewPagerFragmnent implementation

        /// <summary>
        /// The new instance starts in site-status mode through the constructor; AsSiteStatus is not
        /// copied from this instance.
        /// </summary>
        public virtual ServtoothFragment GetNewInstance ()
        {
            return new SiteStatusDSFragment ();
        }

        #endregion

    }

}
