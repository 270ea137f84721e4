/*
 * Response status codes grouped by range: 0 and 1 form the Ok region, 10 means canceled, and
 * warnings start at 1000. Warnings use one hundred per topic: permission model, factory model,
 * values, file and persistence data. Unknown (0) is the default.
 */
namespace Quavoria.UP.Base.WebApi
{
    public enum ResponseStatus
    {
        #region Ok
        Unknown = 0,

        Success = 1,
        #endregion
        #region Canceled
        RequestCanceled = 10,
        #endregion
        #region Warning

        PermissionModel_Unavailable = 1000,
        PermissionModel_NotFound = 1001,
        PermissionModel_Denied = 1002,

        FactoryModel_Unavailable = 1100,
        UserSpecificFactoryModel_NoLines = 1101,

        Values_NoData = 1200,

        File_NotFound = 1300,
        File_PermissionDenied = 1301,
        File_WrongFileFormat = 1302,
        File_InvalidFileSignature = 1303,

        NoPersistanceData = 1400,
        User_NoPersistanceData = 1401
        #endregion
    }
}
