/// <summary>
/// Registers TfPendingChanges_managed objects under random int handles kept in a static dictionary,
/// which is built the first time Register runs. Register keeps drawing from Globals.rnd until a key
/// is nonzero and not yet present, then adds the object and returns that key for later Lookup or
/// remove calls. Every method wraps its dictionary access in a Lock on Globals.syncObj.
/// </summary>
internal class TfPendingChangesRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfPendingChanges_managed> coll;

    public static int Register(TfPendingChanges_managed obj)
    {
        uint nextUnusedKey;
        using (new Lock(Globals.syncObj))
        {
            if (null == coll)
            {
                coll = new System.Collections.Generic.Dictionary<int, TfPendingChanges_managed>();
            }
            // The cast to uint and back to int keeps the same bits, so the stored key and the
            // returned handle are identical.
            nextUnusedKey = (uint)(Globals.rnd.Next());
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

    public static TfPendingChanges_managed Lookup(int handle)
    {
        TfPendingChanges_managed ret;
        using (new Lock(Globals.syncObj))
        {
            // Throws KeyNotFoundException if the handle is not in the table.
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
