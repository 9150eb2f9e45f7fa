// The kind of a star.
public enum EStarType
{
	MainSeqStar,
	GiantStar,
	WhiteDwarf,
	NeutronStar,
	BlackHole
}
