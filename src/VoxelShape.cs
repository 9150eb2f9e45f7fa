using UnityEngine;
using System;
using Random = UnityEngine.Random;

public static partial class VoxelShape
{
    public const int kShapeCnt = 64;
    public const int kAvailableCnt = 62;
    
    public const int kMaxVertexPerVoxel = 36;
    
    /// <summary>
    /// Each outer array has one slot per shape index, 0 to kShapeCnt-1; the inner arrays start out
    /// null.
    /// </summary>
    public static Vector3[][] Vertices = new Vector3[kShapeCnt][];
    public static Vector3[][] UVs = new Vector3[kShapeCnt][];
    public static Vector3[][] PhysicsUVs = new Vector3[kShapeCnt][];
    public static Vector3[][] Edges = new Vector3[kShapeCnt][];
    public static Vector3[][] Normals = new Vector3[kShapeCnt][];
    public static Vector4[][] Tangents = new Vector4[kShapeCnt][];
    public static int[][] Attributes = new int[kShapeCnt][];
    
    public static int[] VertexCount = new int[kShapeCnt];
    public static int[] EdgeCount = new int[kShapeCnt];

    /// <summary>
    /// Equals half of 1/256, that is 0.001953125.
    /// </summary>
    public const float PhysicsUVIndent = 0.5f/256;


    /// <summary>
    /// Stores obj at the cursor position, then advances the cursor. For example, cursor 3 writes
    /// arr[3] and leaves cursor at 4. Writing past the array's end throws IndexOutOfRangeException.
    /// </summary>
    public static void  ArrayAdd<T>(T[] arr, ref int cursor, T obj)
    {
        arr[cursor++] = obj;
    }
}
