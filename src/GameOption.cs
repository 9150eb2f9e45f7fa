/*
 * Holds the player's settings for video, audio, gameplay, key overrides and language, and moves
 * them between an XML file, defaults and the running game. LoadGlobal reads the file at
 * GameConfig.gameXMLOptionPath through ImportXML, which starts from SetDefault so that any element
 * that is absent keeps its default. If the file is missing, unreadable or has the wrong version,
 * the defaults are kept and the static newlyCreated flag is raised. Apply clamps the values and
 * pushes them into engine and game statics, then writes the file back through SaveGlobal and
 * ExportXML. The two 256-slot key arrays must exist before a Control section is imported or
 * exported; InitKeys creates them.
 */
using System;
using System.IO;
using System.Xml;
using UnityEngine;

public struct GameOption
{
	/// <summary>
	/// Static, so it is shared by every GameOption value. It is set to true when the settings fall
	/// back to defaults, and nothing in this struct sets it back to false.
	/// </summary>
	public static bool newlyCreated;

	public Resolution resolution;

	public bool fullscreen;

	public bool vSync;

	public int maxFps;

	public bool ssao;

	public int msaa;

	public bool fxaa;

	public bool terrainShadow;

	public float dof;

	public int nephogram;

	public int cloud;

	public int wreckageLimit;

	public bool dithering;

	public float audioVolume;

	public float soundVolume;

	public float combatVolume;

	public float alertVolume;

	public float ambientVolume;

	public float musicVolume;

	public float dfAttackAlertVolume;

	public float mechaAlertVolume;

	public int autoSaveTime;

	public float camRotSensX;

	public float camRotSensY;

	public float camZoomSens;

	public int buildingWarningMask;

	public bool showTechQueue;

	public bool buildTargetAutoMove;

	public int buildingViewMode;

	public int uiLayoutHeight;

	public bool showDemolishContainerQuery;

	public int threadCount;

	public bool milkyWayActivated;

	public EUploadDataToMilkyWay dataUploadToMilkyWay;

	/// <summary>
	/// Indexed by key id, with 256 slots. Slots for which IsNull is true carry no override and are
	/// skipped by ExportXML and the validation in ImportXML.
	/// </summary>
	public CombineKey[] overrideKeys;

	/// <summary>
	/// Set to true for a slot whose imported override was reset because its builtin key rejected
	/// it.
	/// </summary>
	public bool[] overrideKeysChanged;

	public int languageLCID;

	public int tipLevel;

	public bool advisorTips;

	public bool openCg;

	/// <summary>
	/// ImportXML compares against the literal 6 and ExportXML writes the literal 6, not this
	/// constant, so a version change has to touch both places.
	/// </summary>
	private const int CURR_VERSION = 6;

	/// <summary>
	/// Graphics defaults must run before gameplay defaults because uiLayoutHeight is derived from
	/// resolution.height. InitKeys only allocates missing arrays, so existing key overrides survive
	/// this call.
	/// </summary>
	public void SetDefault()
	{
		SetDefaultGraphic();
		SetDefaultAudio();
		SetDefaultGameplay();
		InitKeys();
		SetDefaultMisc();
	}

	public void SetDefaultGraphic()
	{
		Resolution[] resolutions = Screen.resolutions;
		if (resolutions != null && resolutions.Length > 0)
		{
			// Widens entries in this local array so that width is never below height; the choice
			// made below sees these widened values.
			for (int i = resolutions.Length - 1; i >= 0; i--)
			{
				if (resolutions[i].width < resolutions[i].height)
				{
					resolutions[i].width = resolutions[i].height;
				}
			}
			bool flag = false;
			// Scans from the end and picks the last listed entry whose height is at most 1440. For
			// example, heights 720, 1080, 2160 give 1080. If every height is above 1440, the last
			// entry is used.
			for (int num = resolutions.Length - 1; num >= 0; num--)
			{
				if (resolutions[num].height <= 1440)
				{
					resolution = resolutions[num];
					flag = true;
					break;
				}
			}
			if (!flag)
			{
				resolution = resolutions[resolutions.Length - 1];
			}
		}
		else
		{
			// With no resolution list, falls back to 1280x720 at 60 and raises an assertion.
			resolution = default(Resolution);
			resolution.width = 1280;
			resolution.height = 720;
			resolution.refreshRate = 60;
			Assert.CannotBeReached("Screen has no resolution list");
		}
		fullscreen = true;
		vSync = false;
		maxFps = 60;
		ssao = false;
		msaa = 4;
		fxaa = true;
		terrainShadow = false;
		dof = 1f;
		nephogram = 2;
		cloud = 2;
		wreckageLimit = 500;
		dithering = true;
	}

