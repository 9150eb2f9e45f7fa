// How eager the Dark Fog is to fight; the levels step by 10 and the other names share a step with one of them.
public enum EAggressiveLevel
{
	Dummy = 0,
	NoThreat = 0,
	Peaceful = 0,
	Passive = 10,
	Guard = 10,
	Cautious = 10,
	Torpid = 20,
	Normal = 30,
	Sharp = 40,
	Rampage = 50
}
