/*
 * Checks labels on a server where L1 was put on $/Proj/main after changeset 1, before a.txt
 * changed again in changeset 2 and new.txt arrived in changeset 3.
 */
using System;
using System.IO;

using Xunit;

public class LabelTests : WorkspaceTest
{
    public LabelTests()
    {
        Tf.CheckIn(_workspace, _folder, "main/a.txt", "one");
        _versionControl.CreateLabel("$/Proj/main", "L1");
        Tf.CheckIn(_workspace, _folder, "main/a.txt", "two");
        Tf.CheckIn(_workspace, _folder, "main/new.txt", "new");
    }

    [Fact]
    public void ALabelHoldsTheChangesetOfEachItemItWasPutOn()
    {
        TfLabels_managed labels = _versionControl.QueryLabels("$/Proj");
        Assert.Equal(1, labels.Count());
        Assert.Equal("L1", labels.Get(0).Name());
        // RequestChangesetId gives the labelled changeset, which is 1 for a.txt, and 0 for
        // new.txt, which the label never covered.
        Assert.Equal(1, labels.Get(0).RequestChangesetId("$/Proj/main/a.txt"));
        Assert.Equal(0, labels.Get(0).RequestChangesetId("$/Proj/main/new.txt"));
        // A second label with the same name is refused.
        Assert.ThrowsAny<Exception>(() => _versionControl.CreateLabel("$/Proj/main", "L1"));
    }

    [Fact]
    public void GetLabeledBringsBackTheLabelledContent()
    {
        // The workspace goes back to L1's content: a.txt as of changeset 1, and no new.txt.
        _workspace.GetLabeled("$/Proj/main", "L1", "$/Proj");
        Assert.Equal("one", File.ReadAllText(Local("main/a.txt")));
        Assert.False(File.Exists(Local("main/new.txt")));
    }

    [Fact]
    public void RemoveLabelTakesItAwayAndThrowsForAMissingOne()
    {
        _versionControl.RemoveLabel("$/Proj", "L1");
        Assert.Equal(0, _versionControl.QueryLabels("$/Proj").Count());
        Assert.ThrowsAny<Exception>(() => _versionControl.RemoveLabel("$/Proj", "L1"));
    }
}
