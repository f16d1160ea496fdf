/*
 * Shows a read-only detail page for one data set. OnCreateView picks the data set, then fills the
 * labels, fills the values through StringifyHelper and the base SetValueForField helpers, and
 * hides rows based on the flags of a VisibilityHelper built from that data set. In current-site
 * mode the data set comes from Core.CurrentSiteData. Otherwise it is loaded by the id in
 * Core.DataSetViewActiveId. SetCurrentSiteMode must therefore be called before the view is
 * created. The mode also decides which toolbar actions are offered. Sharing runs through a choice
 * dialog that calls ChooseShareOrSaveAndHowFragmentCallBack, which writes _activeDataSet to an XML
 * file and hands it to a send intent.
 */
using System;
using Android.Content;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using com.synelix.dorrabex.core;
using com.synelix.dorrabex.core.helper;
using com.synelix.dorrabex.fragments.dialogs;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using com.synelix.dorrabex.helper;

namespace com.synelix.dorrabex.fragments.dataset
{
	public class DataSetDetailFragment : ServtoothFragment
	{
		/// <summary>
		/// Read in OnCreateView and RequiredActions, and written only by SetCurrentSiteMode, so a
		/// change after the view exists does not reload the data set.
		/// </summary>
		private bool _currentSiteMode;
		/// <summary>
		/// Stays null when neither source yields a data set. The delete action checks for that, and
		/// the share callback passes it to GetAsXMLFile as it is.
		/// </summary>
		private DataSet _activeDataSet;
		private VisibilityHelper _visibilityHelper;
		private StringifyHelper _stringifyHelper;

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var view = inflater.Inflate(Resource.Layout.fragment_dataset_detail, container, false);
			var core = Core;

			_stringifyHelper = new StringifyHelper();
			// Site mode wins even when DataSetViewActiveId is also set. The id is only used, and
			// cast from its nullable form, when it has a value.
			if (_currentSiteMode)
				_activeDataSet = core.CurrentSiteData.DataSet;
			else if (core.DataSetViewActiveId != null)
				_activeDataSet = core.DataHandler.GetDataSet((long) core.DataSetViewActiveId);
			// Without a data set the inflated layout is returned unfilled, and _visibilityHelper
			// and the row visibility are left untouched.
			if (_activeDataSet == null)
				return view;

			_visibilityHelper = new VisibilityHelper(_activeDataSet);
			InitCommonLabels(view);
			InitCommonValues(view);
			InitPumpOneValues(view);
			// Pump-two values are only written for two-pump data sets. Whether their rows are
			// shown is decided separately by the VisibilityHelper flags in
			// ToggleVisibilityOfFields.
			if (!_activeDataSet.SinglePump)
				InitPumpTwoValues(view);

			// Must run after _visibilityHelper is created above, because every flag it reads comes
			// from that helper.
			ToggleVisibilityOfFields(view);

			InitRowBackgrounds(view, Resource.Id.detail_root_linearlayout);

			return view;
		}

		#region Labels, Values & Visibility

		private void InitCommonLabels(View view)
		{
			// The second part has its spaces turned into non-breaking spaces, so the label can
			// only wrap at the single normal space between the two parts. The switch-on and peak
			// labels below get no such replacement.
			var startOffText = GetString(Resource.String.dataset_label) + " " + GetString(Resource.String.dataset_start_off).Replace(" ", "\u00A0");
			(view.FindViewById(Resource.Id.dataset_startOff_label) as TextView).Text = startOffText;

			var startOffTextTwo = GetString(Resource.String.dataset_label) + " " + GetString(Resource.String.dataset_start_off_two).Replace(" ", "\u00A0");
			(view.FindViewById(Resource.Id.dataset_startOffTwo_label) as TextView).Text = startOffTextTwo;

			var switchOnText = GetString(Resource.String.dataset_switch_on) + " " + GetString(Resource.String.dataset_operation_one);
			(view.FindViewById(Resource.Id.dataset_switchOnOne_label) as TextView).Text = switchOnText;

			var switchOnTextOp = GetString(Resource.String.dataset_peak) + " " + GetString(Resource.String.dataset_operation_one);
			(view.FindViewById(Resource.Id.dataset_switchOnOneOp_label) as TextView).Text = switchOnTextOp;

			var switchOnTextTwo = GetString(Resource.String.dataset_switch_on) + " " + GetString(Resource.String.dataset_operation_two);
			(view.FindViewById(Resource.Id.dataset_switchOnTwo_label) as TextView).Text = switchOnTextTwo;

			var switchOnTextTwoOp = GetString(Resource.String.dataset_peak) + " " + GetString(Resource.String.dataset_operation_two);
			(view.FindViewById(Resource.Id.dataset_switchOnTwoOp_label) as TextView).Text = switchOnTextTwoOp;
		}

