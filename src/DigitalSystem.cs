using System.IO;

/// <summary>
/// A planet's speakers and their pool. Ids start at 1; a freed id is reused first.
/// </summary>
public class DigitalSystem
{
	public PlanetData planet;

	public SpeakerComponent[] speakerPool;

	public int speakerCursor = 1;

	private int speakerCapacity;

	private int[] speakerRecycle;

	private int speakerRecycleCursor;

	public DigitalSystem(PlanetData _planet)
	{
		this.planet = _planet;
		this.SetSpeakerCapacity(16);
	}

	public void Free()
	{
		this.planet = null;
		this.speakerPool = null;
		this.speakerRecycle = null;
	}

	private void SetSpeakerCapacity(int newCapacity)
	{
		SpeakerComponent[] old = this.speakerPool;
		this.speakerPool = new SpeakerComponent[newCapacity];
		int[] oldRecycle = this.speakerRecycle;
		this.speakerRecycle = new int[newCapacity];
		if (old != null)
		{
			// Only the old capacity is copied. The recycle array has as many slots as the pool,
			// enough to hold every id.
			System.Array.Copy(old, this.speakerPool, this.speakerCapacity);
			System.Array.Copy(oldRecycle, this.speakerRecycle, this.speakerCapacity);
		}
		this.speakerCapacity = newCapacity;
	}

	public int NewSpeakerComponent(int entityId)
	{
		int id;
		if (this.speakerRecycleCursor > 0)
		{
			id = this.speakerRecycle[--this.speakerRecycleCursor];
		}
		else
		{
			id = this.speakerCursor++;
			// id is the old cursor. When it reaches the capacity, the pool doubles before Init
			// writes to it; for example, at capacity 16, id 16 grows the pool to 32.
			if (id == this.speakerCapacity)
			{
				this.SetSpeakerCapacity(this.speakerCapacity * 2);
			}
		}
		this.speakerPool[id].Init(id, entityId);
		this.planet.factory.entityPool[entityId].speakerId = id;
		return id;
	}

	public void RemoveSpeakerComponent(int id)
	{
		// Removing an empty slot again does nothing, so an id is never recycled twice.
		if (this.speakerPool[id].id != 0)
		{
			this.speakerPool[id] = default(SpeakerComponent);
			this.speakerRecycle[this.speakerRecycleCursor++] = id;
		}
	}

	/// <summary>
	/// Speakers play on every planet; isActive only tells whether anyone can hear them.
	/// </summary>
	public void GameTick(bool isActive)
	{
		for (int i = 1; i < this.speakerCursor; i++)
		{
			if (this.speakerPool[i].id == i)
			{
				this.speakerPool[i].GameTick(1f / 60f);
			}
		}
	}

	public void Export(BinaryWriter w)
	{
		w.Write((byte)0);
		w.Write(this.speakerCapacity);
		w.Write(this.speakerCursor);
		w.Write(this.speakerRecycleCursor);
		// Every slot below the cursor is written, empty ones included, so Import reads them back
		// by position.
		for (int i = 1; i < this.speakerCursor; i++)
		{
			this.speakerPool[i].Export(w);
		}
		for (int i = 0; i < this.speakerRecycleCursor; i++)
		{
			w.Write(this.speakerRecycle[i]);
		}
	}

	public void Import(BinaryReader r)
	{
		r.ReadByte();
		// Capacity 0 and null arrays make SetSpeakerCapacity allocate fresh arrays without
		// copying.
		this.speakerCapacity = 0;
		this.speakerPool = null;
		this.speakerRecycle = null;
		this.SetSpeakerCapacity(r.ReadInt32());
		this.speakerCursor = r.ReadInt32();
		this.speakerRecycleCursor = r.ReadInt32();
		for (int i = 1; i < this.speakerCursor; i++)
		{
			this.speakerPool[i].Import(r);
		}
		for (int i = 0; i < this.speakerRecycleCursor; i++)
		{
			this.speakerRecycle[i] = r.ReadInt32();
		}
	}
}
