using System.IO;
using UnityEngine;

// A shot that flies over a planet (gauss rounds, plasma of fighters and Dark Fog units) and homes
// on its target until it hits or its life runs out.
public struct LocalGeneralProjectile : IPoolElement
{
	public int id;

	public int astroId;

	public int hitIndex;

	public Vector3 pos;

	public Vector3 dir;

	public float speed;

	public int damage;

	public float impact;

	public int life;

	public int lifemax;

	public int highlightValue;

	public ETargetTypeMask mask;

	public SkillTargetLocal target;

	public SkillTargetLocal caster;

	public int targetCombatStatId;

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
		this = default(LocalGeneralProjectile);
	}

	public void Export(BinaryWriter w)
	{
		// The leading byte is a format marker that Import reads and ignores. Free slots (id 0 or
		// less) write only the id, and the field order must match Import.
		w.Write((byte)0);
		w.Write(this.id);
		if (this.id > 0)
		{
			w.Write(this.astroId);
			w.Write(this.hitIndex);
			w.Write(this.pos.x);
			w.Write(this.pos.y);
			w.Write(this.pos.z);
			w.Write(this.dir.x);
			w.Write(this.dir.y);
			w.Write(this.dir.z);
			w.Write(this.speed);
			w.Write(this.damage);
			w.Write(this.impact);
			w.Write(this.life);
			w.Write(this.lifemax);
			w.Write(this.highlightValue);
			w.Write((int)this.mask);
			w.Write((byte)this.target.type);
			w.Write(this.target.id);
			w.Write((byte)this.caster.type);
			w.Write(this.caster.id);
			w.Write(this.targetCombatStatId);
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
			this.pos.x = r.ReadSingle();
			this.pos.y = r.ReadSingle();
			this.pos.z = r.ReadSingle();
			this.dir.x = r.ReadSingle();
			this.dir.y = r.ReadSingle();
			this.dir.z = r.ReadSingle();
			this.speed = r.ReadSingle();
			this.damage = r.ReadInt32();
			this.impact = r.ReadSingle();
			this.life = r.ReadInt32();
			this.lifemax = r.ReadInt32();
			this.highlightValue = r.ReadInt32();
			this.mask = (ETargetTypeMask)r.ReadInt32();
			this.target.type = (ETargetType)r.ReadByte();
			this.target.id = r.ReadInt32();
			this.caster.type = (ETargetType)r.ReadByte();
			this.caster.id = r.ReadInt32();
			this.targetCombatStatId = r.ReadInt32();
		}
	}

	// Gives back the damage this shot had reserved on its target's hp record.
	public void HandleRemoving(SkillSystem skillSystem)
	{
		// Resetting targetCombatStatId to 0 makes a second call do nothing, so Hit followed by
		// pool removal returns the damage only once.
		if (this.targetCombatStatId > 0)
		{
			ref CombatStat stat = ref skillSystem.combatStats.buffer[this.targetCombatStatId];
			// The slot may have been reused by another record, so the damage is returned only when
			// the ids still match.
			if (stat.id == this.targetCombatStatId)
			{
				stat.hpIncoming += this.damage;
			}
			this.targetCombatStatId = 0;
		}
	}

	public void TickSkillLogic(SkillSystem skillSystem, PlanetFactory[] factories)
	{
		// Life drops before anything else, so even a tick that ends early uses one unit of life.
		this.life--;
		PlanetFactory factory = factories[this.astroId];
		if (factory == null)
		{
			this.life = 0;
			return;
		}
		// A Player target is followed whatever its id; any other target needs a positive id.
		if (this.target.id > 0 || this.target.type == ETargetType.Player)
		{
			VectorLF3 targetPos;
			if (SkillSystem.GetObjectLPosition(factory, ref this.target, out targetPos))
			{
				Vector3 delta = (Vector3)targetPos - this.pos;
				float dist = delta.magnitude;
				// A hit happens once the target is within one tick's travel, so the shot never
				// passes it.
				if (dist <= this.speed)
				{
					this.Hit(skillSystem, factory, (Vector3)targetPos);
					return;
				}
				this.dir = delta / dist;
			}
			else
			{
				// With the target lost, the shot keeps flying straight along its last direction
				// until life or the ground ends it.
				this.target.id = 0;
			}
		}
		this.pos += this.dir * this.speed;
		// The ground test is a sphere of realRadius around the planet origin. The effect faces
		// back along the flight path.
		if (this.pos.sqrMagnitude < factory.planet.realRadius * factory.planet.realRadius)
		{
			skillSystem.AddLocalHitEffect(this.hitIndex, this.astroId, this.pos, -this.dir, Vector3.zero, 1f);
			this.life = 0;
		}
	}

	private void Hit(SkillSystem skillSystem, PlanetFactory factory, Vector3 hitPos)
	{
		this.HandleRemoving(skillSystem);
		Vector3 vel;
		skillSystem.GetObjectLVelocity(ref this.target, factory, out vel);
		skillSystem.AddLocalHitEffect(this.hitIndex, this.astroId, hitPos, -this.dir, vel, 1f);
		// Impact data is recorded only for non-player targets, and only when the shot carries
		// mass.
		if (this.target.type != ETargetType.Player && this.impact > 0f)
		{
			SkillTarget t;
			t.type = this.target.type;
			t.id = this.target.id;
			t.astroId = this.astroId;
			ref CombatStat stat = ref skillSystem.GetCombatStat(t);
			if (stat.id > 0)
			{
				stat.lastImpact.point = hitPos;
				// Speed is per tick and is scaled to per second, so a speed of 5 gives 300.
				stat.lastImpact.velocity = this.dir * this.speed * 60f;
				stat.lastImpact.mass = this.impact;
			}
		}
		skillSystem.DamageGroundObjectByLocalCaster(factory, this.damage, 1, ref this.target, ref this.caster);
		this.life = 0;
	}
}
