using System;
using System.IO;
using UnityEngine;

/// <summary>
/// One bone's armor: a padded voxel grid plus transform, hide flag, filter list and eight material
/// slots, read and written in one binary layout by Import and Export.
/// </summary>
public class BoneArmor : BinaryData {
	public int boneId;

	/// <summary>
	/// Interior cell counts per axis. The stored grid adds one border layer on each side, so each
	/// axis spans size+2 cells.
	/// </summary>
	private int xSize;
	private int ySize;
	private int zSize;

	/// <summary>
	/// Cells per x row, per y layer (x*z) and in the whole padded grid. A padded cell (x,y,z) sits
	/// at x + z*xStride + y*xzStride, and that is doubled because each cell takes two bytes.
	/// </summary>
	private int xStride;
	private int xzStride;
	private int xyzStride;

	/// <summary>
	/// Two bytes per padded cell, shape first and style second. A zero shape means empty. The
	/// length is xyzStride*2.
	/// </summary>
	public byte[] voxels;
	public VoxelFilter[] filters;
	public bool hide;
	public Vector3 position;
	public Quaternion rotation;
	public Vector3 scale;

	/// <summary>
	/// Maps each of the eight material slots to a channel. It starts as the identity 0..7 and is
	/// overwritten by imported ids when the data has them.
	/// </summary>
	public int[] matIds;
	public const int MAX_MATIDS = 8;

	/// <summary>
	/// Both callbacks receive boneId. Reset clears them, so Import and the load and copy helpers
	/// drop every subscriber.
	/// </summary>
	public System.Action<int> onDataChanged;
	public System.Action<int> onMaterialChanged;
    public void NotifyDataChanged() {
		onDataChanged?.Invoke(boneId);
    }
	public void NotifyMaterialChanged() {
		onMaterialChanged?.Invoke(boneId);
    }

	/// <summary>
	/// Stored in thousandths of a unit: 30 reads back as 0.03 through voxel_size.
	/// </summary>
	public int voxelSize = 30;
    public int size_x { get { return xSize; } }
	public int size_y { get { return ySize; } }
	public int size_z { get { return zSize; } }
	public int stride_x { get { return xStride; } }
	public int stride_xz { get { return xzStride; } }
	public int stride_xyz { get { return xyzStride; } }
	public float voxel_size {
        get { return voxelSize * 0.001f; }
        set {
            // Rounds to whole thousandths, and the byte cast keeps only the low eight bits, so
            // 0.045 becomes 45. Only a real change fires onDataChanged, and it fires even inside a
            // write batch.
            byte v = (byte)FastRound(value * 1000f);
            if (voxelSize != v) {
				voxelSize = v;
				onDataChanged?.Invoke(boneId);
			}
        }
    }

	public BoneArmor(int _boneId) {
		boneId = _boneId;

		voxels = null;
		filters = null;
		hide = false;

		position = Vector3.zero;
		rotation = Quaternion.identity;
		scale = Vector3.one;

		matIds = new int[MAX_MATIDS];
		for(int i = 0; i < MAX_MATIDS; i++)
			matIds[i] = i;
	}

	public BoneArmor(int _boneId, BoneArmor _clone) {
		boneId = _boneId;
		_clone.CopyTo(this);
	}

	/// <summary>
	/// Restores the constructor defaults and frees every filter. It also drops both callbacks and
	/// ends any open write batch. voxelSize and boneId keep their values.
	/// </summary>
	public void Reset() {
		xSize = ySize = zSize = 0;
		xStride = xzStride = xyzStride = 0;
		voxels = null;
		if (filters != null) {
			for (int i = 0; i < filters.Length; i++) {
				filters[i]?.Free();
				filters[i] = null;
			}
		}
		filters = null;
        hide = false;
        position = Vector3.zero;
		rotation = Quaternion.identity;
		scale = Vector3.one;
		isWritingVoxel = false;
		onDataChanged = null;
		onMaterialChanged = null;

		matIds = new int[MAX_MATIDS];
		for (int i = 0; i < MAX_MATIDS; i++)
			matIds[i] = i;
	}

	/// <summary>
	/// The event is held back while a BeginWriteVoxel batch is open.
	/// </summary>
	public void SetData(byte[] datas) {
        FromByte(datas);
		if (!isWritingVoxel)
			onDataChanged?.Invoke(boneId);
    }

