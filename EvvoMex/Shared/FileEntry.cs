using System;
using System.IO;
using System.Collections.Generic;
using Xamarin.Forms;
using EvvoMex.Shared;
using System.Linq;
using System.Net.Http;

/// <summary>
/// File List Models
/// </summary>
namespace EvvoMex.Shared
{
    public class FileEntry
    {
        /// <summary>
        /// The unique identifier specific to this file, eg 'Communities vs Clusters.pdf|en|3'
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The file name without any folder information or file extension.
        /// eg. 'Communities vs Clusters'
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Stored as separate segments and joined with the platform separator through BasePath.
        /// </summary>
        public List<string> BaseFolderList { get; set; } = new List<string>();

        internal string BasePath
        {
            get => Path.Combine(BaseFolderList.ToArray());

            // A null or empty value clears the list, and the getter then returns an empty string.
            set
            {
                BaseFolderList = new List<string>();

                if (!String.IsNullOrEmpty(value))
                    BaseFolderList = new List<string>(value.Split(Path.DirectorySeparatorChar));
            }
        }

        /// <summary>
        /// The size of the file in bytes or null if unknown.
        /// </summary>
        public long? FileSize { get; set; }

        /// <summary>
        /// The last modified date of the file or null if unknown.
        /// </summary>
        public DateTime? LastModified { get; set; }

        public string Sha1 { get; set; }

        public int Revision { get; set; }

        /// <summary>
        /// Compares ID, BasePath and FileName. The hash uses only ID, which is consistent because
        /// equal entries always share their ID.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (!(obj is FileEntry item))
                return false;

            return item.ID == this.ID && item.BasePath == this.BasePath && item.FileName == this.FileName;
        }

        public override int GetHashCode()
        {
            return ("FileEntry:" + this.ID).GetHashCode();
        }

        /// <summary>
        /// Copies everything from f except Revision, which comes from the argument instead of
        /// f.Revision.
        /// </summary>
        internal void UpdateValues(FileEntry f, int revision)
        {
            this.ID = f.ID;

            this.FileName = f.FileName;
            this.BasePath = f.BasePath;
            this.FileSize = f.FileSize;
            this.LastModified = f.LastModified;
            this.Sha1 = f.Sha1;
            this.Revision = revision;
        }
    }
}
