/*
 * Two enumerations: one names the operations run in the background, the other records what
 * triggered such an operation.
 */
namespace Quavoria.UP.Client.WPF.Models
{
    /// <summary>
    /// OperationUndefined comes first, so it is the default (zero) value of an unset field of this
    /// type.
    /// </summary>
    public enum BackgoundWorkerOperation
    {
        OperationUndefined,
        LoadIdNameTables,
        UpdateIdNameTables,
        CheckDbEditStatus,
        ClaimEdit,
        ReleaseClaim,
        RestoreDatabase,
        LoadData,
        Initialize,
        ChangeNotification,
        CheckDMLOperation,
        UpdateSelection,
        GetDistinctColumnValues,
        UpdateDataTable,
        InsertIntoDataTable,
        DeleteFromDataTable,
        UpdateDataView,
        InitialRequest,
        DownloadWav,
        DownloadArchive,
        LoadProtocolCrossReference,
        InitializeReports,
        SaveDataTableChanges,
        DownloadReportLogo,
        Serialize,
        LoadReport,
        TestDatabaseConnection,
        TestAllServiceConnections,
        TestSingleServiceConnection,
        UpdateDatabase,
        UploadLogo,
        Reload,
        LoadModels
    }

    /// <summary>
    /// OriginNotSpecified is the zero value and therefore the default when no origin is given.
    /// </summary>
    public enum BackgoundWorkerOperationOrigin
    {
        OriginNotSpecified,
        LineChange,
        AppClose,
        ReleaseClaim,
        InitialApiConnectionTest
    }
}
