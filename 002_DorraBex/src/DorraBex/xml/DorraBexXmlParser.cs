/*
 * Reads a data-set list from an XML file with a forward-only XmlTextReader. It switches on each
 * start element's name and fills the current DataSet through small parse helpers, each of which
 * reads that element's text. At every dataSet end tag the data set is validated, cleaned up,
 * flagged as online or not and collected. Only after the whole document has been read are the list
 * and its version handed to the IDataHandler in one step. Field elements must sit inside a dataSet
 * element, because each one writes into the data set that the dataSet start tag created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using QualeVel;
using DorraBex.core;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.interfaces;
using DorraBex.objects;

namespace DorraBex.xml
{
    /// <summary>
    /// This class takes cares for parsing of the config files that can be imported to register a new set data sets into this app.
    /// Also provided is some basic validation in order to validate the input xml for validity.
    /// </summary>
    internal class DorraBexXmlParser
    {
        /// <summary>
        /// Element names that ParseDorrabexData matches and DorraBexXmlWriter writes. The switch
        /// compares them exactly, so case matters; TAG_STOP_ON_LEAKAGE is the only one that starts
        /// with an upper-case letter.
        /// </summary>
        internal const string TAG_DORRABEX = "dorrabex";
        internal const string TAG_VERSION = "version";

        internal const string TAG_DATA_SET_LIST = "dataSetList";
        internal const string TAG_DATA_SET = "dataSet";

        internal const string TAG_NAME = "name";
        internal const string TAG_SITE_TYPE = "siteType";
        internal const string TAG_MEASURING_SYSTEM = "measuringSystem";

        internal const string TAG_ENGINE_PROTECTION = "engineProtection";
        internal const string TAG_COMPRESSOR = "compressor";

        internal const string TAG_NOMINAL_CURRENT_ONE = "nominalCurrentOne";
        internal const string TAG_NOMINAL_CURRENT_TWO = "nominalCurrentTwo";

        internal const string TAG_ATEX_MODE = "atexMode";

        internal const string TAG_PEAK_LOAD = "peakLoad";

        internal const string TAG_SWITCH_OVER = "switchOver";

        internal const string TAG_MEASURING_RANGE = "measuringRange";

        internal const string TAG_FLOAT_TYPE = "floatType";

        internal const string TAG_OFF_BASE_PUMP = "offBasePump";

        internal const string TAG_OFF_PEAK_PUMP = "offPeakPump";

        internal const string TAG_ON_BASE_PUMP = "onBasePump";

        internal const string TAG_ON_PEAK_PUMP = "onPeakPump";

        internal const string TAG_ALARM_LEVEL = "alarmLevel";

        internal const string TAG_STOPPING_TIME = "stoppingTime";

        internal const string TAG_MAX_ON_TIME = "maxOnTime";

        internal const string TAG_START_DELAY = "startDelay";

        internal const string TAG_ALARM_DELAY = "alarmDelay";

        internal const string TAG_FORCED_START_INTERVAL = "forcedStartAfterXHours";

        internal const string TAG_FORCED_START_DURATION = "forcedStartDuration";

        internal const string TAG_RELAY_TYPE_ONE = "relayTypePumpOne";

        internal const string TAG_RELAY_TYPE_TWO = "relayTypePumpTwo";

        internal const string TAG_ALARM_RELAY = "alarmRelay";

        internal const string TAG_DATA_SET_VERSION = "dataSetVersion";

        internal const string TAG_DRY_RUNNING_PROTECTION = "dryRunProtection";

        internal const string TAG_LEAKAGE_MONITORING = "leakageMonitoring";

        internal const string TAG_STOP_ON_LEAKAGE = "StopOnLeakage";

        internal const string TAG_EXTERNAL_ENGINE_PROTECTION = "motorProtectionSwitch";

        internal const string TAG_OUTLET_230_VOLT = "outlet230Volt";

        internal const string TAG_DATA_SET_DESCRIPTION = "description";

        /// <summary>
        /// Value texts are compared after ParseTextAndPrepare has lower-cased and trimmed the
        /// element text, so they must stay lower-case to match. The writer emits these same
        /// constants, which keeps a written file readable here.
        /// </summary>
        internal const string VALUE_BOOLEAN_TRUE = "true";
        internal const string VALUE_BOOLEAN_FALSE = "false";

        internal const string VALUE_SITE_TYPE_SINGLE = "single";
        internal const string VALUE_SITE_TYPE_DOUBLE = "double";

        internal const string VALUE_MEASURING_SYSTEM_FLOAT = "float";
        internal const string VALUE_MEASURING_SYSTEM_PRESSURE = "pressure";
        internal const string VALUE_MEASURING_SYSTEM_FOUR_TWENTY_MA = "4-20ma";

        internal const string VALUE_BY_START = "by_start";
        internal const string VALUE_PUMP_ONE_BASE = "p1";
        internal const string VALUE_PUMP_TWO_BASE = "p2";

        internal const string VALUE_RELAY_TYPE_NC = "nc";
        internal const string VALUE_RELAY_TYPE_NO = "no";

        internal const string VALUE_ALARM_HANDLING_BLINKING = "blinking";
        internal const string VALUE_ALARM_HANDLING_CONTINUOUS = "continuous";

        internal const string VALUE_OUTLET_230_VOLT_ALARM = "alarm";
        internal const string VALUE_OUTLET_230_VOLT_COMPRESSOR = "compressor";
        internal const string VALUE_OUTLET_230_VOLT_POWER = "power_outlet";
        internal const string VALUE_OUTLET_230_VOLT_UNUSED = "unused";

        /// <summary>
        /// _validationHelper checks each finished data set, _dataSetHelper then tidies it, and
        /// _numberHelper turns numeric element text into ints.
        /// </summary>
        private readonly NumberHelper _numberHelper;
        private readonly DataSetHelper _dataSetHelper;
        private readonly ValidationHelper _validationHelper;

        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(DorraBexXmlParser));

        public DorraBexXmlParser()
        {
            _numberHelper = new NumberHelper();
            _dataSetHelper = new DataSetHelper();
            _validationHelper = new ValidationHelper();
        }

        /// <summary>
        /// Returns false only for a null path. The file is not opened here, so problems with its
        /// content only show up when ParseXML runs.
        /// </summary>
        public bool ValidateXML(string path)
        {
            if (path == null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shorthand for a plain, non-encoded file whose data sets are imported as online data
        /// sets.
        /// </summary>
        internal void ParseXML(string path, IDataHandler dataHandler)
        {
            ParseXML(path, dataHandler, true, false);
        }

        /// <summary>
        /// asOnlineDataSets decides whether existing online sets are replaced and how every parsed
        /// set is flagged. encodedData makes the file go through DecodeFile first.
        /// </summary>
        internal void ParseXML(string path, IDataHandler dataHandler, bool asOnlineDataSets, bool encodedData)
        {
            if(encodedData)
            {
                // Decoding has to finish before the reader below opens the same path, because the
                // reader parses whatever is at that path.
                DorraBexCore.GetInstance().DecodeFile(path);
            }
            using (var reader = new XmlTextReader(path))
            {
                // With whitespace-only nodes suppressed, Read lands only on elements, text and end
                // tags, which is what the switch and the end-tag check expect.
                reader.WhitespaceHandling = WhitespaceHandling.None;
                // A null resolver stops the reader from fetching external DTDs or entities while
                // it parses.
                reader.XmlResolver = null;

                ParseDorrabexData(reader, dataHandler, asOnlineDataSets);
            }
        }

        /// <summary>
        /// Nothing reaches dataHandler until the loop has finished. An exception from a parse
        /// helper or from validation therefore leaves the handler exactly as it was, because the
        /// import is all or nothing.
        /// </summary>
        private void ParseDorrabexData(XmlTextReader reader, IDataHandler dataHandler, bool asOnlineDataSets)
        {
            List<DataSet> dataSets = new List<DataSet>();
            DataSet dataSet = null;
            // Stays null unless a version element appears; a null here rejects the whole file at
            // the end.
            string listVersion = null;

            // Counts dataSetList start tags; a file may contain only one list.
            short dataSetCounter = 0;

            while (reader.Read())
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case TAG_VERSION:
                            // The version is kept as lower-cased, trimmed text; the writer puts
                            // 200 here.
                            listVersion = ParseTextAndPrepare(reader);
                            break;
                        case TAG_DATA_SET_LIST:
                            // The check after the switch stops the loop as soon as this reaches 2.
                            dataSetCounter++;
                            break;
                        case TAG_DATA_SET:
                            // Each dataSet start tag replaces the reference, so the fields that
                            // follow go into a fresh object.
                            dataSet = new DataSet();
                            //Assumes V1 if no version given
                            dataSet.DataSetVersion = DataSet.V1;
                            break;
                        case TAG_NAME:
                            // Names are trimmed but keep their case, unlike enum-like values,
                            // which are lower-cased.
                            dataSet.DataSetName = ParseNameOrDescription(reader);
                            break;
                        case TAG_SITE_TYPE:
                            // SinglePump is true for "single" and false for "double"; any other
                            // text throws.
                            dataSet.SinglePump = ParseSiteType(reader);
                            break;
                        case TAG_MEASURING_SYSTEM:
                            dataSet.MeasuringSystem = ParseMeasuringSystem(reader);
                            break;
                        case TAG_ENGINE_PROTECTION:
                            dataSet.EngineProtection = ParseBoolean(reader);
                            break;
                        case TAG_COMPRESSOR:
                            dataSet.HasCompressor = ParseBoolean(reader);
                            break;
                        case TAG_NOMINAL_CURRENT_ONE:
                            // Currents are decimal text turned into an int by ParseDecimal, not by
                            // ParseInteger.
                            dataSet.NominalCurrentOne = ParseDecimal(reader);
                            break;
                        case TAG_NOMINAL_CURRENT_TWO:
                            dataSet.NominalCurrentTwo = ParseDecimal(reader);
                            break;
                        case TAG_ATEX_MODE:
                            dataSet.AtexMode = ParseBoolean(reader);
                            break;
                        case TAG_PEAK_LOAD:
                            dataSet.PeakLoad = ParseBoolean(reader);
                            break;
                        case TAG_SWITCH_OVER:
                            dataSet.SwitchOver = ParseSwitchOver(reader);
                            break;
                        case TAG_MEASURING_RANGE:
                            dataSet.MeasuringRange = ParseInteger(reader);
                            break;
                        case TAG_FLOAT_TYPE:
                            dataSet.FloatType = ParseFloatType(reader);
                            break;
                        case TAG_OFF_BASE_PUMP:
                            dataSet.OffLevelBase = ParseInteger(reader);
                            break;
                        case TAG_OFF_PEAK_PUMP:
                            dataSet.OffLevelPeak = ParseInteger(reader);
                            break;
                        case TAG_ON_BASE_PUMP:
                            dataSet.OnLevelBase = ParseInteger(reader);
                            break;
                        case TAG_ON_PEAK_PUMP:
                            dataSet.OnLevelPeak = ParseInteger(reader);
                            break;
                        case TAG_ALARM_LEVEL:
                            dataSet.AlarmLevel = ParseInteger(reader);
                            break;
                        case TAG_STOPPING_TIME:
                            dataSet.StoppingTime = ParseInteger(reader);
                            break;
                        case TAG_MAX_ON_TIME:
                            dataSet.MaxOnTime = ParseInteger(reader);
                            break;
                        case TAG_START_DELAY:
                            dataSet.StartDelay = ParseInteger(reader);
                            break;
                        case TAG_ALARM_DELAY:
                            dataSet.AlarmDelay = ParseInteger(reader);
                            break;
                        case TAG_FORCED_START_INTERVAL:
                            dataSet.ForcedStartInterval = ParseInteger(reader);
                            break;
                        case TAG_FORCED_START_DURATION:
                            dataSet.ForcedStartDuration = ParseInteger(reader);
                            break;
                        case TAG_RELAY_TYPE_ONE:
                            dataSet.RelayPumpOne = ParseRelayType(reader);
                            break;
                        case TAG_RELAY_TYPE_TWO:
                            dataSet.RelayPumpTwo = ParseRelayType(reader);
                            break;
                        case TAG_ALARM_RELAY:
                            dataSet.AlarmHandling = ParseAlarmHandling(reader);
                            break;
                        case TAG_DATA_SET_VERSION:
                            // This overrides the V1 default wherever the tag appears in the data
                            // set. Nothing else in this loop depends on the version.
                            dataSet.DataSetVersion = ParseInteger(reader);
                            break;
                        case TAG_DRY_RUNNING_PROTECTION:
                            dataSet.DryRunningProtection = ParseBoolean(reader);
                            break;
                        case TAG_LEAKAGE_MONITORING:
                            dataSet.LeakageMonitoring = ParseBoolean(reader);
                            break;
                        case TAG_STOP_ON_LEAKAGE:
                            dataSet.StopOnLeakage = ParseBoolean(reader);
                            break;
                        case TAG_EXTERNAL_ENGINE_PROTECTION:
                            dataSet.ExternalEngineProtection = ParseBoolean(reader);
                            break;
                        case TAG_OUTLET_230_VOLT:
                            dataSet.Outlet230Volt = ParseOutlet230Volt(reader);
                            break;
                        case TAG_DATA_SET_DESCRIPTION:
                            dataSet.DataSetDescription = ParseNameOrDescription(reader);
                            break;
                    }
                }

                //Hit end tag, store the data set.
                if (reader.NodeType == XmlNodeType.EndElement && TAG_DATA_SET.Equals(reader.Name))
                {
                    //Do some initial validation of the data in the data set.
                    HashSet<ServtoothFailure> foundFailures = _validationHelper.Validate(dataSet);
                    // Any failure aborts the whole file. The failure reported first is whichever
                    // one the HashSet enumerates first, and the full set is passed along as well.
                    if (foundFailures != null && foundFailures.Count > 0)
                    {
                        LOGGER.LogEnumerable("foundFailures", foundFailures);
                        throw ServtoothException.CreateAndLogR(foundFailures.First(), foundFailures);
                    }

                    // Clean-up runs only on a data set that has already passed validation.
                    _dataSetHelper.CleanUp(dataSet);

                    dataSet.OnlineDataSet = asOnlineDataSets;
                    dataSets.Add(dataSet);
                    // Clears the reference so that a finished data set can't be changed by later
                    // elements.
                    dataSet = null;
                }
                // Checked after every node. Once a second dataSetList has started, the list is
                // dropped so that the final check rejects the file.
                if(dataSetCounter > 1)
                {
                    //Should be impossible this xml file has something wrong
                    dataSets = null;
                    break;
                }
            }

            // Rejects a file with a second list or with no version. A file that has a version but
            // no data sets still passes, with an empty list; if asOnlineDataSets is set, that
            // empty list just removes all online sets.
            if (dataSets == null || listVersion == null)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.DOWNLOAD_XML_INVALID, (Exception)null);
            }
            else
            {
                // Online sets are removed only after the file has parsed and validated in full, so
                // a broken download keeps the previous ones.
                if(asOnlineDataSets)
                {
                    dataHandler.RemoveAllOnlineDataSets();
                }
                dataHandler.AddDataSets(dataSets);
                dataHandler.SetCurrentDataSetListVersion(listVersion);
            }
        }

        /// <summary>
        /// Trims the surrounding newlines and tabs that the writer puts around each value.
        /// </summary>
        private string ParseNameOrDescription(XmlTextReader reader)
        {
            string result = ParseText(reader);

            if (result != null)
            {
                return result.Trim();
            }

            return null;
        }

        private bool ParseSiteType(XmlTextReader reader)
        {
            string siteType = ParseTextAndPrepare(reader);

            // An empty or missing element gives "" from ParseTextAndPrepare, which lands in
            // default and throws.
            switch (siteType)
            {
                case VALUE_SITE_TYPE_SINGLE:
                    return true;
                case VALUE_SITE_TYPE_DOUBLE:
                    return false;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_VALUE_FOR_FIELD, "Parsing singe/double", siteType);
            }
        }

        private MeasuringSystem ParseMeasuringSystem(XmlTextReader reader)
        {
            string measuringSystem = ParseTextAndPrepare(reader);

            switch (measuringSystem)
            {
                case VALUE_MEASURING_SYSTEM_FLOAT:
                    return MeasuringSystem.FLOAT;
                case VALUE_MEASURING_SYSTEM_PRESSURE:
                    return MeasuringSystem.PRESSURE;
                case VALUE_MEASURING_SYSTEM_FOUR_TWENTY_MA:
                    return MeasuringSystem.FOUR_TWENTY_MA;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_VALUE_FOR_FIELD, "Parsing MeasuringSystem", measuringSystem);
            }
        }

        /// <summary>
        /// This is the one enum field that never throws: unknown or empty text becomes NONE. The
        /// writer writes NONE back as by_start.
        /// </summary>
        private SwitchOver ParseSwitchOver(XmlTextReader reader)
        {
            string switchOver = ParseTextAndPrepare(reader);

            switch (switchOver)
            {
                case VALUE_BY_START:
                    return SwitchOver.BY_START;
                case VALUE_PUMP_ONE_BASE:
                    return SwitchOver.PUMP_ONE_BASE;
                case VALUE_PUMP_TWO_BASE:
                    return SwitchOver.PUMP_TWO_BASE;
                default:
                    return SwitchOver.NONE;
            }
        }

        /// <summary>
        /// Reads the value as a number. Both 0 and an empty element (which ParseInteger returns as
        /// 0) map to TWO. Text that isn't a number becomes -1 and throws.
        /// </summary>
        private FloatType ParseFloatType(XmlTextReader reader)
        {
            int floatType = ParseInteger(reader);

            switch (floatType)
            {
                case 1:
                    return FloatType.ONE;
                case 2:
                    return FloatType.TWO;
                case 3:
                    return FloatType.THREE;
                case 0:
                    return FloatType.TWO;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_VALUE_FOR_FIELD, "Parsing FloatType", floatType);
            }
        }

        /// <summary>
        /// Relay types, alarm handling and outlet use accept only their listed lower-cased words
        /// and throw on anything else, including an empty element.
        /// </summary>
        private RelayType ParseRelayType(XmlTextReader reader)
        {
            string relayType = ParseTextAndPrepare(reader);

            switch (relayType)
            {
                case VALUE_RELAY_TYPE_NC:
                    return RelayType.NC;
                case VALUE_RELAY_TYPE_NO:
                    return RelayType.NO;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_VALUE_FOR_FIELD, "Parsing RelayType", relayType);
            }
        }

        private AlarmHandling ParseAlarmHandling(XmlTextReader reader)
        {
            string alarmHandling = ParseTextAndPrepare(reader);

            switch (alarmHandling)
            {
                case VALUE_ALARM_HANDLING_BLINKING:
                    return AlarmHandling.BLINKING;
                case VALUE_ALARM_HANDLING_CONTINUOUS:
                    return AlarmHandling.CONTINUOUS;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_VALUE_FOR_FIELD, "Parsing AlarmHandling", alarmHandling);
            }
        }

        private Outlet230Volt ParseOutlet230Volt(XmlTextReader reader)
        {
            string outlet230Volt = ParseTextAndPrepare(reader);

            switch (outlet230Volt)
            {
                case VALUE_OUTLET_230_VOLT_ALARM:
                    return Outlet230Volt.ALARM;
                case VALUE_OUTLET_230_VOLT_COMPRESSOR:
                    return Outlet230Volt.COMPRESSOR;
                case VALUE_OUTLET_230_VOLT_POWER:
                    return Outlet230Volt.POWER_OUTLET;
                case VALUE_OUTLET_230_VOLT_UNUSED:
                    return Outlet230Volt.UNUSED;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_VALUE_FOR_FIELD, "Parsing Outlet230Volt", outlet230Volt);
            }
        }

        /// <summary>
        /// Only "true", after lower-casing and trimming, gives true; "TRUE " does too. Any other
        /// text, including an empty element or "yes", is false.
        /// </summary>
        private bool ParseBoolean(XmlTextReader reader)
        {
            string preparedBoolText = ParseTextAndPrepare(reader);

            switch (preparedBoolText)
            {
                case VALUE_BOOLEAN_TRUE:
                    return true;
                case VALUE_BOOLEAN_FALSE:
                    return false;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Three outcomes: empty or whitespace-only text gives 0, text that CastStringToInt can't
        /// convert gives -1, and anything else gives the number. For example,
        /// "\n\t\t\t\t12\n\t\t\t" trims to "12" and yields 12.
        /// </summary>
        private int ParseInteger(XmlTextReader reader)
        {
            string text = ParseText(reader);

            if (!string.IsNullOrWhiteSpace(text))
            {
                int? result = _numberHelper.CastStringToInt(text.Trim());

                if (result == null)
                {
                    return -1;
                }
                else
                {
                    return (int)result;
                }
            }

            return 0;
        }

        /// <summary>
        /// Same 0 / -1 / value rule as ParseInteger, but the text goes through CastDecStringToInt
        /// with "." as the separator.
        /// </summary>
        private int ParseDecimal(XmlTextReader reader)
        {
            string text = ParseText(reader);

            if(!string.IsNullOrWhiteSpace(text))
            {
                int ? result = _numberHelper.CastDecStringToInt(text.Trim(), ".");

                if(result == null)
                {
                    return -1;
                }
                else
                {
                    return (int)result;
                }
            }

            return 0;
        }

        /// <summary>
        /// Null becomes "" so that the callers' switches fall into their default branch instead of
        /// being handed null.
        /// </summary>
        private string ParseTextAndPrepare(XmlTextReader reader)
        {
            string text = ParseText(reader);

            if (text != null)
            {
                text = text.ToLower().Trim();
            }
            else
            {
                text = "";
            }

            return text;
        }

        /// <summary>
        /// ReadString returns the element's text content and leaves the reader on that element's
        /// end tag; the main loop's next Read moves past it.
        /// </summary>
        private string ParseText(XmlTextReader reader)
        {
            return reader.ReadString();
        }
    }
}
