/*
 * Turns a Dyson sphere's swarm orbits, its layers or a single layer into a text code, and applies
 * such a code back onto a live sphere. GenerateBlueprintCode captures state through the Set
 * methods and then calls ToBase64String. That method writes Export's binary data, gzips it and
 * base64-encodes it after a "DYBP:" header ending in a quote. It then appends a quote and a digest
 * of everything before that quote. FromBase64String reverses this in a fixed order: header parse,
 * digest check, type check, latitude check, then decompression and Import or ImportOld, which
 * write straight into the given sphere. In FromBase64String, each failing step after the
 * empty-string test calls Reset before returning its error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Runtime.CompilerServices;
using System.Text;
using UnityEngine;

public class DysonBlueprintData
{
	/// <summary>
	/// Builds a prefix such as "DYBP:0,&lt;ticks&gt;,&lt;version&gt;,3,25\"" for type value 3 and
	/// latLimit 25. HeaderFromBase64String splits the text after "DYBP:" on commas, so ticks,
	/// version, type and latLimit land at indices 1 to 4, and the leading 0 at index 0 is not read.
	/// The closing quote marks where the base64 data begins.
	/// </summary>
	public string headerStr
	{
		get
		{
			return "DYBP:0," + this.time.Ticks.ToString() + "," + this.gameVersion + "," + ((int)this.type).ToString() + "," + this.latLimit.ToString() + "\"";
		}
	}

	/// <summary>
	/// Starts from ResetAsEmpty, so the instance carries the current time and game version and an
	/// empty swarm array rather than nulls.
	/// </summary>
	public static DysonBlueprintData CreateNew()
	{
		DysonBlueprintData dysonBlueprintData = new DysonBlueprintData();
		dysonBlueprintData.ResetAsEmpty();
		return dysonBlueprintData;
	}

	public void Free()
	{
	}

	/// <summary>
	/// True only when the stored type equals _type and the arrays that type needs are set.
	/// DysonSphere needs both swarmOrbits and layers, and None or any unlisted type is never valid.
	/// </summary>
	public bool isValid(EDysonBlueprintType _type)
	{
		bool result;
		if (this.type != _type)
		{
			result = false;
		}
		else
		{
			switch (_type)
			{
			case EDysonBlueprintType.SwarmOrbits:
				result = (this.swarmOrbits != null);
				break;
			case EDysonBlueprintType.Layers:
				result = (this.layers != null);
				break;
			case EDysonBlueprintType.SingleLayer:
				result = (this.singleLayer != null);
				break;
			case EDysonBlueprintType.DysonSphere:
				result = (this.swarmOrbits != null && this.layers != null);
				break;
			default:
				result = false;
				break;
			}
		}
		return result;
	}

	/// <summary>
	/// Returns the header fields and content references to defaults. The render masks, layerOrbits
	/// and dataString keep their values.
	/// </summary>
	public void Reset()
	{
		this.type = EDysonBlueprintType.None;
		this.time = default(DateTime);
		this.gameVersion = "";
		this.swarmOrbits = null;
		this.sailOrbitColorsHSVA = new Vector4[32];
		this.layers = null;
		this.singleLayer = null;
		this.latLimit = 0;
	}

	/// <summary>
	/// Unlike Reset, stamps the current time and game version, which ToBase64String later writes
	/// into the header, and leaves swarmOrbits as an empty array instead of null.
	/// </summary>
	public void ResetAsEmpty()
	{
		this.type = EDysonBlueprintType.None;
		this.time = DateTime.Now;
		this.gameVersion = GameConfig.gameVersion.ToFullString();
		this.swarmOrbits = new DysonOrbitBlueprintData[0];
		this.sailOrbitColorsHSVA = new Vector4[32];
		this.layers = null;
		this.singleLayer = null;
		this.latLimit = 0;
	}

	/// <summary>
	/// Captures orbit slots 1 to 20 of the swarm into swarmOrbits[0..19], skipping slot 0 of
	/// swarm.orbits. Import later maps entry k-1 back to slot k.
	/// </summary>
	public void SetSwarmOrbits(DysonSphere sphere)
	{
		this.inEditorRenderMaskS = sphere.inEditorRenderMaskS;
		this.inGameRenderMaskS = sphere.inGameRenderMaskS;
		DysonSwarm swarm = sphere.swarm;
		this.swarmOrbits = new DysonOrbitBlueprintData[20];
		for (int i = 0; i < this.swarmOrbits.Length; i++)
		{
			this.swarmOrbits[i] = new DysonOrbitBlueprintData(swarm.orbits[i + 1]);
		}
		// Holds a reference to the swarm's colour array rather than a copy, so Export writes
		// whatever that array contains at encode time.
		this.sailOrbitColorsHSVA = swarm.orbitColorsHSVA;
	}

	/// <summary>
	/// Fills layerOrbits in parallel with layersSorted, leaving null where a sorted slot is empty.
	/// It raises latLimit to the steepest node latitude found across all layers.
	/// </summary>
	public void SetLayers(DysonSphere sphere)
	{
		this.inEditorRenderMaskL = sphere.inEditorRenderMaskL;
		this.inGameRenderMaskL = sphere.inGameRenderMaskL;
		this.latLimit = 0;
		this.layerOrbits = new DysonOrbitBlueprintData[sphere.layersSorted.Length];
		for (int i = 0; i < sphere.layersSorted.Length; i++)
		{
			DysonSphereLayer dysonSphereLayer = sphere.layersSorted[i];
			if (dysonSphereLayer != null)
			{
				this.layerOrbits[i] = new DysonOrbitBlueprintData(dysonSphereLayer);
				for (int j = 0; j < dysonSphereLayer.nodePool.Length; j++)
				{
					if (dysonSphereLayer.nodePool[j] != null)
					{
						// Latitude in degrees from the vertical part of the node's unit position:
						// |y| = 0.5 gives asin 0.5236 rad × 57.29578 ≈ 30. Clamp01 keeps the Asin
						// input within [0,1].
						int a = Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(dysonSphereLayer.nodePool[j].pos.normalized.y))) * 57.29578f);
						this.latLimit = Math.Max(a, this.latLimit);
					}
				}
			}
		}
		// Export writes the id-indexed array, not the sorted one, as layer content, and Import
		// relies on those indices matching layer ids.
		this.layers = sphere.layersIdBased;
	}

	/// <summary>
	/// A null layer leaves latLimit and singleLayer unchanged. Otherwise latLimit is recomputed
	/// from this layer's nodes alone, as in SetLayers.
	/// </summary>
	public void SetSingleLayer(DysonSphereLayer layer)
	{
		if (layer == null)
		{
			return;
		}
		this.latLimit = 0;
		this.singleLayer = layer;
		for (int i = 0; i < layer.nodePool.Length; i++)
		{
			if (layer.nodePool[i] != null)
			{
				int a = Mathf.RoundToInt(Mathf.Asin(Mathf.Clamp01(Mathf.Abs(layer.nodePool[i].pos.normalized.y))) * 57.29578f);
				this.latLimit = Math.Max(a, this.latLimit);
			}
		}
	}

	/// <summary>
	/// Parses the header and verifies the digest without checking type, latitude or content, then
	/// reports the stored type through readType. On failure, readType stays None.
	/// </summary>
	public bool CheckValidType(string str64Data, out EDysonBlueprintType readType)
	{
		readType = EDysonBlueprintType.None;
		bool result;
		if (this.HeaderFromBase64String(str64Data) != DysonBlueprintDataIOError.OK)
		{
			this.Reset();
			result = false;
		}
		else if (this.CheckSignature(str64Data) != DysonBlueprintDataIOError.OK)
		{
			this.Reset();
			result = false;
		}
		else
		{
			readType = this.type;
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Runs the first three steps of FromBase64String. Passing here does not mean the latitude
	/// check or decompression will succeed.
	/// </summary>
	public bool CheckValid(string str64Data, EDysonBlueprintType requestType)
	{
		bool result;
		if (this.HeaderFromBase64String(str64Data) != DysonBlueprintDataIOError.OK)
		{
			this.Reset();
			result = false;
		}
		else if (this.CheckSignature(str64Data) != DysonBlueprintDataIOError.OK)
		{
			this.Reset();
			result = false;
		}
		else if (this.CheckType(requestType) != DysonBlueprintDataIOError.OK)
		{
			this.Reset();
			result = false;
		}
		else
		{
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Each step must pass before the next runs, and only after header, digest, type and latitude
	/// all agree does ContentFromBase64String touch the sphere. The null-or-empty test comes first
	/// because HeaderFromBase64String reads contentStr.Length.
	/// </summary>
	public DysonBlueprintDataIOError FromBase64String(string str64Data, EDysonBlueprintType requestType, DysonSphere sphere, DysonSphereLayer layer = null)
	{
		DysonBlueprintDataIOError result;
		if (string.IsNullOrEmpty(str64Data))
		{
			result = DysonBlueprintDataIOError.DataCorruption;
		}
		else
		{
			DysonBlueprintDataIOError dysonBlueprintDataIOError = this.HeaderFromBase64String(str64Data);
			if (dysonBlueprintDataIOError != DysonBlueprintDataIOError.OK)
			{
				this.Reset();
				result = dysonBlueprintDataIOError;
			}
			else
			{
				DysonBlueprintDataIOError dysonBlueprintDataIOError2 = this.CheckSignature(str64Data);
				if (dysonBlueprintDataIOError2 != DysonBlueprintDataIOError.OK)
				{
					this.Reset();
					result = dysonBlueprintDataIOError2;
				}
				else
				{
					DysonBlueprintDataIOError dysonBlueprintDataIOError3 = this.CheckType(requestType);
					if (dysonBlueprintDataIOError3 != DysonBlueprintDataIOError.OK)
					{
						this.Reset();
						result = dysonBlueprintDataIOError3;
					}
					else
					{
						DysonBlueprintDataIOError dysonBlueprintDataIOError4 = this.CheckLatLimit();
						if (dysonBlueprintDataIOError4 != DysonBlueprintDataIOError.OK)
						{
							this.Reset();
							result = dysonBlueprintDataIOError4;
						}
						else
						{
							DysonBlueprintDataIOError dysonBlueprintDataIOError5 = this.ContentFromBase64String(str64Data, requestType, sphere, layer);
							if (dysonBlueprintDataIOError5 != DysonBlueprintDataIOError.OK)
							{
								this.Reset();
								result = dysonBlueprintDataIOError5;
							}
							else
							{
								result = DysonBlueprintDataIOError.OK;
							}
						}
					}
				}
			}
		}
		return result;
	}

	/// <summary>
	/// On a mismatch, the error reflects the type the code holds, not the requested one. A stored
	/// type of None or an unlisted value returns OK even when it differs from requestType.
	/// </summary>
	public DysonBlueprintDataIOError CheckType(EDysonBlueprintType requestType)
	{
		DysonBlueprintDataIOError result;
		if (requestType != this.type)
		{
			switch (this.type)
			{
			case EDysonBlueprintType.SwarmOrbits:
				result = DysonBlueprintDataIOError.TypeMismatchSwarm;
				break;
			case EDysonBlueprintType.Layers:
				result = DysonBlueprintDataIOError.TypeMismatchLayers;
				break;
			case EDysonBlueprintType.SingleLayer:
				result = DysonBlueprintDataIOError.TypeMismatchSingleLayer;
				break;
			case EDysonBlueprintType.DysonSphere:
				result = DysonBlueprintDataIOError.TypeMismatchSphere;
				break;
			default:
				result = DysonBlueprintDataIOError.OK;
				break;
			}
		}
		else
		{
			result = DysonBlueprintDataIOError.OK;
		}
		return result;
	}

	/// <summary>
	/// Compares the rounded latitude value from GameMain.history against latLimit. With latLimit
	/// 30, a history value of 29.6 rounds to 30 and passes, while 29.4 rounds to 29 and yields
	/// StressExceed.
	/// </summary>
	public DysonBlueprintDataIOError CheckLatLimit()
	{
		DysonBlueprintDataIOError result;
		if (Mathf.RoundToInt(GameMain.history.dysonNodeLatitude) < this.latLimit)
		{
			result = DysonBlueprintDataIOError.StressExceed;
		}
		else
		{
			result = DysonBlueprintDataIOError.OK;
		}
		return result;
	}

	/// <summary>
	/// Looks back through at most the last 36 characters for the final quote. The 32 characters
	/// after it must equal MD5F.Compute of everything before it, which is exactly the header plus
	/// base64 text that ToBase64String digested. No quote in that window, or fewer than 32
	/// characters after it, gives DataCorruption.
	/// </summary>
	public DysonBlueprintDataIOError CheckSignature(string _str64Data)
	{
		int num = Math.Max(_str64Data.Length - 36, 0);
		int i = _str64Data.Length - 1;
		while (i >= num)
		{
			if (_str64Data[i] == '"')
			{
				// Any characters beyond the first 32 after the quote play no part in the
				// comparison.
				if (_str64Data.Length - 1 - i < 32)
				{
					break;
				}
				if (!MD5F.Compute(_str64Data.Substring(0, i)).Equals(_str64Data.Substring(i + 1, 32), StringComparison.Ordinal))
				{
					return DysonBlueprintDataIOError.MD5CannotMatch;
				}
				return DysonBlueprintDataIOError.OK;
			}
			else
			{
				i--;
			}
		}
		return DysonBlueprintDataIOError.DataCorruption;
	}

	/// <summary>
	/// Requires at least 23 characters and the "DYBP:" prefix, then takes the first quote at index
	/// 23 or later and parses the comma fields between the prefix and that quote. The results of
	/// the StringConversion calls are not checked, and any exception inside the try becomes
	/// HeaderDataError after Reset.
	/// </summary>
	public DysonBlueprintDataIOError HeaderFromBase64String(string contentStr)
	{
		this.Reset();
		if (contentStr.Length < 23)
		{
			this.Reset();
			return DysonBlueprintDataIOError.HeaderDataError;
		}
		if (contentStr[0] != 'D' || contentStr[1] != 'Y' || contentStr[2] != 'B' || contentStr[3] != 'P' || contentStr[4] != ':')
		{
			this.Reset();
			return DysonBlueprintDataIOError.HeaderDataError;
		}
		try
		{
			// Bounds the search, so a code with no quote costs at most 4096 character checks.
			int num = Math.Min(contentStr.Length, 4096);
			for (int num2 = 23; num2 < num; num2++)
			{
				if (contentStr[num2] == '"')
				{
					string[] array = contentStr.Substring(5, num2 - 5).Split(new char[]
					{
						','
					});
					if (array.Length < 3)
					{
						return DysonBlueprintDataIOError.HeaderDataError;
					}
					long num3;
					StringConversion.ToLong(array[1], out num3);
					this.gameVersion = array[2];
					this.time = new DateTime(num3);
					int num4;
					StringConversion.ToInt(array[3], out num4);
					this.type = (EDysonBlueprintType)num4;
					StringConversion.ToInt(array[4], out this.latLimit);
					return DysonBlueprintDataIOError.OK;
				}
			}
			this.Reset();
			return DysonBlueprintDataIOError.HeaderDataError;
		}
		catch
		{
			this.Reset();
			return DysonBlueprintDataIOError.HeaderDataError;
		}
	}

	/// <summary>
	/// The payload is the text between the first quote (end of header) and the last quote (start of
	/// digest), and a last quote fewer than 32 characters past the first is rejected. Headers with
	/// a version newer than 0.9.24.11286 go to Import; others go to ImportOld, whose layout lacks
	/// the leading int, the per-orbit version ints and the colour block. Any exception is logged
	/// and reported as DataCorruption, including one thrown by Import after it has already changed
	/// the sphere.
	/// </summary>
	public DysonBlueprintDataIOError ContentFromBase64String(string strData, EDysonBlueprintType requestType, DysonSphere sphere, DysonSphereLayer layer = null)
	{
		DysonBlueprintDataIOError result;
		try
		{
			int num = -1;
			for (int i = 0; i < strData.Length; i++)
			{
				if (strData[i] == '"')
				{
					num = i;
					break;
				}
			}
			if (num < 0)
			{
				result = DysonBlueprintDataIOError.DataCorruption;
				return result;
			}
			int num2 = -1;
			for (int j = strData.Length - 1; j >= 0; j--)
			{
				if (strData[j] == '"')
				{
					num2 = j;
					break;
				}
			}
			if (num2 < num + 32)
			{
				result = DysonBlueprintDataIOError.DataCorruption;
				return result;
			}
			using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(strData.Substring(num + 1, num2 - num - 1))))
			{
				using (MemoryStream memoryStream2 = new MemoryStream())
				{
					using (GZipStream gzipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
					{
						gzipStream.CopyTo(memoryStream2);
					}
					// Rewinds the decompressed buffer so BinaryReader starts at its first byte.
					memoryStream2.Position = 0L;
					using (BinaryReader binaryReader = new BinaryReader(memoryStream2))
					{
						Version version = default(Version);
						version.FromFullString("0.9.24.11286");
						Version version2 = default(Version);
						version2.FromFullString(this.gameVersion);
						if (version2 > version)
						{
							this.Import(binaryReader, requestType, sphere, layer);
						}
						else
						{
							this.ImportOld(binaryReader, requestType, sphere, layer);
						}
					}
				}
			}
			return DysonBlueprintDataIOError.OK;
		}
		catch (Exception ex)
		{
			Debug.LogError("Load Blueprint Error: \r\n" + ex.ToString().Replace("Exception", "Excption"));
			result = DysonBlueprintDataIOError.DataCorruption;
		}
		return result;
	}

	/// <summary>
	/// Gzip output is only complete once the GZipStream is disposed, so ToArray runs after its
	/// using block closes. The digest covers header plus base64 text, then a quote and the digest
	/// are appended, and the result is cached in dataString. On any exception, the method logs and
	/// returns an empty string, which GenerateBlueprintCode treats as failure.
	/// </summary>
	public string ToBase64String()
	{
		try
		{
			StringBuilder stringBuilder = new StringBuilder(1024);
			string result;
			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (BinaryWriter binaryWriter = new BinaryWriter(memoryStream))
				{
					this.Export(binaryWriter);
					// Rewinds the uncompressed buffer so CopyTo compresses it from the start.
					memoryStream.Position = 0L;
					using (MemoryStream memoryStream2 = new MemoryStream())
					{
						using (GZipStream gzipStream = new GZipStream(memoryStream2, CompressionMode.Compress))
						{
							memoryStream.CopyTo(gzipStream);
						}
						byte[] inArray = memoryStream2.ToArray();
						stringBuilder.Append(this.headerStr);
						stringBuilder.Append(Convert.ToBase64String(inArray));
						string text = MD5F.Compute(stringBuilder.ToString());
						stringBuilder.Append("\"");
						stringBuilder.Append(text);
						this.dataString = stringBuilder.ToString();
						result = this.dataString;
					}
				}
			}
			return result;
		}
		catch (Exception ex)
		{
			Debug.LogError(ex.ToString().Replace("Exception", "Excption"));
		}
		return "";
	}

	/// <summary>
	/// DysonSphere captures both swarm and layers. SingleLayer with a null layer leaves singleLayer
	/// null, so Export throws, ToBase64String returns empty and the result is false.
	/// </summary>
	public bool GenerateBlueprintCode(EDysonBlueprintType _type, DysonSphere _dysonSphere, DysonSphereLayer singleLayer = null)
	{
		bool result;
		if (_dysonSphere == null)
		{
			result = false;
		}
		else
		{
			this.ResetAsEmpty();
			this.type = _type;
			if (_type == EDysonBlueprintType.SwarmOrbits || _type == EDysonBlueprintType.DysonSphere)
			{
				this.SetSwarmOrbits(_dysonSphere);
			}
			if (_type == EDysonBlueprintType.Layers || _type == EDysonBlueprintType.DysonSphere)
			{
				this.SetLayers(_dysonSphere);
			}
			else if (_type == EDysonBlueprintType.SingleLayer && singleLayer != null)
			{
				this.SetSingleLayer(singleLayer);
			}
			// Returns true when encoding succeeded and gave a non-empty string.
			result = !string.IsNullOrEmpty(this.ToBase64String());
		}
		return result;
	}

	/// <summary>
	/// Reads sections in the order Export writes them and applies each one to the sphere as it
	/// goes, so requestType must match the stored type or the reader misaligns; FromBase64String
	/// checks this beforehand with CheckType. The leading int is read and not used.
	/// </summary>
	public void Import(BinaryReader r, EDysonBlueprintType requestType, DysonSphere sphere, DysonSphereLayer layer = null)
	{
		int num = r.ReadInt32();
		if (requestType == EDysonBlueprintType.SwarmOrbits || requestType == EDysonBlueprintType.DysonSphere)
		{
			this.inEditorRenderMaskS = r.ReadInt32();
			this.inGameRenderMaskS = r.ReadInt32();
			sphere.inEditorRenderMaskS = this.inEditorRenderMaskS;
			sphere.inGameRenderMaskS = this.inGameRenderMaskS;
			this.swarmOrbits = new DysonOrbitBlueprintData[20];
			for (int i = 0; i < 20; i++)
			{
				this.swarmOrbits[i] = new DysonOrbitBlueprintData();
				this.swarmOrbits[i].Import(r);
			}
			DysonSwarm swarm = sphere.swarm;
			int num2 = r.ReadInt32();
			// The count is bounded by the swarm's own array, so the loop cannot write past its
			// end. A smaller count leaves the remaining colours as they were.
			if (num2 < 0 || num2 > swarm.orbitColorsHSVA.Length)
			{
				throw new Exception("dyson orbit color count out of range");
			}
			for (int j = 0; j < num2; j++)
			{
				Vector4 vector = new Vector4(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
				swarm.orbitColorsHSVA[j] = vector;
			}
			swarm.SetOrbitColorBuffer();
			for (int k = 1; k <= 20; k++)
			{
				int num3 = k - 1;
				int id = this.swarmOrbits[num3].id;
				float radius = this.swarmOrbits[num3].radius;
				Quaternion rotation = this.swarmOrbits[num3].rotation;
				bool enable = this.swarmOrbits[num3].enable;
				// Entry k-1 overrides orbit slot k, and the last argument is true when the stored
				// id differs from the slot it is written to.
				swarm.OverrideOrbit(k, radius, rotation, enable, id != k);
			}
			swarm.CalibrateOrbitCursor();
		}
		if (requestType == EDysonBlueprintType.Layers || requestType == EDysonBlueprintType.DysonSphere)
		{
			this.inEditorRenderMaskL = r.ReadInt32();
			this.inGameRenderMaskL = r.ReadInt32();
			sphere.inEditorRenderMaskL = this.inEditorRenderMaskL;
			sphere.inGameRenderMaskL = this.inGameRenderMaskL;
			int num4 = r.ReadInt32();
			// Each entry takes at least one byte for its presence flag, so a count larger than the
			// bytes left is rejected before allocating.
			if (num4 < 0 || (long)num4 > r.BaseStream.Length - r.BaseStream.Position)
			{
				throw new Exception("dyson layer orbit count out of range");
			}
			this.layerOrbits = new DysonOrbitBlueprintData[num4];
			for (int l = 0; l < this.layerOrbits.Length; l++)
			{
				if (r.ReadBoolean())
				{
					this.layerOrbits[l] = new DysonOrbitBlueprintData();
					this.layerOrbits[l].Import(r);
					if (this.layerOrbits[l].id < 0 || this.layerOrbits[l].id >= sphere.layersIdBased.Length)
					{
						throw new Exception("dyson layerId out of range");
					}
				}
			}
			// Each incoming id's existing layer is removed and rebuilt with the blueprint's
			// rotation. QueryLayerRadius may adjust the radius through its ref parameter and
			// supplies the orbit radius.
			for (int m = this.layerOrbits.Length - 1; m >= 0; m--)
			{
				if (this.layerOrbits[m] != null)
				{
					int id2 = this.layerOrbits[m].id;
					float radius2 = this.layerOrbits[m].radius;
					Quaternion rotation2 = this.layerOrbits[m].rotation;
					bool enable2 = this.layerOrbits[m].enable;
					float orbitRadius = 0f;
					if (sphere.layersIdBased[id2] != null)
					{
						sphere.RemoveLayer(sphere.layersIdBased[id2]);
					}
					sphere.QueryLayerRadius(ref radius2, out orbitRadius);
					sphere.AddLayerOnId(id2, radius2, rotation2, orbitRadius);
				}
			}
			num4 = r.ReadInt32();
			for (int n = 0; n < num4; n++)
			{
				if (r.ReadBoolean())
				{
					// Content can only be loaded into a layer id that exists after the orbit pass
					// above; a missing layer throws.
					if (n >= sphere.layersIdBased.Length || sphere.layersIdBased[n] == null)
					{
						throw new Exception("dyson layerId out of range");
					}
					sphere.layersIdBased[n].ImportFromBlueprint(r, sphere);
					Assert.True(n == sphere.layersIdBased[n].id);
					if (n != sphere.layersIdBased[n].id)
					{
						throw new Exception("dyson layerId doesn't match! (2)");
					}
				}
			}
		}
		if (requestType == EDysonBlueprintType.SingleLayer)
		{
			// layer must be non-null for a SingleLayer request.
			layer.ImportFromBlueprint(r, sphere);
		}
		// Runs once after all sections, so auto-node state and models reflect the final imported
		// structure.
		sphere.CheckAutoNodes();
		sphere.PickAutoNode();
		sphere.modelRenderer.RebuildModels();
	}

	/// <summary>
	/// Writes the layout Import reads: an int 0; for swarm types the masks, 20 orbits, the colour
	/// count and four floats per colour; for layer types the masks, a flagged list of layer orbits
	/// and a flagged list of id-indexed layers; for SingleLayer that layer alone. The branches
	/// follow the stored type, so the arrays for that type must already be set.
	/// </summary>
	public void Export(BinaryWriter w)
	{
		w.Write(0);
		if (this.type == EDysonBlueprintType.SwarmOrbits || this.type == EDysonBlueprintType.DysonSphere)
		{
			w.Write(this.inEditorRenderMaskS);
			w.Write(this.inGameRenderMaskS);
			for (int i = 0; i < 20; i++)
			{
				this.swarmOrbits[i].Export(w);
			}
			w.Write(this.sailOrbitColorsHSVA.Length);
			for (int j = 0; j < this.sailOrbitColorsHSVA.Length; j++)
			{
				w.Write(this.sailOrbitColorsHSVA[j].x);
				w.Write(this.sailOrbitColorsHSVA[j].y);
				w.Write(this.sailOrbitColorsHSVA[j].z);
				w.Write(this.sailOrbitColorsHSVA[j].w);
			}
		}
		if (this.type == EDysonBlueprintType.Layers || this.type == EDysonBlueprintType.DysonSphere)
		{
			w.Write(this.inEditorRenderMaskL);
			w.Write(this.inGameRenderMaskL);
			w.Write(this.layerOrbits.Length);
			for (int k = 0; k < this.layerOrbits.Length; k++)
			{
				w.Write(this.layerOrbits[k] != null);
				if (this.layerOrbits[k] != null)
				{
					this.layerOrbits[k].Export(w);
				}
			}
			w.Write(this.layers.Length);
			for (int l = 0; l < this.layers.Length; l++)
			{
				w.Write(this.layers[l] != null);
				if (this.layers[l] != null)
				{
					this.layers[l].ExportAsBlueprint(w);
				}
			}
		}
		if (this.type == EDysonBlueprintType.SingleLayer)
		{
			this.singleLayer.ExportAsBlueprint(w);
		}
	}

	/// <summary>
	/// Follows the same flow as Import for the older layout: no leading int, orbits read without
	/// their version int, and no colour block, so swarm colours stay untouched.
	/// </summary>
	public void ImportOld(BinaryReader r, EDysonBlueprintType requestType, DysonSphere sphere, DysonSphereLayer layer = null)
	{
		if (requestType == EDysonBlueprintType.SwarmOrbits || requestType == EDysonBlueprintType.DysonSphere)
		{
			this.inEditorRenderMaskS = r.ReadInt32();
			this.inGameRenderMaskS = r.ReadInt32();
			sphere.inEditorRenderMaskS = this.inEditorRenderMaskS;
			sphere.inGameRenderMaskS = this.inGameRenderMaskS;
			this.swarmOrbits = new DysonOrbitBlueprintData[20];
			for (int i = 0; i < 20; i++)
			{
				this.swarmOrbits[i] = new DysonOrbitBlueprintData();
				this.swarmOrbits[i].ImportOld(r);
			}
			DysonSwarm swarm = sphere.swarm;
			for (int j = 1; j <= 20; j++)
			{
				int num = j - 1;
				int id = this.swarmOrbits[num].id;
				float radius = this.swarmOrbits[num].radius;
				Quaternion rotation = this.swarmOrbits[num].rotation;
				bool enable = this.swarmOrbits[num].enable;
				swarm.OverrideOrbit(j, radius, rotation, enable, id != j);
			}
			swarm.CalibrateOrbitCursor();
		}
		if (requestType == EDysonBlueprintType.Layers || requestType == EDysonBlueprintType.DysonSphere)
		{
			this.inEditorRenderMaskL = r.ReadInt32();
			this.inGameRenderMaskL = r.ReadInt32();
			sphere.inEditorRenderMaskL = this.inEditorRenderMaskL;
			sphere.inGameRenderMaskL = this.inGameRenderMaskL;
			int num2 = r.ReadInt32();
			if (num2 < 0 || (long)num2 > r.BaseStream.Length - r.BaseStream.Position)
			{
				throw new Exception("dyson layer orbit count out of range");
			}
			this.layerOrbits = new DysonOrbitBlueprintData[num2];
			for (int k = 0; k < this.layerOrbits.Length; k++)
			{
				if (r.ReadBoolean())
				{
					this.layerOrbits[k] = new DysonOrbitBlueprintData();
					this.layerOrbits[k].ImportOld(r);
					if (this.layerOrbits[k].id < 0 || this.layerOrbits[k].id >= sphere.layersIdBased.Length)
					{
						throw new Exception("dyson layerId out of range");
					}
				}
			}
			for (int l = this.layerOrbits.Length - 1; l >= 0; l--)
			{
				if (this.layerOrbits[l] != null)
				{
					int id2 = this.layerOrbits[l].id;
					float radius2 = this.layerOrbits[l].radius;
					Quaternion rotation2 = this.layerOrbits[l].rotation;
					bool enable2 = this.layerOrbits[l].enable;
					float orbitRadius = 0f;
					if (sphere.layersIdBased[id2] != null)
					{
						sphere.RemoveLayer(sphere.layersIdBased[id2]);
					}
					sphere.QueryLayerRadius(ref radius2, out orbitRadius);
					sphere.AddLayerOnId(id2, radius2, rotation2, orbitRadius);
				}
			}
			num2 = r.ReadInt32();
			for (int m = 0; m < num2; m++)
			{
				if (r.ReadBoolean())
				{
					if (m >= sphere.layersIdBased.Length || sphere.layersIdBased[m] == null)
					{
						throw new Exception("dyson layerId out of range");
					}
					sphere.layersIdBased[m].ImportFromBlueprint(r, sphere);
					Assert.True(m == sphere.layersIdBased[m].id);
					if (m != sphere.layersIdBased[m].id)
					{
						throw new Exception("dyson layerId doesn't match! (2)");
					}
				}
			}
		}
		if (requestType == EDysonBlueprintType.SingleLayer)
		{
			layer.ImportFromBlueprint(r, sphere);
		}
		sphere.CheckAutoNodes();
		sphere.PickAutoNode();
		sphere.modelRenderer.RebuildModels();
	}

	/// <summary>
	/// Writes the layout ImportOld reads. ToBase64String uses Export, not this method.
	/// </summary>
	public void ExportOld(BinaryWriter w)
	{
		if (this.type == EDysonBlueprintType.SwarmOrbits || this.type == EDysonBlueprintType.DysonSphere)
		{
			w.Write(this.inEditorRenderMaskS);
			w.Write(this.inGameRenderMaskS);
			for (int i = 0; i < 20; i++)
			{
				this.swarmOrbits[i].ExportOld(w);
			}
		}
		if (this.type == EDysonBlueprintType.Layers || this.type == EDysonBlueprintType.DysonSphere)
		{
			w.Write(this.inEditorRenderMaskL);
			w.Write(this.inGameRenderMaskL);
			w.Write(this.layerOrbits.Length);
			for (int j = 0; j < this.layerOrbits.Length; j++)
			{
				w.Write(this.layerOrbits[j] != null);
				if (this.layerOrbits[j] != null)
				{
					this.layerOrbits[j].ExportOld(w);
				}
			}
			w.Write(this.layers.Length);
			for (int k = 0; k < this.layers.Length; k++)
			{
				w.Write(this.layers[k] != null);
				if (this.layers[k] != null)
				{
					this.layers[k].ExportAsBlueprint(w);
				}
			}
		}
		if (this.type == EDysonBlueprintType.SingleLayer)
		{
			this.singleLayer.ExportAsBlueprint(w);
		}
	}

	/// <summary>
	/// Holds the last code produced by ToBase64String; Reset does not clear it.
	/// </summary>
	public string dataString;

	/// <summary>
	/// Written into the header as ticks and restored from them.
	/// </summary>
	public DateTime time;

	public string gameVersion;

	public EDysonBlueprintType type;

	/// <summary>
	/// Highest node latitude in degrees across captured layers, and 0 when no layer was captured.
	/// </summary>
	public int latLimit;

	/// <summary>
	/// Holds 20 entries after a swarm capture or Import, one for each swarm slot 1 to 20.
	/// </summary>
	public DysonOrbitBlueprintData[] swarmOrbits;

	/// <summary>
	/// Indexed like layersSorted on capture; null entries are exported as a false flag.
	/// </summary>
	public DysonOrbitBlueprintData[] layerOrbits;

	/// <summary>
	/// Reset and ResetAsEmpty allocate 32 entries, and SetSwarmOrbits replaces the array with the
	/// swarm's own.
	/// </summary>
	public Vector4[] sailOrbitColorsHSVA;

	public int inEditorRenderMaskS;

	public int inEditorRenderMaskL;

	public int inGameRenderMaskS;

	public int inGameRenderMaskL;

	/// <summary>
	/// Id-indexed layer array taken from the sphere, which Export needs for layer types.
	/// </summary>
	private DysonSphereLayer[] layers;

	private DysonSphereLayer singleLayer;
}
