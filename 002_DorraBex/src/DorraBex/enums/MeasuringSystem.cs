/*
 * Three measuring system choices with explicit codes 0, 1 and 2.
 */
namespace DorraBex.enums
{
    enum MeasuringSystem
    {
        FOUR_TWENTY_MA = 0, FLOAT = 1, PRESSURE = 2
    }
}
