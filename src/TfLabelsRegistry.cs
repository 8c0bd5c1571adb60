/// <summary>
/// Maps int handles to TfLabels_managed objects in a static dictionary that the first Register call
/// creates. Each Register call picks a random key from Globals.rnd, retries while the key is zero
/// or taken, then adds the object and returns the key. Callers later pass that key to Lookup or
/// remove. All access to the dictionary runs inside a Lock on Globals.syncObj.
/// </summary>
internal class TfLabelsRegistry
{
    public static System.Collections.Generic.Dictionary<int, TfLabels_managed> coll;

    public static int Register(TfLabels_managed obj)
    {
        uint nextUnusedKey;
        using (new Lock(Globals.syncObj))
        {
            if (null == coll)
            {
                coll = new System.Collections.Generic.Dictionary<int, TfLabels_managed>();
            }
            nextUnusedKey = (uint)(Globals.rnd.Next());
            // Loops until a free nonzero key appears. For example, a first draw of 0 is rejected
            // and a fresh value is drawn.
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

    public static TfLabels_managed Lookup(int handle)
    {
        TfLabels_managed ret;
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
            // Before any Register the table is still null, so 0 is reported without creating it.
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