		private void InitCommonValues(View view)
		{
			var ctx = Context;

			// Each field uses one of the base overloads chosen by argument shape. Ready-made
			// strings come from StringifyHelper, raw values go with a unit string resource, and
			// booleans go through SetValueForFieldYesNo.
			SetValueForField(view, Resource.Id.dataset_name_value, _stringifyHelper.GetDatasetNameUI(ctx, _activeDataSet));
			SetValueForField(view, Resource.Id.dataset_sitetype_value, _stringifyHelper.GetSiteTypeUI(ctx, _activeDataSet));
			SetValueForField(view, Resource.Id.dataset_calculation_value, _stringifyHelper.GetMeasuringSystemUI(ctx, _activeDataSet));
			SetValueForFieldYesNo(view, Resource.Id.dataset_enginePrtctn_value, _activeDataSet.EngineProtection);
			SetValueForFieldYesNo(view, Resource.Id.dataset_atex_value, _activeDataSet.AtexMode);
			SetValueForFieldYesNo(view, Resource.Id.dataset_enableAllPowerLvls_value, _activeDataSet.PeakLoad);
			SetValueForField(view, Resource.Id.dataset_switchOver_value, _stringifyHelper.GetSwitchOverUI(ctx, _activeDataSet));
			// Measuring range and alarm level share the measuring-range unit string.
			SetValueForField(view, Resource.Id.dataset_measuringRange_value, _activeDataSet.MeasuringRange, Resource.String.sitedata_measuringRange_unit);
			SetValueForField(view, Resource.Id.dataset_floatType_value, _stringifyHelper.GetFloatTypeUI(_activeDataSet));
			// The time fields differ only in their unit: minutes for the delays and forced running
			// time, hours for the maximum start time, and days for the forced-start interval.
			SetValueForField(view, Resource.Id.dataset_shutDownDelay_value, _activeDataSet.StoppingTime, true, Resource.String.unit_time_minute);
			SetValueForField(view, Resource.Id.dataset_maxStartTime_value, _activeDataSet.MaxOnTime, true, Resource.String.unit_time_hour);
			SetValueForField(view, Resource.Id.dataset_startDelay_value, _activeDataSet.StartDelay, true, Resource.String.unit_time_minute);
			SetValueForField(view, Resource.Id.dataset_alarmDelay_value, _activeDataSet.AlarmDelay, true, Resource.String.unit_time_minute);
			SetValueForField(view, Resource.Id.dataset_pumpProtection_value, _activeDataSet.ForcedStartInterval, true, Resource.String.unit_time_day);
			SetValueForField(view, Resource.Id.dataset_forcedRunningTime_value, _activeDataSet.ForcedStartDuration, true, Resource.String.unit_time_minute);
			SetValueForFieldYesNo(view, Resource.Id.dataset_hasCompressor_value, _activeDataSet.HasCompressor);
			SetValueForField(view, Resource.Id.dataset_alarmHandling_value, _stringifyHelper.GetAlarmHandlingUI(ctx, _activeDataSet));
			SetValueForField(view, Resource.Id.dataset_alarmLevel_value, _activeDataSet.AlarmLevel, Resource.String.sitedata_measuringRange_unit);
			SetValueForField(view, Resource.Id.dataset_description_value, _activeDataSet.DataSetDescription);
			SetValueForFieldYesNo(view, Resource.Id.dataset_externalEngineProtection_value, _activeDataSet.ExternalEngineProtection);
			// This formatter takes only the Outlet230Volt property, not the whole data set like
			// the other StringifyHelper calls.
			SetValueForField(view, Resource.Id.dataset_voltOutlet_value, _stringifyHelper.GetOutlet230VoltUI(ctx, _activeDataSet.Outlet230Volt));
			SetValueForFieldYesNo(view, Resource.Id.dataset_dryRunningProtection_value, _activeDataSet.DryRunningProtection);
			SetValueForFieldYesNo(view, Resource.Id.dataset_leakageControl_value, _activeDataSet.LeakageMonitoring);
			SetValueForFieldYesNo(view, Resource.Id.dataset_stopOnLeak_value, _activeDataSet.StopOnLeakage);
		}

		private void InitPumpOneValues(View view)
		{
			var ctx = Context;

			// The nominal current uses the overload whose unit comes before the boolean, the
			// reverse of the time fields above.
			SetValueForField(view, Resource.Id.dataset_nominalCurrentOne_value, _activeDataSet.NominalCurrentOne, Resource.String.unit_current, true);
			SetValueForField(view, Resource.Id.dataset_outputRelayOne_value, _stringifyHelper.GetRelayPumpOneUI(ctx, _activeDataSet));
			// Pump one shows the Base levels and pump two the Peak levels.
			SetValueForField(view, Resource.Id.dataset_offLvlOne_value, _activeDataSet.OffLevelBase, Resource.String.sitedata_measuringRange_unit);
			SetValueForField(view, Resource.Id.dataset_onLvlOne_value, _activeDataSet.OnLevelBase, Resource.String.sitedata_measuringRange_unit);
		}

