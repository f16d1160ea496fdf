/*
 * Command bar actions; Save is 0 and the rest count up implicitly to 10.
 */
namespace DorraBex.enums
{
    enum CommandBarAction
    {
        Save = 0,
        Share,
        Delete,
        Edit,
        Refresh,
        Upload,
        DownloadDataSets,
        Pause,
        Resume,
        Disconnect,
        OpenPdfExternally
    }
}
