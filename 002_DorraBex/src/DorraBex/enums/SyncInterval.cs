namespace DorraBex.enums
{
    enum SyncInterval
    {
        /// <summary>
        /// NEVER is -1, so the zero default is ON_EVERY_START, not NEVER.
        /// </summary>
        NEVER = -1, // means we never sync
        ON_EVERY_START = 0, // sync on every app start
        DAILY = 1, // means we sync once a day
        WEEKLY = 7,
        MONTHLY = 30
    }
}
