/*
 * Floats a label beside one selected Dyson node, frame or shell. Each Set method clears all three
 * references and stores the new one. It then fills the title with the layer and id, calls Update
 * once so the label is placed before it shows, and activates it. Every frame, Update picks an
 * anchor point from the node positions, projects it through screenCamera, and moves the rect
 * within its parent through uiCamera. OnDisable clears the references, so closing the panel
 * releases them.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDysonComponentDesc : MonoBehaviour
{
	public DysonNode dysonNode;
	public DysonFrame dysonFrame;
	public DysonShell dysonShell;
	private DysonSphere dysonSphere;

	public void SetDysonNode(DysonSphere sphere, DysonNode node)
	{
		// Clearing all three lets Update's if-chain pick only the item just set; without it, a
		// stale node would win over a new frame.
		dysonNode = null;
		dysonFrame = null;
		dysonShell = null;
		sb ??= new StringBuilder("          W", 16);

		dysonSphere = sphere;
		dysonNode = node;

		// With a null input the reference is still stored, but the title keeps its old text and
		// the panel is not shown.
		if (sphere == null || node == null) return;

		titleText.text = string.Format(Localization.Translate("戴森球节点号"), node.layerId, node.id);
		deleteTipText.text = Localization.Translate("删除节点红提示");
		Update();
		gameObject.SetActive(true);
	}

	public void SetDysonFrame(DysonSphere sphere, DysonFrame frame)
	{
		dysonNode = null;
		dysonFrame = null;
		dysonShell = null;
		sb ??= new StringBuilder("          W", 16);

		dysonSphere = sphere;
		dysonFrame = frame;

		if (sphere == null || frame == null) return;

		this.titleText.text = string.Format(Localization.Translate("戴森球框架号"), frame.layerId, frame.id);
		this.deleteTipText.text = Localization.Translate("删除框架红提示");
		Update();
		gameObject.SetActive(true);
	}

	public void SetDysonShell(DysonSphere sphere, DysonShell shell)
	{
		dysonNode = null;
		dysonFrame = null;
		dysonShell = null;
		sb ??= new StringBuilder("          W", 16);

		dysonSphere = sphere;
		dysonShell = shell;

		if (sphere == null || shell == null) return;

		this.titleText.text = string.Format(Localization.Translate("戴森球壳面号"), shell.layerId, shell.id);
		this.deleteTipText.text = Localization.Translate("删除壳面红提示");
		Update();
		gameObject.SetActive(true);
	}

	public void Close()
	{
		titleText.text = "";
		gameObject.SetActive(false);
	}

	private void OnDisable()
	{
		dysonNode = null;
		dysonFrame = null;
		dysonShell = null;
		dysonSphere = null;
	}

	private void Update()
	{
		if (dysonNode != null && dysonSphere != null)
		{
			// Star-relative positions are multiplied by 0.00025, the same factor
			// UIDysonDrawingGrid uses between realRadius and radius.
			this.followPoint = (Vector3)(dysonSphere.NodePositionRelativeToStar(dysonNode) * 0.00025);
		}
		else if (dysonFrame != null && dysonSphere != null)
		{
			this.followPoint = (Vector3)((dysonSphere.NodePositionRelativeToStar(dysonFrame.nodeA) + dysonSphere.NodePositionRelativeToStar(dysonFrame.nodeB)) * 0.00025);
			// This is the midpoint: nodes at (4000,0,0) and (0,4000,0) scale to (1,1,0), which
			// halves to (0.5,0.5,0).
			this.followPoint /= 2f;
		}
		else if (dysonShell != null && dysonSphere != null)
		{
			var pos = VectorLF3.zero;
			var cnt = 0;
			foreach (DysonNode node in this.dysonShell.nodes)
			{
				pos += dysonSphere.NodePositionRelativeToStar(node);
				cnt++;
			}
			// The shell's anchor is the plain average of its node positions.
			pos /= cnt;
			this.followPoint = (Vector3)(pos * 0.00025);
		}

		Vector3 vector = screenCamera.WorldToScreenPoint(this.followPoint);
		// z is the depth in front of screenCamera; content hides at 0.01 or less, but the rect is
		// still moved below.
		content.SetActive(vector.z > 0.01f);

		if (RectTransformUtility.ScreenPointToLocalPointInRectangle(transform.parent as RectTransform, vector, uiCamera, out var v))
		{
			v.x = Mathf.Round(v.x);
			v.y = Mathf.Round(v.y);
			// The point is rounded to whole units and offset 20 right and 5 down from the
			// projected point.
			trans.anchoredPosition = v + new Vector2(20f, -5f);
		}
	}

	public Camera screenCamera;
	public Camera uiCamera;
	[SerializeField]
	public RectTransform trans;
	[SerializeField]
	public GameObject content;
	[SerializeField]
	public Text titleText;
	[SerializeField]
	public Text deleteTipText;

	/// <summary>
	/// Keeps its last value when no branch in Update applies.
	/// </summary>
	private Vector3 followPoint;

	private StringBuilder sb;
}
