/*
 * Builds Unity meshes from a padded grid of two-byte voxel cells (shape byte, then material byte),
 * using per-shape vertex tables in VoxelShape and hiding any face that the neighbouring cell's
 * shape covers. Each Compute variant writes surviving vertices into the shared Output buffers. It
 * then hands them to an OutputStruct fill method, which copies the first vertexCount entries into
 * the Mesh. Indices are always the identity sequence, so every three consecutive emitted vertices
 * form one triangle, and index ranges equal vertex ranges. Init must run before any Compute call;
 * Destroy releases the buffers, and Init must run again before the next use.
 */
using System;
using UnityEngine;

public static class VoxelComputer
{
    /// <summary>
    /// Shared scratch state for every Compute variant and for the fill methods, which read
    /// VoxelComputer.Output directly. Because it is static, two meshes must not be built at the
    /// same time.
    /// </summary>
    public static OutputStruct Output;

    /// <summary>
    /// Number of material passes made by Compute. indexOffsets holds MAX_MAT+1 entries so that
    /// material i spans [indexOffsets[i], indexOffsets[i+1]).
    /// </summary>
    public const int MAX_MAT = 8;

    /// <summary>
    /// Allocates the fixed-capacity buffers once. A call that emits more vertices than this
    /// capacity throws IndexOutOfRangeException on the write past the end.
    /// </summary>
    public static void Init()
    {
        // Capacity is 64*64*64 = 262144 vertices, shared by all attributes and by the index list.
        int MAX_VOXELS = 64*64*64;

        Output = new OutputStruct();
        Output.vertices = new Vector3[MAX_VOXELS];
        Output.normals = new Vector3[MAX_VOXELS];
        Output.tangents = new Vector4[MAX_VOXELS];
        Output.uv1s = new Vector2[MAX_VOXELS];
        Output.uv2s = new Vector2[MAX_VOXELS];
        Output.indices = new int[MAX_VOXELS];

        // The identity list 0..262143 is kept separately so each Compute call can restore
        // Output.indices with a single Array.Copy.
        OutputStruct.initial_indices = new int[MAX_VOXELS];
        for (int i = 0; i < MAX_VOXELS; i ++)
            OutputStruct.initial_indices[i] = i;

        // Nine slots: eight per-material start offsets plus the total vertex count in slot
        // MAX_MAT.
        Output.indexOffsets = new int[MAX_MAT+1];
    }

    /// <summary>
    /// Drops every buffer and sets Output to null. Any Compute call after this throws a
    /// NullReferenceException at its first Output access until Init runs again.
    /// </summary>
    public static void Destroy()
    {
        Output.vertices = null;
        Output.normals = null;
        Output.tangents = null;
        Output.uv1s = null;
        Output.uv2s = null;
        Output.indices = null;
        Output.vertexCount = 0;
        Output.indexOffsets = null;
        Output = null;
    }

