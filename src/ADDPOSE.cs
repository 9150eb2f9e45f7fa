/*
 * Serializable value of nine floats: px, py, pz, rx, ry, rz, rw, t1 and t2.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public struct ADDPOSE
{
    public float px;
    public float py;
    public float pz;
    public float rx;
    public float ry;
    public float rz;
    public float rw;
    public float t1;
    public float t2;
    /// <summary>
    /// Sets every field to zero, rw included.
    /// </summary>
    public void SetZero()
    {
        this.px = 0;
        this.py = 0;
        this.pz = 0;
        this.rx = 0;
        this.ry = 0;
        this.rz = 0;
        this.rw = 0;
        this.t1 = 0;
        this.t2 = 0;
    }
}
