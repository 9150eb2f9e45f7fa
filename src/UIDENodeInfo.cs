/*
 * Shows a panel for the selected Dyson sphere nodes: distinct layer and node counts, summed
 * frames, shells, power and point progress graphs, and the position of a single selected node. The
 * nodes arrive through data as a List<DysonNode>, and _OnUpdate refreshes the figures and position
 * every frame. A proto button toggles a small group of option buttons built in _OnCreate. Choosing
 * an option sets protoId on every selected node and rebuilds the sphere's models. The proto button
 * is tinted with the nodes' shared color.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDENodeInfo : ManualBehaviour
{
	[SerializeField]
	public UIDysonEditor editor;

	[SerializeField]
	public UIDEControlPanel controlPanel;

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public UIDEPointDescGraph graph;

	[Header("Node Info")]
	[SerializeField]
	public Text titleText;

	[SerializeField]
	public Text frameMaintainsText;

	[SerializeField]
	public Text shellMaintainsText;

	[SerializeField]
	public Text nodeGenText;

	[SerializeField]
	public Text posLongAndLatText;

	[SerializeField]
	public Text posCartesianText;

	[SerializeField]
	public RectTransform nodeOptionGroup;

	[SerializeField]
	public UIButton optionButtonPrefab;

	[SerializeField]
	public UIButton protoButton;

	[SerializeField]
	public UIButton[] nodeProtoButtons;

	private bool showNodeOption;

	private List<DysonNode> nodes;

	private StringBuilder sbw;

	private static string nodeIconPre = "Dyson Sphere/Icons/node-proto-icon-";

	protected override void _OnCreate()
	{
		sbw = new StringBuilder("          W", 16);
		graph._Create();
		// Option buttons are stacked downward 60 units apart from y = -10. Each gets its index as
		// data, and its icon is loaded by index + 1. The group height is count*50 + (count+1)*10,
		// which is 70 for one button.
		int count = 1;
		nodeProtoButtons = new UIButton[count];
		for (int i = 0; i < count; i++)
		{
			UIButton button = Object.Instantiate<UIButton>(optionButtonPrefab, nodeOptionGroup);
			button.data = i;
			button.GetComponent<RectTransform>().anchoredPosition = new Vector2(10f, (float)(-i * 60 - 10));
			button.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(nodeIconPre + (i + 1).ToString());
			nodeProtoButtons[i] = button;
			button.gameObject.SetActive(true);
		}
		nodeOptionGroup.sizeDelta = new Vector2(70f, (float)(count * 50 + (count + 1) * 10));
	}

	protected override void _OnDestroy()
	{
		graph._Destroy();
	}

	protected override bool _OnInit()
	{
		// SetTitleText below iterates nodes, so a non-list data value would fail there before the
		// null result is returned.
		nodes = data as List<DysonNode>;
		graph._Init(null);
		graph.uiCamera = editor.uiCamera;
		SetTitleText();
		return nodes != null;
	}

	protected override void _OnFree()
	{
		graph._Free();
		nodes = null;
	}

	protected override void _OnRegEvent()
	{
		protoButton.onClick += OnNodeProtoButtonClick;
		for (int i = 0; i < nodeProtoButtons.Length; i++)
		{
			nodeProtoButtons[i].data = i;
			nodeProtoButtons[i].onClick += OnNodeOptionButtonClick;
		}
	}

	protected override void _OnUnregEvent()
	{
		protoButton.onClick -= OnNodeProtoButtonClick;
		for (int i = 0; i < nodeProtoButtons.Length; i++)
		{
			nodeProtoButtons[i].onClick -= OnNodeOptionButtonClick;
		}
	}

	protected override void _OnOpen()
	{
		graph._Open();
		// The option group always starts hidden when the panel opens or closes.
		showNodeOption = false;
		nodeOptionGroup.gameObject.SetActive(false);
		if (nodes != null)
		{
			UpdateSelfInfo();
		}
	}

	protected override void _OnClose()
	{
		showNodeOption = false;
		nodeOptionGroup.gameObject.SetActive(false);
		graph._Close();
		_Free();
	}

	protected override void _OnUpdate()
	{
		UpdateSelfInfo();
		SetPosInfo();
		graph._Update();
	}

	protected override void _OnLateUpdate()
	{
	}

	public void SetTitleText()
	{
		List<int> list = new List<int>();
		// Counts distinct layer ids; three nodes in layers 1, 1 and 2 give 2 layers and 3 nodes.
		foreach (DysonNode node in nodes)
		{
			if (!list.Contains(node.layerId))
			{
				list.Add(node.layerId);
			}
		}
		titleText.text = string.Format(Localization.Translate("选中节点描述"), list.Count, nodes.Count);
	}

	public void UpdateSelfInfo()
	{
		if (nodes == null)
		{
			return;
		}
		DysonSphere viewDysonSphere = editor.selection.viewDysonSphere;
		float frameCount = 0f;
		float shellCount = 0f;
		long energyGen = 0L;
		float totalSp = 0f;
		float spOrdered = 0f;
		float totalSpMax = 0f;
		float totalCp = 0f;
		float cpOrdered = 0f;
		float totalCpMax = 0f;
		Color32 color = nodes[0].color;
		bool sameProto = true;
		foreach (DysonNode node in nodes)
		{
			frameCount += (float)node.frames.Count;
			shellCount += (float)node.shells.Count;
			energyGen += node.EnergyGenCurrentTick((int)viewDysonSphere.energyGenPerNode, 0);
			// The color stays the first node's color only while every node matches it. After any
			// mismatch it becomes transparent black and normally stays so, which makes the button
			// fall back to white.
			color = (ColorEuqal(color, node.color) ? node.color : new Color32((byte)0, (byte)0, (byte)0, (byte)0));
			totalSp += node.totalSp;
			spOrdered += node.spOrdered;
			totalSpMax += node.totalSpMax;
			totalCp += node.totalCp;
			cpOrdered += node.cpOrdered;
			totalCpMax += node.totalCpMax;
			int p = nodes[0].protoId;
			int protoId = node.protoId;
			// sameProto stays true only if every node has the first node's protoId; otherwise
			// commonProtoId is -1 and no option is highlighted.
			sameProto &= protoId == p;
		}
		int commonProtoId = (sameProto ? nodes[0].protoId : (-1));
		if (totalSpMax > 0f)
		{
			float t = totalSp / totalSpMax;
			float spTarget = (totalSp + spOrdered) / totalSpMax;
			if (spOrdered > 0f)
			{
				spTarget = Mathf.Max(spTarget, t + 0.05f);
			}
			graph.SetSPGraph(t, spTarget, true);
		}
		else
		{
			graph.SetSPGraph(0f, 0f, false);
		}
		if (totalCpMax > 0f)
		{
			float t2 = totalCp / totalCpMax;
			float cpTarget = (totalCp + cpOrdered) / totalCpMax;
			if (cpOrdered > 0f)
			{
				cpTarget = Mathf.Max(cpTarget, t2 + 0.05f);
			}
			graph.SetCPGraph(t2, cpTarget, true);
		}
		else
		{
			graph.SetCPGraph(0f, 0f, false);
		}
		graph.SetSPText(totalSpMax, spOrdered, totalSp);
		graph.SetCPText(totalCpMax, cpOrdered, totalCp);
		frameMaintainsText.text = frameCount.ToString();
		shellMaintainsText.text = shellCount.ToString();
		StringBuilderUtility.WriteKMG(sbw, 9, energyGen * 60, true);
		nodeGenText.text = sbw.ToString();
		if (showNodeOption)
		{
			for (int i = 0; i < nodeProtoButtons.Length; i++)
			{
				// The option at index i is highlighted when the shared protoId equals i, matching
				// OnNodeOptionButtonClick, which writes the index as protoId.
				nodeProtoButtons[i].highlighted = ((commonProtoId >= 0) ? (commonProtoId == i) : false);
			}
		}
		// The shared color is used at alpha 70 for normal and pressed and 140 for mouseover;
		// transparent means mixed colors, so white is used.
		protoButton.transitions[0].normalColor = ((color.a > 0) ? new Color32(color.r, color.g, color.b, (byte)70) : new Color32((byte)255, (byte)255, (byte)255, (byte)70));
		protoButton.transitions[0].mouseoverColor = ((color.a > 0) ? new Color32(color.r, color.g, color.b, (byte)140) : new Color32((byte)255, (byte)255, (byte)255, (byte)140));
		protoButton.transitions[0].pressedColor = ((color.a > 0) ? new Color32(color.r, color.g, color.b, (byte)70) : new Color32((byte)255, (byte)255, (byte)255, (byte)70));
	}

	public bool ColorEuqal(Color32 c1, Color32 c2)
	{
		if (c1.r == c2.r && c1.g == c2.g && c1.b == c2.b)
		{
			return c1.a == c2.a;
		}
		return false;
	}

	public void SetPosInfo()
	{
		// A position is shown only for a single selected node; otherwise the texts keep their last
		// values.
		if (nodes == null || nodes.Count != 1)
		{
			return;
		}
		DysonNode dysonNode = nodes[0];
		Maths.GetLatitudeLongitude(dysonNode.pos, out var latd, out var latm, out var lond, out var lonm, out var isNSHa, out var isNSMa, out var isEWHa, out var isEWMa);
		// Picks a hemisphere mark from the flags, or a space when neither flag is set.
		string arg = (isNSHa ? "北" : (isNSMa ? "南" : " "));
		string arg2 = (isEWHa ? "西" : (isEWMa ? "东" : " "));
		posLongAndLatText.text = $"{lond}° {lonm}′ " + arg2 + "   " + $"{latd}° {latm}′ " + arg;
		posCartesianText.text = "x: " + dysonNode.pos.x.ToString("#0.0") + "  y: " + dysonNode.pos.y.ToString("#0.0") + "  z: " + dysonNode.pos.z.ToString("#0.0");
	}

	public void OnNodeProtoButtonClick(int obj)
	{
		showNodeOption = !showNodeOption;
		nodeOptionGroup.gameObject.SetActive(showNodeOption);
	}

	public void OnNodeOptionButtonClick(int protoId)
	{
		foreach (DysonNode node in nodes)
		{
			node.protoId = protoId;
		}
		// Models are rebuilt so the new protoId shows in the sphere view.
		editor.selection.viewDysonSphere.modelRenderer.RebuildModels();
	}
}
