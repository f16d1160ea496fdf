using System;
using System.Text;
using Android.Content;
using DorraBex.enums;
using DorraBex.objects;

namespace com.synelix.dorrabex.core.helper
{
    /// <summary>
    /// Turns device settings, live data and log entries into localized text for display, using
    /// Android string resources from the given Context.
    /// </summary>
    class StringifyHelper
    {
        /// <summary>
        /// Marks a field with no unit; StringifyField checks for this value before calling
        /// GetString with the unit id.
        /// </summary>
        internal const int NO_UNIT = -1;
        
        internal String GetDatasetNameUI(
            Context c, DataSet dataSet)
        {
            // A null, empty or whitespace-only name is shown as the standard data set name.
            var name = dataSet.DataSetName;
            if ( string.IsNullOrWhiteSpace(name))
            {
                return c.GetString(Resource.String.DataSetNameStandard);
            }
            else
            {
                return name;
            }
        }

        internal String GetSiteTypeUI(
           Context c, DataSet dataSet)
        {
            // Any site that is not single pump is shown as dual pump.
            if (dataSet.SinglePump)
            {
                return c.GetString(Resource.String.DataSetSiteTypeSinglePump);
            } else
            {
                return c.GetString(Resource.String.DataSetSiteTypeDualPump);
            }
        }

        internal String GetMeasuringSystemUI(
           Context c, DataSet dataSet)
        {
            // An enum value without a case here, for example one cast from an unknown number, is
            // shown as an empty string. The other enum getters in this class do the same.
            switch (dataSet.MeasuringSystem)
            {
                case MeasuringSystem.FLOAT:
                    return c.GetString(Resource.String.DataSetMeasuringSystemFloat);

                case MeasuringSystem.FOUR_TWENTY_MA:
                    return c.GetString(Resource.String.DataSetMeasuringSystemFourTwentyMa);

                case MeasuringSystem.PRESSURE:
                    return c.GetString(Resource.String.DataSetMeasuringSystemPressure);
            }
            return "";
        }

        internal String GetSwitchOverUI
            (Context c, DataSet dataSet)
        {
            switch (dataSet.SwitchOver)
            {
                case SwitchOver.BY_START:
                    return c.GetString(Resource.String.SwitchOverAlarm);

                case SwitchOver.PUMP_ONE_BASE:
                    return c.GetString(Resource.String.SwitchOverPumpOneBase);

                case SwitchOver.PUMP_TWO_BASE:
                    return c.GetString(Resource.String.SwitchOverPumpTwoBase);

                case SwitchOver.NONE:
                    return c.GetString(Resource.String.None);
            }
            return "";
        }

        internal String GetAlarmHandlingUI
            (Context c, DataSet dataSet)
        {
            switch (dataSet.AlarmHandling)
            {
                case AlarmHandling.BLINKING:
                    return c.GetString(Resource.String.AlarmHandlingBlinking);

                case AlarmHandling.CONTINUOUS:
                    return c.GetString(Resource.String.AlarmHandlingContinuous);
            }
            return "";
        }

        internal String GetRelayPumpOneUI(
            Context c, DataSet dataSet)
        {

            return GetRelayTypeUI(c, dataSet.RelayPumpOne);
        }

        internal String GetRelayPumpTwoUI(
            Context c, DataSet dataSet)
        {

            return GetRelayTypeUI(c, dataSet.RelayPumpTwo);
        }

        /// <summary>
        /// Shared by both relay getters, so the NO and NC text stays the same for pump one and pump
        /// two.
        /// </summary>
        internal String GetRelayTypeUI(
            Context c, RelayType type)
        {
            switch (type)
            {
                case RelayType.NO:
                    return c.GetString(Resource.String.RelayTypeNo);

                case RelayType.NC:
                    return c.GetString(Resource.String.RelayTypeNc);
            }
            return "";
        }

        internal String GetFloatTypeUI(
            DataSet dataSet)
        {
            // Shows the numeric value of the float type, not a localized name.
            return ((int)dataSet.FloatType).ToString() ?? "";
        }

        internal String GetDateForUI(
            string dateFormat, DateTime dateTime, Context c)
        {

            // The format is spliced into a composite format item, so dateFormat must not contain
            // "{" or "}" or string.Format throws a FormatException. The current culture decides
            // month and day names.
            return string.Format("{0:" + dateFormat + "}", dateTime);
        }

        public String GetHandOffAutoOneUI(
            Context c, RealTimeData realTimeData)
        {
            return GetHandOffAutoUI(c, realTimeData.HandOffAutoOne);
        }

