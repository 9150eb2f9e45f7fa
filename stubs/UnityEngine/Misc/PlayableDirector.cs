// Stands in for Unity's timeline player (UnityEngine.Playables): nothing plays.
namespace UnityEngine.Playables
{
	public class PlayableDirector : Behaviour
	{
	}
}