    /// <summary>
    /// Emits one group of vertices per material value 0..7 by rescanning the whole grid once for
    /// each material. Vertices therefore come out sorted by material, and indexOffsets records
    /// where each group starts. Cells whose material byte is 8 or higher are never emitted.
    /// out_subs receives the material of each submesh.
    /// </summary>
    public static void Compute(Byte[] voxels, VoxelFilter[] filters, int x_size, int y_size, int z_size, Mesh mesh,int[] out_subs)
    {
        // The reset happens before the null check, so a call with null voxels or mesh still leaves
        // Output empty (count 0, all offsets 0).
        Array.Copy(OutputStruct.initial_indices, Output.indices, Output.indices.Length);
        Output.vertexCount = 0;
        Array.Clear(Output.indexOffsets, 0, MAX_MAT+1);

        if (voxels == null || mesh == null) return;

        mesh.Clear();

        // The grid is padded by one cell on each side, and x varies fastest, then z, then y. Cell
        // (x,y,z) sits at (y+1)*Y1X1 + (z+1)*X1 + (x+1). For 16x16x16: X1=18, Y1X1=324, and cell
        // (0,0,0) is cell 343, bytes 686 and 687. voxels must hold
        // 2*(x_size+2)*(y_size+2)*(z_size+2) bytes.
        int X1        = x_size + 2;
        int Y1X1      = X1 * (z_size + 2);
        int[] neigbour = new Int32[6];
        Byte[] bneigbour = new Byte[6];

        Vector3[] Vertices = Output.vertices;
        Vector3[] Normals = Output.normals;
        Vector4[] Tangents = Output.tangents;
        Vector2[] UV1s = Output.uv1s;
        Vector2[] UV2s = Output.uv2s;
        int[] Indices = Output.indices;

        int[]      VertexCount = VoxelShape.VertexCount;
        Vector3[][] Vertex      = VoxelShape.Vertices;
        Vector3[][] Normal      = VoxelShape.Normals;
        Vector4[][] Tangent     = VoxelShape.Tangents;
        Vector3[][] Uv          = VoxelShape.UVs;
        int[][]    Attribute   = VoxelShape.Attributes;
        UInt64[,]   MatchTable  = VoxelShape.MatchTable;

        int filters_length  = (filters == null ? 0 : filters.Length);
        VoxelFilter filter0 = (filters_length > 0 ? filters[0] : null);
        VoxelFilter filter1 = (filters_length > 1 ? filters[1] : null);
        VoxelFilter filter2 = (filters_length > 2 ? filters[2] : null);
        VoxelFilter filter3 = (filters_length > 3 ? filters[3] : null);

        int c=0;
        // Each pass starts from the current running count c, so an empty material gets the same
        // offset as the next one and spans zero vertices.
        for (int i = 0; i<MAX_MAT; i++)
        {
            Output.indexOffsets[i] = c;
            int di=0;
            // Skips the y=-1 padding layer. Then X1 skips the z=-1 row, and 1 skips the x=-1 cell,
            // so di lands on interior cell (0,y,z).
            di+=Y1X1;
            for (int y = 0; y < y_size; y++ )
            {
                di+=X1;
                for (int z = 0; z < z_size; z++ )
                {
                    di+=1;
                    for (int x = 0; x < x_size; x++ )
                    {
                        // di<<1 is the shape byte; the following byte is the material. Shape 0
                        // means empty.
                        Byte v1 = voxels[di<<1];
                        Byte m1 = voxels[(di<<1)+1];
                        if (v1==0 || m1!=i) {di+=1; continue;}
                        // Direction slots are 0=+x, 1=-x, 2=+y, 3=-y, 4=+z, 5=-z. The padding
                        // guarantees that every neighbour of an interior cell lies inside the
                        // array.
                        neigbour[0] = (di + 1);
                        neigbour[1] = (di - 1);
                        neigbour[2] = (di + Y1X1);
                        neigbour[3] = (di - Y1X1);
                        neigbour[4] = (di + X1);
                        neigbour[5] = (di - X1);
                        bneigbour[0] = voxels[neigbour[0]<<1];
                        bneigbour[1] = voxels[neigbour[1]<<1];
                        bneigbour[2] = voxels[neigbour[2]<<1];
                        bneigbour[3] = voxels[neigbour[3]<<1];
                        bneigbour[4] = voxels[neigbour[4]<<1];
                        bneigbour[5] = voxels[neigbour[5]<<1];

                        // Shape byte v1 selects the per-shape vertex, normal, tangent, UV and
                        // attribute tables, and VertexCount[v1] gives how many of those entries to
                        // emit.
                        Vector3[] Vv = Vertex[v1];
                        Vector3[] Vn = Normal[v1];
                        Vector4[] Vt = Tangent[v1];
                        Vector3[] Vu = Uv[v1];
                        int[] Va = Attribute[v1];
        
                        int vn = VertexCount[v1];
                        for (int t=0; t<vn; t++)
                        {
                            bool hide = false;
                            // The attribute gives the direction whose neighbour can hide this
                            // vertex; 255 means it is always kept. The vertex is dropped when bit
                            // (neighbour shape) is set in MatchTable[v1,n]. C# uses only the low
                            // six bits of a ulong shift count, so neighbour shape 65 tests the
                            // same bit as shape 1.
                            int n = Va[t];
                            if (n==255) hide=false;
                            else if ((MatchTable[v1,n] & (1UL<<bneigbour[n]))!=0UL) {hide=true;}
                    
                            // Since indices stay the identity, a triangle stays aligned only if
                            // its three vertices are kept or dropped together, so they must share
                            // one attribute.
                            if (!hide)
                            {
                                // Shape vertices are local to the cell and are offset by the
                                // interior cell coordinates. A 16-wide grid therefore spans about
                                // 0..16 on x.
                                Vertices[c].x = Vv[t].x + x;
                                Vertices[c].y = Vv[t].y + y;
                                Vertices[c].z = Vv[t].z + z;

                                UV1s[c].x = Vu[t].x;
                                UV1s[c].y = Vu[t].y;
                                // UV z picks the projection plane: 0 uses (y,z), 1 uses (x,z), and
                                // anything else uses (x,y). The matching cell coordinates are
                                // added so the texture continues across cells. For example, UV
                                // (0.5,0,1) in cell (3,4,5) becomes (3.5,5).
                                if (Vu[t].z == 0) {UV1s[c].x += y; UV1s[c].y += z;}
                                else if (Vu[t].z == 1) {UV1s[c].x += x; UV1s[c].y += z;}
                                else {UV1s[c].x += x; UV1s[c].y += y;}

                                UV2s[c].x = 0;
                                UV2s[c].y = 0;

                                Normals[c] = Vn[t];

                                Tangents[c].x = Vt[t].x;
                                Tangents[c].y = Vt[t].y;
                                Tangents[c].z = Vt[t].z;
                                Tangents[c].w = Vt[t].w;

                                // Up to four filters run in array order on the already-written
                                // vertex, normal and tangent, changing them in place. A null entry
                                // stops the chain, so filters after it are skipped, and entries
                                // past index 3 are never used.
                                if (filter0 != null)
                                {
                                    filter0.Filter(x, y, z, ref Vertices[c], ref Normals[c], ref Tangents[c]);
                                    if (filter1 != null)
                                    {
                                        filter1.Filter(x, y, z, ref Vertices[c], ref Normals[c], ref Tangents[c]);
                                        if (filter2 != null)
                                        {
                                            filter2.Filter(x, y, z, ref Vertices[c], ref Normals[c], ref Tangents[c]);
                                            if (filter3 != null) filter3.Filter(x, y, z, ref Vertices[c], ref Normals[c], ref Tangents[c]);
                                        }
                                    }
                                }

                                c++;
                            }
                        }
                        // Steps past this cell. After the x loop, the extra 1 skips the x=x_size
                        // padding cell and the next z's 1 skips x=-1.
                        di+=1;
                    }
                    di+=1;
                }
                // Together with the next row's +X1, this skips both z padding rows and moves di to
                // the start of the next y layer.
                di+=X1;
            }
            di+=Y1X1;
        }
        // Slot MAX_MAT closes the last material's range, giving FillMesh eight valid [start,end)
        // pairs.
        Output.vertexCount = c;
        Output.indexOffsets[MAX_MAT] = c;

        Output.FillMesh(mesh,out_subs);
    }
    
