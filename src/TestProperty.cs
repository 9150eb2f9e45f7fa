/*
 * Inspector debug panel for the property system. Update mirrors every property record into states
 * for display and runs one-shot actions set from the Inspector. Each action flag clears itself
 * after running once, and nothing runs while DSPGame.propertySystem is null. The static instance
 * points at the live component from Start until it is destroyed.
 */
using System.Collections.Generic;
using UnityEngine;
using XGamingRuntime;

public class TestProperty : MonoBehaviour
{
    public static TestProperty instance;

    [Header("无视作弊")]
    public bool ignoreGameAbnormal;

    [Header("无视玩家不一致")]
    public bool ignoreNotSelfGame;

    [Header("清除存档元数据信息")]
    public bool clearGameSaveProperty;

    [Header("添加元数据")]
    public bool add;
    public int id;
    public int amount;

    [Header("云存档")]
    public bool push;
    public bool pull;
    public bool load;

    /// <summary>
    /// Holds one entry per property record and is rebuilt whenever the record count changes.
    /// </summary>
    public PropertyStateDisplay[] states;

    void Start()
    {
        states = new PropertyStateDisplay[DSPGame.propertySystem == null ? 0 : DSPGame.propertySystem.propertyDatas.Count];
        // Both ignore flags are set to true each time the component starts, overriding any values
        // set in the Inspector.
        ignoreGameAbnormal = true;
        ignoreNotSelfGame = true;
        clearGameSaveProperty = false;
        instance = this;
    }

    private void OnDestroy()
    {
        instance = null;
    }

    void Update()
    {
        if(DSPGame.propertySystem == null)
        {
            return;
        }

        if (states.Length != DSPGame.propertySystem.propertyDatas.Count)
        {
            states = new PropertyStateDisplay[DSPGame.propertySystem.propertyDatas.Count];
        }

        // The struct elements are written in place in the array. production and consumption hold
        // references to the live lists, so the Inspector shows their current contents.
        for (int i = 0; i < states.Length; i++)
        {
            states[i].id = DSPGame.propertySystem.propertyDatas[i].seedKey;
            states[i].production = DSPGame.propertySystem.propertyDatas[i].totalProduction;
            states[i].consumption = DSPGame.propertySystem.propertyDatas[i].totalConsumption;
        }

        if (clearGameSaveProperty)
        {
            GameMain.data.history.propertyData.Clear();
            clearGameSaveProperty = false;
        }

        if (add)
        {
            // Adds amount of item id to the current cluster's production through the property
            // system.
            DSPGame.propertySystem.AddItemProduction(GameMain.data.GetClusterSeedKey(), id, amount);
            add = false;
        }

        if (push)
        {
            STEAMX.SavePropertyFileToCloud();
            push = false;
        }
        if (pull)
        {
            STEAMX.ReadPropertyFlieFromCloud();
            pull = false;
        }
        if (load)
        {
            DSPGame.propertySystem.LoadFromFile();
            load = false;
        }
    }

    /// <summary>
    /// Marked Serializable so that Unity can show the array's entries in the Inspector.
    /// </summary>
    [System.Serializable]
    public struct PropertyStateDisplay
    {
        public long id;
        public List<IDCNT> production;
        public List<IDCNT> consumption;
    }
}
