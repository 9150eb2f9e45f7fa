// The engine stand-in as the game meets it: the cursor's ray finds the ground, the player's body walks on it,
// and the developer console takes a typed command.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class EngineTests
{
	// The ground the local planet's surface stands for, at the height the player stands on.
	static GameObject Ground(out float radius)
	{
		radius = GameMain.mainPlayer.position.magnitude;
		GameObject ground = new GameObject("Ground");
		ground.layer = 9;
		ground.AddComponent<SphereCollider>().radius = radius;
		return ground;
	}

	// With nothing in hand, the cursor over the ground makes the spot under it the player's walk target.
	[Fact]
	public void TheCursorOverTheGroundSetsAWalkTarget()
	{
		Play.NewGame();
		GameObject ground = EngineTests.Ground(out float radius);
		PlayerController controller = GameMain.mainPlayer.controller;
		Vector3 spot = Site.Spot(5f, 0f).normalized * radius;
		Engine.MoveMouse(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		// The camera looks down at the spot from above when the game tick casts the cursor's ray.
		Assert.True(Play.Until(() =>
		{
			Camera.main.transform.position = spot * 1.1f;
			Camera.main.transform.LookAt(spot);
			return controller.cmd.type == ECommand.Move;
		}, 10), "the cursor found no ground");
		Assert.True((controller.cmd.target - spot).magnitude < 0.01f, "the walk target is not the spot under the cursor");
		Object.Destroy(ground);
	}
}