	/// <summary>
	/// Replaces the voxel array with a new zeroed one, so all existing voxels are lost; Expand is
	/// the way to keep them. Example: 4x2x3 gives xStride 6, xzStride 30, xyzStride 120 and 240
	/// bytes.
	/// </summary>
	public void SetSize(int sx, int sy, int sz, int sv) {
		xSize = sx;
		ySize = sy;
		zSize = sz;
		xStride = xSize + 2;
		xzStride = xStride * (zSize + 2);
		xyzStride = xzStride * (ySize + 2);
		voxelSize = sv;
		voxels = new byte[xyzStride * 2];
		// Each filter gets the sizes of the axes it spans, in the order its EAxis value names
		// them, e.g. ZX passes sz then sx. A filter whose axis matches none of the nine values is
		// left untouched.
		if (filters != null) {
			foreach (var filter in filters) {
				if (filter.axis == EAxis.X) {
					filter.OnSizeChange(sx);
					continue;
				}
				if (filter.axis == EAxis.Y) {
					filter.OnSizeChange(sy);
					continue;
				}
				if (filter.axis == EAxis.Z) {
                    filter.OnSizeChange(sz);
                    continue;
				}
				if (filter.axis == EAxis.XZ) {
					filter.OnSizeChange(sx, sz);
					continue;
				}
				if (filter.axis == EAxis.ZX) {
					filter.OnSizeChange(sz, sx);
					continue;
				}
				if (filter.axis == EAxis.YX) {
					filter.OnSizeChange(sy, sx);
					continue;
				}
				if (filter.axis == EAxis.YZ) {
					filter.OnSizeChange(sy, sz);
					continue;
				}
				if (filter.axis == EAxis.XY) {
					filter.OnSizeChange(sx, sy);
					continue;
				}
				if (filter.axis == EAxis.ZY) {
					filter.OnSizeChange(sz, sy);
					continue;
				}
			}
		}
		if (!isWritingVoxel)
			onDataChanged?.Invoke(boneId);
	}

	/// <summary>
	/// Applies the same axis-to-size mapping as SetSize to a single filter, using the current
	/// sizes, without firing onDataChanged.
	/// </summary>
	public void NotifyFilterAxisChange(VoxelFilter filter) {
		int sx = xSize;
		int sy = ySize;
		int sz = zSize;
		if (filter.axis == EAxis.X) {
            filter.OnSizeChange(sx);
            return;
        }
        if (filter.axis == EAxis.Y) {
            filter.OnSizeChange(sy);
            return;
        }
        if (filter.axis == EAxis.Z) {
            filter.OnSizeChange(sz);
            return;
        }
        if (filter.axis == EAxis.XZ) {
            filter.OnSizeChange(sx, sz);
            return;
        }
        if (filter.axis == EAxis.ZX) {
            filter.OnSizeChange(sz, sx);
            return;
        }
        if (filter.axis == EAxis.YX) {
            filter.OnSizeChange(sy, sx);
            return;
        }
        if (filter.axis == EAxis.YZ) {
            filter.OnSizeChange(sy, sz);
            return;
        }
        if (filter.axis == EAxis.XY) {
            filter.OnSizeChange(sx, sy);
            return;
        }
        if (filter.axis == EAxis.ZY) {
            filter.OnSizeChange(sz, sy);
            return;
        }
    }

