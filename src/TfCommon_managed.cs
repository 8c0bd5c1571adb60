/*
 * Wraps Team Foundation version control client objects in small classes whose methods take and
 * return ints, strings, dates or other wrappers, and keeps several static registries that map int
 * handles to wrapper objects. A session starts at TfServer_managed, which authenticates and yields
 * a TfVersionControlServer_managed; that gives workspaces, history, labels and branch trees, each
 * wrapped again. Arrays are read through Count and Get(index), and history through MoveNext and
 * Current. Every registry shares the one lock object and the one random generator in Globals, so
 * those two fields must be set before any registry call.
 */
using System;
using System.Collections;
using System.Net;

using Microsoft.TeamFoundation.Client;
using Microsoft.TeamFoundation.VersionControl.Client;

/// <summary>
/// Each accessor reads the wrapped PendingChange at call time, so nothing is copied here.
/// </summary>
internal class TfPendingChange_managed
{
    PendingChange _change;
    public TfPendingChange_managed(PendingChange pendingChange)
    {
        _change = pendingChange;
    }
    public int ChangeType()
    {
        // Casts the flags enum to its integer value, so a change with several kinds set comes out
        // as their bitwise OR.
        return (int)_change.ChangeType;
    }
    public string ChangeTypeName()
    {
        return _change.ChangeTypeName;
    }
    public string FileName()
    {
        return _change.FileName;
    }
}
internal class TfPendingChanges_managed
{
    PendingChange[] _changes;
    public TfPendingChanges_managed(PendingChange[] pendingChanges)
    {
        _changes = pendingChanges;
    }
    public int Count()
    {
        return _changes.Length;
    }
    /// <summary>
    /// Builds a new wrapper on every call, so two calls with the same index return distinct objects
    /// over the same change; an index outside 0..Count()-1 throws.
    /// </summary>
    public TfPendingChange_managed Get(int index)
    {
        return new TfPendingChange_managed(_changes[index]);
    }
    /// <summary>
    /// Hands back the wrapped array itself, which CheckIn passes straight to the workspace.
    /// </summary>
    public PendingChange[]	GetNative()
    {
        return _changes;
    }

}

/// <summary>
/// Every method delegates to the wrapped Workspace; the Get variants below download with full
/// recursion and GetOptions.GetAll, which fetches every file even where the workspace believes its
/// copy is current.
/// </summary>
internal class TfWorkspace_managed
{
    Workspace _workspace;

    public TfWorkspace_managed(Workspace nativeWorkspace)
    {
        _workspace = nativeWorkspace;
    }
    public void Map(string serverPath, string localPath)
    {
        _workspace.Map(serverPath, localPath);
    }
    /// <summary>
    /// Uses the workspace's default get, without the GetAll option the other variants pass.
    /// </summary>
    public void Get()
    {
        _workspace.Get();
    }

    public void GetSpecial(string path)
    {
        _workspace.Get(new GetRequest(path, RecursionType.Full, VersionSpec.Latest), GetOptions.GetAll);
    }
    
    /// <summary>
    /// Fetches the versions that the named label in the given scope records for the path.
    /// </summary>
    public void GetLabeled(string path, string labelName, string labelScope)
    {
        _workspace.Get(new GetRequest(path, RecursionType.Full, new LabelVersionSpec(labelName, labelScope)), GetOptions.GetAll);
    }

    /// <summary>
    /// Fetches each item as it stood at the given date and time.
    /// </summary>
    public void GetDated(string path, DateTime date)
    {
        _workspace.Get(new GetRequest(path, RecursionType.Full, new DateVersionSpec(date)), GetOptions.GetAll);
    }

