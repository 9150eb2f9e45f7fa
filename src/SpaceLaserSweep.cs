using System.IO;
using UnityEngine;

// A beam from space onto a planet (astroId) that sweeps its end from sweepFrom to sweepTo over its
// life, hurting what is under the end every damageInterval ticks. Positions are planet-local.
public struct SpaceLaserSweep : IPoolElement
{
	public int id;

	public int astroId;

	public int hitIndex;

	public Vector3 beginPos;

	public Vector3 endPos;

	public Vector3 sweepFrom;

	public Vector3 sweepTo;

	public Vector3 muzzleOffset;

	public int damage;

	public int damageInterval;

	public int life;

	public int lifemax;

	public ETargetTypeMask mask;

	public SkillTarget caster;

	// Reach of the beam's end on the ground.
	private const float kHitRadius = 4f;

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
		this = default(SpaceLaserSweep);
	}

	public void Export(BinaryWriter w)
	{
		// The leading byte is always 0, and Import reads past it. An id of 0 or less writes
		// nothing more. Import reads the same fields in the same order.
		w.Write((byte)0);
		w.Write(this.id);
		if (this.id > 0)
		{
			w.Write(this.astroId);
			w.Write(this.hitIndex);
			w.Write(this.beginPos.x);
			w.Write(this.beginPos.y);
			w.Write(this.beginPos.z);
			w.Write(this.endPos.x);
			w.Write(this.endPos.y);
			w.Write(this.endPos.z);
			w.Write(this.sweepFrom.x);
			w.Write(this.sweepFrom.y);
			w.Write(this.sweepFrom.z);
			w.Write(this.sweepTo.x);
			w.Write(this.sweepTo.y);
			w.Write(this.sweepTo.z);
			w.Write(this.muzzleOffset.x);
			w.Write(this.muzzleOffset.y);
			w.Write(this.muzzleOffset.z);
			w.Write(this.damage);
			w.Write(this.damageInterval);
			w.Write(this.life);
			w.Write(this.lifemax);
			w.Write((int)this.mask);
			SkillSystem.WriteTarget(w, ref this.caster);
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
			this.beginPos.x = r.ReadSingle();
			this.beginPos.y = r.ReadSingle();
			this.beginPos.z = r.ReadSingle();
			this.endPos.x = r.ReadSingle();
			this.endPos.y = r.ReadSingle();
			this.endPos.z = r.ReadSingle();
			this.sweepFrom.x = r.ReadSingle();
			this.sweepFrom.y = r.ReadSingle();
			this.sweepFrom.z = r.ReadSingle();
			this.sweepTo.x = r.ReadSingle();
			this.sweepTo.y = r.ReadSingle();
			this.sweepTo.z = r.ReadSingle();
			this.muzzleOffset.x = r.ReadSingle();
			this.muzzleOffset.y = r.ReadSingle();
			this.muzzleOffset.z = r.ReadSingle();
			this.damage = r.ReadInt32();
			this.damageInterval = r.ReadInt32();
			this.life = r.ReadInt32();
			this.lifemax = r.ReadInt32();
			this.mask = (ETargetTypeMask)r.ReadInt32();
			SkillSystem.ReadTarget(r, ref this.caster);
		}
	}

	/// <summary>
	/// Life is decremented before anything else, so the last tick runs with life 0 and t 1, putting
	/// the end on sweepTo.
	/// </summary>
	public void TickSkillLogic(SkillSystem skillSystem)
	{
		this.life--;
		// A lifemax of 0 or less would divide by zero below; such a sweep neither moves nor hurts.
		if (this.lifemax <= 0)
		{
			return;
		}
		// t rises from 0 to 1 as life falls; with lifemax 60 and life 45, t is 0.25.
		float t = 1f - (float)this.life / (float)this.lifemax;
		// Slerp turns the direction by angle and blends the length, so the end moves in an arc
		// around the planet centre.
		this.endPos = Vector3.Slerp(this.sweepFrom, this.sweepTo, t);
		// An interval of 0 or less means no hits. Otherwise a hit lands when life is a multiple of
		// the interval; an interval of 10 hits at life 50, 40, …, 0.
		if (this.damageInterval <= 0 || this.life % this.damageInterval != 0)
		{
			return;
		}
		PlanetFactory[] factories = skillSystem.astroFactories;
		// An astroId of 0 or one past the array gives no factory, so no effect and no damage.
		PlanetFactory factory = (factories != null && this.astroId > 0 && this.astroId < factories.Length) ? factories[this.astroId] : null;
		if (factory == null)
		{
			return;
		}
		// endPos is planet-local, so its normalized value is the outward direction from the planet
		// centre.
		skillSystem.AddLocalHitEffect(this.hitIndex, this.astroId, this.endPos, this.endPos.normalized, Vector3.zero, 1f);
		// The player counts as hit when it is within the beam's reach plus its energy shield
		// radius.
		if ((this.mask & ETargetTypeMask.Player) != ETargetTypeMask.None && skillSystem.playerAstroId == this.astroId && (skillSystem.playerSkillTargetL - this.endPos).magnitude < SpaceLaserSweep.kHitRadius + skillSystem.playerEnergyShieldRadius)
		{
			SkillTarget player;
			player.type = ETargetType.Player;
			player.id = 1;
			player.astroId = this.astroId;
			skillSystem.DamageObject(this.damage, 1, ref player, ref this.caster);
		}
		// Ground targets need the loaded planet's physics; the player check above runs without it.
		if (!factory.planet.factoryLoaded || factory.planet.physics == null)
		{
			return;
		}
		NearColliderLogic nearColliderLogic = factory.planet.physics.nearColliderLogic;
		// The player bit is dropped because the player was handled above.
		nearColliderLogic.GetSkillTargetsInArea(ref this.endPos, SpaceLaserSweep.kHitRadius, (int)(this.mask & ~ETargetTypeMask.Player));
		SkillTargetLocal[] targets = nearColliderLogic.skillTargetsInArea;
		int count = nearColliderLogic.skillTargetsInAreaCount;
		SkillTargetLocal caster;
		caster.type = this.caster.type;
		caster.id = this.caster.id;
		for (int i = 0; i < count; i++)
		{
			SkillTargetLocal target = targets[i];
			skillSystem.DamageGroundObjectByLocalCaster(factory, this.damage, 1, ref target, ref caster);
		}
		// The results sit in nearColliderLogic's shared buffer and are cleared once used.
		nearColliderLogic.ClearSkillTargetsInArea();
	}
}
