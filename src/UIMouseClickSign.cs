/*
 * Keeps a click marker over a world point. When usePhysics is set, LateUpdate projects worldPos
 * through the game camera into the parent rect's local space each frame.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMouseClickSign : MonoBehaviour
{
	public void LateUpdate()
	{
		if (this.usePhysics)
		{
			Vector3 v = GameCamera.main.WorldToScreenPoint(this.worldPos);
			// Points behind or too close to the camera (z under 0.1) get x = -10000, which pushes
			// the marker off-screen instead of showing a mirrored position.
			if (v.z < 0.1f)
			{
				v.x = -10000f;
			}
			v.z = 0f;
			Vector2 anchoredPosition;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(this.rectTrans.parent as RectTransform, v, this.uicam, out anchoredPosition);
			this.rectTrans.anchoredPosition = anchoredPosition;
		}
	}

	public Camera uicam;

	public RectTransform rectTrans;

	public bool usePhysics;

	public Vector3 worldPos;

	public Text text;
}
