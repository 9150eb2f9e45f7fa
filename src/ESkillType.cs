// The skill pool that a skill id belongs to.
public enum ESkillType
{
	None = 0,
	MechaLocalGaussProjectiles = 1,
	MechaPlasmas = 2,
	MechaMissiles = 3,
	FighterPlasmas = 4,
	FighterShieldPlasmas = 5,
	TurretGaussProjectiles = 6,
	TurretMissiles = 7
}
