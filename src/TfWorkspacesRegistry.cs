/// <summary>
/// Gives each registered TfWorkspaces_managed object a random int handle and keeps both in a static
/// dictionary that Register creates on demand. Register draws from Globals.rnd, rejecting zero and
/// keys in use, adds the object and returns the chosen key for Lookup and remove. Each method
/// accesses the dictionary only within a Lock on Globals.syncObj.
/// </summary>
internal class TfWorkspacesRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfWorkspaces_managed> coll;

    public static int Register(TfWorkspaces_managed obj)
    {
        uint nextUnusedKey;
        using (new Lock(Globals.syncObj))
        {
            if (null == coll)
            {
                coll = new System.Collections.Generic.Dictionary<int, TfWorkspaces_managed>();
            }
            nextUnusedKey = (uint)(Globals.rnd.Next());
            // For example, if the draw matches a handle still registered, the loop draws again
            // until it finds a free nonzero key.
            while (coll.ContainsKey((int)nextUnusedKey) || nextUnusedKey == 0)
            {
                nextUnusedKey = (uint)(Globals.rnd.Next());
            }
            coll.Add((int)nextUnusedKey, obj);
        }
        return (int)nextUnusedKey;
    }

    public static void remove(int handle)
    {
        using (new Lock(Globals.syncObj))
        {
            coll.Remove(handle);
        }
    }

    public static TfWorkspaces_managed Lookup(int handle)
    {
        TfWorkspaces_managed ret;
        using (new Lock(Globals.syncObj))
        {
            // Throws KeyNotFoundException when the handle is unknown or already removed.
            ret = coll[handle];
        }
        return ret;
    }

    public static int count()
    {
        int ret;
        using (new Lock(Globals.syncObj))
        {
            if (null == coll)
            {
                ret = 0;
            }
            else
            {
                ret = coll.Count;
            }
        }
        return ret;
    }
}
