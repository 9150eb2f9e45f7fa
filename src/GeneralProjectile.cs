using System.IO;
using UnityEngine;

// A shot that flies in sector space (plasma of the mecha, turrets, lancers and warships); it keeps
// its velocity, hits when it reaches its target and may splash nearby enemies.
public struct GeneralProjectile : IPoolElement
{
	public int id;

	public int astroId;

	public int hitIndex;

	public VectorLF3 uPos;

	public Vector3 uVel;

	public Vector3 uVelObj;

	public int damage;

	public float damageRange;

	public float damageFalloff;

	public int life;

	public int lifemax;

	public ETargetTypeMask mask;

	public SkillTarget target;

	public SkillTarget caster;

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
		this = default(GeneralProjectile);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		if (this.id > 0)
		{
			w.Write(this.astroId);
			w.Write(this.hitIndex);
			w.Write(this.uPos.x);
			w.Write(this.uPos.y);
			w.Write(this.uPos.z);
			w.Write(this.uVel.x);
			w.Write(this.uVel.y);
			w.Write(this.uVel.z);
			w.Write(this.uVelObj.x);
			w.Write(this.uVelObj.y);
			w.Write(this.uVelObj.z);
			w.Write(this.damage);
			w.Write(this.damageRange);
			w.Write(this.damageFalloff);
			w.Write(this.life);
			w.Write(this.lifemax);
			w.Write((int)this.mask);
			SkillSystem.WriteTarget(w, ref this.target);
			SkillSystem.WriteTarget(w, ref this.caster);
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
			this.uPos.x = r.ReadDouble();
			this.uPos.y = r.ReadDouble();
			this.uPos.z = r.ReadDouble();
			this.uVel.x = r.ReadSingle();
			this.uVel.y = r.ReadSingle();
			this.uVel.z = r.ReadSingle();
			this.uVelObj.x = r.ReadSingle();
			this.uVelObj.y = r.ReadSingle();
			this.uVelObj.z = r.ReadSingle();
			this.damage = r.ReadInt32();
			this.damageRange = r.ReadSingle();
			this.damageFalloff = r.ReadSingle();
			this.life = r.ReadInt32();
			this.lifemax = r.ReadInt32();
			this.mask = (ETargetTypeMask)r.ReadInt32();
			SkillSystem.ReadTarget(r, ref this.target);
			SkillSystem.ReadTarget(r, ref this.caster);
			this.targetCombatStatId = r.ReadInt32();
		}
	}

	public void HandleRemoving(SkillSystem skillSystem)
	{
		if (this.targetCombatStatId > 0)
		{
			ref CombatStat stat = ref skillSystem.combatStats.buffer[this.targetCombatStatId];
			if (stat.id == this.targetCombatStatId)
			{
				stat.hpIncoming += this.damage;
			}
			this.targetCombatStatId = 0;
		}
	}

	public void TickSkillLogic(SkillSystem skillSystem)
	{
		this.life--;
		VectorLF3 step = (VectorLF3)(this.uVel * (1f / 60f));
		// A player target is looked up even when its id is 0.
		if (this.target.id > 0 || this.target.type == ETargetType.Player)
		{
			VectorLF3 targetPos;
			if (skillSystem.GetObjectUPosition(ref this.target, out targetPos))
			{
				// The reach is one tick of travel plus 2. For example, a speed of 600 gives 10 + 2
				// = 12.
				double reach = step.magnitude + 2.0;
				if ((targetPos - this.uPos).magnitude <= reach)
				{
					// The combat stat is released first, so the link is cleared before the shot
					// ends.
					this.HandleRemoving(skillSystem);
					skillSystem.AddSpaceHitEffect(this.hitIndex, this.astroId, targetPos, -this.uVel.normalized, 1f);
					skillSystem.DamageObject(this.damage, 1, ref this.target, ref this.caster);
					skillSystem.SplashSpace(ref targetPos, this.damage, this.damageRange, this.damageFalloff, this.target.id, ref this.caster);
					this.life = 0;
					return;
				}
			}
			else
			{
				// Once the target is lost, the shot keeps its velocity until life runs out.
				this.target.id = 0;
			}
		}
		// The shot moves only on ticks without a hit.
		this.uPos += step;
	}
}
