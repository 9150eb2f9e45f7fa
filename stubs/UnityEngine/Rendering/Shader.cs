// Stands in for Unity's shaders: stable property ids, global shader values kept, and compute shaders that run nothing.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<int, object> globals = new Dictionary<int, object>();

		public static int PropertyToID(string name)
		{
			lock (Shader.ids)
			{
				if (!Shader.ids.TryGetValue(name, out int id))
				{
					id = Shader.ids.Count + 1;
					Shader.ids.Add(name, id);
				}
				return id;
			}
		}

		static void SetGlobal(string name, object value)
		{
			lock (Shader.globals)
				Shader.globals[Shader.PropertyToID(name)] = value;
		}

		public static void SetGlobalFloat(string name, float value)
		{
			Shader.SetGlobal(name, value);
		}

		public static void SetGlobalInt(string name, int value)
		{
			Shader.SetGlobal(name, (float)value);
		}

		public static void SetGlobalColor(string name, Color value)
		{
			Shader.SetGlobal(name, value);
		}

		public static void SetGlobalVector(string name, Vector4 value)
		{
			Shader.SetGlobal(name, value);
		}

		public static void SetGlobalTexture(string name, Texture value)
		{
			Shader.SetGlobal(name, value);
		}

		public static void SetGlobalBuffer(string name, ComputeBuffer value)
		{
			Shader.SetGlobal(name, value);
		}
	}

	public class ComputeShader : Object
	{
		readonly List<string> kernels = new List<string>();
		readonly Dictionary<int, object> values = new Dictionary<int, object>();

		/// <summary>
		/// Any name is accepted and given the next index; Unity throws for a kernel the shader does
		/// not have.
		/// </summary>
		public int FindKernel(string name)
		{
			int index = this.kernels.IndexOf(name);
			if (index < 0)
			{
				index = this.kernels.Count;
				this.kernels.Add(name);
			}
			return index;
		}

		// A plain thread-group size, so that callers that divide by it get a sane group count.
		public void GetKernelThreadGroupSizes(int kernelIndex, out uint x, out uint y, out uint z)
		{
			x = 64u;
			y = 1u;
			z = 1u;
		}

		public void SetFloat(string name, float value)
		{
			this.values[Shader.PropertyToID(name)] = value;
		}

		public void SetFloat(int nameID, float value)
		{
			this.values[nameID] = value;
		}

		public void SetInt(string name, int value)
		{
			this.values[Shader.PropertyToID(name)] = value;
		}

		public void SetInt(int nameID, int value)
		{
			this.values[nameID] = value;
		}

		public void SetBool(string name, bool value)
		{
			this.values[Shader.PropertyToID(name)] = value;
		}

		public void SetVector(string name, Vector4 value)
		{
			this.values[Shader.PropertyToID(name)] = value;
		}

		public void SetVector(int nameID, Vector4 value)
		{
			this.values[nameID] = value;
		}

		public void SetTexture(int kernelIndex, string name, Texture texture)
		{
			this.values[Shader.PropertyToID(name)] = texture;
		}

		public void SetBuffer(int kernelIndex, string name, ComputeBuffer buffer)
		{
			this.values[Shader.PropertyToID(name)] = buffer;
		}

		public void SetBuffer(int kernelIndex, int nameID, ComputeBuffer buffer)
		{
			this.values[nameID] = buffer;
		}

		// There is no GPU: a dispatch runs nothing.
		public void Dispatch(int kernelIndex, int threadGroupsX, int threadGroupsY, int threadGroupsZ)
		{
		}
	}
}
