/*
 * Base class for voxel-grid vertex deformers stored as BinaryData. A subclass is set up from an
 * axis and a size, and then bends each vertex's position, normal and tangent in place at a grid
 * coordinate.
 */
using UnityEngine;

public abstract class VoxelFilter : BinaryData
{
    public EAxis axis;

    public int size;

    public abstract int classId { get; }

    public abstract string displayName { get; }

    public abstract void Init(EAxis _axis, IntVector3 _size);

    public abstract void Normalize();

    public abstract void Filter(int x, int y, int z, ref Vector3 vertex, ref Vector3 normal, ref Vector4 tangent);

    public abstract void Free();

    public virtual void OnSizeChange(int _newsize)
    {
    }

    public virtual void OnSizeChange(int _newsize0, int _newsize1)
    {
    }

    public virtual void OnExpand(int _head, int _tail)
    {
    }

    public virtual void OnExpand(int _head, int _tail, int _left, int _right)
    {
    }

    /// <summary>
    /// Turns a stored class id back into a subclass: 1 is curve, 2 is fan and 3 is extrude. Any
    /// other id returns null.
    /// </summary>
    public static VoxelFilter CreateInstance(int classId)
    {
        return classId switch
        {
            1 => new VoxelFilter_Curve(), 
            2 => new VoxelFilter_Fan(), 
            3 => new VoxelFilter_Extrude(), 
            _ => null, 
        };
    }
}
