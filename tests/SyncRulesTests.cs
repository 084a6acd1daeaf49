/*
 * Tests the shared sync code inside the test process. Each test builds a small model in code,
 * writes files under a temp documents folder, then calls EntryDelta, SyncManager, LocalStorage or
 * Settings and checks the result. Every test's constructor sets the documents folder through a
 * static call on LocalStorage, and for that reason parallel test runs are switched off for the
 * whole assembly. Model gives the same folder and document ids on every call. Two models built
 * with different arguments therefore describe the same items and differ only in revision, size, a
 * title or whether the document is present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvvoMex.Shared;
using EvvoMex.Shared.V2;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BRIRIREX.Tests
{
    /// <summary>
    /// The rules the sync rests on: the delta between two lists, the paths built from a list,
    /// the local storage and the user's language order.
    /// </summary>
    public class SyncRulesTests : IDisposable
    {
        /// <summary>
        /// These ids are static so that every Model call, in every test, describes the same folders
        /// and file.
        /// </summary>
        static readonly Guid Root = Guid.NewGuid(), FolderA = Guid.NewGuid(), FolderA1 = Guid.NewGuid(), FolderB = Guid.NewGuid();
        static readonly Guid DocId = Guid.NewGuid(), FileId = Guid.NewGuid();
        /// <summary>
        /// Each test gets a new temp folder, since xUnit makes a new instance for each test.
        /// </summary>
        readonly string baseDir = Directory.CreateTempSubdirectory("fom").FullName;

        public SyncRulesTests()
        {
            // Points LocalStorage's static paths at this test's folder, with the documents under
            // FOM.
            LocalStorage.SetDocumentFolderPath(baseDir, Path.Combine(baseDir, "FOM"));
        }

        public void Dispose() => Directory.Delete(baseDir, true);

        /// <summary>Root holding A (holding A1, listed last) and B; one document in A1 with one English file.</summary>
        static SyncModels Model(int revision = 1, long size = 3, string titleOfA = "A", bool withDocument = true)
        {
            // A1 is listed after B, yet the folder numbering places it before B.
            var model = new SyncModels
            {
                Languages = { new MetaLanguage { MetaLanguageID = 1, LanguageName = "English", LanguageShort = "en" } },
                Folders =
                {
                    new MetaFolder { MetaFolderID = Root, Title = "Manual" },
                    new MetaFolder { MetaFolderID = FolderA, Title = titleOfA, MetaFolderRef = Root },
                    new MetaFolder { MetaFolderID = FolderB, Title = "B", MetaFolderRef = Root },
                    new MetaFolder { MetaFolderID = FolderA1, Title = "A1", MetaFolderRef = FolderA },
                },
            };
            // Without the document the model has no files, which a delta reads as the file having
            // gone.
            if (withDocument)
                model.Documents.Add(new MetaDocument
                {
                    MetaDocumentID = DocId, Title = "Guide", Extension = ".pdf", FolderRef = FolderA1,
                    Files = { new DocumentFile { DocumentFileID = FileId, LanguageRef = 1, Revision = revision, FileSize = size } },
                });
            // Derives the paths, folder numbers and each file's Downloaded flag from the lists and
            // the disk, so it runs only after every entry has been added.
            model.AddMyProperties();
            return model;
        }

        static void WriteLocal(SyncModels model, int bytes)
        {
            // The file is written at the path the model gives its first file, the same path that a
            // later Model() call computes.
            string path = LocalStorage.GetDestFilePath(model.Files[0]);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
        }

        [Fact]
        public void AddMyPropertiesBuildsPathsFromTitlesAndNumbersFoldersDepthFirst()
        {
            var model = Model();

            // A folder's Path is the chain of folder titles down from the root.
            Assert.Equal(Path.Combine("Manual", "A", "A1"), model.Folders.Single(f => f.MetaFolderID == FolderA1).Path);
            // Numbering is depth-first from the root: A is 1, its child A1 is 2 and B is 3, even
            // though A1 is listed after B.
            Assert.Equal(new[] { 1, 2, 3 }, new[] { FolderA, FolderA1, FolderB }.Select(model.GetFolderSortOrder));
            Assert.Equal(-1, model.GetFolderSortOrder(Root));
            // A file's path is its folder path, then the Title, the language short form and the
            // Extension: Guide, .en, .pdf.
            Assert.Equal(Path.Combine("Manual", "A", "A1", "Guide.en.pdf"), LocalStorage.GetFolderAndDocPath(model.Files.Single()));
            Assert.False(model.Files[0].Downloaded);

            WriteLocal(model, 3);
            // A model built after the write sees a 3-byte copy that matches FileSize 3 and marks
            // the file as downloaded.
            Assert.True(Model().Files[0].Downloaded);
        }

        [Fact]
        public async Task NewFileIsDownloadedOnFirstSync()
        {
            // With no previous list, every file is to be downloaded and nothing deleted, and the
            // message sums FileSize, which is 3 bytes here.
            var delta = await EntryDelta.CreateNew(null, Model());

            Assert.Single(delta.DownloadList);
            Assert.Empty(delta.DeleteList);
            Assert.Equal("This will download 1 files with a total of 3.00bytes. Would you like to continue?", delta.GetMessage());
        }

        [Fact]
        public async Task NewRevisionReplacesTheOldFile()
        {
            var old = Model(revision: 1);
            WriteLocal(old, 3);

            // Revision 2 of the same file id is downloaded, and the local revision 1 is put on the
            // delete list.
            var delta = await EntryDelta.CreateNew(old, Model(revision: 2));

            Assert.Equal(2, delta.DownloadList.Single().Revision);
            Assert.Equal(1, delta.DeleteList.Single().Revision);
            Assert.Equal("This will download 1 files with a total of 3.00bytes. 1 files will be removed Would you like to continue?", delta.GetMessage());
        }

        [Fact]
        public async Task MissingOrDamagedLocalCopyIsFetchedAgain()
        {
            var old = Model();
            // The old list has the file but nothing is on disk, so the file is only downloaded.
            var missing = await EntryDelta.CreateNew(old, Model());
            Assert.Single(missing.DownloadList);
            Assert.Empty(missing.DeleteList);

            WriteLocal(old, 2);
            // A 2-byte copy against a FileSize of 3 is both deleted and downloaded again.
            var damaged = await EntryDelta.CreateNew(old, Model());
            Assert.Single(damaged.DownloadList);
            Assert.Single(damaged.DeleteList);

            WriteLocal(old, 3);
            // A matching copy leaves both lists empty, and the message is then an empty string.
            var same = await EntryDelta.CreateNew(old, Model());
            Assert.Empty(same.DownloadList);
            Assert.Empty(same.DeleteList);
            Assert.Equal("", same.GetMessage());
        }

        [Fact]
        public async Task FileGoneFromTheListIsDeletedAndMovedFolderIsListed()
        {
            var old = Model();
            WriteLocal(old, 3);

            // The document has left the list, so its local copy is deleted and nothing is
            // downloaded.
            var gone = await EntryDelta.CreateNew(old, Model(withDocument: false));
            Assert.Empty(gone.DownloadList);
            Assert.Single(gone.DeleteList);
            Assert.Equal("1 files will be removed Would you like to continue?", gone.GetMessage());

            // Renaming A changes the path of both A and A1 beneath it, so both folders are listed.
            var moved = await EntryDelta.CreateNew(old, Model(titleOfA: "A renamed"));
            // OrderBy on a bool puts A (false) before A1 (true), so the check does not depend on
            // the list's order.
            Assert.Equal(new[] { FolderA, FolderA1 }, moved.ChangeFolders.Select(f => f.MetaFolderID).OrderBy(id => id == FolderA1));
            // The first entry carries Manual/A, the path from before the rename.
            Assert.Equal(Path.Combine("Manual", "A"), moved.ChangeFolders[0].Path);
        }

        [Fact]
        public async Task RetryOfADeltaWhoseRenameFailedSavesTheNewList()
        {
            var manager = new SyncManager(baseDir);
            await manager.Initialize();
            var old = Model();
            WriteLocal(old, 3);
            // The manager starts from the old list, whose file is on disk.
            manager.Settings.Entry = old;
            var renamed = Model(titleOfA: "A renamed");
            var delta = await EntryDelta.CreateNew(old, renamed);
            // A file where the renamed folder A1 has to go makes the first rename fail.
            string blocker = Path.Combine(LocalStorage.DocumentsFolderPath, "Manual", "A renamed", "A1");
            Directory.CreateDirectory(Path.GetDirectoryName(blocker));
            File.WriteAllText(blocker, "");

            // While the rename fails, the call keeps the old list as the saved entry.
            await manager.ProcessDelta(delta, false, CancellationToken.None, false);
            Assert.Same(old, manager.Settings.Entry);

            File.Delete(blocker);
            // Once the blocker is gone, the same delta passed again with true as the second
            // argument stores the renamed list.
            await manager.ProcessDelta(delta, true, CancellationToken.None, false);
            Assert.Same(renamed, manager.Settings.Entry);
            Assert.Equal(1, manager.Settings.Revision);
        }

        [Fact]
        public async Task FolderCleanupKeepsListedFilesAndDropsEmptyFolders()
        {
            string docs = LocalStorage.DocumentsFolderPath;
            string kept = Path.Combine(docs, "Manual", "kept.pdf"), dropped = Path.Combine(docs, "Old", "Deep", "gone.pdf");
            foreach (string path in new[] { kept, dropped })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, "x");
            }

            // A file under the documents folder that is not in the list is deleted, along with the
            // folders it leaves empty, which here are Old and Deep.
            await LocalStorage.FolderCleanup(new List<string> { kept });

            Assert.True(File.Exists(kept));
            Assert.False(File.Exists(dropped));
            Assert.False(Directory.Exists(Path.Combine(docs, "Old", "Deep")));
        }

        [Fact]
        public async Task RenameFolderMovesFilesAndRefusesPathsOutsideTheDocumentsFolder()
        {
            string docs = LocalStorage.DocumentsFolderPath;
            Directory.CreateDirectory(Path.Combine(docs, "Old"));
            File.WriteAllText(Path.Combine(docs, "Old", "a.pdf"), "x");

            // Both paths are relative to the documents folder, and the parent New does not exist
            // beforehand.
            Assert.True(await LocalStorage.RenameFolder("Old", Path.Combine("New", "Name")));
            Assert.True(File.Exists(Path.Combine(docs, "New", "Name", "a.pdf")));
            // A source folder that does not exist still gives true.
            Assert.True(await LocalStorage.RenameFolder("Missing", "Other"));

            // The target ../outside resolves into baseDir, outside the documents folder, so the
            // rename is refused with false and nothing is created there.
            Assert.False(await LocalStorage.RenameFolder(Path.Combine("New", "Name"), Path.Combine("..", "outside")));
            Assert.False(Directory.Exists(Path.Combine(baseDir, "outside")));

            var outside = Model().Files[0];
            // A FolderPath that climbs out of the documents folder makes opening the file throw.
            outside.FolderPath = Path.Combine("..", "..");
            await Assert.ThrowsAsync<UnauthorizedAccessException>(() => LocalStorage.GetFileStreamAsync(outside));
        }

        [Fact]
        public void LanguageOrderKeepsTheUsersChoiceAndRefusesMovesPastEitherEnd()
        {
            var english = new MetaLanguage { MetaLanguageID = 1 };
            var french = new MetaLanguage { MetaLanguageID = 2 };
            var settings = new EvvoMex.Shared.V2.Settings { MyLanguagesOrden = { french, english } };

            // French stays first even though the new entry lacks it, and language 3 is appended:
            // [2, 1] with {1, 3} gives [2, 1, 3].
            settings.RefreshByNewEntry(new SyncModels { Languages = { new MetaLanguage { MetaLanguageID = 1 }, new MetaLanguage { MetaLanguageID = 3 } } });
            Assert.Equal(new[] { 2, 1, 3 }, settings.MyLanguagesOrden.Select(l => l.MetaLanguageID));

            // True moves a language toward the front, so moving the first one up and the last one
            // down both give false.
            Assert.False(settings.OnLanguageMove(french, true));
            Assert.False(settings.OnLanguageMove(settings.MyLanguagesOrden[2], false));
            // Moving English up swaps it with French.
            Assert.True(settings.OnLanguageMove(english, true));
            Assert.Equal(new[] { 1, 2, 3 }, settings.MyLanguagesOrden.Select(l => l.MetaLanguageID));
        }
    }
}
