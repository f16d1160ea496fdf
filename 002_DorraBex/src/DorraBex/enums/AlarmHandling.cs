/*
 * Two alarm handling modes, BLINKING as 0 and CONTINUOUS as 1.
 */
namespace DorraBex.enums
{
    enum AlarmHandling {
        BLINKING     = 0,
        CONTINUOUS   = 1
    }
} // EoN DorraBex.enums
