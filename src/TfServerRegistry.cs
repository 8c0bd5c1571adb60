/// <summary>
/// Associates TfServer_managed objects with random int handles through a static dictionary that is
/// created lazily in Register. A handle is drawn from Globals.rnd and redrawn while it is zero or
/// already used. The object is then added and the handle returned. Lookup resolves the handle and
/// remove drops it. Each operation runs inside a Lock on Globals.syncObj.
/// </summary>
internal class TfServerRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfServer_managed> coll;

    public static int Register(TfServer_managed obj)
    {
        uint nextUnusedKey;
        using (new Lock(Globals.syncObj))
        {
            if (null == coll)
            {
                coll = new System.Collections.Generic.Dictionary<int, TfServer_managed>();
            }
            nextUnusedKey = (uint)(Globals.rnd.Next());
            // Redraws until the key is both unused and nonzero. A repeat of a live handle or a
            // zero draw simply triggers another draw.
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

    public static TfServer_managed Lookup(int handle)
    {
        TfServer_managed ret;
        using (new Lock(Globals.syncObj))
        {
            ret = coll[handle];
        }
        return ret;
    }

    public static int count()
    {
        int ret;
        using (new Lock(Globals.syncObj))
        {
            // Returns 0 when nothing has been registered yet and the dictionary does not exist.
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
