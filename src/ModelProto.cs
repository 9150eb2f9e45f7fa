/*
 * Holds one model's serialized settings and, through Preload, resolves them into a PrefabDesc with
 * its prefab, collider, wreckage and icon loaded via Resources.Load. A non-ruin model with RuinId
 * set writes derived ruin and wreckage paths plus its own ID into the ruin models it owns, fetched
 * from LDB.models. Each ruin model's Preload then builds its PrefabDesc from those paths. An
 * origin model must therefore be preloaded before its ruins, or they fall back to PrefabDesc.none.
 * Static Init methods build ID-indexed tables over LDB.models, and Free releases the PrefabDesc.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using UnityEngine.Rendering;

[Serializable]
public class ModelProto : Proto
{
    #region 数据分定义

    /// <summary>
    /// Built by Preload and released by Free; ruin models build theirs from paths their origin
    /// model supplied.
    /// </summary>
    [NonSerialized]
    public PrefabDesc prefabDesc;
    /// <summary>
    /// Taken from the first LOD mesh when present, else from the main mesh; keeps its default if
    /// neither exists.
    /// </summary>
    [NonSerialized]
    public Bounds meshBounds;

    #region 数据分布

    public int Order;

    public string OverrideName;

    public EObjectType ObjectType;

    public ERuinType RuinType;

    /// <summary>
    /// A value of 5 makes Preload load wreckage handlers for each ruin of this model.
    /// </summary>
    public int RendererType;

    //见EModelRendererType

    //取残骸情况需要用，别删
    public int HpMax;

    public int HpUpgrade;

    public int HpRecover;

    /// <summary>
    /// Ruin models occupy consecutive IDs RuinId through RuinId + RuinCount - 1; zero or less means
    /// no ruins.
    /// </summary>
    public int RuinId;

    public int RuinCount;

    public int RuinLifeTime;

    public string PrefabPath;
    /// <summary>
    /// For ruin-type models this is set by the origin model's Preload, not from serialized data.
    /// </summary>
    private string _ruinPath { get; set; }

    private string _wreckagePath { get; set; }

    private string _colliderPath;

    private bool prewarmed;

    private Sprite _iconSprite;

    /// <summary>
    /// Reading this before Preload has run performs the whole Preload, with all its resource loads,
    /// as a side effect.
    /// </summary>
    public string ColliderPath
    {
        get
        {
            if (!prewarmed)
                Preload();

            return _colliderPath;
        }
    }

    private int _ruinOriginModelIndex { get; set; }

    #endregion

    #endregion

    #region 工具属性

    /// <summary>
    /// Uses the translated OverrideName when set; otherwise sid, which Preload fills with the
    /// translated SID.
    /// </summary>
    public string displayName
    {
        get
        {
            if (!string.IsNullOrEmpty(OverrideName))
                return Localization.Translate(OverrideName);
            else
                return sid;
        }
    }
    #endregion 工具属性

    #region 加载后处理

    /// <summary>
    /// Branches on ObjectType: regular models load their own prefab and push paths to their ruins,
    /// while ruin models load from paths received earlier. Both cases then load the icon, derive
    /// meshBounds and set prewarmed.
    /// </summary>
    public void Preload()
    {
        sid = Localization.Translate(SID);
        if (ObjectType != EObjectType.Ruin)
        {
            if (!string.IsNullOrEmpty(PrefabPath))
            {
                string path;
                path = PrefabPath;
                // The collider prefab sits beside the main one with a -cl suffix, e.g. Prefabs/A/b
                // gives Prefabs/A/b-cl.
                _colliderPath = path + "-cl";
                GameObject gameObject =  Resources.Load<GameObject>(path);
                GameObject collider = Resources.Load<GameObject>(_colliderPath);

                // When the collider exists the PrefabDesc takes both objects; a missing main
                // prefab yields PrefabDesc.none.
                if (gameObject != null && collider != null)
                {
                    prefabDesc = new PrefabDesc(ID, gameObject, collider);
                }
                else if (gameObject != null)
                {
                    prefabDesc = new PrefabDesc(ID, gameObject);
                }
                else
                {
                    prefabDesc = PrefabDesc.none;
                }


                if (RuinId > 0)
                {
                    for (int i = 0; i < RuinCount; i++)
                    {
                        int id = RuinId + i;
                        // Every Prefabs/ segment is replaced. For Prefabs/A/b with RuinCount 2,
                        // pass 0 gives Prefabs/Ruins/A/b-ruins and pass 1 gives
                        // Prefabs/Ruins/A/b-ruins-1, and wreckage paths are built the same way.
                        _ruinPath = PrefabPath.Replace("Prefabs/", "Prefabs/Ruins/") + "-ruins";
                        _wreckagePath = PrefabPath.Replace("Prefabs/", "Prefabs/Wreckages/") + "-wreckages";
                        if (i > 0)
                        {
                            _ruinPath = $"{_ruinPath}-{i}";
                            _wreckagePath = $"{_wreckagePath}-{i}";
                        }
                        // Hands the paths and this model's ID to the ruin model so its own Preload
                        // can build a ruin PrefabDesc; a ruin ID missing from LDB.models is
                        // skipped.
                        var model = LDB.models.Select(id);
                        if (model != null)
                        {
                            model._ruinPath = _ruinPath;
                            model._wreckagePath = _wreckagePath;
                            model._ruinOriginModelIndex = ID;
                        }

                        if (RendererType == 5)
                        {
                            prefabDesc.wreckagePrefab =  Resources.Load<WreckageHandler>(_ruinPath);
                            prefabDesc.wreckagePrefabs = CommonUtils.ResourcesLoadArray<WreckageHandler>(_ruinPath, "{0}-{1}", false);
                            if (prefabDesc.wreckagePrefab != null)
                            {
                                // Builds one fragment array per wreckage prefab, gathered with
                                // inactive children included.
                                int wreckageLength = prefabDesc.wreckagePrefabs.Length;
                                prefabDesc.wreckageFragments = new WreckageFragment[wreckageLength][];

                                for (int j = 0; j < wreckageLength; ++j)
                                {
                                    prefabDesc.wreckageFragments[j] = prefabDesc.wreckagePrefabs[j].GetComponentsInChildren<WreckageFragment>(true);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without ruins, wreckage is loaded straight from the prefab's Wreckages path.
                    _wreckagePath = PrefabPath.Replace("Prefabs/", "Prefabs/Wreckages/") + "-wreckages";
                    prefabDesc.wreckagePrefab =  Resources.Load<WreckageHandler>(_wreckagePath);
                    prefabDesc.wreckagePrefabs = CommonUtils.ResourcesLoadArray<WreckageHandler>(_wreckagePath, "{0}-{1}", false);
                    if (prefabDesc.wreckagePrefab != null)
                    {
                        int wreckageLength = prefabDesc.wreckagePrefabs.Length;
                        prefabDesc.wreckageFragments = new WreckageFragment[wreckageLength][];

                        for (int j = 0; j < wreckageLength; ++j)
                        {
                            prefabDesc.wreckageFragments[j] = prefabDesc.wreckagePrefabs[j].GetComponentsInChildren<WreckageFragment>(true);
                        }
                    }
                }
            }
            else
            {
                prefabDesc = PrefabDesc.none;
            }
        }
        else
        {
            // An empty path means no origin model has preloaded and claimed this ruin yet, so it
            // gets PrefabDesc.none without an error.
            if (!string.IsNullOrEmpty(_ruinPath))
            {
                GameObject gameObject =  Resources.Load<GameObject>(_ruinPath);
                if (gameObject != null)
                {
                    prefabDesc = new PrefabDesc(ID, gameObject);
                    prefabDesc.isRuin = true;
                    prefabDesc.ruinOriginModelId = _ruinOriginModelIndex;
                    prefabDesc.wreckagePrefab =  Resources.Load<WreckageHandler>(_wreckagePath);
                    prefabDesc.wreckagePrefabs = CommonUtils.ResourcesLoadArray<WreckageHandler>(_wreckagePath, "{0}-{1}", false);

                    // A missing wreckage is logged, but the ruin prefab is kept and no fragments
                    // are set.
                    if (prefabDesc.wreckagePrefab == null)
                    {
                        Debug.LogError("无法加载已指定的wreckage资源 " + _wreckagePath);
                    }
                    else
                    {
                        int wreckageLength = prefabDesc.wreckagePrefabs.Length;
                        prefabDesc.wreckageFragments = new WreckageFragment[wreckageLength][];

                        for (int j = 0; j < wreckageLength; ++j)
                        {
                            prefabDesc.wreckageFragments[j] = prefabDesc.wreckagePrefabs[j].GetComponentsInChildren<WreckageFragment>(true);
                        }
                    }
                }
                else
                {
                    prefabDesc = PrefabDesc.none;

                    Debug.LogError("无法加载已指定的ruin资源 " + _ruinPath);
                }
            }
            else
            {
                prefabDesc = PrefabDesc.none;
            }
        }

        // Icons are found by ID alone, e.g. ID 12 loads Icons/Model/model-12; a missing sprite
        // leaves the icon null.
        var icon = "Icons/Model/model-" + ID;
        if (!string.IsNullOrEmpty(icon))
        {
            _iconSprite =  Resources.Load<Sprite>(icon);
        }

        if (prefabDesc != null)
        {
            if (prefabDesc.lodMeshes != null && prefabDesc.lodMeshes.Length > 0)
            {
                meshBounds = prefabDesc.lodMeshes[0].bounds;
            }
            else if (prefabDesc.mesh != null)
            {
                meshBounds = prefabDesc.mesh.bounds;
            }
        }
        prewarmed = true;
    }
    #endregion

    #region 预处理后加载模型

    /// <summary>
    /// Replaces the sprite loaded by Preload; a later Preload loads the ID-based icon again.
    /// </summary>
    public void OverrideIconSprite(Sprite _icon)
    {
        _iconSprite = _icon;
    }

    public Sprite iconSprite
    {
        get
        {
            return _iconSprite;
        }
    }

    #endregion

    #region 静态数组设置
   public const int MAX_ARRAY_SIZE = 2048; 

    public const int kPlanetaryBaseModelIndex = 406;

    public static int maxModelIndex;
    public static int[] modelIndices;

    public static int[] modelOrders;

    /// <summary>
    /// Relies on the last entry holding the largest ID; an empty dataArray makes the index -1 and
    /// throws.
    /// </summary>
    public static void InitMaxModelIndex()
    {
        int len= LDB.models.dataArray.Length;
        maxModelIndex = LDB.models.dataArray[len - 1].ID;

    }

    /// <summary>
    /// Slots for IDs with no model keep 2048 as a marker, and each present ID maps to itself, e.g.
    /// modelIndices[12] = 12; IDs must be below 2048.
    /// </summary>
    public static void InitModelIndices()
    {
        ModelProto[] dataArray = LDB.models.dataArray;
        modelIndices = new int[2048];
        for (int i = 0; i < 2048; i++)
        {
            modelIndices[i] = 2048;
        }
        for (int j = 0; j < dataArray.Length; j++)
        {
            modelIndices[dataArray[j].ID] = dataArray[j].ID;
        }
    }

    /// <summary>
    /// Models with Order zero or less, and unused IDs, keep 99999, which is above any smaller
    /// positive Order.
    /// </summary>
    public static void InitModelOrders()
    {
        ModelProto[] dataArray = LDB.models.dataArray;
        modelOrders = new int[2048];
        for (int i = 0; i < 2048; i++)
        {
            modelOrders[i] = 99999;
        }
        for (int j = 0; j < dataArray.Length; j++)
        {
            if (dataArray[j].Order > 0)
            {
                modelOrders[dataArray[j].ID] = dataArray[j].Order;
            }
        }
    }

    #endregion

    #region 释放

    /// <summary>
    /// Calls PrefabDesc.Free and clears the reference; prewarmed stays set, so ColliderPath will
    /// not run Preload again.
    /// </summary>
    public void Free()
    {
        if (prefabDesc != null)
        {
            prefabDesc.Free();
            prefabDesc = null;
        }
    }
    #endregion
}
