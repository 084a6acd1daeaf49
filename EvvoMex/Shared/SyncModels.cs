/*
 * Models for the sync metadata JSON: languages, a folder tree, documents and their per-language
 * files. GetNewFromStream deserializes the payload, then AddMyProperties fills the JSON-ignored
 * fields: folder paths and sort order from the tree, and for each file its owning document, folder
 * path, language code and whether it already exists on disk. MetaDocument and DocumentFile choose
 * and name files using the language preference order from the current settings.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EvvoMex.Shared
{
    public class SyncModels
    {
        public List<MetaLanguage> Languages { get; set; } = new List<MetaLanguage>();
        public List<MetaFolder> Folders { get; set; } = new List<MetaFolder>();
        public List<MetaDocument> Documents { get; set; } = new List<MetaDocument>();

        // files come over as child properties of documents
        // but we will make a new table so that we can overwite their properties from local storage
        public List<DocumentFile> Files { get; set; } = new List<DocumentFile>();

        // Used for ordering
        Dictionary<Guid, int> folderSortOrder;

        public static SyncModels GetNewFromStream(Stream strm)
        {
            SyncModels retVal = JsonConvert.DeserializeObject<SyncModels>(Helpers.ReadStreamToString(strm));

            retVal.AddMyProperties();

            return retVal;
        }

        /// <summary>
        /// Takes the first folder with no parent as root and expects one to exist, and expects
        /// LocalStorage's documents path to be set already. Files is cleared and rebuilt, so it
        /// holds only files of the current Documents.
        /// </summary>
        public void AddMyProperties ()
        {
            folderSortOrder = new Dictionary<Guid, int>();

            MetaFolder rootFolder = Folders.FirstOrDefault(f => f.MetaFolderRef == null);

            rootFolder.Path = rootFolder.Title;
            SetChildPathByParent(rootFolder);

            this.Files.Clear();

            foreach (MetaDocument doc in this.Documents)
            {
                // find doc store
                MetaFolder store = Folders.FirstOrDefault(f => f.MetaFolderID == doc.FolderRef);

                // add files to list so that we can overwrite with local properties below
                foreach (DocumentFile file in doc.Files)
                {
                    file.MetaDocumentObj = doc;
                    file.FolderPath = store.Path;

                    file.FolderOrder = GetFolderSortOrder(doc.FolderRef);

                    MetaLanguage lang = Languages.FirstOrDefault(l => l.MetaLanguageID == file.LanguageRef);

                    if (lang != null)
                        file.LanguageShort = lang.LanguageShort;

                    // Runs after MetaDocumentObj, FolderPath and LanguageShort are set, since the
                    // destination path is built from them; a file already on disk starts marked as
                    // downloaded.
                    if (LocalStorage.FileExists(LocalStorage.GetDestFilePath(file)))
                        file.Downloaded = true;
                    this.Files.Add(file);
                }

                // Resolves SeeAlso ids to documents in this payload; ids with no matching document
                // are skipped.
                foreach (Guid guid in doc.SeeAlso)
                {
                    var doc1 = Documents.FirstOrDefault(o => o.MetaDocumentID == guid);

                    if (doc1 != null)
                        doc.SeeAlsoDocuments.Add(doc1);
                }
            }
        }

        /// <summary>
        /// Returns -1 for any lookup failure: the root folder, an unknown id, or AddMyProperties
        /// not yet run.
        /// </summary>
        public int GetFolderSortOrder(Guid id)
        {
            try
            {
                return folderSortOrder[id];
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Depth-first numbering in visit order, starting at 1, with the root left unnumbered. E.g.
        /// root R with children A (which has child A1) and B gives A=1, A1=2, B=3, and paths R/A,
        /// R/A/A1 and R/B joined with the platform separator.
        /// </summary>
        void SetChildPathByParent (MetaFolder parentFolder)
        {
            foreach (var f in Folders.Where(f => f.MetaFolderRef == parentFolder.MetaFolderID))
            {
                f.Path = Path.Combine(parentFolder.Path, f.Title);
                folderSortOrder[f.MetaFolderID] = folderSortOrder.Count + 1;

                SetChildPathByParent(f);
            }
        }
    }

    public class MetaLanguage
    {
        public int MetaLanguageID { get; set; }
        public string LanguageName { get; set; }
        public string LanguageShort { get; set; }

        public override string ToString()
        {
            return LanguageName;
        }
    }

    public class MetaFolder
    {
        public Guid MetaFolderID { get; set; }
        public string Title { get; set; }

        public string Path { get; set; }

        public Guid? MetaFolderRef { get; set; }
    }

	public class MetaDocument
	{
		public Guid MetaDocumentID { get; set; }
		public string Title { get; set; }
        /// <summary>
        /// Title of the default file, falling back to the document's own Title when that file has
        /// none.
        /// </summary>
        public string PrincipalTitle
        {
            get
            {
                return GetDefaultDocument().Title  ?? Title;
            }
        }

		public string Extension { get; set; }
		public string Brief { get; set; }

		public Guid FolderRef { get; set; }

		public List<DocumentFile> Files { get; set; } = new List<DocumentFile>();
		/// <summary>
		/// Picks the first file matching the user's languages in preference order, else the 'en'
		/// file, else the first file; null when Files is empty.
		/// </summary>
		public DocumentFile GetDefaultDocument()
		{
            var settings = Helpers.GetSettings();

            if (settings != null)
            {
                foreach (MetaLanguage l in settings.MyLanguagesOrden)
                {
                    DocumentFile f = this.Files.FirstOrDefault(f3 => f3.LanguageRef == l.MetaLanguageID);

                    if (f != null)
                        return f;
                }
            }

            return Files.FirstOrDefault(f => f.LanguageShort == "en") ?? this.Files.FirstOrDefault(); // default the first one
		}

		public List<Guid> SeeAlso { get; set; } = new List<Guid>();
        [JsonIgnore]
        public List<MetaDocument> SeeAlsoDocuments { get; set; } = new List<MetaDocument>();

        [JsonIgnore]
        public bool HasSeeAlsoDocuments
        { get => SeeAlsoDocuments.Count > 0; }

        [JsonIgnore]
        public bool IsDownloaded
        {
            get => GetDefaultDocument().Downloaded;
        }

        [JsonIgnore]
        public int Revision
        {
            get
            {
                // Highest revision among the files; LINQ Max throws on an empty Files list.
                return Files.Select(f => f.Revision).Max();
            }
        }
    }
    public class DocumentFile : ModelBase
	{
		public Guid DocumentFileID { get; set; }
		public int LanguageRef { get; set; }
		public int Revision { get; set; }
		public string Title { get; set; }

        public string Brief { get; set; }

        public string FileCode { get; set; }
		public long? FileSize { get; set; }

        public DateTime LastModifiedUtc { get; set; }

        bool downloaded = false;

        /// <summary>
        /// Setting raises PropertyChanged even when the value is unchanged.
        /// </summary>
        [JsonIgnore]
		public bool Downloaded { get => downloaded; set { downloaded = value; OnPropertyChanged(); } }


        [JsonIgnore]
		public MetaDocument MetaDocumentObj { get; set; }

		[JsonIgnore]
		public string FolderPath { get; set; }

		[JsonIgnore]
		public string LanguageShort { get; set; }

        [JsonIgnore]
        public int FolderOrder { get; set; }

		public string InternalFileName()
		{
			return $"{MetaDocumentObj.MetaDocumentID}-{LanguageShort}-{Revision}{MetaDocumentObj.Extension}";
		}

		/// <summary>
		/// With Title 'Guide' the same values give 'Guide.en.pdf'; LocalStorage uses this name for
		/// the file on disk.
		/// </summary>
		public string VisualFileName()
		{
			return $"{MetaDocumentObj.Title}.{LanguageShort}{MetaDocumentObj.Extension}";
		}

        /// <summary>
        /// Position of this file's language in the user's preference list; 50 when there are no
        /// settings or the language is not listed, which places it after the listed languages when
        /// fewer than 50 are listed.
        /// </summary>
        public int GetIndexLanguage()
        {
            var settings = Helpers.GetSettings();

            if (settings != null)
            {
                List<MetaLanguage> languages = settings.MyLanguagesOrden;

                MetaLanguage l = languages.FirstOrDefault(l1 => l1.MetaLanguageID == LanguageRef);

                if (l == null)
                    return 50;

                return languages.IndexOf(l);
            }

            return 50;
        }

        public string MyTitleOrDefault
        {
            // Falls back to the document's principal title when this file has no title.
            get => Title ?? this.MetaDocumentObj.PrincipalTitle;
        }
    }

    public class AppSyncManager
    {
        public string id { get; set; }
    }
}