    /// <summary>
    /// The true argument makes the add recurse into the folder's contents.
    /// </summary>
    public int PendAddRecursive(string path)
    {
        return _workspace.PendAdd(path, true);
    }
    public int	PendAdd(string[] paths)
    {
        return _workspace.PendAdd(paths);
    }
    public int	PendAdd(string path)
    {
        return _workspace.PendAdd(path);
    }
    public int	PendDelete(string[] paths)
    {
        return _workspace.PendDelete(paths);
    }
    public int	PendDelete(string path)
    {
        return _workspace.PendDelete(path);
    }
    /// <summary>
    /// Exposes the full edit overload so a caller can choose recursion, file type and lock level;
    /// the shorter overloads leave those to the library's defaults.
    /// </summary>
    public int	PendEdit(string[] paths, RecursionType recursion, string fileType, LockLevel lockLevel)
    {
        return _workspace.PendEdit(paths, recursion, fileType, lockLevel);
    }
    public int	PendEdit(string[] paths)
    {
        return _workspace.PendEdit(paths);
    }
    public int	PendEdit(string path)
    {
        return _workspace.PendEdit(path);
    }

    /// <summary>
    /// Unwraps the change list to its native array; the int returned is the library's changeset
    /// result.
    /// </summary>
    public int CheckIn(TfPendingChanges_managed changes, string comment)
    {
        return _workspace.CheckIn(changes.GetNative(), comment);
    }


    /// <summary>
    /// Branches from the latest version with no lock and without updating the local disk.
    /// </summary>
    public int PendBranch(string sourcePath, string targetPath)
    {
        return _workspace.PendBranch(sourcePath, targetPath, VersionSpec.Latest, LockLevel.None, false);        
    }
        
    /// <summary>
    /// Unlike PendBranch, the source version comes from a label, and updateDisk is passed through.
    /// </summary>
    public int PendBranchLabel(string sourcePath, string targetPath, string labelName, string labelScope, bool updateDisk)
    {
		return _workspace.PendBranch(sourcePath, targetPath, new LabelVersionSpec(labelName, labelScope), LockLevel.None, updateDisk);
    }
    
    public int Undo(string item)
    {
        return _workspace.Undo(item);
    }

    public string Name()
    {
        return _workspace.Name;
    }

    public string OwnerName()
    {
        return _workspace.OwnerName;
    }

    /// <summary>
    /// All three GetPendingChanges overloads wrap the library's result in a new
    /// TfPendingChanges_managed; the two taking paths search fully recursively.
    /// </summary>
    public TfPendingChanges_managed GetPendingChanges(string[] paths)
    {
        return new TfPendingChanges_managed(_workspace.GetPendingChanges(paths, RecursionType.Full));
    }
    public TfPendingChanges_managed GetPendingChanges(string item)
    {
        return new TfPendingChanges_managed(_workspace.GetPendingChanges(item, RecursionType.Full));
    }
    public TfPendingChanges_managed GetPendingChanges()
    {
        return new TfPendingChanges_managed(_workspace.GetPendingChanges());
    }
    public string GetServerItemForLocalItem(string localItem)
    {
        return _workspace.GetServerItemForLocalItem(localItem);
    }
    /// <summary>
    /// Returns the workspace's local version of one file, not the server's latest.
    /// </summary>
    public int GetCurrentRevisionNum(string localItem)
    {
		new ItemSpec(localItem, RecursionType.None);

		ItemSpec[] items = new ItemSpec[1];
		items[0] = new ItemSpec(localItem, RecursionType.Full);
		// Asks only for files, including deleted ones, and gets back one result array per
		// ItemSpec.
		ExtendedItem[][] sets = _workspace.GetExtendedItems(items, DeletedState.Any, ItemType.File);

		// Takes the first match of the single spec; if nothing matched, the index throws rather
		// than returning a value.
		ExtendedItem item = sets[0][0];
		
		return item.VersionLocal;
    }

}

