// Stands in for Unity's audio mixer (UnityEngine.Audio).
namespace UnityEngine.Audio
{
	public class AudioMixer : Object
	{
	}
}