	/// <summary>
	/// Grows each side, or crops it when the value is negative: left/right on x, down/up on y,
	/// back/forward on z. Kept voxels shift by left, down and back, so content stays put relative
	/// to the opposite sides.
	/// </summary>
	public void Expand(int left, int right, int down, int up, int back, int forward) {
		// When every amount is zero, nothing changes and no event fires.
		if(left == 0 && right == 0 && down == 0 && up == 0 && back == 0 && forward == 0) return;

		//old
		int osx = xSize;
		int osy = ySize;
		int osz = zSize;
		int osst_x = xStride;
		int osst_xz = xzStride;
		int osst_xyz = xyzStride;
		byte[] ov = voxels;

		//new
		xSize = xSize + left + right;
		ySize = ySize + down + up;
		zSize = zSize + back + forward;
		xStride = xSize + 2;
		xzStride = xStride * (zSize + 2);
		xyzStride = xzStride * (ySize + 2);
        voxels = new byte[xyzStride * 2];

        // Walks the old interior cells and moves each by the low-side amounts. Cells that land
        // outside the new interior are dropped. With left 2, old x 1 lands at x 3; with left -1 it
        // lands at 0 and is skipped.
        for (int i = 1; i <= osy; i++) {
			int _iy = i + down;
			if (_iy < 1) continue;
			if (_iy > ySize) continue;
			for (int j = 1; j <= osz; j++) {
				int _jz = j + back;
				if (_jz < 1) continue;
				if (_jz > zSize) continue;
				for (int k = 1; k <= osx; k++) {
					int _kx = k + left;
                    if (_kx < 1) continue;
                    if (_kx > xSize) continue;
                    // The shift binds looser than the sums, so the whole index is doubled to reach
                    // the shape byte; the style byte follows it.
                    int oidx = k + j * osst_x + i * osst_xz << 1;
					int idx = _kx + _jz * xStride + _iy * xzStride << 1;
					voxels[idx] = ov[oidx];
					voxels[idx+1] = ov[oidx+1];
				}
			}
		}

		// Filters get the same per-side amounts, paired to their axis order as in SetSize.
		if(filters != null) {
            foreach (var filter in filters) {
                if (filter.axis == EAxis.X) {
                    filter.OnExpand(left, right);
                    continue;
                }
                if (filter.axis == EAxis.Y) {
                    filter.OnExpand(down, up);
                    continue;
                }
                if (filter.axis == EAxis.Z) {
                    filter.OnExpand(back, forward);
                    continue;
                }
                if (filter.axis == EAxis.XZ) {
                    filter.OnExpand(left, right, back, forward);
                    continue;
                }
                if (filter.axis == EAxis.ZX) {
                    filter.OnExpand(back, forward, left, right);
                    continue;
                }
                if (filter.axis == EAxis.YX) {
                    filter.OnExpand(down, up, left, right);
                    continue;
                }
                if (filter.axis == EAxis.YZ) {
                    filter.OnExpand(down, up, back, forward);
                    continue;
                }
                if (filter.axis == EAxis.XY) {
                    filter.OnExpand(left, right, down, up);
                    continue;
                }
                if (filter.axis == EAxis.ZY) {
                    filter.OnExpand(back, forward, down, up);
                    continue;
                }
            }
		}

		if (!isWritingVoxel)
			onDataChanged?.Invoke(boneId);
	}

	/// <summary>
	/// Crops the grid to the box of cells with a nonzero shape and returns whether any exist. An
	/// empty grid is cut down to 1x1x1. Border cells are not scanned and do not survive the crop.
	/// </summary>
	public bool ShrinkToBounds() {
        bool notempty = false;
        // The bounds start inverted so the first occupied cell sets both ends. Coordinates here
        // are 1-based.
        int minx = xSize + 1;
		int maxx = 0; 
		int miny = ySize + 1;
		int maxy = 0; 
		int minz = zSize + 1;
		int maxz = 0; 

        for (int i = 1; i <= ySize; i++) {
			for (int j = 1; j <= zSize; j++) {
				for (int k = 1; k <= xSize; k++) {
					int idx = k + j * xStride + i * xzStride << 1;
					if(voxels[idx] > 0) {
						notempty = true;
						if (k > maxx) maxx = k;
						if (k < minx) minx = k;
						if (i > maxy) maxy = i;
						if (i < miny) miny = i;
						if (j > maxz) maxz = j;
						if (j < minz) minz = j;
					}
				}
			}
        }

        // Turns the lowest occupied coordinate into the count of empty layers below it. Example:
        // xSize 10 with content at x 3..7 gives minx 2 and maxx 7, so Expand(-2, -3) leaves xSize
        // 5, with old x 3 at new x 1.
        minx -= 1;
		miny -= 1;
		minz -= 1;

		// With no content, a box of 0..1 on each axis makes Expand leave one empty cell per axis.
		if (!notempty || minx > maxx) {
			minx = 0;
			maxx = 1;
            miny = 0;
            maxy = 1;
			minz = 0;
			maxz = 1;
			notempty = false;
        }

		Expand(-minx, maxx - xSize, -miny, maxy - ySize, -minz, maxz - zSize);

        return notempty;
	}

