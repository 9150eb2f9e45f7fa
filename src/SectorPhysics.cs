// The colliders of things in space, one chunk per astro (stars, planets and hives), and the ray
// casts against them. A collider id packs the chunk above bit 16 and the slot below it.
public class SectorPhysics
{
	public SpaceSector spaceSector;

	public ColliderContainerLF[] colChunks;

	public SpaceColliderLogic spaceColliderLogic;

	// Chunks 0 to kGalaxyAstroChunks - 1 are the galaxy astros (and 0 free space); hive astros
	// follow them.
	public const int kGalaxyAstroChunks = 25600;

	public const int kHiveAstroChunks = 8192;

	public SectorPhysics(SpaceSector _spaceSector)
	{
		this.spaceSector = _spaceSector;
	}

	public void Init()
	{
		this.colChunks = new ColliderContainerLF[SectorPhysics.kGalaxyAstroChunks + SectorPhysics.kHiveAstroChunks];
		this.spaceColliderLogic = new SpaceColliderLogic();
		this.spaceColliderLogic.Init(this.spaceSector);
	}

	public void Free()
	{
		if (this.spaceColliderLogic != null)
		{
			this.spaceColliderLogic.Free();
			this.spaceColliderLogic = null;
		}
		if (this.colChunks != null)
		{
			for (int i = 0; i < this.colChunks.Length; i++)
			{
				if (this.colChunks[i] != null)
				{
					this.colChunks[i].Free();
				}
			}
			this.colChunks = null;
		}
	}

	public static int HashPhysBlock(int astroId)
	{
		if (astroId >= 1000000)
		{
			return SectorPhysics.kGalaxyAstroChunks + (astroId - 1000000);
		}
		return astroId;
	}

	public static int PossibleAstroIdByHash(int hash)
	{
		if (hash >= SectorPhysics.kGalaxyAstroChunks)
		{
			return hash - SectorPhysics.kGalaxyAstroChunks + 1000000;
		}
		return hash;
	}

	public int AddColliderData(ColliderDataLF cd)
	{
		int chunk = SectorPhysics.HashPhysBlock(cd.astroId);
		if (chunk < 0 || chunk >= this.colChunks.Length)
		{
			return 0;
		}
		if (this.colChunks[chunk] == null)
		{
			this.colChunks[chunk] = new ColliderContainerLF();
		}
		return chunk << 16 | this.colChunks[chunk].AddColliderDataLF(cd);
	}

	public void RemoveLinkedColliderData(int colId)
	{
		// Follows the chain through each entry's link; a link of 0 or less ends it.
		while (colId > 0)
		{
			int chunk = colId >> 16;
			int slot = colId & 65535;
			if (this.colChunks[chunk] == null)
			{
				return;
			}
			int link = this.colChunks[chunk].colliderPool[slot].link;
			this.colChunks[chunk].RemoveColliderDataLF(slot);
			colId = link;
		}
	}

	public ColliderDataLF GetColliderData(int colId)
	{
		ColliderContainerLF container = this.colChunks[colId >> 16];
		return (container != null) ? container.colliderPool[colId & 65535] : default(ColliderDataLF);
	}

	public void GameTick()
	{
		this.spaceColliderLogic.GameTick();
	}

	public void PostGameTick()
	{
		this.spaceColliderLogic.PostGameTick();
	}

	// Space colliders are posed once a tick in PostGameTick; frames between ticks change none.
	public void Update()
	{
	}

	public void LateUpdate()
	{
	}
}
