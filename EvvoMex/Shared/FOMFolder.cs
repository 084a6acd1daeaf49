/*
 * Mutable tree node for a folder: its name and full path, its file entries, and child folders of
 * the same type.
 */
using System.Collections.Generic;

namespace EvvoMex.Shared
{
    public class FOMFolder
    {
        public string Name { get; set; } = "";

        public string FullPath { get; set; } = "";

        public List<FileEntry> Entries { get; set; } = new List<FileEntry>();

        public List<FOMFolder> SubFolders { get; set; } = new List<FOMFolder>();

        public bool Summary { get; set; }
    }
}
