// Stands in for Unity's materials: a material keeps every value set on it and reads it back.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<int, float> floats = new Dictionary<int, float>();
		Dictionary<int, Color> colors = new Dictionary<int, Color>();
		Dictionary<int, Vector4> vectors = new Dictionary<int, Vector4>();
		Dictionary<int, Texture> textures = new Dictionary<int, Texture>();
		Dictionary<int, Vector2> textureScales = new Dictionary<int, Vector2>();
		Dictionary<int, Vector2> textureOffsets = new Dictionary<int, Vector2>();
		Dictionary<int, ComputeBuffer> buffers = new Dictionary<int, ComputeBuffer>();
		Dictionary<int, float[]> floatArrays = new Dictionary<int, float[]>();
		Dictionary<int, Vector4[]> vectorArrays = new Dictionary<int, Vector4[]>();

		public Shader shader;
		public int renderQueue = 2000;

		public Material()
		{
		}

		public Material(Material source)
		{
			this.name = source.name;
			this.shader = source.shader;
			this.renderQueue = source.renderQueue;
			this.floats = new Dictionary<int, float>(source.floats);
			this.colors = new Dictionary<int, Color>(source.colors);
			this.vectors = new Dictionary<int, Vector4>(source.vectors);
			this.textures = new Dictionary<int, Texture>(source.textures);
			this.textureScales = new Dictionary<int, Vector2>(source.textureScales);
			this.textureOffsets = new Dictionary<int, Vector2>(source.textureOffsets);
			this.buffers = new Dictionary<int, ComputeBuffer>(source.buffers);
			this.floatArrays = new Dictionary<int, float[]>(source.floatArrays);
			this.vectorArrays = new Dictionary<int, Vector4[]>(source.vectorArrays);
		}

		static readonly int mainTexId = Shader.PropertyToID("_MainTex");
		static readonly int colorId = Shader.PropertyToID("_Color");

		// A material here has the one pass that every stand-in shader has.
		public int passCount
		{
			get { return 1; }
		}

		public Color color
		{
			get { return this.GetColor(Material.colorId); }
			set { this.SetColor(Material.colorId, value); }
		}

		public Texture mainTexture
		{
			get { return this.GetTexture(Material.mainTexId); }
			set { this.SetTexture(Material.mainTexId, value); }
		}

		public Vector2 mainTextureOffset
		{
			get { return this.textureOffsets.TryGetValue(Material.mainTexId, out Vector2 v) ? v : Vector2.zero; }
			set { this.textureOffsets[Material.mainTexId] = value; }
		}

		public Vector2 mainTextureScale
		{
			get { return this.textureScales.TryGetValue(Material.mainTexId, out Vector2 v) ? v : Vector2.one; }
			set { this.textureScales[Material.mainTexId] = value; }
		}

		public void SetFloat(string name, float value)
		{
			this.floats[Shader.PropertyToID(name)] = value;
		}

		public float GetFloat(string name)
		{
			return this.GetFloat(Shader.PropertyToID(name));
		}

		public float GetFloat(int nameID)
		{
			return this.floats.TryGetValue(nameID, out float v) ? v : 0f;
		}

		// Unity keeps an int property as a float.
		public void SetInt(string name, int value)
		{
			this.floats[Shader.PropertyToID(name)] = value;
		}

		public void SetColor(string name, Color value)
		{
			this.SetColor(Shader.PropertyToID(name), value);
		}

		void SetColor(int nameID, Color value)
		{
			this.colors[nameID] = value;
		}

		public Color GetColor(string name)
		{
			return this.GetColor(Shader.PropertyToID(name));
		}

		Color GetColor(int nameID)
		{
			return this.colors.TryGetValue(nameID, out Color v) ? v : new Color(0f, 0f, 0f, 0f);
		}

		public void SetVector(string name, Vector4 value)
		{
			this.vectors[Shader.PropertyToID(name)] = value;
		}

		public Vector4 GetVector(string name)
		{
			return this.vectors.TryGetValue(Shader.PropertyToID(name), out Vector4 v) ? v : Vector4.zero;
		}

		public void SetTexture(string name, Texture value)
		{
			this.SetTexture(Shader.PropertyToID(name), value);
		}

		void SetTexture(int nameID, Texture value)
		{
			this.textures[nameID] = value;
		}

		public Texture GetTexture(int nameID)
		{
			return this.textures.TryGetValue(nameID, out Texture v) ? v : null;
		}

		/// <summary>
		/// Lists only the textures set on this material, while Unity lists every texture property
		/// of the shader, set or not.
		/// </summary>
		public int[] GetTexturePropertyNameIDs()
		{
			return new List<int>(this.textures.Keys).ToArray();
		}

		public void SetTextureScale(string name, Vector2 value)
		{
			this.textureScales[Shader.PropertyToID(name)] = value;
		}

		public void SetBuffer(string name, ComputeBuffer value)
		{
			this.buffers[Shader.PropertyToID(name)] = value;
		}

		public void SetBuffer(int nameID, ComputeBuffer value)
		{
			this.buffers[nameID] = value;
		}

		public void SetFloatArray(string name, float[] values)
		{
			this.floatArrays[Shader.PropertyToID(name)] = (float[])values.Clone();
		}

		public void SetVectorArray(string name, Vector4[] values)
		{
			this.vectorArrays[Shader.PropertyToID(name)] = (Vector4[])values.Clone();
		}

		// Readies the pass for drawing; there is nothing to draw to, and the pass is there.
		public bool SetPass(int pass)
		{
			return pass >= 0 && pass < this.passCount;
		}
	}

	/// <summary>
	/// Holds no values here, unlike Unity's, which keeps property values for a draw.
	/// </summary>
	public sealed class MaterialPropertyBlock
	{
	}
}
