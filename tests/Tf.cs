using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;

/// <summary>
/// Joins the wrappers as the native side does, each test on a server URL of its own.
/// </summary>
internal static class Tf
{
    [ModuleInitializer]
    internal static void SetUpGlobals()
    {
        Globals.rnd = new Random();
        Globals.syncObj = new object();
    }

    public static string NewUrl()
    {
        return "http://localhost:8080/tfs/" + Guid.NewGuid();
    }

    public static TfVersionControlServer_managed Connect(string url)
    {
        TfServer_managed server = new TfServer_managed(url, "alice", "secret");
        server.Authenticate();
        return server.GetVersionControlServer();
    }

    /// <summary>
    /// The workspace, mapping $/Proj to a new local folder.
    /// </summary>
    public static TfWorkspace_managed Workspace(TfVersionControlServer_managed versionControl, string name, out string folder)
    {
        folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(folder);
        TfWorkspace_managed workspace = versionControl.GetWorkspace(name, "alice");
        workspace.Map("$/Proj", folder);
        return workspace;
    }

    /// <summary>
    /// Writes the file under the folder, pends its add or edit and checks it in; gives the changeset.
    /// </summary>
    public static int CheckIn(TfWorkspace_managed workspace, string folder, string file, string content)
    {
        string path = Path.Combine(folder, file);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        bool added = !File.Exists(path);
        File.WriteAllText(path, content);
        if (added)
            workspace.PendAdd(path);
        else
            workspace.PendEdit(path);
        return workspace.CheckIn(workspace.GetPendingChanges(), "wrote " + file);
    }
}

/// <summary>
/// A test on a server of its own, with workspace ws1 mapping $/Proj to a new local folder.
/// </summary>
public abstract class WorkspaceTest
{
    private protected readonly TfVersionControlServer_managed _versionControl = Tf.Connect(Tf.NewUrl());
    private protected readonly TfWorkspace_managed _workspace;
    private protected readonly string _folder;

    protected WorkspaceTest()
    {
        _workspace = Tf.Workspace(_versionControl, "ws1", out _folder);
    }

    private protected string Local(string file)
    {
        return Path.Combine(_folder, file);
    }
}

/// <summary>
/// Gives the values it is handed, in turn.
/// </summary>
internal class ScriptedRandom : Random
{
    readonly Queue<int> _values;

    public ScriptedRandom(params int[] values)
    {
        _values = new Queue<int>(values);
    }

    public override int Next()
    {
        return _values.Dequeue();
    }
}