    /// <summary>
    /// Single pass over all non-empty cells regardless of material, emitting one submesh. The
    /// material is stored per vertex in uv2.y instead of splitting into submeshes, and only
    /// indexOffsets[MAX_MAT] is set.
    /// </summary>
    public static void ComputeMono(Byte[] voxels, VoxelFilter[] filters, int x_size, int y_size, int z_size, Mesh mesh)
    {
        Array.Copy(OutputStruct.initial_indices, Output.indices, Output.indices.Length);
        Output.vertexCount = 0;
        Array.Clear(Output.indexOffsets, 0, MAX_MAT+1);

        if (voxels == null || mesh == null) return;

        mesh.Clear();

        int X1        = x_size + 2;
        int Y1X1      = X1 * (z_size + 2);
        int n1 = 0;
        int j1 = 0;
        int[] neigbour = new Int32[6];
        Byte[] bneigbour = new Byte[6];
        j1+=Y1X1;

        Vector3[] Vertices = Output.vertices;
        Vector3[] Normals = Output.normals;
        Vector4[] Tangents = Output.tangents;
        Vector2[] UV1s = Output.uv1s;
        Vector2[] UV2s = Output.uv2s;
        int[] Indices = Output.indices;

        int[]      VertexCount = VoxelShape.VertexCount;
        Vector3[][] Vertex      = VoxelShape.Vertices;
        Vector3[][] Normal      = VoxelShape.Normals;
        Vector4[][] Tangent     = VoxelShape.Tangents;
        Vector3[][] Uv          = VoxelShape.UVs;
        int[][]    Attribute    = VoxelShape.Attributes;
        UInt64[,]  MatchTable   = VoxelShape.MatchTable;

        int length          = (filters == null ? 0 : filters.Length);
        VoxelFilter filter0 = (length > 0 ? filters[0] : null);
        VoxelFilter filter1 = (length > 1 ? filters[1] : null);
        VoxelFilter filter2 = (length > 2 ? filters[2] : null);
        VoxelFilter filter3 = (length > 3 ? filters[3] : null);

        for (int y = 0; y < y_size; y++ )
        {
            j1+=X1;
            for (int z = 0; z < z_size; z++ )
            {
                j1+=1;
                for (int x = 0; x < x_size; x++ )
                {
                    Byte v1 = voxels[j1<<1];
                    // The empty test comes before the material read, so empty cells cost one byte
                    // read.
                    if (v1==0) {j1+=1; continue;}
                    Byte m1 = voxels[(j1<<1)+1];
                    neigbour[0] = (j1 + 1);
                    neigbour[1] = (j1 - 1);
                    neigbour[2] = (j1 + Y1X1);
                    neigbour[3] = (j1 - Y1X1);
                    neigbour[4] = (j1 + X1);
                    neigbour[5] = (j1 - X1);
                    bneigbour[0] = voxels[neigbour[0]<<1];
                    bneigbour[1] = voxels[neigbour[1]<<1];
                    bneigbour[2] = voxels[neigbour[2]<<1];
                    bneigbour[3] = voxels[neigbour[3]<<1];
                    bneigbour[4] = voxels[neigbour[4]<<1];
                    bneigbour[5] = voxels[neigbour[5]<<1];

                    Vector3[] Vv = Vertex[v1];
                    Vector3[] Vn = Normal[v1];
                    Vector4[] Vt = Tangent[v1];
                    Vector3[] Vu = Uv[v1];
                    int[] Va = Attribute[v1];
    
                    int vn = VertexCount[v1];
                    for (int t=0; t<vn; t++)
                    {

                        bool hide = false;
                        int n = Va[t];
                        if (n==255) hide=false;
                        else if ((MatchTable[v1,n] & (1UL<<bneigbour[n]))!=0UL) {hide=true;}
                        if (!hide)
                        {
                            Vertices[n1].x = Vv[t].x + x;
                            Vertices[n1].y = Vv[t].y + y;
                            Vertices[n1].z = Vv[t].z + z;

                            // Packs a cell-offset 3D coordinate across two channels, (u.x+x,
                            // u.y+y) in uv and u.z+z in uv2.x, with the raw material value in
                            // uv2.y. Unlike Compute, no projection axis is chosen.
                            UV1s[n1].x = Vu[t].x + x;
                            UV1s[n1].y = Vu[t].y + y;
                            UV2s[n1].x = Vu[t].z + z;
                            UV2s[n1].y = m1;

                            Normals[n1] = Vn[t];

                            Tangents[n1].x = Vt[t].x;
                            Tangents[n1].y = Vt[t].y;
                            Tangents[n1].z = Vt[t].z;
                            Tangents[n1].w = Vt[t].w;

                            if (filter0 != null)
                            {
                                filter0.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                if (filter1 != null)
                                {
                                    filter1.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                    if (filter2 != null)
                                    {
                                        filter2.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                        if (filter3 != null) filter3.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                    }
                                }
                            }

                            n1++;
                        }
                    }
                    j1+=1;
                }
                j1+=1;
            }
            j1+=X1;
        }
        j1+=Y1X1;
        Output.vertexCount = n1;
        Output.indexOffsets[MAX_MAT] = n1;

        // The material offsets stay zero here, so only the single-submesh fill, which reads just
        // slot MAX_MAT, fits this output.
        Output.FillMesh_SingleSubmesh(mesh);
    }

