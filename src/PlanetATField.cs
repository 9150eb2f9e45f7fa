using System;
using System.IO;
using UnityEngine;

// The planetary shield: a shell over the parts of a planet that its field generators cover. It
// stores energy that the power networks export to it and spends it to stop damage from space.
public class PlanetATField
{
	// A segment tested against the shield: planet-local begin and end, and where and whether the
	// shield stopped it (testState 0 missed, 1 crossed an empty shield, 2 stopped).
	public struct RayTest
	{
		public ERayTestSkillType skillType;

		public int skillId;

		public Vector3 beginPos;

		public Vector3 endPos;

		public Vector3 endNormal;

		public float maxDist;

		public float testState;
	}

	public PlanetData planet;

	public PlanetFactory factory;

	public long energy;

	public long energyMax;

	public long atFieldRechargeCurrent;

	public long atFieldResistCurrent;

	// Ticks left before the shield takes energy again after a hit.
	public int recoverCD;

	// Ticks the shield has held without a hit.
	public int rigidTime;

	public int colliderHotTicks;

	// physicsArgs[0]: the covered share of the shell's vertices, times 1000 per vertex.
	public uint[] physicsArgs = new uint[4];

	public Vector3[] physicsMeshVertsOriginal;

	public Mesh physicsMesh;

	public Material displayMaterial;

	public RayTest[] rayTests = new RayTest[64];

	public int rayTestCursor = 1;

	// How often and how long the covered shell was worked out, in seconds.
	public static int recalculateCounter;

	public static double recalculateTimeCost;

	public static double recalculateAverageTimeCost;

	private bool[] vertCovered;

	// Ray tests before this index are already answered.
	private int rayTestEnded = 1;

	private int coverageGeneratorCount = -1;

	// Height of the shell above the ground.
	private const float kFieldHeight = 20f;

	// Arc length a generator covers around itself.
	private const float kCoverRadius = 80f;

	// Energy each fully held generator adds to the shield's capacity.
	private const long kEnergyMaxPerGenerator = 15000000000L;

	// Points on the shell tested for coverage.
	private const int kShellVertCount = 2000;

	public PlanetATField(PlanetData _planet)
	{
		this.planet = _planet;
		this.factory = _planet.factory;
		this.physicsMeshVertsOriginal = new Vector3[PlanetATField.kShellVertCount];
		this.vertCovered = new bool[PlanetATField.kShellVertCount];
		float radius = _planet.realRadius + PlanetATField.kFieldHeight;
		// An even spread of points over the sphere (golden-angle spiral).
		double golden = Math.PI * (3.0 - Math.Sqrt(5.0));
		for (int i = 0; i < PlanetATField.kShellVertCount; i++)
		{
			double y = 1.0 - (i + 0.5) * 2.0 / PlanetATField.kShellVertCount;
			double r = Math.Sqrt(1.0 - y * y);
			double theta = golden * i;
			this.physicsMeshVertsOriginal[i] = new Vector3((float)(Math.Cos(theta) * r), (float)y, (float)(Math.Sin(theta) * r)) * radius;
		}
		this.physicsMesh = new Mesh();
		this.physicsMesh.vertices = this.physicsMeshVertsOriginal;
	}

	public double energyFill => (this.energyMax > 0L) ? ((double)this.energy / (double)this.energyMax) : 0.0;

	public void Free()
	{
		this.physicsMesh = null;
		this.physicsMeshVertsOriginal = null;
		this.vertCovered = null;
		this.rayTests = null;
		this.displayMaterial = null;
		this.factory = null;
		this.planet = null;
	}

