/// <summary>
/// Hands out int handles for TfPendingChange_managed objects and resolves them again through a
/// static dictionary that Register creates lazily. Register draws keys from Globals.rnd, skipping
/// zero and keys already in use, adds the object and returns the key. Lookup and remove use that
/// key. Register, remove, Lookup and count each touch the dictionary only while holding a Lock on
/// Globals.syncObj.
/// </summary>
internal class TfPendingChangeRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfPendingChange_managed> coll;

    public static int Register(TfPendingChange_managed obj)
    {
        uint nextUnusedKey;
        using (new Lock(Globals.syncObj))
        {
            if (null == coll)
            {
                coll = new System.Collections.Generic.Dictionary<int, TfPendingChange_managed>();
            }
            nextUnusedKey = (uint)(Globals.rnd.Next());
            // Zero and existing keys are rejected, so every returned handle is nonzero and unique
            // among live entries.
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
            // Dictionary.Remove returns false and changes nothing when the handle is absent, so
            // removing twice is harmless once the table exists.
            coll.Remove(handle);
        }
    }

    public static TfPendingChange_managed Lookup(int handle)
    {
        TfPendingChange_managed ret;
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
