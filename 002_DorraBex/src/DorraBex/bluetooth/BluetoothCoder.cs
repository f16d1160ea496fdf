/*
 * Describes the byte layout of the Bluetooth frames exchanged with the pump controller. Bit masks
 * pick status flags and nibbles out of single bytes. The PartIdent table in LengthOf gives each
 * frame section a fixed byte count. For each command, paired Includes and GetStartFor methods say
 * whether a section is present and at which byte it starts. Each start offset is the sum of
 * LengthOf over the sections that precede it in that command's frame, so changing one length moves
 * every later offset. The p2c flag picks between two sizes for the data set and real time
 * sections. The class is abstract, so these instance members are reached through a derived type.
 */
using System.Collections.Generic;
using DorraBex.enums;
using DorraBex.objects;

namespace DorraBex.bluetooth
{
    /// <summary>
    /// LED masks sit on every other bit (1, 4, 16, 64), so four flags fit in a byte. The same
    /// values repeat from group to group, so each group has to be applied to its own byte of the
    /// frame, or the flags could not be told apart.
    /// </summary>
    abstract class BluetoothCoder
    {
        //First bit, value: 00000001 = 1
        internal const byte MASK_FIRST_BIT = 1;
        //Second bit, value: 00000010 = 2
        internal const byte MASK_SECOND_BIT = 2;
        //Third bit, value: 00000100 = 4
        internal const byte MASK_THIRD_BIT = 4;
        //Fourth bit, value: 00001000 = 8
        internal const byte MASK_FOURTH_BIT = 8;
        //Fifth bit, value: 00010000 = 16
        internal const byte MASK_FIFTH_BIT = 16;
        //Sixth bit, value: 00100000 = 32
        internal const byte MASK_SIXTH_BIT = 32;
        //Seventh bit, value: 01000000 = 64
        internal const byte MASK_SEVENTH_BIT = 64;
        //Eighth bit, value: 10000000 = 128
        internal const byte MASK_EIGHTH_BIT = 128;

        //Operational LED
        internal const byte MASK_OPERATIONAL_LED = MASK_FIRST_BIT;//1 - 00000001
        //Alarm LED
        internal const byte MASK_ALARM_LED = MASK_THIRD_BIT;//4 - 00000100
        //Pump One, 1. malfunctioning
        internal const byte MASK_MALFUNCTIONING_ONE_LED = MASK_FIFTH_BIT;//16 - 00010000
        //Pump One, 1. Hand-Off-Auto
        internal const byte MASK_HAND_OFF_AUTO_ONE_LED = MASK_SEVENTH_BIT;//64 - 01000000
        //Pump One, 1. Running
        internal const byte MASK_RUNNING_ONE_LED = MASK_FIRST_BIT;//1 - 00000001

        //Pump Two, 2. malfunctioning
        internal const byte MASK_MALFUNCTIONING_TWO_LED = MASK_THIRD_BIT;//4 - 00000100
        //Pump Two, 2. Hand-Off-Auto
        internal const byte MASK_HAND_OFF_AUTO_TWO_LED = MASK_FIFTH_BIT;//16 - 00010000
        //Pump Two, 2. Running
        internal const byte MASK_RUNNING_TWO_LED = MASK_SEVENTH_BIT;//64 - 01000000

        //Dry Running Protection
        internal const byte MASK_DRY_RUNNING_PROTECTION_LED = MASK_FIRST_BIT;//1 - 00000001
        //Remote Lock
        internal const byte MASK_REMOTE_LOCK_LED = MASK_THIRD_BIT;//4 - 00000100
        //Leakage Monitoring One
        internal const byte MASK_LEAKAGE_MONITORING_LED_ONE = MASK_FIFTH_BIT;//16 - 00010000
        //Leakage Monitoring Two
        internal const byte MASK_LEAKAGE_MONITORING_LED_TWO = MASK_SEVENTH_BIT;//64 - 01000000