	public void GameTick(long time, bool isActive)
	{
		if (this.factory == null)
		{
			this.factory = this.planet.factory;
		}
		DefenseSystem defenseSystem = this.factory.defenseSystem;
		FieldGeneratorComponent[] generators = defenseSystem.fieldGenerators.buffer;
		int cursor = defenseSystem.fieldGenerators.cursor;
		double holding = 0.0;
		int generatorCount = 0;
		for (int i = 1; i < cursor; i++)
		{
			if (generators[i].id == i)
			{
				holding += generators[i].fieldHolding;
				if (generators[i].energy > generators[i].energyRequire0)
				{
					generatorCount++;
				}
			}
		}
		this.energyMax = (long)(holding * (double)PlanetATField.kEnergyMaxPerGenerator);
		if (this.energy > this.energyMax)
		{
			this.energy = this.energyMax;
		}
		if (generatorCount != this.coverageGeneratorCount || time % 600L == 0L)
		{
			this.UpdatePhysicsShape(false);
		}
		if (this.recoverCD > 0)
		{
			this.recoverCD--;
			this.rigidTime = 0;
		}
		else
		{
			this.rigidTime++;
		}
		if (this.colliderHotTicks > 0)
		{
			this.colliderHotTicks--;
		}
		this.atFieldResistCurrent = (long)((double)this.atFieldResistCurrent * 0.98);
		// Ask the networks that feed a generator for their spare energy while the shield is not
		// full and not recovering from a hit.
		double demand = (this.recoverCD <= 0 && this.energy < this.energyMax) ? 1.0 : 0.0;
		if (demand == 0.0)
		{
			this.atFieldRechargeCurrent = 0L;
		}
		PowerSystem powerSystem = this.factory.powerSystem;
		if (powerSystem == null)
		{
			return;
		}
		for (int i = 1; i < cursor; i++)
		{
			if (generators[i].id == i && generators[i].pcId > 0)
			{
				int networkId = powerSystem.consumerPool[generators[i].pcId].networkId;
				if (networkId > 0 && powerSystem.netPool[networkId] != null)
				{
					powerSystem.netPool[networkId].exportDemandRatio = demand;
				}
			}
		}
	}

	// Works out which shell points lie within reach of a working generator (one holding energy
	// above its first threshold); it is worked out again whenever their number changes.
	public void UpdatePhysicsShape(bool force)
	{
		HighStopwatch watch = new HighStopwatch();
		watch.Begin();
		DefenseSystem defenseSystem = this.factory.defenseSystem;
		FieldGeneratorComponent[] generators = defenseSystem.fieldGenerators.buffer;
		int cursor = defenseSystem.fieldGenerators.cursor;
		EntityData[] entityPool = this.factory.entityPool;
		float radius = this.planet.realRadius + PlanetATField.kFieldHeight;
		// Chord length that matches the cover arc on the shell.
		float chord = 2f * radius * Mathf.Sin(Mathf.Min(PlanetATField.kCoverRadius / radius, Mathf.PI) * 0.5f);
		float chordSqr = chord * chord;
		int count = 0;
		int generatorCount = 0;
		Array.Clear(this.vertCovered, 0, this.vertCovered.Length);
		for (int g = 1; g < cursor; g++)
		{
			if (generators[g].id != g || generators[g].energy <= generators[g].energyRequire0)
			{
				continue;
			}
			generatorCount++;
			Vector3 center = entityPool[generators[g].entityId].pos.normalized * radius;
			for (int i = 0; i < this.physicsMeshVertsOriginal.Length; i++)
			{
				if (!this.vertCovered[i] && (this.physicsMeshVertsOriginal[i] - center).sqrMagnitude <= chordSqr)
				{
					this.vertCovered[i] = true;
					count++;
				}
			}
		}
		this.coverageGeneratorCount = generatorCount;
		this.physicsArgs[0] = (uint)count * 1000u;
		PlanetATField.recalculateCounter++;
		PlanetATField.recalculateTimeCost = watch.duration;
		PlanetATField.recalculateAverageTimeCost = PlanetATField.recalculateAverageTimeCost * 0.9 + watch.duration * 0.1;
	}