	/// <summary>
	/// Zeroes the whole padded array, border cells included.
	/// </summary>
	public void Clear() {
		Array.Clear(voxels, 0, xyzStride * 2);
		if (!isWritingVoxel)
			onDataChanged?.Invoke(boneId);
    }

	/// <summary>
	/// Sets only interior cells to shape 1, style 0. Border cells keep their values.
	/// </summary>
	public void Fill() {
		for (int i = 1; i <= ySize; i++)
			for (int j = 1; j <= zSize; j++)
				for (int k = 1; k <= xSize; k++) {
					int idx = k + j * xStride + i * xzStride << 1;
					voxels[idx] = 1;
					voxels[idx+1] = 0;
				}
        if (!isWritingVoxel)
            onDataChanged?.Invoke(boneId);
    }

	/// <summary>
	/// Returns null and leaves the list unchanged when CreateInstance yields no filter for classId.
	/// Otherwise the new filter is sized to the current grid and appended last by copying into a
	/// one-longer array. The event fires even inside a write batch.
	/// </summary>
	public VoxelFilter PushFilter(int classId, EAxis axis) {
		var newFilter = VoxelFilter.CreateInstance(classId);
		if (newFilter == null)
			return null;
		newFilter.Init(axis, new IntVector3(xSize, ySize, zSize));
		newFilter.Normalize();
		var last = filters;
		int len = filters == null ? 0 : filters.Length;
		filters = new VoxelFilter[len + 1];
		if (last != null)
			Array.Copy(last, filters, len);
		filters[len] = newFilter;
		onDataChanged?.Invoke(boneId);
		return newFilter;
	}
	/// <summary>
	/// Removes the newest filter; when nothing remains the array becomes null rather than empty.
	/// </summary>
	public void PopFilter() {
		if (filters == null)
			return;
		var last = filters;
		int len = filters.Length;
		len--;
		var lastItem = filters[len];
		filters = new VoxelFilter[len];
		Array.Copy(last, filters, len);
		if (len == 0)
			filters = null;
        // The removed filter is freed only after the array no longer holds it.
        lastItem.Free();
        onDataChanged?.Invoke(boneId);
    }
    /// <summary>
    /// Compacts in place: j counts kept filters, and each kept one moves to slot j. Every slot
    /// equal to filter is freed, so a filter stored twice is freed twice. When nothing is kept the
    /// field becomes null, as in PopFilter.
    /// </summary>
    public void RemoveFilter(VoxelFilter filter) {
		if (filters == null)
			return;
		int j = 0;
		for (int i = 0; i < filters.Length; i++) {
			filters[j] = filters[i];
			if (filters[i] == filter) {
				filter.Free();
                filters[i] = null;
			}
			else {
				j++;
			}
		}
		var last = filters;
		if (j > 0) {
			filters = new VoxelFilter[j];
			Array.Copy(last, filters, j);
        }
		else {
			filters = null;
        }
        onDataChanged?.Invoke(boneId);
    }
    
	/// <summary>
	/// index must be 0..7; the array is never resized.
	/// </summary>
	public void SetMaterialChannel(int index, int channel) {
        matIds[index] = channel;
        onMaterialChanged?.Invoke(boneId);
    }

	/// <summary>
	/// All four Compute methods pass the same padded array, filter list and interior sizes. They
	/// differ only in the VoxelComputer entry point and in whether submesh output is requested.
	/// </summary>
	public void ComputeMesh(Mesh mesh, int[] out_subs) {
		VoxelComputer.Compute(voxels, filters, xSize, ySize, zSize, mesh, out_subs);
    }

	public void ComputeColliderMesh(Mesh mesh) {
        VoxelComputer.ComputeCube(voxels, filters, xSize, ySize, zSize, mesh);
	}

	public void ComputeCursorMesh(Mesh mesh) {
        VoxelComputer.ComputeMono(voxels, filters, xSize, ySize, zSize, mesh);
	}

	public void ComputeBorderMesh(Mesh mesh) {
        VoxelComputer.ComputeBorder(voxels, filters, xSize, ySize, zSize, mesh);
	}

