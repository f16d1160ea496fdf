using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using DorraBex.objects;
using DorraBex.enums;
using DorraBex.helper;

namespace DorraBex.bluetooth
{
    // Represents an object, that encodes commands to be send
    internal class BluetoothEncoder : BluetoothCoder
    {
        // Prepares bytes for Bluetooth communication encapsulated in given bluetooth command
        // using data found in given SiteData object as per ST-protocol
        // @param bluetoothCommand command, that the prepared byte array is encapsulated in
        // @param currentSiteData the siteData object, that contains the necessary information
        // to build the byte array, that is send to ServTooth hardware
        // @param currentTime the current time formatted to be used for communication
        // @return the data to be send
        // @throws Exception in case of an error building the byte array
        internal static byte[] Encode(BluetoothCommand bluetoothCommand, SiteData currentSiteData,
                DateTime currentTime)
        {
            BluetoothEncoder encoder = new BluetoothEncoder();
            return encoder.EncodeInner(bluetoothCommand, currentSiteData, currentTime);
        }

        // Prepares bytes for Bluetooth communication encapsulated in given bluetooth command
        // using data found in given SiteData object as per ST-protocol
        // @param bluetoothCommand command, that the prepared byte array is encapsulated in
        // @param currentSiteData the siteData object, that contains the necessary information
        // to build the byte array, that is send to ServTooth hardware
        // @param currentTime the current time formatted to be used for communication
        // @return the data to be send
        // @throws Exception in case of an error building the byte array
        private byte[] EncodeInner(BluetoothCommand bluetoothCommand, SiteData currentSiteData,
                DateTime currentTime)
        {
            // Parts are appended in the order DecodeWriteInner reads them: name, data set, service
            // values, execute command, time, traceability, then checksum and end sentinel.
            List<byte> listByteBuffer = new List<byte>();
            RealTimeData realTimeData = currentSiteData.RealTimeData;
            DataSet dataSet = currentSiteData.DataSet;

            bool isProt2Capable = currentSiteData.IsProt2Capable;

            // encode as per specification
            // always encode bluetooth name first (even not all commands include the blue tooth name)
            BluetoothCommandHelper commandHelper = new();


            if (IncludesBluetoothName(bluetoothCommand))
            {
                listByteBuffer = EncodeString(listByteBuffer, currentSiteData.BluetoothName,
                        LengthOf(PartIdent.BLUETOOTH_NAME, isProt2Capable));
            }

            if (IncludesDataSet(bluetoothCommand))
            {
                // EncodeDataSet leaves out the maintenance interval and signal, so a written set
                // is three bytes shorter than a read one.
                listByteBuffer = EncodeDataSet(listByteBuffer, dataSet);
            }

            if (IncludesServiceValues(bluetoothCommand))
            {
                var maintenanceInterval = dataSet.MaintenanceInterval;
                var maintenanceSignal = dataSet.MaintenanceSignal;
                var maintenance = realTimeData.Maintenance;
                var password = currentSiteData.Password;
                listByteBuffer = EncodeServiceValues(listByteBuffer, maintenanceInterval,
                        maintenanceSignal, maintenance, password, isProt2Capable);
            }

            if (IncludesExecuteCommand(bluetoothCommand))
            {
                listByteBuffer = EncodeExecuteCommand(listByteBuffer, bluetoothCommand);
            }

            if (IncludesTimeOfPumpControl(bluetoothCommand))
            {
                // The time written is the given current time, not the stored time of pump control.
                listByteBuffer = EncodeDateTime(listByteBuffer, currentTime);
            }

            if (IncludesTraceability(bluetoothCommand))
            {
                // Traceability is sent as ten zero bytes.
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
                listByteBuffer.Add(0x00);
            }


            // length checks
            if (bluetoothCommand == BluetoothCommand.WRITE_DATA_SET_COMMAND)
            {
                // Expected length is the name, plus the data set without its three maintenance
                // bytes, plus time and traceability. Commands with no case in this chain are not
                // length-checked.
                if (listByteBuffer.Count != LengthOf(PartIdent.BLUETOOTH_NAME, isProt2Capable)
                        + (LengthOf(PartIdent.DATA_SET, isProt2Capable) - 3)
                        + LengthOf(PartIdent.TIME_OF_PUMP_CONTROL, isProt2Capable)
                        + LengthOf(PartIdent.TRACEABILITY, isProt2Capable))
                {
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH,
                            "Encoded data to long");
                }
            }
            else if (bluetoothCommand == BluetoothCommand.WRITE_FROM_SERVICE_COMMAND)
            {
                if (listByteBuffer.Count != LengthOf(PartIdent.SERVICE_VALUES, isProt2Capable)
                        + LengthOf(PartIdent.TIME_OF_PUMP_CONTROL, isProt2Capable)
                        + LengthOf(PartIdent.TRACEABILITY, isProt2Capable))
                {
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH,
                            "Encoded data to long");
                }
            }
            else if (bluetoothCommand == BluetoothCommand.WRITE_TIME_COMMAND)
            {
                if (listByteBuffer.Count != LengthOf(PartIdent.TIME_OF_PUMP_CONTROL, isProt2Capable))
                {
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH,
                            "Encoded data to long");
                }

            }
            else if(commandHelper.IsExecuteCommand(bluetoothCommand))
            {
                var expectedLength = LengthOf(PartIdent.EXECUTE_COMMAND, isProt2Capable)
                        + LengthOf(PartIdent.TRACEABILITY, isProt2Capable);
                if ( listByteBuffer.Count != expectedLength)
                {
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH,
                            "Encoded data to long");
                }
            }


            // include checksum if needed
            if (IncludesChecksum(bluetoothCommand))
            {
                // The checksum covers every byte before it. Followed by the four sentinel bytes,
                // it ends up at Count - 5, where the decoder reads it.
                byte checksum = CalculateChecksum(listByteBuffer);
                listByteBuffer.Add(checksum);
            }


            // Endsentinel is always included
            listByteBuffer = EncodeString(listByteBuffer, "*ET#", 4);

            return listByteBuffer.ToArray();
        }

        // Prepares the answer of a unit to given command from the unit's own SiteData, in the byte order
        // BluetoothDecoder reads (as the demo units answer)
        // @param listByteBuffer the base info of the answer (command echo), the parts are added to it
        // @return the answer including checksum and end sentinel
        internal static List<byte> EncodeAnswer(List<byte> listByteBuffer, BluetoothCommand bluetoothCommand,
                SiteData siteData)
        {
            BluetoothEncoder encoder = new BluetoothEncoder();
            return encoder.EncodeAnswerInner(listByteBuffer, bluetoothCommand, siteData);
        }

        /// <summary>
        /// The buffer already holds the command echo, so the checksum below covers the echo too.
        /// </summary>
        private List<byte> EncodeAnswerInner(List<byte> listByteBuffer, BluetoothCommand bluetoothCommand,
                SiteData siteData)
        {
            bool isProt2Capable = siteData.IsProt2Capable;
            DataSet dataSet = siteData.DataSet;
            RealTimeData realTimeData = siteData.RealTimeData;

            if (IncludesBluetoothName(bluetoothCommand))
            {
                listByteBuffer = EncodeString(listByteBuffer, siteData.BluetoothName,
                        LengthOf(PartIdent.BLUETOOTH_NAME, isProt2Capable));
            }
            if (IncludesDataSet(bluetoothCommand))
            {
                // An answer carries the full data set, so the maintenance values that
                // EncodeDataSet leaves out are appended here.
                listByteBuffer = EncodeDataSet(listByteBuffer, dataSet);
                listByteBuffer = EncodeTwobyteInt(listByteBuffer, dataSet.MaintenanceInterval);
                listByteBuffer.Add(EncodeYesNoBoolean(dataSet.MaintenanceSignal));
            }
            if (IncludesPassword(bluetoothCommand))
            {
                listByteBuffer = EncodeString(listByteBuffer, siteData.Password,
                        LengthOf(PartIdent.PASSWORD, isProt2Capable));
            }
            if (IncludesRealTime(bluetoothCommand))
            {
                // Needs a data set, whose measuring system decides how the level bytes are
                // written.
                listByteBuffer = EncodeRealTimeData(listByteBuffer, realTimeData, dataSet.MeasuringSystem,
                        isProt2Capable);
            }
            if (IncludesEvents(bluetoothCommand))
            {
                listByteBuffer = EncodeIncivents(listByteBuffer, realTimeData.EventList);
            }
            if (IncludesIncidents(bluetoothCommand))
            {
                listByteBuffer = EncodeIncivents(listByteBuffer, realTimeData.IncidentList);
            }
            if (IncludesTimeOfPumpControl(bluetoothCommand))
            {
                listByteBuffer = EncodeDateTime(listByteBuffer, siteData.CurrentTimeOfPumpControl);
            }
            if (IncludesInternalTestData(bluetoothCommand))
            {
                listByteBuffer = EncodeInternalTestData(listByteBuffer, realTimeData, dataSet.MeasuringSystem,
                        LengthOf(PartIdent.INTERNAL_TEST_DATA, isProt2Capable));
            }
            if (IncludesPCMVersion(bluetoothCommand))
            {
                // Software version first. With checksum and sentinel after it, the version starts
                // at Count - 9, where the decoder looks.
                listByteBuffer = EncodeTwobyteInt(listByteBuffer, siteData.VersionPCMSoftware);
                listByteBuffer = EncodeTwobyteInt(listByteBuffer, siteData.VersionPCMHardware);
            }
            if (IncludesChecksum(bluetoothCommand))
            {
                listByteBuffer.Add(CalculateChecksum(listByteBuffer));
            }

            return EncodeString(listByteBuffer, "*ET#", 4);
        }

        // encodes real time data as a unit sends it
        private List<byte> EncodeRealTimeData(List<byte> bytes, RealTimeData rt, MeasuringSystem measuringSystem,
                bool isProt2Capable)
        {
            // Byte casts keep only the low eight bits, e.g. 300 is sent as 44.
            bytes.Add((byte)rt.CurrentValueOne);
            bytes.Add((byte)rt.CurrentValueTwo);
            bytes.Add((byte)rt.TemperatureOne);
            bytes.Add((byte)rt.TemperatureTwo);
            if (MeasuringSystem.FLOAT == measuringSystem)
            {
                bytes.Add((byte)((rt.FloatOneActive ? MASK_FLOAT_ONE_ACTIVE : 0) | (rt.FloatTwoActive ? MASK_FLOAT_TWO_ACTIVE : 0)
                        | (rt.FloatThreeActive ? MASK_FLOAT_THREE_ACTIVE : 0)));
                // The zero byte keeps the level part two bytes long, matching the byte the decoder
                // skips.
                bytes.Add(0x00);
            }
            else
            {
                bytes = EncodeTwobyteInt(bytes, rt.Level);
            }
            bytes.Add(EncodeHandOffAuto(rt.HandOffAutoOne));
            bytes.Add(EncodeHandOffAuto(rt.HandOffAutoTwo));
            bytes.Add((byte)rt.BatteryVoltage);
            bytes = EncodeFourbyteLong(bytes, rt.StartCountOne);
            bytes = EncodeFourbyteLong(bytes, rt.StartCountTwo);
            bytes = EncodeTwobyteInt(bytes, rt.OnTimeOne);
            bytes = EncodeTwobyteInt(bytes, rt.OnTimeTwo);
            bytes = EncodeTwobyteInt(bytes, rt.Maintenance);
            bytes.Add(EncodeYesNoBoolean(rt.FloatAlarmActive));
            // LedBluetooth is not sent; the decoder sets it on every answer.
            bytes.Add((byte)((rt.LedOperational ? MASK_OPERATIONAL_LED : 0) | (rt.LedAlarm ? MASK_ALARM_LED : 0)
                    | (rt.LedMalfunctioningOne ? MASK_MALFUNCTIONING_ONE_LED : 0) | (rt.LedHandOffOne ? MASK_HAND_OFF_AUTO_ONE_LED : 0)));
            bytes.Add((byte)((rt.LedRunningOne ? MASK_RUNNING_ONE_LED : 0) | (rt.LedMalfunctioningTwo ? MASK_MALFUNCTIONING_TWO_LED : 0)
                    | (rt.LedHandOffTwo ? MASK_HAND_OFF_AUTO_TWO_LED : 0) | (rt.LedRunningTwo ? MASK_RUNNING_TWO_LED : 0)));
            if (isProt2Capable)
            {
                bytes.Add((byte)((rt.LedDryRunningProtection ? MASK_DRY_RUNNING_PROTECTION_LED : 0) | (rt.LedRemoteLock ? MASK_REMOTE_LOCK_LED : 0)
                        | (rt.LedLeackageMonitoringOne ? MASK_LEAKAGE_MONITORING_LED_ONE : 0) | (rt.LedLeackageMonitoringTwo ? MASK_LEAKAGE_MONITORING_LED_TWO : 0)));
            }

            return bytes;
        }

        // encodes the internal test readings as a unit sends them, from its real time data: level (floats), regulator,
        // remote lock and power fail flags, battery, currents, pressure (3 bytes), 4-20 mA, temperatures, pump and alarm flags
        private List<byte> EncodeInternalTestData(List<byte> bytes, RealTimeData rt, MeasuringSystem measuringSystem, int length)
        {
            int start = bytes.Count;
            // Follows the layout DecodeInternalTestData reads. The float flags and float alarm
            // fill the first status byte, which is read back as the level flags.
            bytes.Add((byte)((rt.FloatOneActive ? MASK_FIRST_BIT : 0) | (rt.FloatTwoActive ? MASK_SECOND_BIT : 0)
                    | (rt.FloatThreeActive ? MASK_THIRD_BIT : 0) | (rt.FloatAlarmActive ? MASK_FOURTH_BIT : 0)));
            // Only the remote lock flag goes into the second status byte. The third byte, read as
            // power fail, is always zero.
            bytes.Add(rt.LedRemoteLock ? MASK_THIRD_BIT : (byte)0);
            bytes.Add(0x00);
            bytes = EncodeTwobyteInt(bytes, rt.BatteryVoltage);
            bytes = EncodeTwobyteInt(bytes, rt.CurrentValueOne);
            bytes = EncodeTwobyteInt(bytes, rt.CurrentValueTwo);
            // The four-byte encoding minus its top byte leaves the three pressure bytes the
            // decoder reads. The level goes only into the field of the unit's measuring system,
            // and the other field gets 0.
            bytes = EncodeFourbyteLong(bytes, MeasuringSystem.PRESSURE == measuringSystem ? rt.Level : 0);
            bytes.RemoveAt(bytes.Count - 1);
            bytes = EncodeTwobyteInt(bytes, MeasuringSystem.FOUR_TWENTY_MA == measuringSystem ? rt.Level : 0);
            bytes = EncodeTwobyteInt(bytes, rt.TemperatureOne);
            bytes = EncodeTwobyteInt(bytes, rt.TemperatureTwo);
            // Only the running, malfunction and alarm flags are set; the other bits of this byte
            // stay clear.
            bytes.Add((byte)((rt.LedRunningOne ? MASK_FIRST_BIT : 0) | (rt.LedMalfunctioningOne ? MASK_SECOND_BIT : 0)
                    | (rt.LedRunningTwo ? MASK_THIRD_BIT : 0) | (rt.LedMalfunctioningTwo ? MASK_FOURTH_BIT : 0)
                    | (rt.LedAlarm ? MASK_SEVENTH_BIT : 0)));
            // Zero padding up to the part length. The length must be at least the 19 bytes
            // written, since a negative array size throws.
            bytes.AddRange(new byte[length - (bytes.Count - start)]);

            return bytes;
        }

        // encodes dataset for communication (not including dataset name)
        // @param bytes
        // @param ds
        // @return
        private List<byte> EncodeDataSet(List<byte> bytes, DataSet ds)
        {
            // there is a max. allowed name length which is not evil
            var dataSetName = ds.DataSetName;
            // Truncated first because EncodeString throws on anything longer than ten bytes.
            if (dataSetName.Length > 10)
            {
                dataSetName = dataSetName.Substring(0, 10);
            }
            bytes = EncodeString(bytes, dataSetName, 10);
            // 0x01 means one pump and 0xFF two, the reverse of the yes/no fields, where 0xFF means
            // yes.
            if (ds.SinglePump)
            {
                bytes.Add(0x01);
            }
            else
            {
                bytes.Add(0xFF);
            }
            bytes.Add(EncodeMeasuringSystem(ds.MeasuringSystem));

            // The layout follows the set's own version: V1 has engine protection and a compressor
            // flag, other versions external engine protection and the 230 V outlet.
            if (ds.DataSetVersion == DataSet.V1)
            {
                bytes.Add(EncodeYesNoBoolean(ds.EngineProtection));
            }
            else
            {
                bytes.Add(EncodeYesNoBoolean(ds.ExternalEngineProtection));
            }

            bytes.Add(EncodeYesNoBoolean(ds.AtexMode));
            bytes.Add(EncodeYesNoBoolean(ds.PeakLoad));
            bytes.Add(EncodeSwitchOver(ds.SwitchOver));
            bytes = EncodeTwobyteInt(bytes, ds.MeasuringRange);
            bytes.Add(EncodeFloatType(ds.FloatType));
            bytes.Add((byte)ds.NominalCurrentOne);
            bytes.Add((byte)ds.NominalCurrentTwo);
            bytes = EncodeTwobyteInt(bytes, ds.OffLevelBase);
            bytes = EncodeTwobyteInt(bytes, ds.OffLevelPeak);
            bytes = EncodeTwobyteInt(bytes, ds.OnLevelBase);
            bytes = EncodeTwobyteInt(bytes, ds.OnLevelPeak);
            bytes = EncodeTwobyteInt(bytes, ds.AlarmLevel);
            bytes.Add((byte)ds.StoppingTime);
            bytes.Add((byte)ds.MaxOnTime);
            bytes.Add((byte)ds.StartDelay);
            bytes.Add((byte)ds.AlarmDelay);
            bytes.Add((byte)ds.ForcedStartInterval);
            bytes.Add((byte)ds.ForcedStartDuration);

            if (ds.DataSetVersion == DataSet.V1)
            {
                bytes.Add(EncodeYesNoBoolean(ds.HasCompressor));
            }
            else
            {
                bytes.Add(EncodeOutlet230Volt(ds.Outlet230Volt));
            }

            bytes.Add(EncodeRelayType(ds.RelayPumpOne));
            bytes.Add(EncodeRelayType(ds.RelayPumpTwo));
            bytes.Add(EncodeAlarmHandling(ds.AlarmHandling));

            // V2 and above add dry running, leakage and a description of exactly 35 bytes. A
            // longer description is not truncated and throws.
            if (ds.DataSetVersion >= DataSet.V2)
            {
                bytes.Add(EncodeYesNoBoolean(ds.DryRunningProtection));
                bytes.Add(EncodeLeakageMonitoring(ds));
                bytes = EncodeString(bytes, ds.DataSetDescription, 35);
            }

            return bytes;
        }

        // encodes service-level options for communication
        // @param bytes
        // @param maintenanceInterval
        // @param maintenanceSignal
        // @param maintenance
        // @param password
        // @param isProt2Capable
        // @return
        private List<byte> EncodeServiceValues(List<byte> bytes, int maintenanceInterval,
                bool maintenanceSignal, int maintenance, string password, bool isProt2Capable)
        {
            // Same order as DecodeWriteInner reads it: interval, signal, maintenance count,
            // password.
            bytes = EncodeTwobyteInt(bytes, maintenanceInterval);
            if (maintenanceSignal)
            {
                bytes.Add(0xFF);
            }
            else
            {
                bytes.Add(0x01);
            }
            bytes = EncodeTwobyteInt(bytes, maintenance);
            bytes = EncodeString(bytes, password, LengthOf(PartIdent.PASSWORD, isProt2Capable));

            return bytes;
        }

        // encodes given command to be used as an execute-command for communication
        // @param bytes
        // @param bluetoothCommand
        // @return
        private List<byte> EncodeExecuteCommand(List<byte> bytes, BluetoothCommand bluetoothCommand)
        {
            // The command's enum value is the byte sent, and 0 is rejected.
            if ((byte)bluetoothCommand == 0x00)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.NO_EXECUTE_COMMAND_PRESENT);
            }
            else
            {
                byte commandByte = (byte)bluetoothCommand;
                // Complement check byte, e.g. 0x05 gives 0xFA. DecodeWriteInner rejects a pair
                // that does not add up to 0xFF.
                byte checkByte = (byte)(0xFF - commandByte);
                bytes.Add(commandByte);
                bytes.Add(checkByte);
            }

            return bytes;
        }

        // encodes incidents or events for communication
        // @param bytes
        // @param asIncidents
        // @return
        private List<Incivent> EncodeIncivents(List<byte> bytes, bool asIncidents)
        {
            // not needed as pump will never send incidents or events
            return null;
        }

        // encodes incidents or events as a unit sends them: 50 entries of date and code, unused ones empty
        private List<byte> EncodeIncivents(List<byte> bytes, List<Incivent> incivents)
        {
            // Always 50 slots of seven bytes (350, the most DecodeIncivents accepts). Entries past
            // 50 are dropped and missing ones written as zeros.
            for (int i = 0; i < 50; i++)
            {
                Incivent inc = i < (incivents?.Count ?? 0) ? incivents[i] : null;
                // An entry without a date gets six zero bytes but keeps its code, so a nonzero
                // code stays in the decoded list with a default date.
                if (inc == null || inc.Date == default)
                {
                    bytes.AddRange(new byte[6]);
                }
                else
                {
                    bytes = EncodeDateTime(bytes, inc.Date);
                }
                bytes.Add((byte)((inc?.Code ?? 0) | (inc?.Acknowledged == true ? MASK_INCIVENT_SIGNED : 0)));
            }

            return bytes;
        }

        // encodes given string to byte array, if it is of correct length
        // @param bytes
        // @param toBeEncoded
        // @param expectedLength
        // @return
        private List<byte> EncodeString(List<byte> bytes, string toBeEncoded, int expectedLength)
        {
            // Encoding.ASCII throws on null and turns characters outside ASCII into '?'. Shorter
            // strings are padded with 0x14, which DecodeString drops.
            byte[] stringBytes = Encoding.ASCII.GetBytes(toBeEncoded);
            if (stringBytes.Length > expectedLength)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH,
                        "(Encoding) string", "expected", expectedLength, "actual", stringBytes.Length);
            }
            for (int i = 0; i < stringBytes.Length; i++)
            {
                bytes.Add(stringBytes[i]);
            }
            if (stringBytes.Length < expectedLength)
            {
                for (int i = 0; i < expectedLength - stringBytes.Length; i++)
                {
                    bytes.Add(0x14);
                }
            }
            return bytes;
        }

        // encodes given Integer to form of 2 bytes and adds those to given byte array
        // @param bytes
        // @param number
        // @return
        private List<byte> EncodeTwobyteInt(List<byte> bytes, int number)
        {
            // Low byte first, keeping only the low 16 bits: e.g. 70000 is sent as 0x70, 0x11 and
            // read back as 4464. A value of -2 gives 0xFE, 0xFF, which the signed decoder reads
            // back as -2.
            bytes.Add((byte)number);
            bytes.Add((byte)(number >> 8));

            return bytes;
        }

        // encodes given Long how described in protocol for a 4-byte-long (not including traceability).
        // Note: Expects number smaller than 4294967296, i.e. the maximum value, that is possible to
        // express in a 4-byte-long
        // @param bytes
        // @param number needs to be smaller than 4294967296
        // @return
        private List<byte> EncodeFourbyteLong(List<byte> bytes, long number)
        {
            // throw an error if unexpected input is found
            if (number >= 4294967296L)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH,
                        "Encoding for four byte long", number);
            }
            // Low byte first, matching DecodeFourByteLong.
            bytes.Add((byte)number);
            bytes.Add((byte)(number >> 8));
            bytes.Add((byte)(number >> 16));
            bytes.Add((byte)(number >> 24));

            return bytes;
        }

        // encodes given boolean to be used for yesNo-fields in communication
        // @param toBeEncoded
        // @return
        private byte EncodeYesNoBoolean(bool toBeEncoded)
        {
            // Yes/no fields use 0xFF for yes and 0x01 for no, never 0x00.
            if (toBeEncoded)
            {
                return 0xFF;
            }
            else
            {
                return 0x01;
            }
        }

        // encodes Measuringsystem to be used for communication
        // @param measuringSystem
        // @return
        private byte EncodeMeasuringSystem(MeasuringSystem measuringSystem)
        {
            switch (measuringSystem)
            {
                case MeasuringSystem.PRESSURE:
                    {
                        return 0xFF;
                    }
                case MeasuringSystem.FLOAT:
                    {
                        return 0x0F;
                    }
                case MeasuringSystem.FOUR_TWENTY_MA:
                    {
                        return 0x01;
                    }
                default:
                    {
                        throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD,
                                "Encoding measuringSystem", measuringSystem);
                    }
            }
        }

        // encodes SwitchOver to be used for communication
        // @param switchOver
        // @return
        private byte EncodeSwitchOver(SwitchOver switchOver)
        {
            switch (switchOver)
            {
                case SwitchOver.PUMP_TWO_BASE:
                    {
                        return 0xFF;
                    }
                case SwitchOver.PUMP_ONE_BASE:
                    {
                        return 0x0F;
                    }
                case SwitchOver.BY_START:
                    {
                        return 0x01;
                    }
                // The decoder reads 0x01 back as BY_START, so NONE does not survive a round trip.
                case SwitchOver.NONE:
                    {
                        // works as byStart for devices, which do not support reversing
                        return 0x01;
                    }
                default:
                    {
                        throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD,
                                "Encoding switchOver", switchOver);
                    }
            }
        }

        // encodes FloatType to be used for communication
        // @param floatType
        // @return
        private byte EncodeFloatType(FloatType floatType)
        {
            switch (floatType)
            {
                case FloatType.THREE:
                    {
                        return 0xFF;
                    }
                case FloatType.TWO:
                    {
                        return 0x0F;
                    }
                case FloatType.ONE:
                    {
                        return 0x01;
                    }
                default:
                    {
                        throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD,
                                "Encoding floatType", floatType);
                    }
            }
        }

        // encodes relayType to be used for communication
        // @param relayType
        // @return
        private byte EncodeRelayType(RelayType relayType)
        {
            switch (relayType)
            {
                case RelayType.NO:
                    {
                        return 0x01;
                    }
                case RelayType.NC:
                    {
                        return 0xFF;
                    }
                default:
                    {
                        throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD,
                                "Encoding relayType", relayType);
                    }
            }
        }

        // encodes AlarmHandling to be used for communication
        // @param alarmHandling
        // @return
        private byte EncodeAlarmHandling(AlarmHandling alarmHandling)
        {
            switch (alarmHandling)
            {
                case AlarmHandling.BLINKING:
                    {
                        return 0xFF;
                    }
                case AlarmHandling.CONTINUOUS:
                    {
                        return 0x01;
                    }
                default:
                    {
                        throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD,
                                "Encoding alarmHandling", alarmHandling);
                    }
            }
        }

        /// <summary>
        /// encodes handOffAuto to be used for communication
        /// </summary>
        /// <param name="handOffAuto"></param>
        /// <returns>number to be used in communication</returns>
        /// <exception cref="Exception">for unknown handOffAuto</exception>
        private byte EncodeHandOffAuto(HandOffAuto handOffAuto)
        {
            // UNKNOWN, which the decoder produces for unrecognised bytes, throws here.
            switch (handOffAuto)
            {
                case HandOffAuto.HAND:
                    {
                        return 0xFF;
                    }
                case HandOffAuto.AUTO:
                    {
                        return 0x0F;
                    }
                case HandOffAuto.OFF:
                    {
                        return 0x01;
                    }
                default:
                    {
                        throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD,
                                "Encoding handOffAuto", handOffAuto);
                    }
            }
        }

        // encodes DateTime as time (second, minute, hour) followed by date (day, month, year)
        // @param dateTime the dateTime from which year, month, day, hour, minute, second are taken
        // @throws Exception if year of given dateTime is below 2000
        private List<byte> EncodeDateTime(List<byte> bytes, DateTime dateTime)
        {
            // The year goes out as an offset from 2000 in one byte, so years from 2256 on wrap,
            // e.g. 2300 is sent as 44.
            if (dateTime.Year < 2000)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_VALUE_FOR_FIELD,
                        "DateTime year below 2000");
            }
            // Time first, then date, in the order DecodeDateTime reads.
            bytes.Add((byte)(dateTime.Second));
            bytes.Add((byte)(dateTime.Minute));
            bytes.Add((byte)(dateTime.Hour));
            bytes.Add((byte)(dateTime.Day));
            bytes.Add((byte)(dateTime.Month));
            int year = dateTime.Year - 2000;
            bytes.Add((byte)(year));

            return bytes;
        }

        // encodes outlet230Volt to be used for communication
        // @param outlet230Volt
        // @return
        private byte EncodeOutlet230Volt(Outlet230Volt outlet230Volt)
        {
            switch (outlet230Volt)
            {
                case Outlet230Volt.ALARM:
                    {
                        return 0xFF;
                    }
                case Outlet230Volt.POWER_OUTLET:
                    {
                        return 0x0F;
                    }
                case Outlet230Volt.COMPRESSOR:
                    {
                        return 0xF0;
                    }
                case Outlet230Volt.UNUSED:
                    {
                        return 0x01;
                    }
                default:
                    {
                        throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD,
                                "Encoding Outlet230Volt", outlet230Volt);
                    }
            }
        }

        // encodes combined LeakageMonitoring/StopOnLeakage setting to be used for communication
        // @param ds
        // @return
        private byte EncodeLeakageMonitoring(DataSet ds)
        {
            // StopOnLeakage without LeakageMonitoring is sent as 0x01 and reads back as both off.
            byte value;
            if (ds.LeakageMonitoring && ds.StopOnLeakage)
            {
                value = 0xFF;
            }
            else if (ds.LeakageMonitoring && !ds.StopOnLeakage)
            {
                value = 0x0F;
            }
            else
            {
                value = 0x01;
            }
            return value;
        }
    }
}
