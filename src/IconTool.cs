/*
 * Holds an editable list of icon descriptions, each with a name, a path, read/write/reset flags,
 * an id, a texture, and colour, material and gradient settings. The class has no behaviour of its
 * own.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class IconTool : MonoBehaviour
{
	public List<IconTool.IconDesc> icons;

	/// <summary>
	/// Serializable so that Unity stores and shows the list entries.
	/// </summary>
	[Serializable]
	public class IconDesc
	{
		public string name = "";

		public string path = "";

		public bool read;

		public bool write;

		public bool reset;

		public int id;

		public Texture2D texture;

		public Color bgColor;

		public float metallic;

		public float smoothness;

		public float solidAlpha;

		public float iconAlpha;

		public float iconVari;

		public Color solidEmission;

		public Color iconEmission;

		public float liquidity;

		public Color keyColor0;

		public Color keyColor1;

		public Color keyColor2;

		public Gradient gradient0;

		public Gradient gradient1;

		public Gradient gradient2;

		public Gradient gradient3;

		public Gradient gradient4;

		public Gradient gradient5;
	}
}
