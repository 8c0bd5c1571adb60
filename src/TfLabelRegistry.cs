/// <summary>
/// Keeps a static table of TfLabel_managed objects keyed by int handles, created by Register on
/// first use. Register draws random keys from Globals.rnd until it finds one that is nonzero and
/// unused, stores the object under it and returns it. Lookup and remove take that handle back. Each
/// method reads or changes the table only inside a Lock on Globals.syncObj.
/// </summary>
internal class TfLabelRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfLabel_managed> coll;

    public static int Register(TfLabel_managed obj)
    {
        uint nextUnusedKey;
        using (new Lock(Globals.syncObj))
        {
            if (null == coll)
            {
                coll = new System.Collections.Generic.Dictionary<int, TfLabel_managed>();
            }
            nextUnusedKey = (uint)(Globals.rnd.Next());
            // Redraw on a collision or on zero, so zero is never returned as a handle.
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

    public static TfLabel_managed Lookup(int handle)
    {
        TfLabel_managed ret;
        using (new Lock(Globals.syncObj))
        {
            // The dictionary indexer throws KeyNotFoundException for a handle that was never
            // registered or was already removed.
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
