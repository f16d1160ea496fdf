/*
 * Failure codes carried by ServtoothException and by failure notifications to observers. Every
 * member has an explicit uint hex value, so reordering or inserting members never changes an
 * existing code. The high byte groups them: below 0x1000 exceptions, 0x10 Bluetooth availability,
 * 0x11 connection, 0x12 communication, 0x13 a missing command, 0x20 decoding, 0x30 Bluetooth
 * values and data set versions, 0x31 invalid data set values, 0x32 invalid data set
 * configurations, 0x40 downloads and 0x50 persistence. Codes start at 1, so
 * default(ServtoothFailure), which is 0, matches no member.
 */
namespace DorraBex.enums
{
    public enum ServtoothFailure : uint
    {
        // exception failures
        UNKNOWN                           = 0x0001,
        INTERNAL                          = 0x0002,
        CME_BY_ACCESSING_SERVICES         = 0x0003,
        GET_INSTANCE_BEFORE_CREATE        = 0x0004,

        //----------------------
        // bluetooth failures hex 10 00 
        BLUETOOTH_NOT_SUPPORTED           = 0x1000, // missing hardware adapter
        /// <summary>
        /// CheckBluetooth reports these in a fixed order. It throws BLUETOOTH_NOT_SUPPORTED for a
        /// missing adapter, this code when the LE system feature is absent, and
        /// BLUETOOTH_DEACTIVATED when the adapter is switched off.
        /// </summary>
        LE_NOT_SUPPORTED                  = 0x1001,
        BLUETOOTH_DEACTIVATED             = 0x1002,
        NECESSARY_PERMISSION_DENIED       = 0x1003,
        UNKNOWN_BLUETOOTH_DEVICE          = 0x1004, // got a incompatible btdevice

        /// connection failures hex 11 00
        CONNECTION_CHANGE_TIMEOUT         = 0x1100,
        DISCOVER_SERVICES_TIMEOUT         = 0x1101,
        DEVICE_MISSING_SERVICE            = 0x1102,
        CONNECT_GATT_ILLEGAL_STATUS       = 0x1103,
        CONNECT_GATT_FAILED               = 0x1104,
        CONNECT_ES_READ_FAILED            = 0x1105,
        CONNECT_ES_TIMEOUT                = 0x1106,
        CONNECT_ES_BOND_FAILED            = 0x1107,
        /// <summary>
        /// ServtoothGattCallback raises this when a disconnect with status 22 (terminated by the
        /// local host) arrives while a connection is still being established.
        /// </summary>
        CONNECT_ES_OBSOLETE_BOND          = 0x1108,

        // communication specious failures hex 12 00
        READ_NOTIFIER_FAILED_SV           = 0x1200,
        BUSY_SENDING_OR_RECEIVING         = 0x1201,
        COMMUNICATION_TIMEOUT             = 0x1202,
        RECEIVED_INVALID_OR_EMPTY_DATA    = 0x1203,
        DEVICE_MISSING_WRITE_CHAR         = 0x1204,

        SENDING_TO_DEVICE_FAILED_SET      = 0x1205,
        SENDING_TO_DEVICE_FAILED_WRITE    = 0x1206,
        SENDING_TO_DEVICE_FAILED_CALLBACK = 0x1207,
        CANNOT_SEND_TO_DISCONNECTED       = 0x1208,
        RECEIVED_ERROR_BYTE               = 0x1209,
        UNKNOWN_COMMAND                   = 0x120A,
        DID_NOT_SEND_COMPLETE_DATA        = 0x120B,
        DID_RECIEVE_EXPECTED_COMMAND      = 0x120C,
        MISSING_BLUETOOTH_HANDLER         = 0x120D,
        READ_NOTIFIER_FAILED_WD           = 0x120E,
        READ_NOTIFIER_FAILED_SCN          = 0x120F,
        CANNOT_SEND_TO_FAKE               = 0x1210,
        CANNOT_USE_TEST_WITH_REAL         = 0x1211,
        //----------------------

        //----------------------
        NO_COMMAND_PRESENT                = 0x1300,
        //----------------------

        //----------------------
        // decoder errors hex 20 00
        UNKNOWN_BYTE_VALUE_FOR_FIELD             = 0x2000,
        /// <summary>
        /// Decoder codes 0x2000 to 0x2006 come after a gap. NO_COMMAND_PRESENT (0x1300) is the only
        /// member in the 0x13 group.
        /// </summary>
        INSUFFICIENT_INFORMATION_FOR_DECODING    = 0x2001,
        ILLEGAL_DATA_LENGTH                      = 0x2002,
        ILLEGAL_VALUE_FOR_FIELD                  = 0x2003,
        ILLEGAL_DATE_AND_TIME                    = 0x2004,
        NO_EXECUTE_COMMAND_PRESENT               = 0x2005,
        /// <summary>
        /// The comma separating this member from the next block stands two lines below, after the
        /// divider comment. Moving members around here must keep it.
        /// </summary>
        UNKNOWN_DATA_PART                        = 0x2006
        //----------------------
        ,
        //----------------------
        // bluetooth values hex 30 00
        INVALID_VALUE_BLUETOOTH_NAME            = 0x3000,
        //----------------------