    /// <summary>
    /// Builds every non-empty cell as shape 1 whatever its shape byte, using VoxelShape.PhysicsUVs
    /// for the texture coordinates. Neighbours are reduced to empty or solid before the hide test.
    /// </summary>
    public static void ComputeCube(Byte[] voxels, VoxelFilter[] filters, int x_size, int y_size, int z_size, Mesh mesh)
    {
        Array.Copy(OutputStruct.initial_indices, Output.indices, Output.indices.Length);
        Output.vertexCount = 0;
        Array.Clear(Output.indexOffsets, 0, MAX_MAT+1);

        if (voxels == null || mesh == null) return;

        mesh.Clear();

        int X1        = x_size + 2;
        int Y1X1      = X1 * (z_size + 2);
        int n1 = 0;
        int j1 = 0;
        int[] neigbour = new Int32[6];
        Byte[] bneigbour = new Byte[6];
        j1+=Y1X1;

        Vector3[] Vertices = Output.vertices;
        Vector3[] Normals = Output.normals;
        Vector4[] Tangents = Output.tangents;
        Vector2[] UV1s = Output.uv1s;
        Vector2[] UV2s = Output.uv2s;
        int[] Indices = Output.indices;

        int[]      VertexCount = VoxelShape.VertexCount;
        Vector3[][] Vertex      = VoxelShape.Vertices;
        Vector3[][] Normal      = VoxelShape.Normals;
        Vector4[][] Tangent     = VoxelShape.Tangents;
        Vector3[][] Uv          = VoxelShape.PhysicsUVs;
        int[][]    Attribute    = VoxelShape.Attributes;
        UInt64[,]  MatchTable   = VoxelShape.MatchTable;

        int length          = (filters == null ? 0 : filters.Length);
        VoxelFilter filter0 = (length > 0 ? filters[0] : null);
        VoxelFilter filter1 = (length > 1 ? filters[1] : null);
        VoxelFilter filter2 = (length > 2 ? filters[2] : null);
        VoxelFilter filter3 = (length > 3 ? filters[3] : null);

        // The tables for shape 1 are fetched once outside the loops, since every emitted cell uses
        // them.
        Vector3[] Vv = Vertex[1];
        Vector3[] Vn = Normal[1];
        Vector4[] Vt = Tangent[1];
        Vector3[] Vu = Uv[1];
        int[] Va = Attribute[1];
        int vn = VertexCount[1];

        for (int y = 0; y < y_size; y++ )
        {
             j1+=X1;
             for (int z = 0; z < z_size; z++ )
             {
                  j1+=1;
                  for (int x = 0; x < x_size; x++ )
                  {
                        Byte v1 = voxels[j1<<1];
                        if (v1==0) {j1+=1; continue;}
                        // Forces the MatchTable row to shape 1, so the hide test uses the same row
                        // as the tables fetched above.
                        v1=1;
                        float m1 = voxels[(j1<<1)+1];
                        neigbour[0] = (j1 + 1);
                        neigbour[1] = (j1 - 1);
                        neigbour[2] = (j1 + Y1X1);
                        neigbour[3] = (j1 - Y1X1);
                        neigbour[4] = (j1 + X1);
                        neigbour[5] = (j1 - X1);
                        // Neighbour shapes collapse to 0 or 1, so MatchTable[1,n] is tested only
                        // at bit 0 or bit 1. Any non-empty neighbour acts like a shape-1 cell.
                        bneigbour[0] = (voxels[neigbour[0]<<1])>0 ? (Byte)1 : (Byte)0;
                        bneigbour[1] = (voxels[neigbour[1]<<1])>0 ? (Byte)1 : (Byte)0;
                        bneigbour[2] = (voxels[neigbour[2]<<1])>0 ? (Byte)1 : (Byte)0;
                        bneigbour[3] = (voxels[neigbour[3]<<1])>0 ? (Byte)1 : (Byte)0;
                        bneigbour[4] = (voxels[neigbour[4]<<1])>0 ? (Byte)1 : (Byte)0;
                        bneigbour[5] = (voxels[neigbour[5]<<1])>0 ? (Byte)1 : (Byte)0;
    
                        for (int t=0; t<vn; t++)
                        {

                            bool hide = false;
                            int n = Va[t];
                            if (n==255) hide=false;
                            else if ((MatchTable[v1,n] & (1UL<<bneigbour[n]))!=0UL) {hide=true;}
                            if (!hide)
                            {
                                Vertices[n1].x = Vv[t].x + x;
                                Vertices[n1].y = Vv[t].y + y;
                                Vertices[n1].z = Vv[t].z + z;

                                UV1s[n1].x = Vu[t].x + x;
                                UV1s[n1].y = Vu[t].y + y;
                                UV2s[n1].x = Vu[t].z + z;
                                UV2s[n1].y = m1;

                                Normals[n1] = Vn[t];

                                Tangents[n1].x = Vt[t].x;
                                Tangents[n1].y = Vt[t].y;
                                Tangents[n1].z = Vt[t].z;
                                Tangents[n1].w = Vt[t].w;

                                if (filter0 != null)
                                {
                                    filter0.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                    if (filter1 != null)
                                    {
                                        filter1.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                        if (filter2 != null)
                                        {
                                            filter2.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                            if (filter3 != null) filter3.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                        }
                                    }
                                }
                                n1++;
                            }
                        }
                        j1+=1;
                    }
                    j1+=1;
                }
                j1+=X1;
            }
            j1+=Y1X1;

        Output.vertexCount = n1;
        Output.indexOffsets[MAX_MAT] = n1;

        Output.FillMesh_SingleSubmesh(mesh);
    }

