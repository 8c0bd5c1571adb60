/// <summary>
/// Stores TfWorkspace_managed objects in a static dictionary under random int handles, creating the
/// dictionary when Register first runs. Register retries draws from Globals.rnd until a key is
/// nonzero and unused, adds the object and returns the key. Lookup and remove take that key. All
/// four methods touch the dictionary only inside a Lock on Globals.syncObj.
/// </summary>
internal class TfWorkspaceRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfWorkspace_managed> coll;

    public static int Register(TfWorkspace_managed obj)
    {
        uint nextUnusedKey;
        using (new Lock(Globals.syncObj))
        {
            if (null == coll)
            {
                coll = new System.Collections.Generic.Dictionary<int, TfWorkspace_managed>();
            }
            nextUnusedKey = (uint)(Globals.rnd.Next());
            // Zero is skipped along with keys already present, so a returned handle never equals 0
            // or another live handle.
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

    public static TfWorkspace_managed Lookup(int handle)
    {
        TfWorkspace_managed ret;
        using (new Lock(Globals.syncObj))
        {
            // A missing handle makes the indexer throw KeyNotFoundException instead of returning
            // null.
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
