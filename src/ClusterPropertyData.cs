/*
 * Keeps two per-item tallies, production and consumption, for one seed key. Each tally is a list
 * of id and count pairs that is searched linearly by id. Init or Clear must run before any get,
 * set or add, because those dereference both lists, and Free nulls the lists again. Getters append
 * a zero entry for an unseen id, setters overwrite or append, and adders accumulate or append, so
 * these methods never create a second entry for an id. Export_Main and Import_Main write and read
 * one layout: a version int, the seed key, then each list as a count followed by id and count
 * pairs.
 */
using System.Collections.Generic;
using System.IO;

public class ClusterPropertyData
{
    public long seedKey;
    public List<IDCNT> totalProduction;
    public List<IDCNT> totalConsumption;

    /// <summary>
    /// True once any consumption entry has a positive count. A null consumption list, as before
    /// Init or after Free, counts as unused, and zero or negative counts are ignored.
    /// </summary>
    public bool hasUsedProperty
    {
        get
        {
            if(totalConsumption != null)
            {
                for (int i = 0; i < totalConsumption.Count;i++)
                {
                    if (totalConsumption[i].count > 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                return false;
            }
        }
    }

    public ClusterPropertyData()
    {
    }

    /// <summary>
    /// Replaces both lists with new empty ones, so any earlier entries are dropped.
    /// </summary>
    public void Init(long _seedKey)
    {
        seedKey = _seedKey;
        totalProduction = new List<IDCNT>();
        totalConsumption = new List<IDCNT>();
    }

    /// <summary>
    /// Empties and then drops both lists. After this, every get, set and add throws a
    /// NullReferenceException until Init or Clear recreates the lists.
    /// </summary>
    public void Free()
    {
        if (totalProduction != null)
        {
            totalProduction.Clear();
            totalProduction = null;
        }
        if (totalConsumption != null)
        {
            totalConsumption.Clear();
            totalConsumption = null;
        }
    }

    /// <summary>
    /// Unlike Free, this leaves both lists allocated and empty, creating any list that is null, so
    /// the object stays usable.
    /// </summary>
    public void Clear()
    {
        if (totalProduction == null)
        {
            totalProduction = new List<IDCNT>();
        }
        if (totalConsumption == null)
        {
            totalConsumption = new List<IDCNT>();
        }

        totalProduction.Clear();
        totalConsumption.Clear();
    }

    /// <summary>
    /// Returns the count of the first entry with this id. When no entry exists it appends a zero
    /// entry and returns 0, so reading an item also registers it in the list.
    /// </summary>
    public int GetItemProduction(int itemId)
    {
        for (int i = 0; i < totalProduction.Count; i++)
        {
            if (totalProduction[i].id == itemId)
            {
                return totalProduction[i].count;
            }
        }

        var idcnt = new IDCNT(itemId, 0);
        totalProduction.Add(idcnt);
        return idcnt.count;
    }

    /// <summary>
    /// Does the same lookup as GetItemProduction, over the consumption list, and also appends a
    /// zero entry for an unseen id.
    /// </summary>
    public int GetItemConsumption(int itemId)
    {
        for (int i = 0; i < totalConsumption.Count; i++)
        {
            if (totalConsumption[i].id == itemId)
            {
                return totalConsumption[i].count;
            }
        }

        var idcnt = new IDCNT(itemId, 0);
        totalConsumption.Add(idcnt);
        return idcnt.count;
    }

    /// <summary>
    /// Overwrites the first entry with this id, or appends one when none exists. For example, with
    /// [(3,10)], SetItemProduction(3,4) gives [(3,4)], and then SetItemProduction(8,1) gives
    /// [(3,4),(8,1)].
    /// </summary>
    public void SetItemProduction(int itemId, int count)
    {
        var idcnt = new IDCNT(itemId, count);
        for (int i = 0; i < totalProduction.Count; i++)
        {
            if (totalProduction[i].id == itemId)
            {
                totalProduction[i] = idcnt;
                return;
            }
        }

        totalProduction.Add(idcnt);
    }

    public void SetItemConsumption(int itemId, int count)
    {
        var idcnt = new IDCNT(itemId, count);
        for (int i = 0; i < totalConsumption.Count; i++)
        {
            if (totalConsumption[i].id == itemId)
            {
                totalConsumption[i] = idcnt;
                return;
            }
        }

        totalConsumption.Add(idcnt);
    }

    /// <summary>
    /// Reads the first matching entry, adds count to it and stores it back at the same index. For
    /// example, [(3,10)] with AddItemProduction(3,5) gives [(3,15)]. An unseen id is appended with
    /// count as its starting value, and a negative count lowers the total.
    /// </summary>
    public void AddItemProduction(int itemId, int count)
    {
        for (int i = 0; i < totalProduction.Count; i++)
        {
            if (totalProduction[i].id == itemId)
            {
                var idcnt = totalProduction[i];
                idcnt.count += count;
                totalProduction[i] = idcnt;
                return;
            }
        }

        var newIdcnt = new IDCNT(itemId, count);
        totalProduction.Add(newIdcnt);
    }

    public void AddItemConsumption(int itemId, int count)
    {
        for (int i = 0; i < totalConsumption.Count; i++)
        {
            if (totalConsumption[i].id == itemId)
            {
                var idcnt = totalConsumption[i];
                idcnt.count += count;
                totalConsumption[i] = idcnt;
                return;
            }
        }

        var newIdcnt = new IDCNT(itemId, count);
        totalConsumption.Add(newIdcnt);
    }

    /// <summary>
    /// Merges duplicate ids in each list into their first occurrence, summing the counts and
    /// removing the later copies. For example, [(5,2),(7,1),(5,3)] becomes [(5,5),(7,1)].
    /// </summary>
    private void Arrange()
    {
        for (int i = 0; i < totalProduction.Count; i++)
        {
            int id = totalProduction[i].id;
            int _count = totalProduction[i].count;
            bool flag = false;
            for (int j = i + 1; j < totalProduction.Count; j++)
            {
                if (totalProduction[j].id == id)
                {
                    flag = true;
                    _count += totalProduction[j].count;
                    totalProduction.RemoveAt(j);
                    // Steps back after RemoveAt because the next element has shifted into index j;
                    // without this it would be skipped.
                    j--;
                }
            }
            // Rewrites the entry only when a duplicate was merged into it, so entries with unique
            // ids stay untouched.
            if (flag)
            {
                var idcnt = new IDCNT(id, _count);
                totalProduction[i] = idcnt;
            }
        }

        for (int i = 0; i < totalConsumption.Count; i++)
        {
            int id = totalConsumption[i].id;
            int _count = totalConsumption[i].count;
            bool flag = false;
            for (int j = i + 1; j < totalConsumption.Count; j++)
            {
                if (totalConsumption[j].id == id)
                {
                    flag = true;
                    _count += totalConsumption[j].count;
                    totalConsumption.RemoveAt(j);
                    j--;
                }
            }
            if (flag)
            {
                var idcnt = new IDCNT(id, _count);
                totalConsumption[i] = idcnt;
            }
        }
    }

    /// <summary>
    /// Reads the layout that Export_Main writes. The leading version int is read and discarded.
    /// Both lists are rebuilt from scratch, so earlier contents are lost, and entries are added as
    /// stored, so duplicate ids in the stream stay duplicated.
    /// </summary>
    public void Import_Main(BinaryReader r)
    {
        r.ReadInt32(); // version
        this.seedKey = r.ReadInt64();
        totalProduction = new List<IDCNT>();
        int count = r.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int id = r.ReadInt32();
            int cnt = r.ReadInt32();
            var idcnt = new IDCNT(id, cnt);
            totalProduction.Add(idcnt);
        }
        totalConsumption = new List<IDCNT>();
        count = r.ReadInt32();
        for (int i = 0; i < count; i++)
        {
            int id = r.ReadInt32();
            int cnt = r.ReadInt32();
            var idcnt = new IDCNT(id, cnt);
            totalConsumption.Add(idcnt);
        }
    }

    public void Export_Main(BinaryWriter w)
    {
        // Writes version 0 first; Import_Main skips this int. The two methods must keep the same
        // field order: the seed key as 8 bytes, then each list's count and its id and count pairs
        // as 4-byte ints.
        w.Write(0);
        w.Write(seedKey);
        w.Write(totalProduction.Count);
        for (int i = 0; i < totalProduction.Count; i++)
        {
            w.Write(totalProduction[i].id);
            w.Write(totalProduction[i].count);
        }
        w.Write(totalConsumption.Count);
        for (int i = 0; i < totalConsumption.Count; i++)
        {
            w.Write(totalConsumption[i].id);
            w.Write(totalConsumption[i].count);
        }
    }
}
