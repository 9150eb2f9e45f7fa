/*
 * Simulates a launch silo that loads, fires and cools down rockets, holding its ammo count and the
 * proliferation points spread across that ammo. InternalUpdate runs each tick. It requests ammo
 * through needs, moves time toward chargeSpend (direction 1) or down from coldSpend (direction
 * -1), fires a rocket at a Dyson node, and returns a status code. SetPCState sizes the power
 * demand from the same incLevel that scales charge speed. Export writes version 2, and Import
 * accepts older layouts.
 */
using System.IO;
using UnityEngine;

[global::System.Serializable]
public struct SiloComponent
{
	/// <summary>
	/// The average proliferation points per stored bullet, rounded down and capped at 10. For
	/// example, 25 points over 10 bullets gives 2.
	/// </summary>
	public int incLevel // 获取增益效果
	{
		get
		{
			if (this.bulletCount <= 0 || this.bulletInc <= 0) // 如果储存的子弹不存在 或 增益数量不大于0
			{
				return 0;
			}
			int num = this.bulletInc / this.bulletCount; // 获取增益点数量
			if (num >= 10)
			{
				return 10; // 超过10点返回最大值
			}
			return num; // 返回增益点数量
		}
	}

	public void Export(BinaryWriter w) // 导出
	{
		w.Write(2);
		w.Write(this.id);
		w.Write(this.entityId);
		w.Write(this.planetId);
		w.Write(this.pcId);
		w.Write(this.direction);
		w.Write(this.time);
		w.Write(this.fired);
		w.Write(this.chargeSpend);
		w.Write(this.coldSpend);
		w.Write(this.bulletId);
		w.Write(this.bulletCount);
		w.Write(this.bulletInc);
		w.Write(this.autoIndex);
		w.Write(this.hasNode);
		w.Write(this.boost);
		w.Write(this.localPos.x);
		w.Write(this.localPos.y);
		w.Write(this.localPos.z);
		w.Write(this.localRot.x);
		w.Write(this.localRot.y);
		w.Write(this.localRot.z);
		w.Write(this.localRot.w);
	}

	public void Import(BinaryReader r) // 导入
	{
		int num = r.ReadInt32();
		this.id = r.ReadInt32();
		this.entityId = r.ReadInt32();
		this.planetId = r.ReadInt32();
		this.pcId = r.ReadInt32();
		this.direction = r.ReadInt32();
		this.time = r.ReadInt32();
		this.fired = r.ReadBoolean();
		this.chargeSpend = r.ReadInt32();
		this.coldSpend = r.ReadInt32();
		this.bulletId = r.ReadInt32();
		this.bulletCount = r.ReadInt32();
		// Version 0 data has no bulletInc field and version 1 data has no boost field, so both
		// take defaults.
		if (num >= 1)
		{
			this.bulletInc = r.ReadInt32();
		}
		else
		{
			this.bulletInc = 0;
		}
		this.autoIndex = r.ReadInt32();
		this.hasNode = r.ReadBoolean();
		if (num >= 2)
		{
			this.boost = r.ReadBoolean();
		}
		else
		{
			this.boost = false;
		}
		this.localPos.x = r.ReadSingle();
		this.localPos.y = r.ReadSingle();
		this.localPos.z = r.ReadSingle();
		this.localRot.x = r.ReadSingle();
		this.localRot.y = r.ReadSingle();
		this.localRot.z = r.ReadSingle();
		this.localRot.w = r.ReadSingle();
	}

	public void SetEmpty() // 空信息
	{
		this.id = 0;
		this.entityId = 0;
		this.planetId = 0;
		this.pcId = 0;
		this.direction = 0;
		this.time = 0;
		this.fired = false;
		this.chargeSpend = 0;
		this.coldSpend = 0;
		this.bulletId = 0;
		this.bulletCount = 0;
		this.bulletInc = 0;
		this.autoIndex = 0;
		this.hasNode = false;
		this.boost = false;
		this.localPos.x = 0f;
		this.localPos.y = 0f;
		this.localPos.z = 0f;
		this.localRot.x = 0f;
		this.localRot.y = 0f;
		this.localRot.z = 0f;
		this.localRot.w = 0f;
		this.needs = null;
	}

	public void SetPCState(PowerConsumerComponent[] pcPool) // 设置储能状态
	{
		// Power is drawn only while charging or cooling. The demand is a base of 1000 plus a table
		// entry for the proliferation level.
		pcPool[this.pcId].SetRequiredEnergy(this.direction != 0, 1000 + Cargo.powerTable[this.incLevel]);
	}

	public void SetBoost(bool _boost) // 加速开
	{
		this.boost = _boost;
	}

