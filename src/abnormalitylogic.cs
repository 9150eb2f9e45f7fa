/*
 * Acts as the hub of abnormality detection. Init stores the game data and creates one determinator
 * for each prototype that names a class. Creation uses reflection on the assembly that defines
 * AbnormalityDeterminator, and the results are keyed by prototype id. Game code raises the Notify
 * methods, which fire events that determinators subscribe to, and GameTick forwards every tick to
 * each determinator. GameTick relies on Init having filled the dictionary. Free releases every
 * determinator and clears all event subscribers, so a later reuse must call Init again.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class AbnormalityLogic
{
    private GameData gameData;
    private Dictionary<int, AbnormalityDeterminator> determinators;

    /// <summary>
    /// 异常判断的事件
    /// </summary>
    public event Action<int, int[], int[], int[], int[]> onMechaForgeTaskComplete;
    public event Action<int, int, int, int[], int[], int[], int[]> onAssemblerRecipePick;
    /// <summary>
    /// Each Notify method does nothing when no determinator is subscribed.
    /// </summary>
    public void NotifyOnMechaForgeTaskComplete(int recipeId, int[] items, int[] itemCounts, int[] products, int[] productCounts)
    {
        if (onMechaForgeTaskComplete != null)
        {
            onMechaForgeTaskComplete(recipeId, items, itemCounts, products, productCounts);
        }
    }
    public void NotifyOnAssemblerRecipePick(int factoryId, int assemblerId, int recipeId, int[] items, int[] itemCounts, int[] products, int[] productCounts)
    {
        if (onAssemblerRecipePick != null)
        {
            onAssemblerRecipePick(factoryId, assemblerId, recipeId, items, itemCounts, products, productCounts);
        }
    }

    /// <summary>
    /// The Dyson sphere and matrix consumption checks subscribe to this event and to onGameBegin.
    /// </summary>
    public event Action beforeGameSave;
    public event Action onGameBegin;
    public void NotifyBeforeGameSave()
    {
        if (beforeGameSave != null)
        {
            beforeGameSave();
        }
    }
    public void NotifyOnGameBegin()
    {
        if (onGameBegin != null)
        {
            onGameBegin();
        }
    }

    public event Action<int> onUnlockTech;
    public void NotifyOnUnlockTech(int techId)
    {
        if (onUnlockTech != null)
        {
            onUnlockTech(techId);
        }
    }

    public event Action<int, int, int, int, int> onUseConsole;
    public void NotifyOnUseConsole(int val1, int val2, int val3, int val4, int val5)
    {
        if (onUseConsole != null)
        {
            onUseConsole(val1, val2, val3, val4, val5);
        }
    }

    public void Init(GameData _gameData)
    {
        this.gameData = _gameData;
        this.InitDeterminators();
    }

    /// <summary>
    /// Rebuilds the dictionary from scratch, dropping any determinators created earlier without
    /// freeing them.
    /// </summary>
    public void InitDeterminators()
    {
        this.determinators = new Dictionary<int, AbnormalityDeterminator>();
        Assembly assembly = Assembly.GetAssembly(typeof(AbnormalityDeterminator));
        AbnormalityProto[] array = LDB.abnormalities.dataArray;
        for (int i = 0; i < array.Length; i++)
        {
            if (!string.IsNullOrEmpty(array[i].DeterminatorName))
            {
                // CreateInstance returns null for a class name it cannot find, and the cast gives
                // null for a type that is not a determinator. Both cases are skipped without any
                // message.
                AbnormalityDeterminator abnormalityDeterminator = assembly.CreateInstance(array[i].DeterminatorName) as AbnormalityDeterminator;
                if (abnormalityDeterminator != null)
                {
                    abnormalityDeterminator.Init(this.gameData, array[i].ID, array[i].DeterminatorParams);
                    // Dictionary.Add throws if two prototypes share an ID.
                    this.determinators.Add(array[i].ID, abnormalityDeterminator);
                }
            }
        }
    }

    public void Free()
    {
        if (this.determinators != null)
        {
            foreach (KeyValuePair<int, AbnormalityDeterminator> keyValuePair in this.determinators)
            {
                keyValuePair.Value.Free();
            }
            this.determinators = null;
        }
        // Setting the events to null also drops any handlers a determinator left subscribed, so
        // those objects are no longer referenced from here.
        this.onMechaForgeTaskComplete = null;
        this.onAssemblerRecipePick = null;
        this.beforeGameSave = null;
        this.onGameBegin = null;
        this.onUnlockTech = null;
        this.onUseConsole = null;
        this.gameData = null;
    }

    public void GameTick(long time)
    {
        foreach (KeyValuePair<int, AbnormalityDeterminator> keyValuePair in this.determinators)
        {
            if (keyValuePair.Value != null)
            {
                keyValuePair.Value.GameTick(time);
            }
        }
    }
}
