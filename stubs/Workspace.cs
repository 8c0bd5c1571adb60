// Stand-in for the Team Foundation client's workspace: mappings of server folders to local folders,
// the version of each item on local disk, and pending changes. A workspace lives on the in-process
// server, so every connection to it sees the same one.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class Workspace
    {
        VersionControlServer _server;
        /// <summary>
        /// Local folder by server folder.
        /// </summary>
        readonly Dictionary<string, string> _mappings = new Dictionary<string, string>();
        /// <summary>
        /// The changeset of each item's copy on local disk.
        /// </summary>
        readonly Dictionary<string, int> _local = new Dictionary<string, int>();
        readonly List<PendingChange> _pending = new List<PendingChange>();

        internal Workspace(VersionControlServer server, string name, string owner)
        {
            _server = server;
            Name = name;
            OwnerName = owner;
        }

        public string Name { get; }
        public string OwnerName { get; }
        internal string Computer { get; } = Environment.MachineName;

        ServerStore Store
        {
            get { return _server.Store; }
        }

        /// <summary>
        /// This workspace got through another connection: the same mappings, local versions and
        /// pending changes, with failures raised on that connection's service.
        /// </summary>
        internal Workspace For(VersionControlServer server)
        {
            Workspace workspace = (Workspace)MemberwiseClone();
            workspace._server = server;
            return workspace;
        }

        public void Map(string serverPath, string localPath)
        {
            _mappings[serverPath] = Path.TrimEndingDirectorySeparator(Path.GetFullPath(localPath));
        }

        /// <summary>
        /// A server path as it is, or the server path of a mapped local path; null for an unmapped one.
        /// </summary>
        internal string ServerItem(string path)
        {
            if (path.StartsWith("$/"))
                return path;
            string local = Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));
            foreach (KeyValuePair<string, string> mapping in _mappings)
            {
                string relative = ServerStore.Relative(local, mapping.Value);
                if (relative != null)
                    return ServerStore.Join(mapping.Key, relative);
            }
            return null;
        }

        string LocalItem(string item)
        {
            foreach (KeyValuePair<string, string> mapping in _mappings)
            {
                string relative = ServerStore.Relative(item, mapping.Key);
                if (relative != null)
                    return ServerStore.Join(mapping.Value, relative);
            }
            return null;
        }

        public string GetServerItemForLocalItem(string localItem)
        {
            string item = ServerItem(localItem);
            if (item == null)
                throw new InvalidOperationException(localItem + " is not mapped in workspace " + Name);
            return item;
        }

        /// <summary>
        /// The server path of a mapped path; otherwise the failure is raised and the result is null.
        /// </summary>
        string Resolve(string path)
        {
            string item = ServerItem(path);
            if (item != null && LocalItem(item) != null)
                return item;
            _server.OnNonFatalError(path + " is not mapped in workspace " + Name);
            return null;
        }

        static void WriteLocal(string local, byte[] content)
        {
            if (content == null)
            {
                Directory.CreateDirectory(local);
                return;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, content);
        }

        /// <summary>
        /// Removes a file, or a folder that is empty.
        /// </summary>
        static void RemoveLocal(string local)
        {
            if (File.Exists(local))
                File.Delete(local);
            else if (Directory.Exists(local) && !Directory.EnumerateFileSystemEntries(local).Any())
                Directory.Delete(local);
        }

        int Pend(string item, ChangeType changeType, LockLevel lockLevel, string source = null, int sourceVersion = 0)
        {
            Workspace holder = Store.Workspaces.FirstOrDefault(w => w._pending != _pending
                && w._pending.Any(c => c.ServerItem == item && c.LockLevel != LockLevel.None));
            if (holder != null)
            {
                _server.OnNonFatalError(item + " is locked by workspace " + holder.Name + " of " + holder.OwnerName);
                return 0;
            }
            // A second change on an item that already has a pending change is dropped here and
            // counted as 0, unlike the client, which can combine them into one pending change such
            // as a rename with an edit.
            if (_pending.Any(c => c.ServerItem == item))
                return 0;
            if (lockLevel != LockLevel.None)
                changeType |= ChangeType.Lock;
            _pending.Add(new PendingChange { ServerItem = item, ChangeType = changeType, LockLevel = lockLevel, SourceServerItem = source, SourceVersion = sourceVersion });
            return 1;
        }

        public int PendAdd(string path)
        {
            return PendAdd(new[] { path }, false);
        }

        public int PendAdd(string[] paths)
        {
            return PendAdd(paths, false);
        }

        public int PendAdd(string path, bool recursive)
        {
            return PendAdd(new[] { path }, recursive);
        }

        int PendAdd(string[] paths, bool recursive)
        {
            int count = 0;
            foreach (string path in paths)
            {
                string item = Resolve(path);
                if (item == null)
                    continue;
                string local = LocalItem(item);
                if (!File.Exists(local) && !Directory.Exists(local))
                {
                    _server.OnNonFatalError(path + " is not on local disk");
                    continue;
                }
                IEnumerable<string> locals = new[] { local };
                if (recursive && Directory.Exists(local))
                    locals = locals.Concat(Directory.EnumerateFileSystemEntries(local, "*", SearchOption.AllDirectories));
                foreach (string added in locals.Select(ServerItem))
                {
                    if (!Store.Exists(added, Int32.MaxValue))
                        count += Pend(added, ChangeType.Add, LockLevel.None);
                }
            }
            return count;
        }

        public int PendEdit(string path)
        {
            return PendEdit(new[] { path });
        }

        public int PendEdit(string[] paths)
        {
            return PendEdit(paths, RecursionType.None, null, LockLevel.None);
        }

        /// <summary>
        /// The fileType argument is ignored in this stub, unlike the client, which sets that file
        /// type on the items it pends an edit for.
        /// </summary>
        public int PendEdit(string[] paths, RecursionType recursion, string fileType, LockLevel lockLevel)
        {
            return PendOnServerItems(paths, recursion, ChangeType.Edit, lockLevel);
        }

        public int PendDelete(string path)
        {
            return PendDelete(new[] { path });
        }

        public int PendDelete(string[] paths)
        {
            return PendOnServerItems(paths, RecursionType.Full, ChangeType.Delete, LockLevel.None);
        }

        /// <summary>
        /// Pends an edit of each file, or a delete of each item, that is on the server at or below the
        /// paths; a pended delete removes the local copy.
        /// </summary>
        int PendOnServerItems(string[] paths, RecursionType recursion, ChangeType changeType, LockLevel lockLevel)
        {
            int count = 0;
            foreach (string path in paths)
            {
                string item = Resolve(path);
                if (item == null)
                    continue;
                List<string> items = Store.Find(item, recursion).Where(i => Store.Exists(i, Int32.MaxValue)
                    && (changeType == ChangeType.Delete || Store.IsFile(i))).ToList();
                if (items.Count == 0)
                    _server.OnNonFatalError(item + " is not on the server");
                foreach (string pended in items.OrderByDescending(i => i, StringComparer.Ordinal))
                {
                    int pendedCount = Pend(pended, changeType, lockLevel);
                    if (pendedCount > 0 && changeType == ChangeType.Delete)
                        RemoveLocal(LocalItem(pended));
                    count += pendedCount;
                }
            }
            return count;
        }

        /// <summary>
        /// Pends a branch of the source item and everything below it, at the version, to the target.
        /// Each item is branched from the last changeset of the source at or below it.
        /// </summary>
        public int PendBranch(string sourcePath, string targetPath, VersionSpec version, LockLevel lockLevel, bool updateDisk)
        {
            string source = Resolve(sourcePath);
            string target = Resolve(targetPath);
            if (source == null || target == null)
                return 0;
            Dictionary<string, int> sources = Store.ExistingAt(source, RecursionType.Full, version);
            if (sources.Count == 0)
            {
                _server.OnNonFatalError(source + " is not on the server");
                return 0;
            }
            sources[source] = sources.Values.Max();
            int count = 0;
            foreach (string item in sources.Keys)
            {
                int sourceVersion = sources.Where(s => ServerStore.Relative(s.Key, item) != null).Max(s => s.Value);
                string branched = ServerStore.Join(target, ServerStore.Relative(item, source));
                int pendedCount = Pend(branched, ChangeType.Branch, lockLevel, item, sourceVersion);
                if (pendedCount > 0 && updateDisk)
                    WriteLocal(LocalItem(branched), BranchedContent(item, sourceVersion));
                count += pendedCount;
            }
            return count;
        }

        byte[] BranchedContent(string source, int sourceVersion)
        {
            ItemVersion version = Store.VersionAt(source, sourceVersion);
            return version == null ? null : version.Content;
        }

        public PendingChange[] GetPendingChanges()
        {
            return _pending.ToArray();
        }

        public PendingChange[] GetPendingChanges(string item, RecursionType recursion)
        {
            return GetPendingChanges(new[] { item }, recursion);
        }

        public PendingChange[] GetPendingChanges(string[] items, RecursionType recursion)
        {
            List<string> paths = items.Select(GetServerItemForLocalItem).ToList();
            return _pending.Where(c => paths.Any(p => ServerStore.Matches(c.ServerItem, p, recursion))).ToArray();
        }

        /// <summary>
        /// Drops the pending changes at or below the path; an undone edit or delete gets the
        /// workspace's version back on disk.
        /// </summary>
        public int Undo(string path)
        {
            string item = Resolve(path);
            if (item == null)
                return 0;
            List<PendingChange> undone = _pending.Where(c => ServerStore.Relative(c.ServerItem, item) != null).ToList();
            foreach (PendingChange change in undone.OrderBy(c => c.ServerItem, StringComparer.Ordinal))
            {
                _pending.Remove(change);
                int version;
                if ((change.ChangeType & (ChangeType.Edit | ChangeType.Delete)) != 0 && _local.TryGetValue(change.ServerItem, out version))
                    WriteLocal(LocalItem(change.ServerItem), Store.VersionAt(change.ServerItem, version).Content);
            }
            return undone.Count;
        }

        /// <summary>
        /// Checks in those of the changes that are pending here as one new changeset; 0 when there
        /// are none.
        /// </summary>
        public int CheckIn(PendingChange[] changes, string comment)
        {
            List<PendingChange> checkedIn = changes.Where(_pending.Contains).ToList();
            if (checkedIn.Count == 0)
                return 0;
            int changeset = Store.AddChangeset(_server.AuthenticatedUser, comment).ChangesetId;
            foreach (PendingChange change in checkedIn)
            {
                string local = LocalItem(change.ServerItem);
                ItemVersion version = new ItemVersion { Changeset = changeset };
                if ((change.ChangeType & ChangeType.Delete) != 0)
                {
                    version.Content = Store.VersionAt(change.ServerItem, Int32.MaxValue).Content;
                    version.Deleted = true;
                    _local.Remove(change.ServerItem);
                }
                else
                {
                    if ((change.ChangeType & ChangeType.Branch) != 0)
                    {
                        version.Content = BranchedContent(change.SourceServerItem, change.SourceVersion);
                        Store.BranchedFrom[change.ServerItem] = new Item(change.SourceServerItem, change.SourceVersion);
                    }
                    else if (File.Exists(local))
                        version.Content = File.ReadAllBytes(local);
                    if (File.Exists(local) || Directory.Exists(local))
                        _local[change.ServerItem] = changeset;
                }
                Store.AddVersion(change.ServerItem, version);
                _pending.Remove(change);
            }
            return changeset;
        }

        /// <summary>
        /// Only VersionLocal is set in this stub, and deletedState is ignored; the client's
        /// ExtendedItem also carries the latest version, the pending change type, the local item
        /// and more. Any itemType other than Any keeps files only here, so ItemType.Folder gives
        /// files, unlike the client, which gives folders for it.
        /// </summary>
        public ExtendedItem[][] GetExtendedItems(ItemSpec[] itemSpecs, DeletedState deletedState, ItemType itemType)
        {
            return itemSpecs.Select(spec => Store.Find(GetServerItemForLocalItem(spec.Item), spec.Recursion)
                .Where(item => itemType == ItemType.Any || Store.IsFile(item))
                .Select(item => new ExtendedItem { VersionLocal = _local.TryGetValue(item, out int version) ? version : 0 })
                .ToArray()).ToArray();
        }

        /// <summary>
        /// This Get and the one below return nothing in this stub, unlike the client, whose Get
        /// gives a GetStatus with counts of the operations and failures.
        /// </summary>
        public void Get()
        {
            foreach (string serverFolder in _mappings.Keys.ToList())
                Get(new GetRequest(serverFolder, RecursionType.Full, VersionSpec.Latest), GetOptions.None);
        }

        /// <summary>
        /// Brings each item at or below the request's path to the version that it names, or takes
        /// it off disk where it has none; without GetAll an item already at that version is left alone.
        /// </summary>
        public void Get(GetRequest request, GetOptions options)
        {
            string path = GetServerItemForLocalItem(request.ItemSpec.Item);
            foreach (string item in Store.Find(path, request.ItemSpec.Recursion).OrderByDescending(i => i, StringComparer.Ordinal))
            {
                string local = LocalItem(item);
                if (local == null)
                    continue;
                ItemVersion version = Store.VersionAt(item, request.Version.Bound(Store, item));
                int localVersion;
                if (version == null || version.Deleted)
                {
                    RemoveLocal(local);
                    _local.Remove(item);
                }
                else if ((options & GetOptions.GetAll) != 0 || !_local.TryGetValue(item, out localVersion) || localVersion != version.Changeset)
                {
                    WriteLocal(local, version.Content);
                    _local[item] = version.Changeset;
                }
            }
        }
    }
}
