/*
 * Turns byte frames received over Bluetooth into SiteData objects, and applies write frames to a
 * unit's SiteData. Decode checks the checksum, then settles the protocol layout from the PCM
 * version in the frame, from the existing site data, or by default. It then cuts each part the
 * command carries out of the frame, using the GetStartFor… offsets and LengthOf widths. Each part
 * decoder walks its slice with a Pointer cursor and hands single bytes to small value decoders.
 * Most of the enum-style value decoders throw a ServtoothException on an unknown code. Nothing is
 * written into the SiteData until every included part has decoded, and DecodeWrite follows the
 * same rule for write frames, reading their parts in sequence.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QualeVel;
using DorraBex.enums;
using DorraBex.helper;
using DorraBex.objects;

namespace DorraBex.bluetooth
{
    /// <summary>
    /// Logical part of the decoding process from protocol bytes to objects.
    /// Decodes only fully available data sets; the byte order is as described in the interface protocol.
    /// </summary>
    class BluetoothDecoder : BluetoothCoder
    {
        /// <summary>
        /// Shared logger, used where decoding goes on instead of throwing: unknown hand-off-auto
        /// codes and dates that DateTime rejects.
        /// </summary>
        private static readonly SynelixLogger LOGGER = new SynelixLogger(typeof(BluetoothDecoder));

        /// <summary>
        /// Decodes data from a given array of bytes.
        /// </summary>
        internal static SiteData Decode(List<byte> byteData, BluetoothCommand command, SiteData currentSiteData)
        {
            // A fresh decoder is made for each call; the static method is only the entry point to
            // the instance methods that do the work.
            BluetoothDecoder d = new BluetoothDecoder();
            return d.DecodeInner(byteData, command, currentSiteData);
        }

        /// <summary>
        /// Transforms bytes to readable/package internal objects.
        /// </summary>
        private SiteData DecodeInner(List<byte> bytes, BluetoothCommand command, SiteData currentSiteData)
        {
            // Locals for every part a command may carry. They are filled in the first pass and
            // copied into the SiteData only in the second pass, so an exception in any part
            // decoder leaves the caller's SiteData as it was.
            RealTimeData rtd = null;
            DataSet ds = null;
            String name = null, password = null;
            // Stays at the default value unless the command includes the pump-control time, and is
            // only copied out in that case.
            DateTime pumpcontrol = new DateTime();
            int versionhard = 0, versionsoft = 0;
            List<Incivent> events = null, incidents = null;

            InternalTestData internalTestData = null;

            // The checksum byte sits five from the end and covers every byte before it; the last
            // four bytes lie outside it. For a 40-byte frame the byte at index 35 is compared with
            // CalculateChecksum over indices 0 to 34.
            if (IncludesChecksum(command))
            {
                // verify checksum
                uint checksum = bytes[bytes.Count - 5];
                uint calculatedchecksum = CalculateChecksum(bytes.GetRange(0, bytes.Count - 5));
                if (calculatedchecksum != checksum)
                {
                    // exit condition
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.RECEIVED_INVALID_OR_EMPTY_DATA, bytes);
                }
            }

            // Protocol 2 changes part widths, start offsets and the data-set and real-time
            // layouts, so this flag must be settled before any part is cut out.
            bool isProt2Capable;
            if (IncludesPCMVersion(command))
            {
                // The PCM version is the four bytes just before the checksum. For a 40-byte frame,
                // indices 31–32 give the software version and 33–34 the hardware version, each
                // read low byte first.
                int position = bytes.Count - 9;

                versionsoft = DecodeUnsignedTwoByteInt(bytes[position], bytes[position + 1]);
                versionhard = DecodeUnsignedTwoByteInt(bytes[position + 2], bytes[position + 3]);

                // Only the software version decides the layout; anything below the minimum is read
                // with the protocol 1 widths.
                isProt2Capable = versionsoft >= SiteData.MIN_PROT_2_CAPABLE_VERSION;
            }
            else if (currentSiteData != null)
            {
                isProt2Capable = currentSiteData.IsProt2Capable;
            }
            else
            {
                // With no version in the frame and no earlier data to go by, the protocol 2 layout
                // is assumed.
                isProt2Capable = true;
            }

            if (IncludesBluetoothName(command))
            {
                int position = GetStartForBluetoothName(command, isProt2Capable);
                // The same width is passed to GetRange and to DecodeString's length check. A frame
                // too short for the range makes List.GetRange throw an ArgumentException before
                // DecodeString runs.
                name = DecodeString(bytes.GetRange(position, LengthOf(PartIdent.BLUETOOTH_NAME, isProt2Capable)), LengthOf(PartIdent.BLUETOOTH_NAME, isProt2Capable));
                name = name.Trim();
            }

            if (IncludesDataSet(command))
            {
                int position = GetStartForDataSet(command, isProt2Capable);
                ds = DecodeDataSet(bytes.GetRange(position, LengthOf(PartIdent.DATA_SET, isProt2Capable)), isProt2Capable);
            }

            if (IncludesPassword(command))
            {
                int position = GetStartForPassword(command, isProt2Capable);
                password = DecodeString(bytes.GetRange(position, LengthOf(PartIdent.PASSWORD, isProt2Capable)), LengthOf(PartIdent.PASSWORD, isProt2Capable));
            }

            // The real-time layout depends on the measuring system. A data set in this same frame
            // wins over the one already known; with neither there is no way to lay out the bytes,
            // so decoding stops with an exception.
            if (IncludesRealTime(command))
            {
                MeasuringSystem measuringSystem;
                if (ds != null)
                {
                    measuringSystem = ds.MeasuringSystem;
                }
                else if(currentSiteData != null && currentSiteData.DataSet != null)
                {
                    measuringSystem = currentSiteData.DataSet.MeasuringSystem;
                }
                else
                {
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.INSUFFICIENT_INFORMATION_FOR_DECODING, bytes);
                }

                int position = GetStartForRealTime(command, isProt2Capable);
                rtd = DecodeRealTimeData(bytes.GetRange(position, LengthOf(PartIdent.REAL_TIME, isProt2Capable)), measuringSystem, isProt2Capable);
            }

            if (IncludesEvents(command))
            {
                int position = GetStartForEvents(command, isProt2Capable);
                // Events and incidents share one decoder; the flag only changes which filler codes
                // are dropped and what kind of Incivent is built.
                events = DecodeIncivents(bytes.GetRange(position, LengthOf(PartIdent.EVENTS, isProt2Capable)), false);
            }
            else if (currentSiteData != null)
            {
                // When the frame has no events, the already known list is carried forward so the
                // assignment below keeps it. With no current data the list stays null.
                events = currentSiteData.RealTimeData.EventList;
            }

            if (IncludesIncidents(command))
            {
                int position = GetStartForIncidents(command, isProt2Capable);
                incidents = DecodeIncivents(bytes.GetRange(position, LengthOf(PartIdent.INCIDENTS, isProt2Capable)), true);
            }
            else if (currentSiteData != null)
            {
                incidents = currentSiteData.RealTimeData.IncidentList;
            }

            if (IncludesTimeOfPumpControl(command))
            {
                int position = GetStartForTimeOfPumpControl(command, isProt2Capable);
                // Decoded in incivent mode, so a date that DateTime rejects becomes the default
                // DateTime value rather than the current time.
                pumpcontrol = DecodeDateTime(bytes.GetRange(position, LengthOf(PartIdent.TIME_OF_PUMP_CONTROL, isProt2Capable)), true);
            }

            if (IncludesInternalTestData(command))
            {
                int position = GetStartForInternalTestData(command, isProt2Capable);
                internalTestData = DecodeInternalTestData(bytes.GetRange(position, LengthOf(PartIdent.INTERNAL_TEST_DATA, isProt2Capable)), isProt2Capable);
            }


            // Second pass: from here on only values decoded above are copied in, each guarded by
            // the same Includes check as its decoding step.
            if (currentSiteData == null)
            {
                currentSiteData = new SiteData();
            }

            if (IncludesBluetoothName(command))
            {
                currentSiteData.BluetoothName = name;
            }

            if (IncludesDataSet(command))
            {
                currentSiteData.DataSet = ds;
            }

            if (IncludesPassword(command))
            {
                currentSiteData.Password = password;
            }

            if (IncludesRealTime(command))
            {
                // A new real-time block replaces the old one whole. When the frame has none, the
                // old block is kept, or an empty one is created so the event lists below have an
                // object to live on.
                currentSiteData.RealTimeData = rtd;
            }
            else if (currentSiteData.RealTimeData == null)
            {
                currentSiteData.RealTimeData = new RealTimeData();
            }

            if (IncludesInternalTestData(command))
            {
                currentSiteData.InternalTestData = internalTestData;
            }

            // Assigned on every decode: either the lists just decoded or the carried-over ones,
            // which may be null for a first decode without those parts.
            currentSiteData.RealTimeData.EventList = events;
            currentSiteData.RealTimeData.IncidentList = incidents;

            if (IncludesTimeOfPumpControl(command))
            {
                currentSiteData.CurrentTimeOfPumpControl = pumpcontrol;
            }

            if (IncludesPCMVersion(command))
            {
                currentSiteData.VersionPCMHardware = versionhard;
                currentSiteData.VersionPCMSoftware = versionsoft;
            }

            // Stamped with local time on every successful decode, even when the command carried
            // none of the parts above.
            currentSiteData.LastUpdate = DateTime.Now;

            return currentSiteData;
        }

        /// <summary>
        /// Decodes the data of a write command, as BluetoothEncoder lays it out, into the data of the unit that gets it.
        /// </summary>
        internal static void DecodeWrite(List<byte> byteData, BluetoothCommand command, SiteData unitData)
        {
            BluetoothDecoder d = new BluetoothDecoder();
            d.DecodeWriteInner(byteData, command, unitData);
        }

        private void DecodeWriteInner(List<byte> bytes, BluetoothCommand command, SiteData unitData)
        {
            // Starts from the unit's current values, so any part the frame does not carry is
            // written back unchanged at the end.
            bool isProt2Capable = unitData.IsProt2Capable;
            DataSet ds = unitData.DataSet.Clone();
            RealTimeData rtd = unitData.RealTimeData.Clone();
            String name = unitData.BluetoothName, password = unitData.Password;
            DateTime pumpcontrol = unitData.CurrentTimeOfPumpControl;
            // One cursor runs through the whole frame. Parts are read in the fixed order name,
            // data set, service values, execute command, pump-control time, so this order must
            // match the layout the write frame is built with.
            Pointer pos = new Pointer();

            // Same checksum rule as in DecodeInner: the byte five from the end against the
            // checksum of everything before it.
            if (IncludesChecksum(command) && CalculateChecksum(bytes.GetRange(0, bytes.Count - 5)) != bytes[bytes.Count - 5])
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.RECEIVED_INVALID_OR_EMPTY_DATA, bytes);
            }

            if (IncludesBluetoothName(command))
            {
                name = DecodeString(bytes.GetRange(pos.Next(), LengthOf(PartIdent.BLUETOOTH_NAME, isProt2Capable)), LengthOf(PartIdent.BLUETOOTH_NAME, isProt2Capable)).Trim();
                // GetRange at pos.Next() already took one step, so skipping the width minus one
                // leaves the cursor on the first byte after the name.
                pos.Skip(LengthOf(PartIdent.BLUETOOTH_NAME, isProt2Capable) - 1);
            }

            if (IncludesDataSet(command))
            {
                // written without the maintenance values, which the unit keeps
                int length = LengthOf(PartIdent.DATA_SET, isProt2Capable) - 3;
                List<byte> dataSetBytes = bytes.GetRange(pos.Next(), length);
                pos.Skip(length - 1);
                // The slice is three bytes short of a full data set. Three zero bytes are appended
                // so DecodeDataSet passes its length check. In both layouts those zeros land in
                // the last three fields it reads, the maintenance interval and signal, which are
                // overwritten with the unit's own values straight after.
                dataSetBytes.AddRange(new byte[3]);
                DataSet written = DecodeDataSet(dataSetBytes, isProt2Capable);
                written.MaintenanceInterval = ds.MaintenanceInterval;
                written.MaintenanceSignal = ds.MaintenanceSignal;
                ds = written;
            }

            if (IncludesServiceValues(command))
            {
                // Service values are a two-byte maintenance interval, a signal byte that is true
                // only for 0xFF, a two-byte maintenance counter and then the password. They are
                // applied to the copies made at the top.
                ds.MaintenanceInterval = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
                ds.MaintenanceSignal = bytes[pos.Next()] == 0xFF;
                rtd.Maintenance = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
                password = DecodeString(bytes.GetRange(pos.Next(), LengthOf(PartIdent.PASSWORD, isProt2Capable)), LengthOf(PartIdent.PASSWORD, isProt2Capable));
                pos.Skip(LengthOf(PartIdent.PASSWORD, isProt2Capable) - 1);
            }

            if (IncludesExecuteCommand(command))
            {
                // The command byte must be followed by its complement to 0xFF; for example, 0x12
                // must be followed by 0xED, or the frame is rejected. Only the
                // reset-maintenance-days command changes state here; other valid commands pass
                // without effect.
                byte commandByte = bytes[pos.Next()];
                if (bytes[pos.Next()] != (byte)(0xFF - commandByte))
                {
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.NO_EXECUTE_COMMAND_PRESENT, bytes);
                }
                if (commandByte == (byte)BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS)
                {
                    rtd.Maintenance = 0;
                }
            }

            if (IncludesTimeOfPumpControl(command))
            {
                // Decoded in non-incivent mode, so a date that DateTime rejects becomes
                // DateTime.Now.
                pumpcontrol = DecodeDateTime(bytes.GetRange(pos.Next(), LengthOf(PartIdent.TIME_OF_PUMP_CONTROL, isProt2Capable)), false);
            }

            // unitData is only written here, after every included part decoded without an
            // exception.
            unitData.BluetoothName = name;
            unitData.Password = password;
            unitData.DataSet = ds;
            unitData.RealTimeData = rtd;
            unitData.CurrentTimeOfPumpControl = pumpcontrol;
        }

        private DataSet DecodeDataSet(List<byte> bytes, bool isProt2Capable)
        {
            Pointer pos = new Pointer();

            // The length check guards the fixed sequence of reads below, which consume 44 bytes in
            // the V1 layout and 81 in V2. DecodeWriteInner relies on this check passing after it
            // pads its slice.
            if (bytes.Count != LengthOf(PartIdent.DATA_SET, isProt2Capable))
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH, "Decoding DataSet");
            }

            DataSet ds = new DataSet();

            if (isProt2Capable)
            {
                ds.DataSetVersion = DataSet.V2;
            }
            else
            {
                ds.DataSetVersion = DataSet.V1;
            }
            // A 10-byte name; bytes of value 20 are dropped by DecodeString, but no trimming is
            // done here.
            ds.DataSetName = DecodeString(bytes.GetRange(pos.Next(), 10), 10);
            pos.Skip(9);
            ds.SinglePump = bytes[pos.Next()] == 0x01;
            ds.MeasuringSystem = DecodeMeasuringSystem(bytes[pos.Next()]);
            // The byte after measuring system has the same position in both layouts but fills a
            // different flag: external engine protection in V2, engine protection in V1.
            if (isProt2Capable)
            {
                ds.ExternalEngineProtection = bytes[pos.Next()] == 0xFF;
            }
            else
            {
                ds.EngineProtection = bytes[pos.Next()] == 0xFF;
            }
            ds.AtexMode = bytes[pos.Next()] == 0xFF;
            ds.PeakLoad = bytes[pos.Next()] == 0xFF;
            ds.SwitchOver = DecodeSwitchOver(bytes[pos.Next()]);
            ds.MeasuringRange = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            ds.FloatType = DecodeFloatType(bytes[pos.Next()]);
            ds.NominalCurrentOne = bytes[pos.Next()] & 0xFF;
            ds.NominalCurrentTwo = bytes[pos.Next()] & 0xFF;
            ds.OffLevelBase = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            ds.OffLevelPeak = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            ds.OnLevelBase = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            ds.OnLevelPeak = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            ds.AlarmLevel = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            ds.StoppingTime = bytes[pos.Next()] & 0xFF;
            ds.MaxOnTime = bytes[pos.Next()] & 0xFF;
            ds.StartDelay = bytes[pos.Next()] & 0xFF;
            ds.AlarmDelay = bytes[pos.Next()] & 0xFF;
            ds.ForcedStartInterval = bytes[pos.Next()] & 0xFF;
            ds.ForcedStartDuration = bytes[pos.Next()] & 0xFF;
            // The V2 outlet byte takes the place of the V1 compressor flag, so in V2 HasCompressor
            // is always set to false and not read.
            if (isProt2Capable)
            {
                ds.Outlet230Volt = DecodeOutlet230Volt(bytes[pos.Next()]);
                ds.HasCompressor = false;
            }
            else
            {
                ds.HasCompressor = bytes[pos.Next()] == 0xFF;
            }
            ds.RelayPumpOne = DecodeRelayType(bytes[pos.Next()]);
            ds.RelayPumpTwo = DecodeRelayType(bytes[pos.Next()]);
            ds.AlarmHandling = DecodeAlarmHandling(bytes[pos.Next()]);
            // The V2-only fields come before the maintenance fields, which therefore end the data
            // set in both layouts.
            if (isProt2Capable)
            {
                ds.DryRunningProtection = bytes[pos.Next()] == 0xFF;
                DecodeLeakageMonitoring(ds, bytes[pos.Next()]);
                ds.DataSetDescription = DecodeString(bytes.GetRange(pos.Next(), 35), 35);
                pos.Skip(34);
            }
            ds.MaintenanceInterval = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            ds.MaintenanceSignal = bytes[pos.Next()] == 0xFF;

            return ds;
        }

        private RealTimeData DecodeRealTimeData(List<byte> bytes, MeasuringSystem measuringSystem, bool isProt2Capable)
        {
            Pointer pos = new Pointer();
            // The reads below consume 26 bytes for protocol 1 and 27 for protocol 2, the extra one
            // being the protocol 2 LED byte.
            if (bytes.Count != LengthOf(PartIdent.REAL_TIME, isProt2Capable))
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH, "Decoding Realtime");
            }

            RealTimeData rt = new RealTimeData();

            rt.CurrentValueOne = (bytes[pos.Next()] & 0xFF);
            rt.CurrentValueTwo = (bytes[pos.Next()] & 0xFF);
            rt.TemperatureOne = (bytes[pos.Next()] & 0xFF);
            rt.TemperatureTwo = (bytes[pos.Next()] & 0xFF);
            // For float systems one bit-field byte is read and one byte skipped, so this block is
            // two bytes wide, like Level, and every later field sits at the same offset for either
            // system.
            if (MeasuringSystem.FLOAT == measuringSystem)
            {
                byte floatsbyte = bytes[pos.Next()];
                rt.FloatOneActive = ((floatsbyte & MASK_FLOAT_ONE_ACTIVE) == MASK_FLOAT_ONE_ACTIVE);
                rt.FloatTwoActive = ((floatsbyte & MASK_FLOAT_TWO_ACTIVE) == MASK_FLOAT_TWO_ACTIVE);
                rt.FloatThreeActive = ((floatsbyte & MASK_FLOAT_THREE_ACTIVE) == MASK_FLOAT_THREE_ACTIVE);
                pos.Skip(1);
            }
            else
            {
                // Level is the only signed value in the block; the other multi-byte fields here
                // are unsigned.
                rt.Level = DecodeSignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            }

            rt.HandOffAutoOne = DecodeHandOffAuto(bytes[pos.Next()]);
            rt.HandOffAutoTwo = DecodeHandOffAuto(bytes[pos.Next()]);

            rt.BatteryVoltage = (bytes[pos.Next()] & 0xFF);

            // Start counters are four bytes, low byte first; Skip(3) covers the rest after the
            // step taken by pos.Next().
            rt.StartCountOne = DecodeFourByteLong(bytes.GetRange(pos.Next(), 4));
            pos.Skip(3);
            rt.StartCountTwo = DecodeFourByteLong(bytes.GetRange(pos.Next(), 4));
            pos.Skip(3);

            rt.OnTimeOne = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            rt.OnTimeTwo = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);

            rt.Maintenance = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);

            rt.FloatAlarmActive = bytes[pos.Next()] == 0xFF;

            rt = DecodeCommonLEDs(rt, bytes[pos.Next()], bytes[pos.Next()]);

            if (isProt2Capable)
            {
                rt = DecodeProt2LEDs(rt, bytes[pos.Next()]);
            }

            return rt;
        }

        /// <summary>
        /// Sets the common LED flags from two bytes. A flag is true only when every bit of its mask
        /// is set in its byte. The same object is returned, not a copy.
        /// </summary>
        private RealTimeData DecodeCommonLEDs(RealTimeData rt, byte ledbyteOne, byte ledbyteTwo)
        {
            rt.LedBluetooth = true; // because otherwise communication would have failed.
            rt.LedOperational = ((ledbyteOne & MASK_OPERATIONAL_LED) == MASK_OPERATIONAL_LED);
            rt.LedAlarm = ((ledbyteOne & MASK_ALARM_LED) == MASK_ALARM_LED);
            rt.LedMalfunctioningOne = ((ledbyteOne & MASK_MALFUNCTIONING_ONE_LED) == MASK_MALFUNCTIONING_ONE_LED);
            rt.LedHandOffOne = ((ledbyteOne & MASK_HAND_OFF_AUTO_ONE_LED) == MASK_HAND_OFF_AUTO_ONE_LED);
            rt.LedRunningOne = ((ledbyteTwo & MASK_RUNNING_ONE_LED) == MASK_RUNNING_ONE_LED);
            rt.LedMalfunctioningTwo = ((ledbyteTwo & MASK_MALFUNCTIONING_TWO_LED) == MASK_MALFUNCTIONING_TWO_LED);
            rt.LedHandOffTwo = ((ledbyteTwo & MASK_HAND_OFF_AUTO_TWO_LED) == MASK_HAND_OFF_AUTO_TWO_LED);
            rt.LedRunningTwo = ((ledbyteTwo & MASK_RUNNING_TWO_LED) == MASK_RUNNING_TWO_LED);

            return rt;
        }

        /// <summary>
        /// The one extra LED byte that only protocol 2 frames carry; the same all-bits-of-the-mask
        /// rule applies.
        /// </summary>
        private RealTimeData DecodeProt2LEDs(RealTimeData rt, byte ledbyte)
        {
            rt.LedDryRunningProtection = ((ledbyte & MASK_DRY_RUNNING_PROTECTION_LED) == MASK_DRY_RUNNING_PROTECTION_LED);
            rt.LedRemoteLock = ((ledbyte & MASK_REMOTE_LOCK_LED) == MASK_REMOTE_LOCK_LED);
            rt.LedLeackageMonitoringOne = ((ledbyte & MASK_LEAKAGE_MONITORING_LED_ONE) == MASK_LEAKAGE_MONITORING_LED_ONE);
            rt.LedLeackageMonitoringTwo = ((ledbyte & MASK_LEAKAGE_MONITORING_LED_TWO) == MASK_LEAKAGE_MONITORING_LED_TWO);

            return rt;
        }

        private List<Incivent> DecodeIncivents(List<byte> bytes, bool asIncidents)
        {
            int length = bytes.Count;
            // Entries are 7 bytes each, and the list holds at most 2 * 25 * 7 = 350 bytes, that is
            // 50 entries. A length that is not a multiple of 7 throws, and zero bytes give an
            // empty list.
            if (length < 0 || length > (2 * 25 * 7) || length % 7 != 0)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH, "Decoding Incivents");
            }

            List<Incivent> list = new List<Incivent>();
            
            for (int position = 0; position < length; position += 7)
            {
                // Incivent mode: an entry whose date DateTime rejects gets the default DateTime
                // value instead of failing the whole list.
                DateTime date = DecodeDateTime(bytes.GetRange(position, 6), true);
                Incivent inc = new Incivent(asIncidents);
                // The code is the low seven bits of the seventh byte; for example, 0x85 gives code
                // 5. The acknowledged flag comes from MASK_INCIVENT_SIGNED in the same byte.
                inc.Code = bytes[position + 6] & 0x7F;
                inc.Date = date;
                inc.Acknowledged = ((bytes[position + 6] & MASK_INCIVENT_SIGNED) == MASK_INCIVENT_SIGNED);
                if (inc.Code != 0 && (!asIncidents || inc.Code != 1)) // code 1 for incidents is always invalid/filler.
                    list.Add(inc);
            }

            return list;
        }

        private InternalTestData DecodeInternalTestData(List<byte> bytes, bool isProt2Capable)
        {
            // The reads below consume 19 bytes: three status bytes, three two-byte values, a
            // three-byte pressure value, three more two-byte values and one alarm-status byte.
            if (bytes.Count != LengthOf(PartIdent.INTERNAL_TEST_DATA, isProt2Capable))
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH, "Decoding internal test data");
            }

            Pointer pos = new Pointer();
            InternalTestData itd = new InternalTestData();
            // Keeps the whole slice as decimal values joined with ", ", for example "1, 0, 255",
            // alongside the decoded fields.
            itd.RawBytes = String.Join(", ", bytes);
            byte firstStatusByte = bytes[pos.Next()];
            byte secondStatusByte = bytes[pos.Next()];
            byte thrirdStatusByte = bytes[pos.Next()];
            // Each flag is a single bit; for example, a first status byte of 0x05 sets level one
            // and level three.
            itd.LevelOneActive = ((firstStatusByte & 0x01) == 0x01);
            itd.LevelTwoActive = ((firstStatusByte & 0x02) == 0x02);
            itd.LevelThreeActive = ((firstStatusByte & 0x04) == 0x04);
            itd.LevelFourActive = ((firstStatusByte & 0x08) == 0x08);
            itd.RegulatorOneActive = ((secondStatusByte & 0x01) == 0x01);
            itd.RegulatorTwoActive = ((secondStatusByte & 0x02) == 0x02);
            itd.RemoteLockActive = ((secondStatusByte & 0x04) == 0x04);
            itd.SpinActive = ((secondStatusByte & 0x08) == 0x08);
            itd.PowerFailActive = ((thrirdStatusByte & 0x01) == 0x01);

            itd.BatteryVoltage = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            itd.CurrentPumpOne = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            itd.CurrentPumpTwo = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);

            // Pressure is three bytes, low first. A zero byte is appended as the highest byte so
            // the four-byte decoder yields a 24-bit unsigned value; for example, 0x10, 0x27, 0x00
            // gives 10000.
            List<byte> fourBytes = new List<byte>();
            fourBytes.Add(bytes[pos.Next()]);
            fourBytes.Add(bytes[pos.Next()]);
            fourBytes.Add(bytes[pos.Next()]);
            fourBytes.Add(0);
            itd.PressureValue = DecodeFourByteLong(fourBytes);
            itd.FourTwentyMaValue = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            itd.TempPumpOne = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            itd.TempPumpTwo = DecodeUnsignedTwoByteInt(bytes[pos.Next()], bytes[pos.Next()]);
            
            byte alarmstatusByte = bytes[pos.Next()];
            itd.PumpOneActive = ((alarmstatusByte & 0x01) == 0x01);
            itd.PumpOneMalfunctioning = ((alarmstatusByte & 0x02) == 0x02);
            itd.PumpTwoActive = ((alarmstatusByte & 0x04) == 0x04);
            itd.PumpTwoMalfunctioning = ((alarmstatusByte & 0x08) == 0x08);
            itd.CompressorOrSecondaryAlarmActive = ((alarmstatusByte & 0x10) == 0x10);
            itd.PiezoActive = ((alarmstatusByte & 0x20) == 0x20);
            itd.AlarmActive = ((alarmstatusByte & 0x40) == 0x40);
            itd.BluetoothActive = ((alarmstatusByte & 0x80) == 0x80);
            return itd;
        }

        /// <summary>
        /// Each byte becomes the char with the same code (0–255). Bytes of value 20 are dropped, so
        /// the result can be shorter than expectedLength; callers trim the name but not the
        /// password.
        /// </summary>
        private string DecodeString(List<byte> bytes, int expectedLength)
        {
            if (bytes.Count != expectedLength)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH, "Decoding string");
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < expectedLength; i++)
            {
                int byt = bytes[i];
                if (byt != 20)
                {
                    sb.Append((char)byt);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// BitConverter.ToInt16 reads in the host's byte order. On a little-endian host, 0xFE, 0xFF
        /// gives -2.
        /// </summary>
        private int DecodeSignedTwoByteInt(byte lowByte, byte highByte)
        {
            byte[] bytes = new byte[2];
            bytes[0] = lowByte;
            bytes[1] = highByte;
            return BitConverter.ToInt16(bytes, 0);
        }

        /// <summary>
        /// Low byte first, range 0 to 65535; for example, 0x34, 0x12 gives 0x1234 = 4660.
        /// </summary>
        private int DecodeUnsignedTwoByteInt(byte lowByte, byte highByte)
        {
            int highByteTransformed = (highByte & 0xFF) << 8;
            int lowByteTransformed = (lowByte & 0xFF);
            return highByteTransformed + lowByteTransformed;
        }

        private long DecodeFourByteLong(List<byte> bytes)
        {
            if (bytes.Count != 4)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH, "Decoding four byte long");
            }
            // Only the top byte is cast to long before shifting, so a top byte of 0x80 or more
            // stays positive. For example, 0x01, 0x00, 0x00, 0x80 gives 2147483649. The lower
            // shifts fit in a positive int.
            long highestTransformed = (long)(bytes[3] & 0xFF) << 24;
            long secondTransformed = (bytes[2] & 0xFF) << 16;
            long thirdTransformed = (bytes[1] & 0xFF) << 8;
            long fourth = (bytes[0] & 0xFF);
            return fourth + thirdTransformed + secondTransformed + highestTransformed;
        }

        private MeasuringSystem DecodeMeasuringSystem(byte measuringSystemByte)
        {
            // A known code maps to its value; any other byte throws, naming the field and carrying
            // the byte.
            switch (measuringSystemByte)
            {
                case 0x0F: return MeasuringSystem.FLOAT;
                case 0x01: return MeasuringSystem.FOUR_TWENTY_MA;
                case 0xFF: return MeasuringSystem.PRESSURE;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD, "Decoding MeasuringSystem", measuringSystemByte);
            }
        }

        private SwitchOver DecodeSwitchOver(byte switchOverByte)
        {
            switch (switchOverByte)
            {
                case 0x0F: return SwitchOver.PUMP_ONE_BASE;
                case 0x01: return SwitchOver.BY_START;
                case 0xFF: return SwitchOver.PUMP_TWO_BASE;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD, "Decoding SwitchOver", switchOverByte);
            }
        }

        private FloatType DecodeFloatType(byte floatTypeByte)
        {
            switch (floatTypeByte)
            {
                case 0x0F: return FloatType.TWO;
                case 0x01: return FloatType.ONE;
                case 0xFF: return FloatType.THREE;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD, "Decoding FloatType", floatTypeByte);
            }
        }

        private RelayType DecodeRelayType(byte relayTypeByte)
        {
            switch (relayTypeByte)
            {
                case 0x01: return RelayType.NO;
                case 0xFF: return RelayType.NC;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD, "Decoding RelayType", relayTypeByte);
            }
        }

        private AlarmHandling DecodeAlarmHandling(byte alarmHandlingByte)
        {
            switch (alarmHandlingByte)
            {
                case 0x01: return AlarmHandling.CONTINUOUS;
                case 0xFF: return AlarmHandling.BLINKING;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD, "Decoding AlarmHandling", alarmHandlingByte);
            }
        }

        private HandOffAuto DecodeHandOffAuto(byte handOffAutoByte)
        {
            // HAND and AUTO each accept two codes. An unknown byte is only logged and comes back
            // as UNKNOWN, so one odd byte does not abort the real-time decode.
            switch (handOffAutoByte)
            {
                case 0xFF: return HandOffAuto.HAND;
                case 0xF0: return HandOffAuto.HAND;
                case 0x0F: return HandOffAuto.AUTO;
                case 0x1F: return HandOffAuto.AUTO;
                case 0x01: return HandOffAuto.OFF;
                default:
                    LOGGER.Log(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD.ToString());
                    return HandOffAuto.UNKNOWN;
            }
        }

        private Outlet230Volt DecodeOutlet230Volt(byte outlet230VoltByte)
        {
            switch (outlet230VoltByte)
            {
                case 0xFF: return Outlet230Volt.ALARM;
                case 0x0F: return Outlet230Volt.POWER_OUTLET;
                case 0xF0: return Outlet230Volt.COMPRESSOR;
                case 0x01: return Outlet230Volt.UNUSED;
                default:
                    throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD, "Decoding Outlet230Volt", outlet230VoltByte);
            }
        }

        /// <summary>
        /// One byte sets two flags: 0xFF means monitoring with stop, 0x0F monitoring without stop,
        /// 0x01 neither. Stop is never set without monitoring, and any other byte throws.
        /// </summary>
        private void DecodeLeakageMonitoring(DataSet ds, byte leackageMonitoringByte)
        {
            if (leackageMonitoringByte == 0xFF)
            {
                ds.LeakageMonitoring = true;
                ds.StopOnLeakage = true;
            }
            else if (leackageMonitoringByte == 0x0F)
            {
                ds.LeakageMonitoring = true;
                ds.StopOnLeakage = false;
            }
            else if (leackageMonitoringByte == 0x01)
            {
                ds.LeakageMonitoring = false;
                ds.StopOnLeakage = false;
            }
            else
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_BYTE_VALUE_FOR_FIELD, "Decoding LeakageMonitoring", leackageMonitoringByte);
            }
        }

        private DateTime DecodeDateTime(List<byte> bytes, bool decodeForIncivent)
        {
            if (bytes.Count != 6)
            {
                throw ServtoothException.CreateAndLogR(ServtoothFailure.ILLEGAL_DATA_LENGTH, "Decoding Date");
            }

            // Bytes run seconds, minutes, hours, day, month, year; the year byte is added to 2000.
            int seconds = (bytes[0] & 0xFF);
            int minutes = (bytes[1] & 0xFF);
            int hours = (bytes[2] & 0xFF);
            int days = (bytes[3] & 0xFF);
            int months = (bytes[4] & 0xFF);
            int years = (bytes[5] & 0xFF);

            DateTime result;
            try
            {
                result = new DateTime(2000 + years, months, days, hours, minutes, seconds);
            }
            catch (Exception)
            {
                // for some reason they could also be not inside the valid time frame on new year:
                // Could not create DateTime with :31.12.20 11:3:18
                // Could not create DateTime with :0.12.20 0:0:0
                LOGGER.Log("Could not create DateTime with :" + days + "." + months + "." + years + " " + hours + ":" + minutes + ":" + seconds);
                // A rejected date is logged and replaced, never thrown: read paths with the
                // incivent flag get the default DateTime value, and the write path gets
                // DateTime.Now.
                if (decodeForIncivent)
                {
                    result = new DateTime();
                }
                else
                {
                    result = DateTime.Now;
                }
            }
            return result;
        }

    }
}