/// <summary>
/// Same Count/Get shape as TfPendingChanges_managed, with Get building a fresh TfWorkspace_managed
/// each time.
/// </summary>
internal class TfWorkspaces_managed
{
    Workspace[] _workspaces;
    public TfWorkspaces_managed(Workspace[] nativeWorkspaces)
    {
        _workspaces = nativeWorkspaces;
    }
    public int Count()
    {
        return _workspaces.Length;
    }
    public TfWorkspace_managed Get(int index)
    {
        return new TfWorkspace_managed(_workspaces[index]);
    }
    public Workspace[]	GetNative()
    {
        return _workspaces;
    }
}

/// <summary>
/// Revision maps to the changeset id and Author to the committer field.
/// </summary>
internal class TfChangeset_managed
{
    Changeset _native;

    public TfChangeset_managed(Changeset change)
    {
        _native = change;
    }
    public int Revision()
    {
        return _native.ChangesetId;
    }
    public string Author()
    {
        return _native.Committer;
    }
    public string Comment()
    {
        return _native.Comment;
    }
    public DateTime CreationDate()
    {
        return _native.CreationDate;
    }
}
/// <summary>
/// Walks the history sequence once, enumerator style: call MoveNext and read Current only after it
/// returns true; Reset restarts only where the underlying enumerator allows it.
/// </summary>
internal class TfChangesets_managed 
{
    IEnumerator _changesets;
    public TfChangesets_managed(IEnumerable items)
    {
        _changesets = items.GetEnumerator();
    }
    public void Reset()
    {
        _changesets.Reset();
    }
    public bool MoveNext()
    {
        return _changesets.MoveNext();
    }
    /// <summary>
    /// Casts each element to Changeset, so the sequence must hold only changesets or this throws
    /// InvalidCastException.
    /// </summary>
    public TfChangeset_managed Current()
    {
        return new TfChangeset_managed((Changeset)_changesets.Current);
    }
}
internal class TfLabel_managed
{
    VersionControlLabel _native;

    public TfLabel_managed(VersionControlLabel label)
    {
        _native = label;
    }
    public string Name()
    {
        return _native.Name;
    }
    public string Comment()
    {
        return _native.Comment;
    }
    public DateTime ModifiedDate()
    {
        return _native.LastModifiedDate;
    }
    /// <summary>
    /// Scans the label's items in order and returns the changeset of the first one whose server
    /// path equals serverItem by exact, case-sensitive comparison, or 0 when none does; for
    /// example, with items for $/a at 12 and $/b at 15, "$/b" gives 15 and "$/B" gives 0.
    /// </summary>
    public int RequestChangesetId(string serverItem)
    {
        // Items holds entries only when the label was queried with its items included, as
        // QueryLabels does.
        Item[] items = _native.Items;
        for (int i = 0; i < items.Length; i++)
        {
            Item item = items[i];
            if (item.ServerItem == serverItem)
                return item.ChangesetId;
        }

        return 0;
    }
}
internal class TfLabels_managed
{
    VersionControlLabel[] _native;
    public TfLabels_managed(VersionControlLabel[] labels)
    {
        _native = labels;
    }
    public int Count()
    {
        return _native.Length;
    }
    public TfLabel_managed Get(int index)
    {
        return new TfLabel_managed(_native[index]);
    }
}

/// <summary>
/// Constructing a CancelException needs its defining Team Foundation client assembly to load, so
/// creating this class throws if that assembly cannot be found.
/// </summary>
internal class TfCheckClient_managed
{
    public TfCheckClient_managed()
    {
		new CancelException();
    }
}

internal class TfItem_managed
{
    Item _native;
    public TfItem_managed(Item item)
    {
        _native = item;
    }
    public string ServerItem()
    {
        return _native.ServerItem;
    }
    public int ChangesetId()
    {
        return _native.ChangesetId;
    }
}

/// <summary>
/// Wraps one node of a branch history tree; Parent and Children let a caller walk the tree node by
/// node.
/// </summary>
internal class TfBranchTreeItem_managed
{
    BranchHistoryTreeItem _native;

