/*
 * Holds a ruin's creation time, velocity and sixteen collision vectors in named fields, with
 * index-based access and a fixed binary layout. GetCollisionInfo and SetCollisionInfo map indices
 * 0 to 15 onto collisionInfo0 to collisionInfo15, so callers can loop over them. Export and Import
 * write and read every field in the same order, and Reset zeroes them all.
 */
using System.IO;
using UnityEngine;

public struct SpaceRuinRenderingData
	{

                public uint createTime;

                public Vector3 vel;

                /// <summary>
                /// Being fields and not an array, the sixteen vectors are copied along with the
                /// struct, with no shared heap reference between copies.
                /// </summary>
                public Vector3 collisionInfo0;

                public Vector3 collisionInfo1;

                public Vector3 collisionInfo2;

                public Vector3 collisionInfo3;

                public Vector3 collisionInfo4;

                public Vector3 collisionInfo5;

                public Vector3 collisionInfo6;

                public Vector3 collisionInfo7;

                public Vector3 collisionInfo8;

                public Vector3 collisionInfo9;

                public Vector3 collisionInfo10;

                public Vector3 collisionInfo11;

                public Vector3 collisionInfo12;

                public Vector3 collisionInfo13;

                public Vector3 collisionInfo14;

                public Vector3 collisionInfo15;

                public void CalculateCollisionInfos(WreckageFragment[] wfs, SpaceSector sector, int astroId, ref VectorLF3 pos, ref Quaternion rot, ref Vector3 vel)
		{
		}

		/// <summary>
		/// Indices outside 0 to 15 return Vector3.zero without throwing, so an out-of-range read
		/// looks the same as a stored zero vector.
		/// </summary>
		public Vector3 GetCollisionInfo(int index)
		{
			switch (index)
			{
			case 0:
				return this.collisionInfo0;
			case 1:
				return this.collisionInfo1;
			case 2:
				return this.collisionInfo2;
			case 3:
				return this.collisionInfo3;
			case 4:
				return this.collisionInfo4;
			case 5:
				return this.collisionInfo5;
			case 6:
				return this.collisionInfo6;
			case 7:
				return this.collisionInfo7;
			case 8:
				return this.collisionInfo8;
			case 9:
				return this.collisionInfo9;
			case 10:
				return this.collisionInfo10;
			case 11:
				return this.collisionInfo11;
			case 12:
				return this.collisionInfo12;
			case 13:
				return this.collisionInfo13;
			case 14:
				return this.collisionInfo14;
			case 15:
				return this.collisionInfo15;
			default:
				return Vector3.zero;
			}
		}

		/// <summary>
		/// Indices outside 0 to 15 are ignored: nothing is stored and no exception is raised. As a
		/// struct method it changes the instance it is called on, so it must be called on the
		/// stored element, such as an array slot or a ref, for the change to persist.
		/// </summary>
		public void SetCollisionInfo(int index, Vector3 info)
		{
			switch (index)
			{
			case 0:
				this.collisionInfo0 = info;
				break;
			case 1:
				this.collisionInfo1 = info;
				break;
			case 2:
				this.collisionInfo2 = info;
				break;
			case 3:
				this.collisionInfo3 = info;
				break;
			case 4:
				this.collisionInfo4 = info;
				break;
			case 5:
				this.collisionInfo5 = info;
				break;
			case 6:
				this.collisionInfo6 = info;
				break;
			case 7:
				this.collisionInfo7 = info;
				break;
			case 8:
				this.collisionInfo8 = info;
				break;
			case 9:
				this.collisionInfo9 = info;
				break;
			case 10:
				this.collisionInfo10 = info;
				break;
			case 11:
				this.collisionInfo11 = info;
				break;
			case 12:
				this.collisionInfo12 = info;
				break;
			case 13:
				this.collisionInfo13 = info;
				break;
			case 14:
				this.collisionInfo14 = info;
				break;
			case 15:
				this.collisionInfo15 = info;
				break;
			}
		}

		/// <summary>
		/// Assigning default zeroes createTime, vel and all sixteen vectors.
		/// </summary>
		public void Reset()
		{
			this = default(SpaceRuinRenderingData);
		}

		/// <summary>
		/// Layout: an Int32 0 as version, UInt32 createTime, then vel and collisionInfo0 to
		/// collisionInfo15 as x, y, z floats, 4 + 4 + 17 × 12 = 212 bytes in all. Any change to
		/// this order must be made in Import as well.
		/// </summary>
		public void Export(BinaryWriter w)
		{
			w.Write(0);
			w.Write(this.createTime);
			w.Write(this.vel.x);
			w.Write(this.vel.y);
			w.Write(this.vel.z);
			w.Write(this.collisionInfo0.x);
			w.Write(this.collisionInfo0.y);
			w.Write(this.collisionInfo0.z);
			w.Write(this.collisionInfo1.x);
			w.Write(this.collisionInfo1.y);
			w.Write(this.collisionInfo1.z);
			w.Write(this.collisionInfo2.x);
			w.Write(this.collisionInfo2.y);
			w.Write(this.collisionInfo2.z);
			w.Write(this.collisionInfo3.x);
			w.Write(this.collisionInfo3.y);
			w.Write(this.collisionInfo3.z);
			w.Write(this.collisionInfo4.x);
			w.Write(this.collisionInfo4.y);
			w.Write(this.collisionInfo4.z);
			w.Write(this.collisionInfo5.x);
			w.Write(this.collisionInfo5.y);
			w.Write(this.collisionInfo5.z);
			w.Write(this.collisionInfo6.x);
			w.Write(this.collisionInfo6.y);
			w.Write(this.collisionInfo6.z);
			w.Write(this.collisionInfo7.x);
			w.Write(this.collisionInfo7.y);
			w.Write(this.collisionInfo7.z);
			w.Write(this.collisionInfo8.x);
			w.Write(this.collisionInfo8.y);
			w.Write(this.collisionInfo8.z);
			w.Write(this.collisionInfo9.x);
			w.Write(this.collisionInfo9.y);
			w.Write(this.collisionInfo9.z);
			w.Write(this.collisionInfo10.x);
			w.Write(this.collisionInfo10.y);
			w.Write(this.collisionInfo10.z);
			w.Write(this.collisionInfo11.x);
			w.Write(this.collisionInfo11.y);
			w.Write(this.collisionInfo11.z);
			w.Write(this.collisionInfo12.x);
			w.Write(this.collisionInfo12.y);
			w.Write(this.collisionInfo12.z);
			w.Write(this.collisionInfo13.x);
			w.Write(this.collisionInfo13.y);
			w.Write(this.collisionInfo13.z);
			w.Write(this.collisionInfo14.x);
			w.Write(this.collisionInfo14.y);
			w.Write(this.collisionInfo14.z);
			w.Write(this.collisionInfo15.x);
			w.Write(this.collisionInfo15.y);
			w.Write(this.collisionInfo15.z);
		}

		/// <summary>
		/// The leading version Int32 is read and ignored, so every record must carry the full
		/// layout; a shorter stream makes BinaryReader throw EndOfStreamException partway through,
		/// leaving the fields read so far already changed.
		/// </summary>
		public void Import(BinaryReader r)
		{
			r.ReadInt32();
			this.createTime = r.ReadUInt32();
			this.vel.x = r.ReadSingle();
			this.vel.y = r.ReadSingle();
			this.vel.z = r.ReadSingle();
			this.collisionInfo0.x = r.ReadSingle();
			this.collisionInfo0.y = r.ReadSingle();
			this.collisionInfo0.z = r.ReadSingle();
			this.collisionInfo1.x = r.ReadSingle();
			this.collisionInfo1.y = r.ReadSingle();
			this.collisionInfo1.z = r.ReadSingle();
			this.collisionInfo2.x = r.ReadSingle();
			this.collisionInfo2.y = r.ReadSingle();
			this.collisionInfo2.z = r.ReadSingle();
			this.collisionInfo3.x = r.ReadSingle();
			this.collisionInfo3.y = r.ReadSingle();
			this.collisionInfo3.z = r.ReadSingle();
			this.collisionInfo4.x = r.ReadSingle();
			this.collisionInfo4.y = r.ReadSingle();
			this.collisionInfo4.z = r.ReadSingle();
			this.collisionInfo5.x = r.ReadSingle();
			this.collisionInfo5.y = r.ReadSingle();
			this.collisionInfo5.z = r.ReadSingle();
			this.collisionInfo6.x = r.ReadSingle();
			this.collisionInfo6.y = r.ReadSingle();
			this.collisionInfo6.z = r.ReadSingle();
			this.collisionInfo7.x = r.ReadSingle();
			this.collisionInfo7.y = r.ReadSingle();
			this.collisionInfo7.z = r.ReadSingle();
			this.collisionInfo8.x = r.ReadSingle();
			this.collisionInfo8.y = r.ReadSingle();
			this.collisionInfo8.z = r.ReadSingle();
			this.collisionInfo9.x = r.ReadSingle();
			this.collisionInfo9.y = r.ReadSingle();
			this.collisionInfo9.z = r.ReadSingle();
			this.collisionInfo10.x = r.ReadSingle();
			this.collisionInfo10.y = r.ReadSingle();
			this.collisionInfo10.z = r.ReadSingle();
			this.collisionInfo11.x = r.ReadSingle();
			this.collisionInfo11.y = r.ReadSingle();
			this.collisionInfo11.z = r.ReadSingle();
			this.collisionInfo12.x = r.ReadSingle();
			this.collisionInfo12.y = r.ReadSingle();
			this.collisionInfo12.z = r.ReadSingle();
			this.collisionInfo13.x = r.ReadSingle();
			this.collisionInfo13.y = r.ReadSingle();
			this.collisionInfo13.z = r.ReadSingle();
			this.collisionInfo14.x = r.ReadSingle();
			this.collisionInfo14.y = r.ReadSingle();
			this.collisionInfo14.z = r.ReadSingle();
			this.collisionInfo15.x = r.ReadSingle();
			this.collisionInfo15.y = r.ReadSingle();
			this.collisionInfo15.z = r.ReadSingle();
		}
	}
