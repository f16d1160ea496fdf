/*
 * Help document identifiers, implicitly numbered from MANUAL_PCM as 0 to NONE as 18. Inserting a
 * member shifts every later value by one.
 */
namespace DorraBex.enums
{
    enum HelpDocument
    {
        MANUAL_PCM,
        MANUAL_APP,
        COMPRESSOR,
        CONTROLLER_DELIMITER_PUMP_ONE,
        CONTROLLER_DELIMITER_PUMP_TWO,
        ENGINE_PROTECTION_PUMP_ONE,
        ENGINE_PROTECTION_PUMP_TWO,
        FLOAT_LEVEL_ONE,
        FLOAT_LEVEL_TWO,
        FLOAT_LEVEL_THREE,
        FLOAT_ALARM,
        FOUR_TWENTY_MA,
        RELAY_ALARM,
        RELAY_PUMP_ONE,
        RELAY_PUMP_TWO,
        REMOTE_INPUT,
        PLAN,
        PRIVACY,
        NONE
    }
}
