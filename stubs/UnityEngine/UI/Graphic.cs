// Stands in for Unity's UI graphics (UnityEngine.UI): colour, material and settings are kept; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class Graphic : UIBehaviour
	{
		static Material defaultGraphicMaterial;

		Material m_Material;

		public Color color = new Color(1f, 1f, 1f, 1f);
		public bool raycastTarget = true;

		public RectTransform rectTransform
		{
			get { return this.transform as RectTransform; }
		}

		// The material every UI graphic shares when none of its own is set.
		static Material DefaultMaterial
		{
			get
			{
				if (Graphic.defaultGraphicMaterial == null)
					Graphic.defaultGraphicMaterial = new Material { name = "Default UI Material" };
				return Graphic.defaultGraphicMaterial;
			}
		}

		public virtual Material material
		{
			get { return this.m_Material != null ? this.m_Material : Graphic.DefaultMaterial; }
			set { this.m_Material = value; }
		}

		public virtual Material materialForRendering
		{
			get { return this.GetModifiedMaterial(this.material); }
		}

		// No mask changes the material here.
		public virtual Material GetModifiedMaterial(Material baseMaterial)
		{
			return baseMaterial;
		}
	}

	public class MaskableGraphic : Graphic
	{
		public bool maskable = true;
	}
}
