// Stand-in for the Team Foundation client's version control service, working on the in-process
// server of its connection's URL.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Microsoft.TeamFoundation.Client;

namespace Microsoft.TeamFoundation.VersionControl.Client
{
    public class VersionControlServer
    {
        readonly TeamFoundationServer _server;

        internal VersionControlServer(TeamFoundationServer server, ServerStore store)
        {
            _server = server;
            Store = store;
        }

        internal ServerStore Store { get; }

        public event ExceptionEventHandler NonFatalError;

        public string AuthenticatedUser
        {
            get { return _server.UserName; }
        }

        internal void OnNonFatalError(string message)
        {
            if (NonFatalError != null)
                NonFatalError(this, new ExceptionEventArgs(new Failure(message)));
        }

        /// <summary>
        /// Creates the workspace on the first request, since there is no other way to make one.
        /// </summary>
        public Workspace GetWorkspace(string workspaceName, string workspaceOwner)
        {
            Workspace workspace = Store.Workspaces.FirstOrDefault(w => w.Name == workspaceName && w.OwnerName == workspaceOwner);
            // The library throws WorkspaceNotFoundException when no workspace has this name and
            // owner; here a new one is added instead.
            if (workspace == null)
                Store.Workspaces.Add(workspace = new Workspace(this, workspaceName, workspaceOwner));
            return workspace.For(this);
        }

        public Workspace GetWorkspace(string localPath)
        {
            Workspace workspace = Store.Workspaces.FirstOrDefault(w => w.ServerItem(localPath) != null);
            if (workspace == null)
                throw new InvalidOperationException("No workspace maps " + localPath);
            return workspace.For(this);
        }

        public Workspace[] QueryWorkspaces(string workspaceName, string workspaceOwner, string computer)
        {
            return Store.Workspaces.Where(w => (workspaceName == null || w.Name == workspaceName)
                && (workspaceOwner == null || w.OwnerName == workspaceOwner)
                && (computer == null || w.Computer == computer)).Select(w => w.For(this)).ToArray();
        }

        string ServerPath(string path)
        {
            return path.StartsWith("$/") ? path : GetWorkspace(path).GetServerItemForLocalItem(path);
        }

        public bool ServerItemExists(string path, ItemType itemType)
        {
            string item = ServerPath(path);
            return Store.Find(item, RecursionType.Full).Any(i => Store.Exists(i, Int32.MaxValue)
                && (itemType == ItemType.Any || (i == item && Store.IsFile(i))));
        }

        /// <summary>
        /// The changesets that changed the item, newest first.
        /// </summary>
        public IEnumerable QueryHistory(string path, VersionSpec version, int deletionId, RecursionType recursion, string user,
            VersionSpec versionFrom, VersionSpec versionTo, int maxCount, bool includeChanges, bool slotMode)
        {
            // version, deletionId, includeChanges and slotMode are ignored here; the library
            // applies them and, with includeChanges, fills each changeset's Changes.
            string item = ServerPath(path);
            int from = versionFrom.Bound(Store, item);
            int to = versionTo.Bound(Store, item);
            HashSet<int> changed = new HashSet<int>(Store.Find(item, recursion).SelectMany(i => Store.Items[i]).Select(v => v.Changeset));
            return Store.Changesets.Where(c => changed.Contains(c.ChangesetId) && c.ChangesetId >= from && c.ChangesetId <= to
                && (user == null || c.Committer == user)).Reverse().Take(maxCount).ToArray();
        }

        public void CreateLabel(VersionControlLabel label, LabelItemSpec[] itemSpecs, LabelChildOption childOption)
        {
            List<Item> items = new List<Item>();
            foreach (LabelItemSpec spec in itemSpecs)
            {
                string path = ServerPath(spec.ItemSpec.Item);
                if (label.Scope == null)
                    label.Scope = String.Join("/", path.Split('/').Take(2));
                items.AddRange(Store.ExistingAt(path, spec.ItemSpec.Recursion, spec.Version).Select(e => new Item(e.Key, e.Value)));
            }
            if (childOption == LabelChildOption.Fail && Store.Labels.Any(l => l.Name == label.Name && l.Scope == label.Scope))
                throw new InvalidOperationException("The label " + label.Name + " already exists in " + label.Scope);
            if (label.OwnerName == null)
                label.OwnerName = AuthenticatedUser;
            label.Items = items.ToArray();
            label.LastModifiedDate = DateTime.Now;
            Store.Labels.Add(label);
        }

        public VersionControlLabel[] QueryLabels(string labelName, string labelScope, string owner, bool includeItems)
        {
            return Store.Labels.Where(l => (labelName == null || l.Name == labelName)
                && (labelScope == null || ServerStore.Relative(l.Scope, labelScope) != null)
                && (owner == null || l.OwnerName == owner))
                .Select(l => includeItems ? l : new VersionControlLabel(this, l.Name, l.OwnerName, l.Scope, l.Comment) { LastModifiedDate = l.LastModifiedDate })
                .ToArray();
        }

        public void DeleteLabel(string labelName, string labelScope)
        {
            Store.Labels.Remove(Store.Label(labelName, labelScope));
        }

        /// <summary>
        /// For each spec, the root of the item's branch family, with every branch below it.
        /// </summary>
        public BranchHistoryTreeItem[][] GetBranchHistory(ItemSpec[] itemSpecs, VersionSpec version)
        {
            // version is ignored here; the library reads the branch history at that version.
            return itemSpecs.Select(spec =>
            {
                string root = ServerPath(spec.Item);
                Item from;
                while (Store.BranchedFrom.TryGetValue(root, out from))
                    root = from.ServerItem;
                return new[] { BranchTree(root, null, null) };
            }).ToArray();
        }

        BranchHistoryTreeItem BranchTree(string item, BranchHistoryTreeItem parent, Item from)
        {
            BranchHistoryTreeItem tree = new BranchHistoryTreeItem { Parent = parent, Relative = new BranchRelative { BranchFromItem = from, BranchToItem = new Item(item, Store.CreatedIn(item)) } };
            foreach (KeyValuePair<string, Item> branch in Store.BranchedFrom.Where(b => b.Value.ServerItem == item))
                tree.ChildItems.Add(BranchTree(branch.Key, tree, branch.Value));
            return tree;
        }
    }
}