    public TfBranchTreeItem_managed(BranchHistoryTreeItem item)
    {
        _native = item;
    }
    public TfBranchTreeItem_managed  Parent()
    {
        // The root node has no parent, so this returns null there instead of a wrapper around
        // null.
        if (null != _native.Parent)
            return new TfBranchTreeItem_managed(_native.Parent);
        else
            return null;
    }
    public TfBranchTreeItems_managed Children()
    {
        return new TfBranchTreeItems_managed(_native.Children);
    }
    /// <summary>
    /// FromItem and ToItem read the node's branch relationship, the item branched from and the item
    /// branched to.
    /// </summary>
    public TfItem_managed  FromItem()
    {
        return new TfItem_managed(_native.Relative.BranchFromItem);
    }
    public TfItem_managed ToItem()
    {
        return new TfItem_managed(_native.Relative.BranchToItem);
    }
}
internal class TfBranchTreeItems_managed
{
    BranchHistoryTreeItem[] _native;
    /// <summary>
    /// Copies the collection into a typed array so Get can index it; CopyTo throws if any element
    /// is not a BranchHistoryTreeItem.
    /// </summary>
    public TfBranchTreeItems_managed(ICollection items)
    {
        _native = new BranchHistoryTreeItem[items.Count];
        items.CopyTo(_native, 0);
    }

    public TfBranchTreeItems_managed(BranchHistoryTreeItem[] items)
    {
        _native = items;
    }
    public int Count()
    {
        return _native.Length;
    }
    public TfBranchTreeItem_managed Get(int index)
    {
        return new TfBranchTreeItem_managed(_native[index]);
    }
    
}

internal partial class TfVersionControlServer_managed
{
    /// <summary>
    /// The wrapped server that every method in this class delegates to.
    /// </summary>
    VersionControlServer _versionControl;

    /// <summary>
    /// Maps a null user name to an empty string, so callers always receive a non-null string.
    /// </summary>
    public string AuthenticatedUser()
    {
        if (_versionControl.AuthenticatedUser != null)
            return _versionControl.AuthenticatedUser;
        else return String.Empty;
    }

    public TfWorkspace_managed GetWorkspace(string workspaceName, string workspaceOwner)
    {
        return new TfWorkspace_managed(_versionControl.GetWorkspace(workspaceName, workspaceOwner));
    }

    public TfWorkspaces_managed	QueryWorkspaces(string workspaceOwner)
    {
        // The null name and computer arguments leave those filters open, so all workspaces of the
        // owner are returned.
        return new TfWorkspaces_managed(_versionControl.QueryWorkspaces(null, workspaceOwner, null));
    }
    public TfWorkspace_managed	GetWorkspaceByPath(string localPath)
    {
        return new TfWorkspace_managed(_versionControl.GetWorkspace(localPath));
    }

    public TfChangesets_managed	QueryHistory(string path)
    {
        // Returns the full history of the single path, from changeset 1 to latest, with no user
        // filter, no recursion and at most Int32.MaxValue entries; true asks for each changeset's
        // changes to be included.
        return new TfChangesets_managed(_versionControl.QueryHistory(path, VersionSpec.Latest, 0, RecursionType.None, null, new ChangesetVersionSpec(1), VersionSpec.Latest, Int32.MaxValue, true, false));
    }

    public TfLabels_managed QueryLabels(string scope)
    {
        // Passing true includes each label's items, which TfLabel_managed.RequestChangesetId
        // depends on.
        return new TfLabels_managed(_versionControl.QueryLabels(null, scope, null, true));
    }

    /// <summary>
    /// Queries one item without recursion and wraps the first tree list of the result, the one that
    /// belongs to that single spec.
    /// </summary>
    public TfBranchTreeItems_managed GetBranchTree(string item)
    {
        ItemSpec[] items = new ItemSpec[1];
        items[0] = new ItemSpec(item, RecursionType.None);

        return new TfBranchTreeItems_managed(_versionControl.GetBranchHistory(items, VersionSpec.Latest)[0]);

    }
    public bool ServerItemExists(string path)
    {
        return _versionControl.ServerItemExists(path, ItemType.Any);
    }

