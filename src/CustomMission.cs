/*
 * Abstract base for a mission whose subclasses supply the start, end, pre-game, per-tick and skip
 * hooks. Init caches the game data, its main player and that player's controller, and Free clears
 * them.
 */
using UnityEngine;

public abstract class CustomMission
{
	public GameData gameData;

	public PlanetData localPlanet;

	public Player player;

	public PlayerController controller;

	public bool forceLocalPlanet;

	public float elapseTime;

	public abstract void Start();

	public abstract void End();

	public abstract void BeforeStartGame();

	public abstract void GameTick();

	public abstract void Skip(GameData _gameData);

	public virtual void Init(GameData _gameData)
	{
		gameData = _gameData;
		player = gameData.mainPlayer;
		// Throws if gameData.mainPlayer is null.
		controller = player.controller;
	}

	public virtual void Free()
	{
		gameData = null;
		player = null;
		controller = null;
	}
}
