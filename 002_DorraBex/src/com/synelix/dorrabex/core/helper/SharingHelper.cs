/*
 * Builds a plain-text, newline-separated report of one site for sharing. The report holds the site
 * name and PCM versions, then the configured data set, then live operating data with the incident
 * and event lists. The entry point checks that DataSet, RealTimeData and BluetoothName are all set
 * and otherwise returns an empty string. The inner builder then appends the strings made by the
 * DataSet and RealTimeData overloads. One VisibilityHelper built from the same SiteData goes to
 * both sections and decides which optional lines appear. Indentation grows from a base indent,
 * which is two spaces when the report is part of a group, so grouped sites nest one level deeper.
 */
#pragma warning disable 465

namespace com.synelix.dorrabex.core.helper
{
	using System.Collections.Generic;

	using R = com.synelix.dorrabex.Resource;

	using Context			= Android.Content.Context;
	using NumberHelper		= DorraBex.helper.NumberHelper;

	using DataSet			= DorraBex.objects.DataSet;
	using Incivent			= DorraBex.objects.Incivent;
	using RealTimeData		= DorraBex.objects.RealTimeData;
	using SiteData			= DorraBex.objects.SiteData;
	using VisibilityHelper	= DorraBex.helper.VisibilityHelper;

	using StringBuilder		= System.Text.StringBuilder;
	internal class SharingHelper
	{
		/*
		 * Internals
		 */

		private readonly StringifyHelper	_stringifyHelper;
		/// <summary>
		/// Used only through StringifyLongAsDec to turn long readings into decimal text; both
		/// helpers are created once per SharingHelper and reused for every report it builds.
		/// </summary>
		private readonly NumberHelper		_numberHelper;

		/// <summary>
		/// Written with no unit in place of a temperature whenever a temperature reading equals
		/// 255.
		/// </summary>
		private const string NO_TEMP_SENSOR	= "- - -";

		/*
		 * Initialization
		 */

		internal SharingHelper()
		{
			_stringifyHelper	= new StringifyHelper();
			_numberHelper		= new NumberHelper();
		}

		/// <summary>
		/// Produces a report with inGroup false: no base indent and two leading newlines.
		/// </summary>
		internal string GetStringForSharing(Context c, SiteData siteData)
		{
			return GetStringForSharing(c, siteData, false);
		}

		internal string GetStringForSharing(Context c, SiteData siteData, bool inGroup)
		{
			string result;
			// The inner builder needs all three values. If any is null the site yields an empty
			// string rather than a partial report, so a caller joining several sites gets nothing
			// for it.
			if (siteData.DataSet != null && siteData.RealTimeData != null && siteData.BluetoothName != null)
			{
				result = GetStringForSharingInner(c, siteData, inGroup);
			}
			else
			{
				result = "";
			}
			return result;
		}

		private string GetStringForSharingInner(Context c, SiteData siteData, bool inGroup)
		{
			StringBuilder result			= new StringBuilder();

			DataSet dataSet				= siteData.DataSet;
			RealTimeData realTimeData	= siteData.RealTimeData;

			// One VisibilityHelper is created per report and shared by both sections, so they
			// agree on which optional fields apply to this site.
			VisibilityHelper visibilityHelper = new VisibilityHelper(siteData);

			string newline					= "\n";
			string baseIndent				= inGroup ? "  " : ""; // Indent for the root object level

			// Both PCM versions are merged into one string and written on a single
			// hardware-version line.
			string versions					= _stringifyHelper.StringifyPCMVersions(siteData.VersionPCMSoftware, siteData.VersionPCMHardware);

			// Grouped reports start directly with the site-name line; only a report built with
			// inGroup false gets the two leading newlines.
			if(!inGroup)
			{
				// Site Name
				result.Append(newline);
				result.Append(newline);
			}

			// baseIndent is passed as the field indent, so these top lines sit at root level: no
			// indent alone, two spaces in a group.
			_stringifyHelper.StringifyField(result, R.String.ble_site_name, StringifyHelper.NO_UNIT, siteData.BluetoothName, c, baseIndent, newline);
			_stringifyHelper.StringifyField(result, R.String.conf_hardware_version, StringifyHelper.NO_UNIT, versions, c, baseIndent, newline);

			result.Append(newline);

			// Configured Dataset
			result.Append(GetStringForSharing(c, dataSet, baseIndent, visibilityHelper));

			result.Append(newline);
			result.Append(newline);

			// The real-time section follows after one blank line, and the two trailing newlines
			// separate this site from whatever is appended after it.
			result.Append(GetStringForSharing(c, realTimeData, baseIndent, visibilityHelper));

			result.Append(newline);
			result.Append(newline);

			return result.ToString();
		}
		
