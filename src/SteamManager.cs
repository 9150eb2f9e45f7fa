using Steamworks;
using UnityEngine;

// Starts the Steam API once for the game; PARTNER reads Initialized to know whether Steam is there.
public class SteamManager : MonoBehaviour
{
	public static bool Initialized { get; private set; }

	private void Awake()
	{
		Initialized = SteamAPI.Init();
	}
}
