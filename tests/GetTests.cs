/*
 * Checks how a second workspace and dated gets see what ws1 checked in, and how history walks
 * changesets. Each test runs on a new server from WorkspaceTest, and Tf.CheckIn numbers changesets
 * from 1 in check-in order.
 */
using System;
using System.IO;

using Xunit;

public class GetTests : WorkspaceTest
{
    [Fact]
    public void GetLeavesFilesAtTheLatestVersionWhileGetSpecialWritesThemAgain()
    {
        Tf.CheckIn(_workspace, _folder, "dir/a.txt", "one");
        string secondFolder;
        // ws2 maps $/Proj to its own folder, so its copy of a.txt appears only after Get.
        TfWorkspace_managed second = Tf.Workspace(_versionControl, "ws2", out secondFolder);
        string copy = Path.Combine(secondFolder, "dir", "a.txt");
        second.Get();
        Assert.Equal("one", File.ReadAllText(copy));

        File.WriteAllText(copy, "spoiled");
        // The overwrite was never pended, so Get treats the file as current and keeps it, while
        // GetSpecial on $/Proj writes the server content again.
        second.Get();
        Assert.Equal("spoiled", File.ReadAllText(copy));
        second.GetSpecial("$/Proj");
        Assert.Equal("one", File.ReadAllText(copy));
    }

    [Fact]
    public void GetDatedBringsBackWhatWasThereAtThatTime()
    {
        Tf.CheckIn(_workspace, _folder, "a.txt", "one");
        Tf.CheckIn(_workspace, _folder, "a.txt", "two");
        TfChangesets_managed history = _versionControl.QueryHistory("$/Proj/a.txt");
        // History runs newest first, so the second step reaches changeset 1.
        history.MoveNext();
        history.MoveNext();
        DateTime first = history.Current().CreationDate();

        _workspace.GetDated(_folder, first);
        Assert.Equal("one", File.ReadAllText(Local("a.txt")));
        // One second before changeset 1, a.txt did not exist yet, so the local file is removed.
        _workspace.GetDated("$/Proj", first.AddSeconds(-1));
        Assert.False(File.Exists(Local("a.txt")));
    }

    [Fact]
    public void HistoryListsTheItemsChangesetsNewestFirst()
    {
        Tf.CheckIn(_workspace, _folder, "a.txt", "one");
        Tf.CheckIn(_workspace, _folder, "b.txt", "one");
        Tf.CheckIn(_workspace, _folder, "a.txt", "two");
        TfChangesets_managed history = _versionControl.QueryHistory(Local("a.txt"));
        Assert.True(history.MoveNext());
        // Changeset 2 touched only b.txt, so it is skipped.
        Assert.Equal(3, history.Current().Revision());
        Assert.Equal("alice", history.Current().Author());
        Assert.Equal("wrote a.txt", history.Current().Comment());
        Assert.True(history.MoveNext());
        Assert.Equal(1, history.Current().Revision());
        Assert.False(history.MoveNext());

        history.Reset();
        Assert.True(history.MoveNext());
        Assert.Equal(3, history.Current().Revision());
    }
}
