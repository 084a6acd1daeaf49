/*
 * End-to-end tests of document sync and reset. Each test builds a Device, usually pointed at a
 * Server on loopback, and passes Device.Run a script of tap, wait and answer steps. It then checks
 * the returned transcript, the files under the device's app root and the prefs.json the app saved.
 * The script constants combine into the usual flow: leave the entry page, accept the No WiFi
 * alert, confirm the download, then wait for the idle toolbar. Several tests first edit the
 * server's list file or its pub folder to produce new revisions, removals, renamed folders or
 * missing files. One test instead runs the Forms app on a headless main thread and counts sync
 * start messages.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BRIRIREX.Mobile;
using BRIRIREX.Mobile.Standard;
using EvvoMex.Shared;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BRIRIREX.Tests
{
    /// <summary>
    /// Sync and reset on the stand-in device, against the document server on loopback.
    /// </summary>
    public class SyncTests
    {
        /// <summary>
        /// Almost every script begins with these steps; the reset test reuses them without the
        /// leading tap Enter.
        /// </summary>
        const string SyncAnyway = "tap Enter\nwait No WiFi\nanswer Sync Anyway\n";
        const string Confirm = "wait Please confirm\nanswer Continue\n";
        /// <summary>
        /// Scripts end with this wait so Run returns only after the toolbar shows these three items
        /// again, before any file or pref is checked.
        /// </summary>
        const string Idle = "wait Settings | Sync | Home\n";
        /// <summary>
        /// Passed to WithSavedList to give the device a previously saved list before the run.
        /// </summary>
        static readonly int[] ListOrder = { 1, 2, 3 };

        /// <summary>
        /// CdnUrl is the server URL plus "pub/", the same folder AssertHasEveryFile reads expected
        /// bytes from.
        /// </summary>
        static Device DeviceOn(string url) => new Device { AdminUrl = url, CdnUrl = url + "pub/" };

        /// <summary>
        /// Resolves a path relative to the manual's root, AppRoot/FOM/Field Operations Manual, the
        /// folder where documents land.
        /// </summary>
        static string Local(Device device, string path) => Path.Combine(device.AppRoot, "FOM", "Field Operations Manual", path);

        /// <summary>
        /// Parses prefs.json from disk on every call, so it must be called after Run has written
        /// it; tests read the "syncpending" and "lastsync" keys.
        /// </summary>
        static JObject Prefs(Device device) => JObject.Parse(File.ReadAllText(Path.Combine(device.Storage, "prefs.json")));

        /// <summary>Asserts that each file of the server's list is on the device with the server's bytes.</summary>
        static void AssertHasEveryFile(Device device, Server server)
        {
            // The list is loaded from the server's current list file, so any edits a test made
            // before the run are included in the comparison.
            SyncModels list = device.LoadList(server.ListFile);
            foreach (DocumentFile file in list.Files)
                Assert.Equal(File.ReadAllBytes(Path.Combine(server.Folder, "pub", file.InternalFileName())), File.ReadAllBytes(LocalStorage.GetDestFilePath(file)));
        }

        /// <summary>The app's folder, as the platform would give it.</summary>
        class AppFolder : INativeStorage
        {
            /// <summary>
            /// AppFolder hands out this fixed path, set once in the constructor.
            /// </summary>
            readonly string path;

            public AppFolder(string path) => this.path = path;

            public string GetAppRootPath() => path;
        }

        /// <summary>
        /// Posts the action to the Headless loop and blocks the test thread until it has run; an
        /// exception is passed through the TaskCompletionSource, so Wait rethrows it wrapped in an
        /// AggregateException.
        /// </summary>
        static void OnMainThread(Action action)
        {
            var done = new TaskCompletionSource<bool>();
            Headless.Post(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            done.Task.Wait();
        }

        [Fact]
        public void LoadingStartsASyncWhenOneIsPendingOrTheLastIsADayOldOnWiFi()
        {
            using var device = new Device().WithSavedList(ListOrder);
            // Points FOM_DEVICE at the device's storage folder before Forms is initialised and the
            // app is created.
            Environment.SetEnvironmentVariable("FOM_DEVICE", device.Storage);
            Xamarin.Forms.Forms.Init(null, null);
            // The Headless loop runs on its own background thread so it does not keep the test
            // process alive; OnMainThread needs it running.
            new Thread(() => Headless.Run(() => { })) { IsBackground = true }.Start();
            // Registered before App is constructed so the app resolves its root folder to
            // device.AppRoot.
            DependencyService.RegisterSingleton<INativeStorage>(new AppFolder(device.AppRoot));
            int starts = 0;
            // Each Start message increments the counter; StartsASync compares it before and after
            // a page appears.
            MessagingCenter.Subscribe<SyncMessage>(this, Messages.Start, m => starts++);
            OnMainThread(() => Application.Current = new App());

            bool StartsASync(bool pending, DateTime lastSync)
            {
                // Both settings are written from the test thread before the page appears, so its
                // appearing logic sees them.
                BRIRIREX.Mobile.Standard.Settings.SyncPending = pending;
                BRIRIREX.Mobile.Standard.Settings.LastSync = lastSync;
                int before = starts;
                OnMainThread(() => new RootFolderPage().SendAppearing());
                // An empty round trip means counting happens only after the main thread has
                // handled one more posted action.
                OnMainThread(() => { });
                return starts > before;
            }

            // Not pending and synced just now: no sync starts.
            Assert.False(StartsASync(false, DateTime.Now));
            // Not pending but two days old: a sync starts only if current connectivity includes
            // WiFi, so the expected value is read from CrossConnectivity.
            Assert.Equal(CrossConnectivity.Current.ConnectionTypes.Contains(ConnectionType.WiFi), StartsASync(false, DateTime.Now.AddDays(-2)));
            // Pending starts a sync even when the last sync was just now.
            Assert.True(StartsASync(true, DateTime.Now));
            // Unsubscribing keeps later messages from reaching this test's counter.
            MessagingCenter.Unsubscribe<SyncMessage>(this, Messages.Start);
        }

        [Fact]
        public void FirstSyncFromAnEmptyFolderDownloadsTheManual()
        {
            using var server = new Server();
            using var device = DeviceOn(server.Url);

            string output = device.Run(SyncAnyway + Confirm + Idle);

            Assert.Contains("device: storage permission asked and granted", output);
            Assert.Contains("alert: Please confirm: This will download 9 files with a total of 445.00bytes. Would you like to continue? [Continue] [Later]", output);
            AssertHasEveryFile(device, server);
            // Rows are checked only after the final idle wait, in this order, and no row may still
            // show the DocumentSync state.
            Device.InOrder(Device.After(output, "wait Settings | Sync | Home"), "row: [EmptyFolder] Equipment", "row: [EmptyFolder] Safety", "row: [File] Welcome");
            Assert.DoesNotContain("[DocumentSync]", Device.After(output, "wait Settings | Sync | Home"));
            Assert.False((bool)Prefs(device)["syncpending"]);
            // lastsync must fall within five minutes of the test's clock, showing it was set by
            // this run.
            Assert.True(DateTime.Now - (DateTime)Prefs(device)["lastsync"] < TimeSpan.FromMinutes(5));
        }

        [Fact]
        public void AFileWithNoStatedSizeIsDownloadedWithTheRest()
        {
            using var server = new Server();
            using var device = DeviceOn(server.Url);
            JObject list = JObject.Parse(File.ReadAllText(server.ListFile));
            ((JObject)list["Documents"][0]["Files"][0]).Remove("FileSize");
            File.WriteAllText(server.ListFile, list.ToString());

            device.Run(SyncAnyway + Confirm + Idle);

            AssertHasEveryFile(device, server);
            Assert.NotNull(Prefs(device)["lastsync"]);
        }

        [Fact]
        public void AfterASyncTheIndexPageLinksEveryDocumentFile()
        {
            using var server = new Server();
            using var device = DeviceOn(server.Url);

            device.Run(SyncAnyway + Confirm + Idle);

            string page = File.ReadAllText(Path.Combine(device.AppRoot, "index.html"));
            Device.InOrder(page, "<h1>Field Operations Manual</h1>", "<ul id=\"root\">", "<span class=\"folder\">Field Operations Manual</span>",
                "<span class=\"folder\">Equipment</span>", "<span class=\"folder\">Vehicles</span>", "<span class=\"folder\">Safety</span>",
                "<li><table class=\"rowtable\"><tr><td>Cold Weather Safety</td>", "<li class=\"alt\"><table class=\"rowtable\"><tr><td>First Aid</td>",
                "<td>Welcome</td>", "<footer>\r\nRevision 1\r\n</footer>");
            // Captures the href of each language link; there must be one per file in the list, and
            // each one, unescaped, must name an existing file under AppRoot.
            string[] links = Regex.Matches(page, "<a class=\"lang\" href=\"([^\"]+)\">").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(device.LoadList(server.ListFile).Files.Count, links.Length);
            Assert.All(links, link => Assert.True(File.Exists(Path.Combine(device.AppRoot, Uri.UnescapeDataString(link))), link));
        }

        [Fact]
        public void SecondSyncReplacesNewRevisionsDeletesRemovedDocumentsAndMovesRenamedFolders()
        {
            using var server = new Server();
            // WithSavedList gives the device a previous sync's files, so this run works as an
            // update rather than a first download.
            using var device = DeviceOn(server.Url).WithSavedList(ListOrder);
            JObject list = JObject.Parse(File.ReadAllText(server.ListFile));
            var documents = (JArray)list["Documents"];
            JToken welcome = documents.Single(d => (string)d["Title"] == "Welcome")["Files"][0];
            File.WriteAllText(Path.Combine(server.Folder, "pub", $"{documents[0]["MetaDocumentID"]}-en-2.txt"), "Welcome (en), revision 2.\n");
            welcome["Revision"] = 2;
            // 26 is the byte length of "Welcome (en), revision 2.\n", the content written two
            // lines above.
            welcome["FileSize"] = 26;
            // Dropping First Aid from the list must delete both its en and fr files from the
            // device.
            documents.Single(d => (string)d["Title"] == "First Aid").Remove();
            // Renaming the folder in the list must move its contents, e.g. the Snowmobile
            // checklist, and remove Equipment/Vehicles.
            list["Folders"].Single(f => (string)f["Title"] == "Vehicles")["Title"] = "Snowmobiles";
            File.WriteAllText(server.ListFile, list.ToString());

            string output = device.Run(SyncAnyway + Confirm + Idle);

            // The confirmation has to mention both downloads and removals.
            Device.InOrder(output, "alert: Please confirm: This will download", "files will be removed Would you like to continue?");
            Assert.Equal("Welcome (en), revision 2.\n", File.ReadAllText(Local(device, "Welcome.en.txt")));
            Assert.False(File.Exists(Local(device, Path.Combine("Safety", "First Aid.en.pdf"))));
            Assert.False(File.Exists(Local(device, Path.Combine("Safety", "First Aid.fr.pdf"))));
            Assert.True(File.Exists(Local(device, Path.Combine("Equipment", "Snowmobiles", "Snowmobile Checklist.en.txt"))));
            Assert.False(Directory.Exists(Local(device, Path.Combine("Equipment", "Vehicles"))));
        }

        [Fact]
        public void CancelDuringADownloadStopsTheSyncAndDeletesThePartFile()
        {
            using var server = new TrickleServer(Device.Content, "-en-1.txt");
            using var device = DeviceOn(server.Url);

            // Waiting for a progress line before tapping Cancel makes the cancel arrive while a
            // download is under way.
            string output = device.Run(SyncAnyway + Confirm + "wait progress:\ntap Cancel\n" + Idle);

            string folder = Path.Combine(device.AppRoot, "FOM");
            // Passes when the FOM folder is absent or holds no file at any depth.
            Assert.True(!Directory.Exists(folder) || Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Length == 0);
            Assert.False((bool)Prefs(device)["syncpending"]);
            // A cancelled sync clears syncpending but never sets lastsync.
            Assert.Null(Prefs(device)["lastsync"]);
        }

        [Fact]
        public void AFileMissingOnTheServerAsksToRetryOrLater()
        {
            using var server = new Server();
            using var device = DeviceOn(server.Url);
            SyncModels list = device.LoadList(server.ListFile);
            DocumentFile missing = list.Files.Single(f => f.MetaDocumentObj.Title == "Radio Procedures" && f.LanguageShort == "es");
            // Deletes only the Spanish file of one document from the server's pub folder.
            File.Delete(Path.Combine(server.Folder, "pub", missing.InternalFileName()));

            string output = device.Run(SyncAnyway + Confirm + "wait RETRY\nanswer LATER\n" + Idle);

            Assert.Contains("alert: Synchronization process completed: Some files failed downloading, please make sure you have an active internet connection and restart the process. [RETRY] [LATER]", output);
            Assert.False(File.Exists(Local(device, Path.Combine("Equipment", "Radio Procedures.es.txt"))));
            // The other language of the same document still downloads despite the failure.
            Assert.True(File.Exists(Local(device, Path.Combine("Equipment", "Radio Procedures.en.txt"))));
            Assert.Null(Prefs(device)["lastsync"]);
        }

        [Fact]
        public void LaterAtTheConfirmationLeavesTheDiskAsItWas()
        {
            using var server = new Server();
            using var device = DeviceOn(server.Url);

            // Answering Later at the confirmation must leave no FOM folder and no settings file
            // behind.
            device.Run(SyncAnyway + "wait Please confirm\nanswer Later\n" + Idle);

            Assert.False(Directory.Exists(Path.Combine(device.AppRoot, "FOM")));
            Assert.False(File.Exists(device.SettingsFile));
        }

        [Fact]
        public void AnUnreachableAdminServerIsReportedAndSyncCanStartAgain()
        {
            // Built without DeviceOn, so this test sets no server URL for the device.
            using var device = new Device();

            string output = device.Run(SyncAnyway + "wait Can't reach\nanswer OK\n");

            Assert.Contains("alert: Can't reach BRARIVEL: We're unable to connect to the server at this moment.", output);
            // After OK the idle toolbar is back, so a sync can be started again.
            Assert.Contains("toolbar: Settings | Sync | Home", Device.After(output, "answer OK"));
        }

        [Fact]
        public void ResetIsRefusedWhileASyncRuns()
        {
            // Port 0 lets the OS pick a free port; the listener never accepts, so the sync stays
            // in progress while Reset is tapped.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            using var device = DeviceOn($"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/").WithSavedList(ListOrder);

            string output = device.Run(SyncAnyway + "tap Settings\ntap Reset Now\n");
            silent.Stop();

            Assert.Contains("alert: Sync in progress: Cannot reset while the synchronization is in progress.", Device.After(output, "tap Reset Now"));
            // The refused reset must leave the saved files in place.
            Assert.True(File.Exists(Local(device, "Welcome.en.txt")));
        }

        [Fact]
        public void ResetNowDeletesEveryFileAndDownloadsTheManualAgain()
        {
            using var server = new Server();
            using var device = DeviceOn(server.Url).WithSavedList(ListOrder);

            // First sync runs to idle, then Reset is confirmed; the second round starts at the No
            // WiFi wait because tap Enter is removed.
            string output = device.Run(SyncAnyway + Idle + "tap Settings\ntap Reset Now\nanswer Reset now\n" + SyncAnyway.Replace("tap Enter\n", "") + Confirm + Idle);

            Assert.Contains("alert: Confirm Reset: This process deletes every document", output);
            // The Welcome row must show the DocumentSync state before the next No WiFi alert
            // appears.
            Device.InOrder(Device.After(output, "wait No WiFi"), "row: [DocumentSync] Welcome", "alert: No WiFi");
            // After reset the confirmation again offers the full download.
            Assert.Contains("This will download 9 files", Device.After(output, "wait Please confirm"));
            AssertHasEveryFile(device, server);
        }
    }
}