        public String GetHandOffAutoTwoUI(
            Context c, RealTimeData realTimeData)
        {
            return GetHandOffAutoUI(c, realTimeData.HandOffAutoTwo);
        }

        /// <summary>
        /// Shared by both hand-off-auto getters; a value without a case gives an empty string.
        /// </summary>
        public String GetHandOffAutoUI(
            Context c, HandOffAuto handOffAuto)
        {
            switch (handOffAuto)
            {
                case HandOffAuto.HAND:
                    return c.GetString(Resource.String.HandOffAutoHand);

                case HandOffAuto.AUTO:
                    return c.GetString(Resource.String.HandOffAutoAuto);

                case HandOffAuto.OFF:
                    return c.GetString(Resource.String.HandOffAutoOff);
            }

            return "";
        }

        internal String GetOutlet230VoltUI(
            Context c, Outlet230Volt outlet230Volt)
        {
            switch (outlet230Volt)
            {
                case Outlet230Volt.ALARM:
                    return c.GetString(Resource.String.Outlet230VoltAlarm);

                case Outlet230Volt.COMPRESSOR:
                    return c.GetString(Resource.String.Outlet230VoltCompressor);

                case Outlet230Volt.POWER_OUTLET:
                    return c.GetString(Resource.String.Outlet230VoltPowerOutlet);

                case Outlet230Volt.UNUSED:
                    return c.GetString(Resource.String.Outlet230VoltUnused);
            }

            return "";
        }

        /// <summary>
        /// Joins software and hardware as "software/hardware", so 0x0102 and 0x0300 give "1.2/3.0".
        /// </summary>
        internal string StringifyPCMVersions(
            int versionPCMSoftware, int versionPCMHardware)
        {

            // Each value is split into two bytes by StringifyVersion, so the order of those bytes
            // decides the printed text.
            var versionPCMSoftwareAsString = StringifyVersion(versionPCMSoftware);
            var versionPCMHardwareAsString = StringifyVersion(versionPCMHardware);
            return versionPCMSoftwareAsString + "/" + versionPCMHardwareAsString;
        }

        internal string StringifyVersion(
            int versionAsInt)
        {

            // The cast to byte keeps only the low 8 bits, and the second cast keeps bits 8 to 15;
            // anything above bit 15 is dropped.
            byte major = (byte)versionAsInt;
            byte minor = (byte)(versionAsInt >> 8);

            // The byte from bits 8 to 15 is printed before the dot and the low byte after it, so
            // 0x0203 gives "2.3".
            return minor.ToString() + "." + major.ToString();
        }

        /// <summary>
        /// Builds "&lt;date&gt; &lt;text&gt; (&lt;code&gt;)", with the date formatted by the
        /// DateFormat string resource.
        /// </summary>
        internal String StringifyIncivent(
            Context c, Incivent incivent)
        {

            var dateAsString = GetDateForUI(c.GetString(Resource.String.DateFormat), incivent.Date, c);

            var message = dateAsString + " " + GetInciventText(c, incivent);
            return message;
        }

        internal String GetInciventText(
            Context c, Incivent incivent)
        {
            // Holds a resource id, not text; both lookups always return an id because unknown
            // codes fall to a "not found" string.
            int inciventCodeResourceId;
            int inciventCode = incivent.Code;

            // Incident and event codes share numbers with different meanings (21 is a level sensor
            // error as an incident but pump 1 start as an event), so the flag must pick the table
            // before the code is looked up.
            if (incivent.Incident)
            {
                inciventCodeResourceId = GetIncidentTextForCode(inciventCode);
            }
            else
            {
                inciventCodeResourceId = GetEventTextForCode(inciventCode);
            }
            //append code for debugging
            return c.GetString(inciventCodeResourceId) + " (" + inciventCode.ToString() + ")";
        }

