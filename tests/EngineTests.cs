// The engine stand-in as the game meets it: the cursor's ray finds the ground, the player's body walks on it,
// and the developer console takes a typed command.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class EngineTests
{
	// Runs frames with the camera above and behind the point, looking at it, as the game camera follows the player.
	static bool Until(System.Func<Vector3> at, System.Func<bool> done, int frames)
	{
		return Play.Until(() =>
		{
			Vector3 p = at();
			Camera.main.transform.position = p + p.normalized * 10f + Vector3.Cross(p.normalized, Vector3.right) * 10f;
			Camera.main.transform.LookAt(p);
			return done();
		}, frames);
	}

	// With nothing in hand, the cursor over the ground makes the spot under it the player's walk target.
	[Fact]
	public void TheCursorOverTheGroundSetsAWalkTarget()
	{
		Play.NewGame();
		PlanetRawData ground = GameMain.localPlanet.data;
		PlayerController controller = GameMain.mainPlayer.controller;
		Vector3 spot = Site.Spot(5f, 0f);
		Engine.MoveMouse(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f));
		Assert.True(EngineTests.Until(() => spot, () => controller.cmd.type == ECommand.Move, 10), "the cursor found no ground");
		Vector3 target = controller.cmd.target;
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		Assert.True(Vector3.Cross(ray.direction, target - ray.origin).magnitude < 0.05f, "the walk target is not under the cursor");
		Assert.InRange(target.magnitude - ground.QueryModifiedHeight(target), -0.5f, 0.5f);
	}

	// Held W walks the player on the ground: its body moves by the velocity the walk gives it and stays on the
	// surface, which takes the pull of the planet.
	[Fact]
	public void ThePlayerWalksOnTheGround()
	{
		Play.NewGame();
		PlanetRawData ground = GameMain.localPlanet.data;
		Player player = GameMain.mainPlayer;
		EngineTests.Until(() => player.position, () => false, 30);
		Vector3 start = player.position;
		Engine.PressKey(KeyCode.W);
		EngineTests.Until(() => player.position, () => false, 120);
		Engine.ReleaseKey(KeyCode.W);
		Assert.True((player.position - start).magnitude > 5f, "the player did not walk");
		Assert.InRange(player.position.magnitude - ground.QueryModifiedHeight(player.position), -0.5f, 0.5f);
		Assert.True(player.controller.actionWalk.isGrounded);
		Assert.InRange(player.controller.vertSpeed, -0.5f, 0.5f);
	}

	// The developer console opens with O; a click in its command line and a typed command give the player items.
	[Fact]
	public void TheConsoleRunsATypedCommand()
	{
		Play.NewGame();
		StorageComponent package = GameMain.mainPlayer.package;
		int before = package.GetItemCount(1101);
		Engine.PressKey(KeyCode.O);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.O);
		// The command line runs along the bottom of the console window, which stands 800 x 880 at the top right.
		Engine.MoveMouse(new Vector3(Screen.width - 700f, Screen.height - 870f, 0f));
		Engine.PressKey(KeyCode.Mouse0);
		Play.Frames(1);
		Engine.ReleaseKey(KeyCode.Mouse0);
		Engine.TypeText("-giveitem 1101,5\n");
		Play.Frames(2);
		Assert.Equal(before + 5, package.GetItemCount(1101));
	}
}
