/*
 * Reads commands from standard input, one per line, and drives the version control wrappers
 * through integer handles kept in per-type registries. Main sets Globals.rnd, which the registries
 * draw their handles from, and Globals.syncObj before reading anything. It then hands each
 * non-blank line, split on single spaces, to Run. Any exception is printed as "error: " plus its
 * message, and the loop goes on with the next line. The current connection, its version control
 * service and the chosen workspace live as handles in three static fields, with 0 meaning none
 * yet. Lists fetched for a command are registered only while they are printed and are released
 * before the command ends.
 */
using System;
using System.Linq;

using Microsoft.TeamFoundation.VersionControl.Client;

/// <summary>
/// Does the native side's part: sets Globals up, keeps each wrapper it receives in its registry and
/// works through the handle, one command a line on standard input.
/// </summary>
internal class Program
{
    /// <summary>
    /// Handles of the current connection and its version control service, which connect always sets
    /// together; both stay 0 until the first successful connect, since the registries never issue
    /// 0.
    /// </summary>
    static int _server;
    static int _versionControl;
    /// <summary>
    /// Handle of the workspace chosen by workspace or workspace-of; commands that act on a
    /// workspace fail until one is set.
    /// </summary>
    static int _workspace;

    static void Main()
    {
        Globals.rnd = new Random();
        Globals.syncObj = new object();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Skipped because a blank line would give an empty first word and be reported as an
            // unknown command.
            if (line.Trim() == "")
                continue;
            try
            {
                // Split(' ') keeps empty words where spaces repeat, so "map  a b" has an empty
                // word(1) and a shifted word(2).
                Run(line.Split(' '));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    static void Run(string[] words)
    {
        // Every word after the command: the paths of add, edit, delete and pending, or the words
        // of the check-in comment.
        string[] paths = words.Skip(1).ToArray();
        // Missing words read as "", so a command given too few words still runs with empty
        // arguments instead of failing on the index.
        Func<int, string> word = i => i < words.Length ? words[i] : "";
        switch (words[0])
        {
            case "connect":
                new TfCheckClient_managed();
                TfServer_managed connected = new TfServer_managed(word(1), word(2), word(3));
                // Authenticate runs before anything is registered, so a refused sign-in throws out
                // of Run and leaves the previous connection current.
                connected.Authenticate();
                int server = TfServerRegistry.Register(connected);
                int versionControl = VersionControlServerRegistry.AddVersionControlServer(TfServerRegistry.Lookup(server).GetVersionControlServer());
                // The old pair is released only after the new one is registered, and only when
                // there is one, so a failure above keeps the old connection in place.
                if (_server != 0)
                {
                    TfServerRegistry.remove(_server);
                    VersionControlServerRegistry.remove(_versionControl);
                }
                _server = server;
                _versionControl = versionControl;
                Console.WriteLine(VersionControl().AuthenticatedUser());
                break;
            case "workspace":
                SetWorkspace(VersionControl().GetWorkspace(word(1), word(2)));
                break;
            case "workspace-of":
                SetWorkspace(VersionControl().GetWorkspaceByPath(word(1)));
                break;
            case "workspaces":
                // The collection and each workspace in it get a handle only for this loop; both
                // are removed afterwards, so listing leaves no registry entries behind.
                int workspaces = TfWorkspacesRegistry.Register(VersionControl().QueryWorkspaces(word(1)));
                for (int i = 0; i < TfWorkspacesRegistry.Lookup(workspaces).Count(); i++)
                {
                    int workspace = TfWorkspaceRegistry.Register(TfWorkspacesRegistry.Lookup(workspaces).Get(i));
                    Console.WriteLine(TfWorkspaceRegistry.Lookup(workspace).Name() + " " + TfWorkspaceRegistry.Lookup(workspace).OwnerName());
                    TfWorkspaceRegistry.remove(workspace);
                }
                TfWorkspacesRegistry.remove(workspaces);
                break;
            case "map":
                Workspace().Map(word(1), word(2));
                break;
            case "server-item":
                Console.WriteLine(Workspace().GetServerItemForLocalItem(word(1)));
                break;
            case "add":
                // One path uses the single-path overload and any other count, zero included, uses
                // the array overload; edit and delete choose the same way.
                Console.WriteLine(paths.Length == 1 ? Workspace().PendAdd(paths[0]) : Workspace().PendAdd(paths));
                break;
            case "add-recursive":
                Console.WriteLine(Workspace().PendAddRecursive(word(1)));
                break;
            case "edit":
                Console.WriteLine(paths.Length == 1 ? Workspace().PendEdit(paths[0]) : Workspace().PendEdit(paths));
                break;
            case "lock":
                // Locks the one path through a recursive edit with LockLevel.CheckOut.
                Console.WriteLine(Workspace().PendEdit(new[] { word(1) }, RecursionType.Full, null, LockLevel.CheckOut));
                break;
            case "delete":
                Console.WriteLine(paths.Length == 1 ? Workspace().PendDelete(paths[0]) : Workspace().PendDelete(paths));
                break;
            case "undo":
                Console.WriteLine(Workspace().Undo(word(1)));
                break;
            case "pending":
                // No path asks for every pending change of the workspace, one path for the
                // single-path overload and more paths for the array overload.
                int pending = TfPendingChangesRegistry.Register(paths.Length == 0 ? Workspace().GetPendingChanges()
                    : paths.Length == 1 ? Workspace().GetPendingChanges(paths[0]) : Workspace().GetPendingChanges(paths));
                for (int i = 0; i < TfPendingChangesRegistry.Lookup(pending).Count(); i++)
                {
                    int change = TfPendingChangeRegistry.Register(TfPendingChangesRegistry.Lookup(pending).Get(i));
                    TfPendingChange_managed pendingChange = TfPendingChangeRegistry.Lookup(change);
                    Console.WriteLine(pendingChange.ChangeType() + " " + pendingChange.ChangeTypeName() + " " + pendingChange.FileName());
                    TfPendingChangeRegistry.remove(change);
                }
                TfPendingChangesRegistry.remove(pending);
                break;
            case "checkin":
                // Checks in every pending change of the workspace, whatever paths are given; the
                // remaining words, rejoined with single spaces, form the comment, so "checkin fix
                // the build" gives "fix the build".
                int changes = TfPendingChangesRegistry.Register(Workspace().GetPendingChanges());
                Console.WriteLine(Workspace().CheckIn(TfPendingChangesRegistry.Lookup(changes), String.Join(" ", paths)));
                TfPendingChangesRegistry.remove(changes);
                break;
            case "revision":
                Console.WriteLine(Workspace().GetCurrentRevisionNum(word(1)));
                break;
            case "exists":
                Console.WriteLine(VersionControl().ServerItemExists(word(1)));
                break;
            case "get":
                Workspace().Get();
                break;
            case "get-all":
                Workspace().GetSpecial(word(1));
                break;
            case "get-dated":
                // DateTime.Parse sees only word(2), so the date must contain no spaces; an
                // unparsable date throws and is printed as an error.
                Workspace().GetDated(word(1), DateTime.Parse(word(2)));
                break;
            case "history":
                int history = ChangesetsRegistry.AddChangesets(VersionControl().QueryHistory(word(1)));
                // The changesets are walked with MoveNext and Current on the registered
                // enumerator, and each one is registered only while its line is printed; the date
                // uses the round-trip "o" format.
                while (ChangesetsRegistry.GetChangesets(history).MoveNext())
                {
                    int changeset = ChangesetRegistry.AddChangeset(ChangesetsRegistry.GetChangesets(history).Current());
                    TfChangeset_managed found = ChangesetRegistry.GetChangeset(changeset);
                    Console.WriteLine(found.Revision() + " " + found.Author() + " " + found.CreationDate().ToString("o") + " " + found.Comment());
                    ChangesetRegistry.remove(changeset);
                }
                ChangesetsRegistry.remove(history);
                break;
            case "label":
                VersionControl().CreateLabel(word(1), word(2));
                break;
            case "labels":
                int labels = TfLabelsRegistry.Register(VersionControl().QueryLabels(word(1)));
                for (int i = 0; i < TfLabelsRegistry.Lookup(labels).Count(); i++)
                {
                    int label = TfLabelRegistry.Register(TfLabelsRegistry.Lookup(labels).Get(i));
                    TfLabel_managed labelled = TfLabelRegistry.Lookup(label);
                    Console.WriteLine(labelled.Name() + " " + labelled.Comment() + " " + labelled.ModifiedDate().ToString("o")
                        + (words.Length > 2 ? " " + labelled.RequestChangesetId(word(2)) : ""));
                    TfLabelRegistry.remove(label);
                }
                TfLabelsRegistry.remove(labels);
                break;
            case "unlabel":
                VersionControl().RemoveLabel(word(1), word(2));
                break;
            case "get-labeled":
                Workspace().GetLabeled(word(1), word(2), word(3));
                break;
            case "branch":
                Console.WriteLine(Workspace().PendBranch(word(1), word(2)));
                break;
            case "branch-label":
                Console.WriteLine(Workspace().PendBranchLabel(word(1), word(2), word(3), word(4), true));
                break;
            case "tree":
                // PrintBranches releases the handle of the collection it is given, so nothing is
                // removed here.
                PrintBranches(BranchTreeItemsRegistry.AddBranchTreeItems(VersionControl().GetBranchTree(word(1))), 0);
                break;
            default:
                // Main catches this and prints "error: unknown command" followed by the word.
                throw new ArgumentException("unknown command " + words[0]);
        }
    }

    /// <summary>
    /// Prints each tree item, indented by depth, with the item it was branched from below the root,
    /// and releases the handle.
    /// </summary>
    static void PrintBranches(int items, int depth)
    {
        // Count and Get go through the registry on each pass; the collection handle is removed
        // only after the loop.
        for (int i = 0; i < BranchTreeItemsRegistry.GetBranchTreeItems(items).Count(); i++)
        {
            int item = BranchTreeItemRegistry.AddBranchTreeItem(BranchTreeItemsRegistry.GetBranchTreeItems(items).Get(i));
            TfBranchTreeItem_managed branch = BranchTreeItemRegistry.GetBranchTreeItem(item);
            // Each level indents by two spaces; with the tree from the branch tests, the dev line
            // reads "  $/Proj/dev 3 from " followed by its source item and changeset 2.
            string line = new string(' ', 2 * depth) + Describe(ItemRegistry.AddItem(branch.ToItem()));
            if (depth > 0)
                line += " from " + Describe(ItemRegistry.AddItem(branch.FromItem()));
            Console.WriteLine(line);
            // Each child collection is registered here and released by the recursive call; an
            // item's handle is released only after its children are printed, so one item handle
            // per depth is held.
            PrintBranches(BranchTreeItemsRegistry.AddBranchTreeItems(branch.Children()), depth + 1);
            BranchTreeItemRegistry.remove(item);
        }
        BranchTreeItemsRegistry.remove(items);
    }

    /// <summary>
    /// Takes over a fresh item handle and releases it once the server path and changeset id are
    /// read.
    /// </summary>
    static string Describe(int item)
    {
        string described = ItemRegistry.GetItem(item).ServerItem() + " " + ItemRegistry.GetItem(item).ChangesetId();
        ItemRegistry.remove(item);
        return described;
    }

    static TfVersionControlServer_managed VersionControl()
    {
        // Before a connect the field is 0, a handle never issued, so the lookup throws and the
        // command ends as an error.
        return VersionControlServerRegistry.GetVersionControlServer(_versionControl);
    }

    static TfWorkspace_managed Workspace()
    {
        return TfWorkspaceRegistry.Lookup(_workspace);
    }

    static void SetWorkspace(TfWorkspace_managed workspace)
    {
        // The old workspace handle is released first so that switching workspaces leaves no entry
        // behind; 0 means none was set.
        if (_workspace != 0)
            TfWorkspaceRegistry.remove(_workspace);
        _workspace = TfWorkspaceRegistry.Register(workspace);
        Console.WriteLine(workspace.Name() + " " + workspace.OwnerName());
    }
}
