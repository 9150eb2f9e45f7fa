using System;
using System.IO;

namespace ABN
{
	/// <summary>
	/// The abnormalities found in this game: each record holds the prototype that found it, the
	/// tick it was found at and its evidence. A game with no records is a clean game.
	/// </summary>
	public class GameAbnormalityData_0925
	{
		/// <summary>
		/// The most records kept for one abnormality prototype.
		/// </summary>
		private const int MAX_RECORDS_PER_PROTO = 30;

		public int checkVersion;

		public AbnormalityRuntimeData[] runtimeDatas;

		public event Action<int> onAbnormalityChecked;

		private GameData gameData;

		public void Init(GameData _gameData)
		{
			this.gameData = _gameData;
			this.checkVersion = 925;
			this.runtimeDatas = new AbnormalityRuntimeData[0];
		}

		public void Free()
		{
			this.gameData = null;
			this.runtimeDatas = null;
			this.onAbnormalityChecked = null;
		}

		public bool NothingAbnormal()
		{
			for (int i = 0; i < this.runtimeDatas.Length; i++)
			{
				if (this.runtimeDatas[i].protoId != 0)
				{
					return false;
				}
			}
			return true;
		}

		public bool IsAbnormalTriggerred(int protoId)
		{
			for (int i = 0; i < this.runtimeDatas.Length; i++)
			{
				if (this.runtimeDatas[i].protoId == protoId && protoId != 0)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Records an abnormality at the current tick. With mode 0 a prototype keeps a single
		/// record, which a new finding replaces; with mode 1 each finding adds a record, up to 30
		/// per prototype.
		/// </summary>
		public void TriggerAbnormality(int protoId, int mode, long[] evidences)
		{
			if (protoId <= 0)
			{
				return;
			}
			AbnormalityRuntimeData data = new AbnormalityRuntimeData(protoId, Math.Max(GameMain.gameTick, 1L), evidences);
			int existing = -1;
			int count = 0;
			for (int i = 0; i < this.runtimeDatas.Length; i++)
			{
				if (this.runtimeDatas[i].protoId == protoId)
				{
					if (existing < 0)
					{
						existing = i;
					}
					count++;
				}
			}
			if (mode == 0 && existing >= 0)
			{
				this.runtimeDatas[existing] = data;
			}
			else
			{
				if (count >= MAX_RECORDS_PER_PROTO)
				{
					return;
				}
				int slot = Array.FindIndex(this.runtimeDatas, (AbnormalityRuntimeData d) => d.protoId == 0);
				if (slot < 0)
				{
					slot = this.runtimeDatas.Length;
					Array.Resize<AbnormalityRuntimeData>(ref this.runtimeDatas, slot + 1);
				}
				this.runtimeDatas[slot] = data;
			}
			if (this.onAbnormalityChecked != null)
			{
				this.onAbnormalityChecked(protoId);
			}
		}

		/// <summary>
		/// Clears the record in the given slot; 0 or less clears every record.
		/// </summary>
		public void ClearAbnormality(int index)
		{
			if (index <= 0)
			{
				this.runtimeDatas = new AbnormalityRuntimeData[0];
				return;
			}
			if (index < this.runtimeDatas.Length)
			{
				this.runtimeDatas[index] = default(AbnormalityRuntimeData);
			}
		}

		private int RecordIndex(int protoId, int index)
		{
			int n = 0;
			for (int i = 0; i < this.runtimeDatas.Length; i++)
			{
				if (this.runtimeDatas[i].protoId == protoId && protoId != 0)
				{
					if (n == index)
					{
						return i;
					}
					n++;
				}
			}
			return -1;
		}

		/// <summary>
		/// The tick of the prototype's index-th record, or 0 when there is none.
		/// </summary>
		public long GetAbnormalityTime(int protoId, int index)
		{
			int i = this.RecordIndex(protoId, index);
			return (i >= 0) ? this.runtimeDatas[i].triggerTime : 0L;
		}

		public long[] GetAbnormalityEvidences(int protoId, int index)
		{
			int i = this.RecordIndex(protoId, index);
			return (i >= 0) ? this.runtimeDatas[i].evidences : null;
		}

		public string GetAbnormalityDetail(int protoId, int index)
		{
			int i = this.RecordIndex(protoId, index);
			return (i >= 0) ? this.runtimeDatas[i].ToMessageString() : "";
		}

		/// <summary>
		/// The prototype of the latest record, or 0 when nothing is recorded.
		/// </summary>
		public int GetNearestCheckedAbnormality()
		{
			int protoId = 0;
			long time = long.MinValue;
			for (int i = 0; i < this.runtimeDatas.Length; i++)
			{
				if (this.runtimeDatas[i].protoId != 0 && this.runtimeDatas[i].triggerTime >= time)
				{
					time = this.runtimeDatas[i].triggerTime;
					protoId = this.runtimeDatas[i].protoId;
				}
			}
			return protoId;
		}

		public void Export(BinaryWriter w)
		{
			w.Write((byte)0);
			w.Write(this.checkVersion);
			w.Write(this.runtimeDatas.Length);
			for (int i = 0; i < this.runtimeDatas.Length; i++)
			{
				this.runtimeDatas[i].Export(w);
			}
		}

		public void Import(BinaryReader r)
		{
			r.ReadByte();
			this.checkVersion = r.ReadInt32();
			int count = r.ReadInt32();
			this.runtimeDatas = new AbnormalityRuntimeData[count];
			for (int i = 0; i < count; i++)
			{
				this.runtimeDatas[i].Import(r);
			}
		}
	}
}
