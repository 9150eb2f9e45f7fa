/*
 * Drives the startup loading screen. A coroutine walks every prototype table, preloads each entry,
 * and records the meshes, materials, shaders and textures it touches in a shared static set.
 * Meanwhile Update animates the splash images and advances a shared clock. The coroutine keeps
 * waiting on IsSplashSolid, so heavy steps run only when no splash is mid-fade. It ends by
 * starting a menu demo game and waiting for the demo and the music. The static done flag makes
 * later instances skip preloading, Restart reruns only the demo tail, and once done Update fades
 * the canvas and deactivates the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class JalveVel : MonoBehaviour
{
	/// <summary>
	/// Static, so it outlives any single instance. It is set once the splash clock ends after
	/// loading and cleared by Restart. Start skips the whole preload while it is true.
	/// </summary>
	public static bool done;

	/// <summary>
	/// Set only at the end of PreloadThread, never by RestartThread, so it stays true after the
	/// first full preload.
	/// </summary>
	public static bool dbDone;

	public CanvasGroup canvas;

	public Text loadText;

	public Text stateText;

	public GameObject loadingBg;

	public GameObject progressGroup;

	public Image progressBar;

	public CanvasGroup languageSelectGroup;

	public NGPT.Tweener languageSelectTweener;

	public CanvasGroup[] splashes;

	/// <summary>
	/// Length in seconds of the splash sequence on the time clock. A value of zero makes OnEnable
	/// hide every splash.
	/// </summary>
	public float splashTime;

	/// <summary>
	/// Clock value at which Update holds time until a click or key press. Values of 0.1 or less
	/// disable the hold.
	/// </summary>
	public float waitTime;

	public bool clicked;

	public AnimationCurve[] splashAlphas;

	/// <summary>
	/// Stage callbacks: onLoad fires after login, onLoadHalf after model index 150, and
	/// onLoadWorkEnded once the demo and music are ready.
	/// </summary>
	public Action onLoad;

	public Action onLoadHalf;

	public Action onLoadWorkEnded;

	private int errorCnt;

	/// <summary>
	/// Means the loading work has ended while the splash may still be running. Update uses it to
	/// drop loadingBg in the last second, and Restart requires it.
	/// </summary>
	private bool willdone;

	/// <summary>
	/// Lets IsMenuDemoLoaded stop waiting even if the demo never reports that it loaded.
	/// </summary>
	public bool demoLoadError;

	/// <summary>
	/// Fraction from 0 to 1 that Update draws as the bar width; for example, 0.5 gives 112 of 224
	/// units.
	/// </summary>
	public float progress;

	/// <summary>
	/// Static set of every resource recorded during preload. Being a HashSet, an asset shared by
	/// many models is stored only once.
	/// </summary>
	public static HashSet<Object> loadedObjects;

	/// <summary>
	/// Range 0 to 3, because Random.Range excludes its upper bound. The coroutines map it to a demo
	/// id by negating index plus one and clamping at -3.
	/// </summary>
	public int random_scene_index;

	/// <summary>
	/// Public flag set from outside this class; IsMusicReached also passes once the clock exceeds
	/// 80 seconds.
	/// </summary>
	public bool musicReached;

	/// <summary>
	/// Splash clock advanced only by Update. Starting at -0.3 means the splash curves reach their
	/// zero sample 0.3 seconds after display.
	/// </summary>
	public float time = -0.3f;

	private void InvokeOnLoad()
	{
		if (onLoad != null)
		{
			onLoad();
		}
	}

	private void InvokeOnLoadHalf()
	{
		if (onLoadHalf != null)
		{
			onLoadHalf();
		}
	}

	private void InvokeOnLoadWorkEnded()
	{
		if (onLoadWorkEnded != null)
		{
			onLoadWorkEnded();
		}
	}

	private string errorReport = "";

	private HighStopwatch hs = new HighStopwatch();

	/// <summary>
	/// Zero when the set was never created.
	/// </summary>
	private int objCnt => loadedObjects?.Count ?? 0;

	/// <summary>
	/// Null objects are skipped, and nothing is recorded while loadedObjects is null.
	/// </summary>
	private static void SaveObject(Object obj)
	{
		if (!(obj == null) && loadedObjects != null)
		{
			loadedObjects.Add(obj);
		}
	}

	private void AddError(string error)
	{
		errorCnt++;
		// Builds numbered lines; for example, the second error appends "2. " plus the message and
		// a CRLF.
		errorReport = errorReport + errorCnt + ". " + error + "\r\n";
	}

	/// <summary>
	/// Records shared meshes from MeshFilters and SkinnedMeshRenderers, and every Renderer with its
	/// shared materials, including inactive children.
	/// </summary>
	private static void SaveGameObjectResources(GameObject go)
	{
		if (go == null)
		{
			return;
		}
		MeshFilter[] componentsInChildren = go.GetComponentsInChildren<MeshFilter>(includeInactive: true);
		foreach (MeshFilter filter in componentsInChildren)
		{
			SaveObject(filter.sharedMesh);
		}
		SkinnedMeshRenderer[] componentsInChildren2 = go.GetComponentsInChildren<SkinnedMeshRenderer>(includeInactive: true);
		foreach (SkinnedMeshRenderer smr in componentsInChildren2)
		{
			SaveObject(smr.sharedMesh);
		}
		Renderer[] componentsInChildren3 = go.GetComponentsInChildren<Renderer>(includeInactive: true);
		for (int i = 0; i < componentsInChildren3.Length; i++)
		{
			SaveObject(componentsInChildren3[i]);
			SaveMaterials(componentsInChildren3[i].sharedMaterials);
		}
	}

	private static void SaveMaterial(Material mat)
	{
		if (mat == null)
		{
			return;
		}
		// Texture property IDs are read first so each bound texture can be recorded in the loop
		// below.
		int[] texturePropertyNameIDs = mat.GetTexturePropertyNameIDs();
		SaveObject(mat);
		SaveObject(mat.shader);
		if (mat.passCount > 0)
		{
			// Calls SetPass on pass 0, 1 and so on, stopping at the first that returns true. The
			// body is empty because the work happens in the condition.
			for (int i = 0; i < mat.passCount && !mat.SetPass(i); i++)
			{
			}
		}
		for (int j = 0; j < texturePropertyNameIDs.Length; j++)
		{
			Texture texture = mat.GetTexture(texturePropertyNameIDs[j]);
			if (texture != null)
			{
				SaveObject(texture);
			}
		}
	}

	/// <summary>
	/// Applies the same per-material work as SaveMaterial to each entry, skipping null entries.
	/// </summary>
	private static void SaveMaterials(Material[] mats)
	{
		if (mats == null)
		{
			return;
		}
		for (int i = 0; i < mats.Length; i++)
		{
			Material material = mats[i];
			if (material == null)
			{
				continue;
			}
			int[] texturePropertyNameIDs = material.GetTexturePropertyNameIDs();
			SaveObject(material);
			SaveObject(material.shader);
			if (material.passCount > 0)
			{
				for (int j = 0; j < material.passCount && !material.SetPass(j); j++)
				{
				}
			}
			for (int k = 0; k < texturePropertyNameIDs.Length; k++)
			{
				Texture texture = material.GetTexture(texturePropertyNameIDs[k]);
				if (texture != null)
				{
					SaveObject(texture);
				}
			}
		}
	}

	/// <summary>
	/// Walks each inner array of materials with the same per-material work as SaveMaterial.
	/// </summary>
	private static void SaveMaterials(Material[][] mats)
	{
		if (mats == null)
		{
			return;
		}
		for (int i = 0; i < mats.Length; i++)
		{
			if (mats[i] == null)
			{
				return;
			}
			for (int j = 0; j < mats[i].Length; j++)
			{
				Material material = mats[i][j];
				if (material == null)
				{
					continue;
				}
				int[] texturePropertyNameIDs = material.GetTexturePropertyNameIDs();
				SaveObject(material);
				SaveObject(material.shader);
				if (material.passCount > 0)
				{
					for (int k = 0; k < material.passCount && !material.SetPass(k); k++)
					{
					}
				}
				for (int l = 0; l < texturePropertyNameIDs.Length; l++)
				{
					Texture texture = material.GetTexture(texturePropertyNameIDs[l]);
					if (texture != null)
					{
						SaveObject(texture);
					}
				}
			}
		}
	}

	private static void SaveMeshes(Mesh[] meshes)
	{
		if (meshes == null)
		{
			return;
		}
		for (int i = 0; i < meshes.Length; i++)
		{
			SaveObject(meshes[i]);
		}
	}

	/// <summary>
	/// Every instance starts the stopwatch and subscribes to language changes. Only an instance
	/// that finds done false resets loadedObjects and launches PreloadThread.
	/// </summary>
	private void Start()
	{
		hs.Begin();
		Localization.OnLanguageChange += OnLanguageChange;
		if (!done)
		{
			if (loadedObjects != null)
			{
				loadedObjects.Clear();
			}
			loadedObjects = new HashSet<Object>();
			random_scene_index = UnityEngine.Random.Range(0, 4);
			// While VersionPlayedCount for this version string is under 5, index 3 is forced,
			// which maps to demo id -3.
			if (DSPGame.VersionPlayedCount("0.10.28") < 5)
			{
				random_scene_index = 3;
			}
			StartCoroutine("PreloadThread");
			loadText.text = Localization.Translate("载入中");
		}
		// On newly created options the language picker appears fully visible. IsSplashSolid stays
		// false until the picker fades out, so loading pauses on that choice.
		if (GameOption.newlyCreated)
		{
			languageSelectGroup.gameObject.SetActive(value: true);
			languageSelectTweener.Play0To1();
			languageSelectTweener.normalizedTime = 1f;
		}
	}

	private void OnDestroy()
	{
		Localization.OnLanguageChange -= OnLanguageChange;
		PARTNER.Logout();
	}

	private void OnEnable()
	{
		// With splashTime zero there is no splash sequence, so every splash object is hidden. Each
		// splash alpha is still set to its curve value at 0.
		if (splashTime == 0f)
		{
			CanvasGroup[] array = splashes;
			for (int i = 0; i < array.Length; i++)
			{
				array[i].gameObject.SetActive(value: false);
			}
		}
		for (int j = 0; j < splashes.Length; j++)
		{
			splashes[j].alpha = splashAlphas[j].Evaluate(0f);
		}
	}

	/// <summary>
	/// Works only after a completed load, with both willdone and done true. It shows the loader
	/// again and reruns just the demo start, not the prototype preload.
	/// </summary>
	public void Restart()
	{
		if (willdone && done)
		{
			base.gameObject.SetActive(value: true);
			loadingBg.gameObject.SetActive(value: true);
			loadText.text = Localization.Translate("载入中");
			canvas.alpha = 1f;
			done = false;
			willdone = false;
			random_scene_index = UnityEngine.Random.Range(0, 4);
			if (DSPGame.VersionPlayedCount("0.10.28") < 5)
			{
				random_scene_index = 3;
			}
			StartCoroutine("RestartThread");
		}
	}

	private IEnumerator PreloadThread()
	{
		progress = 0f;
		musicReached = false;
		stateText.text = Localization.Translate("初始化");
		// Each WaitUntil(IsSplashSolid) ends the frame and resumes only when the picker is gone,
		// the clock has reached 4, and no splash is mid-fade.
		yield return new WaitUntil(IsSplashSolid);
		if (!SteamManager.Initialized)
		{
			Application.Quit();
		}
		PARTNER.Login(PARTNER.UserLogin);
		progress = 0.02f;
		stateText.text = Localization.Translate("登陆中");
		// Waits for PARTNER.logined. The result only picks the status text, so a null account
		// still continues loading.
		yield return new WaitUntil(IsLogined);
		progress = 0.03f;
		stateText.text = (AccountData.me.isNull ? Localization.Translate("登陆失败") : Localization.Translate("登陆成功"));
		yield return new WaitForSeconds(0.3f);
		stateText.text = Localization.Translate("初始化");
		InvokeOnLoad();
		RandomTable.Init();
		progress = 0.05f;
		DSPGame.achievementSystem.Start();
		DSPGame.propertySystem.Start();
		yield return new WaitUntil(IsSplashSolid);
		DSPGame.milkyWayWebClient.started = true;
		yield return new WaitUntil(IsSplashSolid);
		yield return new WaitUntil(IsSplashSolid);
		yield return new WaitUntil(IsSplashSolid);
		stateText.text = Localization.Translate("加载星球");
		yield return new WaitUntil(IsSplashSolid);
		// themeIds is filled with every theme ID before any theme is preloaded.
		ThemeProto[] themeArr = LDB.themes.dataArray;
		ThemeProto.themeIds = new int[themeArr.Length];
		for (int j = 0; j < themeArr.Length; j++)
		{
			ThemeProto.themeIds[j] = themeArr[j].ID;
		}
		for (int k = 0; k < themeArr.Length; k++)
		{
			themeArr[k].Preload();
			SaveMaterials(themeArr[k].terrainMat);
			SaveMaterials(themeArr[k].oceanMat);
			SaveMaterials(themeArr[k].atmosMat);
			SaveMaterials(themeArr[k].nephogramMat);
			SaveMaterials(themeArr[k].cloudMat);
			SaveMaterials(themeArr[k].lowMat);
			SaveMaterials(themeArr[k].thumbMat);
			SaveMaterials(themeArr[k].minimapMat);
			yield return new WaitUntil(IsSplashSolid);
		}
		progress = 0.1f;
		stateText.text = Localization.Translate("加载模型");
		yield return new WaitUntil(IsSplashSolid);
		ModelProto[] modelArr = LDB.models.dataArray;
		int mlen = modelArr.Length;
		for (int i2 = 0; i2 < mlen; i2++)
		{
			modelArr[i2].Preload();
			PrefabDesc prefabDesc = modelArr[i2].prefabDesc;
			SaveGameObjectResources(prefabDesc.prefab);
			SaveGameObjectResources(prefabDesc.colliderPrefab);
			SaveObject(prefabDesc.mesh);
			SaveMeshes(prefabDesc.meshes);
			SaveObject(prefabDesc.meshCollider);
			SaveMaterials(prefabDesc.materials);
			SaveMeshes(prefabDesc.lodMeshes);
			SaveMaterials(prefabDesc.lodMaterials);
			stateText.text = Localization.Translate("加载模型") + "  " + ((float)(i2 + 1) / (float)modelArr.Length).ToString("0%");
			// Fires once, after model index 150. With 150 or fewer models it never fires.
			if (i2 == 150)
			{
				InvokeOnLoadHalf();
			}
			yield return new WaitUntil(IsSplashSolid);
			// Models fill the band from 0.1 to 0.8; for example, with 400 models, index 200 gives
			// 0.1 + 0.5 * 0.7 = 0.45.
			progress = 0.1f + (float)i2 / (float)mlen * 0.7f;
		}
		progress = 0.8f;
		stateText.text = Localization.Translate("加载植被");
		yield return new WaitUntil(IsSplashSolid);
		VegeProto[] vegeArr = LDB.veges.dataArray;
		for (int num = 0; num < vegeArr.Length; num++)
		{
			vegeArr[num].Preload();
		}
		progress = 0.81f;
		stateText.text = Localization.Translate("加载矿物");
		yield return new WaitUntil(IsSplashSolid);
		VeinProto[] veinArr = LDB.veins.dataArray;
		for (int l = 0; l < veinArr.Length; l++)
		{
			veinArr[l].Preload();
		}
		progress = 0.82f;
		stateText.text = Localization.Translate("加载物品");
		yield return new WaitUntil(IsSplashSolid);
		ItemProto[] itemArr = LDB.items.dataArray;
		// A fresh 12000-entry lookup is created before the items preload with their indexes.
		ItemProto.itemProtoById = new ItemProto[12000];
		for (int n = 0; n < itemArr.Length; n++)
		{
			itemArr[n].Preload(n);
		}
		EnemyProto[] enemyArr = LDB.enemies.dataArray;
		for (int num2 = 0; num2 < enemyArr.Length; num2++)
		{
			enemyArr[num2].Preload();
		}
		FleetProto[] fleetArr = LDB.fleets.dataArray;
		for (int num3 = 0; num3 < fleetArr.Length; num3++)
		{
			fleetArr[num3].Preload();
		}
		progress = 0.84f;
		stateText.text = Localization.Translate("加载公式");
		yield return new WaitUntil(IsSplashSolid);
		RecipeProto[] recipeArr = LDB.recipes.dataArray;
		for (int m = 0; m < recipeArr.Length; m++)
		{
			recipeArr[m].Preload(m);
		}
		progress = 0.85f;
		stateText.text = Localization.Translate("加载科技");
		yield return new WaitUntil(IsSplashSolid);
		TechProto[] techArr = LDB.techs.dataArray;
		for (int num4 = 0; num4 < techArr.Length; num4++)
		{
			techArr[num4].Preload();
		}
		yield return new WaitUntil(IsSplashSolid);
		// These static initializers run after the item, enemy, fleet, recipe and tech preloads
		// above, and before the second tech pass below.
		ItemProto.InitFuelNeeds();
		ItemProto.InitTurretNeeds();
		ItemProto.InitFluids();
		ItemProto.InitTurrets();
		ItemProto.InitEnemyDropTables();
		ItemProto.InitItemIds();
		ItemProto.InitItemIndices();
		ItemProto.InitMechaMaterials();
		ItemProto.InitFighterIndices();
		ModelProto.InitMaxModelIndex();
		ModelProto.InitModelIndices();
		ModelProto.InitModelOrders();
		RecipeProto.InitFractionatorNeeds();
		RaycastLogic.LoadStatic();
		stateText.text = Localization.Translate("加载科技");
		yield return new WaitUntil(IsSplashSolid);
		for (int num5 = 0; num5 < techArr.Length; num5++)
		{
			techArr[num5].Preload2();
		}
		SignalProto[] signalArr = LDB.signals.dataArray;
		for (int num6 = 0; num6 < signalArr.Length; num6++)
		{
			signalArr[num6].Preload();
		}
		progress = 0.86f;
		stateText.text = Localization.Translate("加载音效");
		yield return new WaitUntil(IsSplashSolid);
		AudioProto[] audioArr = LDB.audios.dataArray;
		for (int num7 = 0; num7 < audioArr.Length; num7++)
		{
			audioArr[num7].Preload();
		}
		AudioData.LoadStatic();
		MIDIProto[] midiArr = LDB.MIDIs.dataArray;
		for (int num8 = 0; num8 < midiArr.Length; num8++)
		{
			midiArr[num8].Preload();
		}
		progress = 0.87f;
		AdvisorTipProto[] atipArr = LDB.advisorTips.dataArray;
		for (int num9 = 0; num9 < atipArr.Length; num9++)
		{
			atipArr[num9].Preload();
		}
		progress = 0.88f;
		stateText.text = Localization.Translate("加载特效");
		yield return new WaitUntil(IsSplashSolid);
		EffectEmitterProto[] ecArray = LDB.effectEmitters.dataArray;
		foreach (EffectEmitterProto obj in ecArray)
		{
			obj.Preload();
		}
		progress = 0.89f;
		VFEffectEmitter.Init();
		stateText.text = Localization.Translate("加载戴森球");
		yield return new WaitUntil(IsSplashSolid);
		// 29/32 is about 0.906. Later steps move in thirty-seconds: 15/16 (30/32), then 31/32.
		progress = 29f / 32f;
		DysonSphereSegmentRenderer.LoadStatic();
		SaveMeshes(DysonSphereSegmentRenderer.protoMeshes);
		SaveMaterials(DysonSphereSegmentRenderer.protoMats);
		stateText.text = Localization.Translate("加载其他资源");
		yield return new WaitUntil(IsSplashSolid);
		PromptProto[] promptArr = LDB.prompts.dataArray;
		for (int num10 = 0; num10 < promptArr.Length; num10++)
		{
			// Replaces each prompt's text with the translation of its Text key.
			promptArr[num10].text = Localization.Translate(promptArr[num10].Text);
		}
		TutorialProto[] tutorials = LDB.tutorial.dataArray;
		foreach (TutorialProto obj2 in tutorials)
		{
			obj2.Preload();
		}
		AchievementProto[] achievements = LDB.achievements.dataArray;
		foreach (AchievementProto obj3 in achievements)
		{
			obj3.Preload();
		}
		MilestoneProto[] milestones = LDB.milestones.dataArray;
		foreach (MilestoneProto obj4 in milestones)
		{
			obj4.Preload();
		}
		JournalPatternProto[] jps = LDB.journalPatterns.dataArray;
		foreach (JournalPatternProto obj5 in jps)
		{
			obj5.Preload();
		}
		DoodadProto[] doodads = LDB.doodads.dataArray;
		foreach (DoodadProto obj6 in doodads)
		{
			obj6.Preload();
		}
		DoodadProto.InitMaxProtoId();
		CosmicMessageProto.InitMaxProtoId();
		progress = 15f / 16f;
		// Materials and fonts in the global preload lists go through SaveMaterial; for a font, its
		// material is used.
		AssetList[] preloadLists = GlobalObject.preloadLists;
		if (preloadLists != null)
		{
			foreach (AssetList al in preloadLists)
			{
				foreach (Object asset in al.Assets)
				{
					if (asset is Material)
					{
						SaveMaterial(asset as Material);
					}
					if (asset is Font)
					{
						SaveMaterial((asset as Font).material);
					}
				}
			}
		}
		stateText.text = Localization.Translate("即将进入游戏");
		// Indexes 0, 1, 2 and 3 give -1, -2, -3 and -4. The clamp turns -4 into -3, so indexes 2
		// and 3 load the same demo.
		int demoProtoId = -(random_scene_index + 1);
		if (demoProtoId < -3)
		{
			demoProtoId = -3;
		}
		DSPGame.StartDemoGame(demoProtoId);
		progress = 31f / 32f;
		// Also passes when demoLoadError is set.
		yield return new WaitUntil(IsMenuDemoLoaded);
		progress = 1f;
		yield return new WaitUntil(IsMusicReached);
		InvokeOnLoadWorkEnded();
		// willdone marks the work as finished while the splash may still run; done waits until the
		// clock reaches splashTime.
		willdone = true;
		yield return new WaitUntil(IsSplashEnd);
		done = true;
		dbDone = true;
		progressGroup.SetActive(value: false);
		stateText.text = "";
		// Elapsed time since hs.Begin in Start, logged together with the count of recorded
		// resources.
		double duration = hs.duration;
		if (PARTNER.XGPWORKS)
		{
			XGPX.ShowGamePreviewMessageBox();
		}
		if (string.IsNullOrEmpty(errorReport))
		{
			Debug.Log(Localization.Translate("全部预加载") + objCnt + Localization.Translate("个对象") + duration.ToString("0.00") + " s");
		}
		else
		{
			// When any error was recorded, a warning carries the error count and the numbered
			// errorReport.
			Debug.LogWarning(Localization.Translate("资源预加载") + objCnt + Localization.Translate("个对象") + duration.ToString("0.00") + Localization.Translate("发现") + errorCnt + Localization.Translate("个错误") + "\r\n\r\n" + errorReport);
		}
		GC.Collect();
	}

	/// <summary>
	/// Shortened load used by Restart. It skips login and prototypes, fires onLoad, starts a demo,
	/// and waits on the same demo, music and splash gates. dbDone is left unchanged.
	/// </summary>
	private IEnumerator RestartThread()
	{
		musicReached = false;
		stateText.text = "";
		yield return 0;
		InvokeOnLoad();
		yield return 0;
		int demoProtoId = -(random_scene_index + 1);
		if (demoProtoId < -3)
		{
			demoProtoId = -3;
		}
		DSPGame.StartDemoGame(demoProtoId);
		yield return new WaitUntil(IsMenuDemoLoaded);
		yield return new WaitUntil(IsMusicReached);
		InvokeOnLoadWorkEnded();
		willdone = true;
		yield return new WaitUntil(IsSplashEnd);
		done = true;
		GC.Collect();
	}

	private bool IsLogined()
	{
		return PARTNER.logined;
	}

	private bool IsSplashSolid()
	{
		// A visible language picker blocks loading. Otherwise nothing passes before 4 seconds and
		// everything passes after splashTime. In between, it passes only while each splash is
		// fully shown or fully hidden (alpha at least 0.999 or at most 0.001).
		if (languageSelectGroup.alpha > 0.001f && languageSelectGroup.gameObject.activeSelf)
		{
			return false;
		}
		if (time < 4f)
		{
			return false;
		}
		if (time > splashTime)
		{
			return true;
		}
		// Loops by the length of splashAlphas but indexes splashes, so the two arrays must match
		// in length.
		for (int i = 0; i < splashAlphas.Length; i++)
		{
			if (splashes[i].alpha < 0.999f && splashes[i].alpha > 0.001f)
			{
				return false;
			}
		}
		return true;
	}

	private bool IsSplashEnd()
	{
		return time >= splashTime;
	}

	private bool IsMenuDemoLoaded()
	{
		return DSPGame.MenuDemoLoaded || demoLoadError;
	}

	private bool IsMusicReached()
	{
		return musicReached || time > 80f;
	}

	private void Update()
	{
		// Bar width is 224 times progress, at a fixed height of 7.
		progressBar.rectTransform.sizeDelta = new Vector2(224f * progress, 7f);
		if (languageSelectGroup.gameObject.activeSelf)
		{
			// The picker is deactivated once Play1To0 has faded it out, meaning the tweener is no
			// longer forward. While the picker is active, the splash clock does not advance.
			if (languageSelectGroup.alpha < 0.001f && !languageSelectTweener.isForward)
			{
				languageSelectGroup.gameObject.SetActive(value: false);
			}
		}
		else
		{
			if (time >= splashTime)
			{
				CanvasGroup[] array = splashes;
				for (int i = 0; i < array.Length; i++)
				{
					array[i].gameObject.SetActive(value: false);
				}
			}
			else
			{
				for (int j = 0; j < splashes.Length; j++)
				{
					// Each splash alpha comes from its curve at normalized time; for example, time
					// 3 with splashTime 6 samples the curve at 0.5.
					splashes[j].alpha = splashAlphas[j].Evaluate(time / splashTime);
				}
			}
			// In the last second of the splash, once the work has finished but done is not yet
			// set, the loading background is hidden.
			if (time < splashTime && time > splashTime - 1f && willdone && !done)
			{
				loadingBg.SetActive(value: false);
			}
			if (done && time >= splashTime)
			{
				loadText.text = "";
				stateText.text = "";
				// Fades the canvas by about one unit of alpha per second, letting input through
				// once alpha drops under 0.3. At zero the object deactivates and returns before
				// the clock advances.
				canvas.alpha -= Time.deltaTime;
				if (canvas.alpha < 0.3f)
				{
					canvas.blocksRaycasts = false;
				}
				else
				{
					canvas.blocksRaycasts = true;
				}
				if (canvas.alpha <= 0f)
				{
					base.gameObject.SetActive(value: false);
					return;
				}
			}
			else
			{
				canvas.alpha = 1f;
				canvas.blocksRaycasts = true;
			}
			// Capping the step at 0.2 seconds keeps one long frame from skipping splash stages.
			time += Mathf.Min(Time.deltaTime, 0.2f);
			// Past waitTime the clock is pinned there until a mouse button or any key sets
			// clicked. A waitTime of 0.1 or less disables this.
			if (time > waitTime && !clicked && waitTime > 0.1f)
			{
				time = waitTime;
				if (Input.GetMouseButton(0))
				{
					clicked = true;
				}
				if (Input.GetMouseButton(1))
				{
					clicked = true;
				}
				if (Input.anyKey)
				{
					clicked = true;
				}
			}
		}
	}

	/// <summary>
	/// Static release step that frees every model prototype and the Dyson sphere segment renderer
	/// statics. It does not clear loadedObjects.
	/// </summary>
	public static void Free()
	{
		ModelProto[] array = LDB.models.dataArray;
		for (int i = 0; i < array.Length; i++)
		{
			array[i].Free();
		}
		DysonSphereSegmentRenderer.FreeStatic();
	}

	public void SelectLanguageZHCN()
	{
		SelectLanguage(2052);
	}

	public void SelectLanguageENUS()
	{
		SelectLanguage(1033);
	}

	/// <summary>
	/// Stores the LCID in the global options, applies them, and fades the picker out. The two
	/// buttons pass 2052 and 1033.
	/// </summary>
	public void SelectLanguage(int lcId)
	{
		DSPGame.globalOption.languageLCID = lcId;
		DSPGame.globalOption.Apply();
		languageSelectTweener.Play1To0();
	}

	/// <summary>
	/// Subscribed in Start so the loading label follows a language switch.
	/// </summary>
	public void OnLanguageChange()
	{
		loadText.text = Localization.Translate("载入中");
	}
}
