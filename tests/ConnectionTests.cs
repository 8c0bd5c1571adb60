/*
 * Checks sign-in, workspace lookup across connections and handle allocation in the registries,
 * each against a fresh in-process server URL from Tf.NewUrl. The registry tests swap Globals.rnd
 * for a scripted source so that the drawn handles are known, then put a new Random back.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Xunit;

public class ConnectionTests
{
    [Fact]
    public void SignInGivesTheUserAndRefusesAnEmptyOne()
    {
        new TfCheckClient_managed();
        TfServer_managed server = new TfServer_managed(Tf.NewUrl(), "alice", "secret");
        Assert.True(server.Authenticate());
        Assert.Equal("alice", server.GetVersionControlServer().AuthenticatedUser());

        TfServer_managed refused = new TfServer_managed(Tf.NewUrl(), "", "secret");
        Assert.ThrowsAny<Exception>(() => refused.Authenticate());
        Assert.False(refused.HasAuthenticated());
        // A refused sign-in leaves the wrapper reporting an empty user rather than failing.
        Assert.Equal("", refused.GetVersionControlServer().AuthenticatedUser());
    }

    [Fact]
    public void WorkspacesAreFoundByOwnerAndByMappedPath()
    {
        string url = Tf.NewUrl();
        string folder;
        TfWorkspace_managed workspace = Tf.Workspace(Tf.Connect(url), "ws1", out folder);
        TfVersionControlServer_managed second = Tf.Connect(url);

        // A second connection to the same URL sees ws1, since both share that URL's server data;
        // the workspace folder maps to $/Proj.
        TfWorkspace_managed found = second.GetWorkspaceByPath(Path.Combine(folder, "a"));
        Assert.Equal("ws1", found.Name());
        Assert.Equal("$/Proj/a/b.txt", found.GetServerItemForLocalItem(Path.Combine(folder, "a", "b.txt")));
        TfWorkspaces_managed owned = second.QueryWorkspaces("alice");
        Assert.Equal(1, owned.Count());
        Assert.Equal("alice", owned.Get(0).OwnerName());
        // A fresh URL starts with no workspaces.
        Assert.Equal(0, Tf.Connect(Tf.NewUrl()).QueryWorkspaces("alice").Count());
        // A path outside the mapped folder throws, both as a local item and as a workspace lookup.
        Assert.ThrowsAny<Exception>(() => workspace.GetServerItemForLocalItem(Path.GetTempPath()));
        Assert.ThrowsAny<Exception>(() => second.GetWorkspaceByPath(Path.GetTempPath()));
    }
}

public class RegistryTests
{
    [Fact]
    public void RegisterSkipsZeroAndTakenHandles()
    {
        // The draws 0, 7, 7, 9 give handles 7 and 9: 0 is skipped, and the second 7 is skipped
        // because it is already taken.
        Globals.rnd = new ScriptedRandom(0, 7, 7, 9);
        int before = TfServerRegistry.count();
        TfServer_managed first = new TfServer_managed(Tf.NewUrl(), "alice", "secret");
        Assert.Equal(7, TfServerRegistry.Register(first));
        Assert.Equal(9, TfServerRegistry.Register(new TfServer_managed(Tf.NewUrl(), "alice", "secret")));
        // Compared with the count before, since handles from other tests may still be registered.
        Assert.Equal(before + 2, TfServerRegistry.count());
        Assert.Same(first, TfServerRegistry.Lookup(7));

        TfServerRegistry.remove(7);
        Assert.Throws<KeyNotFoundException>(() => TfServerRegistry.Lookup(7));
        Assert.Equal(before + 1, TfServerRegistry.count());
        TfServerRegistry.remove(9);
        // Restores an unscripted Random for later tests.
        Globals.rnd = new Random();
    }

    [Fact]
    public void AddSkipsZeroAndTakenHandles()
    {
        // Same draws as above, now through AddVersionControlServer, giving 7 and then 9.
        Globals.rnd = new ScriptedRandom(0, 7, 7, 9);
        int before = VersionControlServerRegistry.count();
        TfVersionControlServer_managed first = Tf.Connect(Tf.NewUrl());
        Assert.Equal(7, VersionControlServerRegistry.AddVersionControlServer(first));
        Assert.Equal(9, VersionControlServerRegistry.AddVersionControlServer(Tf.Connect(Tf.NewUrl())));
        Assert.Equal(before + 2, VersionControlServerRegistry.count());
        Assert.Same(first, VersionControlServerRegistry.GetVersionControlServer(7));

        VersionControlServerRegistry.remove(7);
        Assert.Throws<KeyNotFoundException>(() => VersionControlServerRegistry.GetVersionControlServer(7));
        Assert.Equal(before + 1, VersionControlServerRegistry.count());
        VersionControlServerRegistry.remove(9);
        Globals.rnd = new Random();
    }
}
