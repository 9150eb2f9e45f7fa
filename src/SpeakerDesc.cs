using UnityEngine;

/// <summary>
/// Marks a prefab that carries a speaker; its fields are the note a newly placed one plays.
/// </summary>
public class SpeakerDesc : MonoBehaviour
{
	public int tone = 1;

	public int volume = 80;

	public int pitch = 60;

	public float length = 1f;

	public bool repeat;
}