        //----------------------
        // data set version failures hex 30 10
        DS_VERSION_FIELD_NOT_AVAILABLE          = 0x3010,
        /// <summary>
        /// Version codes 0x3010 to 0x3012 share the 0x30 high byte with
        /// INVALID_VALUE_BLUETOOTH_NAME (0x3000), so the high byte alone does not tell these two
        /// groups apart.
        /// </summary>
        DS_VERSION_FIELD_OBSOLETE               = 0x3011,
        DS_VERSION_UNKNOWN                      = 0x3012,
        //----------------------

        //----------------------
        // data set failures hex 31 00
        DS_INVALID_VALUE_DATA_SET_NAME                      = 0x3100,
        /// <summary>
        /// Per-field value codes run without gaps from 0x3100 to 0x310F, sixteen codes in all, one
        /// per field.
        /// </summary>
        DS_INVALID_VALUE_NOMINAL_CURRENT_ONE                = 0x3101,
        DS_INVALID_VALUE_NOMINAL_CURRENT_TWO                = 0x3102,
        DS_INVALID_VALUE_MEASURING_RANGE                    = 0x3103,
        DS_INVALID_VALUE_STOPPING_TIME                      = 0x3104,
        DS_INVALID_VALUE_START_DELAY                        = 0x3105,
        DS_INVALID_VALUE_ALARM_DELAY                        = 0x3106,
        DS_INVALID_VALUE_FORCED_START_INTERVAL              = 0x3107,
        DS_INVALID_VALUE_FORCED_START_DURATION              = 0x3108,
        DS_INVALID_VALUE_ON_LEVEL_BASE                      = 0x3109,
        DS_INVALID_VALUE_OFF_LEVEL_BASE                     = 0x310A,
        DS_INVALID_VALUE_ON_LEVEL_PEAK                      = 0x310B,
        DS_INVALID_VALUE_OFF_LEVEL_PEAK                     = 0x310C,
        DS_INVALID_VALUE_ALARM_LEVEL                        = 0x310D,
        DS_INVALID_VALUE_MAX_ON_TIME                        = 0x310E,
        DS_INVALID_VALUE_DATA_SET_DESCRIPTION               = 0x310F, // make sure this field is last
        //----------------------
        // data set config exceptions hex 32 01
        DS_INVALID_CONFIG_PEAK_LOAD                         = 0x3201,
        /// <summary>
        /// The configuration block starts at 0x3201, one above its base, so no member holds 0x3200.
        /// From there it runs without gaps to 0x3210.
        /// </summary>
        DS_INVALID_CONFIG_COMPRESSOR                        = 0x3202,
        DS_INVALID_CONFIG_SWITCH_OVER                       = 0x3203,
        DS_INVALID_CONFIG_NOMINAL_CURRENT_TWO               = 0x3204,
        DS_INVALID_CONFIG_LEVEL                             = 0x3205,
        DS_INVALID_CONFIG_FORCED_START                      = 0x3206,
        DS_INVALID_CONFIG_STOPPING_TIME                     = 0x3207,
        DS_INVALID_CONFIG_FLOAT_TYPE                        = 0x3208,
        DS_INVALID_CONFIG_MEASURING_RANGE                   = 0x3209,
        DS_INVALID_CONFIG_ON_LEVEL_BASE                     = 0x320A,
        DS_INVALID_CONFIG_OFF_LEVEL_BASE                    = 0x320B,
        DS_INVALID_CONFIG_ON_LEVEL_PEAK                     = 0x320C,
        DS_INVALID_CONFIG_OFF_LEVEL_PEAK                    = 0x320D,
        DS_INVALID_CONFIG_ALARM_LEVEL                       = 0x320E,
        DS_INVALID_CONFIG_LEAKAGE_MONITORING                = 0x320F,
        DS_INVALID_CONFIG_DRY_RUNNING_PROTECTION            = 0x3210,
        //----------------------

        //----------------------
        // download failures hex 40 00
        DOWNLOAD_CONNECTION_FAILED                          = 0x4000,
        /// <summary>
        /// Download codes run without gaps from 0x4000 to 0x4006.
        /// </summary>
        DOWNLOAD_CANCELED                                   = 0x4001,
        DOWNLOAD_NO_CONNECTION                              = 0x4002,
        DOWNLOAD_NO_WLAN                                    = 0x4003,
        DOWNLOAD_XML_INVALID                                = 0x4004,
        DOWNLOAD_FILE_NOT_FOUND                             = 0x4005,
        DOWNLOAD_INFO_FILE_INVALID                          = 0x4006,
        //----------------------
        // persistence failures hex 50 00
        PERSISTENCE_W_SETTINGS_FAILED                       = 0x5000,
        PERSISTENCE_W_HISTORIC_FAILED                       = 0x5001,
        PERSISTENCE_D_HISTORIC_FAILED                       = 0x5002,
        PERSISTENCE_W_DATA_SET_FAILED                       = 0x5003,
        /// <summary>
        /// This is the last member, so it has no trailing comma. A member added after it needs a
        /// comma here.
        /// </summary>
        PERSISTENCE_D_DATA_SET_FAILED                       = 0x5004
        //----------------------
    } // EoE ServtoothFailure
} // EoN DorraBex.enums
