/*
 * Holds one ruin's model, lifetime and pose, with a versioned binary save format and a per-call
 * lifetime countdown.
 */
using System.IO;
using UnityEngine;

public struct RuinData
	{

		public int id;

		public short modelIndex;

		public int lifeTime;

		public Vector3 pos;

		public Quaternion rot;

		public int hashAddress;

		public int modelId;

		public int mmblockId;

		public int colliderId;

		public void SetEmpty()
		{
			this.id = 0;
			this.modelIndex = 0;
			this.lifeTime = 0;
			this.pos.x = 0f;
			this.pos.y = 0f;
			this.pos.z = 0f;
			this.rot.x = 0f;
			this.rot.y = 0f;
			this.rot.z = 0f;
			// w = 1 makes rot the identity rotation rather than an all-zero quaternion.
			this.rot.w = 1f;
			this.hashAddress = 0;
			this.modelId = 0;
			this.mmblockId = 0;
			this.colliderId = 0;
		}

		/// <summary>
		/// Writes version byte 1 and id; the other fields follow only for positive ids, and
		/// modelId, mmblockId and colliderId are never saved.
		/// </summary>
		public void Export(BinaryWriter w)
		{
			w.Write((byte)1);
			w.Write(this.id);
			bool flag = this.id <= 0;
			if (!flag)
			{
				w.Write(this.modelIndex);
				w.Write(this.lifeTime);
				w.Write(this.pos.x);
				w.Write(this.pos.y);
				w.Write(this.pos.z);
				w.Write(this.rot.x);
				w.Write(this.rot.y);
				w.Write(this.rot.z);
				w.Write(this.rot.w);
				w.Write(this.hashAddress);
			}
		}

		/// <summary>
		/// For id &lt;= 0 the other fields keep whatever they held before. hashAddress is read only
		/// from version 1 data and set to 0 for version 0.
		/// </summary>
		public void Import(BinaryReader r)
		{
			byte b = r.ReadByte();
			this.id = r.ReadInt32();
			bool flag = this.id <= 0;
			if (!flag)
			{
				this.modelIndex = r.ReadInt16();
				this.lifeTime = r.ReadInt32();
				this.pos.x = r.ReadSingle();
				this.pos.y = r.ReadSingle();
				this.pos.z = r.ReadSingle();
				this.rot.x = r.ReadSingle();
				this.rot.y = r.ReadSingle();
				this.rot.z = r.ReadSingle();
				this.rot.w = r.ReadSingle();
				bool flag2 = b >= 1;
				if (flag2)
				{
					this.hashAddress = r.ReadInt32();
				}
				else
				{
					this.hashAddress = 0;
				}
			}
		}

		/// <summary>
		/// Returns false only at lifeTime 0. Positive values count down by one per call, so 1
		/// returns true and the next call false; negative values never change and always return
		/// true.
		/// </summary>
		public bool UpdateLifeTime()
		{
			bool flag = this.lifeTime == 0;
			bool result;
			if (flag)
			{
				result = false;
			}
			else
			{
				bool flag2 = this.lifeTime > 0;
				if (flag2)
				{
					this.lifeTime--;
				}
				result = true;
			}
			return result;
		}
	}
