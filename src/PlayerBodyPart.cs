/*
 * Converts the two finger-end transforms to uPosition coordinates by adding each one's offset from
 * the player's position to the player's uPosition.
 */
using UnityEngine;

public class PlayerBodyPart : MonoBehaviour
{
	public VectorLF3 leftFingerEnd2UPos
	{
		get
		{
			return (VectorLF3)(this.leftFingerEnd2.position - this.player.position) + this.player.uPosition;
		}
	}

	public VectorLF3 rightFingerEnd2UPos
	{
		get
		{
			return (VectorLF3)(this.rightFingerEnd2.position - this.player.position) + this.player.uPosition;
		}
	}

	public Player player;

	public Transform leftFingerEnd2;

	public Transform rightFingerEnd2;
}
