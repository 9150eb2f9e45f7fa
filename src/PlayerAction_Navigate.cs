/*
 * Clears the navigation indicator when the player lands on the planet it points to, provided they
 * arrived from space. The cancel flag is set while no planet is local or the player is more than
 * 200 units above the surface, and consumed on the first tick back on a planet in a movement state
 * up to Fly.
 */
using UnityEngine;

public class PlayerAction_Navigate : PlayerAction
{
  public Mecha mecha;
  public Transform model;
  public PlayerNavigation navigation;

  public override void Init(Player _player)
  {
    base.Init(_player);
    this.mecha = this.controller.mecha;
    this.model = this.controller.model;
    this.navigation = this.player.navigation;
  }

  public override void Free()
  {
    base.Free();
  }

  public override void GameTick(long timei)
  {
    PlanetData localPlanet = GameMain.localPlanet;
    if (localPlanet == null)
    {
      this.navigation.cancelAstroIndicatorOnLand = true;
    }
    else if (this.player.transform.localPosition.magnitude - localPlanet.realRadius > 200f)
      this.navigation.cancelAstroIndicatorOnLand = true;
    if (localPlanet == null || this.player.movementState > EMovementState.Fly)
      return;
    if (localPlanet.id == this.navigation.indicatorAstroId && this.navigation.cancelAstroIndicatorOnLand)
      this.navigation.indicatorAstroId = 0;
    // Cleared on every landed tick, so taking off within 200 units and landing again keeps the
    // indicator.
    this.navigation.cancelAstroIndicatorOnLand = false;
  }
}
