/*
 * Holds a list of icon descriptions with colours and material values, and supplies a comparison
 * that orders them by their item table index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class IconToolNew : MonoBehaviour
{
	public List<IconToolNew.IconDesc> icons;

	/// <summary>
	/// Compares the item index each id finds in LDB.items. An id with no item counts as 10000, so
	/// indexes 3 and 10000 give a negative result and the found item sorts first.
	/// </summary>
	public static int CompareIconDesc(IconToolNew.IconDesc l, IconToolNew.IconDesc r)
	{
		int num = 10000;
		int num2 = 10000;
		ItemProto itemProto = LDB.items.Select(l.id);
		ItemProto itemProto2 = LDB.items.Select(r.id);
		if (itemProto != null)
		{
			num = itemProto.index;
		}
		if (itemProto2 != null)
		{
			num2 = itemProto2.index;
		}
		return num - num2;
	}

	[Serializable]
	public class IconDesc
	{
		public string name = "";

		public int id;

		public Texture2D texture;

		public Color faceColor;

		public Color sideColor;

		public Color faceEmission;

		public Color sideEmission;

		public Color iconEmission;

		public Color reserved0;

		public Color reserved1;

		public float metallic;

		public float smoothness;

		public float solidAlpha;

		public float iconAlpha;

		public float iconVari;

		public float liquidity;

		public float prop0;

		public float prop1;

		public float prop2;

		public float prop3;

		public float prop4;

		public float prop5;

		public bool commit;
	}
}
