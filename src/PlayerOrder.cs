/*
 * Holds the player's current order plus a fixed array queue of up to 16 follow-up orders. Order
 * replaces everything with a single current order. Enqueue appends and promotes the head when
 * nothing is current, and Achieve and Abort advance by dequeuing. Each GameTick re-tests the
 * current order and completes Stop orders, reached Move orders, and Mine or Build orders whose
 * object is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlayerOrder
{
    public PlayerOrder(Player _player)
    {
        this.player = _player;
        this.orderQueue = new OrderNode[PlayerOrder.kMaxOrder];
    }

    public OrderNode[] orderQueue { get; private set; }

    public int orderCount { get; private set; }

    public OrderNode currentOrder { get; private set; }

    /// <summary>
    /// Nulls the slots from orderCount to the end, so removed orders stay unreferenced by the
    /// array.
    /// </summary>
    private void _trimEnd()
    {
        Array.Clear(this.orderQueue, this.orderCount, PlayerOrder.kMaxOrder - this.orderCount);
    }

    private OrderNode Dequeue()
    {
        if (this.orderCount > 0)
        {
            OrderNode result = this.orderQueue[0];
            // Shifts the rest one slot forward; the pre-decrement makes the copy length the new
            // count, e.g. 3 queued orders copy 2.
            Array.Copy(this.orderQueue, 1, this.orderQueue, 0, --this.orderCount);
            this._trimEnd();
            // The dequeued order is tested at once, so its targetReached matches the player's
            // position when it becomes current.
            this.ReachTest(result);
            return result;
        }
        return null;
    }

    /// <summary>
    /// A null order becomes a Stop, which the next GameTick completes.
    /// </summary>
    public void Order(OrderNode order)
    {
        if (order == null)
        {
            order = OrderNode.Stop;
        }
        this.ReachTest(order);
        this.currentOrder = order;
        // Drops every queued order; only the new one remains.
        this.orderCount = 0;
        this._trimEnd();
        this.player.gizmo.AddOrderGizmo(order);
    }

    public void Enqueue(OrderNode order)
    {
        if (order == null)
        {
            return;
        }
        // A full queue shows a localized tip and discards the order.
        if (this.orderCount == PlayerOrder.kMaxOrder)
        {
            UIRealtimeTip.Popup(Localization.Translate("指令列表已满"), true, 0);
            return;
        }
        this.orderQueue[this.orderCount++] = order;
        if (this.currentOrder == null)
        {
            this.currentOrder = this.Dequeue();
        }
        this.player.gizmo.AddOrderGizmo(order);
    }

    /// <summary>
    /// When chaining orders, the next one starts where the last queued order ends, falling back to
    /// the current order and then to the player.
    /// </summary>
    public Vector3 GetNextOrderStartPos(bool multiOrdering)
    {
        if (!multiOrdering)
        {
            return this.player.position;
        }
        if (this.orderCount > 0)
        {
            return this.orderQueue[this.orderCount - 1].target;
        }
        if (this.currentOrder != null)
        {
            return this.currentOrder.target;
        }
        return this.player.position;
    }

    /// <summary>
    /// Finds order by reference and returns its predecessor. That is none for the current order,
    /// the current order for the queue head, and otherwise the previous slot. An unknown order
    /// yields null for both.
    /// </summary>
    public void FindOrderAndPrevOrder(ref OrderNode order, ref OrderNode prev)
    {
        if (order == null)
        {
            prev = null;
            return;
        }
        if (order == this.currentOrder)
        {
            prev = null;
            return;
        }
        if (this.orderCount > 0)
        {
            if (order == this.orderQueue[0])
            {
                order = this.orderQueue[0];
                prev = this.currentOrder;
                return;
            }
            for (int i = 1; i < this.orderCount; i++)
            {
                if (order == this.orderQueue[i])
                {
                    order = this.orderQueue[i];
                    prev = this.orderQueue[i - 1];
                    return;
                }
            }
        }
        order = null;
        prev = null;
    }

    /// <summary>
    /// Achieve and Abort act the same: the next queued order, or null, becomes current.
    /// </summary>
    public void Achieve()
    {
        this.currentOrder = this.Dequeue();
    }

    public void Abort()
    {
        this.currentOrder = this.Dequeue();
    }

    public void Clear()
    {
        this.currentOrder = null;
        this.orderCount = 0;
        this._trimEnd();
    }

    /// <summary>
    /// On a planet, player and target are projected to the surface radius and compared against
    /// max(0.25, speed × 0.1). That tolerance is widened 1.5× at movement state Fly or above, e.g.
    /// 1.5 at speed 10 while flying. Off-planet the raw distance is used with the narrower
    /// tolerance.
    /// </summary>
    public void ReachTest(OrderNode order)
    {
        if (order == null)
        {
            return;
        }
        if (order.type == EOrderType.Stop)
        {
            order.targetReached = true;
            return;
        }
        order.targetReached = false;
        if (this.player.planetData != null)
        {
            float realRadius = this.player.planetData.realRadius;
            Vector3 a = this.player.position;
            Vector3 b = a.normalized * realRadius;
            Vector3 b2 = order.target.normalized * realRadius;
            float num = Mathf.Max(0.25f, this.player.speed * 0.1f);
            if (this.player.movementState >= EMovementState.Fly)
            {
                num *= 1.5f;
            }
            if (Vector3.Distance(b, b2) < num)
            {
                order.targetReached = true;
            }
        }
        else if (Vector3.Distance(this.player.position, order.target) < Mathf.Max(0.25f, this.player.speed * 0.1f))
        {
            order.targetReached = true;
        }
        // Object orders also count as reached once the player is no farther from the object than
        // the target point is.
        if (order.type == EOrderType.Mine || order.type == EOrderType.Attack || order.type == EOrderType.Build || order.type == EOrderType.Remove)
        {
            Vector3 heading = order.objPos - this.player.position;
            Vector3 heading2 = order.objPos - order.target;
            if (heading.sqrMagnitude <= heading2.sqrMagnitude)
            {
                order.targetReached = true;
            }
        }
    }

    public void GameTick(long time)
    {
        if (this.currentOrder != null)
        {
            this.ReachTest(this.currentOrder);
            if (this.currentOrder.type == EOrderType.Stop)
            {
                this.Achieve();
                return;
            }
            if (this.currentOrder.type == EOrderType.Move)
            {
                if (this.currentOrder.targetReached)
                {
                    this.Achieve();
                    return;
                }
            }
            else if (this.currentOrder.type == EOrderType.Mine)
            {
                // Mine orders end when the vegetable or vein lookup reads id 0, and at once for
                // any other object type.
                if (this.player.planetData != null)
                {
                    PlanetFactory factory = this.player.factory;
                    if (this.currentOrder.objType == EObjectType.Vegetable)
                    {
                        if (factory.GetVegeData(this.currentOrder.objId).id == 0)
                        {
                            this.Achieve();
                            return;
                        }
                    }
                    else if (this.currentOrder.objType == EObjectType.Vein)
                    {
                        if (factory.GetVeinData(this.currentOrder.objId).id == 0)
                        {
                            this.Achieve();
                            return;
                        }
                    }
                    else
                    {
                        this.Achieve();
                    }
                }
            }
            else if (this.currentOrder.type == EOrderType.Build)
            {
                if (this.player.planetData != null && this.player.factory.GetPrebuildData(this.currentOrder.objId).id == 0)
                {
                    this.Achieve();
                    return;
                }
            }
        }
    }

    public const int kMaxOrder = 16;

    private Player player;
}
