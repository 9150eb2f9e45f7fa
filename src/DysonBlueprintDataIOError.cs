// Result of reading a Dyson blueprint; every type mismatch comes after TypeMismatchSphere.
public enum DysonBlueprintDataIOError
{
	OK = 0,
	Success = 0,
	HeaderDataError = 1,
	DataCorruption = 2,
	MD5CannotMatch = 3,
	StressExceed = 4,
	TypeMismatchSphere = 5,
	TypeMismatchSwarm = 6,
	TypeMismatchLayers = 7,
	TypeMismatchSingleLayer = 8
}
