/*
 * Inspector-triggered tests of a HatredList: hate applies ht's target and value as HATE when add
 * is set and as LOVE otherwise, and merge calls h.Merge with beMergedList by ref; each flag clears
 * itself.
 */
using UnityEngine;

public class TestHatredList : MonoBehaviour
{
    public HatredList h;
    public HatredTarget ht;
    public bool hate = false;
    public bool add = false;
    public bool merge = false;
    public HatredList beMergedList;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if (hate)
        {
            hate = false;
            h.HateTarget(ht.target, ht.value, add? EHatredOperation.HATE : EHatredOperation.LOVE);
        }
        if (merge)
        {
            merge = false;
            h.Merge(ref beMergedList);
        }
    }
}
