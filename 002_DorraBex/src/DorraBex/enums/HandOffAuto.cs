/*
 * Values HAND, OFF, AUTO and UNKNOWN, implicitly numbered 0 through 3.
 */
namespace DorraBex.enums
{
    enum HandOffAuto
    {
        HAND,
        OFF,
        AUTO,
        UNKNOWN
    }
}
