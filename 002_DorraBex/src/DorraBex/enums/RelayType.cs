/*
 * Relay types with explicit codes: NO is 0 and NC is 1.
 */
namespace DorraBex.enums
{
    enum RelayType
    {
        NO = 0, NC = 1
    }
}
