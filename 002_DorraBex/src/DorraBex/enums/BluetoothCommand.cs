/*
 * Single-byte command codes grouped by high nibble: 0x0 execute (0x00 being a special response
 * code), 0x1 read, 0x2 write, 0x3 acknowledge, 0x4 test and 0x5 stop. The byte base type lets
 * every code be cast to and from exactly one byte.
 */
namespace DorraBex.enums
{
    public enum BluetoothCommand : byte
    {
        SPECIAL_EXECUTE_RESPONSE_COMMAND = 0x00,

        EXECUTE_RESET_MAINTENANCE_DAYS                 = 0x01,
	    EXECUTE_MEASURING_SYSTEM_SENSOR_CALIBRATION    = 0x02,
        
        READ_ALL_COMMAND           = 0x10, // 0x10 -> 16
        READ_DATA_SET_COMMAND      = 0x11,
        READ_REAL_TIME_COMMAND     = 0x12,
        READ_EVENTS_COMMAND        = 0x13,
        READ_INCIDENTS_COMMAND     = 0x14,

        WRITE_DATA_SET_COMMAND     = 0x20, // 0x20 -> 32
        WRITE_FROM_SERVICE_COMMAND = 0x21,
        WRITE_TIME_COMMAND         = 0x22,

        ACKNOWLEDGE_EVENTS_COMMAND         = 0x30,  // 0x30 -> 48
        ACKNOWLEDGE_INCIDENTS_COMMAND      = 0x31,
        ACKNOWLEDGE_HORN_COMMAND           = 0x32,

        TEST_READ_DATA = 0x43, // 0x43 -> 67

        STOP_COMMUNICATION_COMMAND = 0x50   // 0x50 -> 80
    }
} // EoN DorraBex.enums
