/*
 * A list of SDK pages with a linear lookup that returns the first page whose attached file has the
 * given hash, or null.
 */
using System.Collections.Generic;
using ObdaLin.Connect.SDK.Client.OM;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.OM
{
    public class Pages : List<Page>
    {
        public Page GetHash(string hash)
        {
            for (int i = 0; i < Count; i++)
            {
                // Pages with no file are skipped rather than dereferenced.
                if (this[i].file != null && this[i].file.hash == hash)
                    return this[i];
            }

            return null;
        }
    }
}
