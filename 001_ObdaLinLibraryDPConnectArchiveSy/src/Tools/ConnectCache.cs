/*
 * Keeps a list of folder cache entries, each pairing a Connect folder with its lowercased path,
 * group and type, its documents and a bind flag. Entries are found either by folder with == or by
 * path, group and type without regard to case.
 */
using System;
using System.Collections.Generic;
using ObdaLin.Connect.SDK.Client.OM;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Tools
{
    public class ConnectCache : List<ConnectCache.FolderCache>
    {
        public FolderCache Get(Folder folder)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].folder == folder)
                    return this[i];
            }

            return null;
        }

        public FolderCache Get(string path, string group, int type)
        {
            // A null path throws here, and the path is lowercased so it matches the lowercased
            // values stored by the FolderCache constructor.
            path = path.ToLowerInvariant();

            if (string.IsNullOrEmpty(group) == false)
                group = group.ToLowerInvariant();

            // An entry matches when its path and type are equal and either both groups are empty
            // or both are set and equal. Example: Get("Sales", null, 4) skips an entry stored with
            // group "x" and returns one with no group.
            for (int i = 0; i < Count; i++)
            {
                if (this[i].path.CompareTo(path) == 0 && this[i].type == type)
                {
                    if (string.IsNullOrEmpty(group) == false)
                    {
                        if (string.IsNullOrEmpty(this[i].group))
                            continue;

                        if (group.CompareTo(this[i].group) != 0)
                            continue;
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(this[i].group) == false)
                            continue;
                    }

                    return this[i];
                }
            }

            return null;
        }

        public class FolderCache
        {
            public string path;
            public string group;
            public int type;
            public Folder folder;
            public List<Document> documents;
            public bool is_bind;

            /// <summary>
            /// The path and group are lowercased so that Get compares like with like. A null group
            /// stays null, and is_bind starts false with an empty documents list.
            /// </summary>
            public FolderCache(string path, string group, int type, Folder folder)
            {
                this.path = path.ToLowerInvariant();

                if (string.IsNullOrEmpty(group) == false)
                    this.group = group.ToLowerInvariant();

                this.type = type;
                this.folder = folder;
                this.documents = new List<Document>();
                this.is_bind = false;
            }
        }
    }
}
