/*
 * Tests for ObjectSerializer against a file store and an in-memory service store, and for the
 * DataSet JSON converter. The static constructor hooks UiMessage once, so every alarm text raised
 * during any test lands in Alarms; tests that check alarms clear the list first. The file test
 * points ProjectDataPath at a fresh temporary folder and calls PersistData.StoreToMedium to write
 * what Serialize has put in the data document. The service tests give the context a MemoryStore
 * and read its dictionary directly to see the stored text.
 */
using Quavoria.Project;
using Quavoria.Project.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json.Serialization;
using System.Xml.Linq;
using Xunit;

// UiMessage, ApplicationCallback, ProjectDataPath and the file store are process-wide.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Quavoria.Project.Tests
{
    /// <summary>
    /// A small serializable object; the tests expect InstanceName to come back as the name passed
    /// to Deserialize, even when nothing is stored under it.
    /// </summary>
    public class Settings : ISerializableObject
    {
        public string InstanceName { get; set; }
        public int Zoom { get; set; }
        public UiMessage.eType Level { get; set; }
    }

    public class SerializerTests
    {
        /// <summary>
        /// The alarms reported through UiMessage while a test runs.
        /// </summary>
        static readonly List<string> Alarms = new List<string>();

        static SerializerTests()
        {
            // Only Alarm messages are kept; warnings and other types pass through unrecorded.
            UiMessage.AttachMessageMonitorEnum((text, detail, type) => { if (type == UiMessage.eType.Alarm) Alarms.Add(text); });
        }

        /// <summary>
        /// The medium a Service or Database context writes to, keyed as the real stores key it.
        /// </summary>
        class MemoryStore : IPersistObjectXml
        {
            /// <summary>
            /// Keys are application/user/storageClass/instance; the service tests expect the
            /// storage class part to be the short type name, e.g. "App/Ann/Settings/Main".
            /// </summary>
            public Dictionary<string, string> Docs = new Dictionary<string, string>();
            public string InstanceName { get; set; }
            public string ConnectionString => "";
            public bool Store(string application, string user, string storageClass, string instance, string xdoc) { Docs[$"{application}/{user}/{storageClass}/{instance}"] = xdoc; return true; }
            /// <summary>
            /// A missing key makes Load return false with xdoc left null by TryGetValue.
            /// </summary>
            public bool Load(string application, string user, string storageClass, string instance, ref string xdoc) => Docs.TryGetValue($"{application}/{user}/{storageClass}/{instance}", out xdoc);
        }

        [Fact]
        public void FileStore_StoresLoadsAndWritesTheDataFile()
        {
            // The file store keeps one document per process, so all its cases run here in order.
            Alarms.Clear();
            // A new temporary folder per run keeps ApplicationData.xml from earlier runs out of
            // the test.
            string dir = Directory.CreateTempSubdirectory().FullName;
            ProjectDataPath.ApplicationDataDir = dir;
            var sc = new ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType.File, "", "App", "Ann");

            // A data file that can't be read is reported and kept.
            File.WriteAllText(Path.Combine(dir, "ApplicationData.xml"), "<Root>");
            Assert.Equal(0, ObjectSerializer<Settings>.Deserialize("Main", sc).Zoom);
            Assert.Contains(Alarms, a => a.Contains("Can not read"));
            // While the unreadable file is held, Serialize refuses and returns false.
            Assert.False(ObjectSerializer<Settings>.Serialize(new Settings { InstanceName = "Main" }, sc));
            PersistData.StoreToMedium(sc);
            // StoreToMedium leaves the unreadable file untouched rather than overwriting it.
            Assert.Equal("<Root>", File.ReadAllText(Path.Combine(dir, "ApplicationData.xml")));
            File.Delete(Path.Combine(dir, "ApplicationData.xml"));

            // A missing data file is reported and the program starts with defaults.
            var so = ObjectSerializer<Settings>.Deserialize("Main", sc);
            Assert.Contains(Alarms, a => a.Contains("not found"));
            Assert.Equal(("Main", 0), (so.InstanceName, so.Zoom));

            (so.Zoom, so.Level) = (3, UiMessage.eType.Warning);
            Assert.True(ObjectSerializer<Settings>.Serialize(so, sc));
            PersistData.StoreToMedium(sc);
            // Exactly one Instance element must exist after one object was stored.
            var instance = XDocument.Load(Path.Combine(dir, "ApplicationData.xml")).Descendants("Instance").Single();
            // Walking up from Instance and dropping the document's root element gives the Name
            // chain application, user, full type name, instance.
            Assert.Equal(new[] { "App", "Ann", typeof(Settings).FullName, "Main" }, instance.AncestorsAndSelf().Reverse().Skip(1).Select(e => e.Attribute("Name").Value));
            Assert.Equal("3", instance.Element("Settings").Element("Zoom").Value);

            // The read goes back through the document just written, so Level must survive as well
            // as Zoom.
            var back = ObjectSerializer<Settings>.Deserialize("Main", sc);
            Assert.Equal((3, UiMessage.eType.Warning), (back.Zoom, back.Level));

            // An unknown key gives a default object under the asked name.
            var other = ObjectSerializer<Settings>.Deserialize("Other", sc);
            // A name with nothing stored still yields an object whose InstanceName is that name.
            Assert.Equal(("Other", 0), (other.InstanceName, other.Zoom));
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Xml format stores the object inside a CDATA section; Json stores camel-cased property
        /// names with the enum written as its name.
        /// </summary>
        [Theory]
        [InlineData(eSerializationFormat.Xml, "<![CDATA[<Settings>")]
        [InlineData(eSerializationFormat.Json, "{\"instanceName\":\"Main\",\"zoom\":3,\"level\":\"Warning\"}")]
        public void ServiceStore_StoresAndLoadsInTheContextsFormat(eSerializationFormat format, string stored)
        {
            var store = new MemoryStore();
            var sc = new ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType.Service, "", "App", "Ann", store, format, false);

            Assert.True(ObjectSerializer<Settings>.Serialize(new Settings { InstanceName = "Main", Zoom = 3, Level = UiMessage.eType.Warning }, sc));
            Assert.StartsWith(stored, store.Docs["App/Ann/Settings/Main"]);

            var back = ObjectSerializer<Settings>.Deserialize("Main", sc);
            Assert.Equal(("Main", 3, UiMessage.eType.Warning), (back.InstanceName, back.Zoom, back.Level));
        }

        [Fact]
        public void Deserialize_ReportsABrokenObjectAndGivesTheDefault()
        {
            Alarms.Clear();
            var store = new MemoryStore();
            // XML text given to a Json context cannot be parsed.
            store.Docs["App/Ann/Settings/Main"] = "<Settings>";
            var sc = new ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType.Service, "", "App", "Ann", store, eSerializationFormat.Json, false);

            var back = ObjectSerializer<Settings>.Deserialize("Main", sc);

            Assert.Equal(("Main", 0), (back.InstanceName, back.Zoom));
            // The alarm must name the method and the instance that failed.
            Assert.Contains(Alarms, a => a.StartsWith("ObjectSerializer.Deserialize failed") && a.Contains("InstanceName: Main"));
        }

        [Fact]
        public void Deserialize_ReportsABrokenXmlObjectAndGivesTheDefaultUnderTheAskedName()
        {
            Alarms.Clear();
            var store = new MemoryStore();
            // The Zoom element inside the CDATA is never closed, so the inner XML is malformed.
            store.Docs["App/Ann/Settings/Main"] = "<![CDATA[<Settings><Zoom>3</Settings>]]>";
            var sc = new ObjectSerializerContext(ConnectionStoreGeneral.eConnectionType.Service, "", "App", "Ann", store, eSerializationFormat.Xml, false);

            var back = ObjectSerializer<Settings>.Deserialize("Main", sc);

            Assert.Equal("Main", back.InstanceName);
            Assert.Contains(Alarms, a => a.StartsWith("ObjectSerializer.Deserialize failed") && a.Contains("InstanceName: Main"));
        }

        public class Result
        {
            /// <summary>
            /// DataSet needs this converter; the test checks names, column types, MaxLength and
            /// DBNull survive.
            /// </summary>
            [JsonConverter(typeof(DataSetJsonConverter))]
            public DataSet Data { get; set; }
        }

        [Fact]
        public void JsonSerializer_RoundTripsTypedTablesWithDBNull()
        {
            var t = new DataTable("Rejects");
            t.Columns.Add("Bench", typeof(string)).MaxLength = 20;
            t.Columns.Add("Count", typeof(int));
            t.Columns.Add("Rate", typeof(double));
            t.Columns.Add("At", typeof(DateTime));
            t.Rows.Add("B1", 4, 0.25, new DateTime(2024, 5, 1, 8, 30, 0));
            // DBNull in string, double and DateTime columns checks nulls of several types; Count
            // stays a plain int.
            t.Rows.Add(DBNull.Value, 7, DBNull.Value, DBNull.Value);
            var ds = new DataSet("Result");
            ds.Tables.Add(t);

            var back = JsonObjectSerializer.DeSerialize<Result>(JsonObjectSerializer.Serialize(new Result { Data = ds })).Data;

            Assert.Equal("Result", back.DataSetName);
            var bt = back.Tables["Rejects"];
            Assert.Equal(new[] { typeof(string), typeof(int), typeof(double), typeof(DateTime) }, bt.Columns.Cast<DataColumn>().Select(c => c.DataType));
            Assert.Equal(20, bt.Columns["Bench"].MaxLength);
            // ItemArray comparison checks values and their types, so a DateTime read back as text
            // would fail.
            Assert.Equal(t.Rows[0].ItemArray, bt.Rows[0].ItemArray);
            Assert.Equal(t.Rows[1].ItemArray, bt.Rows[1].ItemArray);

            var options = new System.Text.Json.JsonSerializerOptions();
            // Serializing the same value twice with one options instance must give identical text.
            Assert.Equal(JsonObjectSerializer.Serialize(t.TableName, options), JsonObjectSerializer.Serialize(t.TableName, options));
        }
    }
}
