// Stands in for Unity's textures: size and pixels are kept as set; nothing is uploaded to a GPU.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	public class Texture : Object
	{
		public virtual int width { get; set; }

		public virtual int height { get; set; }

		public FilterMode filterMode = FilterMode.Bilinear;

		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		static Texture2D white;

		public Texture2D() : this(1, 1, TextureFormat.RGBA32, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
		{
			// Format, mip chain and linear are ignored and pixels are always kept as float colors,
			// unlike Unity, which stores them in the given format.
			this.Resize(width, height);
		}

		void Resize(int width, int height)
		{
			this.width = width;
			this.height = height;
			this.pixels = new Color[width * height];
		}

		public static Texture2D whiteTexture
		{
			get
			{
				if (Texture2D.white == null)
				{
					Texture2D.white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
					for (int i = 0; i < 16; i++)
						Texture2D.white.pixels[i] = new Color(1f, 1f, 1f, 1f);
				}
				return Texture2D.white;
			}
		}

		internal Color GetPixelAt(int x, int y)
		{
			return this.pixels[y * this.width + x];
		}

		internal void SetPixelAt(int x, int y, Color color)
		{
			this.pixels[y * this.width + x] = color;
		}

		/// <summary>
		/// Out-of-range coordinates are dropped here; Unity clamps or repeats them according to the
		/// wrap mode.
		/// </summary>
		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < this.width && y < this.height)
				this.pixels[y * this.width + x] = color;
		}

		public void SetPixels(Color[] colors)
		{
			Array.Copy(colors, this.pixels, Math.Min(colors.Length, this.pixels.Length));
		}

		// Reads from the active render target; nothing is ever drawn there, so the pixels stay as they are.
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		// Uploads to the GPU in Unity; there is none.
		public void Apply()
		{
		}

		public void Apply(bool updateMipmaps)
		{
		}

		static byte ToByte(float v)
		{
			return (byte)Math.Round(Math.Clamp(v, 0f, 1f) * 255f);
		}

		// An 8-bit RGBA PNG, rows top first as the format wants (Unity's rows start at the bottom).
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				for (int y = this.height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < this.width; x++)
					{
						Color c = this.GetPixelAt(x, y);
						z.WriteByte(Texture2D.ToByte(c.r));
						z.WriteByte(Texture2D.ToByte(c.g));
						z.WriteByte(Texture2D.ToByte(c.b));
						z.WriteByte(Texture2D.ToByte(c.a));
					}
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			byte[] header = new byte[13];
			Png.WriteInt(header, 0, this.width);
			Png.WriteInt(header, 4, this.height);
			header[8] = 8;
			header[9] = 6;
			Png.WriteChunk(png, "IHDR", header);
			Png.WriteChunk(png, "IDAT", raw.ToArray());
			Png.WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		// An uncompressed scan-line OpenEXR file of 32-bit float RGBA.
		public byte[] EncodeToEXR()
		{
			MemoryStream s = new MemoryStream();
			BinaryWriter w = new BinaryWriter(s);
			// Always 32-bit floats here; Unity's EncodeToEXR without flags writes 16-bit half
			// floats.
			w.Write(20000630);
			w.Write(2);
			void Attribute(string name, string type, byte[] value)
			{
				w.Write(Encoding.ASCII.GetBytes(name + "\0" + type + "\0"));
				w.Write(value.Length);
				w.Write(value);
			}
			MemoryStream channels = new MemoryStream();
			BinaryWriter cw = new BinaryWriter(channels);
			foreach (string channel in new[] { "A", "B", "G", "R" })
			{
				cw.Write(Encoding.ASCII.GetBytes(channel + "\0"));
				cw.Write(2);
				cw.Write(0);
				cw.Write(1);
				cw.Write(1);
			}
			cw.Write((byte)0);
			byte[] window = new byte[16];
			Png.WriteIntLE(window, 8, this.width - 1);
			Png.WriteIntLE(window, 12, this.height - 1);
			Attribute("channels", "chlist", channels.ToArray());
			Attribute("compression", "compression", new byte[] { 0 });
			Attribute("dataWindow", "box2i", window);
			Attribute("displayWindow", "box2i", window);
			Attribute("lineOrder", "lineOrder", new byte[] { 0 });
			Attribute("pixelAspectRatio", "float", BitConverter.GetBytes(1f));
			Attribute("screenWindowCenter", "v2f", new byte[8]);
			Attribute("screenWindowWidth", "float", BitConverter.GetBytes(1f));
			w.Write((byte)0);
			int lineSize = this.width * 16;
			long first = s.Position + 8L * this.height;
			for (int line = 0; line < this.height; line++)
				w.Write(first + (long)line * (8 + lineSize));
			for (int line = 0; line < this.height; line++)
			{
				int y = this.height - 1 - line;
				w.Write(line);
				w.Write(lineSize);
				for (int x = 0; x < this.width; x++)
					w.Write(this.GetPixelAt(x, y).a);
				for (int x = 0; x < this.width; x++)
					w.Write(this.GetPixelAt(x, y).b);
				for (int x = 0; x < this.width; x++)
					w.Write(this.GetPixelAt(x, y).g);
				for (int x = 0; x < this.width; x++)
					w.Write(this.GetPixelAt(x, y).r);
			}
			w.Flush();
			return s.ToArray();
		}

		// Reads a PNG of 8-bit grey, RGB or RGBA; the texture takes its size and pixels.
		public bool LoadImage(byte[] data)
		{
			// Only PNG is read here, and not interlaced, palette or 16-bit ones; Unity also loads
			// these and JPG.
			Color[] decoded = Png.Decode(data, out int w, out int h);
			if (decoded == null)
				return false;
			this.Resize(w, h);
			this.pixels = decoded;
			return true;
		}
	}

	public static class ImageConversion
	{
		public static bool LoadImage(Texture2D tex, byte[] data)
		{
			return tex.LoadImage(data);
		}
	}

	static class Png
	{
		internal static void WriteInt(byte[] b, int at, int v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		internal static void WriteIntLE(byte[] b, int at, int v)
		{
			BitConverter.TryWriteBytes(new Span<byte>(b, at, 4), v);
		}

		static int ReadInt(byte[] b, int at)
		{
			return b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
		}

		static uint Crc(byte[] bytes, int start, int length)
		{
			uint crc = 0xFFFFFFFFu;
			for (int i = start; i < start + length; i++)
			{
				crc ^= bytes[i];
				for (int k = 0; k < 8; k++)
					crc = (crc & 1u) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
			}
			return crc ^ 0xFFFFFFFFu;
		}

		internal static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			Png.WriteInt(chunk, 0, data.Length);
			Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
			Array.Copy(data, 0, chunk, 8, data.Length);
			Png.WriteInt(chunk, data.Length + 8, (int)Png.Crc(chunk, 4, data.Length + 4));
			s.Write(chunk);
		}

		internal static Color[] Decode(byte[] data, out int width, out int height)
		{
			width = height = 0;
			if (data == null || data.Length < 33 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71)
				return null;
			int depth = 0;
			int colorType = 0;
			MemoryStream idat = new MemoryStream();
			for (int at = 8; at + 8 <= data.Length;)
			{
				int length = Png.ReadInt(data, at);
				string type = Encoding.ASCII.GetString(data, at + 4, 4);
				if (type == "IHDR")
				{
					width = Png.ReadInt(data, at + 8);
					height = Png.ReadInt(data, at + 12);
					depth = data[at + 16];
					colorType = data[at + 17];
					if (data[at + 20] != 0)
						return null;
				}
				else if (type == "IDAT")
					idat.Write(data, at + 8, length);
				else if (type == "IEND")
					break;
				at += length + 12;
			}
			int channels = colorType == 0 ? 1 : colorType == 2 ? 3 : colorType == 4 ? 2 : colorType == 6 ? 4 : 0;
			if (depth != 8 || channels == 0 || width <= 0 || height <= 0)
				return null;
			int stride = width * channels;
			byte[] raw = new byte[(stride + 1) * height];
			idat.Position = 0;
			using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
			{
				int read = 0;
				for (int n; read < raw.Length && (n = z.Read(raw, read, raw.Length - read)) > 0;)
					read += n;
			}
			byte[] prev = new byte[stride];
			byte[] cur = new byte[stride];
			Color[] pixels = new Color[width * height];
			for (int row = 0; row < height; row++)
			{
				int filter = raw[row * (stride + 1)];
				Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
				for (int i = 0; i < stride; i++)
				{
					int a = i >= channels ? cur[i - channels] : 0;
					int b = prev[i];
					int c = i >= channels ? prev[i - channels] : 0;
					int p = a + b - c;
					int pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
					int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
					cur[i] = (byte)(cur[i] + add);
				}
				int y = height - 1 - row;
				for (int x = 0; x < width; x++)
				{
					int o = x * channels;
					float r = cur[o] / 255f;
					float g = channels >= 3 ? cur[o + 1] / 255f : r;
					float bl = channels >= 3 ? cur[o + 2] / 255f : r;
					float al = channels == 4 ? cur[o + 3] / 255f : channels == 2 ? cur[o + 1] / 255f : 1f;
					pixels[y * width + x] = new Color(r, g, bl, al);
				}
				byte[] t = prev;
				prev = cur;
				cur = t;
			}
			return pixels;
		}
	}

	public class RenderTexture : Texture
	{
		// Made at once here (Unity makes it on first use); Release frees it.
		bool created = true;

		public static RenderTexture active;

		public int antiAliasing = 1;

		public bool useMipMap;

		public RenderTexture() : this(1, 1, 0)
		{
		}

		public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
		{
		}

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}

		public bool Create()
		{
			this.created = true;
			return true;
		}

		public bool IsCreated()
		{
			return this.created;
		}

		public void Release()
		{
			this.created = false;
		}
	}

	public class Cubemap : Texture
	{
	}

	public enum TextureFormat
	{
		RGB24 = 3,
		RGBA32 = 4,
		ARGB32 = 5,
		RGBAHalf = 17
	}

	public enum RenderTextureFormat
	{
		ARGB32 = 0,
		Default = 7,
		ARGBHalf = 2
	}

	public enum FilterMode
	{
		Point = 0,
		Bilinear = 1,
		Trilinear = 2
	}

	public enum TextureWrapMode
	{
		Repeat = 0,
		Clamp = 1
	}
}
