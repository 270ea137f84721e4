/*
 * Checks the base models both in memory and against the shared application data file. Factory and
 * permission models are written through one file-backed serializer context and rebuilt by Create.
 * Web API requests are allowed or refused by user, line, AD group and command, and a thematic
 * model's query objects are checked before and after an XML round trip. Commands are gated by the
 * registered web API version, and smaller helpers for resources, archive cleanup, changed-row
 * conversion and line renaming are also covered. Several tests set process-wide values, the data
 * directory and the registered web API version, and leave them set for later tests in this
 * assembly.
 */
using Quavoria.Project;
using Quavoria.UP.Base.ApiVersion;
using Quavoria.UP.Base.Database;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.LangResources;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Base.Utility;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Xunit;

// ProjectDataPath, the file store and Versions are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavoria.UP.Base.Tests
{
    public class ModelTests
    {
        [Fact]
        public void FactoryAndPermissionModel_AreStoredToTheDataFileAndRestored()
        {
            // Each run gets its own directory under the temp path, so the data file starts without
            // objects left by an earlier run.
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "/";
            Directory.CreateDirectory(dir);
            ProjectDataPath.ApplicationDataDir = dir;
            // An empty root element gives Create an empty store to read, which is why the factory
            // comes back with only the default line.
            File.WriteAllText(ProjectDataPath.ApplicationDataFile, "<Root/>");
            // One File-type context serves every Create and Serialize call below, so the second
            // round of Create calls reads what the first round wrote.
            var sc = new ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType.File, "", "App", "Tester");

            FactoryModel fm = FactoryModel.Create(nameof(FactoryModel), sc);
            Assert.Equal(FactoryModel.DefaultLineName, fm.Lines.Single().Name);   // empty store: one default line
            fm.Lines[0].Name = "L1";
            fm.CustomerReportLogo = "logo.png";
            Assert.False(new FactoryModel().Serialize());                         // not built by Create: no write
            Assert.True(fm.Serialize());

            PermissionModel pm = PermissionModel.Create(nameof(PermissionModel), sc);
            // The first assignment of bob on L1 succeeds. A second one for the same user and line
            // is refused even with another group, and the restored model still shows Editors.
            Assert.True(pm.AddUser2PermissionGroup(new PermissionUser("bob"), PermissionGroup.Editors, "L1"));
            Assert.False(pm.AddUser2PermissionGroup(new PermissionUser("bob"), PermissionGroup.Viewers, "L1"));
            Assert.True(pm.Serialize(sc));
            // The store is written out here, after both models are serialized. The content checks
            // at the end read that file.
            PersistObjectXmlToFile.StoreToMedium();

            // A second Create with the same name and context rebuilds the factory from the stored
            // state, not from defaults.
            FactoryModel fm2 = FactoryModel.Create(nameof(FactoryModel), sc);
            Assert.Equal("logo.png", fm2.CustomerReportLogo);
            Assert.Equal("L1", fm2.Lines.Single().Name);
            // Asking for "l1" finds the line named "L1", so GetLine ignores case. The line's
            // result database carries the new line name.
            Assert.Equal("L1", fm2.GetLine("l1").ResultDb.LineName);
            PermissionModel pm2 = PermissionModel.Create(nameof(PermissionModel), sc);
            Assert.Equal(PermissionGroup.Editors, pm2.PermissionsXUsers.Single(i => i.User.Name == "bob").Group);
            Assert.Equal(3, pm2.PermissionDefaultGroups.Count);
            string file = File.ReadAllText(ProjectDataPath.ApplicationDataFile);
            Assert.Contains("logo.png", file);
            Assert.Contains("bob", file);
        }

        [Fact]
        public void VerifyWebApiRequest_AllowsAndRefusesByGroupLineAndCommand()
        {
            // Initialize is called before any user is added. No command rules are added by hand
            // here, so the outcomes below rest on what it sets up.
            var pm = new PermissionModel();
            pm.Initialize();
            // The user "*" in Viewers, given no line, is the entry that gives anna her rights
            // below, although she is never added by name.
            pm.AddUser2PermissionGroup(new PermissionUser("*"), PermissionGroup.Viewers);
            pm.AddUser2PermissionGroup(new PermissionUser("ed"), PermissionGroup.Editors, "L1");
            var adGroup = new PermissionADGroup("Quality");
            // The AD group is mapped to Editors without a line, so a caller naming Quality acts as
            // an editor on any line, as the L2 check shows.
            pm.MatchADGroup2PermissionGroup(PermissionGroup.Editors, adGroup);
            var none = new List<string>();

            // As a viewer, anna may select data and insert in PalAdmin, but is refused a database
            // backup.
            Assert.True(pm.VerifyWebApiRequest("L1", "RejectMessages", WebApiCommand.SelectData, "anna", none));
            Assert.False(pm.VerifyWebApiRequest("L1", "RejectMessages", WebApiCommand.BackupDatabase, "anna", none));
            Assert.True(pm.VerifyWebApiRequest("L1", "PalAdmin", WebApiCommand.InsertData, "anna", none));
            // editors on their line may write data, but not in PalAdmin
            Assert.True(pm.VerifyWebApiRequest("L1", "RejectMessages", WebApiCommand.InsertData, "ED", none));
            Assert.False(pm.VerifyWebApiRequest("L1", "PalAdmin", WebApiCommand.SelectData, "ed", none));
            // the line assignment of the user does not reach another line; the AD group does
            Assert.False(pm.VerifyWebApiRequest("L2", "RejectMessages", WebApiCommand.InsertData, "ed", none));
            // Naming the group Quality grants the insert on L2 that ed's own L1 entry could not.
            Assert.True(pm.VerifyWebApiRequest("L2", "RejectMessages", WebApiCommand.InsertData, "ed", new List<string> { "Quality" }));

            // The per-user model keeps only the entries that apply to anna. That is the "*" user,
            // with no AD group mapping because she passes no groups.
            PermissionModel forAnna = pm.GetPermissionModelByUser("anna", none);
            Assert.Equal("*", forAnna.PermissionsXUsers.Single().User.Name);
            Assert.Empty(forAnna.PermissionsXADGroups);
        }

        [Fact]
        public void VerifyWebApiRequest_ForAnUnlistedModelOnlyWildcardModelRulesDecide()
        {
            // No Initialize here, so the model holds exactly these two command rules, both for
            // Viewers.
            var pm = new PermissionModel();
            pm.PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(PermissionGroup.Viewers, "PalAdmin", WebApiCommand.SelectData, PermissionLevel.Deny));
            // The rule on model "*" with CommandUnknown is what allows the RejectMessages select
            // below. The PalAdmin deny names another model and plays no part.
            pm.PermissionsXApiCommands.Add(new PermissionGroupXApiCommand(PermissionGroup.Viewers, "*", WebApiCommand.CommandUnknown, PermissionLevel.Allow));

            Assert.True(pm.VerifyWebApiRequest("L1", "RejectMessages", WebApiCommand.SelectData, "anna", new List<string>()));
        }

        [Fact]
        public void ThematicModel_QueryObjectsCarryTheWherePartAndSurviveTheRequestXml()
        {
            // Building the statistics model for L1 already fills its query object list, including
            // an Instrument entry.
            var model = new SingleValueStatisticsModel(ThematicModelType.SingleValueStatistics, "Stat", new FMLine("L1"));
            QueryObject instrument = model.QueryObjectList.GetQueryObjectByKey(QueryObjectTarget.Instrument);
            Assert.IsType<IdNameTableQueryObject>(instrument);
            // The key joins MainKey and SubKey with a dot, as the restored object's ProtocolData
            // and FkInstrument show.
            Assert.Equal("ProtocolData.FkInstrument", instrument.QueryKey);
            Assert.Equal(SqlWhere.AndConcatenation, instrument.SqlWhereConstruction);
            Assert.Equal(QuavoriaDbType.ResultDb, instrument.QueryTarget);
            // IsValid reports problems as text, and the empty result means the fresh model passes.
            Assert.Equal("", model.IsValid());
            ((IdNameTableQueryObject)instrument).IdNameTable.AddToSelectedItems(new IdNameTableItem(4, "Mic1"));
            // Selecting the item with id 4 and name Mic1 puts that name into the filter
            // documentation while the where part is AND.
            Assert.Contains(WebPalFunctions.GetFilterDocRecords(model.QueryObjectList), r => r.ParamValue == "Mic1");

            // The where part is switched to Omit before serializing, so the round trip shows that
            // this setting survives.
            model.QueryObjectList.SetSqlWhereConstruction(QueryObjectTarget.Instrument, SqlWhere.Omit);
            string xml = "";
            // SerializeToXml fills the string passed by ref, and CreateFromXml picks the concrete
            // model type from it.
            model.SerializeToXml(ref xml);
            ThematicModel restored = ThematicModel.CreateFromXml(xml);
            Assert.IsType<SingleValueStatisticsModel>(restored);
            Assert.Equal(WebApiCommand.SelectData, restored.SelectedCommand);
            QueryObject qo = restored.QueryObjectList.GetQueryObjectByKey(QueryObjectTarget.Instrument);
            Assert.Equal(("ProtocolData", "FkInstrument", SqlWhere.Omit), (qo.MainKey, qo.SubKey, qo.SqlWhereConstruction));
            // The selected name comes back as FilterValue even though the where part is now Omit.
            Assert.Equal("Mic1", qo.FilterValue);
            // the filter documentation leaves out what the where part omits
            Assert.DoesNotContain(WebPalFunctions.GetFilterDocRecords(restored.QueryObjectList), r => r.ParamValue == "Mic1");
        }

        [Fact]
        public void Features_GateCommandsByTheConnectedWebApiVersion()
        {
            // Before any web API version is registered, the thematic model is unavailable while
            // the generic ParseSerialNumber feature is available.
            Assert.False(Features.AvailableForCurrentWebApi(ThematicModelType.RejectMessages));   // no version known yet
            Assert.True(Features.AvailableForCurrentWebApi(GenericFeature.ParseSerialNumber));

            // With 2.2 registered, RejectMessages and LinesActivity pass, while CurrentRejects and
            // ParseSerialNumber are refused.
            Versions.AddWebServiceVersion(WebServiceType.WebApi, new Version(2, 2));
            Assert.True(Features.AvailableForCurrentWebApi(ThematicModelType.RejectMessages, WebApiCommand.SelectData));
            Assert.True(Features.AvailableForCurrentWebApi(ThematicModelType.LinesActivity, WebApiCommand.SelectData));
            Assert.False(Features.AvailableForCurrentWebApi(ThematicModelType.CurrentRejects, WebApiCommand.SelectData));
            Assert.False(Features.AvailableForCurrentWebApi(GenericFeature.ParseSerialNumber));
            Assert.Null(Features.GetVersionByFeature(GenericFeature.Test));

            // Registering Versions.This for the same service type replaces 2.2, after which
            // CurrentRejects is allowed. The value stays set for the rest of the process.
            Versions.AddWebServiceVersion(WebServiceType.WebApi, Versions.This);
            Assert.True(Features.AvailableForCurrentWebApi(ThematicModelType.CurrentRejects, WebApiCommand.SelectData));
        }

        [Fact]
        public void LocalizedStrings_AreFoundInTheEmbeddedResources()
        {
            Assert.Equal("OK", LangResource.ResultOK);
            // Enum texts are looked up by a key of the form Enum_TypeName.Member, and the expected
            // texts are the English ones.
            Assert.Equal("First test run", Util.GetLocalizedString("Enum_TestRepetition.FirstTest"));
            // An unknown key gives null, not the key itself and not an exception.
            Assert.Null(Util.GetLocalizedString("No_Such_Key"));
        }

        [Fact]
        public void DeleteFilesOnServer_KeepsTheDatabaseInUseAndTheNewestArchives()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Two database files and two archives of the same line and database, with dates
            // 2024-01-01, 2024-01-15 and 2024-02-01.
            foreach (string name in new[] { "L1_ParamDb_2024-02-01_08-00-00.mdf", "L1_ParamDb_2024-01-01_08-00-00.mdf",
                "L1_ParamDb_2024-01-01_08-00-00.7z", "L1_ParamDb_2024-01-15_08-00-00.7z" })
                File.WriteAllText(Path.Combine(dir, name), "");

            // The first argument names the database in use, without extension, and 1 is the number
            // of archives to keep. The older .mdf and the 2024-01-01 archive go, while the .mdf in
            // use and the 2024-01-15 archive stay.
            Util.DeleteFilesOnServer(Path.Combine(dir, "L1_ParamDb_2024-02-01_08-00-00"), 1);

            // Ordinal sorting makes the comparison independent of the order in which GetFiles
            // returns names.
            Assert.Equal(new[] { "L1_ParamDb_2024-01-15_08-00-00.7z", "L1_ParamDb_2024-02-01_08-00-00.mdf" },
                Directory.GetFiles(dir).Select(Path.GetFileName).OrderBy(i => i, StringComparer.Ordinal));
        }

        [Fact]
        public void ConvertChangedRows_InsertsWithoutTheIdentityColumnAndUpdatesByTheStoredKey()
        {
            var table = new DataTable("T");
            foreach (var (name, identity, unique) in new[] { ("T-Id", true, false), ("T-Code", false, true), ("T-Name", false, false) })
            {
                DataColumn col = table.Columns.Add(name, identity ? typeof(int) : typeof(string));
                // ConvertChangedRows reads these extended properties. The identity column is left
                // out of inserts, and the unique-index column identifies the rows to update.
                col.ExtendedProperties.Add("IsIdentity", identity);
                col.ExtendedProperties.Add("IsUniqueIndexColumn", unique);
            }
            table.Rows.Add(1, "A", "first");
            // AcceptChanges makes row 1 the unchanged baseline. Editing T-Code then marks it for
            // update, and the row added afterwards becomes an insert.
            table.AcceptChanges();
            table.Rows[0]["T-Code"] = "B";
            table.Rows.Add(2, "C", "second");

            List<DatabaseRowDML> rows = table.ConvertChangedRows();

            // The update finds its row by the stored original value A, not by the new value B.
            Assert.Equal(new object[] { "A" }, rows.Single(i => i.CommandType == SqlCommandType.Update).IdValues);
            DatabaseRowDML insert = rows.Single(i => i.CommandType == SqlCommandType.Insert);
            // T-Id, the identity column, is dropped, and the remaining columns lose their "T-"
            // prefix, leaving Code and Name with C and second.
            Assert.Equal(new[] { "Code", "Name" }, insert.ColumnNames);
            Assert.Equal(new object[] { "C", "second" }, insert.Values);
        }

        [Fact]
        public void BooleanQueryObject_SelectedValueOfANoFilterIsFalse()
        {
            // With IsFalse set, GetSelectedValue gives a boxed false, which is why the expected
            // value is the object false.
            Assert.Equal(false, new BooleanQueryObject { IsFalse = true }.GetSelectedValue());
        }

        [Fact]
        public void LineRename_ReplacesTheNameInAPathEndingWithABackslash()
        {
            // With ReplaceLineNameInProperties set, renaming the line rewrites its name inside the
            // line's paths.
            var line = new FMLine("A") { ReplaceLineNameInProperties = true };
            line.Sound.WavPath = @"D:\Sound\A\";
            line.Name = "B";
            // The segment A between backslashes becomes B, and the trailing backslash stays.
            Assert.Equal(@"D:\Sound\B\", line.Sound.WavPath);
        }

        [Fact]
        public void SingleValueModels_KeepTheConnectionStringTheyAreBuiltWith()
        {
            var line = new FMLine("L1");
            // Both single-value models put the connection string from their constructor onto their
            // query object list.
            Assert.Equal("Server=x", new AllSingleValuesModel("S", line, "Server=x").QueryObjectList.ResultDbConnectionString);
            Assert.Equal("Server=x", new SingleValuesOfSerialModel("S", line, "Server=x").QueryObjectList.ResultDbConnectionString);
        }
    }
}
