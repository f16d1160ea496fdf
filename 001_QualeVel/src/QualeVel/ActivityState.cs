/*
 * Named lifecycle states with fixed integer values, from NEW through RECONFIGURATION.
 */
namespace QualeVel
{
    public enum ActivityState
    {
        NEW = 0,
        CREATED = 1,
        RUNNING = 2,
        PAUSED = 3,
        FINISHED = 4,
        RECONFIGURATION = 5
    }
}
