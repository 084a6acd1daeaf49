using System;
using System.IO;
using System.Linq;
using BRIRIREX.Mobile.Standard;
using EvvoMex.Shared;
using Newtonsoft.Json.Linq;
using Xunit;
using FOMFolder = EvvoMex.Shared.V2.FOMFolder;

namespace BRIRIREX.Tests
{
    /// <summary>
    /// The start, browsing, document details, the language order and the start screen on the
    /// stand-in device, from a saved list of the sample manual.
    /// </summary>
    public class BrowseTests
    {
        /// <summary>
        /// Each id must match exactly one language in the sample list, since WithSavedList looks
        /// them up with Single; the order of the array passed there is the user's preference, most
        /// wanted first.
        /// </summary>
        const int English = 1, French = 2, Spanish = 3;
        /// <summary>
        /// Prefix of the line the device prints when it hands a file to another app; tests append
        /// the escaped folder and file name, whose language code sits before the extension.
        /// </summary>
        const string Uri = "device opens: content://com.brarivel.fom.fileprovider/BRARIVEL/FOM/Field%20Operations%20Manual/";

        [Fact]
        public void StartShowsTheStartScreenOverTheBrowserAndEnteringListsFoldersFirst()
        {
            using var device = new Device().WithSavedList(new[] { English, French, Spanish });

            // Only the start's sync is declined; waiting for the Welcome row makes sure the list
            // is shown before the script ends.
            string output = device.Run(Device.EnterWithoutSync + "wait Welcome\n");

            // Everything printed before the Enter tap is the start screen, which must show the
            // Enter button and no rows.
            string start = output.Substring(0, output.IndexOf("> tap Enter"));
            Assert.Contains("button: Enter", start);
            Assert.DoesNotContain("row:", start);
            // Entering asks for storage permission before the No WiFi alert appears.
            Device.InOrder(output, "> tap Enter", "device: storage permission asked and granted", "alert: No WiFi");
            // Folders come before documents, and the two folder rows get different backgrounds.
            Device.InOrder(Device.After(output, "wait Welcome"), "toolbar: Settings | Sync | Home",
                "row: [EmptyFolder] Equipment bg #66B3E5FC", "row: [EmptyFolder] Safety bg #66FFFFFF", "row: [File] Welcome");
        }

        [Fact]
        public void HomeShowsTheStartScreenAgainAndEnterReturnsToTheBrowser()
        {
            using var device = new Device().WithSavedList(new[] { English, French, Spanish });

            string output = device.Run(Device.EnterWithoutSync + "wait Welcome\ntap Home\ntap Enter\n");

            // After Home the start screen replaces the list.
            Assert.Contains("button: Enter", Device.After(output, "tap Home"));
            Assert.DoesNotContain("row:", Device.After(output, "tap Home"));
            Assert.Contains("row: [File] Welcome", Device.After(output, "tap Enter"));
            // Entering a second time shows the list again without raising the No WiFi alert.
            Assert.DoesNotContain("alert:", Device.After(output, "tap Enter"));
        }

        [Fact]
        public void FolderOpensItsPageAndDocumentsOpenInThePreferredLanguage()
        {
            // French leads the order, and the files of First Aid are left off disk.
            using var device = new Device().WithSavedList(new[] { French, English, Spanish }, "First Aid");

            string output = device.Run(Device.EnterWithoutSync + "wait Welcome\ntap Safety\ntap Cold Weather Safety\ntap First Aid\nanswer OK\nback\ntap Equipment\ntap Radio Procedures\n");

            // First Aid is marked DocumentSync because its file is not on disk, while Cold Weather
            // Safety is marked File.
            Device.InOrder(Device.After(output, "tap Safety"), "== Safety", "row: [File] Cold Weather Safety [Info]", "row: [DocumentSync] First Aid [Info]");
            // French leads the order, so the French file is opened.
            Assert.Contains(Uri + "Safety/Cold%20Weather%20Safety.fr.pdf (application/pdf)", Device.After(output, "tap Cold Weather Safety"));
            Assert.Contains("in chooser \"Cold Weather Safety\"", Device.After(output, "tap Cold Weather Safety"));
            Assert.Contains("alert: Cannot open file: This file is not yet available.", Device.After(output, "tap First Aid"));
            // Radio Procedures opens its English text file even though French leads the order.
            Assert.Contains(Uri + "Equipment/Radio%20Procedures.en.txt (text/plain)", Device.After(output, "tap Radio Procedures"));
        }

