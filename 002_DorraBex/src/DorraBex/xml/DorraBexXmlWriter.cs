/*
 * Builds a whole data-set list document in a StringBuilder and writes it to a file in one call,
 * optionally as Base64 of its UTF-8 bytes. Each data set becomes one dataSet block named with the
 * parser's tag constants. Its fields go through typed CreateTag overloads that produce the text
 * the parser's helpers accept, and all of these end in the string overload, which escapes the
 * value and lays it out. Which optional tags are written depends on each data set's own version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;
using QualeVel;

namespace DorraBex.xml
{
    /// <summary>
    /// Used to write the data sets out to an xml file
    /// </summary>
    internal class DorraBexXmlWriter
    {
        private readonly NumberHelper _numberHelper;
        private readonly DataSetHelper _dataSetHelper;
        /// <summary>
        /// Used only to format the two nominal currents as decimal text.
        /// </summary>
        private readonly string _currentLanguage;

        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(DorraBexXmlWriter));

        internal DorraBexXmlWriter(string currentLanguage)
        {
            _numberHelper = new NumberHelper();
            _dataSetHelper = new DataSetHelper();
            _currentLanguage = currentLanguage;
        }

        /// <summary>
        /// append false truncates any existing file. NewLine "\n" makes WriteLineAsync end the
        /// content with a single line feed.
        /// </summary>
        internal StreamWriter ConfigureXMLWriter(string path)
        {
            StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8)
            {
                AutoFlush = true,
                NewLine = "\n"
            };
            return writer;
        }

        /// <summary>
        /// The file is opened and truncated before any XML is built, and the whole document is
        /// written with one WriteLineAsync call.
        /// </summary>
        internal async Task CreateXMLFile(List<DataSet> dataSets, string path, bool encode)
        {
            StreamWriter writer = null;
            StringBuilder xmlStringBuilder = new StringBuilder();

            try
            {

                //Prepare file
                writer = ConfigureXMLWriter(path);
                string content;

                // Two tabs, because dataSet blocks sit inside dorrabex and then dataSetList.
                string indent = "\t\t";

                //Start appending xml
                xmlStringBuilder.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n");
                xmlStringBuilder.Append("<dorrabex>\n");
                //Version
                xmlStringBuilder.Append("\t<version>\n");
                // Every list is written with version 200, whatever the data sets contain. The
                // parser rejects a file without this element.
                xmlStringBuilder.Append("\t\t200\n");
                xmlStringBuilder.Append("\t</version>\n");
                //Data Sets
                xmlStringBuilder.Append("\t<dataSetList>\n");
                // Data sets are written in list order; an empty list still gives a valid document
                // with an empty dataSetList.
                foreach (DataSet dataSet in dataSets)
                {
                    string dataSetXml = DataSetToXMLString(dataSet, indent);

                    //Append dataSet
                    xmlStringBuilder.Append(dataSetXml);
                }
                xmlStringBuilder.Append("\t</dataSetList>\n");
                xmlStringBuilder.Append("</dorrabex>\n");

                //Should we encode?
                if (encode)
                {
                    // The Base64 result contains no XML markup, so such a file has to be decoded
                    // before XmlTextReader can read it; the parser's encodedData flag is the path
                    // that does this.
                    content = Convert.ToBase64String(Encoding.UTF8.GetBytes(xmlStringBuilder.ToString()));
                }
                else
                {
                    content = xmlStringBuilder.ToString();
                }

                await writer.WriteLineAsync(content);
                await writer.FlushAsync();


            }
            catch (Exception e)
            {
                // Logs the error, then rethrows with the original stack intact.
                LOGGER.Log(e);
                throw;
            }
            finally
            {
                // Errors on close are swallowed so that they can't replace an exception already
                // thrown from the try block.
                if (writer != null)
                {
                    try
                    {
                        writer.Close();
                    }
                    catch (Exception)
                    {
                        //Do nothing
                    }
                }
            }

        }

        /// <summary>
        /// The block is laid out at indent and its fields one tab deeper, so the output for each
        /// data set is a fixed list of tag triples.
        /// </summary>
        private string DataSetToXMLString(DataSet dataSet, string indent)
        {
            StringBuilder xmlStringBuilder = new StringBuilder();
            string subIndend = indent + "\t";
            // Captured before CleanUp, so any change CleanUp makes to DataSetVersion affects
            // neither the written version nor the V1/V2 branches below.
            int dataSetVersion = dataSet.DataSetVersion;

            _dataSetHelper.CleanUp(dataSet);

            //Start Dataset
            xmlStringBuilder.Append(indent);
            xmlStringBuilder.Append("<dataSet>\n");

            //Write DataSetVersion
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_DATA_SET_VERSION, dataSetVersion, subIndend);

            //Write Name and Site
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_NAME, dataSet.DataSetName, subIndend);
            // Writes the same single/double words that ParseSiteType accepts.
            CreateTagSiteType(xmlStringBuilder, DorraBexXmlParser.TAG_SITE_TYPE, dataSet.SinglePump, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_MEASURING_SYSTEM, dataSet.MeasuringSystem, subIndend);

            //Write Current
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_NOMINAL_CURRENT_ONE, dataSet.NominalCurrentOne, subIndend, true);
            // asDec true formats these as decimal text in _currentLanguage; the parser reads them
            // back with ParseDecimal.
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_NOMINAL_CURRENT_TWO, dataSet.NominalCurrentTwo, subIndend, true);


            //Write Atex related
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_ATEX_MODE, dataSet.AtexMode, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_PEAK_LOAD, dataSet.PeakLoad, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_SWITCH_OVER, dataSet.SwitchOver, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_MEASURING_RANGE, dataSet.MeasuringRange, subIndend);
            // Written as the enum's numeric value, which ParseFloatType reads back as an integer.
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_FLOAT_TYPE, (long)dataSet.FloatType, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_OFF_BASE_PUMP, dataSet.OffLevelBase, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_OFF_PEAK_PUMP, dataSet.OffLevelPeak, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_ON_BASE_PUMP, dataSet.OnLevelBase, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_ON_PEAK_PUMP, dataSet.OnLevelPeak, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_ALARM_LEVEL, dataSet.AlarmLevel, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_STOPPING_TIME, dataSet.StoppingTime, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_MAX_ON_TIME, dataSet.MaxOnTime, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_START_DELAY, dataSet.StartDelay, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_ALARM_DELAY, dataSet.AlarmDelay, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_FORCED_START_INTERVAL, dataSet.ForcedStartInterval, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_FORCED_START_DURATION, dataSet.ForcedStartDuration, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_RELAY_TYPE_ONE, dataSet.RelayPumpOne, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_RELAY_TYPE_TWO, dataSet.RelayPumpTwo, subIndend);
            CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_ALARM_RELAY, dataSet.AlarmHandling, subIndend);

            // engineProtection and compressor are written only for V1 data sets. A V2 data set
            // read back from this file therefore leaves those two fields at DataSet's defaults.
            if (dataSetVersion == DataSet.V1)
            {
                CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_ENGINE_PROTECTION, dataSet.EngineProtection, subIndend);
                CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_COMPRESSOR, dataSet.HasCompressor, subIndend);
            }

            // The six newer fields are written only from V2 on, and so are absent from V1 output.
            if (dataSetVersion >= DataSet.V2)
            {
                CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_DRY_RUNNING_PROTECTION, dataSet.DryRunningProtection, subIndend);
                CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_LEAKAGE_MONITORING, dataSet.LeakageMonitoring, subIndend);
                CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_STOP_ON_LEAKAGE, dataSet.StopOnLeakage, subIndend);
                CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_EXTERNAL_ENGINE_PROTECTION, dataSet.ExternalEngineProtection, subIndend);
                CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_OUTLET_230_VOLT, dataSet.Outlet230Volt, subIndend);
                CreateTag(xmlStringBuilder, DorraBexXmlParser.TAG_DATA_SET_DESCRIPTION, dataSet.DataSetDescription, subIndend);
            }

            //End Dataset
            xmlStringBuilder.Append(indent);
            xmlStringBuilder.Append("</dataSet>\n");

            return xmlStringBuilder.ToString();
        }

        /// <summary>
        /// Produces the lower-case true/false that ParseBoolean compares against.
        /// </summary>
        private void CreateTag(StringBuilder xmlBuilder, string tag, bool value, string indent)
        {
            string valueToSet;
            if (value)
            {
                valueToSet = DorraBexXmlParser.VALUE_BOOLEAN_TRUE;
            }
            else
            {
                valueToSet = DorraBexXmlParser.VALUE_BOOLEAN_FALSE;
            }
            CreateTag(xmlBuilder, tag, valueToSet, indent);
        }

        private void CreateTagSiteType(StringBuilder xmlBuilder, string tag, bool isSingle, string indent)
        {
            string valueToSet;
            if (isSingle)
            {
                valueToSet = DorraBexXmlParser.VALUE_SITE_TYPE_SINGLE;
            }
            else
            {
                valueToSet = DorraBexXmlParser.VALUE_SITE_TYPE_DOUBLE;
            }
            CreateTag(xmlBuilder, tag, valueToSet, indent);
        }

        /// <summary>
        /// A value not listed leaves valueToSet null. SecurityElement.Escape returns null for it,
        /// and appending null adds nothing, so the element is written empty.
        /// </summary>
        private void CreateTag(StringBuilder xmlBuilder, string tag, MeasuringSystem measuringSystem, string indent)
        {
            string valueToSet = null;
            switch (measuringSystem)
            {
                case MeasuringSystem.FLOAT:
                    valueToSet = DorraBexXmlParser.VALUE_MEASURING_SYSTEM_FLOAT;
                    break;
                case MeasuringSystem.FOUR_TWENTY_MA:
                    valueToSet = DorraBexXmlParser.VALUE_MEASURING_SYSTEM_FOUR_TWENTY_MA;
                    break;
                case MeasuringSystem.PRESSURE:
                    valueToSet = DorraBexXmlParser.VALUE_MEASURING_SYSTEM_PRESSURE;
                    break;
            }
            CreateTag(xmlBuilder, tag, valueToSet, indent);
        }

        /// <summary>
        /// NONE is written as by_start, so after a round trip through the parser it comes back as
        /// BY_START.
        /// </summary>
        private void CreateTag(StringBuilder xmlBuilder, string tag, SwitchOver switchOver, string indent)
        {
            string valueToSet = null;
            switch (switchOver)
            {
                case SwitchOver.BY_START:
                    valueToSet = DorraBexXmlParser.VALUE_BY_START;
                    break;
                case SwitchOver.PUMP_ONE_BASE:
                    valueToSet = DorraBexXmlParser.VALUE_PUMP_ONE_BASE;
                    break;
                case SwitchOver.PUMP_TWO_BASE:
                    valueToSet = DorraBexXmlParser.VALUE_PUMP_TWO_BASE;
                    break;
                case SwitchOver.NONE:
                    valueToSet = DorraBexXmlParser.VALUE_BY_START;
                    break;
            }
            CreateTag(xmlBuilder, tag, valueToSet, indent);
        }


        private void CreateTag(StringBuilder xmlBuilder, string tag, RelayType relayType, string indent)
        {
            string valueToSet = null;
            switch (relayType)
            {
                case RelayType.NO:
                    valueToSet = DorraBexXmlParser.VALUE_RELAY_TYPE_NO;
                    break;
                case RelayType.NC:
                    valueToSet = DorraBexXmlParser.VALUE_RELAY_TYPE_NC;
                    break;
            }
            CreateTag(xmlBuilder, tag, valueToSet, indent);
        }

        private void CreateTag(StringBuilder xmlBuilder, string tag, AlarmHandling alarmHandling, string indent)
        {
            string valueToSet = null;
            switch (alarmHandling)
            {
                case AlarmHandling.BLINKING:
                    valueToSet = DorraBexXmlParser.VALUE_ALARM_HANDLING_BLINKING;
                    break;
                case AlarmHandling.CONTINUOUS:
                    valueToSet = DorraBexXmlParser.VALUE_ALARM_HANDLING_CONTINUOUS;
                    break;
            }
            CreateTag(xmlBuilder, tag, valueToSet, indent);
        }

        private void CreateTag(StringBuilder xmlBuilder, string tag, Outlet230Volt outlet230Volt, string indent)
        {
            string valueToSet = null;
            switch (outlet230Volt)
            {
                case Outlet230Volt.ALARM:
                    valueToSet = DorraBexXmlParser.VALUE_OUTLET_230_VOLT_ALARM;
                    break;
                case Outlet230Volt.COMPRESSOR:
                    valueToSet = DorraBexXmlParser.VALUE_OUTLET_230_VOLT_COMPRESSOR;
                    break;
                case Outlet230Volt.POWER_OUTLET:
                    valueToSet = DorraBexXmlParser.VALUE_OUTLET_230_VOLT_POWER;
                    break;
                case Outlet230Volt.UNUSED:
                    valueToSet = DorraBexXmlParser.VALUE_OUTLET_230_VOLT_UNUSED;
                    break;
            }
            CreateTag(xmlBuilder, tag, valueToSet, indent);
        }

        private void CreateTag(StringBuilder xmlBuilder, string tag, long value, string indent)
        {
            CreateTag(xmlBuilder, tag, value, indent, false);
        }

        /// <summary>
        /// Without asDec the value is written with long.ToString, for example 3 as "3".
        /// </summary>
        private void CreateTag(StringBuilder xmlBuilder, string tag, long value, string indent, bool asDec)
        {
            string valueToSet;
            if(asDec)
            {
                valueToSet = _numberHelper.ConvertLongToDecimalString(value, _currentLanguage);
            }
            else
            {
                valueToSet = value.ToString();
            }
            CreateTag(xmlBuilder, tag, valueToSet, indent);
        }

        /// <summary>
        /// Writes three lines. For example, indent "\t\t\t" with tag "name" and value "A&amp;B"
        /// gives "\t\t\t&lt;name&gt;", "\t\t\t\tA&amp;amp;B" and "\t\t\t&lt;/name&gt;". Escaping
        /// keeps names and descriptions from breaking the markup. The extra newlines and tabs end
        /// up in the element text, which the parser trims.
        /// </summary>
        private void CreateTag(StringBuilder xmlBuilder, string tag, string value, string indent)
        {
            xmlBuilder.Append(indent);
            xmlBuilder.Append("<" + tag + ">\n");
            xmlBuilder.Append(indent);
            xmlBuilder.Append("\t");
            xmlBuilder.Append(SecurityElement.Escape(value));
            xmlBuilder.Append("\n");
            xmlBuilder.Append(indent);
            xmlBuilder.Append("</" + tag + ">\n");
        }
    }
}