	/// <summary>
	/// Reads the layout Export writes, in this order: a version byte, three size bytes, a voxel
	/// size byte and a hide byte. Then come ten floats for position, rotation (x,y,z,w) and scale,
	/// the voxel byte count and the bytes, the filter count and the filters. From version 1 on,
	/// eight material ids follow, and an end code closes the block. Reset clears the callbacks
	/// first, so the SetSize call here notifies nobody.
	/// </summary>
	public override void Import(BinaryReader r) {
		Reset();

		int ver = r.ReadByte();
		byte sx = r.ReadByte();
		byte sy = r.ReadByte();
		byte sz = r.ReadByte();
		voxelSize = r.ReadByte();
		hide = r.ReadByte() != 0;
		position.x = r.ReadSingle();
		position.y = r.ReadSingle();
		position.z = r.ReadSingle();
		rotation.x = r.ReadSingle();
		rotation.y = r.ReadSingle();
		rotation.z = r.ReadSingle();
		rotation.w = r.ReadSingle();
		scale.x = r.ReadSingle();
		scale.y = r.ReadSingle();
		scale.z = r.ReadSingle();

		SetSize(sx, sy, sz, voxelSize);
		int cnt = r.ReadInt32();
		Assert.True(voxels.Length == cnt);
		// A count that does not match the grid is read into a scratch array and dropped. This
		// keeps the stream aligned and leaves the voxels zeroed.
		if(voxels.Length == cnt)
            r.BaseStream.ReadExactly(voxels, 0, cnt);
        else {
			var voxelsOther = new byte[cnt];
            r.BaseStream.ReadExactly(voxelsOther, 0, cnt);
        }

        int filtercnt = r.ReadInt32();
		// More than sixteen filters, or a filter class id CreateInstance rejects, aborts with
		// IOException.
		if(filtercnt > 16)
			throw new IOException("corrupted data #1");
		if (filtercnt > 0) {
			filters = new VoxelFilter[filtercnt];
			for (int i = 0; i < filtercnt; i++) {
				var filter = VoxelFilter.CreateInstance(r.ReadInt32());
				if (filter != null) {
					filter.Import(r);
					filter.Normalize();
					filters[i] = filter;
				}
				else {
					throw new IOException("corrupted data #2");
				}
			}
		}

		// Version 0 data has no material ids, so Reset's identity mapping remains.
		if(ver >= 1) {
			for(int i = 0; i < MAX_MATIDS; i++) {
				matIds[i] = r.ReadInt32();
			}
		}

		// The end code must lie within 256 of 0x3E900000 plus this object's boneId, so data
		// exported under a nearby bone id also passes.
		if(Math.Abs(r.ReadInt32() - 0x3E900000 - boneId) > 256) {
			throw new IOException("unexpected end code");
		}
	}

    /// <summary>
    /// Uses the same layout as Import, but skips the stored voxel size so the current voxelSize is
    /// kept. Material ids are applied only when readMatIds is set; otherwise they are read and
    /// discarded to keep the stream aligned.
    /// </summary>
    public void ImportOther(BinaryReader r, bool readMatIds = false) {
        Reset();

        int ver = r.ReadByte();
        byte sx = r.ReadByte();
        byte sy = r.ReadByte();
        byte sz = r.ReadByte();
        r.ReadByte();
        hide = r.ReadByte() != 0;
        position.x = r.ReadSingle();
        position.y = r.ReadSingle();
        position.z = r.ReadSingle();
        rotation.x = r.ReadSingle();
        rotation.y = r.ReadSingle();
        rotation.z = r.ReadSingle();
        rotation.w = r.ReadSingle();
        scale.x = r.ReadSingle();
        scale.y = r.ReadSingle();
        scale.z = r.ReadSingle();

        SetSize(sx, sy, sz, voxelSize);
        int cnt = r.ReadInt32();
        Assert.True(voxels.Length == cnt);
        if (voxels.Length == cnt)
            r.BaseStream.ReadExactly(voxels, 0, cnt);
        else {
            var voxelsOther = new byte[cnt];
            r.BaseStream.ReadExactly(voxelsOther, 0, cnt);
        }

        int filtercnt = r.ReadInt32();
        if (filtercnt > 16)
            throw new IOException("corrupted data #1");
        if (filtercnt > 0) {
            filters = new VoxelFilter[filtercnt];
            for (int i = 0; i < filtercnt; i++) {
                var filter = VoxelFilter.CreateInstance(r.ReadInt32());
                if (filter != null) {
                    filter.Import(r);
                    filter.Normalize();
                    filters[i] = filter;
                } else {
                    throw new IOException("corrupted data #2");
                }
            }
        }

        if (ver >= 1) {
            for (int i = 0; i < MAX_MATIDS; i++) {
                if (readMatIds)
                    matIds[i] = r.ReadInt32();
                else
                    r.ReadInt32();
            }
        }

        if (Math.Abs(r.ReadInt32() - 0x3E900000 - boneId) > 256) {
            throw new IOException("unexpected end code");
        }
    }

