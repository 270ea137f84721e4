/*
 * Extends IDbCommands with persistence work: logo download by key and upload from bytes, the
 * permission model, and an insert script built from XML, the only member taking no IDbManager.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using System.Data;

namespace Quavoria.UP.Base.Interfaces
{
    public interface IPersistenceDbCommands : IDbCommands
    {
        #region Public Methods
        public DataTable DownloadCustomerReportLogo(IDbManager dbManager, string key);
        public PermissionModel GetPermissionModel(IDbManager dbManager);
        public string WriteInsertFactoryModelScript(string path, string xml);
        public DbInfo UploadCustomerLogo(IDbManager dbManager, byte[] img, string fileName);
        #endregion
    }
}