	/// <summary>
	/// Matches the library's exception event handler shape and turns a reported problem into a
	/// thrown exception: a Failure becomes a new Exception carrying its message, otherwise the
	/// event's own exception is thrown.
	/// </summary>
	public static void NonFatalError(object sender, ExceptionEventArgs e)
	{
		if (e.Failure != null)
			throw new Exception(e.Failure.Message);
		else
			throw e.Exception;
	}

    /// <summary>
    /// Labels the latest version of everything under path, recursively, with the label created
    /// under this server.
    /// </summary>
    public void CreateLabel(string path, string name)
    {
        VersionControlLabel label = new VersionControlLabel(_versionControl, name, null, null, null);

        ItemSpec itemSpec = new ItemSpec(path, RecursionType.Full);
        LabelItemSpec[] items = new LabelItemSpec[1];
        items[0] = new LabelItemSpec(itemSpec, VersionSpec.Latest, false);
        
        // LabelChildOption.Fail is passed instead of Replace or Merge.
        _versionControl.CreateLabel(label, items, LabelChildOption.Fail);
    }

    /// <summary>
    /// Note the order: the library call takes the name first and the scope second.
    /// </summary>
    public void RemoveLabel(string scope, string name)
    {
        _versionControl.DeleteLabel(name, scope);
    }
}

/// <summary>
/// Holds one server connection built from an explicit user name and password instead of the current
/// Windows identity.
/// </summary>
internal class TfServer_managed
{
    TeamFoundationServer tfs;

    public TfServer_managed(string server, string user, string password)
    {
        tfs = new TeamFoundationServer(server, new NetworkCredential(user, password));
    }
    /// <summary>
    /// Runs authentication and then reports the connection's resulting HasAuthenticated flag.
    /// </summary>
    public bool Authenticate()
    {
        tfs.Authenticate();
        return tfs.HasAuthenticated;
    }
    public bool HasAuthenticated()
    {
        return tfs.HasAuthenticated;
    }
    public TfVersionControlServer_managed GetVersionControlServer()
    {
        // Fetches the version control service from the connection and casts it; each call returns
        // a new wrapper.
        return new TfVersionControlServer_managed((VersionControlServer)tfs.GetService(typeof(VersionControlServer)));
    }
}


/// <summary>
/// Shared by every registry below: syncObj guards all registry dictionaries, and rnd is only
/// touched while that lock is held.
/// </summary>
internal class Globals
{
    public static Random rnd;
    public static object syncObj;
}

/// <summary>
/// Takes the monitor in the constructor and gives it up in Dispose, so it is meant for a using
/// block; Dispose must run exactly once and on the thread that created the lock, or Monitor.Exit
/// throws.
/// </summary>
internal class Lock : IDisposable
{
    private object _lockObject;

    public Lock(object lockObject)
    {
        this._lockObject = lockObject;
        // Monitor.Enter throws ArgumentNullException on null, so a registry call made before
        // Globals.syncObj is assigned fails here.
        System.Threading.Monitor.Enter(_lockObject);
    }

    private void Release()
    {
        System.Threading.Monitor.Exit(_lockObject);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
            System.Threading.Monitor.Exit(_lockObject);
    }

    public void Dispose() 
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }    
}

