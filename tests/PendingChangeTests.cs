/*
 * Checks pending adds, edits, deletes, undo, check-in and locks, each on a fresh server and ws1
 * from WorkspaceTest. The pend methods return how many items they pended, and CheckIn returns the
 * new changeset number, or 0 when nothing is pending.
 */
using System;
using System.IO;

using Microsoft.TeamFoundation.VersionControl.Client;
using Xunit;

public class PendingChangeTests : WorkspaceTest
{
    [Fact]
    public void AddsAreCheckedInAsOneChangeset()
    {
        Directory.CreateDirectory(Local("dir"));
        foreach (string file in new[] { "a.txt", "b.txt", "dir/c.txt" })
            File.WriteAllText(Local(file), file);
        // The single path, array and recursive forms each return a count, and the recursive add on
        // dir counts two, giving four pending changes in all.
        Assert.Equal(1, _workspace.PendAdd(Local("a.txt")));
        Assert.Equal(1, _workspace.PendAdd(new[] { Local("b.txt") }));
        Assert.Equal(2, _workspace.PendAddRecursive(Local("dir")));
        TfPendingChanges_managed pending = _workspace.GetPendingChanges();
        Assert.Equal(4, pending.Count());
        // The test expects entry 0 to be the add of a.txt, the first one pended.
        Assert.Equal((int)ChangeType.Add, pending.Get(0).ChangeType());
        Assert.Equal("a.txt", pending.Get(0).FileName());

        Assert.Equal(1, _workspace.CheckIn(pending, "first"));
        Assert.Equal(0, _workspace.GetPendingChanges().Count());
        Assert.Equal(1, _workspace.GetCurrentRevisionNum(Local("dir/c.txt")));
        Assert.True(_versionControl.ServerItemExists("$/Proj/dir"));
        // With no pending changes, CheckIn creates no changeset and returns 0.
        Assert.Equal(0, _workspace.CheckIn(_workspace.GetPendingChanges(), "nothing"));
    }

    [Fact]
    public void EditsAndDeletesAreListedUndoneAndCheckedIn()
    {
        Tf.CheckIn(_workspace, _folder, "a.txt", "one");
        Tf.CheckIn(_workspace, _folder, "b.txt", "one");
        Assert.Equal(1, _workspace.PendEdit(Local("a.txt")));
        // Pending a delete by server path removes the local copy at once.
        Assert.Equal(1, _workspace.PendDelete("$/Proj/b.txt"));
        Assert.False(File.Exists(Local("b.txt")));
        Assert.Equal("edit", _workspace.GetPendingChanges(Local("a.txt")).Get(0).ChangeTypeName());
        Assert.Equal(2, _workspace.GetPendingChanges(new[] { Local("a.txt"), Local("b.txt") }).Count());

        // Undo brings b.txt back with its checked-in content.
        Assert.Equal(1, _workspace.Undo(Local("b.txt")));
        Assert.Equal("one", File.ReadAllText(Local("b.txt")));
        File.WriteAllText(Local("a.txt"), "two");
        // Changeset 3 holds only the edit of a.txt, since the delete of b.txt was undone, so b.txt
        // stays at changeset 2.
        Assert.Equal(3, _workspace.CheckIn(_workspace.GetPendingChanges(), "second"));
        Assert.Equal(3, _workspace.GetCurrentRevisionNum(Local("a.txt")));
        Assert.Equal(2, _workspace.GetCurrentRevisionNum(Local("b.txt")));

        Assert.Equal(1, _workspace.PendDelete(new[] { Local("b.txt") }));
        _workspace.CheckIn(_workspace.GetPendingChanges(), "third");
        Assert.False(_versionControl.ServerItemExists("$/Proj/b.txt"));
        Assert.True(_versionControl.ServerItemExists("$/Proj/a.txt"));
    }

    [Fact]
    public void FailuresForOneItemEndInAnException()
    {
        // An unknown server path makes the whole call throw, with the path in the message.
        Exception missing = Assert.ThrowsAny<Exception>(() => _workspace.PendEdit(new[] { "$/Proj/never.txt" }));
        Assert.Contains("$/Proj/never.txt", missing.Message);
        // A path the workspace does not track ends in IndexOutOfRangeException rather than a
        // version control error.
        Assert.Throws<IndexOutOfRangeException>(() => _workspace.GetCurrentRevisionNum(Local("nothing")));
    }

    [Fact]
    public void ALockStopsOtherWorkspacesFromPending()
    {
        Tf.CheckIn(_workspace, _folder, "a.txt", "one");
        // A CheckOut lock on the edit keeps other workspaces from pending on a.txt until ws1
        // undoes it.
        Assert.Equal(1, _workspace.PendEdit(new[] { Local("a.txt") }, RecursionType.Full, null, LockLevel.CheckOut));
        string secondFolder;
        TfWorkspace_managed second = Tf.Workspace(_versionControl, "ws2", out secondFolder);
        Exception locked = Assert.ThrowsAny<Exception>(() => second.PendEdit("$/Proj/a.txt"));
        Assert.Contains("locked", locked.Message);

        _workspace.Undo(Local("a.txt"));
        Assert.Equal(1, second.PendEdit("$/Proj/a.txt"));
    }
}