        /// <summary>
        /// Maps an incident code to a string resource id. Any code without a case gets
        /// IncivenIncidentNotFound rather than an exception.
        /// </summary>
        private int GetIncidentTextForCode(int code)
        {
            switch (code)
            {
                //Incidents
                //Software error/failure:	Microprocessor error or watchdog time overflow	-
                case 5:
                    return Resource.String.IncivenIncidentSoftwareErrorFailure;

                //RTC not running:	The real time clock is not active	-
                case 6:
                    return Resource.String.IncivenIncidentRTCNotRunning;

                //RTC error: The real time clock is not activeRTC failure
                case 11:
                    return Resource.String.IncivenIncidentRTCError;

                //No flow: The pump is switched on for more than the monitoring time for switch off during pumping without reaching the pump off level
                case 12:
                    return Resource.String.IncivenIncidentNoFlow;

                 //Pump broken: The pump is switched on for more than the monitoring time for switch off during pumping with unreached pump off level
                case 13:
                    return Resource.String.IncivenIncidentPumpBroken;

                //Level sensor error: The current value is not within the range of determination or saturated.
                case 21:
                    return Resource.String.IncivenIncidentLevelSensorError;

                //Overpumping: Shutdown of pumping because the four-fold max. turn-on threshold was reached.
                case 22:
                    return Resource.String.IncivenIncidentOverpumping;

                //Continuous operation: Activation time did not reach zero.
                case 23:
                    return Resource.String.IncivenIncidentContinuousOperation;

                //Missing voltage system/reverse phase
                case 31:
                    return Resource.String.IncivenIncidentMissingVoltage;

                //Failure mains voltage
                case 32:
                    return Resource.String.IncivenIncidentFailureMainsVoltage;

                //General System Fail
                case 41:
                    return Resource.String.IncivenIncidentGeneralSystemFail;

                //230V alarm message 
                case 51:
                    return Resource.String.IncivenIncidentAlarmMessage;

                //MOM external: Speak signal was delayed for more than 30 s after Switching command
                case 53:
                    return Resource.String.IncivenAlarmIncidentExternalMOM;

                //External signal alert: External signal has been on for more than 30 seconds.
                case 61:
                    return Resource.String.IncivenAlarmIncidentExternalSignalAlert;

                //Power overflow
                case 71:
                    return Resource.String.IncivenAlarmIncidentPowerOverflow;

                //Battery wear: Beyond the time at which the battery of the pilot device shall be replaced.
                case 81:
                    return Resource.String.IncivenAlarmIncidentBatteryWear;

                //Battery on control unit fails: Battery of control unit has fallen below 3V.
                case 82:
                    return Resource.String.IncivenAlarmIncidentBatteryControlUnitFail;

                //Integrity violated: CRC code is not reachable
                case 91:
                    return Resource.String.IncivenAlarmIncidentIntegrityViolated;

                //Incident not found
                default:
                    return Resource.String.IncivenIncidentNotFound;
            }
        }

