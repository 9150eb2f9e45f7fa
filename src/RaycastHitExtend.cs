/*
 * Extensions on RaycastHit that return texture coordinates and a normal at the hit. For a
 * MeshCollider they blend the hit triangle's vertex data with the hit's barycentric coordinate;
 * otherwise they return the values the hit already carries.
 */
using UnityEngine;

/// <summary>
/// https://answers.unity.com/questions/1273435/calculate-hit-point-texture-x-and-y-coordinates-o.html
/// </summary>
public static class RaycastHitExtend
{
    public static Vector2 GetInversableTexcoord(this RaycastHit rch)
    {
        // Mathf.Sign gives 1 for zero, so only an odd number of negative scale axes makes the
        // product negative and takes the mesh path. Scale (1,-1,1) does; (-1,-1,1) does not.
        Transform t = rch.collider.transform;
        //如果这个物体在MeshRenderer下有拉伸，导致UV需要cov补偿
        if (Mathf.Sign(t.localScale.x) * Mathf.Sign(t.localScale.y) * Mathf.Sign(t.localScale.z) > 0)
            return rch.textureCoord;

        MeshCollider collider = rch.collider as MeshCollider;
        if (collider == null) return rch.textureCoord;

        // triangles holds three vertex indices per triangle, so triangleIndex * 3 + k picks corner
        // k. The weights x, y, z go to corners 0, 2 and 1, in that order.
        Mesh mesh = collider.sharedMesh;
        //获取包含纹理坐标的Mesh
        Vector2 uv0 = mesh.uv[mesh.triangles[rch.triangleIndex * 3 + 0]];
        Vector2 uv1 = mesh.uv[mesh.triangles[rch.triangleIndex * 3 + 1]];
        Vector2 uv2 = mesh.uv[mesh.triangles[rch.triangleIndex * 3 + 2]];
        return uv0 * rch.barycentricCoordinate.x + uv2 * rch.barycentricCoordinate.y + uv1 * rch.barycentricCoordinate.z;
    }

    public static Vector3 GetBaryNormal(this RaycastHit rch)
    {
        MeshCollider collider = rch.collider as MeshCollider;
        if (collider == null) return rch.normal;

        Mesh mesh = collider.sharedMesh;
        int[] triangles = mesh.triangles;
        Vector3[] normals = mesh.normals;
        // Weighted sum of the corner normals in the mesh's own space, with weights x, y, z on
        // corners 0, 1 and 2.
        Vector3 v0 = normals[triangles[rch.triangleIndex * 3 + 0]];
        Vector3 v1 = normals[triangles[rch.triangleIndex * 3 + 1]];
        Vector3 v2 = normals[triangles[rch.triangleIndex * 3 + 2]];
        return v0 * rch.barycentricCoordinate.x + v1 * rch.barycentricCoordinate.y + v2 * rch.barycentricCoordinate.z;
    }

    /// <summary>
    /// Same as GetInversableTexcoord, but reads uv2 and textureCoord2.
    /// </summary>
    public static Vector2 GetInversableTexcoord2(this RaycastHit rch)
    {
        Transform t = rch.collider.transform;
        //如果这个物体在MeshRenderer下有拉伸，导致UV需要cov补偿
        if (Mathf.Sign(t.localScale.x) * Mathf.Sign(t.localScale.y) * Mathf.Sign(t.localScale.z) > 0)
            return rch.textureCoord2;

        MeshCollider collider = rch.collider as MeshCollider;
        if (collider == null) return rch.textureCoord2;

        Mesh mesh = collider.sharedMesh;
        //获取包含纹理坐标的Mesh
        Vector2 uv0 = mesh.uv2[mesh.triangles[rch.triangleIndex * 3 + 0]];
        Vector2 uv1 = mesh.uv2[mesh.triangles[rch.triangleIndex * 3 + 1]];
        Vector2 uv2 = mesh.uv2[mesh.triangles[rch.triangleIndex * 3 + 2]];
        return uv0 * rch.barycentricCoordinate.x + uv2 * rch.barycentricCoordinate.y + uv1 * rch.barycentricCoordinate.z;
    }
}
