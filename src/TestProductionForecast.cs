/*
 * Guesses which recipes a clicked assembler could be running by collecting weighted candidate
 * items from everything that feeds it. On a trigger from Mouse3 or the guess flag, Update reads
 * the raycast entity; for an assembler it calls GuessAssemblerRecipe. That method follows each
 * feeding connection to a belt (GuessBeltItem), a storage chain (CaculateStorage) or another
 * assembler. The belt and storage walkers recurse into their own sources and merge ItemResult
 * weights, using the shared visitingPaths and visitingStorages sets to stop on loops. Recipes
 * whose ingredients all appear are scored by summed weights and listed when their share is above
 * 5%.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestProductionForecast : MonoBehaviour
{
    /// <summary>
    /// Cargo path id of the clicked entity's belt, written by Update on each guess. It is only
    /// consulted when assemId is not above 0.
    /// </summary>
    public int pathId;
    /// <summary>
    /// Assembler id of the clicked entity, written by Update. A value above 0 selects the recipe
    /// guess, and GuessAssemblerRecipe reads it to find the assembler's entity.
    /// </summary>
    public int assemId;
    /// <summary>
    /// One-shot trigger, set from the inspector or by the Mouse3 key. Update clears it before any
    /// check, so exactly one guess is attempted, and a guess that returns early still consumes it.
    /// </summary>
    public bool guess;
    /// <summary>
    /// Text shown as the result, one line per listed recipe, as its name followed by its
    /// percentage. It is cleared at the start of each guess, so it only holds the latest one.
    /// </summary>
    public List<string> itemsResult;

    /// <summary>
    /// Per-guess caches: Update copies the current factory and its pools into these before calling
    /// any walker. GuessBeltItem, CaculateStorage and GuessAssemblerRecipe index them directly, so
    /// those methods must not run before Update has filled them.
    /// </summary>
    GameData gameData;
    PlanetFactory factory;
    CargoPath[] pathPool;
    BeltComponent[] beltPool;
    Cargo[] cargoPool;
    SignData[] signPool;
    EntityData[] entityPool;
    PrebuildData[] prebuildPool;




    //调参数
    public int 传送带上有的物品 = 1;
    /// <summary>
    /// Weight given to an item once per path when it appears as a sign icon on any belt of that
    /// path. 传送带上有的物品 is the weight given once per path to an item found as cargo in the path
    /// buffer.
    /// </summary>
    public int 传送带标记的物品 = 2;
    /// <summary>
    /// Weight given to an item that a source can supply to a belt, storage or assembler. Sources
    /// are splitter filters, miner veins, station slots, tanks, fractionators, exchangers,
    /// generators, inserter filters, producer products, monitors and storage contents.
    /// </summary>
    public int 传送带中间或开头可能会输入的物品 = 3;

    /// <summary>
    /// A candidate recipe with its score, which is the sum of the weights of its ingredients found
    /// among the inputs.
    /// </summary>
    public struct RecipeWeight
    {
        public int recipeId;
        public int weight;

        public RecipeWeight(int _recipeId, int _weight)
        {
            recipeId = _recipeId;
            weight = _weight;
        }
    }

    /// <summary>
    /// Weight of one item inside an ItemResult. weightLocked blocks further additions during the
    /// current pass. An entry created with the default true, or set to true after an addition,
    /// takes no more weight until the caller unlocks every entry at the end of the pass.
    /// </summary>
    public class PathItemWeight
    {
        public int weight;
        public bool weightLocked;

        public PathItemWeight(int _weight, bool _weightLocked = true)
        {
            weight = _weight;
            weightLocked = _weightLocked;
        }
    }

    /// <summary>
    /// Weighted set of items that may reach a belt, storage or assembler, keyed by item id.
    /// totalWeight sums every weight added by the walkers, including weights merged in by Add.
    /// </summary>
    public class ItemResult
    {
        public Dictionary<int, PathItemWeight> data;
        public int totalWeight;

        public ItemResult()
        {
            data = new Dictionary<int, PathItemWeight>();
            totalWeight = 0;
        }

        /// <summary>
        /// Merges another result into this one by summing weights per item id. Example: this holds
        /// item 7 at 3; other holds 7 at 2 and 8 at 1, with total 3. Afterwards 7 is 5, 8 is 1, and
        /// totalWeight grows by 3.
        /// </summary>
        public void Add(ItemResult other)
        {
            foreach (var data in other.data)
            {
                if (this.data.ContainsKey(data.Key))
                {
                    this.data[data.Key].weight += data.Value.weight;
                }
                else
                {
                    // New entries arrive unlocked, so the receiving walker's later passes can
                    // still add to them. Existing entries keep their lock state.
                    this.data.Add(data.Key, new PathItemWeight(data.Value.weight, false));
                }
            }
            totalWeight += other.totalWeight;
        }
    }

    Dictionary<int, ItemResult> caculatedResults;

    Dictionary<int, int> pathToObjTable;

    /// <summary>
    /// Path ids whose GuessBeltItem call is still on the stack. An id is added on entry and removed
    /// before return, so a loop back to the same path stops, while separate branches can read that
    /// path again.
    /// </summary>
    HashSet<int> visitingPaths = new HashSet<int>();
    /// <summary>
    /// Storage ids whose CaculateStorage call is still reading them. This stops storage-to-storage
    /// recursion from cycling.
    /// </summary>
    HashSet<int> visitingStorages = new HashSet<int>();

    // Start is called before the first frame update
    private void Start()
    {
        // Both collections must exist before the first guess, because Update clears itemsResult
        // without a null check.
        itemsResult = new();
        caculatedResults = new Dictionary<int, ItemResult>();
    }

    // Update is called once per frame
    private void Update()
    {
        // The mouse key only sets the flag; the guess itself runs in the same frame below.
        if (Input.GetKeyDown(KeyCode.Mouse3))
        {
            guess = true;
        }
        if (!guess)
        {
            return;
        }
        guess = false;
        gameData = GameMain.data;
        if (gameData == null)
        {
            return;
        }
        PlanetData planetData = gameData.localPlanet;
        // A guess needs a loaded planet and factory. Otherwise the frame ends with the trigger
        // already cleared.
        if (planetData == null || planetData.loading || planetData.factoryLoading)
        {
            return;
        }
        factory = planetData.factory;
        if (factory == null)
        {
            return;
        }
        // The pools are re-cached on every guess, so a later guess on another planet reads that
        // planet's pools.
        pathPool = factory.cargoTraffic.pathPool;
        beltPool = factory.cargoTraffic.beltPool;
        cargoPool = factory.cargoTraffic.container.cargoPool;
        signPool = factory.entitySignPool;
        entityPool = factory.entityPool;
        prebuildPool = factory.prebuildPool;

        // The walkers expect both visit sets to be empty when a guess starts, so marks left by an
        // earlier guess are dropped here.
        itemsResult.Clear();
        visitingPaths.Clear();
        visitingStorages.Clear();



        PlayerController playerController = GameMain.mainPlayer.controller;
        // With no raycast there is no guess, and itemsResult stays empty from the clear above.
        if (playerController.cmd.raycast == null)
        {
            return;
        }
        // The clicked entity decides the mode: its assembler id, and the cargo path id reached
        // through its belt.
        int objId = playerController.cmd.raycast.castEntity.id;

        assemId = entityPool[objId].assemblerId;
        pathId = beltPool[entityPool[objId].beltId].segPathId;



        // An assembler takes precedence over a belt. The recipe list comes back together with its
        // total weight, which turns the scores into percentages.
        if (assemId > 0)
        {
            List<RecipeWeight> recipeWeights = GuessAssemblerRecipe(out int recipeTotalWeight);
            // Sorting puts the highest score first, so the list reads from most to least likely.
            recipeWeights.Sort(this.SortRecipeWeight);
            foreach (RecipeWeight recipeWeight in recipeWeights)
            {
                // Share of the summed score, in percent. Example: scores 15, 4 and 1 give a total
                // of 20, so 75% and 20% are listed and 5% is dropped, because the test is strictly
                // above 5. With a total of 0 every share is NaN and nothing is listed.
                float recipeWeightProbability = (float)recipeWeight.weight / (float)recipeTotalWeight * 100f;
                if (recipeWeightProbability > 5f)
                {
                    this.itemsResult.Add(LDB.recipes.Select(recipeWeight.recipeId).name + " " + recipeWeightProbability + "%");
                }
            }
        }
        else if (pathId > 0)
        {
            Dictionary<int, PathItemWeight> resultData = new Dictionary<int, PathItemWeight>();

            foreach (var data in resultData)
            {
                this.itemsResult.Add(LDB.items.Select(data.Key).name + " " + data.Value.weight);
            }
        }
    }

    /// <summary>
    /// Tells whether an object id is a belt, covering both built entities and prebuilds. An id of 0
    /// returns false.
    /// </summary>
    public bool IsBelt(int objId)
    {
        if (objId < 0) // 预览物体 注意：这里不用原版那种很怪的索引方法了
        {
            // A negative id indexes prebuildPool by its absolute value; for example, -7 reads
            // prebuildPool[7]. The prebuild counts as a belt when its item proto id is one of the
            // three ids tested below.
            int protoId = prebuildPool[-objId].protoId;
            if (protoId > 0)
            {
                ItemProto itemProto = LDB.items.Select(protoId);
                if (itemProto != null)
                {
                    int id = itemProto.ID;
                    if (id == 2001 || id == 2002 || id == 2003)
                    {
                        return true;
                    }
                }
            }
        }
        else if (objId > 0 && entityPool[objId].beltId > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// 可以确定的说，物体一定是传送带
    /// </summary>
    public ItemResult GuessBeltItem(int objId)
    {
        // Builds the result in passes: the path buffer, the belt signs, the input paths, and the
        // objects attached to objId. The buffer, sign, miner and tank passes add an item's weight
        // at most once per pass by locking entries; the other sources add without locking. Results
        // of recursive calls on feeding belts are merged in with Add.
        ItemResult result = new ItemResult();
        Dictionary<int, PathItemWeight> resultData = result.data;

        int beltId = entityPool[objId].beltId;
        // selfPathId is 0 when objId is not a belt. In that case the visit guard and the path
        // passes are skipped.
        int selfPathId = beltId > 0 ? beltPool[beltId].segPathId : 0;
        // A path already being read further up the recursion is counted there, so a loop of
        // paths, splitters or pilers ends here.
        if (selfPathId > 0 && !visitingPaths.Add(selfPathId))
        {
            return result;
        }
        if (beltId > 0)
        {
            CargoPath cargoPath = factory.cargoTraffic.GetCargoPath(beltPool[beltId].segPathId);
            byte[] buffer = cargoPath.buffer;

            // This belt's position in its path's buffer. Only cargo between index 4 and this
            // position is counted.
            int bufferHeadIdx = beltPool[beltId].segIndex + beltPool[beltId].segPivotOffset;
            int bufferTailIdx = 4;
            //传送带上有的物品
            for (int i = bufferTailIdx; i < bufferHeadIdx; ++i)
            {
                // At a byte equal to 250, the next four bytes hold a cargo id as base-100 digits,
                // lowest first, each stored plus one. Example: bytes 3, 2, 1, 1 give 2 + 1*100 + 0
                // + 0 = 102.
                if (buffer[i] == 250)
                {
                    int cargoId = buffer[i + 1] - 1 + (buffer[i + 2] - 1) * 100 + (buffer[i + 3] - 1) * 10000 + (buffer[i + 4] - 1) * 1000000;
                    int itemId = cargoPool[cargoId].item;
                    if (itemId > 0)
                    {
                        if (!resultData.ContainsKey(itemId))
                        {
                            resultData.Add(itemId, new PathItemWeight(传送带上有的物品));
                            result.totalWeight += 传送带上有的物品;
                        }
                        else if (!resultData[itemId].weightLocked)
                        {
                            resultData[itemId].weight += 传送带上有的物品;
                            resultData[itemId].weightLocked = true;
                            result.totalWeight += 传送带上有的物品;
                        }
                    }

                    // Together with the loop's ++, this moves 10 bytes past the marker. A 0 byte
                    // moves 5 bytes, and any other byte moves 1.
                    i += 9;
                }
                else if (buffer[i] == 0)
                {
                    i += 4;
                }
            }
            // Unlocking ends the pass, so the sign pass can add its own weight once to items
            // already found.
            foreach (var data in resultData)
            {
                data.Value.weightLocked = false;
            }

            //传送带标记的物品
            List<int> belts = cargoPath.belts;
            // With the default weights, an item seen as cargo and also as the sign on three belts
            // ends at 1 + 2 = 3. The lock set by the first sign stops the other two.
            for (int j = 0, bn = belts.Count; j < bn; j++)
            {
                int beltEntityId = beltPool[belts[j]].entityId;
                int signItemId = (int)signPool[beltEntityId].iconId0;
                if (signItemId > 0 && LDB.items.Select(signItemId) != null)
                {
                    if (!resultData.ContainsKey(signItemId))
                    {
                        resultData.Add(signItemId, new PathItemWeight(传送带标记的物品));
                        result.totalWeight += 传送带标记的物品;
                    }
                    else if (!resultData[signItemId].weightLocked)
                    {
                        resultData[signItemId].weight += 传送带标记的物品;
                        resultData[signItemId].weightLocked = true;
                        result.totalWeight += 传送带标记的物品;
                    }
                }
            }
            foreach (var data in resultData)
            {
                data.Value.weightLocked = false;
            }

            //其它输入physics通路
            List<int> inputPath = cargoPath.inputPaths;
            // Each path merging into this one is followed upstream by at most one recursive call.
            for (int k = 0, kn = inputPath.Count; k < kn; k++)
            {
                List<int> inputPathBelts = factory.cargoTraffic.GetCargoPath(inputPath[k]).belts;
                int bestConnObjId = 0;
                int bestSegIndex = -1;
                // Among the input path's belts, this picks the slot-0 target that lies on that
                // same path and has the highest segIndex. bestSegIndex starts at -1, so a segIndex
                // of 0 still qualifies.
                for (int l = inputPathBelts.Count, m = 0; m < l; m++)
                {
                    int beltEntityId = beltPool[inputPathBelts[m]].entityId;
                    factory.ReadObjectConn(beltEntityId, 0, out bool isOutput, out int connObjId, out var _);
                    if (connObjId != 0 && isOutput)
                    {
                        int beltId1 = entityPool[connObjId].beltId;
                        if (beltId1 > 0 && beltPool[beltId1].segPathId == inputPath[k] && beltPool[beltId1].segIndex > bestSegIndex)
                        {
                            bestConnObjId = connObjId;
                            bestSegIndex = beltPool[beltId1].segIndex;
                        }
                    }
                }
                // An input path with no matching connection adds nothing.
                if (bestConnObjId != 0)
                {
                    // This recursion follows only a connection whose belt lies on the same input
                    // path, and expands each input path once, through its belt furthest along.
                    var result1 = GuessBeltItem(bestConnObjId);
                    result.Add(result1);
                }
            }
        }


        int oobId = objId;
        do
        {
            // Reads connection slots 1, 4 and 13 of objId and adds whatever the object found there
            // can put on this belt. A prebuild id passes IsBelt but fails the oobId > 0 test.
            if (oobId > 0 && IsBelt(oobId))
            {
                factory.ReadObjectConn(oobId, 1, out bool outputIsOutput, out var outputObjId, out var outputToSlot);
                // Only a non-belt object on slot 1, reached through a connection not flagged as
                // output, is examined. Each of its component ids is checked separately, so an
                // entity with several components adds from each of them.
                if (!outputIsOutput && outputObjId > 0 && entityPool[outputObjId].beltId == 0)
                {
                    //分捡器
                    int splitterId = entityPool[outputObjId].splitterId;
                    int minerId = entityPool[outputObjId].minerId;
                    int stationId = entityPool[outputObjId].stationId;
                    int tankId = entityPool[outputObjId].tankId;
                    int fractionatorId = entityPool[outputObjId].fractionatorId;
                    int powerExcId = entityPool[outputObjId].powerExcId;
                    int pilerId = entityPool[outputObjId].pilerId;
                    int tankId4 = entityPool[outputObjId].powerGenId;
                    if (splitterId > 0)
                    {
                        ref SplitterComponent splitterComponent = ref factory.cargoTraffic.splitterPool[splitterId];
                        // When the splitter has an out filter and its output0 is this belt, only
                        // the filter item is added. Otherwise each of its four inputs above 0 is
                        // followed recursively.
                        if (splitterComponent.outFilter > 0 && splitterComponent.output0 == beltId)
                        {
                            int filterItemId = splitterComponent.outFilter;
                            if (!resultData.ContainsKey(filterItemId))
                            {
                                resultData.Add(filterItemId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                            else if (!resultData[filterItemId].weightLocked)
                            {
                                resultData[filterItemId].weight += 传送带中间或开头可能会输入的物品;
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                        }
                        else
                        {
                            //遍历分拣器输入，zzz自动递归，应该没事。
                            for (int i = 0; i < 4; i++)
                            {
                                int splitterInputBeltId = 0;
                                if (i == 0)
                                {
                                    splitterInputBeltId = splitterComponent.input0;
                                }
                                else if (i == 1)
                                {
                                    splitterInputBeltId = splitterComponent.input1;
                                }
                                else if (i == 2)
                                {
                                    splitterInputBeltId = splitterComponent.input2;
                                }
                                else
                                {
                                    splitterInputBeltId = splitterComponent.input3;
                                }
                                // visitingPaths ends this recursion when an input belt lies on a
                                // path that is already being read.
                                if (splitterInputBeltId > 0)
                                {
                                    var result2 = GuessBeltItem(beltPool[splitterInputBeltId].entityId);
                                    result.Add(result2);
                                }
                            }
                        }
                    }
                    // Each vein product adds weight once per miner, even when several veins share
                    // it, because new entries start locked and the first addition locks the entry.
                    if (minerId > 0)
                    {
                        ref MinerComponent minerComponent = ref factory.factorySystem.minerPool[minerId];
                        int[] veins = minerComponent.veins;
                        for (int veinCount = minerComponent.veinCount, i = 0; i < veinCount; i++)
                        {
                            int veinId = veins[i];
                            if (veinId > 0)
                            {
                                int veinProductId = factory.veinPool[veinId].productId;
                                if (!resultData.ContainsKey(veinProductId))
                                {
                                    resultData.Add(veinProductId, new PathItemWeight(传送带中间或开头可能会输入的物品, true));
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                                else if (!resultData[veinProductId].weightLocked)
                                {
                                    resultData[veinProductId].weight += 传送带中间或开头可能会输入的物品;
                                    resultData[veinProductId].weightLocked = true;
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                            }
                        }
                        foreach (var data in resultData)
                        {
                            data.Value.weightLocked = false;
                        }
                    }
                    if (stationId > 0)
                    {
                        StationComponent stationComponent = factory.transport.stationPool[stationId];
                        if (stationComponent != null)
                        {
                            SlotData[] slots = stationComponent.slots;
                            StationStore[] storage = stationComponent.storage;
                            int storageCount = storage.Length;
                            // The slot index comes from this belt's connection to the station.
                            // Only a slot set to output adds an item.
                            if (slots[outputToSlot].dir == IODir.Output) //输出 等于货物从站台运输到其它地方
                            {
                                // storageIdx is stored one-based: 1 reads storage[0], while 0
                                // gives -1 and adds nothing.
                                int storageIdx = slots[outputToSlot].storageIdx - 1;
                                int itemId = 0;
                                if (storageIdx >= 0 && storageIdx < storageCount)
                                {
                                    itemId = storage[storageIdx].itemId;
                                    if (itemId > 0)
                                    {
                                        if (!resultData.ContainsKey(itemId))
                                        {
                                            resultData.Add(itemId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                            result.totalWeight += 传送带中间或开头可能会输入的物品;
                                        }
                                        else if (!resultData[itemId].weightLocked)
                                        {
                                            resultData[itemId].weight += 传送带中间或开头可能会输入的物品;
                                            result.totalWeight += 传送带中间或开头可能会输入的物品;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (tankId > 0)
                    {
                        ref TankComponent tankComponent = ref factory.factoryStorage.tankPool[tankId];
                        // Up to four tank belts whose isOutput flag is false are followed upstream
                        // recursively.
                        for (int i = 0; i < 4; i++)
                        {
                            int tankBeltId = 0;
                            if (i == 0 && !tankComponent.isOutput0)
                            {
                                tankBeltId = tankComponent.belt0;
                            }
                            else if (i == 1 && !tankComponent.isOutput1)
                            {
                                tankBeltId = tankComponent.belt1;
                            }
                            else if (i == 2 && !tankComponent.isOutput2)
                            {
                                tankBeltId = tankComponent.belt2;
                            }
                            else if (i == 3 && !tankComponent.isOutput3)
                            {
                                tankBeltId = tankComponent.belt3;
                            }
                            if (tankBeltId > 0)
                            {
                                var result1 = GuessBeltItem(beltPool[tankBeltId].entityId);
                                result.Add(result1);
                            }
                        }

                        // Walks this tank and the tanks linked through connection slot 15, adding
                        // each fluid with a positive count. The walk stops when slot 15 holds
                        // nothing or its object is not a tank.
                        do
                        {
                            ref TankComponent tankComponent1 = ref factory.factoryStorage.tankPool[tankId];
                            if (tankComponent1.fluidId > 0 && tankComponent1.fluidCount > 0)
                            {
                                int tankFluidId = tankComponent1.fluidId;
                                if (!resultData.ContainsKey(tankFluidId))
                                {
                                    resultData.Add(tankFluidId, new PathItemWeight(传送带中间或开头可能会输入的物品, true));
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                                else if (!resultData[tankFluidId].weightLocked)
                                {
                                    resultData[tankFluidId].weight += 传送带中间或开头可能会输入的物品;
                                    resultData[tankFluidId].weightLocked = true;
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                            }
                            factory.ReadObjectConn(tankComponent1.entityId, 15, out var _, out var tankOutputObjId1, out var _);
                            if (tankOutputObjId1 <= 0)
                            {
                                break;
                            }
                            tankId = entityPool[tankOutputObjId1].tankId;
                        } while (tankId > 0);
                        // Unlocking ends the tank pass for later sources in this call.
                        foreach (var data in resultData)
                        {
                            data.Value.weightLocked = false;
                        }
                    }
                    if (fractionatorId > 0)
                    {
                        ref FractionatorComponent fractionatorComponent = ref factory.factorySystem.fractionatorPool[fractionatorId];
                        int fractionatorItemId = 0;
                        // belt0 maps to the fractionator's productId, and belt1 or belt2 to its
                        // fluidId. Any other belt adds nothing.
                        if (beltId == fractionatorComponent.belt0)
                        {
                            fractionatorItemId = fractionatorComponent.productId;
                        }
                        else if (beltId == fractionatorComponent.belt1 || beltId == fractionatorComponent.belt2)
                        {
                            fractionatorItemId = fractionatorComponent.fluidId;
                        }
                        if (fractionatorItemId > 0)
                        {
                            if (!resultData.ContainsKey(fractionatorItemId))
                            {
                                resultData.Add(fractionatorItemId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                            else if (!resultData[fractionatorItemId].weightLocked)
                            {
                                resultData[fractionatorItemId].weight += 传送带中间或开头可能会输入的物品;
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                        }
                    }
                    if (powerExcId > 0)
                    {
                        ref PowerExchangerComponent powerExcComponent = ref factory.powerSystem.excPool[powerExcId];
                        int powerExcItemId = 0;
                        // Only a state of exactly -1 or 1 picks an item (emptyId or fullId). Any
                        // other state adds nothing.
                        if (powerExcComponent.state == -1f)
                        {
                            powerExcItemId = powerExcComponent.emptyId;
                        }
                        else if (powerExcComponent.state == 1f)
                        {
                            powerExcItemId = powerExcComponent.fullId;
                        }
                        if (powerExcItemId > 0)
                        {
                            if (!resultData.ContainsKey(powerExcItemId))
                            {
                                resultData.Add(powerExcItemId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                            else if (!resultData[powerExcItemId].weightLocked)
                            {
                                resultData[powerExcItemId].weight += 传送带中间或开头可能会输入的物品;
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                        }
                    }
                    if (pilerId > 0)
                    {
                        // The piler's input belt is followed recursively, and its result is merged
                        // in.
                        int pilerBeltId = factory.cargoTraffic.pilerPool[pilerId].inputBeltId;
                        if (pilerBeltId > 0)
                        {
                            var result1 = GuessBeltItem(beltPool[pilerBeltId].entityId);
                            result.Add(result1);
                        }
                    }
                    if (tankId4 > 0)
                    {
                        // Only a generator flagged gamma adds its productId.
                        ref PowerGeneratorComponent powerGeneratorComponent = ref factory.powerSystem.genPool[tankId4];
                        if (powerGeneratorComponent.gamma)
                        {
                            int gammaItemId = powerGeneratorComponent.productId;
                            if (!resultData.ContainsKey(gammaItemId))
                            {
                                resultData.Add(gammaItemId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                            else if (!resultData[gammaItemId].weightLocked)
                            {
                                resultData[gammaItemId].weight += 传送带中间或开头可能会输入的物品;
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                        }
                    }
                }

                //上传送带，检测传送带输入端
                factory.ReadObjectConn(oobId, 4, out bool inputIsOutput, out var inputObjId, out var _);
                // Slot 4 holds what feeds this belt's input end. A connection flagged as output is
                // skipped.
                if (!inputIsOutput)
                {
                    //有过滤的inserter
                    bool hasFilter = false;
                    int inserterFilterId;
                    if (inputObjId > 0)
                    {
                        // A filtering inserter adds only its filter item, and hasFilter then skips
                        // the lookup of its source.
                        inserterFilterId = entityPool[inputObjId].inserterId;
                        if (inserterFilterId > 0)
                        {
                            ref InserterComponent inserterComponent1 = ref factory.factorySystem.inserterPool[inserterFilterId];
                            if (inserterComponent1.filter > 0)
                            {
                                int inserterFilterItemId = inserterComponent1.filter;
                                if (!resultData.ContainsKey(inserterFilterItemId))
                                {
                                    resultData.Add(inserterFilterItemId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                                else if (!resultData[inserterFilterItemId].weightLocked)
                                {
                                    resultData[inserterFilterItemId].weight += 传送带中间或开头可能会输入的物品;
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                                hasFilter = true;
                            }
                        }
                    }
                    if (!hasFilter)
                    {
                        // Without a filter, the object on slot 1 of the feeder is checked. An
                        // assembler with a recipe, or a lab in matrix mode, adds every product; an
                        // ejector or silo adds its bulletId.
                        factory.ReadObjectConn(inputObjId, 1, out var _, out var outputToBeltObj, out var _);
                        if (outputToBeltObj > 0)
                        {
                            int outputToAssemId = entityPool[outputToBeltObj].assemblerId;
                            int outputToEjectorId = entityPool[outputToBeltObj].ejectorId;
                            int outputToSiloId = entityPool[outputToBeltObj].siloId;
                            int outputToLabId = entityPool[outputToBeltObj].labId;

                            if (outputToAssemId > 0)
                            {
                                ref AssemblerComponent assemblerComponent = ref factory.factorySystem.assemblerPool[outputToAssemId];
                                if (assemblerComponent.recipeId > 0)
                                {
                                    int[] products = assemblerComponent.products;
                                    for (int i = 0, iLength = products.Length; i < iLength; i++)
                                    {
                                        int productId = products[i];
                                        if (!resultData.ContainsKey(productId))
                                        {
                                            resultData.Add(productId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                            result.totalWeight += 传送带中间或开头可能会输入的物品;
                                        }
                                        else if (!resultData[productId].weightLocked)
                                        {
                                            resultData[productId].weight += 传送带中间或开头可能会输入的物品;
                                            result.totalWeight += 传送带中间或开头可能会输入的物品;
                                        }
                                    }
                                }
                            }
                            if (outputToEjectorId > 0)
                            {
                                int ejectorBulletId = factory.factorySystem.ejectorPool[outputToEjectorId].bulletId;
                                if (!resultData.ContainsKey(ejectorBulletId))
                                {
                                    resultData.Add(ejectorBulletId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                                else if (!resultData[ejectorBulletId].weightLocked)
                                {
                                    resultData[ejectorBulletId].weight += 传送带中间或开头可能会输入的物品;
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                            }
                            if (outputToSiloId > 0)
                            {
                                int siloBulletId = factory.factorySystem.siloPool[outputToSiloId].bulletId;
                                if (!resultData.ContainsKey(siloBulletId))
                                {
                                    resultData.Add(siloBulletId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                                else if (!resultData[siloBulletId].weightLocked)
                                {
                                    resultData[siloBulletId].weight += 传送带中间或开头可能会输入的物品;
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                            }
                            if (outputToLabId > 0)
                            {
                                ref LabComponent labComponent = ref factory.factorySystem.labPool[outputToLabId];
                                if (labComponent.matrixMode)
                                {
                                    int[] products = labComponent.products;
                                    for (int i = 0, iLength = products.Length; i < iLength; i++)
                                    {
                                        int productId = products[i];
                                        if (!resultData.ContainsKey(productId))
                                        {
                                            resultData.Add(productId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                            result.totalWeight += 传送带中间或开头可能会输入的物品;
                                        }
                                        else if (!resultData[productId].weightLocked)
                                        {
                                            resultData[productId].weight += 传送带中间或开头可能会输入的物品;
                                            result.totalWeight += 传送带中间或开头可能会输入的物品;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                //传送带输出端不一定只有物品输出，检查其它类型
                factory.ReadObjectConn(oobId, 13, out bool anotherIsOutput, out var outputObjIdAnother, out var _);
                if (!anotherIsOutput && outputObjIdAnother > 0)
                {
                    // A monitor on slot 13 adds its cargo filter only when sandbox tools are
                    // enabled, spawnItemOperator is 1 and the filter is above 0.
                    int outputToMonitorId = entityPool[outputObjIdAnother].monitorId;
                    if (outputToMonitorId > 0)
                    {
                        ref MonitorComponent monitorComponent = ref factory.cargoTraffic.monitorPool[outputToMonitorId];
                        int monitorFilterId;
                        if (GameMain.sandboxToolsEnabled && monitorComponent.spawnItemOperator == 1 && monitorComponent.cargoFilter > 0)
                        {
                            monitorFilterId = monitorComponent.cargoFilter;
                            if (!resultData.ContainsKey(monitorFilterId))
                            {
                                resultData.Add(monitorFilterId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                            else if (!resultData[monitorFilterId].weightLocked)
                            {
                                resultData[monitorFilterId].weight += 传送带中间或开头可能会输入的物品;
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                        }
                    }
                }
            }

            factory.ReadObjectConn(oobId, 1, out var _, out var outputObjOfNextBelt, out var _);
        } while (oobId != objId);

        // Removing the mark on the way out lets another branch of the same guess read this path
        // again. For a non-belt objId the removed id is 0, which is never added.
        visitingPaths.Remove(selfPathId);
        return result;
    }

    /// <summary>
    /// Collects the items that a storage, and the storages chained to it through next, hold or
    /// receive. These are grid contents, inserter filters, products of feeding assemblers and
    /// matrix-mode labs, and other feeding storages merged in recursively.
    /// </summary>
    ItemResult CaculateStorage(int storageId)
    {
        ItemResult result = new ItemResult();
        Dictionary<int, PathItemWeight> resultData = result.data;
        // Holds only the ids this call marked, so ids already marked by an outer call stay marked
        // when this call returns.
        List<int> addedStorages = new List<int>();
        do
        {
            if (visitingStorages.Add(storageId))
            {
                addedStorages.Add(storageId);
            }
            StorageComponent storageComponent = factory.factoryStorage.storagePool[storageId];
            StorageComponent.GRID[] grids = storageComponent.grids;
            // Each item in the grids adds weight once per storage in the chain. The first sighting
            // creates a locked entry, and the unlock after the grid pass lets the next storage add
            // again.
            for (int i = storageComponent.size, j = 0; j < i; j++)
            {
                int gridItemId = grids[j].itemId;
                if (gridItemId > 0)
                {
                    if (!resultData.ContainsKey(gridItemId))
                    {
                        resultData.Add(gridItemId, new PathItemWeight(传送带中间或开头可能会输入的物品));
                        result.totalWeight += 传送带中间或开头可能会输入的物品;
                    }
                    else if (!resultData[gridItemId].weightLocked)
                    {
                        resultData[gridItemId].weight += 传送带中间或开头可能会输入的物品;
                        resultData[gridItemId].weightLocked = true;
                        result.totalWeight += 传送带中间或开头可能会输入的物品;
                    }
                }
            }
            foreach (var data in resultData)
            {
                data.Value.weightLocked = false;
            }

            //都是物品，inserters里的也是
            for (int i = 0; i < 12; i++)
            {
                // Connection slots 0 to 11 of the storage are read, and each one not flagged as
                // output is handled as a feeder.
                factory.ReadObjectConn(storageComponent.entityId, i, out bool isOutput, out var storageInputObjId, out var _);
                if (storageInputObjId != 0 && !isOutput)
                {
                    //inserters里的物品
                    bool hasFilter = false;
                    if (storageInputObjId > 0)
                    {
                        int inserterFilterId = entityPool[storageInputObjId].inserterId;
                        if (inserterFilterId > 0)
                        {
                            ref InserterComponent inserterComponent1 = ref factory.factorySystem.inserterPool[inserterFilterId];
                            if (inserterComponent1.filter > 0)
                            {
                                int inserterFilterItemId = inserterComponent1.filter;
                                if (!resultData.ContainsKey(inserterFilterItemId))
                                {
                                    resultData.Add(inserterFilterItemId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                                else if (!resultData[inserterFilterItemId].weightLocked)
                                {
                                    resultData[inserterFilterItemId].weight += 传送带中间或开头可能会输入的物品;
                                    result.totalWeight += 传送带中间或开头可能会输入的物品;
                                }
                                hasFilter = true;
                            }
                        }
                    }
                    // Without a filter, the object on the feeder's slot 1 decides what is added:
                    // products of an assembler with a recipe or of a matrix-mode lab, or the
                    // recursive contents of another storage.
                    if (!hasFilter)
                    {
                        factory.ReadObjectConn(storageInputObjId, 1, out var _, out var outputToBeltObj, out var _);
                        int outputToAssemId = entityPool[outputToBeltObj].assemblerId;
                        int outputToLabId = entityPool[outputToBeltObj].labId;
                        int outputToInteractStorageId = entityPool[outputToBeltObj].storageId;

                        if (outputToAssemId > 0)
                        {
                            ref AssemblerComponent assemblerComponent = ref factory.factorySystem.assemblerPool[outputToAssemId];
                            if (assemblerComponent.recipeId > 0)
                            {
                                int[] products = assemblerComponent.products;
                                for (int j = 0, jLength = products.Length; j < jLength; j++)
                                {
                                    int productId = products[j];
                                    if (!resultData.ContainsKey(productId))
                                    {
                                        resultData.Add(productId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                        result.totalWeight += 传送带中间或开头可能会输入的物品;
                                    }
                                    else if (!resultData[productId].weightLocked)
                                    {
                                        resultData[productId].weight += 传送带中间或开头可能会输入的物品;
                                        result.totalWeight += 传送带中间或开头可能会输入的物品;
                                    }
                                }
                            }
                        }
                        if (outputToLabId > 0)
                        {
                            ref LabComponent labComponent = ref factory.factorySystem.labPool[outputToLabId];
                            if (labComponent.matrixMode)
                            {
                                int[] products = labComponent.products;
                                for (int j = 0, jLength = products.Length; j < jLength; j++)
                                {
                                    int productId = products[j];
                                    if (!resultData.ContainsKey(productId))
                                    {
                                        resultData.Add(productId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                        result.totalWeight += 传送带中间或开头可能会输入的物品;
                                    }
                                    else if (!resultData[productId].weightLocked)
                                    {
                                        resultData[productId].weight += 传送带中间或开头可能会输入的物品;
                                        result.totalWeight += 传送带中间或开头可能会输入的物品;
                                    }
                                }
                            }
                        }
                        if (outputToInteractStorageId > 0 && !visitingStorages.Contains(outputToInteractStorageId))
                        {
                            // A storage fed by another storage recurses into it unless that
                            // storage is already being read.
                            ItemResult result1 = CaculateStorage(outputToInteractStorageId);
                            result.Add(result1);
                        }
                    }
                }
            }

            // next moves to the chained storage, and 0 or below ends the walk.
            storageId = storageComponent.next;
        } while (storageId > 0);
        foreach (int addedStorage in addedStorages)
        {
            visitingStorages.Remove(addedStorage);
        }
        return result;
    }

    /// <summary>
    /// Builds the input item set of the assembler assemId from its 12 connection slots, then scores
    /// every recipe whose ingredients all appear. recipeTotalWeight returns the sum of the listed
    /// scores.
    /// </summary>
    public List<RecipeWeight> GuessAssemblerRecipe(out int recipeTotalWeight)
    {
        List<RecipeWeight> recipeWeights = new();

        int objId = factory.factorySystem.assemblerPool[assemId].entityId;

        ItemResult result = new ItemResult();
        Dictionary<int, PathItemWeight> resultData = result.data;
        //都是物品
        for (int i = 0; i < 12; i++)
        {
            // Each connection not flagged as output counts as a feeder, and a filtering inserter
            // adds only its filter item.
            factory.ReadObjectConn(objId, i, out bool isOutput, out var assemblerInputObjId, out var _);
            if (assemblerInputObjId != 0 && !isOutput)
            {
                //inserters里的物品
                bool hasFilter = false;
                if (assemblerInputObjId > 0)
                {
                    int inserterFilterId = entityPool[assemblerInputObjId].inserterId;
                    if (inserterFilterId > 0)
                    {
                        ref InserterComponent inserterComponent1 = ref factory.factorySystem.inserterPool[inserterFilterId];
                        if (inserterComponent1.filter > 0)
                        {
                            int inserterFilterItemId = inserterComponent1.filter;
                            if (!resultData.ContainsKey(inserterFilterItemId))
                            {
                                resultData.Add(inserterFilterItemId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                            else if (!resultData[inserterFilterItemId].weightLocked)
                            {
                                resultData[inserterFilterItemId].weight += 传送带中间或开头可能会输入的物品;
                                result.totalWeight += 传送带中间或开头可能会输入的物品;
                            }
                            hasFilter = true;
                        }
                    }
                }
                if (!hasFilter)
                {
                    // Without a filter, the object on the feeder's slot 1 decides the source. A
                    // belt is walked with GuessBeltItem, an assembler with a recipe adds its
                    // products, and a storage chain is read by CaculateStorage.
                    factory.ReadObjectConn(assemblerInputObjId, 1, out var _, out var outputToBeltObj, out var _);
                    if (outputToBeltObj > 0)
                    {
                        int outputToBeltId = entityPool[outputToBeltObj].beltId;
                        int outputToAssemId = entityPool[outputToBeltObj].assemblerId;
                        int outputToInteractStorageId = entityPool[outputToBeltObj].storageId;
                        if (outputToBeltId > 0)
                        {
                            ItemResult result1 = GuessBeltItem(beltPool[outputToBeltId].entityId);
                            result.Add(result1);
                        }
                        if (outputToAssemId > 0)
                        {
                            ref AssemblerComponent assemblerComponent = ref factory.factorySystem.assemblerPool[outputToAssemId];
                            if (assemblerComponent.recipeId > 0)
                            {
                                int[] products = assemblerComponent.products;
                                for (int j = 0, jLength = products.Length; j < jLength; j++)
                                {
                                    int productId = products[j];
                                    if (!resultData.ContainsKey(productId))
                                    {
                                        resultData.Add(productId, new PathItemWeight(传送带中间或开头可能会输入的物品, false));
                                        result.totalWeight += 传送带中间或开头可能会输入的物品;
                                    }
                                    else if (!resultData[productId].weightLocked)
                                    {
                                        resultData[productId].weight += 传送带中间或开头可能会输入的物品;
                                        result.totalWeight += 传送带中间或开头可能会输入的物品;
                                    }
                                }
                            }
                        }
                        // This call does not check the storage id against visitingStorages;
                        // CaculateStorage marks the storages it reads.
                        if (outputToInteractStorageId > 0)
                        {
                            ItemResult result1 = CaculateStorage(outputToInteractStorageId);
                            result.Add(result1);
                        }
                    }
                }
            }
        }


        RecipeProto[] recipeProtos = LDB.recipes.dataArray;
        int recipeProtosCount = recipeProtos.Length;

        recipeTotalWeight = 0;
        for (int i = 0; i < recipeProtosCount; i++)
        {
            int[] recipeProtoItems = recipeProtos[i].Items;
            int recipeProtoItemsCount = recipeProtoItems.Length;
            // A recipe qualifies only when every item in Items is present, and its score is the
            // sum of their weights. Example: ingredients at 3 and 1 score 4, while one missing
            // ingredient drops the recipe. A recipe with no Items qualifies with a score of 0.
            bool canAdd = true;
            int thisWeight = 0;
            for (int j = 0; j < recipeProtoItemsCount; j++)
            {
                if (resultData.ContainsKey(recipeProtoItems[j]))
                {
                    thisWeight += resultData[recipeProtoItems[j]].weight;
                }
                else
                {
                    canAdd = false;
                    break;
                }
            }
            if (canAdd)
            {
                recipeWeights.Add(new RecipeWeight(recipeProtos[i].ID, thisWeight));
                recipeTotalWeight += thisWeight;
            }
        }
        return recipeWeights;
    }

    /// <summary>
    /// Comparison for List.Sort that puts the highest weight first. For lhs 4 and rhs 15 it returns
    /// 11, which is positive, so rhs sorts before lhs.
    /// </summary>
    public int SortRecipeWeight(RecipeWeight lhs, RecipeWeight rhs)
    {
        return rhs.weight - lhs.weight;
    }
}
