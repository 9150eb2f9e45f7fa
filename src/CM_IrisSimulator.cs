/*
 * When a message is attached, loads the message's texture from the doodad folder into both line
 * renderers' tail texture and plays the animation. With no doodad entry, nothing is set or played.
 */
using UnityEngine;

public class CM_IrisSimulator : CosmicMessageSimulator
{
	public Animation anim;

	public LineRenderer cosmicMsgRenderer0;

	public LineRenderer cosmicMsgRenderer1;

	public override void DisplayMessage()
	{
		DoodadProto doodadProto = LDB.doodads.Select(messageData.doodadProtoId);
		if (doodadProto != null)
		{
			Texture2D mainTex = Resources.Load<Texture2D>(doodadProto.TextureDirPath + messageData.protoId);
			cosmicMsgRenderer0.material.SetTexture("_TailTex", mainTex);
			cosmicMsgRenderer1.material.SetTexture("_TailTex", mainTex);
			anim.Play();
		}
	}
}
