/*
 * Connection kinds, implicitly numbered NOT_CONNECTED 0, MOBILE 1, WIFI 2.
 */
namespace DorraBex.enums
{
    enum ConnectionState {
        NOT_CONNECTED,
        MOBILE,
        WIFI
    }
}
