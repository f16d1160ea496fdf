/*
 * Four float type values whose codes 0 to 3 match their names.
 */
namespace DorraBex.enums
{
    enum FloatType
    {
        NONE = 0,
        ONE = 1,
        TWO = 2,
        THREE = 3
    }
}