/// <summary>
/// Keeps TfBranchTreeItems_managed objects reachable under int handles until remove is called; the
/// five registries after it follow the same pattern for other wrapper types.
/// </summary>
internal class BranchTreeItemsRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfBranchTreeItems_managed> coll;

    public static int AddBranchTreeItems(TfBranchTreeItems_managed obj)
    {
        uint handle;

        using (new Lock(Globals.syncObj))
        {
            // The dictionary is created on the first add, inside the lock, so two threads cannot
            // both create it.
            if (coll == null) coll = new System.Collections.Generic.Dictionary<int, TfBranchTreeItems_managed>();
            // Random.Next returns 0 through Int32.MaxValue - 1, so the uint round trip keeps the
            // value non-negative and handles fall in 1..Int32.MaxValue - 1.
            handle = (uint)Globals.rnd.Next();
            // Draws again while the value is 0 or already used, so each live handle is unique and
            // 0 is never handed out; for example, drawing 42 when 42 is taken leads to a fresh
            // draw.
            while (coll.ContainsKey((int)handle) || (handle == 0))
                handle = (uint)Globals.rnd.Next();
            coll.Add((int)handle, obj);
        }

        return (int)handle;
    }

    public static void remove(int handle)
    {
        using (new Lock(Globals.syncObj))
            coll.Remove(handle);
    }

    /// <summary>
    /// Reads under the shared lock; an unknown or removed handle makes the indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public static TfBranchTreeItems_managed GetBranchTreeItems(int handle)
    {
        TfBranchTreeItems_managed ret;
        using (new Lock(Globals.syncObj))
            ret = coll[handle];
        return ret;
    }

    /// <summary>
    /// Reports 0 before the first add instead of reading a dictionary that does not exist yet.
    /// </summary>
    public static int count() {
        int ret;
        using (new Lock(Globals.syncObj))
        {
            if (coll == null) return 0;
            ret = coll.Count;
        }
        return ret;
    }
}

/// <summary>
/// Same handle scheme as BranchTreeItemsRegistry, for single branch tree nodes.
/// </summary>
internal class BranchTreeItemRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfBranchTreeItem_managed> coll;

    public static int AddBranchTreeItem(TfBranchTreeItem_managed obj)
    {
        uint handle;

        using (new Lock(Globals.syncObj))
        {
            if (coll == null) coll = new System.Collections.Generic.Dictionary<int, TfBranchTreeItem_managed>();
            handle = (uint)Globals.rnd.Next();
            // Draws again until the handle is nonzero and unused, keeping every handle unique.
            while (coll.ContainsKey((int)handle) || (handle == 0))
                handle = (uint)Globals.rnd.Next();
            coll.Add((int)handle, obj);
        }

        return (int)handle;
    }

    public static void remove(int handle)
    {
        using (new Lock(Globals.syncObj))
            coll.Remove(handle);
    }

    public static TfBranchTreeItem_managed GetBranchTreeItem(int handle)
    {
        TfBranchTreeItem_managed ret;
        using (new Lock(Globals.syncObj))
            ret = coll[handle];
        return ret;
    }

    public static int count() {
        int ret;
        using (new Lock(Globals.syncObj))
        {
            if (coll == null) return 0;
            ret = coll.Count;
        }
        return ret;
    }
}

/// <summary>
/// Same handle scheme, holding version control server wrappers.
/// </summary>
internal class VersionControlServerRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfVersionControlServer_managed> coll;

    public static int AddVersionControlServer(TfVersionControlServer_managed obj)
    {
        uint handle;

        using (new Lock(Globals.syncObj))
        {
            if (coll == null) coll = new System.Collections.Generic.Dictionary<int, TfVersionControlServer_managed>();
            handle = (uint)Globals.rnd.Next();
            // Same retry rule: nonzero and not already present in this dictionary.
            while (coll.ContainsKey((int)handle) || (handle == 0))
                handle = (uint)Globals.rnd.Next();
            coll.Add((int)handle, obj);
        }

        return (int)handle;
    }

    public static void remove(int handle)
    {
        using (new Lock(Globals.syncObj))
            coll.Remove(handle);
    }

    public static TfVersionControlServer_managed GetVersionControlServer(int handle)
    {
        TfVersionControlServer_managed ret;
        using (new Lock(Globals.syncObj))
            ret = coll[handle];
        return ret;
    }

    public static int count() {
        int ret;
        using (new Lock(Globals.syncObj))
        {
            if (coll == null) return 0;
            ret = coll.Count;
        }
        return ret;
    }
}

