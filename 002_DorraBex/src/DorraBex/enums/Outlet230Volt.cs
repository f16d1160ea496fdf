/*
 * Uses of the 230 volt outlet, explicitly coded 0 (UNUSED) to 3.
 */
namespace DorraBex.enums
{
    enum Outlet230Volt
    {
        UNUSED = 0, ALARM = 1, COMPRESSOR = 2, POWER_OUTLET = 3 
    }
}
