/*
 * Holds an id, a live flag set on creation, and a collider that ColliderPool supplies for the
 * given data.
 */
using UnityEngine;

public class ColliderObject{
    public int id;
    public bool live;
    public Collider collider;

    public ColliderObject(int _id , ColliderData _cdata){
        id = _id;
        live = true;
        collider = ColliderPool.TakeCollider(_cdata);
    }
}
