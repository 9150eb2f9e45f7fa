/*
 * Carries one orbit's id, radius, rotation and enabled flag between live sail orbits or layers and
 * blueprint bytes. When built from a layer, it takes the layer's target rotation and is always
 * enabled. Export writes a leading int 0 before the fields and ExportOld omits it, so each layout
 * must be read back by its matching Import method.
 */
using System.IO;
using UnityEngine;

public class DysonOrbitBlueprintData
{
	public DysonOrbitBlueprintData()
	{
	}

	public DysonOrbitBlueprintData(SailOrbit orbit)
	{
		this.id = orbit.id;
		this.radius = orbit.radius;
		this.rotation = orbit.rotation;
		this.enable = orbit.enabled;
	}

	public DysonOrbitBlueprintData(DysonSphereLayer layer)
	{
		this.id = layer.id;
		this.radius = layer.orbitRadius;
		this.rotation = layer.targetOrbitRotation;
		this.enable = true;
	}

	/// <summary>
	/// Skips the leading int that Export writes; rotation components are read in x, y, z, w order
	/// to match Export.
	/// </summary>
	public void Import(BinaryReader r)
	{
		r.ReadInt32();
		this.id = r.ReadInt32();
		this.radius = r.ReadSingle();
		float x = r.ReadSingle();
		float y = r.ReadSingle();
		float z = r.ReadSingle();
		float w = r.ReadSingle();
		this.rotation = new Quaternion(x, y, z, w);
		this.enable = r.ReadBoolean();
	}

	public void Export(BinaryWriter w)
	{
		w.Write(0);
		w.Write(this.id);
		w.Write(this.radius);
		w.Write(this.rotation.x);
		w.Write(this.rotation.y);
		w.Write(this.rotation.z);
		w.Write(this.rotation.w);
		w.Write(this.enable);
	}

	public void ImportOld(BinaryReader r)
	{
		this.id = r.ReadInt32();
		this.radius = r.ReadSingle();
		float x = r.ReadSingle();
		float y = r.ReadSingle();
		float z = r.ReadSingle();
		float w = r.ReadSingle();
		this.rotation = new Quaternion(x, y, z, w);
		this.enable = r.ReadBoolean();
	}

	public void ExportOld(BinaryWriter w)
	{
		w.Write(this.id);
		w.Write(this.radius);
		w.Write(this.rotation.x);
		w.Write(this.rotation.y);
		w.Write(this.rotation.z);
		w.Write(this.rotation.w);
		w.Write(this.enable);
	}

	public int id;

	public float radius;

	public Quaternion rotation;

	public bool enable;
}
