// 检查组装机配方数据是否被修改
public class ABN_AssemblerRecipeData : AbnormalityDeterminator
{
    /// <summary>
    /// The periodic check runs only if base initialisation succeeds.
    /// </summary>
    protected override bool OnInit()
    {
        if (!base.OnInit())
        {
            return false;
        }
        this.checkInterval = 120;
        return true;
    }

    protected override void OnGameTick(long time)
    {
        // Staggers the checks by proto id. With interval 120 and protoId 5, the check runs on
        // ticks 5, 125, 245 and so on.
        if (time % (long)this.checkInterval != (long)(this.protoId % this.checkInterval))
        {
            return;
        }
        // Checks only the assembler currently shown in the open assembler window.
        if ((UIGame.uiPanelActiveMask & EUIPanel.Assembler) != EUIPanel.Assembler)
        {
            return;
        }
        int assemblerId = UIRoot.instance.uiGame.assemblerWindow.assemblerId;
        PlanetFactory factory = UIRoot.instance.uiGame.assemblerWindow.factory;
        if (factory == null)
        {
            return;
        }
        // The id must lie inside the used part of the pool. Slot 0 is excluded.
        if (assemblerId <= 0 || assemblerId >= factory.factorySystem.assemblerCursor)
        {
            return;
        }
        AssemblerComponent assemblerComponent = factory.factorySystem.assemblerPool[assemblerId];
        // Skips a slot whose stored id differs from the index, and skips an assembler with no
        // recipe set.
        if (assemblerComponent.id != assemblerId || assemblerComponent.recipeId <= 0)
        {
            return;
        }
        this.CurRecipeDataCheck(factory.index, assemblerId, assemblerComponent.recipeId, assemblerComponent.requires, assemblerComponent.requireCounts, assemblerComponent.products, assemblerComponent.productCounts);
    }

    protected override void OnRegEvent()
    {
        // Also checks at the moment a recipe is picked, using the arrays passed in by the
        // notifier.
        this.abnormalLogic.onAssemblerRecipePick += this.CurRecipeDataCheck;
    }

    protected override void OnUnregEvent()
    {
        this.abnormalLogic.onAssemblerRecipePick -= this.CurRecipeDataCheck;
    }

    /// <summary>
    /// Compares the recipe prototype with the given arrays in four passes: input counts, output
    /// counts, input item ids, then output item ids. The pass number goes into the evidence. At
    /// most one abnormality is reported per call: the first length mismatch, or the first differing
    /// element.
    /// </summary>
    public void CurRecipeDataCheck(int factoryId, int assemblerId, int recipeId, int[] items, int[] itemCounts, int[] products, int[] productCounts)
    {
        // Recipe ids outside 0 to 500 are ignored without any report.
        if (recipeId < 0 || recipeId > 500)
        {
            return;
        }
        RecipeProto recipeProto = LDB.recipes.Select(recipeId);
        if (recipeProto == null)
        {
            return;
        }
        int[] array = null;
        int[] array2 = null;
        for (int i = 0; i < 4; i++)
        {
            if (i == 0)
            {
                array = recipeProto.ItemCounts;
                array2 = itemCounts;
            }
            else if (i == 1)
            {
                array = recipeProto.ResultCounts;
                array2 = productCounts;
            }
            else if (i == 2)
            {
                array = recipeProto.Items;
                array2 = items;
            }
            else if (i == 3)
            {
                array = recipeProto.Results;
                array2 = products;
            }
            if (array.Length != array2.Length)
            {
                // Evidence layout: kind 0 (length mismatch), factory, assembler, recipe, pass. The
                // last three slots are -1 because no element is involved.
                this.abnormalData.TriggerAbnormality(this.protoId, 1, new long[]
                {
                    0L,
                    (long)factoryId,
                    (long)assemblerId,
                    (long)recipeId,
                    (long)i,
                    -1L,
                    -1L,
                    -1L
                });
                return;
            }
            for (int j = 0; j < array.Length && j < array2.Length; j++)
            {
                if (array[j] != array2[j])
                {
                    // Kind 1 adds the element index, the prototype value and the assembler value.
                    this.abnormalData.TriggerAbnormality(this.protoId, 1, new long[]
                    {
                        1L,
                        (long)factoryId,
                        (long)assemblerId,
                        (long)recipeId,
                        (long)i,
                        (long)j,
                        (long)array[j],
                        (long)array2[j]
                    });
                    return;
                }
            }
        }
    }

    /// <summary>
    /// The values 0 and 1 match the leading kind in the evidence arrays.
    /// </summary>
    public enum ERecipeDataAbnormality
    {
        DataLengthAbnormal,
        DataAbnormal
    }
}
