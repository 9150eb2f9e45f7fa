// One part of what the player's controller does each tick (moving, building, mining, fighting, ...).
public abstract class PlayerAction
{
	public Player player;

	public PlayerController controller;

	public virtual void Init(Player _player)
	{
		this.player = _player;
		this.controller = _player.controller;
	}

	// The player stays set: actions unhook their player events after this.
	public virtual void Free()
	{
		this.controller = null;
	}

	public abstract void GameTick(long timei);
}