		/// <summary>
		/// Writes a heading at baseIndent, subsection headings at indent and fields at
		/// doubleIndent. With baseIndent empty, indent is 2 spaces and doubleIndent is 4. With
		/// baseIndent of two spaces, indent is 4 and doubleIndent is 4 + 4 + 2 = 10 spaces. When a
		/// VisibilityHelper flag is false, its field is skipped entirely, so no empty line is left
		/// behind.
		/// </summary>
		private string GetStringForSharing(Context c, DataSet dataSet, string baseIndent, VisibilityHelper visibilityHelper)
		{
			StringBuilder result		= new StringBuilder();

			string newline				= "\n";
			string indent				= "  " + baseIndent;
			string doubleIndent			= indent + indent + baseIndent;

			result.Append(baseIndent);
			result.Append(c.GetString(R.String.configured_values));
			result.Append(newline);

			result.Append(indent);
			result.Append(c.GetString(R.String.product_data));
			result.Append(newline);
			
			// Name, site type and measuring system are always written; the StringifyHelper getters
			// supply the text shown for each.
			_stringifyHelper.StringifyField(result, R.String.conf_name, StringifyHelper.NO_UNIT, _stringifyHelper.GetDatasetNameUI(c, dataSet), c	, doubleIndent, newline);

			if (visibilityHelper.DataSetDescriptionVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.conf_description, StringifyHelper.NO_UNIT, dataSet.DataSetDescription, c, doubleIndent, newline);
			}

			_stringifyHelper.StringifyField(result, R.String.ble_product_type, 	StringifyHelper.NO_UNIT, _stringifyHelper.GetSiteTypeUI(c, dataSet)				, c	, doubleIndent, newline);
			_stringifyHelper.StringifyField(result, R.String.conf_measure_unit, StringifyHelper.NO_UNIT, _stringifyHelper.GetMeasuringSystemUI(c, dataSet)		, c	, doubleIndent, newline);

			if (visibilityHelper.EngineProtectionVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.ble_engine_protection, dataSet.EngineProtection, c, doubleIndent, newline);
			}
			
			if (visibilityHelper.ExternalEngineProtectionVisible)
			{
				_stringifyHelper.StringifyFieldYN(result, R.String.ble_external_summation, dataSet.ExternalEngineProtection, c, doubleIndent, newline);
			}

			if (visibilityHelper.CompressorVisible)
			{
				_stringifyHelper.StringifyFieldYN(result, R.String.ble_compressor, dataSet.HasCompressor, c, doubleIndent, newline);
			}
			
