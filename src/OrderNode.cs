/*
 * Plain record for one player order: a kind, a target point and, for object orders, the object's
 * kind, id and position. Static helpers build stop, move and mine orders. targetReached is filled
 * in by the order queue's reach test.
 */
using UnityEngine;

public class OrderNode
{
    public static OrderNode Stop
    {
        get
        {
            // Builds a new node on every read, so flags set on one Stop order never leak into
            // another.
            return new OrderNode(EOrderType.Stop, Vector3.zero, EObjectType.Entity, 0, Vector3.zero);
        }
    }

    public static OrderNode MoveTo(Vector3 target)
    {
        return new OrderNode(EOrderType.Move, target, EObjectType.Entity, 0, Vector3.zero);
    }

    public static OrderNode MineTarget(Vector3 target, EObjectType objType, int objId, Vector3 _objPos)
    {
        return new OrderNode(EOrderType.Mine, target, objType, objId, _objPos);
    }

    public OrderNode()
    {
    }

    public OrderNode(EOrderType _type, Vector3 _target, EObjectType _objType, int _objId, Vector3 _objPos)
    {
        this.type = _type;
        this.target = _target;
        this.objType = _objType;
        this.objId = _objId;
        this.objPos = _objPos;
    }

    public EOrderType type;

    public Vector3 target;

    public EObjectType objType;

    public int objId;

    public Vector3 objPos;

    public bool targetReached;
}