		private void InitPumpTwoValues(View view)
		{
			var ctx = Context;

			SetValueForField(view, Resource.Id.dataset_nominalCurrentTwo_value, _activeDataSet.NominalCurrentTwo, Resource.String.unit_current, true);
			SetValueForField(view, Resource.Id.dataset_outputRelayTwo_value, _stringifyHelper.GetRelayPumpTwoUI(ctx, _activeDataSet));
			SetValueForField(view, Resource.Id.dataset_offLvlTwo_value, _activeDataSet.OffLevelPeak, Resource.String.sitedata_measuringRange_unit);
			SetValueForField(view, Resource.Id.dataset_onLvlTwo_value, _activeDataSet.OnLevelPeak, Resource.String.sitedata_measuringRange_unit);
		}

		private void ToggleVisibilityOfFields(View view)
		{
			ToggleElementVisibility(view, Resource.Id.detail_compressor_row, _visibilityHelper.CompressorVisible);
			ToggleElementVisibility(view, Resource.Id.detail_nominalCurrentTwo_row, _visibilityHelper.NominalCurrentTwoVisible);
			ToggleElementVisibility(view, Resource.Id.detail_enableALlPowerLvls_row, _visibilityHelper.PeakLoadVisible);
			ToggleElementVisibility(view, Resource.Id.detail_switchOver_row, _visibilityHelper.SwitchOverVisible);

			// The row, header and divider share one flag, so the measuring-range section appears
			// or disappears as a whole. The float-type group below works the same way.
			ToggleElementVisibility(view, Resource.Id.detail_measuringRange_row, _visibilityHelper.MeasuringRangeVisible);
			ToggleElementVisibility(view, Resource.Id.detail_measuringRange_header, _visibilityHelper.MeasuringRangeVisible);
			ToggleElementVisibility(view, Resource.Id.detail_measuringRange_divider, _visibilityHelper.MeasuringRangeVisible);

			ToggleElementVisibility(view, Resource.Id.detail_floatType_row, _visibilityHelper.FloatTypeVisible);
			ToggleElementVisibility(view, Resource.Id.detail_floatType_header, _visibilityHelper.FloatTypeVisible);
			ToggleElementVisibility(view, Resource.Id.detail_floatType_divider, _visibilityHelper.FloatTypeVisible);

			// The pressure header and divider stay visible when either the pressure flag or the
			// four-twenty flag is set.
			ToggleElementVisibility(view, Resource.Id.detail_pressure_header, _visibilityHelper.VisibilityPressure || _visibilityHelper.VisibilityFourTwenty);
			ToggleElementVisibility(view, Resource.Id.detail_pressure_divider, _visibilityHelper.VisibilityPressure || _visibilityHelper.VisibilityFourTwenty);

			// The peak and base level rows are toggled independently, so one pump's off level can
			// show while the other's is hidden.
			ToggleElementVisibility(view, Resource.Id.detail_offLvlTwo_row, _visibilityHelper.OffLevelPeakVisible);
			ToggleElementVisibility(view, Resource.Id.detail_offLvlOne_row, _visibilityHelper.OffLevelBaseVisible);

			ToggleElementVisibility(view, Resource.Id.detail_onLvlTwo_row, _visibilityHelper.OnLevelPeakVisible);
			ToggleElementVisibility(view, Resource.Id.detail_onLvlOne_row, _visibilityHelper.OnLevelBaseVisible);

			ToggleElementVisibility(view, Resource.Id.detail_alarmLevel_row, _visibilityHelper.AlarmLevelVisible);
			ToggleElementVisibility(view, Resource.Id.detail_maxStartTime_row, _visibilityHelper.MaxOnTimeVisible);
			ToggleElementVisibility(view, Resource.Id.detail_shutdownDelay_row, _visibilityHelper.StoppingTimeVisible);
			ToggleElementVisibility(view, Resource.Id.detail_startDelay_row, _visibilityHelper.StartDelayVisible);
			ToggleElementVisibility(view, Resource.Id.detail_outputRelayTwo_row, _visibilityHelper.RelayPumpTwoVisible);
			ToggleElementVisibility(view, Resource.Id.detail_enginePrtctn_row, _visibilityHelper.EngineProtectionVisible);
			ToggleElementVisibility(view, Resource.Id.detail_externalEngineProtection_row, _visibilityHelper.ExternalEngineProtectionVisible);
			ToggleElementVisibility(view, Resource.Id.detail_voltOutlet_row, _visibilityHelper.Outlet230VoltVisible);
			ToggleElementVisibility(view, Resource.Id.detail_dryRunningProtection_row, _visibilityHelper.DryRunningProtectionVisible);
			ToggleElementVisibility(view, Resource.Id.detail_leakageControl_row, _visibilityHelper.LeakageMonitoringVisible);
			ToggleElementVisibility(view, Resource.Id.detail_stopOnLeak_row, _visibilityHelper.StopOnLeakageVisible);
			ToggleElementVisibility(view, Resource.Id.detail_description_row, _visibilityHelper.DataSetDescriptionVisible);
		}

