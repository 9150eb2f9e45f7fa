/*
 * Defines enemy records; Preload translates the text, loads the icon, gives it to each of the
 * enemy's models that has none, and takes the first model's prefab description, tagging it with
 * this enemy's ID.
 */
using System;
using UnityEngine;

[Serializable]
public class EnemyProto : Proto
{
	public int ForceID;
	
	public bool IsBuilding;
	
	public bool IsSpace;
	
	public string IconPath;
	
	public int ModelIndex;
	
	public int ModelCount;

	public string Description;
	
	public string description
	{
		get;
		set;
	}
	
	public string propertyName
	{
		get;
		private set;
	}
	
	private Sprite _iconSprite;
	
	[NonSerialized]
	public PrefabDesc prefabDesc;
	
	public Sprite iconSprite
	{
		get
		{
			return _iconSprite;
		}
	}
	
	public void Preload()
	{
		this.name = Localization.Translate(this.Name);
		this.description = Localization.Translate(this.Description);
		if (!string.IsNullOrEmpty(this.IconPath))
		{
			this._iconSprite = Resources.Load<Sprite>(this.IconPath);
		}
		// The icon must load before this loop; ModelIndex 10 with ModelCount 3 visits models 10,
		// 11 and 12.
		int num = this.ModelIndex + this.ModelCount;
		for (int i = this.ModelIndex; i < num; i++)
		{
			ModelProto modelProto = LDB.models.modelArray[i];
			if (modelProto != null && modelProto.iconSprite == null && this.iconSprite != null)
			{
				modelProto.OverrideIconSprite(this.iconSprite);
			}
		}
		// This is read even when ModelCount is 0, and a null model gives PrefabDesc.none.
		ModelProto modelProto2 = LDB.models.modelArray[this.ModelIndex];
		if (modelProto2 != null)
		{
			this.prefabDesc = modelProto2.prefabDesc;
			this.prefabDesc.enemyProtoId = this.ID;
		}
		else
		{
			this.prefabDesc = PrefabDesc.none;
		}
	}
}

public class EnemyProtoSet : ProtoSet<EnemyProto>
{

}
