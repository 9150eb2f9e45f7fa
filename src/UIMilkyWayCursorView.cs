/*
 * Shows the info panel that follows the targeted cluster, or the hovered one when nothing is
 * targeted, at three detail levels: 0 shows the cluster code, 1 adds a top-player summary, 2 adds
 * a ranked list of up to ten rows. Levels 1 and 2 call LoadList, which takes the player list from
 * the cache or starts an async request; the result arrives through OnGetClusterPlayer, subscribed
 * in _OnInit and removed in _OnFree, which fills the texts and rows. The request flags carry state
 * across frames and are reset when the target index changes.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIMilkyWayCursorView : ManualBehaviour
{
	private MilkyWayData milkyWaydata;
	private MilkyWayCache milkyWayCache;
	[SerializeField]
	public GameObject view0;
	[SerializeField]
	public GameObject view1;
	[SerializeField]
	public GameObject view2;
	[SerializeField]
	public UIMilkyWay uiMilkyWay;
	[SerializeField]
	public RectTransform selfTrans;
	[SerializeField]
	public RectTransform usernameLabelRtView1;
	[SerializeField]
	public RectTransform usernameTextRtView1;
	[SerializeField]
	public RectTransform powerGenLabelRtView1;
	[SerializeField]
	public RectTransform powerGenTextRtView1;
	[SerializeField]
	public RectTransform peopleCntLabelRtView1;
	[SerializeField]
	public RectTransform peopleCntTextRtView1;
	[SerializeField]
	public RectTransform rtView1;
	[SerializeField]
	public RectTransform rtView2;
	[SerializeField]
	public RectTransform topLineRtView2;
	[SerializeField]
	public Text usernameLabelView1;
	[SerializeField]
	public Text usernameTextView1;
	[SerializeField]
	public Text powerGenLabelView1;
	[SerializeField]
	public Text powerGenTextView1;
	[SerializeField]
	public Text peopleCntLabelView1;
	[SerializeField]
	public Text peopleCntTextView1;
	[SerializeField]
	public Text seedTextView0;
	[SerializeField]
	public Text seedTextView1;
	[SerializeField]
	public Text seedTextView2;
	[SerializeField]
	public GameObject loadingObjView1;
	[SerializeField]
	public GameObject loadingObjView2;
	[SerializeField]
	public GameObject failTextView1;
	[SerializeField]
	public GameObject failTextView2;
	[SerializeField]
	public GameObject descView1;
	[SerializeField]
	public GameObject descView2;

	/// <summary>
	/// Row template copied by CreateClusterEntry; its row height also sizes the level-2 panel.
	/// </summary>
	[SerializeField]
	public UIMilkyWayClusterEntry oriEntry;
	public UIMilkyWayClusterEntry[] entries;

	/// <summary>
	/// Detail level, one of the Level constants; picks which of view0..view2 is active and whether
	/// the list is loaded.
	/// </summary>
	public int level;

	/// <summary>
	/// The values of level.
	/// </summary>
	public static class Level
	{
		public const int low = 0;
		public const int mid = 1;
		public const int high = 2;
	}

	private const int PIXEL_INTERVAL = 12;
	/// <summary>
	/// Last measured widths; the level-1 layout is redone only when a measurement differs.
	/// </summary>
	private int usernamePreferredWidth;
	private int powerGenPreferredWidth;
	private int peopleCntPreferredWidth;

	/// <summary>
	/// Level-2 panel height as authored, captured in _OnCreate and restored before each new list
	/// load.
	/// </summary>
	private float oriHeightView2;

	private bool listLoading;
	private bool listLoaded;
	private bool listLoadFailed;
	private int lastTarget;

	private StringBuilder sb;
	private int peopleNum;
	private ClusterPlayerData[] _playerList;

	/// <summary>
	/// Set when an async request could not be started; keeps the loading indicator shown and makes
	/// LoadList issue the request again.
	/// </summary>
	private bool delayRequest = false;
	private long selfClusterSeed = -1L; // Client cluster seed

	protected override void _OnCreate()
	{
		oriHeightView2 = rtView2.rect.height;
	}
	protected override void _OnDestroy()
	{
		oriHeightView2 = 0f;
	}
	protected override bool _OnInit()
	{
		milkyWaydata = DSPGame.milkyWayLogic.milkyWayData;
		milkyWayCache = DSPGame.milkyWayLogic.milkyWayCache;
		_playerList = new ClusterPlayerData[10];

		// Create entries
		entries[0].SetEntry(0);
		int entriesLen = entries.Length;

		// Slots left empty are filled with clones of oriEntry placed at their index.
		for (int i = 1; i < entriesLen; i++)
		{
			if (entries[i] == null) entries[i] = CreateClusterEntry(i);
			entries[i].RefreshValue();
		}

		usernamePreferredWidth = 0;
		powerGenPreferredWidth = 0;
		peopleCntPreferredWidth = 0;

		lastTarget = uiMilkyWay.curTargetClusterIndex;

		sb = new StringBuilder("         ", 12);

		DSPGame.milkyWayLogic.onGetClusterPlayer += this.OnGetClusterPlayer;
		return true;
	}


	protected override void _OnFree()
	{
		milkyWaydata = null;
		_playerList = null;
		usernamePreferredWidth = 0;
		powerGenPreferredWidth = 0;
		peopleCntPreferredWidth = 0;
		lastTarget = 0;
		DSPGame.milkyWayLogic.onGetClusterPlayer -= this.OnGetClusterPlayer;
	}
	protected override void _OnOpen()
	{
		level = 0;
		delayRequest = false;
		view0.SetActive(false);
		view1.SetActive(false);
		view2.SetActive(false);
		selfClusterSeed = -1L;

		if (!GameMain.isNull && !DSPGame.IsMenuDemo && GameMain.data != null) selfClusterSeed = GameMain.data.GetClusterSeedKey();
	}
	protected override void _OnClose()
	{
		level = 0;
		delayRequest = false;
		view0.SetActive(false);
		view1.SetActive(false);
		view2.SetActive(false);
	}
	protected override void _OnLateUpdate()
	{
		// A new target drops the loaded state so the next LoadList fetches that cluster's list.
		if (lastTarget != uiMilkyWay.curTargetClusterIndex)
		{
			ResetRequestList();
		}
		lastTarget = uiMilkyWay.curTargetClusterIndex;

		// Update peopleNum
		uiMilkyWay.GetCurTargetCluster(out ClusterData cluster);
		if (cluster.IsNull())
			uiMilkyWay.GetCurHoverCluster(out cluster);

		// Until a list arrives the count comes from the cluster data; afterwards it keeps the
		// value OnGetClusterPlayer may have raised.
		peopleNum = listLoaded ? peopleNum : cluster.num;
		if (cluster.IsNull()) return;

		// Update seedKey text
		long seedKey = cluster.seedKey;

		// Splits the seed into decimal fields. Example: 1234567842105 gives coefficient 12345,
		// star 678, section 42 and remainder 105; the remainder's hundreds digit is 1, so the text
		// ends "00012345-678-Z42-05", while a remainder below 100 gives "-A42" instead.
		int seedDensCoffRem = (int)(seedKey % 1000);
		int seedSection = (int)((seedKey / 1000) % 100);
		int seedStarId = (int)((seedKey / 100000) % 1000);
		int seedCoff = (int)(seedKey / 100000000);
		string seedText;

		if (seedDensCoffRem / 100 > 0)
			seedText = "星区".Translate() + " " + seedCoff.ToString("D8") + "-" + seedStarId + "-Z" + seedSection + "-" + (seedDensCoffRem % 100).ToString("00");
		else
			seedText = "星区".Translate() + " " + seedCoff.ToString("D8") + "-" + seedStarId + "-A" + seedSection;
		
		if (level == 0)
		{
			view0.SetActive(true);
			view1.SetActive(false);
			view2.SetActive(false);

			seedTextView0.text = seedText;
		}
		else if (level == 1)
		{
			view0.SetActive(false);
			view1.SetActive(true);
			view2.SetActive(false);

			seedTextView1.text = seedText;

			LoadList(seedKey);

			// While a retry is pending the loading indicator stays on and both the failure text
			// and the description stay hidden.
			loadingObjView1.SetActive(listLoading || delayRequest);
			failTextView1.SetActive(listLoadFailed && !delayRequest);
			descView1.SetActive(!listLoading && !listLoadFailed && listLoaded && !delayRequest);
		}
		else if (level == 2)
		{
			view0.SetActive(false);
			view1.SetActive(false);
			view2.SetActive(true);

			seedTextView2.text = seedText;

			LoadList(seedKey);

			float rectHeightView2 = 0f;
			// Height is the top line's offset plus height counted twice, plus one row, rounded;
			// each further player up to ten adds a row. Example: peopleNum 4 with 30 px rows adds
			// 90 px.
			rectHeightView2 += (topLineRtView2.anchoredPosition.y + topLineRtView2.rect.height) * 2f;
			rectHeightView2 += entries[0].entryRt.rect.height;
			rectHeightView2 = Mathf.Round(rectHeightView2);
			if (peopleNum > 1)
			{
				rectHeightView2 += ((peopleNum <= 10 ? peopleNum : 10) - 1) * oriEntry.entryRt.rect.height;
			}

			rtView2.sizeDelta = new Vector2(rtView2.rect.width, rectHeightView2);

			loadingObjView2.SetActive(listLoading || delayRequest);
			failTextView2.SetActive(listLoadFailed && !delayRequest);
			descView2.SetActive(!listLoading && !listLoadFailed && listLoaded && !delayRequest);
			
		}
		int usernamePreferredWidth_foo = Mathf.RoundToInt(usernameLabelView1.preferredWidth);
		int powerGenPreferredWidth_foo = Mathf.RoundToInt(powerGenLabelView1.preferredWidth);
		int peopleCntPreferredWidth_foo = Mathf.RoundToInt(peopleCntTextView1.preferredWidth);
		// The level-1 layout depends on these three text widths, so it is rebuilt only when one of
		// them changes.
		if (this.usernamePreferredWidth != usernamePreferredWidth_foo || this.powerGenPreferredWidth != powerGenPreferredWidth_foo || this.peopleCntPreferredWidth != peopleCntPreferredWidth_foo)
		{
			RefreshView1RectTransform();
			this.usernamePreferredWidth = usernamePreferredWidth_foo;
			this.powerGenPreferredWidth = powerGenPreferredWidth_foo;
			this.peopleCntPreferredWidth = peopleCntPreferredWidth_foo;
		}
	}

	private void OnGetClusterPlayer(long reqSeed)
	{
		uiMilkyWay.GetCurTargetCluster(out ClusterData curCluster);
		// Only the targeted cluster counts here, so a response for an older seed, or one while a
		// cluster is merely hovered, is discarded with the flags unchanged.
		if (curCluster.IsNull() || curCluster.seedKey != reqSeed) return; //seed switched! drop the useless data

		// Cleared first so players from an earlier cluster cannot be counted again.
		System.Array.Clear(_playerList, 0, _playerList.Length);
		milkyWayCache.GetClusterPlayerListBySeed(reqSeed, _playerList);

		int listCount = 0;
		// Counts every slot with a positive seed key across all ten slots.
		foreach (ClusterPlayerData seedKey in _playerList) if (seedKey.seedKey > 0) listCount++;

		if (listCount > 0)
		{
			int entriesLen = this.entries.Length;
			string p_name = _playerList[0].name;
			usernameTextView1.text = _playerList[0].isAnon != 0 ? "匿名".Translate() : p_name;
			// The first slot supplies the level-1 summary; its power is genCap times 60, written
			// by WriteKMG into the shared builder and suffixed "W".
			StringBuilderUtility.WriteKMG(sb, 8, _playerList[0].genCap * 60, true);
			powerGenTextView1.text = (sb.ToString() + "W").TrimStart(new char[] { });
			peopleNum = listCount > peopleNum ? listCount : peopleNum; // Real number from cached playerList may change, use server value (peopleNum) instead.
			peopleCntTextView1.text = peopleNum.ToString();

			// Rows below listCount take slot i's data and the rest are hidden, so a list of 3
			// shows rows 0 to 2.
			for (int i = 0; i < entriesLen; i++)
			{
				if (i < listCount)
				{
					entries[i].SetClusterData(_playerList[i].seedKey, _playerList[i].name, _playerList[i].genCap, _playerList[i].isAnon != 0);
					entries[i].RefreshValue();
					entries[i].gameObject.SetActive(true);
				}
				else entries[i].gameObject.SetActive(false);
			}
		}
		else
		{
			// An empty list counts as a failure, yet listLoaded is still set below, so no new
			// request starts unless delayRequest is set or the target changes.
			listLoadFailed = true;
		}

		listLoading = false;
		listLoaded = true;
	}

	private void LoadList(long seed)
	{
		// First load for this target: the panel returns to its authored height, then a cached list
		// is applied at once or an async request is started; if that cannot start, delayRequest is
		// set and this branch runs again next frame.
		if (!listLoaded && !listLoading)
		{
			rtView2.sizeDelta = new Vector2(rtView2.rect.width, oriHeightView2);
			if (milkyWayCache.IsClusterPlayerExist(seed))
			{
				OnGetClusterPlayer(seed);
			}
			else
			{
				bool succ = DSPGame.milkyWayLogic.AsyncGetClusterPlayerList(seed);
				if (succ)
					listLoading = true;
				else delayRequest = true;
			}
		}
		// A list arrived while delayRequest was still set, so the request is issued again: cached
		// data is applied directly, otherwise listLoaded is cleared while the async call is
		// pending.
		if (listLoaded && delayRequest)
		{
			rtView2.sizeDelta = new Vector2(rtView2.rect.width, oriHeightView2);
			delayRequest = false;
			listLoadFailed = false;

			if (milkyWayCache.IsClusterPlayerExist(seed))
			{
				OnGetClusterPlayer(seed);
				return;
			}
			else
			{
				bool succ = DSPGame.milkyWayLogic.AsyncGetClusterPlayerList(seed);
				if (succ)
				{
					listLoaded = false;
					listLoading = true;
				}
				else delayRequest = true;
			}
			return;
		}
	}


	public void UpdatePosition()
	{
		uiMilkyWay.GetCurTargetCluster(out ClusterData curCluster);
		if (curCluster.IsNull()) uiMilkyWay.GetCurHoverCluster(out curCluster);

		if (!curCluster.IsNull())
		{
			// At level 0 a highlighted cluster gets no panel; it is moved off-screen like one that
			// cannot be projected.
			if (uiMilkyWay.IsHighlightClusterSeed(curCluster.seedKey) && level == 0)
			{
				selfTrans.anchoredPosition = new Vector2(-3000f, -3000f);
				return;
			}

			Vector2 position = Vector2.zero;
			if (uiMilkyWay.WorldPointIntoScreen(curCluster.pos, out position))
			{
				selfTrans.anchoredPosition = new Vector2(Mathf.Round(position.x), Mathf.Round(position.y));
				return;
			}
		}
		selfTrans.anchoredPosition = new Vector2(-3000f, -3000f);
	}
	public UIMilkyWayClusterEntry CreateClusterEntry(int index)
	{
		UIMilkyWayClusterEntry entry = Instantiate(oriEntry, oriEntry.transform.parent);
		entry.SetEntry(index);
		entry.gameObject.SetActive(true);
		return entry;
	}
	public void RefreshView1RectTransform()
	{
		// Power text starts PIXEL_INTERVAL right of its label and the people-count label ends
		// PIXEL_INTERVAL left of its text; the username text follows its label the same way.
		float offsetXPowerGenTextRtView1 = powerGenLabelRtView1.anchoredPosition.x + powerGenLabelView1.preferredWidth + PIXEL_INTERVAL;
		float offsetXPeopleCntLabelRtView1 = peopleCntTextRtView1.anchoredPosition.x - peopleCntTextView1.preferredWidth - PIXEL_INTERVAL;
		usernameTextRtView1.anchoredPosition = new Vector2(usernameLabelRtView1.anchoredPosition.x + usernameLabelView1.preferredWidth + PIXEL_INTERVAL, usernameTextRtView1.anchoredPosition.y);
		powerGenTextRtView1.anchoredPosition = new Vector2(offsetXPowerGenTextRtView1, powerGenTextRtView1.anchoredPosition.y);
		peopleCntLabelRtView1.anchoredPosition = new Vector2(offsetXPeopleCntLabelRtView1, peopleCntLabelRtView1.anchoredPosition.y);
		// Width is the power text's right edge plus two gaps, minus the people-count label's
		// position, plus that label's own width.
		rtView1.sizeDelta = new Vector2((offsetXPowerGenTextRtView1 + powerGenTextRtView1.rect.width + PIXEL_INTERVAL*2) - offsetXPeopleCntLabelRtView1 + peopleCntLabelView1.preferredWidth, rtView1.rect.height);
	}

	/// <summary>
	/// Clears only the request flags; delayRequest and the rows already shown are left as they are.
	/// </summary>
	public void ResetRequestList()
	{
		listLoading = false;
		listLoaded = false;
		listLoadFailed = false;
	}
}