    /// <summary>
    /// Visits every cell of the padded grid, padding layers included, with x, y and z running from
    /// -1 to size. It emits geometry for any non-empty cell, so padding cells produce vertices at
    /// coordinate -1 or size.
    /// </summary>
    public static void ComputeBorder(Byte[] voxels, VoxelFilter[] filters, int x_size, int y_size, int z_size, Mesh mesh)
    {
        Array.Copy(OutputStruct.initial_indices, Output.indices, Output.indices.Length);
        Output.vertexCount = 0;
        Array.Clear(Output.indexOffsets, 0, MAX_MAT+1);

        if (voxels == null || mesh == null) return;

        mesh.Clear();

        int X1        = x_size + 2;
        int Y1X1      = X1 * (z_size + 2);
        int n1 = 0;
        // Starts at cell 0 with no layer or row skips, because the loops cover the padding too.
        // The index simply advances by 1 per cell.
        int j1 = 0;
        int[] neigbour = new Int32[6];
        Byte[] bneigbour = new Byte[6];

        Vector3[] Vertices = Output.vertices;
        Vector3[] Normals = Output.normals;
        Vector4[] Tangents = Output.tangents;
        Vector2[] UV1s = Output.uv1s;
        Vector2[] UV2s = Output.uv2s;
        int[] Indices = Output.indices;

        int[]      VertexCount = VoxelShape.VertexCount;
        Vector3[][] Vertex      = VoxelShape.Vertices;
        Vector3[][] Normal      = VoxelShape.Normals;
        Vector4[][] Tangent     = VoxelShape.Tangents;
        Vector3[][] Uv          = VoxelShape.UVs;
        int[][]    Attribute    = VoxelShape.Attributes;
        UInt64[,]  MatchTable   = VoxelShape.MatchTable;

        int length          = (filters == null ? 0 : filters.Length);
        VoxelFilter filter0 = (length > 0 ? filters[0] : null);
        VoxelFilter filter1 = (length > 1 ? filters[1] : null);
        VoxelFilter filter2 = (length > 2 ? filters[2] : null);
        VoxelFilter filter3 = (length > 3 ? filters[3] : null);

        for (int y = -1; y <= y_size; y++ )
        {
            for (int z = -1; z <= z_size; z++ )
            {
                for (int x = -1; x <= x_size; x++ )
                {
                    Byte v1 = voxels[j1<<1];
                    if (v1==0) {j1+=1; continue;}
                    float m1 = voxels[(j1<<1)+1];
                    neigbour[0] = (j1 + 1);
                    neigbour[1] = (j1 - 1);
                    neigbour[2] = (j1 + Y1X1);
                    neigbour[3] = (j1 - Y1X1);
                    neigbour[4] = (j1 + X1);
                    neigbour[5] = (j1 - X1);
                    // Neighbours that lie past the padded grid are treated as empty. These guards
                    // also keep reads in bounds: at j1=0 (x=y=z=-1) the -x neighbour would be cell
                    // -1, and at x=x_size a +1 step would reach the next row's first cell.
                    bneigbour[0] = (x < x_size) ? (voxels[(neigbour[0]<<1)]) : (Byte)0;
                    bneigbour[1] = (x >= 0    ) ? (voxels[(neigbour[1]<<1)]) : (Byte)0;
                    bneigbour[2] = (y < y_size) ? (voxels[(neigbour[2]<<1)]) : (Byte)0;
                    bneigbour[3] = (y >= 0    ) ? (voxels[(neigbour[3]<<1)]) : (Byte)0;
                    bneigbour[4] = (z < z_size) ? (voxels[(neigbour[4]<<1)]) : (Byte)0;
                    bneigbour[5] = (z >= 0    ) ? (voxels[(neigbour[5]<<1)]) : (Byte)0;

                    Vector3[] Vv = Vertex[v1];
                    Vector3[] Vn = Normal[v1];
                    Vector4[] Vt = Tangent[v1];
                    Vector3[] Vu = Uv[v1];
                    int[] Va = Attribute[v1];
    
                    int vn = VertexCount[v1];
                    for (int t=0; t<vn; t++)
                    {
                        bool hide = false;
                        int n = Va[t];
                        if (n==255) hide=false;
                        else if ((MatchTable[v1,n] & (1UL<<bneigbour[n]))!=0UL) {hide=true;}
                        if (!hide)
                        {
                            Vertices[n1].x = Vv[t].x + x;
                            Vertices[n1].y = Vv[t].y + y;
                            Vertices[n1].z = Vv[t].z + z;

                            UV1s[n1].x = Vu[t].x + x;
                            UV1s[n1].y = Vu[t].y + y;
                            UV2s[n1].x = Vu[t].z + z;
                            UV2s[n1].y = m1;

                            Normals[n1] = Vn[t];

                            Tangents[n1].x = Vt[t].x;
                            Tangents[n1].y = Vt[t].y;
                            Tangents[n1].z = Vt[t].z;
                            Tangents[n1].w = Vt[t].w;

                            if (filter0 != null)
                            {
                                filter0.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                if (filter1 != null)
                                {
                                    filter1.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                    if (filter2 != null)
                                    {
                                        filter2.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                        if (filter3 != null) filter3.Filter(x, y, z, ref Vertices[n1], ref Normals[n1], ref Tangents[n1]);
                                    }
                                }
                            }

                            n1++;
                        }
                    }
                    j1+=1;
                }
            }
        }
        Output.vertexCount = n1;
        Output.indexOffsets[MAX_MAT] = n1;

        Output.FillMesh_SingleSubmesh(mesh);
    }