/// <summary>
/// Same handle scheme, holding single changeset wrappers.
/// </summary>
internal class ChangesetRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfChangeset_managed> coll;

    public static int AddChangeset(TfChangeset_managed obj)
    {
        uint handle;

        using (new Lock(Globals.syncObj))
        {
            if (coll == null) coll = new System.Collections.Generic.Dictionary<int, TfChangeset_managed>();
            handle = (uint)Globals.rnd.Next();
            // Handles are unique only within this registry's dictionary, so one int can name
            // objects in two different registries.
            while (coll.ContainsKey((int)handle) || (handle == 0))
                handle = (uint)Globals.rnd.Next();
            coll.Add((int)handle, obj);
        }

        return (int)handle;
    }

    public static void remove(int handle)
    {
        using (new Lock(Globals.syncObj))
            coll.Remove(handle);
    }

    public static TfChangeset_managed GetChangeset(int handle)
    {
        TfChangeset_managed ret;
        using (new Lock(Globals.syncObj))
            ret = coll[handle];
        return ret;
    }

    public static int count() {
        int ret;
        using (new Lock(Globals.syncObj))
        {
            if (coll == null) return 0;
            ret = coll.Count;
        }
        return ret;
    }
}

/// <summary>
/// Same handle scheme, holding changeset enumerators; the enumerator's position stays with the
/// stored object between calls.
/// </summary>
internal class ChangesetsRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfChangesets_managed> coll;

    public static int AddChangesets(TfChangesets_managed obj)
    {
        uint handle;

        using (new Lock(Globals.syncObj))
        {
            if (coll == null) coll = new System.Collections.Generic.Dictionary<int, TfChangesets_managed>();
            handle = (uint)Globals.rnd.Next();
            while (coll.ContainsKey((int)handle) || (handle == 0))
                handle = (uint)Globals.rnd.Next();
            coll.Add((int)handle, obj);
        }

        return (int)handle;
    }

    public static void remove(int handle)
    {
        using (new Lock(Globals.syncObj))
            coll.Remove(handle);
    }

    public static TfChangesets_managed GetChangesets(int handle)
    {
        TfChangesets_managed ret;
        using (new Lock(Globals.syncObj))
            ret = coll[handle];
        return ret;
    }

    public static int count() {
        int ret;
        using (new Lock(Globals.syncObj))
        {
            if (coll == null) return 0;
            ret = coll.Count;
        }
        return ret;
    }
}

/// <summary>
/// Same handle scheme, holding item wrappers such as those returned by FromItem and ToItem.
/// </summary>
internal class ItemRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfItem_managed> coll;

    public static int AddItem(TfItem_managed obj)
    {
        uint handle;

        using (new Lock(Globals.syncObj))
        {
            if (coll == null) coll = new System.Collections.Generic.Dictionary<int, TfItem_managed>();
            handle = (uint)Globals.rnd.Next();
            // Draws again until the handle is nonzero and unused, as in the other registries.
            while (coll.ContainsKey((int)handle) || (handle == 0))
                handle = (uint)Globals.rnd.Next();
            coll.Add((int)handle, obj);
        }

        return (int)handle;
    }

    public static void remove(int handle)
    {
        using (new Lock(Globals.syncObj))
            coll.Remove(handle);
    }

    public static TfItem_managed GetItem(int handle)
    {
        TfItem_managed ret;
        using (new Lock(Globals.syncObj))
            ret = coll[handle];
        return ret;
    }

    public static int count() {
        int ret;
        using (new Lock(Globals.syncObj))
        {
            if (coll == null) return 0;
            ret = coll.Count;
        }
        return ret;
    }
}
