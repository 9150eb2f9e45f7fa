/*
 * Scene object for one build preview's model. It owns a private copy of the preview material and a
 * fixed pool of box colliders shaped from the prefab's build colliders. SetCollider fills the pool
 * in order and disables any unused ones, stretching inserter colliders along their span.
 */
using UnityEngine;

public class BuildPreviewModel : MonoBehaviour
{
	public int index;

	public Transform trans;

	public MeshRenderer mr;

	public MeshFilter mf;

	public BoxCollider[] cols;

	public BuildPreview buildPreview;

	/// <summary>
	/// Keeps one instantiated copy matched by name and destroys it when replaced or when
	/// originMaterial is null. The name is restored after Instantiate because Unity appends
	/// "(Clone)", which would otherwise fail the check and instantiate again on every call.
	/// </summary>
	public Material SetPreviewModelMaterial(Material originMaterial)
	{
		Material sharedMaterial = mr.sharedMaterial;
		if (sharedMaterial == null && originMaterial == null)
		{
			return null;
		}
		if (originMaterial == null)
		{
			UnityEngine.Object.Destroy(sharedMaterial);
			mr.sharedMaterial = null;
			return null;
		}
		if (sharedMaterial == null || !sharedMaterial.name.Equals(originMaterial.name))
		{
			if (sharedMaterial != null)
			{
				UnityEngine.Object.Destroy(sharedMaterial);
			}
			mr.sharedMaterial = UnityEngine.Object.Instantiate(originMaterial);
			mr.sharedMaterial.name = originMaterial.name;
		}
		return mr.sharedMaterial;
	}

	public void SetCollider(BuildPreview bp, PlanetFactory factory)
	{
		int num = 0;
		ColliderData[] buildColliders = bp.desc.buildColliders;
		int num2 = buildColliders.Length;
		int num3 = cols.Length;
		for (int i = 0; i < num2; i++)
		{
			if (num == num3)
			{
				break;
			}
			ColliderData colliderData = buildColliders[i];
			if (bp.desc.isInserter)
			{
				// Half the span plus the prefab half-extent, less 0.5. Example: span 2 and ext.z
				// 0.2 give 1 + 0.2 − 0.5 = 0.7; a belt or unconnected input end then moves the
				// centre back 0.35 and grows ext.z to 1.05.
				float num4 = Vector3.Distance(bp.lpos2, bp.lpos) * 0.5f;
				colliderData.ext = new Vector3(colliderData.ext.x, colliderData.ext.y, num4 + colliderData.ext.z - 0.5f);
				if (ObjectIsBelt(bp.inputObjId, factory) || (bp.input != null && bp.input.desc.isBelt))
				{
					colliderData.pos.z -= 0.35f;
					colliderData.ext.z += 0.35f;
				}
				else if (bp.inputObjId == 0 && bp.input == null)
				{
					colliderData.pos.z -= 0.35f;
					colliderData.ext.z += 0.35f;
				}
				if (ObjectIsBelt(bp.outputObjId, factory) || (bp.output != null && bp.output.desc.isBelt))
				{
					colliderData.pos.z += 0.35f;
					colliderData.ext.z += 0.35f;
				}
				else if (bp.outputObjId == 0 && bp.output == null)
				{
					colliderData.pos.z += 0.35f;
					colliderData.ext.z += 0.35f;
				}
				if (colliderData.ext.z < 0.1f)
				{
					colliderData.ext.z = 0.1f;
				}
			}
			cols[num].center = colliderData.pos;
			// ext is a half-extent, so size doubles it.
			cols[num].size = colliderData.ext * 2f;
			cols[num].enabled = true;
			num++;
		}
		for (int j = num; j < num3; j++)
		{
			cols[j].enabled = false;
		}
	}

	private bool ObjectIsBelt(int objId, PlanetFactory factory)
	{
		// 0 means no object; a negative id indexes the prebuild pool by its absolute value.
		if (objId == 0)
		{
			return false;
		}
		if (objId > 0)
		{
			ItemProto itemProto = LDB.items.Select(factory.entityPool[objId].protoId);
			if (itemProto == null)
			{
				return false;
			}
			return itemProto.prefabDesc.isBelt;
		}
		ItemProto itemProto2 = LDB.items.Select(factory.prebuildPool[-objId].protoId);
		if (itemProto2 == null)
		{
			return false;
		}
		return itemProto2.prefabDesc.isBelt;
	}
}
