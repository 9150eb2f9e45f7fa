using System.IO;
using UnityEngine;

// A guided missile in sector space: it speeds up by moveAcc, turns toward its target by turnAcc and
// hits when it reaches it. life counts the ticks it has flown; 0 means it is done.
public struct GeneralMissile : IPoolElement
{
	public int id;

	public int nearAstroId;

	public int modelIndex;

	public VectorLF3 uPos;

	public Quaternion uRot;

	public Vector3 uVel;

	public Vector3 casterVel;

	public float moveAcc;

	public float turnAcc;

	public int damage;

	public int life;

	public ETargetTypeMask mask;

	public SkillTarget target;

	public SkillTarget caster;

	public int targetCombatStatId;

	// Ticks a missile flies before it burns out.
	private const int kMaxLife = 1200;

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
		this = default(GeneralMissile);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		if (this.id > 0)
		{
			w.Write(this.nearAstroId);
			w.Write(this.modelIndex);
			w.Write(this.uPos.x);
			w.Write(this.uPos.y);
			w.Write(this.uPos.z);
			w.Write(this.uRot.x);
			w.Write(this.uRot.y);
			w.Write(this.uRot.z);
			w.Write(this.uRot.w);
			w.Write(this.uVel.x);
			w.Write(this.uVel.y);
			w.Write(this.uVel.z);
			w.Write(this.casterVel.x);
			w.Write(this.casterVel.y);
			w.Write(this.casterVel.z);
			w.Write(this.moveAcc);
			w.Write(this.turnAcc);
			w.Write(this.damage);
			w.Write(this.life);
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
			this.nearAstroId = r.ReadInt32();
			this.modelIndex = r.ReadInt32();
			this.uPos.x = r.ReadDouble();
			this.uPos.y = r.ReadDouble();
			this.uPos.z = r.ReadDouble();
			this.uRot.x = r.ReadSingle();
			this.uRot.y = r.ReadSingle();
			this.uRot.z = r.ReadSingle();
			this.uRot.w = r.ReadSingle();
			this.uVel.x = r.ReadSingle();
			this.uVel.y = r.ReadSingle();
			this.uVel.z = r.ReadSingle();
			this.casterVel.x = r.ReadSingle();
			this.casterVel.y = r.ReadSingle();
			this.casterVel.z = r.ReadSingle();
			this.moveAcc = r.ReadSingle();
			this.turnAcc = r.ReadSingle();
			this.damage = r.ReadInt32();
			this.life = r.ReadInt32();
			this.mask = (ETargetTypeMask)r.ReadInt32();
			SkillSystem.ReadTarget(r, ref this.target);
			SkillSystem.ReadTarget(r, ref this.caster);
			this.targetCombatStatId = r.ReadInt32();
		}
	}

	public void HandleRemoving(SkillSystem skillSystem)
	{
		// This adds the damage back to the target's hpIncoming and clears the link, so a second
		// call does nothing.
		if (this.targetCombatStatId > 0)
		{
			ref CombatStat stat = ref skillSystem.combatStats.buffer[this.targetCombatStatId];
			// The slot may have been reused by another stat, so it is changed only if it still
			// holds the same id.
			if (stat.id == this.targetCombatStatId)
			{
				stat.hpIncoming += this.damage;
			}
			this.targetCombatStatId = 0;
		}
	}

	public void TickSkillLogic(SkillSystem skillSystem)
	{
		// life counts up. Past kMaxLife (1200 ticks, 20 s at 60 ticks) it is set to 0, which means
		// done.
		this.life++;
		if (this.life > GeneralMissile.kMaxLife)
		{
			this.life = 0;
			return;
		}
		// Speed and heading are taken relative to the caster, so the missile keeps the caster's
		// motion on top.
		Vector3 relVel = this.uVel - this.casterVel;
		float speed = relVel.magnitude + this.moveAcc;
		// Near zero speed the direction of relVel is unusable, so the current facing is used.
		Vector3 forward = (speed > 0.001f) ? relVel.normalized : (this.uRot * Vector3.forward);
		VectorLF3 targetPos;
		if ((this.target.id > 0 || this.target.type == ETargetType.Player) && skillSystem.GetObjectUPosition(ref this.target, out targetPos))
		{
			Vector3 toTarget = (Vector3)(targetPos - this.uPos);
			float dist = toTarget.magnitude;
			// A hit is one tick of travel plus 2 units.
			if (dist <= speed / 60f + 2f)
			{
				// The combat stat is released before damage is dealt, so the link never outlives
				// the missile.
				this.HandleRemoving(skillSystem);
				skillSystem.DamageObject(this.damage, 1, ref this.target, ref this.caster);
				this.life = 0;
				return;
			}
			// Each tick adds turnAcc*0.05 of the unit vector toward the target. For example,
			// turnAcc 2 blends in 0.1.
			forward = (forward + toTarget / dist * (this.turnAcc * 0.05f)).normalized;
		}
		else
		{
			// Without a target the missile flies straight and keeps accelerating until kMaxLife.
			this.target.id = 0;
		}
		this.uRot = Quaternion.LookRotation(forward);
		this.uVel = this.casterVel + forward * speed;
		this.uPos += (VectorLF3)(this.uVel * (1f / 60f));
	}
}