    /// <summary>
    /// Holds the shared output buffers, each filled up to vertexCount, and copies them into a Mesh.
    /// </summary>
    public class OutputStruct
    {
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector4[] tangents;
        public Vector2[] uv1s;
        public Vector2[] uv2s;
        public int[] indices;
        /// <summary>
        /// Static because the identity list is the same for every buffer set, and Compute variants
        /// copy it into indices on each call.
        /// </summary>
        public static int[] initial_indices;

        /// <summary>
        /// Number of valid leading entries in each attribute buffer. Entries beyond it are left
        /// over from earlier calls.
        /// </summary>
        public int vertexCount;
        public int[] indexOffsets;

        /// <summary>
        /// Copies the live vertex data into exact-size arrays, then builds one submesh for each
        /// material that has vertices, largest first. out_subs[k] receives the material shown by
        /// submesh k, so out_subs needs at least one slot per non-empty material, up to eight.
        /// </summary>
        public void FillMesh(Mesh mesh, int[] out_subs)
        {
            // Slots past the submesh count are left at 0 after the whole array is cleared here.
            Array.Clear(out_subs, 0, out_subs.Length);
            mesh.Clear();
    
            // New arrays are sized to vertexCount because the Mesh takes the whole array, and the
            // shared buffers are 262144 long.
            Vector3[] Vertices = new Vector3[Output.vertexCount];
            Vector3[] Normals = new Vector3[Output.vertexCount];
            Vector4[] Tangents = new Vector4[Output.vertexCount];
            Vector2[] UV1s = new Vector2[Output.vertexCount];
            Vector2[] UV2s = new Vector2[Output.vertexCount];

            Array.Copy(vertices  , Vertices  , vertexCount);
            Array.Copy(normals   , Normals   , vertexCount);
            Array.Copy(tangents  , Tangents  , vertexCount);
            Array.Copy(uv1s      , UV1s      , vertexCount);
            Array.Copy(uv2s      , UV2s      , vertexCount);

            mesh.vertices   = Vertices;
            mesh.normals    = Normals;
            mesh.tangents   = Tangents;
            mesh.uv         = UV1s;
            mesh.uv2        = UV2s;

            int m = 0;
        
            // Collects the non-empty materials in ascending order. For offsets
            // [0,0,36,36,60,60,60,60,60], material 1 spans 36 vertices and material 3 spans 24,
            // giving out_subs [1,3] and m=2.
            for (int i=0; i<VoxelComputer.MAX_MAT; i++)
            {
                if (VoxelComputer.Output.indexOffsets[i+1]!=VoxelComputer.Output.indexOffsets[i])
                {
                    out_subs[m]=i;
                    m++;
                }
            }

            mesh.subMeshCount = m;

            // Exchange sort into descending range size, swapping only when the later range is
            // strictly larger. With ranges 24 then 36, the two entries swap to give [bigger,
            // smaller].
            for (int i=0; i<m-1; i++)
            {
                for (int j=i+1; j<m; j++)
                {
                    int a = VoxelComputer.Output.indexOffsets[out_subs[i]+1] - VoxelComputer.Output.indexOffsets[out_subs[i]];
                    int b = VoxelComputer.Output.indexOffsets[out_subs[j]+1] - VoxelComputer.Output.indexOffsets[out_subs[j]];
                    if (a<b)
                    {
                        int t = out_subs[j];
                        out_subs[j]=out_subs[i];
                        out_subs[i]=t;
                    }
                }
            }

            // Submesh i takes the index slice of material out_subs[i]. In the example, submesh 0
            // gets indices 0..35 and submesh 1 gets 36..59.
            for (int i=0; i<m; i++)
            {
                int l = VoxelComputer.Output.indexOffsets[out_subs[i]+1] - VoxelComputer.Output.indexOffsets[out_subs[i]];
                int[] t_indices = new int[l];
                Array.Copy(indices, VoxelComputer.Output.indexOffsets[out_subs[i]], t_indices, 0, l);
                mesh.SetTriangles(t_indices, i);
            }
        }