    /// <summary>
    /// Always writes version 1. Sizes and voxelSize are cast to byte, so values above 255 keep only
    /// their low eight bits.
    /// </summary>
    public override void Export(BinaryWriter w) {
		w.Write((byte)1);
		w.Write((byte)xSize);
		w.Write((byte)ySize);
		w.Write((byte)zSize);
		w.Write((byte)voxelSize);
		w.Write(hide ? (byte)1 : (byte)0);
		w.Write(position.x);
		w.Write(position.y);
		w.Write(position.z);
		w.Write(rotation.x);
		w.Write(rotation.y);
		w.Write(rotation.z);
		w.Write(rotation.w);
		w.Write(scale.x);
		w.Write(scale.y);
		w.Write(scale.z);
		// A missing or wrongly sized array is replaced by a zeroed one of the right size before
		// writing, which can fire onDataChanged.
		if(voxels == null || voxels.Length != xyzStride * 2) {
			SetSize(xSize, ySize, zSize, voxelSize);
		}
		w.Write(voxels.Length);
		w.BaseStream.Write(voxels, 0, voxels.Length);
		int filtercnt = filters == null ? 0 : filters.Length;
		w.Write(filtercnt);
		for (int i = 0; i < filtercnt; i++) {
			// A null slot writes class id 0 with no payload.
			if (filters[i] != null) {
				w.Write(filters[i].classId);
				filters[i].Export(w);
			}
			else {
				w.Write(0);
			}
        }

		for (int i = 0; i < MAX_MATIDS; i++) {
			w.Write(matIds[i]);
		}

		// Written with this bone's id; both readers check it against their own boneId.
		w.Write(0x3E900000 + boneId);
	}

	/// <summary>
	/// Writes a length-prefixed tag string and five ints (version 0, boneId, three zeros) ahead of
	/// the Export block. Any exception, including one from directory creation, yields false.
	/// </summary>
	public bool SaveToFile(string filepath) {
        try {
			var fileinfo = new FileInfo(filepath);
			if (!Directory.Exists(fileinfo.Directory.FullName))
				Directory.CreateDirectory(fileinfo.Directory.FullName);
            using (var fileStream = new FileStream(filepath, FileMode.Create, FileAccess.Write)) {
                using (var fileWriter = new BinaryWriter(fileStream)) {
					fileWriter.Write("DSPMechaBoneArmor");
					fileWriter.Write(0);	//ver
					fileWriter.Write(boneId);
					fileWriter.Write(0);
					fileWriter.Write(0);
					fileWriter.Write(0);
					Export(fileWriter);
                }
            }
			return true;
		}
		catch {
			return false;
        }
	}

