using System.IO;
using UnityEngine;

// A Dark Fog shot in sector space that starts off sideways along initialDir and bends toward its
// target, hitting when it reaches it.
public struct GeneralExpImpProjectile : IPoolElement
{
	public int id;

	public int astroId;

	public int hitIndex;

	public VectorLF3 uPos;

	public Vector3 uVel;

	public Vector3 uVelObj;

	public Vector3 initialDir;

	public int damage;

	public int life;

	public int lifemax;

	public ETargetTypeMask mask;

	public SkillTarget target;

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
		this = default(GeneralExpImpProjectile);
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
			w.Write(this.initialDir.x);
			w.Write(this.initialDir.y);
			w.Write(this.initialDir.z);
			w.Write(this.damage);
			w.Write(this.life);
			w.Write(this.lifemax);
			w.Write((int)this.mask);
			SkillSystem.WriteTarget(w, ref this.target);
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
			this.uPos.x = r.ReadDouble();
			this.uPos.y = r.ReadDouble();
			this.uPos.z = r.ReadDouble();
			this.uVel.x = r.ReadSingle();
			this.uVel.y = r.ReadSingle();
			this.uVel.z = r.ReadSingle();
			this.uVelObj.x = r.ReadSingle();
			this.uVelObj.y = r.ReadSingle();
			this.uVelObj.z = r.ReadSingle();
			this.initialDir.x = r.ReadSingle();
			this.initialDir.y = r.ReadSingle();
			this.initialDir.z = r.ReadSingle();
			this.damage = r.ReadInt32();
			this.life = r.ReadInt32();
			this.lifemax = r.ReadInt32();
			this.mask = (ETargetTypeMask)r.ReadInt32();
			SkillSystem.ReadTarget(r, ref this.target);
			SkillSystem.ReadTarget(r, ref this.caster);
		}
	}

	public void TickSkillLogic(SkillSystem skillSystem)
	{
		this.life--;
		// The sideways push fades out over the shot's life.
		float side = (this.lifemax > 0) ? ((float)this.life / (float)this.lifemax) : 0f;
		// For example, at life 30 of lifemax 60, half of initialDir is added. A lifemax of 0 gives
		// no push.
		Vector3 vel = this.uVel + this.initialDir * side;
		VectorLF3 targetPos;
		// A player target is looked up even when its id is 0.
		if ((this.target.id > 0 || this.target.type == ETargetType.Player) && skillSystem.GetObjectUPosition(ref this.target, out targetPos))
		{
			Vector3 toTarget = (Vector3)(targetPos - this.uPos);
			float dist = toTarget.magnitude;
			// A hit is one tick of travel plus 2 units.
			if (dist <= vel.magnitude / 60f + 2f)
			{
				skillSystem.AddSpaceHitEffect(this.hitIndex, this.astroId, targetPos, -vel.normalized, 1f);
				skillSystem.DamageObject(this.damage, 1, ref this.target, ref this.caster);
				this.life = 0;
				return;
			}
			// uVel is turned 5% toward a vector of its own length that points at the target.
			this.uVel = Vector3.Lerp(this.uVel, toTarget / dist * this.uVel.magnitude, 0.05f);
		}
		else
		{
			// Once the target is lost, the shot flies on without steering.
			this.target.id = 0;
		}
		// The position moves by vel, which includes the sideways push, not by uVel alone.
		this.uPos += (VectorLF3)(vel * (1f / 60f));
	}
}