        //Float
        internal const byte MASK_FLOAT_ONE_ACTIVE = MASK_FIRST_BIT;//1 - 00000001
        /// <summary>
        /// Unlike the LED groups, the float masks use neighbouring bits 1, 2 and 4, so all three
        /// float states share the low three bits of one byte.
        /// </summary>
        internal const byte MASK_FLOAT_TWO_ACTIVE = MASK_SECOND_BIT;//2 - 00000010
        internal const byte MASK_FLOAT_THREE_ACTIVE = MASK_THIRD_BIT;//4 - 00000100

        //Incidents
        internal const byte MASK_INCIVENT_SIGNED = MASK_EIGHTH_BIT;//128 - 10000000

        //Common masks:
        internal const byte MASK_0x01 = MASK_FIRST_BIT;
        /// <summary>
        /// 8 | 4 | 2 | 1 = 15, the low nibble, for example 0xA7 &amp; MASK_0x0F = 0x07.
        /// </summary>
        internal const byte MASK_0x0F = MASK_FOURTH_BIT | MASK_THIRD_BIT | MASK_SECOND_BIT
                              | MASK_FIRST_BIT;
        /// <summary>
        /// 128 | 64 | 32 | 16 = 240, the high nibble; shifting the masked value right by four gives
        /// the nibble as a number 0 to 15.
        /// </summary>
        internal const byte MASK_0xF0 = MASK_EIGHTH_BIT | MASK_SEVENTH_BIT | MASK_SIXTH_BIT
                              | MASK_FIFTH_BIT;
        /// <summary>
        /// 16 | 8 | 4 | 2 | 1 = 31, the low five bits, so values range from 0 to 31.
        /// </summary>
        internal const byte MASK_0x1F = MASK_FIFTH_BIT | MASK_FOURTH_BIT | MASK_THIRD_BIT
                              | MASK_SECOND_BIT | MASK_FIRST_BIT;
        /// <summary>
        /// All eight masks ORed together give 255, which keeps a whole byte.
        /// </summary>
        internal const byte MASK_0xFF = MASK_EIGHTH_BIT | MASK_SEVENTH_BIT | MASK_SIXTH_BIT
                              | MASK_FIFTH_BIT | MASK_FOURTH_BIT | MASK_THIRD_BIT
                              | MASK_SECOND_BIT | MASK_FIRST_BIT;

        /// <summary>
        /// Same value as MASK_0xFF but typed int, so masking with it keeps the result an int
        /// instead of a byte.
        /// </summary>
        internal const int MASK_INTEGER = 0xff;

        /// <summary>
        /// Names the sections a frame can hold; LengthOf maps each one to its size. The order of
        /// the members does not set the order in a frame. That order comes only from the sums in
        /// the GetStartFor methods, and it differs per command.
        /// </summary>
        internal enum PartIdent
        {
            BASE_INFO, BLUETOOTH_NAME, DATA_SET, PASSWORD, REAL_TIME,
            EVENTS, INCIDENTS,
            TIME_OF_PUMP_CONTROL,
            INTERNAL_TEST_DATA,
            TRACEABILITY,
            SERVICE_VALUES,
            EXECUTE_COMMAND,
            PCM_VERSION,
        }

        /// <summary>
        /// Returns the low eight bits of the plain byte sum, that is the sum modulo 256. Example:
        /// bytes 200 and 100 add up to 300, and (byte)300 gives 44. An empty list gives 0. Because
        /// the total is kept in a uint, it cannot overflow below roughly 16.8 million bytes of 255
        /// each.
        /// </summary>
        internal static byte CalculateChecksum(List<byte> byteData)
        {
            uint overAllSum = 0;

            foreach (byte dataByte in byteData)
            {
                overAllSum += dataByte;
            }

            return (byte)overAllSum;
        }

        /// <summary>
        /// True only for the five read commands; every write, acknowledge, execute and test command
        /// returns false.
        /// </summary>
        internal bool IncludesFutureUse(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => true,
                BluetoothCommand.READ_DATA_SET_COMMAND => true,
                BluetoothCommand.READ_REAL_TIME_COMMAND => true,
                BluetoothCommand.READ_EVENTS_COMMAND => true,
                BluetoothCommand.READ_INCIDENTS_COMMAND => true,
                _ => false,
            };
        }

