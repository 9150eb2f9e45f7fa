/*
 * Advances a point mass by one time step under a pull toward the origin. Velocity is updated
 * before position, so the new velocity moves the point.
 */
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using UnityEngine;

public struct MultithreadTestPhysicsObject
{
    public Vector3 pos;
    public Vector3 vel;
    public Vector3 acc;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void InternalUpdate(float dt)
    {
        float sqrMagnitude = this.pos.sqrMagnitude;
        Vector3 rhs = -this.pos.normalized;
        // The pull is 5·r² inside the unit radius and 5/r² outside it, so at r = 2 it is 1.25.
        if (sqrMagnitude < 1f)
        {
            this.acc = rhs * (sqrMagnitude * 5f);
        }
        else
        {
            this.acc = rhs * (1f / sqrMagnitude * 5f);
        }
        this.vel += this.acc * dt;
        this.pos += this.vel * dt;
    }
}
