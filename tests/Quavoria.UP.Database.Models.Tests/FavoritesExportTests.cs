/*
 * Writes a list of favourite thematic models to a JSON file through FileSerializationService and
 * reads it back as List<ThematicModel>. Each read-back model is run against a RecordingDbManager
 * and its SQL and parameters compared with those of the original, so a lost selection shows up as
 * a changed query. A second test edits the written JSON and expects reading to throw, both for an
 * embedded type it names by $type and for content that is not a list.
 */
using Newtonsoft.Json;
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Base.Models;
using Quavoria.UP.Client.WPF.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace Quavoria.UP.Database.Models.Tests
{
    /// <summary>
    /// Favourites written and read back as the client's export and import do.
    /// </summary>
    public class FavoritesExportTests
    {
        private readonly FileSerializationService service = new FileSerializationService(new FileStreamService(), new JsonObjectSerializer());
        /// <summary>
        /// A GUID name gives each test instance its own file; xUnit makes a new instance for every
        /// test.
        /// </summary>
        private readonly string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");

        /// <summary>
        /// Runs the model's command on a fresh recording manager and returns the queries it issued,
        /// in order.
        /// </summary>
        private static async Task<List<RecordingDbManager.Call>> Queries(ThematicModel model)
        {
            var db = new RecordingDbManager();
            await model.ExecuteCommand(db);
            return db.Calls;
        }

        [Fact]
        public async Task ExportedFavorites_ReadBackWithTheirSelectionsAndQueries()
        {
            var line = new FMLine { Name = "Pressline7" };
            var topN = new TopNRejectsModel("Top", line) { ReturnType = WebApiReturnType.DataTable, TopNCount = 7 };
            var time = (DateTimeQueryObject)topN.QueryObjectList.GetQueryObjectByKey(QueryObjectTarget.Time);
            // The time and bench filters are activated and filled so the exported model has
            // selections that must survive the round trip.
            time.IsActive = true;
            time.Until = new DateTime(2025, 2, 11, 6, 0, 0);
            var bench = (IdNameTableQueryObject)topN.QueryObjectList.GetQueryObjectByKey(QueryObjectTarget.TestBench);
            bench.IsActive = true;
            bench.IdNameTable.AddToSelectedItems(new IdNameTableItem(12, "PR-A"));
            bench.IdNameTable.AddToSelectedItems(new IdNameTableItem(15, "PR-B"));
            var current = new CurrentRejectsModel("Current", line);
            current.Lines.Add(new KeyValueObject("Pressline7", "Server=a"));
            current.Lines.Add(new KeyValueObject("Pressline8", "Server=b"));
            var exported = new List<ThematicModel> { topN, current, new TestResultCountModel("Count", line) };

            service.Write(exported, file);
            var imported = (List<ThematicModel>)service.Read(typeof(List<ThematicModel>), file);
            // Deleted right after reading, before any assertion can fail and leave it behind.
            File.Delete(file);

            Assert.Equal(exported.Select(m => m.GetType()), imported.Select(m => m.GetType()));
            for (int i = 0; i < exported.Count; i++)
            {
                var before = await Queries(exported[i]);
                var after = await Queries(imported[i]);
                // Without this, two empty call lists would compare equal and prove nothing.
                Assert.NotEmpty(after);
                Assert.Equal(before.Select(c => c.Sql), after.Select(c => c.Sql));
                Assert.Equal(before.Select(c => c.Parameters), after.Select(c => c.Parameters));
            }
            // The bench selection of ids 12 and 15 shows up as an In list in the first query of
            // the imported TopN model.
            Assert.Contains("[MainData].[TestBench] In (12,15)", (await Queries(imported[0]))[0].Sql);
            Assert.Equal(new[] { "Pressline7", "Pressline8" }, ((CurrentRejectsModel)imported[1]).Lines.Select(l => l.Key));
        }

        [Fact]
        public void Import_RefusesForeignTypesAndFilesOfOtherContent()
        {
            service.Write(new List<ThematicModel> { new CurrentRejectsModel("Current", new FMLine { Name = "L1" }) }, file);
            string text = File.ReadAllText(file);
            // The written list's single model has no lines, so its JSON holds "Lines":[]; that
            // text is swapped for an entry whose value names StringBuilder by $type.
            File.WriteAllText(file, text.Replace("\"Lines\":[]", "\"Lines\":[{\"Key\":\"L1\",\"ObjectValue\":{\"$type\":\"System.Text.StringBuilder, System.Private.CoreLib\"}}]"));
            // Confirms the replacement matched, so the expected exception comes from the injected
            // type and not from an unchanged file.
            Assert.Contains("StringBuilder", File.ReadAllText(file));
            Assert.Throws<JsonSerializationException>(() => service.Read(typeof(List<ThematicModel>), file));

            File.WriteAllText(file, "{\"Name\":\"not a favourites export\"}");
            // A single object stands where a list is expected; ThrowsAny accepts any JsonException
            // subtype.
            Assert.ThrowsAny<JsonException>(() => service.Read(typeof(List<ThematicModel>), file));
            File.Delete(file);
        }
    }
}