			if (visibilityHelper.Outlet230VoltVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.conf_230V_relay, StringifyHelper.NO_UNIT, _stringifyHelper.GetOutlet230VoltUI(c, dataSet.Outlet230Volt), c, doubleIndent, newline);
			}

			// This heading and the A1 nominal current line are always written.
			result.Append(indent);
			result.Append(c.GetString(R.String.nominal_current_o));
			result.Append(newline);

			result.Append(doubleIndent);
			result.Append(c.GetString(R.String.nominal_current));
			// The label is appended first, and the field call gets a single space as its indent,
			// so the A1 value in amperes continues the same line.
			_stringifyHelper.StringifyField(result, R.String.ble_a1, R.String.abbr_ampere, StringifyNominalCurrentOne(c, dataSet), c, " ", newline);

			// The A2 line appears only when NominalCurrentTwoVisible is set and uses the same
			// same-line layout as A1.
			if (visibilityHelper.NominalCurrentTwoVisible)
			{
				result.Append(doubleIndent);
				result.Append(c.GetString(R.String.nominal_current));
				_stringifyHelper.StringifyField(result, R.String.ble_a2, R.String.abbr_ampere, StringifyNominalCurrentTwo(c, dataSet), c, " ", newline);
			}

			// ATEX mode is written for every site, unlike the optional protection settings around
			// it.
			_stringifyHelper.StringifyField(result, R.String.conf_atex_mode, dataSet.AtexMode, c, doubleIndent, newline);
			
			if (visibilityHelper.DryRunningProtectionVisible)
			{
				_stringifyHelper.StringifyFieldYN(result, R.String.conf_dry_running_protection, dataSet.DryRunningProtection, c, doubleIndent, newline);
			}
			if (visibilityHelper.LeakageMonitoringVisible)
			{
				_stringifyHelper.StringifyFieldYN(result, R.String.ble_leakage_monitoring, dataSet.LeakageMonitoring, c	, doubleIndent, newline);
			}
			if (visibilityHelper.StopOnLeakageVisible)
			{
				_stringifyHelper.StringifyFieldYN(result, R.String.ble_stop_on_leakage, dataSet.StopOnLeakage, c	, doubleIndent, newline);
			}
			if (visibilityHelper.PeakLoadVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.ble_peak_a, dataSet.PeakLoad, c	, doubleIndent, newline);
			}
			if (visibilityHelper.SwitchOverVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.conf_selected_switch_over, StringifyHelper.NO_UNIT, _stringifyHelper.GetSwitchOverUI(c, dataSet), c	, doubleIndent, newline);
			}

			// The range heading and its value are written together, so the heading never appears
			// without its value.
			if (visibilityHelper.MeasuringRangeVisible)
			{
				result.Append(indent);
				result.Append(c.GetString(R.String.range));
				result.Append(newline);
				_stringifyHelper.StringifyField(result, R.String.ble_menu_8_current_d, R.String.abbr_bar, dataSet.MeasuringRange, c, doubleIndent, newline);
			}

			if(visibilityHelper.FloatTypeVisible)
			{
				result.Append(indent);
				result.Append(c.GetString(R.String.level_measurement));
				result.Append(newline);
				_stringifyHelper.StringifyField(result, R.String.ble_float, StringifyHelper.NO_UNIT, _stringifyHelper.GetFloatTypeUI(dataSet), c, doubleIndent, newline);
			}

			// This block is shown when either VisibilityPressure or VisibilityFourTwenty is set.
			// Inside it the two base level lines are always listed, and the peak lines only when
			// their own flags allow. Each level line again puts a label before a field written
			// with a single-space indent.
			if (visibilityHelper.VisibilityPressure || visibilityHelper.VisibilityFourTwenty)
			{
				result.Append(indent);
				result.Append(c.GetString(R.String.ble_level_pressure));
				result.Append(newline);
				result.Append(doubleIndent);
				result.Append(c.GetString(R.String.ble_off_level));
				_stringifyHelper.StringifyField(result, R.String.ble_low_a, R.String.abbr_bar, dataSet.OffLevelBase, c, " ", newline);

				if (visibilityHelper.OffLevelPeakVisible)
				{
					result.Append(doubleIndent);
					result.Append(c.GetString(R.String.ble_peak));
					_stringifyHelper.StringifyField(result, R.String.ble_low_a, R.String.abbr_bar, dataSet.OffLevelPeak, c, " ", newline);
				}

				result.Append(doubleIndent);
				result.Append(c.GetString(R.String.ble_off_level));
				_stringifyHelper.StringifyField(result, R.String.ble_high_a, R.String.abbr_bar, dataSet.OnLevelBase, c, " ", newline);

				if (visibilityHelper.OnLevelPeakVisible)
				{
					result.Append(doubleIndent);
					result.Append(c.GetString(R.String.ble_peak));
					_stringifyHelper.StringifyField(result, R.String.ble_high_a, R.String.abbr_bar, dataSet.OnLevelPeak, c, " ", newline);
				}

				// The alarm level closes the block and is written with no unit.
				_stringifyHelper.StringifyField(result, R.String.ble_error_level, StringifyHelper.NO_UNIT, dataSet.AlarmLevel, c, doubleIndent, newline);
			}

			// The time-setting heading is always written, even when all three optional timers are
			// hidden, because alarm delay and the forced start lines follow in every case.
			result.Append(indent);
			result.Append(c.GetString(R.String.time_setting));
			result.Append(newline);

			if (visibilityHelper.StoppingTimeVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.ble_sperr_sek, R.String.abbr_seconds, dataSet.StoppingTime, c, doubleIndent, newline);
			}
			if (visibilityHelper.MaxOnTimeVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.ble_max_time, R.String.abbr_seconds, dataSet.MaxOnTime, c, doubleIndent, newline);
			}
			if (visibilityHelper.StartDelayVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.ble_einschalt_time, R.String.abbr_seconds, dataSet.StartDelay, c, doubleIndent, newline);
			}
			_stringifyHelper.StringifyField(result, R.String.ble_alarm_verzoegerung, R.String.abbr_seconds, dataSet.AlarmDelay, c, doubleIndent, newline);
			_stringifyHelper.StringifyField(result, R.String.conf_forced_start_intervall, R.String.abbr_hours, dataSet.ForcedStartInterval, c, doubleIndent, newline);
			// The forced start duration gets two more spaces than its siblings: 6 spaces with no
			// base indent and 12 in a group.
			_stringifyHelper.StringifyField(result, R.String.conf_forced_start_duration, R.String.abbr_seconds, dataSet.ForcedStartDuration, c, doubleIndent + "  ", newline);

			result.Append(indent);
			result.Append(c.GetString(R.String.relay_structure));
			result.Append(newline);

			// The A1 relay type is always listed, the A2 relay type only when RelayPumpTwoVisible
			// is set, and the alarm behaviour line closes the section.
			_stringifyHelper.StringifyField(result, R.String.ble_a1, StringifyHelper.NO_UNIT, _stringifyHelper.GetRelayTypeUI(c, dataSet.RelayPumpOne), c, doubleIndent, newline);
			if (visibilityHelper.RelayPumpTwoVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.ble_a2, StringifyHelper.NO_UNIT, _stringifyHelper.GetRelayTypeUI(c, dataSet.RelayPumpTwo), c, doubleIndent, newline);
			}
			_stringifyHelper.StringifyField(result, R.String.ble_alarm_behavior, StringifyHelper.NO_UNIT, _stringifyHelper.GetAlarmHandlingUI(c, dataSet), c, doubleIndent, newline);

			return result.ToString();
		}

		/// <summary>
		/// Uses the same indent scheme as the data set section. It writes the status fields, then
		/// the incident list, then the event list, each list heading at baseIndent. Both lists are
		/// read up front so each can be checked for null or empty.
		/// </summary>
		internal string GetStringForSharing(Context c, RealTimeData realTimeData, string baseIndent, VisibilityHelper visibilityHelper)
		{
			StringBuilder result		= new StringBuilder();

			string newline				= "\n";
			string indent				= "  " + baseIndent;
			string doubleIndent			= indent + indent + baseIndent;

			List<Incivent> eventList	= realTimeData.EventList;
			List<Incivent> incidentList	= realTimeData.IncidentList;

			result.Append(baseIndent);
			result.Append(c.GetString(R.String.operating_data));
			result.Append(newline);

			result.Append(indent);
			result.Append(c.GetString(R.String.tab_status));
			result.Append(newline);

			_stringifyHelper.StringifyField(result, R.String.description_sensor_led_operational	, realTimeData.LedOperational, c, doubleIndent, newline);

			// The float state appears as one slash-joined string built by StringifyFloatStatus
			// from the same VisibilityHelper.
			if(visibilityHelper.FloatLevelVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.description_float_led			, StringifyHelper.NO_UNIT, StringifyFloatStatus(realTimeData, visibilityHelper), c, doubleIndent, newline);
			}
			if (visibilityHelper.LevelVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.description_level_led			, R.String.abbr_bar, realTimeData.Level, c, doubleIndent, newline);
			}

			// The float alarm uses the bool overload, so it prints 1 or 0.
			_stringifyHelper.StringifyField(result, R.String.description_float_alarm			, StringifyHelper.NO_UNIT, StringifyFloatStatus(realTimeData.FloatAlarmActive), c, doubleIndent, newline);
			_stringifyHelper.StringifyField(result, R.String.description_sensor_led_alarm		, realTimeData.LedAlarm, c, doubleIndent, newline);

			if (visibilityHelper.LedDryRunningProtection)
			{
				_stringifyHelper.StringifyField(result, R.String.conf_dry_running_protection	, realTimeData.LedDryRunningProtection, c, doubleIndent, newline);
			}
			if (visibilityHelper.LedRemoteLock)
			{
				_stringifyHelper.StringifyField(result, R.String.description_remote_lock		, realTimeData.LedRemoteLock, c, doubleIndent, newline);
			}

			_stringifyHelper.StringifyField(result, R.String.service					, StringifyHelper.NO_UNIT, realTimeData.Maintenance, c, doubleIndent, newline);
			// Battery voltage goes through StringifyLongAsDec, so its text comes from NumberHelper
			// together with the localized unknown string.
			_stringifyHelper.StringifyField(result, R.String.description_voltage		, R.String.abbr_volt, StringifyBatteryVoltage(c, realTimeData), c, doubleIndent, newline);

			result.Append(indent);
			result.Append(c.GetString(R.String.ble_a1));
			result.Append(newline);

			// The A1 block is always written; its current uses the same long-to-decimal conversion
			// as the voltage.
			_stringifyHelper.StringifyField(result, R.String.description_current		, R.String.abbr_ampere, StringifyCurrentValueOne(c, realTimeData), c, doubleIndent, newline);
			_stringifyHelper.StringifyField(result, R.String.description_sensor_led_pump_running			, realTimeData.LedRunningOne, c, doubleIndent, newline);
			_stringifyHelper.StringifyField(result, R.String.description_sensor_led_malfunctioning			, realTimeData.LedMalfunctioningOne, c, doubleIndent, newline);
			
			if (visibilityHelper.LedLeakageMonitoringOneVisible)
			{
				_stringifyHelper.StringifyField(result, R.String.ble_leakage_monitoring	, realTimeData.LedLeackageMonitoringOne, c, doubleIndent, newline);
			}
			if (visibilityHelper.TemperatureOneVisible)
			{
				// A reading of exactly 255 is replaced by the dash placeholder with no unit; any
				// other value is printed with the Celsius unit.
				if (realTimeData.TemperatureOne == 255)
				{
					_stringifyHelper.StringifyField(result, R.String.description_temperature	, StringifyHelper.NO_UNIT, NO_TEMP_SENSOR, c, doubleIndent, newline);
				}
				else
				{
					_stringifyHelper.StringifyField(result, R.String.description_temperature	, R.String.abbr_celsius, realTimeData.TemperatureOne, c, doubleIndent, newline);
				}
			}

			_stringifyHelper.StringifyField(result, R.String.button_hand_off_auto				, StringifyHelper.NO_UNIT, _stringifyHelper.GetHandOffAutoOneUI(c, realTimeData), c, doubleIndent, newline);
			_stringifyHelper.StringifyField(result, R.String.description_start_count			, StringifyHelper.NO_UNIT, realTimeData.StartCountOne, c, doubleIndent, newline);
			_stringifyHelper.StringifyField(result, R.String.description_ontime				, R.String.abbr_hours, realTimeData.OnTimeOne, c, doubleIndent, newline);

			// The whole A2 block depends on VisibilityDouble. Its leakage and temperature lines
			// also need their own flags, and 255 is treated as for A1.
			if (visibilityHelper.VisibilityDouble)
			{
				result.Append(indent);
				result.Append(c.GetString(R.String.ble_a2));
				result.Append(newline);

				_stringifyHelper.StringifyField(result, R.String.description_current			, R.String.abbr_ampere, StringifyCurrentValueTwo(c, realTimeData), c, doubleIndent, newline);
				_stringifyHelper.StringifyField(result, R.String.description_sensor_led_pump_running				, realTimeData.LedRunningTwo, c, doubleIndent, newline);
				_stringifyHelper.StringifyField(result, R.String.description_sensor_led_malfunctioning				, realTimeData.LedMalfunctioningTwo, c, doubleIndent, newline);
						
				if (visibilityHelper.LedLeakageMonitoringTwoVisible)
				{
					_stringifyHelper.StringifyField(result, R.String.ble_leakage_monitoring		, realTimeData.LedLeackageMonitoringTwo, c, doubleIndent, newline);
				}
				if (visibilityHelper.TemperatureTwoVisible)
				{
					if (realTimeData.TemperatureTwo == 255)
					{
						_stringifyHelper.StringifyField(result, R.String.description_temperature	, StringifyHelper.NO_UNIT, NO_TEMP_SENSOR, c, doubleIndent, newline);
					}
					else
					{
						_stringifyHelper.StringifyField(result, R.String.description_temperature	, R.String.abbr_celsius, realTimeData.TemperatureTwo, c, doubleIndent, newline);
					}
					
				}

				_stringifyHelper.StringifyField(result, R.String.button_hand_off_auto				, StringifyHelper.NO_UNIT, _stringifyHelper.GetHandOffAutoTwoUI(c, realTimeData), c, doubleIndent, newline);
				_stringifyHelper.StringifyField(result, R.String.description_start_count		, StringifyHelper.NO_UNIT, realTimeData.StartCountTwo, c, doubleIndent, newline);
				_stringifyHelper.StringifyField(result, R.String.description_ontime				, R.String.abbr_hours, realTimeData.OnTimeTwo, c, doubleIndent, newline);
			}

			result.Append(newline);
			result.Append(newline);

			result.Append(baseIndent);
			result.Append(c.GetString(R.String.incidents_list));
			result.Append(newline); 

			// A null list and an empty one are treated alike: one indented line with the localized
			// empty-list message takes the place of entries.
			if (incidentList == null || incidentList.Count == 0)
			{
				result.Append(indent);
				result.Append(c.GetString(R.String.empty_list_message));
				result.Append(newline);				
			}
			else
			{
				// Each incident gets one indented line formatted by StringifyIncivent, kept in
				// list order.
				foreach(Incivent incident in incidentList)
				{
					result.Append(indent);
					result.Append(_stringifyHelper.StringifyIncivent(c, incident));
					result.Append(newline);
				}
			}
			
			result.Append(newline);
			result.Append(newline);

			result.Append(baseIndent);
			result.Append(c.GetString(R.String.events_list));
			result.Append(newline);
			
			// Events follow the same rules as incidents, including the empty-list message for null
			// or empty.
			if (eventList == null || eventList.Count == 0)
			{
				result.Append(indent);
				result.Append(c.GetString(R.String.empty_list_message));
				result.Append(newline);				
			}
			else
			{
				foreach(Incivent eventItem in eventList)
				{
					result.Append(indent);
					result.Append(_stringifyHelper.StringifyIncivent(c, eventItem));
					result.Append(newline);
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// The two nominal current getters differ only in the field they read; both format it
		/// through StringifyLongAsDec.
		/// </summary>
		private string StringifyNominalCurrentOne(Context c, DataSet dataSet)
		{
			return StringifyLongAsDec(c, dataSet.NominalCurrentOne);
		}
		private string StringifyNominalCurrentTwo(Context c, DataSet dataSet)
		{
			return StringifyLongAsDec(c, dataSet.NominalCurrentTwo);
		}

		// RealTimeData
		internal string StringifyCurrentValueOne(Context c, RealTimeData realTimeData)
		{
			return StringifyLongAsDec(c, realTimeData.CurrentValueOne);
		}

		internal string StringifyCurrentValueTwo(Context c, RealTimeData realTimeData)
		{
			return StringifyLongAsDec(c, realTimeData.CurrentValueTwo);
		}

		internal string StringifyBatteryVoltage(Context c, RealTimeData realTimeData)
		{
			return StringifyLongAsDec(c, realTimeData.BatteryVoltage);
		}

		/// <summary>
		/// Joins the visible floats' states with slashes, adding a separator only after something
		/// has been written. Example: floats one and three visible, one active and three not. Float
		/// one gives "1" and sets sep, float two is skipped, and float three appends "/0", so the
		/// result is "1/0". With no float visible the result is empty.
		/// </summary>
		internal string StringifyFloatStatus(RealTimeData realTimeData, VisibilityHelper visibilityHelper)
		{
			StringBuilder floatStatus		= new StringBuilder();

			string sep					= "";
			if(visibilityHelper.FloatOneVisible)
			{
				floatStatus.Append(StringifyFloatStatus(realTimeData.FloatOneActive));
				sep						= "/";
			}
			if (visibilityHelper.FloatTwoVisible)
			{
				floatStatus.Append(sep);
				floatStatus.Append(StringifyFloatStatus(realTimeData.FloatTwoActive));
				sep						= "/";
			}
			if (visibilityHelper.FloatThreeVisible)
			{
				floatStatus.Append(sep);
				floatStatus.Append(StringifyFloatStatus(realTimeData.FloatThreeActive));
			}

			return floatStatus.ToString();
		}

		/// <summary>
		/// Maps true to "1" and false to "0"; the float line and the float alarm line both use it.
		/// </summary>
		internal string StringifyFloatStatus(bool active)
		{
			if (active)
			{
				return "1";
			}
			else
			{
				return "0";
			}
		}

		/// <summary>
		/// The localized unknown text is passed to NumberHelper as its second argument. Every
		/// current, nominal current and voltage value passes through here.
		/// </summary>
		private string StringifyLongAsDec(Context c, long number)
		{
			return _numberHelper.ConvertLongToDecimalString(number, c.GetString(R.String.unknown));
		}
	}
}
