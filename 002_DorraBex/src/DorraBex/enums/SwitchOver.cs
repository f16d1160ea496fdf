/*
 * Switch-over choices NONE to PUMP_TWO_BASE with explicit codes 0 to 3.
 */
namespace DorraBex.enums
{
    enum SwitchOver
    {
        NONE = 0, BY_START = 1, PUMP_ONE_BASE = 2, PUMP_TWO_BASE = 3
    }
}
