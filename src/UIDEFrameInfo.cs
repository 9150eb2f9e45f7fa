/*
 * Shows the inspector panel for a set of selected Dyson frames. It shows a title with the count of
 * distinct layers and of frames, summed structure points on the graph, a generated-power readout,
 * and a prototype picker. _OnInit takes the frame list from data, and _OnOpen hides the picker and
 * refreshes. _OnUpdate then recomputes everything on each call. Picking an option rewrites protoId
 * on every selected frame and rebuilds the viewed sphere's models. Closing frees the panel and
 * drops the list, so it must be initialised again before it is reopened.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIDEFrameInfo : ManualBehaviour
{
	[SerializeField]
	public UIDysonEditor editor;

	[SerializeField]
	public UIDEControlPanel controlPanel;

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public UIDEPointDescGraph graph;

	[SerializeField]
	public Text titleText;

	[SerializeField]
	public Text frameGenText;

	[SerializeField]
	public RectTransform frameOptionGroup;

	[SerializeField]
	public UIButton optionButtonPrefab;

	[SerializeField]
	public UIButton protoButton;

	[SerializeField]
	public UIButton[] frameProtoButtons;

	private bool showFrameOption;

	private List<DysonFrame> frames;

	private StringBuilder sbw;

	private static string frameIconPre = "Dyson Sphere/Icons/frame-proto-icon-";

	protected override void _OnCreate()
	{
		// Reused text buffer that StringBuilderUtility.WriteKMG fills on each UpdateSelfInfo call
		// for frameGenText.
		sbw = new StringBuilder("          W", 16);
		graph._Create();
		// Builds the picker buttons, with data 0, 1 and 2 and icons frame-proto-icon-1 to -3. They
		// are stacked at y = -10, -70 and -130.
		int optionCount = 3;
		frameProtoButtons = new UIButton[optionCount];
		for (int i = 0; i < optionCount; i++)
		{
			UIButton button = Object.Instantiate(optionButtonPrefab, frameOptionGroup);
			button.data = i;
			button.GetComponent<RectTransform>().anchoredPosition = new Vector2(10f, -i * 60 - 10);
			button.transform.GetChild(0).GetComponent<Image>().sprite = Resources.Load<Sprite>(frameIconPre + (i + 1));
			frameProtoButtons[i] = button;
			button.gameObject.SetActive(value: true);
		}
		// Height is 3 * 50 + 4 * 10 = 190 for the three options.
		frameOptionGroup.sizeDelta = new Vector2(70f, optionCount * 50 + (optionCount + 1) * 10);
	}

	protected override void _OnDestroy()
	{
		graph._Destroy();
	}

	protected override bool _OnInit()
	{
		// Init succeeds only when data is a List<DysonFrame>; any other payload leaves frames null
		// and returns false.
		frames = data as List<DysonFrame>;
		graph._Init(null);
		graph.uiCamera = editor.uiCamera;
		if (frames != null)
		{
			SetTitleText();
		}
		return frames != null;
	}

	protected override void _OnFree()
	{
		graph._Free();
		frames = null;
	}

	protected override void _OnRegEvent()
	{
		protoButton.onClick += OnFrameProtoButtonClick;
		for (int i = 0; i < frameProtoButtons.Length; i++)
		{
			// Data is reset to the 0-based index that OnFrameOptionButtonClick receives.
			frameProtoButtons[i].data = i;
			frameProtoButtons[i].onClick += OnFrameOptionButtonClick;
		}
	}

	protected override void _OnUnregEvent()
	{
		protoButton.onClick -= OnFrameProtoButtonClick;
		for (int i = 0; i < frameProtoButtons.Length; i++)
		{
			frameProtoButtons[i].onClick -= OnFrameOptionButtonClick;
		}
	}

	protected override void _OnOpen()
	{
		graph._Open();
		showFrameOption = false;
		frameOptionGroup.gameObject.SetActive(value: false);
		if (frames != null)
		{
			UpdateSelfInfo();
		}
	}

	protected override void _OnClose()
	{
		graph._Close();
		showFrameOption = false;
		frameOptionGroup.gameObject.SetActive(value: false);
		// Freeing here clears frames, so UIDEInspector.SetInfo calls _Init before every _Open.
		_Free();
	}

	protected override void _OnUpdate()
	{
		UpdateSelfInfo();
		graph._Update();
	}

	protected override void _OnLateUpdate()
	{
	}

	public void SetTitleText()
	{
		List<int> layerIds = new List<int>();
		// Counts distinct layers. For example, frames on layers 1, 1 and 2 give 2 layers and 3
		// frames.
		foreach (DysonFrame frame in frames)
		{
			if (!layerIds.Contains(frame.layerId))
			{
				layerIds.Add(frame.layerId);
			}
		}
		titleText.text = string.Format("选中框架描述".Translate(), layerIds.Count, frames.Count);
	}

	public void UpdateSelfInfo()
	{
		if (frames == null)
		{
			return;
		}
		DysonSphere viewDysonSphere = editor.selection.viewDysonSphere;
		long genEnergy = 0L;
		float spSum = 0f;
		float spMaxSum = 0f;
		// Ends as the colour shared by all frames, or as a zero-alpha colour once any frame
		// differs; the button tint below treats zero alpha as mixed.
		Color32 color = frames[0].color;
		bool sameProto = true;
		int protoIndex;
		foreach (DysonFrame frame in frames)
		{
			// Example: spA + spB = 10 and 1000 per tick gives 10000. With dysonLumino 1.5, the
			// next step gives 15000, and the text shows 15000 * 60.
			genEnergy += (frame.spA + frame.spB) * Configs.freeMode.dysonFrameEnergyPerTick;
			spSum += frame.spA + frame.spB;
			spMaxSum += frame.spMax;
			int firstProto = frames[0].protoId - 1;
			int frameProto = frame.protoId - 1;
			// Turns false for good once any frame's protoId differs from the first frame's.
			sameProto &= frameProto == firstProto;
			color = (ColorEuqal(color, frame.color) ? frame.color : new Color32(0, 0, 0, 0));
		}
		genEnergy = (long)((float)genEnergy * viewDysonSphere.starData.dysonLumino + 0.5);
		// -1 marks a mixed selection, so no option button is highlighted.
		protoIndex = ((!sameProto) ? (-1) : (frames[0].protoId - 1));
		// The guard avoids dividing by zero when no frame has capacity; the graph is then told to
		// show nothing.
		if (spMaxSum > 0f)
		{
			float ratio = spSum / spMaxSum;
			graph.SetSPGraph(ratio, ratio, true);
		}
		else
		{
			graph.SetSPGraph(0f, 0f, false);
		}
		graph.SetSPText(spMaxSum, 0f, spSum);
		StringBuilderUtility.WriteKMG(sbw, 9, genEnergy * 60);
		frameGenText.text = sbw.ToString();
		// Highlights are refreshed only while the picker is visible.
		if (showFrameOption)
		{
			for (int i = 0; i < frameProtoButtons.Length; i++)
			{
				frameProtoButtons[i].highlighted = protoIndex >= 0 && protoIndex == i;
			}
		}
		// Tints with the shared frame colour at alpha 70, 140 and 70 for normal, hover and
		// pressed; a mixed selection falls back to white.
		protoButton.transitions[0].normalColor = ((color.a > 0) ? new Color32(color.r, color.g, color.b, 70) : new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 70));
		protoButton.transitions[0].mouseoverColor = ((color.a > 0) ? new Color32(color.r, color.g, color.b, 140) : new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 140));
		protoButton.transitions[0].pressedColor = ((color.a > 0) ? new Color32(color.r, color.g, color.b, 70) : new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, 70));
	}

	public bool ColorEuqal(Color32 c1, Color32 c2)
	{
		return c1.r == c2.r && c1.g == c2.g && c1.b == c2.b && c1.a == c2.a;
	}

	public void OnFrameProtoButtonClick(int obj)
	{
		showFrameOption = !showFrameOption;
		frameOptionGroup.gameObject.SetActive(showFrameOption);
	}

	public void OnFrameOptionButtonClick(int protoId)
	{
		foreach (DysonFrame frame in frames)
		{
			// Option index 0 maps to protoId nodeProtoCount, index 1 to nodeProtoCount + 1, and so
			// on.
			frame.protoId = protoId + DysonSphereSegmentRenderer.nodeProtoCount;
		}
		// The models are rebuilt so that the renderer picks up the new prototypes.
		editor.selection.viewDysonSphere.modelRenderer.RebuildModels();
	}
}
