// What an enemy unit is doing; stored as a byte. Every state from SeekTarget on is part of an attack.
public enum EEnemyBehavior
{
	None = 0,
	Initial = 1,
	KeepForm = 2,
	SeekForm = 3,
	Defense = 4,
	SeekTarget = 5,
	ApproachTarget = 6,
	Engage = 7,
	OrbitTarget = 8,
	Evacuating = 9
}
