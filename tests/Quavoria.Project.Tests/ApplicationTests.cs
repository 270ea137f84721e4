/*
 * Tests of Quavoria.Project's static application services. They check how ProjectDataPath builds
 * settings file paths from ApplicationDataDir, with null falling back to the working directory,
 * and how CreateSerializerContext reads the persistence type from Application.xml. They also cover
 * ApplicationSeaBase's string parameters, ApplicationCallback's lists keyed by reason strings, and
 * UiMessage's delivery to two kinds of queue container. ApplicationDataDir is static and shared by
 * all tests, so each test that reads these paths sets it first.
 */
using Quavoria.Project;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Quavoria.Project.Tests
{
    public class ApplicationTests
    {
        [Fact]
        public void ProjectDataPath_LeadsTheSettingsToTheirFiles()
        {
            ProjectDataPath.ApplicationDataDir = @"C:\data";
            Assert.Equal(@"C:\data\ApplicationData.xml", ProjectDataPath.ApplicationDataFile);
            ProjectDataPath.ApplicationDataDir = null;
            Assert.StartsWith(Directory.GetCurrentDirectory(), ProjectDataPath.ApplicationProjectFile);

            // The program reads its persistence settings from Application.xml in the data folder.
            string dir = Directory.CreateTempSubdirectory().FullName;
            ProjectDataPath.ApplicationDataDir = dir;
            Assert.Equal(Path.Combine(dir, "Application.xml"), ProjectDataPath.ApplicationProjectFile);
            // Writes only a PersistanceConnectionType of File, which is what the context at 738
            // reports as its persistence type.
            File.WriteAllText(ProjectDataPath.ApplicationProjectFile,
                "<ProjectSettings><Generic><session key=\"PersistanceConnectionType\" value=\"File\"/></Generic></ProjectSettings>");

            // Besides building TheAppObjectSerializer.Context, this sets the project and user of
            // TheBaseApplicationSea, as 739 asserts.
            TheAppObjectSerializer.CreateSerializerContext("App", "Ann");

            var sc = TheAppObjectSerializer.Context;
            Assert.Equal((ConnectionStoreGeneral.eConnectionType.File, "App", "Ann"), (sc.PersistanceType, sc.Application, sc.User));
            Assert.Equal(("App", "Ann"), (ApplicationSeaBase.TheBaseApplicationSea.Project, ApplicationSeaBase.TheBaseApplicationSea.User));
            // ApplicationDataDir still names the deleted folder, which is why 746 sets it again
            // before reading a path.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ProjectDataPath_WithoutADirectory_LeadsToTheWorkingDirectorysFiles()
        {
            ProjectDataPath.ApplicationDataDir = null;

            Assert.Equal(Path.Combine(Directory.GetCurrentDirectory(), "ApplicationData.xml"), ProjectDataPath.ApplicationDataFile);
        }

        [Fact]
        public void ApplicationSea_KeepsStringParameters()
        {
            var sea = new ApplicationSeaBase();

            Assert.Equal("first", sea.LocalStringParam("Line", "first"));
            // The first default given for a key is the one kept: asking again with "second" still
            // returns "first".
            Assert.Equal("first", sea.LocalStringParam("Line", "second"));
            sea.SetLocalStringParam("Line", "L2");
            sea.SetLocalStringParam("Bench", "B1");
            Assert.Equal(("L2", "B1"), (sea.LocalStringParam("Line", "x"), sea.LocalStringParam("Bench", "x")));
        }

        [Fact]
        public void ApplicationCallback_CallsBackUnderItsReasonUntilRemoved()
        {
            var got = new List<object>();
            // The enum's ToString gives the key "LanguageChanged", so this list and the plain
            // string at 770 are the same.
            ApplicationCallback.AddToCb(SystemMessage.LanguageChanged.ToString(), got.Add);
            ApplicationCallback.AddToCb("DataTableLoaded", got.Add);

            ApplicationCallback.CallDelegates("LanguageChanged", "de");
            // A reason with no registered list is called without error and reaches no one.
            ApplicationCallback.CallDelegates("Unknown", "x");
            // Callers remove with a new delegate of the same method.
            ApplicationCallback.RemoveFromCbList("LanguageChanged", new ApplicationCallbackDelegate(got.Add));
            // Drops the whole list for this reason, so 776 adds nothing; with 773 removing the
            // only LanguageChanged delegate, 775 adds nothing either, leaving only "de".
            ApplicationCallback.RemoveCbList("DataTableLoaded");
            ApplicationCallback.CallDelegates("LanguageChanged", "en");
            ApplicationCallback.CallDelegates("DataTableLoaded", "t");

            Assert.Equal(new object[] { "de" }, got);
        }

        [Fact]
        public void UiMessage_ReachesBothListenerKindsAndTheirQueues()
        {
            var queue = new UiMessageQueueContainer();
            var stamped = new UiTimeStampMessageQueueContainer();
            // Each container listens through its own kind of monitor and fills its own
            // MessageQueue.
            UiMessage.AttachMessageMonitor(queue.OnUiMessageText);
            UiMessage.AttachMessageMonitorEnum(stamped.OnUiMessageText);

            UiMessage.Display("saved", UiMessage.eType.Info);
            UiMessage.Display("lost", UiMessage.eType.Error);
            UiMessage.Log("late", UiMessage.eType.Warning);

            Assert.Equal(new object[] { "(I) I > saved", "(E*) E!> lost", "(W) late Detail: late" }, queue.MessageQueue.ToArray());
            var s = stamped.MessageQueue.ToArray().Cast<TimeStampedUiMessage>();
            // Ids count 0, 1, 2 in the order the messages arrive, and Style holds the name of the
            // eType value.
            Assert.Equal(new[] { "0 saved Info", "1 lost Error", "2 late\n <late> Warning" }, s.Select(m => $"{m.Id} {m.Message} {m.Style}"));
        }
    }
}
