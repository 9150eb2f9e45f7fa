using UnityEngine;

[ExecuteInEditMode]
public class GridQuadGizmo : MonoBehaviour
{
	public bool turn;

	public float edgeLength = 1f;

	public float cellSize = 1f;

	public int area = 3;

	public float extend = 0.3f;

	public float fadeout = 4f;

	public float quadSize = 10f;

	public bool updatePerFrame;

	public MeshRenderer quadRenderer;

	private const float aspect = 1.1539569f;

	private Vector2 centerOffset = new Vector2(0f, 0.8324f);

	public void Refresh()
	{
		if (quadRenderer == null)
		{
			quadRenderer = GetComponent<MeshRenderer>();
		}
		if (!(quadRenderer == null))
		{
			Material material = null;
			material = quadRenderer.material;
			if (!(material == null))
			{
				// Clamp the cell edge so the divisions below never divide by zero or flip sign on
				// a negative size.
				float num = Mathf.Abs(edgeLength * cellSize);
				if (num <= 0.001f)
				{
					num = 0.001f;
				}
				// The texture repeats once per cell across the quad. For example, quadSize 10 and
				// a cell edge of 1 give 10 tiles.
				material.mainTextureScale = new Vector2(quadSize / num, quadSize / num);
				// This shifts the tiling so a cell stays centred on the quad. With 10 tiles,
				// (10-1)*0.5 = 4.5 wraps to 0.5, so the offset is (-0.5, 0.3324).
				float num2 = Mathf.Repeat((quadSize / num - 1f) * 0.5f, 1f);
				material.mainTextureOffset = new Vector2(centerOffset.x - num2, centerOffset.y - num2);
				base.transform.localEulerAngles = new Vector3(90f, (!turn) ? 0f : 90f, 0f);
				// The quad spans three quadSize lengths, widened by the fixed aspect. quadSize 10
				// gives about 34.6 by 30.
				Vector3 vector = new Vector3(quadSize * 3f * 1.1539569f, quadSize * 3f);
				base.transform.localScale = vector;
				material.SetVector("_Area", new Vector4(0.5f, 0.5f, ((float)area - 0.3333333f) * num, extend * num));
				material.SetVector("_QuadSize", new Vector4(vector.x, vector.y, 0f, 0f));
				material.SetFloat("_FadeHard", fadeout);
			}
		}
	}

	private void OnEnable()
	{
		Refresh();
	}

	private void Update()
	{
		if (updatePerFrame)
		{
			Refresh();
		}
	}
}
