/*
 * Checks branching against a fixture that checks a.txt in twice, as changesets 1 and 2, takes
 * label L1 on main between them, then pends a branch of main to dev. The tests compare the content
 * each branch takes and the tree that the wrappers report.
 */
using System.IO;

using Xunit;

public class BranchTests : WorkspaceTest
{
    public BranchTests()
    {
        Tf.CheckIn(_workspace, _folder, "main/a.txt", "one");
        _versionControl.CreateLabel("$/Proj/main", "L1");
        Tf.CheckIn(_workspace, _folder, "main/a.txt", "two");
        _workspace.PendBranch("$/Proj/main", "$/Proj/dev");
    }

    [Fact]
    public void BranchesTakeTheLatestOrTheLabelledContent()
    {
        Assert.Equal(2, _workspace.PendBranchLabel("$/Proj/main", Local("rel"), "L1", "$/Proj", true));
        Assert.Equal("one", File.ReadAllText(Local("rel/a.txt")));
        // A pended branch writes nothing locally until Get, while the label branch has already
        // written rel.
        Assert.False(File.Exists(Local("dev/a.txt")));
        // Changeset 3 holds both branches, after the fixture's 1 and 2.
        Assert.Equal(3, _workspace.CheckIn(_workspace.GetPendingChanges(), "branches"));

        _workspace.Get();
        Assert.Equal("two", File.ReadAllText(Local("dev/a.txt")));
        Assert.Equal("one", File.ReadAllText(Local("rel/a.txt")));
    }

    [Fact]
    public void TheTreeOfABranchStartsAtTheItemItWasBranchedFrom()
    {
        _workspace.CheckIn(_workspace.GetPendingChanges(), "dev");
        TfBranchTreeItems_managed roots = _versionControl.GetBranchTree("$/Proj/dev");
        Assert.Equal(1, roots.Count());
        TfBranchTreeItem_managed root = roots.Get(0);
        Assert.Null(root.Parent());
        Assert.Equal("$/Proj/main", root.ToItem().ServerItem());
        Assert.Equal(1, root.ToItem().ChangesetId());

        TfBranchTreeItem_managed dev = root.Children().Get(0);
        Assert.Equal("$/Proj/dev", dev.ToItem().ServerItem());
        Assert.Equal(3, dev.ToItem().ChangesetId());
        // dev was taken from main at changeset 2, main's latest when the branch was pended.
        Assert.Equal(2, dev.FromItem().ChangesetId());
        Assert.Equal("$/Proj/main", dev.Parent().ToItem().ServerItem());
    }
}
