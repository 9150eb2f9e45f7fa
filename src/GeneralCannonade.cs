using System.IO;
using UnityEngine;

// A shell fired in sector space: it covers distance at speed per tick while its aim point follows
// the target's velocity, then blasts the enemies around it. life counts the ticks left after the
// blast.
public struct GeneralCannonade : IPoolElement
{
	public int id;

	public int astroId;

	public int hitIndex;

	public VectorLF3 targetUPos;

	public Vector3 targetVel;

	public float distance;

	public float speed;

	public int damage;

	public float blastRadius0;

	public float blastRadius1;

	public float blastFalloff;

	public ETargetTypeMask mask;

	public int life;

	public SkillTarget caster;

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
		this = default(GeneralCannonade);
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.id);
		// An id of 0 marks a free slot, and only the id is written for it.
		if (this.id > 0)
		{
			w.Write(this.astroId);
			w.Write(this.hitIndex);
			w.Write(this.targetUPos.x);
			w.Write(this.targetUPos.y);
			w.Write(this.targetUPos.z);
			w.Write(this.targetVel.x);
			w.Write(this.targetVel.y);
			w.Write(this.targetVel.z);
			w.Write(this.distance);
			w.Write(this.speed);
			w.Write(this.damage);
			w.Write(this.blastRadius0);
			w.Write(this.blastRadius1);
			w.Write(this.blastFalloff);
			w.Write((int)this.mask);
			w.Write(this.life);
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
			this.targetUPos.x = r.ReadDouble();
			this.targetUPos.y = r.ReadDouble();
			this.targetUPos.z = r.ReadDouble();
			this.targetVel.x = r.ReadSingle();
			this.targetVel.y = r.ReadSingle();
			this.targetVel.z = r.ReadSingle();
			this.distance = r.ReadSingle();
			this.speed = r.ReadSingle();
			this.damage = r.ReadInt32();
			this.blastRadius0 = r.ReadSingle();
			this.blastRadius1 = r.ReadSingle();
			this.blastFalloff = r.ReadSingle();
			this.mask = (ETargetTypeMask)r.ReadInt32();
			this.life = r.ReadInt32();
			SkillSystem.ReadTarget(r, ref this.caster);
		}
	}

	public void TickSkillLogic(SkillSystem skillSystem)
	{
		if (this.distance > 0f)
		{
			// The aim point moves with the target, at 1/60 of its velocity per tick.
			this.targetUPos += (VectorLF3)(this.targetVel * (1f / 60f));
			// The blast fires on the tick distance reaches 0 or below. After that this branch is
			// skipped and only life counts down.
			this.distance -= this.speed;
			if (this.distance > 0f)
			{
				return;
			}
			skillSystem.AddSpaceHitEffect(this.hitIndex, this.astroId, this.targetUPos, Vector3.up, this.blastRadius1 / 8f);
			// The falloff is scaled by the inner-to-outer ratio. For example, radii 4 and 8 with
			// blastFalloff 1 give 0.5. An outer radius of 0 gives no falloff instead of dividing
			// by zero.
			float falloff = (this.blastRadius1 > 0f) ? (this.blastFalloff * (1f - this.blastRadius0 / this.blastRadius1)) : 0f;
			skillSystem.SplashSpace(ref this.targetUPos, this.damage, this.blastRadius1, falloff, 0, ref this.caster);
		}
		this.life--;
	}
}