	// Whether the shell covers the point above the given planet-local position.
	private bool CoversDirection(Vector3 localPos)
	{
		if (this.physicsArgs[0] == 0u)
		{
			return false;
		}
		Vector3 dir = localPos.normalized;
		float best = -2f;
		int bestIndex = 0;
		for (int i = 0; i < this.physicsMeshVertsOriginal.Length; i++)
		{
			float dot = Vector3.Dot(dir, this.physicsMeshVertsOriginal[i]);
			if (dot > best)
			{
				best = dot;
				bestIndex = i;
			}
		}
		return this.vertCovered[bestIndex];
	}

	// A relay may land where the shield does not cover the ground or has no energy.
	public bool TestRelayCondition(Vector3 targetLPos)
	{
		return this.energy <= 0L || !this.CoversDirection(targetLPos);
	}

	// Takes what it can of the damage at energyRate energy per point; returns the damage that
	// gets through.
	public int TakeDamage(int damage, long energyRate)
	{
		if (damage <= 0 || energyRate <= 0L)
		{
			return damage;
		}
		long absorbable = this.energy / energyRate;
		long absorbed = (absorbable < (long)damage) ? absorbable : (long)damage;
		this.energy -= absorbed * energyRate;
		this.atFieldResistCurrent += absorbed;
		this.recoverCD = 60;
		return damage - (int)absorbed;
	}

	public void SetColliderHot(int ticks)
	{
		this.colliderHotTicks = ticks;
	}

	public void BeginRayTests(int capacity)
	{
		if (this.rayTests.Length < capacity + 1)
		{
			this.rayTests = new RayTest[capacity + 1];
		}
		this.rayTestCursor = 1;
		this.rayTestEnded = 1;
	}

	// Queues a segment to test; returns its index in rayTests.
	public int AddRaycastTest(ERayTestSkillType skillType, int skillId, ref Vector3 beginPos, ref Vector3 endPos, float maxDist)
	{
		if (this.rayTestCursor >= this.rayTests.Length)
		{
			Array.Resize(ref this.rayTests, this.rayTests.Length * 2);
		}
		int index = this.rayTestCursor++;
		ref RayTest ray = ref this.rayTests[index];
		ray.skillType = skillType;
		ray.skillId = skillId;
		ray.beginPos = beginPos;
		ray.endPos = endPos;
		ray.endNormal = Vector3.zero;
		ray.maxDist = maxDist;
		ray.testState = 0f;
		return index;
	}

	// Finds where each queued segment first meets the covered shell.
	public void EndRayTests()
	{
		float radius = this.planet.realRadius + PlanetATField.kFieldHeight;
		for (int i = this.rayTestEnded; i < this.rayTestCursor; i++)
		{
			ref RayTest ray = ref this.rayTests[i];
			Vector3 delta = ray.endPos - ray.beginPos;
			float length = delta.magnitude;
			if (length <= 0f)
			{
				continue;
			}
			Vector3 dir = delta / length;
			float b = Vector3.Dot(ray.beginPos, dir);
			float c = ray.beginPos.sqrMagnitude - radius * radius;
			float disc = b * b - c;
			if (disc < 0f || c < 0f)
			{
				continue;
			}
			float t = -b - Mathf.Sqrt(disc);
			if (t < 0f || t > length)
			{
				continue;
			}
			Vector3 hit = ray.beginPos + dir * t;
			if (!this.CoversDirection(hit))
			{
				continue;
			}
			ray.endPos = hit;
			ray.endNormal = hit.normalized;
			ray.testState = (this.energy > 0L) ? 2f : 1f;
		}
		this.rayTestEnded = this.rayTestCursor;
	}

	public void RenderDisplay()
	{
		if (this.displayMaterial != null && this.physicsMesh != null && this.energy > 0L)
		{
			Graphics.DrawMesh(this.physicsMesh, Matrix4x4.identity, this.displayMaterial, 0);
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.energy);
		w.Write(this.energyMax);
		w.Write(this.recoverCD);
		w.Write(this.rigidTime);
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.energy = r.ReadInt64();
		this.energyMax = r.ReadInt64();
		this.recoverCD = r.ReadInt32();
		this.rigidTime = r.ReadInt32();
		this.coverageGeneratorCount = -1;
	}
}
