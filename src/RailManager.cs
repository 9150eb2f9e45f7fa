using rail;
using UnityEngine;

// Starts the WeGame (rail) API once for the game; PARTNER reads Initialized to know whether it is there.
public class RailManager : MonoBehaviour
{
	public static bool Initialized { get; private set; }

	private void Awake()
	{
		Initialized = rail_api.RailInitialize();
	}
}
