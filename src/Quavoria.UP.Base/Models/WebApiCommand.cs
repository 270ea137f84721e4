/*
 * Commands that IThematicModel.SelectedCommand holds, each with a fixed integer. Values are
 * grouped with gaps: 0 to 10, 20 to 27 and 30 to 32. The numbers 11 to 19 and 28 to 29 name no
 * member, and CommandUnknown (0) is the default.
 */
namespace Quavoria.UP.Base.Models
{
    public enum WebApiCommand
    {
        CommandUnknown = 0,
        LoadIdNameTables = 1,
        TestWebApiConnectivity = 2,
        TestDatabaseConnectivity = 3,
        CheckDbEditStatus4User = 4,
        CheckDbEditStatus4All = 5,
        CheckDbLoginStatus = 6,        
        ReleaseClaim = 7,
        UpdateSelection = 8,
        SelectData = 9,
        CurrentRejectsAggregates = 10,
        RestoreDatabase = 20,
        BackupDatabase = 21,
        ClaimEdit = 22,
        InsertData = 23,
        UpdateData = 24,
        DeleteData = 25,
        CheckDmlOperation = 26,
        ChangeNotification = 27,
        DownloadArchive = 30,
        DownloadWav = 31,
        UpdateDatabase = 32
    }
}