	public void SetDefaultAudio()
	{
		audioVolume = 0.4f;
		soundVolume = 0.95f;
		combatVolume = 0.4f;
		ambientVolume = 0.9f;
		musicVolume = 0.65f;
		dfAttackAlertVolume = 0.95f;
		mechaAlertVolume = 0.95f;
	}

	public void SetDefaultGameplay()
	{
		autoSaveTime = 480;
		camRotSensX = 1f;
		camRotSensY = 1f;
		camZoomSens = 1f;
		buildingWarningMask = int.MaxValue;
		showTechQueue = true;
		buildTargetAutoMove = true;
		buildingViewMode = 1;
		// The UI reference height follows the screen height, clamped to 900..1080. For example,
		// 720 gives 900, 1000 stays 1000, and 1440 gives 1080.
		uiLayoutHeight = resolution.height;
		if (uiLayoutHeight < 900)
		{
			uiLayoutHeight = 900;
		}
		else if (uiLayoutHeight > 1080)
		{
			uiLayoutHeight = 1080;
		}
		showDemolishContainerQuery = true;
		threadCount = 0;
		milkyWayActivated = true;
		dataUploadToMilkyWay = EUploadDataToMilkyWay.Normal;
	}

	public void InitKeys()
	{
		// The 256-slot size is repeated in FreeKeys, SetDefaultKeys, ImportXML and Apply; all of
		// them must agree.
		int num = 256;
		if (overrideKeys == null)
		{
			overrideKeys = new CombineKey[num];
		}
		if (overrideKeysChanged == null)
		{
			overrideKeysChanged = new bool[num];
		}
	}

	/// <summary>
	/// Clears both arrays and drops them. Until InitKeys runs again, ImportXML's Control section
	/// and ExportXML would dereference null.
	/// </summary>
	public void FreeKeys()
	{
		int num = 256;
		if (overrideKeys != null)
		{
			Array.Clear(overrideKeys, 0, num);
			overrideKeys = null;
		}
		if (overrideKeysChanged != null)
		{
			Array.Clear(overrideKeysChanged, 0, num);
			overrideKeysChanged = null;
		}
	}

	/// <summary>
	/// Clears overrides in place and keeps the arrays allocated, unlike FreeKeys.
	/// </summary>
	public void SetDefaultKeys()
	{
		int num = 256;
		if (overrideKeys != null)
		{
			Array.Clear(overrideKeys, 0, num);
		}
		if (overrideKeysChanged != null)
		{
			Array.Clear(overrideKeysChanged, 0, num);
		}
	}

	public void SetDefaultMisc()
	{
		// 2052 and 1033 are the Windows LCIDs for Simplified Chinese and US English. Any Chinese
		// system language maps to 2052, and every other language maps to 1033.
		if (Application.systemLanguage == SystemLanguage.Chinese || Application.systemLanguage == SystemLanguage.ChineseSimplified || Application.systemLanguage == SystemLanguage.ChineseTraditional)
		{
			languageLCID = 2052;
		}
		else
		{
			languageLCID = 1033;
		}
		tipLevel = 2;
		advisorTips = true;
		openCg = true;
	}

