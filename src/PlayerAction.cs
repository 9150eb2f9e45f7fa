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

	public virtual void Free()
	{
		this.player = null;
		this.controller = null;
	}

	public abstract void GameTick(long timei);
}
