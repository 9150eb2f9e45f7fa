/*
 * A sequential-layout record holding a path id, a next link, a position and a rotation.
 */
using System.Runtime.InteropServices;
using UnityEngine;

[StructLayout(LayoutKind.Sequential)]
public struct PathModel
{
    public int pathId;
    public int next;
    public Vector3 pos;
    public Quaternion rot;
    /// <summary>
    /// Equals the field sizes: 4+4+12+16 bytes.
    /// </summary>
    public const int dataLen = 36;

    public void SetEmpty()
    {
        pathId = 0;
        next = 0;
        pos = Vector3.zero;
        rot = Quaternion.identity;
    }
}