	public uint InternalUpdate(float power, DysonSphere sphere, AnimData[] animPool, int[] consumeRegister)
	{
		if (this.needs == null)
		{
			this.needs = new int[6];
		}
		// Asks for more ammo only while fewer than 20 bullets are stored.
		this.needs[0] = ((this.bulletCount >= 20) ? 0 : this.bulletId);
		// The fired flag survives through cooling and clears on the first tick that is not
		// cooling.
		if (this.fired && this.direction != -1)
		{
			this.fired = false;
		}
		if (this.direction == 1)
		{
			// The animation time is a positive charge fraction while charging and a negative
			// cooldown fraction while cooling.
			animPool[this.entityId].time = (float)this.time / (float)this.chargeSpend;
		}
		else if (this.direction == -1)
		{
			animPool[this.entityId].time = -(float)this.time / (float)this.coldSpend;
		}
		animPool[this.entityId].power = power;
		float num = (float)Cargo.accTableMilli[this.incLevel];
		// Progress per tick is power × 10000 × (1 + acceleration), rounded down after adding 0.1.
		// Full power with no acceleration gives 10000, and boost multiplies it by 10.
		int num2 = (int)(power * 10000f * (1f + num) + 0.1f);
		if (this.boost)
		{
			num2 *= 10;
		}
		// The sphere is shared between silos, so the node count check and the rocket insertion
		// happen under its lock.
		lock (sphere.dysonSphere_mx)
		{
			this.hasNode = (sphere.GetAutoNodeCount() > 0);
			if (!this.hasNode)
			{
				this.autoIndex = 0;
				if (this.direction == 1)
				{
					// Switching from charging to cooling keeps the same fraction of the bar. For
					// example, time 300 with charge 600 and cold 400 becomes 200. The product uses
					// long so it cannot overflow int.
					this.time = (int)((long)this.time * (long)this.coldSpend / (long)this.chargeSpend);
					this.direction = -1;
				}
				if (this.direction == -1)
				{
					this.time -= num2;
					if (this.time <= 0)
					{
						this.time = 0;
						this.direction = 0;
					}
				}
				if (power >= 0.1f)
				{
					// Return codes: 0 for insufficient power, 1 for no node with enough power, 2
					// when empty, and 3 when loaded.
					return 1U;
				}
				return 0U;
			}
			if (power < 0.1f)
			{
				if (this.direction == 1)
				{
					this.time = (int)((long)this.time * (long)this.coldSpend / (long)this.chargeSpend);
					this.direction = -1;
				}
				return 0U;
			}
			uint result = 0U;
			bool flag;
			if (flag = (this.bulletCount > 0))
			{
				result = 3U;
			}
			else
			{
				result = 2U;
			}
			if (this.direction == 1)
			{
				if (!flag)
				{
					this.time = (int)((long)this.time * (long)this.coldSpend / (long)this.chargeSpend);
					this.direction = -1;
				}
			}
			else if (this.direction == 0 && flag)
			{
				this.direction = 1;
			}
			if (this.direction == 1) // 四种情况中的上弹状态
			{
				this.time += num2; // 上弹进度叠加
				if (this.time >= this.chargeSpend) // 上弹完成
				{
					AstroData[] astroData = sphere.starData.galaxy.astrosData; // 获取星球数据
					this.fired = true;
					// Adding id to autoIndex makes different silos start at different node
					// offsets.
					DysonNode autoDysonNode = sphere.GetAutoDysonNode(this.autoIndex + this.id);
					DysonRocket dysonRocket = default(DysonRocket);
					dysonRocket.planetId = this.planetId;
					// The rocket spawns 6.1 units out from the silo along its local up direction,
					// converted to universe coordinates with the planet's position and rotation.
					dysonRocket.uPos = astroData[this.planetId].uPos + Maths.QRotateLF(astroData[this.planetId].uRot, (VectorLF3)(this.localPos + this.localPos.normalized * 6.1f)); // 获取射弹世界坐标
					dysonRocket.uRot = (Quaternion)astroData[this.planetId].uRot * this.localRot * Quaternion.Euler(-90f, 0f, 0f); // 获取射弹世界旋转
					dysonRocket.uVel = dysonRocket.uRot * Vector3.forward; // 获取射弹朝向向量
					dysonRocket.uSpeed = 0f; // 获取射弹速度
					dysonRocket.launch = this.localPos.normalized;
					sphere.AddDysonRocket(dysonRocket, autoDysonNode); // 发射
					this.autoIndex++;
					// Removes the average share of proliferation points. For example, 25 points
					// over 10 bullets loses 2, leaving 23 over 9.
					this.bulletInc -= this.bulletInc / this.bulletCount; // 扣除增益点数
					this.bulletCount--; // 扣除子弹
					if (this.bulletCount == 0)
					{
						this.bulletInc = 0; // 子弹量为0时，子弹增益为0
					}
					lock (consumeRegister)
					{
						consumeRegister[this.bulletId]++; // 扣除终端物品
					}
					this.time = this.coldSpend; // 下弹时间=进度条
					this.direction = -1; // 切换为下弹状态
					sphere.gameData.spaceSector.AddHivePlanetHatred(sphere.starData.index, this.planetId, 1); // 获取星系敌意
				}
			}
			else if (this.direction == -1) // 下弹状态
			{
				this.time -= num2; // 叠加下弹状态
				if (this.time <= 0) // 下弹完成
				{
					this.time = 0;
					int num3 = flag ? 1 : 0;
					// Once cooling ends, the silo recharges at once if ammo remains, or goes idle.
					this.direction = num3; // 切换状态
				}
			}
			else
			{
				this.time = 0;
			}
			return result;
		}
	}

	public int TakeOneBulletUnsafe(out byte inc) // 提取一发子弹
	{
		// The caller must ensure bulletCount is positive, because the share is divided by it. The
		// result is the integer average of points per bullet.
		inc = (byte)((this.bulletInc >= 0) ? (this.bulletInc / this.bulletCount) : 0);
		this.bulletCount--;
		this.bulletInc -= (int)inc;
		return this.bulletId;
	}

	public int id;

	public int entityId;

	public int planetId;

	public int pcId;

	public int direction;

	public int time;

	public bool fired;

	public int chargeSpend;

	public int coldSpend;

	public int bulletId;

	public int bulletCount;

	public int bulletInc;

	public int autoIndex;

	public bool hasNode;

	public bool boost;

	public const int BOOST_SCALE = 10;

	public Vector3 localPos;

	public Quaternion localRot;

	public int[] needs;
}
