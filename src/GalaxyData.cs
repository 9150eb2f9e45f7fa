using System;

// The generated galaxy: its stars (with their planets), the birth star and planet, and the astro
// table that holds the pose of every star and planet under its astro id.
public class GalaxyData
{
	public int seed;

	public int starCount;

	public StarData[] stars;

	public int birthStarId;

	public int birthPlanetId;

	public AstroData[] astrosData;

	public PlanetFactory[] astrosFactory;

	public StarGraphNode[] graphNodes;

	public event Action onAstroNameChange;

	public StarData StarById(int starId)
	{
		int index = starId - 1;
		if (this.stars == null || index < 0 || index >= this.stars.Length)
		{
			return null;
		}
		return this.stars[index];
	}

	public PlanetData PlanetById(int planetId)
	{
		StarData star = this.StarById(planetId / 100);
		int index = planetId % 100 - 1;
		if (star == null || index < 0 || index >= star.planetCount)
		{
			return null;
		}
		return star.planets[index];
	}

	public void NotifyAstroNameChange()
	{
		if (this.onAstroNameChange != null)
		{
			this.onAstroNameChange();
		}
	}

	// Moves every planet to where it is at the given game time (seconds) and writes the poses of
	// this tick and the next into astrosData.
	public void UpdatePoses(double time)
	{
		for (int i = 0; i < this.starCount; i++)
		{
			StarData star = this.stars[i];
			ref AstroData starAstro = ref this.astrosData[star.astroId];
			starAstro.uPos = star.uPosition;
			starAstro.uPosNext = star.uPosition;
			starAstro.uRot = UnityEngine.Quaternion.identity;
			starAstro.uRotNext = UnityEngine.Quaternion.identity;
			// Planets come before their satellites, so an orbited planet is always updated first.
			for (int j = 0; j < star.planetCount; j++)
			{
				PlanetData planet = star.planets[j];
				planet.UpdateRuntimePose(time);
				ref AstroData astro = ref this.astrosData[planet.id];
				astro.uPos = planet.uPosition;
				astro.uPosNext = planet.uPositionNext;
				astro.uRot = planet.runtimeRotation;
				astro.uRotNext = planet.runtimeRotationNext;
			}
		}
	}

	// Names each planet after its star, with the roman number of its orbit.
	public void RegeneratePlanetNames()
	{
		for (int i = 0; i < this.starCount; i++)
		{
			StarData star = this.stars[i];
			for (int j = 0; j < star.planetCount; j++)
			{
				star.planets[j].name = NameGen.PlanetName(star.planets[j]);
			}
		}
		this.NotifyAstroNameChange();
	}

	public void Free()
	{
		if (this.graphNodes != null)
		{
			for (int i = 0; i < this.graphNodes.Length; i++)
			{
				if (this.graphNodes[i] != null)
				{
					this.graphNodes[i].Free();
				}
			}
			this.graphNodes = null;
		}
		if (this.stars != null)
		{
			for (int i = 0; i < this.stars.Length; i++)
			{
				StarData star = this.stars[i];
				for (int j = 0; j < star.planetCount; j++)
				{
					// A loaded factory keeps its planet loaded, so it goes first.
					star.planets[j].UnloadFactory();
					star.planets[j].Unload();
					star.planets[j].data = null;
				}
			}
		}
		this.stars = null;
		this.astrosData = null;
		this.astrosFactory = null;
		this.starCount = 0;
	}
}