        /// <summary>
        /// Maps an event code to a string resource id. Cases are not in numeric order, and C#
        /// rejects a repeated case label, so a new code must use a number not already listed here.
        /// </summary>
        private int GetEventTextForCode(int code)
        {
            switch (code)
            {
                //Events
                //Starting pump 1
                case 21: return Resource.String.IncivenPump1Start;
                //Stopping pump 1
                case 22: return Resource.String.IncivenPump1Stop;
                //Starting pump 2
                case 31: return Resource.String.IncivenPump2Start;
                //Stopping pump 2
                case 32: return Resource.String.IncivenPump2Stop;
                //Starting pump 1 with delay
                case 23: return Resource.String.IncivenPump1StartDelayed;
                //Stopping pump 1 with delay
                case 24: return Resource.String.IncivenPump1StopDelayed;
                //Starting pump 2 with delay
                case 33: return Resource.String.IncivenPump2StartDelayed;
                //Stopping pump 2 with delay
                case 34: return Resource.String.IncivenPump2StopDelayed;
                //MOM signal received
                case 51: return Resource.String.IncivenMomSignalReceived;
                //MOM signal alert
                case 52: return Resource.String.IncivenMomSignaAlertReceived;
                //MOM signal offline
                case 53: return Resource.String.IncivenMomSignalOffline;
                //MOM signal online
                case 54: return Resource.String.IncivenMomSignalOnline;
                //AC-Power on
                case 71: return Resource.String.IncivenAcPowerOn;
                //AC-Power off
                case 72: return Resource.String.IncivenAcPowerOff;
                //Battery is charged
                case 73: return Resource.String.IncivenBatteryIsCharged;
                //Battery is empty
                case 74: return Resource.String.IncivenBatteryIsEmpty;
                //Manual off
                case 43: return Resource.String.IncivenManualOff;
                //Manual on
                case 44: return Resource.String.IncivenManualOn;
                //Level sensor attached
                case 61: return Resource.String.IncivenLevelSensorAttached;
                //Level sensor connected
                case 62: return Resource.String.IncivenLevelSensorConnected;
                //Level sensor detached
                case 63: return Resource.String.IncivenLevelSensorDetached;
                //Level sensor disconnected
                case 64: return Resource.String.IncivenLevelSensorDisconnected;
                //Level sensor overloaded
                case 65: return Resource.String.IncivenLevelSensorOverload;
                //Level sensor out of range
                case 66: return Resource.String.IncivenLevelSensorOutOfRange;
                //Measuring error - Pump start
                case 41: return Resource.String.IncivenMeasuringErrorPumpStart;
                //Measuring error - Pump continue
                case 42: return Resource.String.IncivenMeasuringErrorPumpContinue;
                //Position changed from upwards to downwards
                case 16: return Resource.String.IncivenPositionChangedUpwardsDownwards;
                //Position changed from downwards to upwards
                case 17: return Resource.String.IncivenPositionChangedDownwardsUpwards;
                //Switched on after low voltage
                case 15: return Resource.String.IncivenSwitchedOnAfterLowVoltage;
                //Firmware uploaded
                case 18: return Resource.String.IncivenFirmwareUploaded;
                //Setting activated
                case 19: return Resource.String.IncivenSettingActivated;
                //Startreply found
                case 13: return Resource.String.IncivenStartreplyFound;
                //Unexpected acknowledge on empty buffer
                case 14: return Resource.String.IncivenUnexpectedAcknowledgeOnEmptyBuffer;
                //General error with no special error description
                case 12: return Resource.String.IncivenGeneralErrorWithNoSpecialErrorDescription;
                //Radio module not found
                case 11: return Resource.String.IncivenRadioModuleNotFound;
                //Undo controls
                case 10: return Resource.String.IncivenUndoControls;
                //Micro-controller reset received
                case 25: return Resource.String.IncivenMicroControllerResetReceived;
                //Watchdog reset received
                case 35: return Resource.String.IncivenWatchdogResetReceived;
                //Computer start
                case 67: return Resource.String.IncivenComputerStart;
                //Computer end
                case 68: return Resource.String.IncivenComputerEnd;
                //Floater check - Pump start
                case 26: return Resource.String.IncivenFloaterCheckPumpStart;
                //Floater check - Pump continue
                case 36: return Resource.String.IncivenFloaterCheckPumpContinue;
                //Threshold deviation - Pump start exceeded
                case 27: return Resource.String.IncivenThresholdDeviationPumpStartExceeded;
                //Threshold deviation - Pump continue exceeded
                case 37: return Resource.String.IncivenThresholdDeviationPumpContinueExceeded;
                //Threshold deviation - Pump start failed
                case 28: return Resource.String.IncivenThresholdDeviationPumpStartFailed;
                //Threshold deviation - Pump continue failed
                case 38: return Resource.String.IncivenThresholdDeviationPumpStartCompanyFailed;
                //Incident signal cleared - Pump start
                case 29: return Resource.String.IncivenIncidentSignalClearedPumpStart;
                //Incident signal cleared - Pump continue
                case 39: return Resource.String.IncivenIncidentSignalClearedPumpContinue;
                //Operation within reference values - Pump start
                case 81: return Resource.String.IncivenOperationWithinReferenceValuesPumpStart;
                //Operation within reference values - Pump continue
                case 82: return Resource.String.IncivenOperationWithinReferenceValuesPumpContinue;
                //Continuously operation - Pump start
                case 83: return Resource.String.IncivenContinuouslyOperationPumpStart;
                //Continuously operation - Pump continue
                case 84: return Resource.String.IncivenContinuouslyOperationPumpContinue;
                //Overload - Pump start
                case 91: return Resource.String.IncivenOverloadPumpStart;
                //Overload - Pump continue
                case 92: return Resource.String.IncivenOverloadPumpContinue;
                //Underload - Pump start
                case 93: return Resource.String.IncivenUnderLoadPumpStart;
                //Underload - Pump continue
                case 94: return Resource.String.IncivenUnderLoadPumpStartContinue;
                //Phase fault detection - Pump start
                case 101: return Resource.String.IncivenPhaseFaultDetectionPumpStart;
                //Phase fault detection - Pump continue
                case 102: return Resource.String.IncivenPhaseFaultDetectionPumpContinue;
                //Phase failure left/right turns - Pump start
                case 103: return Resource.String.IncivenPhaseFailureLeftRightTurnsPumpStart;
                //Phase failure left/right turns - Pump continue
                case 104: return Resource.String.IncivenPhaseFailureLeftRightTurnsPumpContinue;
                //Position set upwards
                case 45: return Resource.String.IncivenSetUpwards;
                //Position set downwards
                case 46: return Resource.String.IncivenSetDownwards;
                //Relay 1 set to position NO
                case 107: return Resource.String.IncivenRelayOneSetToNo;
                //Relay 1 set to position NC
                case 108: return Resource.String.IncivenRelayOneSetToNc;
                //Relay 2 set to position NO
                case 109: return Resource.String.IncivenRelayTwoSetToNo;
                //Relay 2 set to position NC
                case 110: return Resource.String.IncivenRelayTwoSetToNc;
                //Output 230 V set to Message fault
                case 111: return Resource.String.IncivenOuput230VMessageFault;
                //Output 230 V set to Continuous operation
                case 112: return Resource.String.IncivenOuput230VContinuousOperation;
                //Output 230 V set to Outlet on
                case 113: return Resource.String.IncivenOuput230VOutletOn;
                //Output 230 V set off
                case 114: return Resource.String.IncivenOuput230VOff;
                //Individual aggregate special feature set
                case 115: return Resource.String.IncivenIndividualAggregateSpecialFeatureSet;
                //Special functions reset to standard
                case 116: return Resource.String.IncivenSpecialFunctionsResetToStandard;
                //Data set changed  - Data record 1 loaded
                case 105: return Resource.String.IncivenDataSetChangedRecordOneLoaded;
                //Data set changed  - Data record 2 loaded
                case 106: return Resource.String.IncivenDataSetChangedRecordTwoLoaded;
                //Event not found
                default: return Resource.String.IncivenEventNotFound;
            }
        }

