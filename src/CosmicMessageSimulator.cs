/*
 * Base scene object for a message: Init stores the shared record and calls the DisplayMessage
 * hook, and each late update maps the record's universe pose into scene space. On a planet the
 * pose is made relative to the planet with its rotation undone; in space it is made relative to
 * the player.
 */
using UnityEngine;

public class CosmicMessageSimulator : MonoBehaviour
{
	public float radius;

	public CosmicMessageData messageData;

	public void Init(CosmicMessageData data)
	{
		this.messageData = data;
		this.DisplayMessage();
	}

	public virtual void OnLateUpdate()
	{
		this.UpdateUniversalPosition();
	}

	public void UpdateUniversalPosition()
	{
		VectorLF3 vectorLF = this.messageData.uPosition;
		Quaternion quaternion = this.messageData.uRotation;
		PlanetData localPlanet = GameMain.data.localPlanet;
		if (localPlanet != null)
		{
			vectorLF -= localPlanet.uPosition;
			vectorLF = Maths.QInvRotateLF(localPlanet.runtimeRotation, vectorLF);
			quaternion = Quaternion.Inverse(localPlanet.runtimeRotation) * quaternion;
		}
		else
		{
			vectorLF -= GameMain.mainPlayer.uPosition;
		}
		Vector3 localPosition;
		float num;
		UniverseSimulator.VirtualMapping(vectorLF.x, vectorLF.y, vectorLF.z, GameCamera.main.transform.position, out localPosition, out num);
		base.transform.localPosition = localPosition;
		base.transform.rotation = quaternion;
	}

	public virtual void PlayMusic()
	{
	}

	public virtual void StopMusic()
	{
	}

	public virtual void DisplayMessage()
	{
	}
}
