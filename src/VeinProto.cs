using System;
using UnityEngine;

/// <summary>
/// A kind of ore vein: the item mining it gives, how long it takes, and the models of the vein
/// and of the miner marks drawn on it. Its ID is its EVeinType.
/// </summary>
[Serializable]
public class VeinProto : Proto
{
	public string IconPath;

	public string Description;

	public int ModelIndex;

	public int ModelCount;

	public float CircleRadius;

	public int MinerBaseModelIndex;

	public int MinerCircleModelIndex;

	public int MiningItem;

	public int MiningTime;

	public int MiningEffect;

	public int MiningAudio;

	[NonSerialized]
	public PrefabDesc prefabDesc;

	private Sprite _iconSprite;

	public string description { get; set; }

	public Sprite iconSprite
	{
		get
		{
			return this._iconSprite;
		}
	}

	public void Preload()
	{
		this.name = this.Name.Translate();
		this.description = this.Description.Translate();
		if (!string.IsNullOrEmpty(this.IconPath))
		{
			this._iconSprite = Resources.Load<Sprite>(this.IconPath);
		}
		ModelProto modelProto = (this.ModelIndex > 0) ? LDB.models.Select(this.ModelIndex) : null;
		this.prefabDesc = (modelProto != null) ? modelProto.prefabDesc : PrefabDesc.none;
	}
}
