/*
 * Tests how MsSqlDbManager handles connection strings, how it behaves when no server is reachable,
 * how it queues parameters and which command set it picks per database type. It also tests the
 * success rule of MsSqlDbCommands.BackupDatabase.
 */
using Quavoria.UP.Base.Database.Models;
using Quavoria.UP.Database.Models;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Quavoria.UP.Database.Models.Tests
{
    public class MsSqlDbManagerTests
    {
        [Fact]
        public void ConnectionStringKeys_AreTranslatedReadAndReplaced()
        {
            var manager = new MsSqlDbManager();
            // Server, Database and User must be readable under the names Data Source, Initial
            // Catalog and User ID, and the unknown Other key must not remain in ConnectionString.
            manager.SetConnectionString("Server=srv1;Database=results;User=qa;Password=pw;Other=x");

            Assert.Equal("srv1", manager.GetKeyFromConnectionString("Data Source"));
            Assert.Equal("results", manager.GetKeyFromConnectionString("Initial Catalog"));
            Assert.Equal("qa", manager.GetKeyFromConnectionString("User ID"));
            Assert.DoesNotContain("Other", manager.ConnectionString);

            manager.ReplaceKeyFromConnectionString("Initial Catalog", "params");
            Assert.Equal("params", manager.GetKeyFromConnectionString("Initial Catalog"));
            // A key missing from the string reads as an empty string, not null.
            Assert.Equal("", manager.GetKeyFromConnectionString("NoSuchKey"));
        }

        [Fact]
        public void TestDatabaseConnection_ReportsFailureWhenNoServerAnswers()
        {
            // Binding to port 0 and stopping at once yields a port with nothing listening, and
            // Connect Timeout=1 keeps the failed attempt short.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var manager = new MsSqlDbManager("Data Source=tcp:127.0.0.1," + port + ";Initial Catalog=x;Connect Timeout=1;Integrated Security=false;User ID=u;Password=p");

            var login = manager.TestDatabaseConnection(1);

            Assert.False(login.Success);
            Assert.False(string.IsNullOrEmpty(login.ErrorMessage));
        }

        [Fact]
        public void BackupDatabase_SucceedsUnlessTheCommandFails()
        {
            // A BACKUP statement affects no rows; only an exception makes it fail.
            Assert.True(new MsSqlDbCommands().BackupDatabase(new RecordingDbManager(), "results", @"D:\Backup", new System.DateTime(2026, 12, 1)));

            // A real manager pointed at an unreachable port makes the command throw inside
            // BackupDatabase, so the result must be false.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var manager = new MsSqlDbManager("Data Source=tcp:127.0.0.1," + port + ";Initial Catalog=x;Connect Timeout=1;Integrated Security=false;User ID=u;Password=p");

            Assert.False(new MsSqlDbCommands().BackupDatabase(manager, "results", @"D:\Backup", new System.DateTime(2026, 12, 1)));
        }

        [Fact]
        public void AddParameterWithValue_ALaterValueReplacesTheOneNotYetSent()
        {
            var manager = new MsSqlDbManager();

            manager.AddParameterWithValue("@serial", "A1");
            manager.AddParameterWithValue("@serial", "B2");

            // Both calls use the same name before any query runs, so a single parameter remains
            // and it carries the later value.
            Assert.Equal("B2", Assert.Single(manager.SqlParameters).Value);
        }

        [Fact]
        public void SetDbCommandsInstance_PicksTheCommandSetOfTheDatabase()
        {
            var manager = new MsSqlDbManager();

            manager.SetDbCommandsInstance(QuavoriaDbType.ResultDb);
            Assert.IsType<MsSqlResultDbCommands>(manager.DbCommands);
            manager.SetDbCommandsInstance(QuavoriaDbType.ParamDb);
            Assert.IsType<MsSqlParamDbCommands>(manager.DbCommands);
            manager.SetDbCommandsInstance(QuavoriaDbType.PersistenceDb);
            Assert.IsType<MsSqlPersistenceDbCommands>(manager.DbCommands);
            manager.SetDbCommandsInstance(QuavoriaDbType.Unspecified);
            // IsType demands the exact type, so Unspecified must give the base MsSqlDbCommands
            // rather than one of the specialised sets.
            Assert.IsType<MsSqlDbCommands>(manager.DbCommands);
        }
    }
}
