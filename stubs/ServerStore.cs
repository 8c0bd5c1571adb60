// Stand-in for the Team Foundation server: the data of one in-process server, shared by every
// connection to its URL. Each item is kept by server path with its versions by changeset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    internal class ItemVersion
    {
        public int Changeset;
        /// <summary>
        /// The file's bytes; null for a folder.
        /// </summary>
        public byte[] Content;
        public bool Deleted;
    }

    internal class ServerStore
    {
        static readonly Dictionary<string, ServerStore> _stores = new Dictionary<string, ServerStore>();

        public readonly Dictionary<string, List<ItemVersion>> Items = new Dictionary<string, List<ItemVersion>>();
        public readonly List<Changeset> Changesets = new List<Changeset>();
        public readonly List<VersionControlLabel> Labels = new List<VersionControlLabel>();
        /// <summary>
        /// Each branched item, with the item and changeset it was branched from.
        /// </summary>
        public readonly Dictionary<string, Item> BranchedFrom = new Dictionary<string, Item>();
        public readonly List<Workspace> Workspaces = new List<Workspace>();

        public static ServerStore For(string url)
        {
            lock (_stores)
            {
                ServerStore store;
                if (!_stores.TryGetValue(url, out store))
                    _stores.Add(url, store = new ServerStore());
                return store;
            }
        }

        /// <summary>
        /// The part of path below root: "" for root itself, null when path is not at or below root.
        /// </summary>
        public static string Relative(string path, string root)
        {
            if (path == root)
                return "";
            string prefix = root.EndsWith("/") ? root : root + "/";
            return path.StartsWith(prefix, StringComparison.Ordinal) ? path.Substring(prefix.Length) : null;
        }

        public static string Join(string root, string relative)
        {
            return relative == "" ? root : root.TrimEnd('/') + "/" + relative;
        }

        public static bool Matches(string path, string root, RecursionType recursion)
        {
            return recursion == RecursionType.Full ? Relative(path, root) != null : path == root;
        }

        public List<string> Find(string path, RecursionType recursion)
        {
            return Items.Keys.Where(item => Matches(item, path, recursion)).ToList();
        }

        /// <summary>
        /// The item's last version at or before the changeset; null where it has none.
        /// </summary>
        public ItemVersion VersionAt(string item, int changeset)
        {
            List<ItemVersion> versions;
            return Items.TryGetValue(item, out versions) ? versions.LastOrDefault(v => v.Changeset <= changeset) : null;
        }

        public bool Exists(string item, int changeset)
        {
            ItemVersion version = VersionAt(item, changeset);
            return version != null && !version.Deleted;
        }

        /// <summary>
        /// The changeset of each item at the path, or below it with RecursionType.Full, that exists at
        /// the version.
        /// </summary>
        public Dictionary<string, int> ExistingAt(string path, RecursionType recursion, VersionSpec version)
        {
            Dictionary<string, int> existing = new Dictionary<string, int>();
            foreach (string item in Find(path, recursion))
            {
                ItemVersion itemVersion = VersionAt(item, version.Bound(this, item));
                if (itemVersion != null && !itemVersion.Deleted)
                    existing.Add(item, itemVersion.Changeset);
            }
            return existing;
        }

        public bool IsFile(string item)
        {
            return Items[item][0].Content != null;
        }

        /// <summary>
        /// The changeset that first created the item or anything below it.
        /// </summary>
        public int CreatedIn(string item)
        {
            return Find(item, RecursionType.Full).Select(i => Items[i][0].Changeset).DefaultIfEmpty(0).Min();
        }

        public Changeset AddChangeset(string committer, string comment)
        {
            Changeset changeset = new Changeset(Changesets.Count + 1, committer, comment, DateTime.Now);
            Changesets.Add(changeset);
            return changeset;
        }

        public void AddVersion(string item, ItemVersion version)
        {
            if (!Items.ContainsKey(item))
                Items.Add(item, new List<ItemVersion>());
            Items[item].Add(version);
        }

        public VersionControlLabel Label(string name, string scope)
        {
            VersionControlLabel label = Labels.FirstOrDefault(l => l.Name == name && (scope == null || l.Scope == scope));
            if (label == null)
                throw new InvalidOperationException("No label " + name + " in " + scope);
            return label;
        }
    }
}
