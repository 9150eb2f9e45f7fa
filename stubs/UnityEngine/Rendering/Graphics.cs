// Stands in for Unity's immediate drawing (Graphics, GL): nothing is drawn; a texture copy copies the pixels.
using UnityEngine.Rendering;

namespace UnityEngine
{
	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer, Camera camera = null, int submeshIndex = 0, MaterialPropertyBlock properties = null, bool castShadows = true, bool receiveShadows = true)
		{
		}

		public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation, int materialIndex)
		{
		}

		public static void DrawMeshInstancedIndirect(Mesh mesh, int submeshIndex, Material material, Bounds bounds, ComputeBuffer bufferWithArgs, int argsOffset = 0, MaterialPropertyBlock properties = null, ShadowCastingMode castShadows = ShadowCastingMode.On, bool receiveShadows = true, int layer = 0, Camera camera = null, LightProbeUsage lightProbeUsage = LightProbeUsage.BlendProbes)
		{
		}

		public static void DrawProcedural(MeshTopology topology, int vertexCount, int instanceCount = 1)
		{
		}

		public static void DrawProceduralIndirect(MeshTopology topology, ComputeBuffer bufferWithArgs)
		{
		}

		// Copies a block of pixels between textures that keep pixels; others have none to copy.
		public static void CopyTexture(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, Texture dst, int dstElement, int dstMip, int dstX, int dstY)
		{
			Texture2D from = src as Texture2D;
			Texture2D to = dst as Texture2D;
			if (from == null || to == null)
				return;
			// Element and mip are never read, unlike Unity, which copies the given slice and mip
			// level; pixels outside either texture are skipped without error.
			for (int y = 0; y < srcHeight; y++)
				for (int x = 0; x < srcWidth; x++)
					if (srcX + x < from.width && srcY + y < from.height && dstX + x < to.width && dstY + y < to.height)
						to.SetPixelAt(dstX + x, dstY + y, from.GetPixelAt(srcX + x, srcY + y));
		}
	}

	public static class GL
	{
		public const int LINES = 1;
		public const int QUADS = 7;

		public static void PushMatrix()
		{
		}

		public static void PopMatrix()
		{
		}

		public static void LoadOrtho()
		{
		}

		public static void MultMatrix(Matrix4x4 m)
		{
		}

		public static void Begin(int mode)
		{
		}

		public static void End()
		{
		}

		public static void Color(Color c)
		{
		}

		public static void TexCoord2(float x, float y)
		{
		}

		public static void Vertex3(float x, float y, float z)
		{
		}

		public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor)
		{
		}
	}
}
