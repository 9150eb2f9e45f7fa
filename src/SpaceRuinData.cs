/*
 * Holds a space ruin's id, model, lifetime, pose and rendering data, and exposes id through ID for
 * IPoolElement.
 */
using System.IO;
using UnityEngine;

public struct SpaceRuinData : IPoolElement
    {

                public int id;

                public short modelIndex;

                public int astroId;

                public int lifeTime;

                public Vector3 pos;

                public Quaternion rot;

                public SpaceRuinRenderingData renderingData;

                public int modelId;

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

                /// <summary>
                /// Assigning default clears every field, including the nested renderingData struct.
                /// </summary>
                public void Reset()
		{
			this = default(SpaceRuinData);
		}

		/// <summary>
		/// Same rule as RuinData: false only at 0, positive values count down by one, negative
		/// values never expire.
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
				if (this.lifeTime > 0)
				{
					this.lifeTime--;
				}
				result = true;
			}
			return result;
		}
                public void Export(BinaryWriter w)
		{
		}
		public void Import(BinaryReader r)
		{
		}
	}
