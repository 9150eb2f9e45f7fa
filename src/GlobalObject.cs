/*
 * Sets up game-wide state before the first scene loads: account, config, logging, timer frequency
 * and language. It then creates a persistent "Global" object, and that object's GlobalObject
 * component becomes the static inst. Each frame it sends shaders a time vector and an int buffer
 * holding the game tick, split into two 31-bit halves, plus a warning mask. It also counts key
 * presses while the game runs. On quit it saves the language and that count to PlayerPrefs and
 * releases the compute buffer. LoadVersions reads a version file and copies the newest valid build
 * number into GameConfig.gameVersion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class GlobalObject : MonoBehaviour
{
    private static GlobalObject inst;
    /// <summary>
    /// Returns null until Initialize has set inst. Passing true also collects lists on inactive
    /// children.
    /// </summary>
    public static AssetList[] preloadLists
    {
        get
        {
            if (inst == null) return null;
            return inst.GetComponentsInChildren<AssetList>(true);
        }
    }

    public static double timeSinceStart;
    public static int opCounter;
    private static ComputeBuffer shaderInt32ArgBuffer;
    public static int[] shaderInt32ArgArray;
    public ulong debugTextureMemory = 0L;

    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    private static void Initialize()
    {
        PARTNER.InitAccount();
        GameConfig.Init();
        XLogHandler.Register();
        HighStopwatch.QueryFrequency();
        Localization.Load();
        int lang = PlayerPrefs.GetInt("language", 0);
        // A stored value of 2 or less is replaced by 2052 when the system language is any Chinese
        // variant, and by 1033 otherwise (the LCIDs for Simplified Chinese and US English). Larger
        // stored values are kept as they are.
        if (lang <= 2)
        {
            if (Application.systemLanguage == SystemLanguage.Chinese ||
                Application.systemLanguage == SystemLanguage.ChineseSimplified ||
                Application.systemLanguage == SystemLanguage.ChineseTraditional)
            {
                lang = 2052;
            }
            else lang = 1033;
        }
        Localization.CurrentLanguageLCID = lang;
        
        var global = Instantiate(Resources.Load("Global/Global Object")) as GameObject;
        // DontDestroyOnLoad keeps this object, and its Update and LateUpdate calls, alive across
        // scene changes.
        DontDestroyOnLoad(global);
        global.name = "Global";
        inst = global.GetComponent<GlobalObject>();
        
        shaderInt32ArgArray = new int[1024];
        
        // The buffer holds 1024 ints with a 4-byte stride. UpdateShaderGlobalBuffer only writes
        // indices 0 to 2. The buffer must exist before the first Update uploads it.
        shaderInt32ArgBuffer = new ComputeBuffer(shaderInt32ArgArray.Length, sizeof(int), ComputeBufferType.Default);
        SetShaderGlobalVars();
        
        opCounter   = PlayerPrefs.GetInt("opCounter", 0);
        
        LoadVersions();
    }

    void Update()
    {
        // The buffer is uploaded in both Update and LateUpdate, so values changed later in the
        // same frame still reach shaders before rendering.
        UpdateShaderGlobalBuffer();
        UpdateTime();
        if (inst == null)
        {
            Debug.LogError("Global static objects missing!");
            Application.Quit();
        }
        if(GameMain.isRunning && Input.anyKeyDown)
        {
            opCounter++;
        }

    }

    void FixedUpdate()
    {
        UICursor.BeginCursorDetermine();
    }

    void LateUpdate()
    {
        UpdateShaderGlobalBuffer();
    }

    private void UpdateTime()
    {
        timeSinceStart += Time.deltaTime;
        // Each component wraps so it stays small as a float. For example, 7260 seconds gives x =
        // 726 % 600 = 126, y = 7260 % 3600 = 60, z = 7260 and w = 7260.
        VectorLF4 time = new VectorLF4((timeSinceStart / 10.0) % 600, timeSinceStart % 3600, timeSinceStart % (3600 * 3), timeSinceStart % (3600 * 24));
        Shader.SetGlobalVector("_Global_Time", (Vector4)time);
    }

    private void UpdateShaderGlobalBuffer()
    {
        // The tick is split into two halves. For example, tick 0x80000001 gives [0] = 1 and [1] =
        // 1.
        shaderInt32ArgArray[0] = (int) (GameMain.gameTick & 0x7fffffff);
        shaderInt32ArgArray[1] = (int) (GameMain.gameTick >> 31) & 0x7fffffff;
        shaderInt32ArgArray[2] = EntitySignRenderer.buildingWarningMask;
        shaderInt32ArgBuffer.SetData(shaderInt32ArgArray);
        Shader.SetGlobalBuffer("_Global_Int32_Vars", shaderInt32ArgBuffer);
    }
    
    void OnDestroy()
    {
        shaderInt32ArgArray = null;
        // OnApplicationQuit also calls this method, so the null check makes a second call
        // harmless.
        if(shaderInt32ArgBuffer != null)
        {
            shaderInt32ArgBuffer.Release();
            shaderInt32ArgBuffer = null;
        }
        SetShaderGlobalVars();
    }
    
    void OnApplicationQuit()
    {
    	DSPGame.HandleMonoApplicationQuit();
        SaveLastLanguage();
        SaveOpCounter();
        SetShaderGlobalVars();
        OnDestroy();
    }

    void OnApplicationFocus(bool focus)
    {
        Input.ResetInputAxes();
        VFInput.ResetAllAxes();
    }

    /// <summary>
    /// Restores default shader globals: a fixed sun direction, zero particle tint, clear biome
    /// colors and white mode off.
    /// </summary>
    public static void SetShaderGlobalVars()
    {
        Shader.SetGlobalVector("_Global_SunDir", new Vector4(-0.6f, 0.8f, 0, 0));
        Shader.SetGlobalVector("_Global_Particle_Tint", new Vector4(0, 0, 0, 0)); 
        Shader.SetGlobalColor("_Global_Biomo_Color0", Color.clear);
        Shader.SetGlobalColor("_Global_Biomo_Color1", Color.clear);
        Shader.SetGlobalColor("_Global_Biomo_Color2", Color.clear);
        Shader.SetGlobalFloat("_Global_WhiteMode0", 0);
    }

    public static void SaveLastLanguage()
    {
        PlayerPrefs.SetInt("language", Localization.CurrentLanguageLCID);
        PlayerPrefs.Save();
    }

    public static void SaveOpCounter()
    {
        PlayerPrefs.SetInt("opCounter", opCounter);
        PlayerPrefs.Save();
    }

    public static void LoadVersions()
    {
        versionList = new List<Version>();
        try
        {
            // Lines are split on CRLF. Each line is trimmed and parsed. An entry is kept only if
            // its Build and Minor are positive and its Build is not already listed.
            string[] lines = File.ReadAllText(GameConfig.versionFilename).Split(new[] {"\r\n"},
                StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string str = lines[i].Trim();
                Version version = new Version();
                version.FromFullString(str);
                if (version.Build > 0 && version.Minor > 0 && !versionList.Exists(iter => iter.Build == version.Build))
                {
                    versionList.Add(version);
                }
            }

            versionList.Sort((lhs, rhs) => VersionCompare(lhs, rhs));
        }
        catch
        {
            // On any read or parse failure, the versions gathered so far are still sorted and
            // used.
            versionList.Sort((lhs, rhs) => VersionCompare(lhs, rhs));
        }

        if (versionList.Count > 0)
        {
            // After sorting, the last element is the newest. Only its Build is copied: gameVersion
            // is read, changed and assigned back. With no entries the game version is left
            // unchanged.
            Version version = versionList[versionList.Count - 1];
            Version gameVersion = GameConfig.gameVersion;
            gameVersion.Build = version.Build;
            GameConfig.gameVersion = gameVersion;
        }
    }

    /// <summary>
    /// Orders by sig first, then by the Build difference. For example, equal sig with Build 5
    /// against Build 9 returns -4.
    /// </summary>
    public static int VersionCompare(Version lhs, Version rhs)
    {
        if (lhs.sig < rhs.sig) return -1;
        if (lhs.sig > rhs.sig) return 1;
        return lhs.Build - rhs.Build;
    }

    public static List<Version> versionList;
}