		#endregion

		#region Overrides: ServtoothFragment

		internal override string GetTitleForPage(Context c)
		{
			// Uses the same title string as the data set list page.
			return c.GetString(Resource.String.drawer_datasets);
		}

		internal override int GetNavRuleOfPage()
		{
			return ServtoothCore.NAV_DATA_SET_DETAIL;
		}

		internal override CommandBarAction[] RequiredActions()
		{
			// A data set shown from the current site can only be shared. Edit and delete are
			// offered only for data sets opened by id.
			if (!_currentSiteMode)
				return new[] {CommandBarAction.Share, CommandBarAction.Edit, CommandBarAction.Delete};
			return new[] { CommandBarAction.Share };
		}

		public override bool OnOptionsItemSelected(int itemId)
		{
			switch (itemId)
			{
				case Resource.Id.action_delete:
					// Handled as consumed, without a dialog, when no data set was loaded.
					if (_activeDataSet == null)
						return true;
					// Online data sets are never offered for deletion. An error dialog is shown
					// instead.
					if (_activeDataSet.OnlineDataSet)
					{
						// IsAdded guards every use of ParentFragmentManager here, since AndroidX
						// throws when the fragment is not attached.
						if (IsAdded)
							CommonAlertDialog.Show(ParentFragmentManager, Resource.String.alert_dialog_error_title, GetString(Resource.String.dataset_detail_onlineDataSet));
					}
                    else
					{
						if (IsAdded)
							DeleteFragment.Show(ParentFragmentManager, _activeDataSet, ServtoothCore.NAV_DATA_SET);
					}
					return true;
				case Resource.Id.action_edit:
					// The edit page reads ConfigurationActiveId, so the viewed id is copied there
					// before navigating. Edit is not offered in site mode, where this id may not
					// match the shown data set.
					Core.ConfigurationActiveId = Core.DataSetViewActiveId;
					Core.NavigateTo(ServtoothCore.NAV_DATA_SET_EDIT_CONFIGURATION);
					return true;
				case Resource.Id.action_share:
					if (IsAdded)
						ChooseShareOrSaveAndHowFragment.ShowAsDataSetPageShare(ParentFragmentManager, this, itemId);
					return true;
			}
			return base.OnOptionsItemSelected(itemId);
		}

		/// <summary>
		/// Being async void, exceptions thrown after the await do not reach the caller.
		/// </summary>
		internal override async void ChooseShareOrSaveAndHowFragmentCallBack(int actionId, ChooseShareOrSaveAndHowFragment.Choice choice)
		{
			if (actionId == Resource.Id.action_share)
			{
				// A null file ends the share silently, without a dialog.
				var sendFile = await Core.GetAsXMLFile(_activeDataSet, Context);

				if (sendFile != null)
				{
					// The authority string must match a FileProvider declared in the app manifest,
					// or GetUriForFile throws.
					var uri = FileProvider.GetUriForFile(Context, "com.synelix.dorrabex.fileprovider", sendFile);
					var shareIntent = new Intent();
					shareIntent.SetAction(Intent.ActionSend);

					shareIntent.PutExtra(Intent.ExtraStream, uri);

					// The MIME type and extras depend on the choice. The DS_TO_NORNEMEX choice
					// prefills a recipient and a subject, and any other choice value leaves the
					// type unset.
					if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_TO_NORNEMEX)
					{
						shareIntent.SetType("message/rfc822");
                        shareIntent.PutExtra(Intent.ExtraEmail, new[] { "datasets@vendor.example" });
						shareIntent.PutExtra(Intent.ExtraSubject, "DorraBex data set request");
					}
                    else if (choice == ChooseShareOrSaveAndHowFragment.Choice.DS_FREE)
					{
						shareIntent.SetType("text/plain");
					}

					// The intent is handed to the base class first, and only then is the share
					// started with it.
					UpdateShareIntent(shareIntent);
					StartShare();
				}
            }
		}

		/// <summary>
		/// Must be called before OnCreateView, which is where the mode is read.
		/// </summary>
		public void SetCurrentSiteMode(bool currentSiteMode)
		{
			_currentSiteMode = currentSiteMode;
		}

		#endregion
	}
}