    /// <summary>
    /// Returns true when the file is missing, logging only a warning. It returns false only when
    /// reading fails, and then the armor is reset again.
    /// </summary>
    public bool LoadFromFile(string filepath, Vector3Int maxSize) {
        if (File.Exists(filepath)) {
            Reset();
            try {
                using (var fileStream = new FileStream(filepath, FileMode.Open, FileAccess.Read)) {
                    using (var fileReader = new BinaryReader(fileStream)) {
                        string tag = fileReader.ReadString();
                        if (!tag.Equals("DSPMechaBoneArmor")) {
                            throw new IOException("Invalid armor file format");
                        }
                        // These header values only advance the stream. ImportOther checks the end
                        // code against this object's boneId, not against id.
                        int ver = fileReader.ReadInt32();
                        int id = fileReader.ReadInt32();
                        int temp1 = fileReader.ReadInt32();
                        int temp2 = fileReader.ReadInt32();
                        int temp3 = fileReader.ReadInt32();
                        ImportOther(fileReader);

						// Crops any axis larger than maxSize and never grows one: each sub is the
						// negative excess, or 0.
						int subx = maxSize.x - xSize;
						int suby = maxSize.y - ySize;
						int subz = maxSize.z - zSize;
						if (subx > 0) subx = 0;
						if (suby > 0) suby = 0;
						if (subz > 0) subz = 0;

						// Splits the crop between the two sides with truncating division. Example:
						// an excess of 3 gives sub -3, so the low side gets -1 and the high side
						// (-4)/2 = -2. A sub of 0 gives 0 and (-1)/2 = 0.
						Expand(subx/2, (subx-1)/2, suby/2, (suby-1)/2, subz/2, (subz-1)/2);
                    }
                }
                return true;
            } catch {
                Reset();
				Debug.LogError("Corrupt armor file! \r\n" + filepath);
                return false;
            }
        }
		else {
			Debug.LogWarning("File does not exist! \r\n" + filepath);
        }
        return true;
    }

	/// <summary>
	/// Round-trips src through Export and ImportOther in memory. It keeps this bone's id and voxel
	/// size, takes src's material ids, and then crops to maxSize like LoadFromFile. The end-code
	/// check compares src's id with this one, so bones more than 256 ids apart fail.
	/// </summary>
	public bool CopyFromAnotherBone(BoneArmor src, Vector3Int maxSize) {
		int boneTo = boneId;
		Reset();
		try {
			var stream = new MemoryStream();
			var w = new BinaryWriter(stream);
			src.Export(w);
			stream.Position = 0;
			var r = new BinaryReader(stream);
			ImportOther(r, true);
			w.Close();
			r.Close();
			stream.Close();

			boneId = boneTo;
			int subx = maxSize.x - xSize;
			int suby = maxSize.y - ySize;
			int subz = maxSize.z - zSize;
			if (subx > 0) subx = 0;
			if (suby > 0) suby = 0;
			if (subz > 0) subz = 0;
			Expand(subx / 2, (subx - 1) / 2, suby / 2, (suby - 1) / 2, subz / 2, (subz - 1) / 2);
			return true;
		}
		catch (Exception e) {
			Reset();
			boneId = boneTo;
			Debug.LogError("copy error!\r\n" + e);
			return false;
        }
	}

	/// <summary>
	/// Uses the full Import, so the voxel size is copied as well, and then takes src's boneId. The
	/// end-code check runs before that, against the old id. On failure boneId becomes 0.
	/// </summary>
	public bool CopySameFromAnotherBone(BoneArmor src) {
        Reset();
        try {
            var stream = new MemoryStream();
            var w = new BinaryWriter(stream);
            src.Export(w);
            stream.Position = 0;
            var r = new BinaryReader(stream);
            Import(r);
            w.Close();
            r.Close();
            stream.Close();

			boneId = src.boneId;
            return true;
        } catch (Exception e) {
            Reset();
			boneId = 0;
            Debug.LogError("copy error!\r\n" + e);
            return false;
        }
    }

    /// <summary>
    /// While set, voxel writes, SetSize, Expand, Clear, Fill and SetData skip onDataChanged, and
    /// EndWriteVoxel sends one notice for the whole batch. Filter, material and voxel_size changes
    /// still notify.
    /// </summary>
    private bool isWritingVoxel;
    public void BeginWriteVoxel() {
        isWritingVoxel = true;
    }
    public void EndWriteVoxel() {
        isWritingVoxel = false;
		onDataChanged?.Invoke(boneId);      // 强制通知UI层更新voxel count
    }
    /// <summary>
    /// Takes 0-based interior coordinates; the +1 on each skips the border layer. No range check is
    /// made here; the Safe methods below do it.
    /// </summary>
    public Voxel this[int x, int y, int z] {
        get {
            int p = (y + 1) * xzStride + (z + 1) * xStride + x + 1 << 1;
            return new Voxel(voxels[p], voxels[p + 1]);
        }
        set {
            int p = (y + 1) * xzStride + (z + 1) * xStride + x + 1 << 1;
            voxels[p] = value.shape;
            voxels[p + 1] = value.style;
            if (!isWritingVoxel)
                onDataChanged?.Invoke(boneId);
        }
    }

