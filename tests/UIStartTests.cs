// The game UI over a game's life: every window inits when a game starts, the HUD runs with it, and the
// Esc menu's quit ends it, all without a fault in any frame.
using UnityEngine;
using Xunit;

namespace Tests;

using Assert = Xunit.Assert;

public class UIStartTests
{
	// A new game and a combat game each start, run and are ended by the Esc menu's
	// return to the menu, and the stand-in logs nothing thrown in the frames' messages on the way.
	[Fact]
	public void GamesStartRunAndEndFromTheEscMenuWithoutFaults()
	{
		Play.Boot();
		Play.WithoutFaults(() =>
		{
			foreach (bool combat in new[] { false, true })
			{
				Play.NewGame(combat);
				Play.Frames(120);
				UIGame uiGame = UIRoot.instance.uiGame;
				Engine.PressKey(KeyCode.Escape);
				Play.Frames(1);
				Engine.ReleaseKey(KeyCode.Escape);
				Assert.True(Play.Until(() => uiGame.escMenu.active, 10), "Escape did not open the Esc menu");
				uiGame.escMenu.button5.onClick.Invoke();
				Play.Frames(10);
				Assert.True(GameMain.isNull, "the Esc menu did not end the game");
				Assert.False(uiGame.active);
			}
		});
	}
}
