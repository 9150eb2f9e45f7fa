// Combat in a running game: damage dealt to a building wears it down until it is destroyed.
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class CombatDamageTests
{
	[Fact]
	public void DamagedBuildingIsDestroyed()
	{
		Play.NewGame(true);
		PlanetFactory f = Site.factory;
		int box = Site.Build(2101, Site.Spot(-6, 6));
		SkillTargetLocal target;
		target.type = ETargetType.Entity;
		target.id = box;
		SkillTargetLocal caster = default;
		SkillSystem skills = GameMain.data.spaceSector.skillSystem;
		skills.DamageGroundObjectByLocalCaster(f, 10, 1, ref target, ref caster);
		Play.Frames(2);
		Assert.Equal(box, f.entityPool[box].id);

		skills.DamageGroundObjectByLocalCaster(f, 1000000, 1, ref target, ref caster);
		Assert.True(Play.Until(() => f.entityPool[box].id == 0, 120), "the building was not destroyed");
	}
}
