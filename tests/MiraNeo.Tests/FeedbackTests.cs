/*
 * Checks that FeedbackReporter's SendReport files a crash report as one Jira issue on a local
 * ServiceDeskServer at the URL read from jsd.json, and that a report which cannot be delivered is
 * kept as a zip in the logs folder until a FeedbackController resends it. The constructor points
 * XDG_DATA_HOME at a fresh temporary root and seeds a log file and an empty parameters.json there.
 * Dispose restores the variable and deletes the root. Each awaited call is bounded by the
 * WithTimeout extensions, so a hung send fails the test instead of stalling the run.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using FeedbackReporter;
using FeedbackReporter.Jira;
using ServiceDesk;
using Xunit;

namespace MiraNeo.Tests
{
    /// <summary>
    /// Crash reports of FeedbackReporter.exe sent to the service desk stand-in at the URL of the
    /// shipped jsd.json, and resent as MiraNeoDesktop does at its start. The logs folder lies in the
    /// user's local application data, which Mono takes from XDG_DATA_HOME: each test points that at
    /// its own folder, alone, as DataManagementTests sets it too.
    /// </summary>
    [Collection("Application data folder")]
    public class FeedbackTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder under the
        /// temp path.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "miraneo-feedback-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Kept for Dispose; if it was unset this is null, and setting null back removes the
        /// variable again.
        /// </summary>
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        /// <summary>
        /// Field initialisers run before the constructor body, so the parameters are read before
        /// XDG_DATA_HOME is changed; the file is looked up next to the test assembly.
        /// </summary>
        private readonly JSDParameters _jsdParameters = new JSDParametersProvider
        {
            ParametersFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "jsd.json")
        }.GetJSDParameters();

        public FeedbackTests()
        {
            // Must come before the GetPath and ExpandAppDataPath calls below, which derive their
            // folders from it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _root);
            Directory.CreateDirectory(CircularTraceListener_AppDataPath.GetPath());
            // The first test reads this text back out of the logs.zip attachment.
            File.WriteAllText(Path.Combine(CircularTraceListener_AppDataPath.GetPath(), "MiraNeoDesktopLog00.txt"), "Unhandled exception occurred");
            // The first test expects a parameters.zip attachment among the three.
            File.WriteAllText(Path.Combine(DataManagement.ApplicationDataPathGetter.ExpandAppDataPath(), "parameters.json"), "{}");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            // The recursive delete also removes any report zip left behind.
            Directory.Delete(_root, true);
        }

        /// <summary>
        /// Zips in the logs folder are reports still waiting to be sent: none after a delivery, one
        /// after a failed send.
        /// </summary>
        private string[] StoredReports() => Directory.GetFiles(CircularTraceListener_AppDataPath.GetPath(), "*.zip");

        [Fact]
        public async Task CrashReportIsSentWithTheLogsAndParameters()
        {
            using (var serviceDesk = new ServiceDeskServer(_jsdParameters.URL))
            {
                serviceDesk.Start();

                // SendReport yields true only when the issue was delivered.
                Assert.True(await FeedbackReporter.Program.SendReport("crash", _jsdParameters).WithTimeout());

                var issue = Assert.Single(serviceDesk.Issues);
                Assert.Equal("Bug", (string)issue.Fields["issuetype"]["name"]);
                // Sorting the names makes the check independent of the order the attachments
                // arrived in.
                Assert.Equal(new[] { "feedback_logs.zip", "logs.zip", "parameters.zip" }, issue.Attachments.Select(a => a.FileName).OrderBy(n => n));
                using (var logs = new ZipArchive(new MemoryStream(issue.Attachments.Single(a => a.FileName == "logs.zip").Data)))
                using (var reader = new StreamReader(logs.GetEntry("MiraNeoDesktopLog00.txt").Open()))
                    Assert.Equal("Unhandled exception occurred", reader.ReadToEnd());
                Assert.Empty(StoredReports());
            }
        }

        [Fact]
        public async Task ReportThatCannotBeSentIsStoredAndResentOnceTheServiceDeskAnswers()
        {
            // Nothing listens at the URL yet.
            Assert.False(await FeedbackReporter.Program.SendReport("crash", _jsdParameters).WithTimeout());
            Assert.Single(StoredReports());

            // As App.TryToSendUndeliveredFeedbackReports at the start of MiraNeoDesktop.
            var sender = new JSDReportsSender
            {
                UserToken = _jsdParameters.UserToken,
                JIRAProjectKey = _jsdParameters.JIRAProjectKey,
                URL = _jsdParameters.URL,
                UserName = _jsdParameters.UserName
            };
            // The REST helper is set up only after the four connection settings have been
            // assigned.
            sender.InitRestApiHelper();
            using (var fbc = new FeedbackController { EmailInformer = sender, LogsFolderPath = CircularTraceListener_AppDataPath.GetPath() })
            {
                // The server is still down here, so the stored zip has to survive this attempt.
                await fbc.SendStoredMessages(null).WithTimeout();
                Assert.Single(StoredReports());

                using (var serviceDesk = new ServiceDeskServer(_jsdParameters.URL))
                {
                    serviceDesk.Start();
                    // Same controller and same stored zip; this time the issue is created with all
                    // three attachments and the zip is removed.
                    await fbc.SendStoredMessages(null).WithTimeout();

                    var issue = Assert.Single(serviceDesk.Issues);
                    Assert.Equal(3, issue.Attachments.Count);
                    Assert.Empty(StoredReports());
                }
            }
        }
    }

    /// <summary>
    /// DisableParallelization keeps these tests from running alongside other collections, because
    /// XDG_DATA_HOME is process-wide and MapModeTests changes it too.
    /// </summary>
    [CollectionDefinition("Application data folder", DisableParallelization = true)]
    public class FeedbackTestsCollection
    {
    }

    internal static class TaskTimeout
    {
        /// <summary>
        /// WhenAny returns whichever task finishes first. If the 10 s delay wins, Assert.Same fails
        /// while the task keeps running. Otherwise the second await rethrows any exception from the
        /// task.
        /// </summary>
        public static async Task WithTimeout(this Task task)
        {
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(TimeSpan.FromSeconds(10))));
            await task;
        }

        /// <summary>
        /// By the time Result is read the task has already completed, so it does not block.
        /// </summary>
        public static async Task<T> WithTimeout<T>(this Task<T> task)
        {
            await ((Task)task).WithTimeout();
            return task.Result;
        }
    }
}
