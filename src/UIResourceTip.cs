/*
 * Shows a floating tip with a resource icon and count that follows a world position on screen. The
 * static Show writes into the single UIGame instance and stamps showTick with the current game
 * tick, so willShow is true only during that tick. After opening, the content stays hidden until
 * delay seconds pass. The tip smooths its screen position toward the projected point and closes
 * itself when that point falls behind the camera.
 */
using XGamingRuntime;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using System.Text;
using System.Diagnostics.CodeAnalysis;


public class UIResourceTip : ManualBehaviour
{
	/// <summary>
	/// -1 marks that no show is pending.
	/// </summary>
	public long showTick = -1L;

	public float delay = 0.6f;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public RectTransform contentGroup;

	[SerializeField]
	public Image resourceIcon;

	[SerializeField]
	public Text countText;

	private StringBuilder tmpsb;

	private Vector3 wpos;

	private float time;

	private Vector2 anchoredPos2;

	public bool willShow => GameMain.gameTick == showTick;

	public static void Show(Vector3 wpos, int resourceId, long count, float delay = 0.6f)
	{
		UIResourceTip resourceTip = UIRoot.instance.uiGame.resourceTip;
		resourceTip.SetResource(resourceId, count);
		resourceTip.wpos = wpos;
		resourceTip.showTick = GameMain.gameTick;
		resourceTip.delay = delay;
	}

	protected override void _OnCreate()
	{
		// Reusable buffer for WriteKMG, which formats counts into width 8, avoiding allocation
		// every call.
		tmpsb = new StringBuilder("          ", 12);
	}

	protected override void _OnDestroy()
	{
	}

	protected override bool _OnInit()
	{
		showTick = -1L;
		return true;
	}

	protected override void _OnFree()
	{
	}

	public void SetResource(int _protoId, long _count)
	{
		ItemProto itemProto = LDB.items.Select(_protoId);
		if (itemProto != null)
		{
			resourceIcon.sprite = itemProto.iconSprite;
		}
		else
		{
			resourceIcon.sprite = null;
		}
		// Counts of 999999999 and above show the localized infinite label instead of a number.
		if (_count < 999999999)
		{
			StringBuilderUtility.WriteKMG(tmpsb, 8, _count);
			countText.text = tmpsb.ToString();
		}
		else
		{
			countText.text = Localization.Translate("无限");
		}
	}

	protected override void _OnOpen()
	{
		time = 0f;
		anchoredPos2 = Vector2.zero;
	}

	protected override void _OnClose()
	{
		resourceIcon.sprite = null;
		countText.text = "";
		contentGroup.gameObject.SetActive(false);
	}

	protected override void _OnUpdate()
	{
		contentGroup.gameObject.SetActive(time > delay);
		Vector3 vector = GameCamera.main.WorldToScreenPoint(wpos);
		// A projected depth below 0.1 means the point is at or behind the camera, so the tip
		// closes. The rest of this update still runs.
		if (vector.z < 0.1f)
		{
			_Close();
		}
		if (UIRoot.ScreenPointIntoRect(vector, rectTrans.parent as RectTransform, out var localPoint))
		{
			// A zero stored position means this is the first placement since _OnOpen, so it snaps
			// rather than tweening from the origin.
			if (anchoredPos2.sqrMagnitude == 0f)
			{
				anchoredPos2 = localPoint;
			}
			else
			{
				anchoredPos2 = Lerp.Tween(anchoredPos2, localPoint, 12f);
			}
			localPoint = anchoredPos2;
			localPoint.x = Mathf.Round(localPoint.x);
			localPoint.y = Mathf.Round(localPoint.y);
			rectTrans.anchoredPosition = localPoint;
		}
		time += Time.deltaTime;
	}
}