        [Fact]
        public void DetailsShowBadgesByPreferenceOpenTheirFileAndListSeeAlso()
        {
            using var device = new Device().WithSavedList(new[] { Spanish, English, French });

            string output = device.Run(Device.EnterWithoutSync + "wait Welcome\ntap Safety\ninfo Cold Weather Safety\ntap FR\ntap SeeAlsoFiles\nback\ntap outside\n");

            // The badge of the first language, ES, gets a different background from EN and FR.
            Device.InOrder(Device.After(output, "info Cold Weather Safety"), "label: Cold Weather Safety", "image: Exit",
                "tap: ES bg #FF2487C9", "tap: EN bg #FFA9C4E6", "tap: FR bg #FFA9C4E6", "image: SeeAlsoFiles");
            // Tapping a badge opens that language's file whatever the order is.
            Assert.Contains(Uri + "Safety/Cold%20Weather%20Safety.fr.pdf", Device.After(output, "tap FR"));
            // See-also opens a page titled after the document that lists First Aid.
            Device.InOrder(Device.After(output, "tap SeeAlsoFiles"), "== Cold Weather Safety", "row: [File] First Aid");
            // Tapping outside closes the details and leaves the Safety list showing.
            Assert.DoesNotContain("image: Exit", Device.After(output, "tap outside"));
            Assert.Contains("row: [File] Cold Weather Safety", Device.After(output, "tap outside"));
        }

        [Fact]
        public void DraggingALanguageChangesTheSavedOrderAndTheFileADocumentOpens()
        {
            using var device = new Device().WithSavedList(new[] { English, French, Spanish });

            string output = device.Run(Device.EnterWithoutSync + "wait Welcome\ntap Settings\ndrag Español English\nback\ntap Safety\ntap Cold Weather Safety\n");

            // Dragging Español onto English moves Spanish ahead of English.
            Device.InOrder(Device.After(output, "drag Español English"), "row: Español", "row: English", "row: Français");
            // The new order is written to the device's settings file under MyLanguagesOrden as
            // language objects, which are read back here by id.
            var saved = JObject.Parse(File.ReadAllText(device.SettingsFile))["MyLanguagesOrden"].Select(l => (int)l["MetaLanguageID"]);
            Assert.Equal(new[] { Spanish, English, French }, saved);
            // A document opened afterwards uses its Spanish file.
            Assert.Contains(Uri + "Safety/Cold%20Weather%20Safety.es.pdf", Device.After(output, "tap Cold Weather Safety"));
        }

        [Fact]
        public void RefreshSortsFoldersBeforeDocumentsDropsStaleItemsAndInsertsNewOnesInOrder()
        {
            // Xamarin.Forms is initialised in the test process before any FOMItem is built here.
            Xamarin.Forms.Forms.Init(null, null);
            MetaDocument alpha = Document("Alpha"), delta = Document("Delta");

            var item = new FOMItem(new FOMFolder { Name = "Root", Documents = { delta, alpha }, SubFolders = { new FOMFolder { Name = "Zeta" } } });
            // The documents are given as Delta, Alpha, yet SubItems lists the subfolder Zeta first
            // and then the documents by title.
            Assert.Equal(new[] { "Zeta", "Alpha", "Delta" }, item.SubItems.Select(i => i.Description));

            // Delta is the same instance and stays, Alpha is dropped, and Beta and Charlie are
            // inserted in their sorted places, giving Beta, Zeta, Charlie, Delta.
            item.Refresh(new FOMFolder { Name = "Root", Documents = { delta, Document("Charlie") }, SubFolders = { new FOMFolder { Name = "Zeta" }, new FOMFolder { Name = "Beta" } } });
            Assert.Equal(new[] { "Beta", "Zeta", "Charlie", "Delta" }, item.SubItems.Select(i => i.Description));
        }

        /// <summary>
        /// Each call makes a new id, so no two documents share one, and each document gets a single
        /// English file.
        /// </summary>
        static MetaDocument Document(string title) => new MetaDocument
        {
            MetaDocumentID = Guid.NewGuid(),
            Title = title,
            Files = { new DocumentFile { LanguageShort = "en" } },
        };
    }
}