	public void ImportXML(string xmlPath)
	{
		// Defaults come first, so every element the file omits, and every section that is skipped,
		// keeps its default value.
		SetDefault();
		XmlDocument xmlDocument = new XmlDocument();
		// With no resolver, external entities and DTDs are not fetched while loading. Load throws
		// on a missing or malformed file, and LoadGlobal catches that.
		xmlDocument.XmlResolver = null;
		xmlDocument.Load(xmlPath);
		XmlNode xmlNode = xmlDocument.SelectSingleNode("Options");
		XmlNode xmlNode2 = null;
		XmlNode xmlNode3 = null;
		if (xmlNode != null)
		{
			xmlNode2 = xmlNode.SelectSingleNode("CurrentVersion");
			int num = 0;
			if (xmlNode2 != null)
			{
				xmlNode3 = xmlNode2.SelectSingleNode("VersionNumber");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out num);
				}
			}
			// Any version other than 6, including a missing or unparsed number, returns with all
			// defaults and logs a message.
			if (num != 6)
			{
				newlyCreated = true;
				Debug.Log((object)"设置文件版本无效，恢复所有设置为默认值");
				return;
			}
			xmlNode2 = xmlNode.SelectSingleNode("Video");
			if (xmlNode2 != null)
			{
				xmlNode3 = xmlNode2.SelectSingleNode("ResolutionWidth");
				if (xmlNode3 != null)
				{
					// The initializer never reaches resolution.width: an out argument is always
					// assigned by the callee, so the stored value is whatever
					// StringConversion.ToInt produces.
					int value = 1280;
					StringConversion.ToInt(xmlNode3.InnerText, out value);
					resolution.width = value;
				}
				xmlNode3 = xmlNode2.SelectSingleNode("ResolutionHeight");
				if (xmlNode3 != null)
				{
					int value2 = 720;
					StringConversion.ToInt(xmlNode3.InnerText, out value2);
					resolution.height = value2;
				}
				xmlNode3 = xmlNode2.SelectSingleNode("ResolutionRefreshRate");
				if (xmlNode3 != null)
				{
					int refreshRate = 60;
					StringConversion.ToInt(xmlNode3.InnerText, out refreshRate);
					resolution.refreshRate = refreshRate;
				}
				xmlNode3 = xmlNode2.SelectSingleNode("Fullscreen");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out fullscreen);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("VerticalSynchronization");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out vSync);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("MaxFPS");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out maxFps);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("SSAO");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out ssao);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("MSAA");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out msaa);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("FXAA");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out fxaa);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("PlanetSurfaceShadow");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out terrainShadow);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("PlanetaryAtmosphereBlur");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out dof);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("Nephogram");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out nephogram);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("CloudParticle");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out cloud);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("WreckageLimit");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out wreckageLimit);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("Dithering");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out dithering);
				}
			}
			xmlNode2 = xmlNode.SelectSingleNode("Audio");
			if (xmlNode2 != null)
			{
				xmlNode3 = xmlNode2.SelectSingleNode("GameMainVolume");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out audioVolume);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("SoundEffectVolume");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out soundVolume);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("CombatSoundEffectVolume");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out combatVolume);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("AmbientSoundEffectVolume");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out ambientVolume);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("MusicVolume");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out musicVolume);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("DFAttackAlertVolume");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out dfAttackAlertVolume);
				}
				else
				{
					// If this element is absent, the alert volume copies the soundVolume just read
					// from the file rather than keeping the 0.95 default. That is why
					// SoundEffectVolume is read first.
					dfAttackAlertVolume = soundVolume;
				}
				xmlNode3 = xmlNode2.SelectSingleNode("MechaAlertVolume");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out mechaAlertVolume);
				}
				else
				{
					mechaAlertVolume = soundVolume;
				}
			}
			xmlNode2 = xmlNode.SelectSingleNode("Gameplay");
			if (xmlNode2 != null)
			{
				xmlNode3 = xmlNode2.SelectSingleNode("AutosavingInterval");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out autoSaveTime);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("CameraRotationSensitivityX");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out camRotSensX);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("CameraRotationSensitivityY");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out camRotSensY);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("CameraZoomSensitivity");
				if (xmlNode3 != null)
				{
					StringConversion.ToFloat(xmlNode3.InnerText, out camZoomSens);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("BuildingWarnMask");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out buildingWarningMask);
					// This is the older element name. 2147482624 is 0x7FFFFC00, so bits 10 through
					// 30 are forced on and only the low 10 bits come from the file. The newer
					// BuildingWarningMask below, when present, overwrites this result.
					buildingWarningMask |= 2147482624;
				}
				xmlNode3 = xmlNode2.SelectSingleNode("BuildingWarningMask");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out buildingWarningMask);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("ResearchQueueAlwaysOnDisplay");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out showTechQueue);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("AutomaticallyMoveBuildingTarget");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out buildTargetAutoMove);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("BuildViewMode");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out buildingViewMode);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("UILayoutReferenceHeight");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out uiLayoutHeight);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("DemolishContainerQuery");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out showDemolishContainerQuery);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("LogicalFrameThreadsCount");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out threadCount);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("MilkyWayActivated");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out milkyWayActivated);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("DataUploadToTheMilkyWay");
				if (xmlNode3 != null)
				{
					int result = 0;
					StringConversion.ToInt(xmlNode3.InnerText, out result);
					// The stored integer is cast straight to the enum.
					dataUploadToMilkyWay = (EUploadDataToMilkyWay)result;
				}
			}
			xmlNode2 = xmlNode.SelectSingleNode("Control");
			if (xmlNode2 != null)
			{
				// Relies on the arrays created by SetDefault through InitKeys. Each OverrideKey
				// element is loaded into the slot named by its OverrideKeysId attribute, and later
				// duplicates of the same id load into the same slot again.
				int num2 = 256;
				BuiltinKey[] builtinKeys = DSPGame.key.builtinKeys;
				int num3 = builtinKeys.Length;
				XmlNodeList xmlNodeList = xmlNode2.SelectNodes("OverrideKey");
				int result2 = 0;
				for (int i = 0; i < xmlNodeList.Count; i++)
				{
					XmlNode xmlNode4 = xmlNodeList[i];
					StringConversion.ToInt(xmlNode4.Attributes["OverrideKeysId"].InnerText, out result2);
					overrideKeys[result2].ImportXML(xmlNode4);
				}
				// Validation pass: for each non-null override, find the builtin key with the same
				// id. If IsKeyVaild rejects it against the whole override table, the override is
				// reset and the slot is flagged as changed. Overrides with no matching builtin id
				// are kept unchecked.
				for (int j = 0; j < num2; j++)
				{
					if (overrideKeys[j].IsNull())
					{
						continue;
					}
					for (int k = 0; k < num3; k++)
					{
						if (builtinKeys[k].id == j)
						{
							if (!builtinKeys[k].IsKeyVaild(j, overrideKeys))
							{
								overrideKeys[j].Reset();
								overrideKeysChanged[j] = true;
							}
							break;
						}
					}
				}
				// modifierExact is always taken from the builtin definition, whatever the file
				// held. Apply repeats this copy.
				for (int l = 0; l < num3; l++)
				{
					overrideKeys[builtinKeys[l].id].modifierExact = builtinKeys[l].key.modifierExact;
				}
			}
			xmlNode2 = xmlNode.SelectSingleNode("Miscellaneous");
			if (xmlNode2 != null)
			{
				xmlNode3 = xmlNode2.SelectSingleNode("Language");
				if (xmlNode3 != null)
				{
					int result3 = 1033;
					// A value that fails to parse becomes 1033. The values 0 and 1 are mapped to
					// 2052 and 1033; any other number is used as an LCID unchanged.
					if (!StringConversion.ToInt(xmlNode3.InnerText, out result3))
					{
						result3 = 1033;
					}
					switch (result3)
					{
					case 0:
						result3 = 2052;
						break;
					case 1:
						result3 = 1033;
						break;
					}
					languageLCID = result3;
				}
				xmlNode3 = xmlNode2.SelectSingleNode("TipLevel");
				if (xmlNode3 != null)
				{
					StringConversion.ToInt(xmlNode3.InnerText, out tipLevel);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("AdvisorTips");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out advisorTips);
				}
				xmlNode3 = xmlNode2.SelectSingleNode("OpeningCinematic");
				if (xmlNode3 != null)
				{
					StringConversion.ToBool(xmlNode3.InnerText, out openCg);
				}
			}
		}
		else
		{
			// With no Options root, the defaults from SetDefault stand and the flag is raised.
			newlyCreated = true;
			Debug.Log((object)"设置文件版本无效，恢复所有设置为默认值");
		}
	}

	/// <summary>
	/// Writes the same element names ImportXML reads, with booleans as "1"/"0" and version 6. Only
	/// BuildingWarningMask is written, so a re-import never applies the BuildWarnMask bit forcing.
	/// overrideKeys must be non-null here.
	/// </summary>
	public void ExportXML(XmlWriter w)
	{
		w.WriteStartElement("Options");
		w.WriteStartElement("CurrentVersion");
		w.WriteElementString("VersionNumber", 6.ToString());
		w.WriteEndElement();
		w.WriteStartElement("Video");
		w.WriteElementString("ResolutionWidth", resolution.width.ToString());
		w.WriteElementString("ResolutionHeight", resolution.height.ToString());
		w.WriteElementString("ResolutionRefreshRate", resolution.refreshRate.ToString());
		w.WriteElementString("Fullscreen", fullscreen ? "1" : "0");
		w.WriteElementString("VerticalSynchronization", vSync ? "1" : "0");
		w.WriteElementString("MaxFPS", maxFps.ToString());
		w.WriteElementString("SSAO", ssao ? "1" : "0");
		w.WriteElementString("MSAA", msaa.ToString());
		w.WriteElementString("FXAA", fxaa ? "1" : "0");
		w.WriteElementString("PlanetSurfaceShadow", terrainShadow ? "1" : "0");
		w.WriteElementString("PlanetaryAtmosphereBlur", dof.ToString());
		w.WriteElementString("Nephogram", nephogram.ToString());
		w.WriteElementString("CloudParticle", cloud.ToString());
		w.WriteElementString("WreckageLimit", wreckageLimit.ToString());
		w.WriteElementString("Dithering", dithering ? "1" : "0");
		w.WriteEndElement();
		w.WriteStartElement("Audio");
		w.WriteElementString("GameMainVolume", audioVolume.ToString());
		w.WriteElementString("SoundEffectVolume", soundVolume.ToString());
		w.WriteElementString("CombatSoundEffectVolume", combatVolume.ToString());
		w.WriteElementString("AmbientSoundEffectVolume", ambientVolume.ToString());
		w.WriteElementString("MusicVolume", musicVolume.ToString());
		w.WriteElementString("DFAttackAlertVolume", dfAttackAlertVolume.ToString());
		w.WriteElementString("MechaAlertVolume", mechaAlertVolume.ToString());
		w.WriteEndElement();
		w.WriteStartElement("Gameplay");
		w.WriteElementString("AutosavingInterval", autoSaveTime.ToString());
		w.WriteElementString("CameraRotationSensitivityX", camRotSensX.ToString());
		w.WriteElementString("CameraRotationSensitivityY", camRotSensY.ToString());
		w.WriteElementString("CameraZoomSensitivity", camZoomSens.ToString());
		w.WriteElementString("BuildingWarningMask", buildingWarningMask.ToString());
		w.WriteElementString("ResearchQueueAlwaysOnDisplay", showTechQueue ? "1" : "0");
		w.WriteElementString("AutomaticallyMoveBuildingTarget", buildTargetAutoMove ? "1" : "0");
		w.WriteElementString("BuildViewMode", buildingViewMode.ToString());
		w.WriteElementString("UILayoutReferenceHeight", uiLayoutHeight.ToString());
		w.WriteElementString("DemolishContainerQuery", showDemolishContainerQuery ? "1" : "0");
		w.WriteElementString("LogicalFrameThreadsCount", threadCount.ToString());
		w.WriteElementString("MilkyWayActivated", milkyWayActivated ? "1" : "0");
		w.WriteElementString("DataUploadToTheMilkyWay", ((int)dataUploadToMilkyWay).ToString());
		w.WriteEndElement();
		w.WriteStartElement("Control");
		int num = overrideKeys.Length;
		// Only non-null override slots are written, each tagged with its index as OverrideKeysId,
		// and CombineKey.ExportXML writes the rest of the element.
		for (int i = 0; i < num; i++)
		{
			if (!overrideKeys[i].IsNull())
			{
				w.WriteStartElement("OverrideKey");
				w.WriteStartAttribute("OverrideKeysId");
				w.WriteValue(i.ToString());
				overrideKeys[i].ExportXML(w);
				w.WriteEndElement();
			}
		}
		w.WriteEndElement();
		w.WriteStartElement("Miscellaneous");
		w.WriteElementString("Language", languageLCID.ToString());
		w.WriteElementString("TipLevel", tipLevel.ToString());
		w.WriteElementString("AdvisorTips", advisorTips ? "1" : "0");
		w.WriteElementString("OpeningCinematic", openCg ? "1" : "0");
		w.WriteEndElement();
		w.WriteEndElement();
	}

	public void LoadGlobal()
	{
		_ = GameConfig.gameOptionPath;
		// Reads the XML file if it exists. On an exception, the error is logged, the flag is
		// raised and the code falls through to SetDefault, which discards anything partly
		// imported. A missing file also ends in defaults with the flag raised.
		string gameXMLOptionPath = GameConfig.gameXMLOptionPath;
		if (File.Exists(gameXMLOptionPath))
		{
			try
			{
				ImportXML(gameXMLOptionPath);
				return;
			}
			catch (Exception exception)
			{
				newlyCreated = true;
				Debug.LogException(exception);
			}
		}
		else
		{
			newlyCreated = true;
		}
		SetDefault();
	}

	public void SaveGlobal()
	{
		try
		{
			using FileStream stream = new FileStream(GameConfig.gameXMLOptionPath, FileMode.Create, FileAccess.Write, FileShare.None);
			using XmlTextWriter w = new XmlTextWriter(stream, Console.OutputEncoding);
			w.Formatting = Formatting.Indented;
			ExportXML(w);
			w.Close();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void Apply()
	{
		// Works on a local copy, so the resolution field, and therefore the saved file, keeps the
		// requested values even when a different mode is applied.
		Resolution value = resolution;
		Resolution[] resolutions = Screen.resolutions;
		if (resolutions != null && resolutions.Length > 0)
		{
			bool flag = false;
			// The saved mode is kept only if it exactly matches a listed width, height and refresh
			// rate. Otherwise the last listed resolution is used; a zero in any field also forces
			// that fallback.
			if (value.width * value.height * value.refreshRate > 0)
			{
				for (int i = 0; i < resolutions.Length; i++)
				{
					if (resolutions[i].width == value.width && resolutions[i].height == value.height && resolutions[i].refreshRate == value.refreshRate)
					{
						flag = true;
						break;
					}
				}
			}
			if (!flag)
			{
				value = resolutions[resolutions.Length - 1];
			}
		}
		else
		{
			value.width = 1280;
			value.height = 720;
			value.refreshRate = 60;
			Assert.CannotBeReached("Screen has no resolution list");
		}
		// Widening to at least the height is repeated here after the mode is chosen.
		if (value.width < value.height)
		{
			value.width = value.height;
		}
		Screen.SetResolution(value.width, value.height, fullscreen, value.refreshRate);
		FPSController.vSync = vSync;
		// Values outside 20..1000 are treated as 1000. For example, 10 gives 1000 and 144 stays
		// 144.
		FPSController.targetFPS = ((maxFps < 20 || maxFps > 1000) ? 1000 : maxFps);
		PostEffectController.ssaoOn = ssao;
		// Only the MSAA sample counts 0, 2, 4 and 8 are passed on; anything else disables MSAA.
		if (msaa == 0 || msaa == 2 || msaa == 4 || msaa == 8)
		{
			QualitySettings.antiAliasing = msaa;
		}
		else
		{
			QualitySettings.antiAliasing = 0;
		}
		PostEffectController.aaOn = fxaa;
		PlanetSimulator.sOptionCastShadow = terrainShadow;
		PostEffectController.dofBlurStrength = Mathf.Clamp(dof, 0f, 1.25f);
		CloudSimulator.renderNephogram = nephogram > 0;
		CloudSimulator.renderCloudParticles = cloud > 0;
		WreckageContainer.maxFragment = wreckageLimit;
		PostEffectController.ditheringOn = dithering;
		VFAudio.audioVolume = Mathf.Clamp01(audioVolume);
		VFAudio.soundVolume = Mathf.Clamp01(soundVolume);
		VFAudio.combatVolume = Mathf.Clamp01(combatVolume);
		VFAudio.ambientVolume = Mathf.Clamp01(ambientVolume);
		VFAudio.musicVolume = Mathf.Clamp01(musicVolume);
		VFAudio.dfAttackAlertVolume = Mathf.Clamp01(dfAttackAlertVolume);
		VFAudio.mechaAlertVolume = Mathf.Clamp01(mechaAlertVolume);
		// Autosave seconds: values of 0 or below give 0, values under 120 give 120, and values
		// over 1500 give 1500. Values in between are rounded to the nearest 60 by integer
		// division, with halves rounding up: 500 gives 530/60 = 8, so 480, while 510 gives 540.
		if (autoSaveTime <= 0)
		{
			UIAutoSave.autoSaveTime = 0f;
		}
		else if (autoSaveTime < 120)
		{
			UIAutoSave.autoSaveTime = 120f;
		}
		else if (autoSaveTime > 1500)
		{
			UIAutoSave.autoSaveTime = 1500f;
		}
		else
		{
			UIAutoSave.autoSaveTime = (autoSaveTime + 30) / 60 * 60;
		}
		GameCamera.camRotSensX = camRotSensX;
		GameCamera.camRotSensY = camRotSensY;
		GameCamera.camZoomSens = camZoomSens;
		EntitySignRenderer.buildingWarningMask = buildingWarningMask;
		UIResearchQueue.alwaysShow = showTechQueue;
		PlayerController.operationWhenBuild = buildingViewMode > 0;
		PlayerController.buildTargetAutoMove = buildTargetAutoMove;
		UICanvasScalerHandler.uiLayoutHeight = uiLayoutHeight;
		BuildTool_Dismantle.showDemolishContainerQuery = showDemolishContainerQuery;
		MultithreadSystem.usedThreadCntSetting = threadCount;
		// The thread setting is stored statically, and the live system is told to re-read it only
		// if one exists.
		if (GameMain.multithreadSystem != null)
		{
			GameMain.multithreadSystem.ResetUsedThreadCnt();
		}
		DSPGame.milkyWayActivated = milkyWayActivated;
		PARTNER.willUploadDataToMilkyWay = dataUploadToMilkyWay;
		// Either array may still be null here, for example after FreeKeys, so both are allocated
		// if needed before the copy.
		int num = 256;
		if (VFInput.override_keys == null)
		{
			VFInput.override_keys = new CombineKey[num];
		}
		if (overrideKeys == null)
		{
			overrideKeys = new CombineKey[num];
		}
		BuiltinKey[] builtinKeys = DSPGame.key.builtinKeys;
		int num2 = builtinKeys.Length;
		for (int i = 0; i < num2; i++)
		{
			overrideKeys[builtinKeys[i].id].modifierExact = builtinKeys[i].key.modifierExact;
		}
		// Copies overrideKeys.Length elements, so VFInput.override_keys must be at least that
		// long; both are created with 256 slots.
		Array.Copy(overrideKeys, VFInput.override_keys, overrideKeys.Length);
		Localization.CurrentLanguageLCID = languageLCID;
		// The tip level is clamped to 0..2 when applied, but the raw value is what gets saved.
		if (tipLevel < 0)
		{
			UIRoot.tipLevel = 0;
		}
		else if (tipLevel > 2)
		{
			UIRoot.tipLevel = 2;
		}
		else
		{
			UIRoot.tipLevel = tipLevel;
		}
		UIAdvisorTip.showAdvisorTips = advisorTips;
		UIGalaxySelect.isPlayCutScene = openCg;
		// Every Apply saves the settings, storing the unclamped field values rather than the
		// clamped ones pushed into the game.
		SaveGlobal();
		GlobalObject.SaveLastLanguage();
	}
}