        /// <summary>
        /// Lists the same three commands for which GetStartForBluetoothName returns an offset
        /// rather than -1.
        /// </summary>
        internal bool IncludesBluetoothName(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => true,
                BluetoothCommand.READ_DATA_SET_COMMAND => true,
                BluetoothCommand.WRITE_DATA_SET_COMMAND => true,
                _ => false,
            };
        }

        /// <summary>
        /// The name follows the base info directly, so it starts at byte 6 whatever p2c is.
        /// Commands without a name get -1, so callers should check IncludesBluetoothName before
        /// using the result as an index.
        /// </summary>
        internal int GetStartForBluetoothName(BluetoothCommand command, bool p2c)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                BluetoothCommand.READ_DATA_SET_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                BluetoothCommand.WRITE_DATA_SET_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                _ => -1,
            };
        }

        internal bool IncludesDataSet(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => true,
                BluetoothCommand.READ_DATA_SET_COMMAND => true,
                BluetoothCommand.WRITE_DATA_SET_COMMAND => true,
                _ => false,
            };
        }

        /// <summary>
        /// Starts after base info (6) and name (8), at byte 14 for all three commands and for
        /// either p2c value.
        /// </summary>
        internal int GetStartForDataSet(BluetoothCommand command, bool p2c)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)),
                BluetoothCommand.READ_DATA_SET_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)),
                BluetoothCommand.WRITE_DATA_SET_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)),
                _ => -1,
            };
        }

        /// <summary>
        /// The commands here differ from those in IncludesDataSet: WRITE_FROM_SERVICE_COMMAND
        /// carries a password, while WRITE_DATA_SET_COMMAND does not.
        /// </summary>
        internal bool IncludesPassword(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => true,
                BluetoothCommand.READ_DATA_SET_COMMAND => true,
                BluetoothCommand.WRITE_FROM_SERVICE_COMMAND => true,
                _ => false,
            };
        }

        /// <summary>
        /// Sits after base info, name and data set. With p2c true that is 6 + 8 + 81 = 95, and
        /// otherwise 6 + 8 + 44 = 58. WRITE_FROM_SERVICE_COMMAND adds the data set length too, even
        /// though IncludesDataSet returns false for it.
        /// </summary>
        internal int GetStartForPassword(BluetoothCommand command, bool p2c)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)
                                       + LengthOf(PartIdent.DATA_SET, p2c)),
                BluetoothCommand.READ_DATA_SET_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)
                                       + LengthOf(PartIdent.DATA_SET, p2c)),
                BluetoothCommand.WRITE_FROM_SERVICE_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)
                                       + LengthOf(PartIdent.DATA_SET, p2c)),
                _ => -1,
            };
        }

        internal bool IncludesRealTime(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => true,
                BluetoothCommand.READ_REAL_TIME_COMMAND => true,
                _ => false,
            };
        }

        /// <summary>
        /// For READ_ALL_COMMAND, real time follows the password: 95 + 5 = 100 with p2c, or 58 + 5 =
        /// 63 without. A real time read has only base info in front, so it starts at 6.
        /// </summary>
        internal int GetStartForRealTime(BluetoothCommand command, bool p2c)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)
                + LengthOf(PartIdent.DATA_SET, p2c) + LengthOf(PartIdent.PASSWORD, p2c)),
                BluetoothCommand.READ_REAL_TIME_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                _ => -1,
            };
        }

        internal bool IncludesEvents(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_EVENTS_COMMAND => true,
                BluetoothCommand.ACKNOWLEDGE_EVENTS_COMMAND => true,
                _ => false,
            };
        }

        /// <summary>
        /// Events and incidents are the only payload after base info, so both commands start at
        /// byte 6.
        /// </summary>
        internal int GetStartForEvents(BluetoothCommand command, bool p2c)
        {
            return command switch
            {
                BluetoothCommand.READ_EVENTS_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                BluetoothCommand.ACKNOWLEDGE_EVENTS_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                _ => -1,
            };
        }

        internal bool IncludesIncidents(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_INCIDENTS_COMMAND => true,
                BluetoothCommand.ACKNOWLEDGE_INCIDENTS_COMMAND => true,
                _ => false,
            };
        }

        /// <summary>
        /// Same layout as the event frames: the incident block starts at byte 6 and takes 350
        /// bytes.
        /// </summary>
        internal int GetStartForIncidents(BluetoothCommand command, bool p2c)
        {
            return command switch
            {
                BluetoothCommand.READ_INCIDENTS_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                BluetoothCommand.ACKNOWLEDGE_INCIDENTS_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                _ => -1,
            };
        }

        /// <summary>
        /// Eleven commands carry this section, ACKNOWLEDGE_HORN_COMMAND among them. EXECUTE, TEST
        /// and any other command return false.
        /// </summary>
        internal bool IncludesTimeOfPumpControl(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => true,
                BluetoothCommand.READ_DATA_SET_COMMAND => true,
                BluetoothCommand.READ_REAL_TIME_COMMAND => true,
                BluetoothCommand.READ_INCIDENTS_COMMAND => true,
                BluetoothCommand.READ_EVENTS_COMMAND => true,
                BluetoothCommand.WRITE_DATA_SET_COMMAND => true,
                BluetoothCommand.WRITE_FROM_SERVICE_COMMAND => true,
                BluetoothCommand.WRITE_TIME_COMMAND => true,
                BluetoothCommand.ACKNOWLEDGE_EVENTS_COMMAND => true,
                BluetoothCommand.ACKNOWLEDGE_INCIDENTS_COMMAND => true,
                BluetoothCommand.ACKNOWLEDGE_HORN_COMMAND => true,
                _ => false,
            };
        }

        /// <summary>
        /// Most commands put this section after all their other payload. With p2c true, READ_ALL
        /// gives 6 + 8 + 81 + 5 + 27 = 127 and READ_DATA_SET gives 100; with p2c false they give 89
        /// and 63. READ_REAL_TIME gives 33 or 32. Event and incident reads and acknowledges give 6
        /// + 350 = 356. WRITE_FROM_SERVICE gives 6 + 8 + 10 = 24, and WRITE_TIME gives 6.
        /// ACKNOWLEDGE_HORN gives 0, so the section opens its frame, with no base info before it.
        /// </summary>
        internal int GetStartForTimeOfPumpControl(BluetoothCommand command, bool p2c)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)
                + LengthOf(PartIdent.DATA_SET, p2c) + LengthOf(PartIdent.PASSWORD, p2c) + LengthOf(PartIdent.REAL_TIME, p2c)),
                BluetoothCommand.READ_DATA_SET_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)
                + LengthOf(PartIdent.DATA_SET, p2c) + LengthOf(PartIdent.PASSWORD, p2c)),
                BluetoothCommand.READ_REAL_TIME_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.REAL_TIME, p2c)),
                BluetoothCommand.READ_INCIDENTS_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.INCIDENTS, p2c)),
                BluetoothCommand.READ_EVENTS_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.EVENTS, p2c)),
                BluetoothCommand.WRITE_DATA_SET_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)
                + LengthOf(PartIdent.DATA_SET, p2c)),
                BluetoothCommand.WRITE_TIME_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c),
                BluetoothCommand.WRITE_FROM_SERVICE_COMMAND => (LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.BLUETOOTH_NAME, p2c)
                + (LengthOf(PartIdent.SERVICE_VALUES, p2c))),
                BluetoothCommand.ACKNOWLEDGE_EVENTS_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.EVENTS, p2c),
                BluetoothCommand.ACKNOWLEDGE_INCIDENTS_COMMAND => LengthOf(PartIdent.BASE_INFO, p2c) + LengthOf(PartIdent.INCIDENTS, p2c),
                BluetoothCommand.ACKNOWLEDGE_HORN_COMMAND => 0,
                _ => -1,
            };
        }

        /// <summary>
        /// Only TEST_READ_DATA carries the 20 bytes of internal test data.
        /// </summary>
        internal bool IncludesInternalTestData(BluetoothCommand command)
        {
            if (command == BluetoothCommand.TEST_READ_DATA)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The test data follows base info, at byte 6; any other command gets -1.
        /// </summary>
        internal int GetStartForInternalTestData(BluetoothCommand command, bool p2c)
        {
            if (command == BluetoothCommand.TEST_READ_DATA)
            {
                return LengthOf(PartIdent.BASE_INFO, p2c);
            }

            return -1;
        }

        /// <summary>
        /// Traceability (10 bytes) goes with the two write commands and the two execute commands,
        /// and with no read or acknowledge command.
        /// </summary>
        internal bool IncludesTraceability(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.WRITE_DATA_SET_COMMAND => true,
                BluetoothCommand.WRITE_FROM_SERVICE_COMMAND => true,
                BluetoothCommand.EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION => true,
                BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS => true,
                _ => false,
            };
        }

        /// <summary>
        /// Only the full read carries the 2-byte PCM version.
        /// </summary>
        internal bool IncludesPCMVersion(BluetoothCommand command)
        {
            if (command == BluetoothCommand.READ_ALL_COMMAND)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Every read, write, execute and test command ends in a checksum; the three acknowledge
        /// commands are not listed, so they return false.
        /// </summary>
        internal bool IncludesChecksum(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.READ_ALL_COMMAND => true,
                BluetoothCommand.READ_DATA_SET_COMMAND => true,
                BluetoothCommand.READ_REAL_TIME_COMMAND => true,
                BluetoothCommand.READ_EVENTS_COMMAND => true,
                BluetoothCommand.READ_INCIDENTS_COMMAND => true,
                BluetoothCommand.WRITE_DATA_SET_COMMAND => true,
                BluetoothCommand.WRITE_FROM_SERVICE_COMMAND => true,
                BluetoothCommand.WRITE_TIME_COMMAND => true,
                BluetoothCommand.EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION => true,
                BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS => true,
                BluetoothCommand.TEST_READ_DATA => true,
                _ => false,
            };
        }

        /// <summary>
        /// Only WRITE_FROM_SERVICE_COMMAND carries service values. Their 10 bytes are the ones
        /// GetStartForTimeOfPumpControl skips for that command.
        /// </summary>
        internal bool IncludesServiceValues(BluetoothCommand command)
        {
            if (command == BluetoothCommand.WRITE_FROM_SERVICE_COMMAND)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both execute commands carry the 2-byte execute command section; no other command does.
        /// </summary>
        internal bool IncludesExecuteCommand(BluetoothCommand command)
        {
            return command switch
            {
                BluetoothCommand.EXECUTE_RESET_MAINTENANCE_DAYS => true,
                BluetoothCommand.EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION => true,
                _ => false,
            };
        }

        /// <summary>
        /// Fixed section sizes in bytes; every offset method is built from these values. p2c
        /// changes only two of them: data set is 81 against 44, and real time is 27 against 26. All
        /// thirteen PartIdent members are mapped. A value outside them, for example one cast from
        /// an int, reaches the default arm, which throws the exception returned by
        /// ServtoothException.CreateAndLogR with UNKNOWN_DATA_PART.
        /// </summary>
        protected int LengthOf(PartIdent identifier, bool p2c)
        {
            return identifier switch
            {
                PartIdent.BASE_INFO => 6,
                PartIdent.BLUETOOTH_NAME => 8,
                PartIdent.DATA_SET => p2c ? 81 : 44,
                PartIdent.PASSWORD => 5,
                PartIdent.REAL_TIME => p2c ? 27 : 26,
                PartIdent.EVENTS => 350,
                PartIdent.INCIDENTS => 350,
                PartIdent.TIME_OF_PUMP_CONTROL => 6,
                PartIdent.INTERNAL_TEST_DATA => 20,
                PartIdent.TRACEABILITY => 10,
                PartIdent.SERVICE_VALUES => 10,
                PartIdent.EXECUTE_COMMAND => 2,
                PartIdent.PCM_VERSION => 2,
                _ => throw ServtoothException.CreateAndLogR(ServtoothFailure.UNKNOWN_DATA_PART),
            };
        }
    }
}
