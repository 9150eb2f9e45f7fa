/*
 * Loads the message's texture onto the main renderer. It then picks a pixel-icon texture for each
 * icon renderer from a generator seeded with the message seed, so the same seed yields the same
 * icons.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CM_MoonSimulator : CosmicMessageSimulator
{
	public MeshRenderer cosmicMsgRenderer;

	public List<MeshRenderer> pixelIconRenderers;

	public List<Texture> pixelIconTextures;

	public override void DisplayMessage()
	{
		DoodadProto doodadProto = LDB.doodads.Select(messageData.doodadProtoId);
		if (doodadProto != null)
		{
			Texture2D mainTex = Resources.Load<Texture2D>(doodadProto.TextureDirPath + messageData.protoId);
			cosmicMsgRenderer.material.SetTexture("_MS_Tex", mainTex);
		}
		DotNet35Random dotNet35Random = new DotNet35Random(messageData.seed);
		List<int> list = new List<int>();
		for (int i = 0; i < pixelIconRenderers.Count; i++)
		{
			int num = dotNet35Random.Next() % pixelIconTextures.Count;
			// Redraws up to ten times to avoid an index already used; after that the repeat is
			// kept, so duplicates remain possible, and are certain when renderers outnumber
			// textures.
			for (int j = 0; j < 10; j++)
			{
				if (!list.Contains(num))
				{
					break;
				}
				num = dotNet35Random.Next() % pixelIconTextures.Count;
			}
			list.Add(num);
			pixelIconRenderers[i].material.SetTexture("_Pixel_Image", pixelIconTextures[num]);
		}
		list.Clear();
		list = null;
	}
}
