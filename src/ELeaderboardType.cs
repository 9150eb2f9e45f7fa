// The Steam leaderboards the game uploads to and downloads from.
public enum ELeaderboardType
{
	ClusterGeneration,
	PowerConsumption,
	SolarSail,
	UniverseMatrix
}