    /// <summary>
    /// Out-of-range coordinates read as shape 0.
    /// </summary>
    public int GetVoxelShapeSafe(IntVector3 v) {
        if (v.x < 0 || v.y < 0 || v.z < 0) return 0;
        if (v.x >= xSize || v.y >= ySize || v.z >= zSize) return 0;
        int p = (v.y + 1) * xzStride + (v.z + 1) * xStride + v.x + 1 << 1;
        return voxels[p];
    }

    public void WriteVoxelSafe(IntVector3 v, byte shape, byte style) {
        if (v.x < 0 || v.y < 0 || v.z < 0) return;
        if (v.x >= xSize || v.y >= ySize || v.z >= zSize) return;
        int p = (v.y + 1) * xzStride + (v.z + 1) * xStride + v.x + 1 << 1;
        voxels[p] = shape;
        voxels[p + 1] = style;
        if (!isWritingVoxel)
            onDataChanged?.Invoke(boneId);
    }
    
    /// <summary>
    /// Copies the cell at the same flat index from other, so other must have the same sizes for the
    /// cells to correspond.
    /// </summary>
    public void WriteVoxelSafe(IntVector3 v, BoneArmor other) {
        if (v.x < 0 || v.y < 0 || v.z < 0) return;
        if (v.x >= xSize || v.y >= ySize || v.z >= zSize) return;
        int p = (v.y + 1) * xzStride + (v.z + 1) * xStride + v.x + 1 << 1;
        voxels[p] = other.voxels[p];
        voxels[p + 1] = other.voxels[p + 1];
        if (!isWritingVoxel)
            onDataChanged?.Invoke(boneId);
    }

    /// <summary>
    /// Accepts -1..size on each axis, so it can also write the border layer that the interior-only
    /// writers refuse.
    /// </summary>
    public void WriteVoxelBorderSafe(IntVector3 v, byte shape, byte style) {
        if (v.x < -1 || v.y < -1 || v.z < -1) return;
        if (v.x > xSize || v.y > ySize || v.z > zSize) return;
        int p = (v.y + 1) * xzStride + (v.z + 1) * xStride + v.x + 1 << 1;
        voxels[p] = shape;
        voxels[p + 1] = style;
        if (!isWritingVoxel)
            onDataChanged?.Invoke(boneId);
    }

    public bool HasVoxel(IntVector3 v) {
        if (v.x < 0 || v.y < 0 || v.z < 0) return false;
        if (v.x >= xSize || v.y >= ySize || v.z >= zSize) return false;
        int p = (v.y + 1) * xzStride + (v.z + 1) * xStride + v.x + 1 << 1;
        return voxels[p] != 0;
    }
	
	/// <summary>
	/// True only for an in-range cell whose shape byte equals shape, so a shape of 0 matches
	/// in-range empty cells.
	/// </summary>
	public bool HasVoxel(IntVector3 v, byte shape) {
		if (v.x < 0 || v.y < 0 || v.z < 0) return false;
        if (v.x >= xSize || v.y >= ySize || v.z >= zSize) return false;
        int p = (v.y + 1) * xzStride + (v.z + 1) * xStride + v.x + 1 << 1;
        return voxels[p] == shape;
    }

    public int filter_cnt { get { if (filters != null) return filters.Length; return 0; } }
    /// <summary>
    /// Returns null both for an out-of-range index and for a slot that holds null.
    /// </summary>
    public VoxelFilter GetFilterByIndex(int index) {
        if (index >= filter_cnt || index < 0) return null;
        return filters[index];
    }

    /// <summary>
    /// Checks the shape byte of every padded cell, border included. A null array counts as empty.
    /// </summary>
    public bool isEmpty {
        get {
            if (voxels == null)
                return true;
            for (int i = 0; i < xyzStride; i++) {
                if (voxels[i * 2] != 0)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Rounds halves away from zero: 2.5 to 3 and -2.5 to -3.
    /// </summary>
    private static int FastRound(float x) {
        if (x > 0f)
            return (int)(x + 0.5f);
        else
            return (int)(x - 0.5f);
    }
}
