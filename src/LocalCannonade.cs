using System.IO;
using UnityEngine;

// A shell fired on a planet: it covers distance at speed per tick, then blasts everything of the
// mask around targetPos, fully within blastRadius0 and falling off by blastFalloff out to
// blastRadius1. life counts the ticks left after the blast.
public struct LocalCannonade : IPoolElement
{
	public int id;

	public int astroId;

	public int hitIndex;

	public int minorHitIndex;

	public Vector3 targetPos;

	public float distance;

	public float speed;

	public int damage;

	public float blastRadius0;

	public float blastRadius1;

	public float blastFalloff;

	public ETargetTypeMask mask;

	public int life;

	public SkillTargetLocal caster;

	public int ID
	{
		get
		{
			return this.id;
		}
		set
		{
			this.id = value;
		}
	}

	public void Reset()
	{
		this = default(LocalCannonade);
	}

	public void Export(BinaryWriter w)
	{
		// The leading byte is a format marker that Import reads and ignores; the field order must
		// match Import exactly.
		w.Write((byte)0);
		w.Write(this.id);
		// A free pool slot (id 0 or less) is stored as the id alone, so Import must apply the same
		// test.
		if (this.id > 0)
		{
			w.Write(this.astroId);
			w.Write(this.hitIndex);
			w.Write(this.minorHitIndex);
			w.Write(this.targetPos.x);
			w.Write(this.targetPos.y);
			w.Write(this.targetPos.z);
			w.Write(this.distance);
			w.Write(this.speed);
			w.Write(this.damage);
			w.Write(this.blastRadius0);
			w.Write(this.blastRadius1);
			w.Write(this.blastFalloff);
			w.Write((int)this.mask);
			w.Write(this.life);
			w.Write((byte)this.caster.type);
			w.Write(this.caster.id);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		this.id = r.ReadInt32();
		if (this.id > 0)
		{
			this.astroId = r.ReadInt32();
			this.hitIndex = r.ReadInt32();
			this.minorHitIndex = r.ReadInt32();
			this.targetPos.x = r.ReadSingle();
			this.targetPos.y = r.ReadSingle();
			this.targetPos.z = r.ReadSingle();
			this.distance = r.ReadSingle();
			this.speed = r.ReadSingle();
			this.damage = r.ReadInt32();
			this.blastRadius0 = r.ReadSingle();
			this.blastRadius1 = r.ReadSingle();
			this.blastFalloff = r.ReadSingle();
			this.mask = (ETargetTypeMask)r.ReadInt32();
			this.life = r.ReadInt32();
			this.caster.type = (ETargetType)r.ReadByte();
			this.caster.id = r.ReadInt32();
		}
	}

	public void TickSkillLogic(SkillSystem skillSystem, PlanetFactory[] factories)
	{
		// While distance is positive the shell is in flight. The tick it reaches 0 or below is the
		// only tick that blasts; after that only life runs down.
		if (this.distance > 0f)
		{
			this.distance -= this.speed;
			if (this.distance > 0f)
			{
				return;
			}
			// A null factory skips the blast, but life still counts down.
			PlanetFactory factory = factories[this.astroId];
			if (factory != null)
			{
				this.Blast(skillSystem, factory);
			}
		}
		this.life--;
	}

	private void Blast(SkillSystem skillSystem, PlanetFactory factory)
	{
		// The impact effect shows even when the planet has no physics; its scale is blastRadius1 /
		// 8, so a radius of 16 gives 2.
		skillSystem.AddLocalHitEffect(this.hitIndex, this.astroId, this.targetPos, this.targetPos.normalized, Vector3.zero, this.blastRadius1 / 8f);
		if (!factory.planet.factoryLoaded || factory.planet.physics == null)
		{
			return;
		}
		NearColliderLogic nearColliderLogic = factory.planet.physics.nearColliderLogic;
		nearColliderLogic.GetSkillTargetsInArea(ref this.targetPos, this.blastRadius1, (int)this.mask);
		SkillTargetLocal[] targets = nearColliderLogic.skillTargetsInArea;
		int count = nearColliderLogic.skillTargetsInAreaCount;
		for (int i = 0; i < count; i++)
		{
			SkillTargetLocal target = targets[i];
			VectorLF3 pos;
			if (!SkillSystem.GetObjectLPosition(factory, ref target, out pos))
			{
				continue;
			}
			// The area query's targets are checked again by their exact distance from the blast
			// centre.
			float dist = ((Vector3)pos - this.targetPos).magnitude;
			if (dist > this.blastRadius1)
			{
				continue;
			}
			float ratio = 1f;
			// The radius test keeps the division below from dividing by zero when blastRadius1
			// equals blastRadius0.
			if (dist > this.blastRadius0 && this.blastRadius1 > this.blastRadius0)
			{
				// With r0 = 4, r1 = 12, falloff 0.5 and dist 8: 1 - 0.5 * 4 / 8 = 0.75, so 1000
				// damage deals 750.
				ratio = 1f - this.blastFalloff * (dist - this.blastRadius0) / (this.blastRadius1 - this.blastRadius0);
			}
			skillSystem.AddLocalHitEffect(this.minorHitIndex, this.astroId, (Vector3)pos, ((Vector3)pos).normalized, Vector3.zero, 1f);
			skillSystem.DamageGroundObjectByLocalCaster(factory, (int)((float)this.damage * ratio + 0.5f), 1, ref target, ref this.caster);
		}
		// The area result buffer belongs to nearColliderLogic and is shared, so it is emptied for
		// the next caller.
		nearColliderLogic.ClearSkillTargetsInArea();
	}
}