        /// <summary>
        /// Writes a yes/no line with no unit, for example "Label : Yes" followed by lineBreak.
        /// </summary>
        internal void StringifyFieldYN(
            StringBuilder textBuilder, int textId, bool value, Context c, string indent, string lineBreak)
        {
            if (value)
            {
                StringifyField(textBuilder, textId, NO_UNIT, c.GetString(Resource.String.Yes), c, indent, lineBreak);
            }
            else
            {
                StringifyField(textBuilder, textId, NO_UNIT, c.GetString(Resource.String.No), c, indent, lineBreak);
            }
        }

        /// <summary>
        /// Same parameters as StringifyFieldYN but shows Enabled/Off instead of Yes/No. The false
        /// case reuses the Off text of the hand-off-auto setting.
        /// </summary>
        internal void StringifyField(
            StringBuilder textBuilder, int textId, bool value, Context c, string indent, string lineBreak)
        {
            if (value)
            {
                StringifyField(textBuilder, textId, NO_UNIT, c.GetString(Resource.String.Enabled), c, indent, lineBreak);
            }
            else
            {
                StringifyField(textBuilder, textId, NO_UNIT, c.GetString(Resource.String.HandOffAutoOff), c, indent, lineBreak);
            }
        }

        /// <summary>
        /// Converts the number with the current culture and writes it as text through the string
        /// overload.
        /// </summary>
        internal void StringifyField(
                StringBuilder textBuilder, int textId, int unitTextId, int value,
                Context c, string indent, string lineBreak)
        {

            StringifyField(textBuilder, textId, unitTextId, "" + value, c, indent, lineBreak);
        }

        /// <summary>
        /// Same as the int overload, for long values.
        /// </summary>
        internal void StringifyField(
                StringBuilder textBuilder, int textId, int unitTextId, long value,
                Context c, string indent, string lineBreak)
        {

            StringifyField(textBuilder, textId, unitTextId, "" + value, c, indent, lineBreak);
        }

        /// <summary>
        /// Appends indent, label, " : ", value, an optional space and unit, then lineBreak. With
        /// indent "  ", label "Delay", value "5", unit "s" and lineBreak "\n" this gives "  Delay :
        /// 5 s\n".
        /// </summary>
        internal void StringifyField(
            StringBuilder textBuilder, int textId, int unitTextId, string value,
            Context c, string indent, string lineBreak)
        {
            textBuilder.Append(indent);
            textBuilder.Append(c.GetString(textId));
            textBuilder.Append(" : ");
            textBuilder.Append(value);
            // With NO_UNIT the unit part and its space are left out, so the value is followed
            // directly by lineBreak.
            if (unitTextId != NO_UNIT)
            {
                textBuilder.Append(" ");
                textBuilder.Append(c.GetString(unitTextId));
            }
            textBuilder.Append(lineBreak);
        }
    }
}
