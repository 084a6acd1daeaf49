/*
 * A recursive folder tree node: a name, a summary flag, its documents and child folders of the
 * same type.
 */
using System;
using System.Collections.Generic;
using EvvoMex.Shared.V2;

namespace EvvoMex.Shared.V2
{
    public class FOMFolder
    {
        public bool Summary { get; set; }

        public string Name { get; set; } = "";

        public List<MetaDocument> Documents { get; set; } = new List<MetaDocument>();

        public List<FOMFolder> SubFolders { get; set; } = new List<FOMFolder>();
    }
}
