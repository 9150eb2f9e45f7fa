/*
 * Holds one smoke puff's type, creation time, astro id, position and velocity, saved in a
 * versioned binary format.
 */
using System.IO;
using UnityEngine;

public struct SmokeData
	{

                public uint type;

		public uint createTime;

		public int astroId;

		public Vector3 pos;

        public Vector3 vel;

        /// <summary>
        /// Version byte 0, then type and createTime; the rest is written only when createTime is
        /// nonzero.
        /// </summary>
        public void Export(BinaryWriter w)
		{
			w.Write((byte)0);
			w.Write(this.type);
			w.Write(this.createTime);
			bool flag = this.createTime > 0U;
			if (flag)
			{
				w.Write(this.astroId);
				w.Write(this.pos.x);
				w.Write(this.pos.y);
				w.Write(this.pos.z);
				w.Write(this.vel.x);
				w.Write(this.vel.y);
				w.Write(this.vel.z);
			}
		}

		/// <summary>
		/// Mirrors Export; with createTime 0 the other fields are not read and keep their prior
		/// values.
		/// </summary>
		public void Import(BinaryReader r)
		{
			r.ReadByte();
			this.type = r.ReadUInt32();
			this.createTime = r.ReadUInt32();
			bool flag = this.createTime > 0U;
			if (flag)
			{
				this.astroId = r.ReadInt32();
				this.pos.x = r.ReadSingle();
				this.pos.y = r.ReadSingle();
				this.pos.z = r.ReadSingle();
				this.vel.x = r.ReadSingle();
				this.vel.y = r.ReadSingle();
				this.vel.z = r.ReadSingle();
			}
		}

		public void Reset()
		{
			this = default(SmokeData);
		}
	}