        /// <summary>
        /// Same vertex copy as FillMesh, but every emitted vertex goes into submesh 0. This suits
        /// the variants that set only the total in indexOffsets.
        /// </summary>
        public void FillMesh_SingleSubmesh(Mesh mesh)
        {
            mesh.Clear();

            Vector3[] Vertices = new Vector3[Output.vertexCount];
            Vector3[] Normals = new Vector3[Output.vertexCount];
            Vector4[] Tangents = new Vector4[Output.vertexCount];
            Vector2[] UV1s = new Vector2[Output.vertexCount];
            Vector2[] UV2s = new Vector2[Output.vertexCount];

            Array.Copy(vertices  , Vertices  , vertexCount);
            Array.Copy(normals   , Normals   , vertexCount);
            Array.Copy(tangents  , Tangents  , vertexCount);
            Array.Copy(uv1s      , UV1s      , vertexCount);
            Array.Copy(uv2s      , UV2s      , vertexCount);

            mesh.vertices   = Vertices;
            mesh.normals    = Normals;
            mesh.tangents   = Tangents;
            mesh.uv         = UV1s;
            mesh.uv2        = UV2s;

            mesh.subMeshCount = 1;

            // The total count lives in slot MAX_MAT. Because the indices are the identity, the
            // first l entries are exactly 0..l-1.
            int l = VoxelComputer.Output.indexOffsets[VoxelComputer.MAX_MAT];
            int[] t_indices = new int[l];
            Array.Copy(indices, 0, t_indices, 0, l);
            mesh.SetTriangles(t_indices, 0);
        } 
    }
}
