/*
 * Labels the local factory's enemies, entities and crafts on screen with their hash address
 * shifted right by 22 bits, each kind behind its own toggle. Every loop walks slots 1 to the pool
 * cursor and skips free slots, whose id differs from the index.
 */
using UnityEngine;

public class TestHashSystem : MonoBehaviour
{
    public bool showEnemyBucketIdx;
    public bool showEntityBucketIdx;
    public bool showCraftBucketIdx;

    void OnGUI()
    {
        var gd = GameMain.data;
        if (gd == null) return;
        var pf = gd.localPlanet == null ? null : gd.localPlanet.factory;
        if (pf == null) return;

        if (showEnemyBucketIdx)
        {
            EnemyData[] ed = pf.enemyPool;
            for (int j = pf.enemyCursor, i = 1; i < j; ++i)
            {
                if (ed[i].id != i) continue;
                Vector3 pos = Camera.main.WorldToScreenPoint(ed[i].pos.ToVector3());
                // WorldToScreenPoint measures y from the bottom and GUI from the top, so y is
                // flipped; labels sit 50 pixels above the point.
                pos.y = Screen.height - pos.y;
                GUI.Label(new Rect(pos.x, pos.y - 50, 270, 450), (ed[i].hashAddress >> 22).ToString());
            }
        }
        if (showEntityBucketIdx)
        {
            EntityData[] bs = pf.entityPool;
            for (int j = pf.entityCursor, i = 1; i < j; ++i)
            {
                if (bs[i].id != i) continue;
                Vector3 pos = Camera.main.WorldToScreenPoint(bs[i].pos);
                pos.y = Screen.height - pos.y;
                GUI.Label(new Rect(pos.x, pos.y - 50, 270, 450), (bs[i].hashAddress >> 22).ToString());
            }
        }
        if (showCraftBucketIdx)
        {
            CraftData[] cds = pf.craftPool;
            for (int j = pf.craftCursor, i = 1; i < j; ++i)
            {
                if (cds[i].id != i) continue;
                Vector3 pos = Camera.main.WorldToScreenPoint(cds[i].pos.ToVector3());
                pos.y = Screen.height - pos.y;
                GUI.Label(new Rect(pos.x, pos.y - 50, 270, 450), (cds[i].hashAddress >> 22).ToString());
            }
        }
    }
}
