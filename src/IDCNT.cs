/*
 * Serializable plain data pairing an id with a count; the larger structs add an increment and a
 * maximum, and each constructor only copies its arguments.
 */
using UnityEngine;
using System;

/// <summary>
/// MaterialAdd时候，用来表示在扎营界面显示的一行信息：Id和数量
/// </summary>
[Serializable]
public struct IDCNT
{
    public int id;
    public int count;
    public IDCNT(int _id, int _count)
    {
        id = _id;
        count = _count;
    }
}

/// <summary>
/// 扎营界面上一行信息：Id, 数量和增量
/// </summary>
[Serializable]
public struct IDCNTINC
{
    public int id;
    public int count;
    public int inc;
    public IDCNTINC(int _id, int _count, int _inc)
    {
        id = _id;
        count = _count;
        inc = _inc;
    }
}

/// <summary>
/// Constructor order is id, count, max, inc, matching the field order.
/// </summary>
[Serializable]
public struct IDCNTMAX
{
    public int id;
    public int count;
    public int max;
    public int inc;
    public IDCNTMAX(int _id, int _count, int _max, int _inc)
    {
        id = _id;
        count = _count;
        max = _max;
        inc = _inc;
    }
}
