/*
 * When a message is attached, loads the texture found at the doodad's texture folder plus the
 * message proto id into the renderer's main texture; with no doodad entry it does nothing.
 */
using UnityEngine;

public class CM_EchoSimulator : CosmicMessageSimulator
{
	public MeshRenderer cosmicMsgRenderer;

	public override void DisplayMessage()
	{
		DoodadProto doodadProto = LDB.doodads.Select(messageData.doodadProtoId);
		if (doodadProto != null)
		{
			Texture2D mainTex = Resources.Load<Texture2D>(doodadProto.TextureDirPath + messageData.protoId);
			cosmicMsgRenderer.material.SetTexture("_MainTex", mainTex);
		}
	}
}
