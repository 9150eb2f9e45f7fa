/*
 * Raises and flattens terrain around a build site, then moves whatever stands on it to fit the new
 * ground. ComputeFlattenTerrainReform walks the height grid near the center and picks a
 * modification level for each vertex from its distance to the given points. It stores only raised
 * levels in the shared tmp_levelChanges dictionary and returns a summed cost. FlattenTerrainReform
 * relies on that dictionary being filled first: it applies those levels, removes or lowers
 * vegetation, moves veins, may refresh geothermal generators, and then clears the shared buffers.
 * The remaining methods apply or undo a reform over the whole planet, sink veins in a circle, and
 * re-render the heightmap cubemap once meshes have changed.
 */
using System.Collections.Generic;
using UnityEngine;

public partial class PlanetFactory
{
    // 目前几乎出现在所有需要筑土与平整化的位置.
    public int ComputeFlattenTerrainReform(Vector3[] points, Vector3 center, float radius, int pointsCount,
        float fade0 = 3f, float fade1 = 1f)
    {
        var data = planet.data;

        // The dictionary maps a height-grid index to the new level chosen for it. It is shared
        // with FlattenTerrainReform, which applies it and then clears it, so a second compute
        // before the flatten discards the first result.
        tmp_levelChanges ??= new Dictionary<int, int>();
        tmp_levelChanges.Clear();

        // The rotation lays the sample offsets below onto the tangent plane at the center.
        // position holds the planet's real radius and is used both to scale unit vertices and as
        // the base for the cost.
        var rotation = Maths.SphericalRotation(center, 22.5f);
        var position = planet.realRadius;

        var vertices = data.vertices;
        var heightData = data.heightData;
        // heightData stores heights in hundredths, so this is twice the center's height above
        // realRadius*100-20 in world units, capped at 9, and it widens the fade band. Example:
        // realRadius 200 and a stored height of 20130 give (20130-20000+20)*0.01*2 = 3, so the
        // default fade0 of 3 becomes 6.
        var height2 = (heightData[data.QueryIndex(center)] - planet.realRadius * 100f + 20f) * 0.01f * 2f;
        height2 = Mathf.Min(9f, Mathf.Abs(height2));
        fade0 += height2;
        // num2 is the outer radius of the affected disc and num3 is its square, which lets
        // vertices be rejected without a square root.
        var num2 = radius + fade0;
        var num3 = num2 * num2;
        // num4 approximates the arc length of one grid cell, and num5 is the half-width, in cells,
        // of the window scanned around each sample. Example: realRadius 200 and precision 200 give
        // num4 ≈ 1.571; with radius 5 and fade0 6, num2 = 11 and num5 =
        // ceil(11*1.414/1.571*1.5+0.5) = ceil(15.35) = 16, a 33 by 33 window.
        var num4 = position * 3.1415927f / (planet.precision * 2f);
        var num5 = Mathf.CeilToInt(num2 * 1.414f / num4 * 1.5f + 0.5f);
        // There are nine samples: the center plus four axis points and four diagonal points, each
        // 1.414*num2 from it. Together their windows cover more of the disc than a single window
        // at the center would.
        Vector3[] vectors = new Vector3[]
        {
            center,
            center + rotation * (new Vector3(0f, 0f, 1.414f) * num2),
            center + rotation * (new Vector3(0f, 0f, -1.414f) * num2),
            center + rotation * (new Vector3(1.414f, 0f, 0f) * num2),
            center + rotation * (new Vector3(-1.414f, 0f, 0f) * num2),
            center + rotation * (new Vector3(1f, 0f, 1f) * num2),
            center + rotation * (new Vector3(-1f, 0f, -1f) * num2),
            center + rotation * (new Vector3(1f, 0f, -1f) * num2),
            center + rotation * (new Vector3(-1f, 0f, 1f) * num2)
        };

        int stride = data.stride;
        int dataLength = data.dataLength;
        var result = 0;
        // vector17 is the vertex in world units and vector18 is its offset from the center.
        Vector3 vector17, vector18;

        float fade = 8f; // 在物体脚下的完全改变地形区域.
        foreach (var vector19 in vectors)
        {
            // Rows are stride entries apart, so k steps between rows and l steps between entries
            // inside a row; out-of-range indices are skipped, not clamped.
            int num9 = data.QueryIndex(vector19);
            for (int k = -num5; k <= num5; k++)
            {
                int num10 = num9 + k * stride;
                if (num10 >= 0 && num10 < dataLength)
                {
                    for (int l = -num5; l <= num5; l++)
                    {
                        var num11 = num10 + l;
                        // Casting to ulong turns a negative index into a huge value, so one
                        // comparison rejects both ends.
                        if ((ulong)num11 >= (ulong)dataLength)
                            continue;
                        vector17.x = vertices[num11].x * position;
                        vector17.y = vertices[num11].y * position;
                        vector17.z = vertices[num11].z * position;
                        vector18.x = vector17.x - center.x;
                        vector18.y = vector17.y - center.y;
                        vector18.z = vector17.z - center.z;
                        // Vertices outside the disc are skipped, and so is any vertex already
                        // decided from an earlier sample, so overlapping windows neither count
                        // cost twice nor overwrite a level.
                        if (vector18.x * vector18.x + vector18.y * vector18.y + vector18.z * vector18.z >= num3 ||
                            tmp_levelChanges.ContainsKey(num11))
                            continue;
                        // num12 ends as the smallest squared distance from this vertex to any of
                        // the first pointsCount points. With pointsCount 0 it stays infinite and
                        // the vertex is dropped by the fade0 test.
                        var num12 = float.PositiveInfinity;
                        for (int m = 0; m < pointsCount; m++)
                        {
                            var num13 = points[m].x - vector17.x;
                            var num14 = points[m].y - vector17.y;
                            var num15 = points[m].z - vector17.z;
                            var num16 = num13 * num13 + num14 * num14 + num15 * num15;
                            num12 = num12 < num16 ? num12 : num16;
                        }

                        int newlevel = 0, oldlevel = 0, diff = 0;
                        oldlevel = data.GetModLevel(num11);
                        // fade is compared with a squared distance, so the full level 3 covers
                        // vertices within about 2.83 of a point.
                        if (num12 <= fade)
                        {
                            newlevel = 3;
                        }
                        else
                        {
                            // Beyond that core, the remaining squared distance is divided by fade0
                            // squared, and the 1/9 and 4/9 cuts are the squares of one and two
                            // thirds. Example with fade0 6: d² 12 gives 4/36 ≈ 0.11, level 2; d²
                            // 20 gives 12/36 ≈ 0.33, level 1; d² 30 gives 22/36 ≈ 0.61, level 0.
                            num12 -= fade;
                            if (num12 > fade0 * fade0)
                                continue;
                            var ratio = num12 / (fade0 * fade0);
                            if (ratio <= 1f / 9f)
                            {
                                newlevel = 2;
                            }
                            else if (ratio <= 4f / 9f)
                            {
                                newlevel = 1;
                            }
                            else
                            {
                                // A ratio of exactly 1 passes the earlier test but lies on the
                                // edge of the band, so it is skipped here.
                                if (!(ratio < 1f)) continue;
                                newlevel = 0;
                            }
                        }

                        diff = newlevel - oldlevel;
                        // Levels are only ever raised: a lower or equal target leaves the vertex
                        // out of the dictionary and adds no cost.
                        if (newlevel < oldlevel || diff == 0) continue;
                        tmp_levelChanges[num11] = newlevel;
                        // num26 is how far the terrain lies below realRadius+0.2; when the terrain
                        // lies above, the negative amount is doubled and lowers the result.
                        // Example: realRadius 200, height 198.2 and diff 2 give 100*2*2.0/3 ≈
                        // 133.3, floored to 133; height 201.2 and diff 1 give 100*1*(-2)/3 ≈
                        // -66.7, floored to -67.
                        var num25 = heightData[num11] * 0.01f;
                        var num26 = position + 0.2f - num25;
                        if (num26 < 0f)
                        {
                            num26 *= 2f;
                        }
                        var reformCost = 100f * diff * num26 * 0.3333333f;
                        result += Mathf.FloorToInt(reformCost);
                    }
                }
            }
        }

        // The total can be negative when cells above the reference height outweigh those below it.
        return result;
    }

    /// <summary>
    /// Applies the levels left in tmp_levelChanges by ComputeFlattenTerrainReform, then fixes up
    /// vegetation, veins and generators within radius plus fade0 of the center. fade0 is widened
    /// here the same way, so with equal arguments the search area matches the disc the compute
    /// scanned.
    /// </summary>
    public void FlattenTerrainReform(Vector3 center, float radius, int reformSize, bool veinBuried,
        float fade0 = 3f)
    {
        // Both buffers are allocated once, cleared on entry and again on exit, and filled with ids
        // by the non-alloc queries, which return how many entries they wrote.
        tmp_ids ??= new int[1024];
        tmp_entity_ids ??= new int[1024];
        System.Array.Clear(tmp_ids, 0, tmp_ids.Length);
        System.Array.Clear(tmp_entity_ids, 0, tmp_entity_ids.Length);
        var zero = Vector3.zero;
        var data = planet.data;
        var heightData = data.heightData;
        var height2 = (heightData[data.QueryIndex(center)] - planet.realRadius * 100f + 20f) * 0.01f * 2f;
        height2 = Mathf.Min(9f, Mathf.Abs(height2));
        fade0 += height2;
        float TerrainLapper = radius + fade0;
        // num5 is realRadius+0.2 in stored height units, and planeIndex rounds the center's height
        // above realRadius+0.2 to steps of 4/3. Example: realRadius 200 and a center 202.87 from
        // the origin give round(2.67/1.333) = 2 and minHeight = 2*133 + 20020 - 60 = 20226.
        short num5 = (short)(planet.realRadius * 100f + 20f);
        bool levelized = planet.levelized;
        int planeIndex = Mathf.RoundToInt((center.magnitude - 0.2f - planet.realRadius) / 1.3333333f);
        int minHeight = planeIndex * 133 + num5 - 60;
        // seaHeight is in stored units and is taken from planet.radius, not realRadius.
        float seaHeight = planet.radius * 100f - 20f;
        var nearColliderLogic = planet.physics.nearColliderLogic;

        // 遍历有修改地形的区域。
        foreach (var levelChange in tmp_levelChanges)
        {
            // On a levelized planet only vertices at or above minHeight change. For vertices not
            // yet at level 3, the plane index is stored before the level is added.
            if (levelChange.Value <= 0) continue;
            var num14 = heightData[levelChange.Key];
            if (levelized)
            {
                if (num14 >= minHeight)
                {
                    if (data.GetModLevel(levelChange.Key) < 3)
                    {
                        data.SetModPlane(levelChange.Key, planeIndex);
                    }

                    planet.AddHeightMapModLevel(levelChange.Key, levelChange.Value);
                }
            }
            else
            {
                planet.AddHeightMapModLevel(levelChange.Key, levelChange.Value);
            }

            // This uses the height read before the change, so any touched vertex that started
            // below seaHeight marks the land share for a recount.
            if (num14 < seaHeight)
            {
                planet.landPercentDirty = true;
            }
        }

        // UpdateDirtyMeshes reports whether a mesh was rebuilt, and only then is the heightmap
        // cubemap rendered again.
        if (planet.UpdateDirtyMeshes())
        {
            RenderLocalPlanetHeightmap();
        }

        // The shrunken radius feeds only the vegetation and vein circles below; TerrainLapper, the
        // search radius, keeps the unshrunk value.
        radius = radius - reformSize * 0.15f;

        // 根据平整化区域和地形法线平坦程度来调整不同物体或实体的高度.
        var num16 = nearColliderLogic.GetVegetablesInAreaNonAlloc(center, TerrainLapper, tmp_ids);
        // num17 bounds the inner circle where vein heights are forced, num18 the circle where
        // plants are removed, and num19 the outer ring beyond which veins are left alone.
        var num17 = (radius + 1f) * (radius + 1f);
        var num18 = (radius + 2f) * (radius + 2f); // 该区域内的植被直接摧毁
        var num19 = (radius + 10f) * (radius + 10f);
        for (int n = 0; n < num16; n++)
        {
            int num21 = tmp_ids[n];
            zero = vegePool[num21].pos;
            zero -= center;
            // Plants inside num18 with a protoId below 9999 are removed with their effect and
            // sound. Every other plant found is set 0.03 below the new surface and its instance is
            // moved.
            if (zero.x * zero.x + zero.y * zero.y + zero.z * zero.z <= num18 &&
                vegePool[num21].protoId < 9999)
            {
                var def = LDB.veges.Select((int)vegePool[num21].protoId);
                if (def != null)
                {
                    VFEffectEmitter.Emit(def.MiningEffect, vegePool[num21].pos, vegePool[num21].rot);
                    VFAudio.Create(def.MiningAudio, null, vegePool[num21].pos, true);
                }

                RemoveVegeWithComponents(num21);
            }
            else
            {
                float num22 = (float)planet.data.QueryModifiedHeight(vegePool[num21].pos) - 0.03f;
                vegePool[num21].pos = vegePool[num21].pos.normalized * num22;
                GameMain.gpuiManager.AlterModel((int)vegePool[num21].modelIndex, vegePool[num21].modelId, num21,
                    vegePool[num21].pos, vegePool[num21].rot, false);
            }
        }

        // Three depths are used: deepOfs is the buried depth, deepOfs3 lies 5 above it, and
        // deepOfs2 lies 60 below realRadius.
        float deepOfs = planet.realRadius - VEIN_BURIED_OFS;
        float deepOfs2 = planet.realRadius - 60f;
        float deepOfs3 = deepOfs + 5f;
        var bases = enemySystem.bases;
        int length = bases.cursor;
        float num24 = 136.5625f;
        var flag = false;

        //只筛选深矿层并且深矿最终一次都没有被建造到地表的遗迹矿堆进行回填到地表以下，确保矿机坐坑不能强行打空腹矿。
        num16 = veinBuried
            ? nearColliderLogic.GetVeinsInAreaNonAlloc(center, TerrainLapper, tmp_ids)
            : nearColliderLogic.GetVeinsInOceanInAreaNonAlloc(center, TerrainLapper, tmp_ids);
        // veinBuried picks which of the two area queries fills tmp_ids.
        for (int num25 = 0; num25 < num16; num25++)
        {
            int num26 = tmp_ids[num25];
            zero = veinPool[num26].pos;
            var veinLength = zero.magnitude;
            var veinBuriedHeight = (float)planet.data.QueryModifiedHeight(veinPool[num26].pos) - 0.13f;
            // Each vein's target height comes from its current radius. Above deepOfs3 it follows
            // the modified surface 0.13 down, below deepOfs it goes to deepOfs2, and in between it
            // settles at deepOfs.
            if (veinLength > deepOfs3)
            {
                veinLength = veinBuriedHeight;
            }
            else if (veinLength < deepOfs)
            {
                veinLength = deepOfs2;
            }
            else
            {
                veinLength = deepOfs;
            }

            var veinLength2 = veinLength;
            // The distance test uses the vein lifted to the surface height, not its current depth,
            // so buried veins are measured as if they lay on the ground.
            var vector2 = zero.normalized * veinBuriedHeight - center;
            var num28 = vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z;
            if (num28 > num19) continue;
            var physics = planet.physics;
            var colliderId = veinPool[num26].colliderId;
            var colliderData = physics.GetColliderData(colliderId);
            // Inside num17 the height chosen above is overridden. Burying sends the vein to
            // deepOfs; otherwise it rises to the surface only when nothing overlaps its collider
            // footprint and no enemy base lies within squared distance 136.5625.
            if (num28 < num17)
            {
                if (veinBuried)
                {
                    veinLength2 = veinBuried ? deepOfs : veinLength2;
                }
                else
                {
                    var vector3 = zero.normalized * planet.realRadius;
                    var num31 =
                        nearColliderLogic.GetEntitiesInAreaWhenReformNonAlloc(vector3, colliderData.radius,
                            ref tmp_entity_ids);
                    // Bases are scanned from slot 1 up to the cursor, skipping empty or stale
                    // slots. A nearby base bumps the entity count and ends the scan, so it blocks
                    // raising just as an entity would.
                    for (int num32 = 1; num32 < length; num32++)
                    {
                        var dfgbaseComponent = bases[num32];
                        if (dfgbaseComponent == null || dfgbaseComponent.id != num32)
                            continue;
                        var vector4 = vector3 - (Vector3)enemyPool[dfgbaseComponent.enemyId].pos;
                        if (vector4.sqrMagnitude >= num24)
                            continue;
                        num31++;
                        break;
                    }

                    if (num31 == 0)
                    {
                        veinLength2 = veinBuriedHeight;
                    }
                }
            }

            // colliderId packs a chunk index above bit 20 and a slot in its low 20 bits; for
            // example, (3 << 20) | 17 addresses slot 17 of chunk 3. The collider sits 0.4 above
            // the vein, and physics is flagged dirty after the move.
            var pos = colliderData.pos.normalized * (veinLength2 + 0.4f);
            var num33 = colliderId >> 20;
            colliderId &= 1048575;
            physics.colChunks[num33].colliderPool[colliderId].pos = pos;
            veinPool[num26].pos = zero.normalized * veinLength2;
            physics.SetPlanetPhysicsColliderDirty();
            var position = veinPool[num26].pos;
            var rotation =
                Maths.SphericalRotation(veinPool[num26].pos, UnityEngine.Random.value * 360f);
            // A vein moved by more than 0.1 gets a new rotation with a random angle; otherwise
            // only its position is passed to the model.
            if ((zero - veinPool[num26].pos).sqrMagnitude > 0.01)
            {
                GameMain.gpuiManager.AlterModel((int)veinPool[num26].modelIndex,
                    veinPool[num26].modelId, num26, position, rotation, false);
            }
            else
            {
                GameMain.gpuiManager.AlterModel((int)veinPool[num26].modelIndex,
                    veinPool[num26].modelId, num26, veinPool[num26].pos, false);
            }

            //更新开采机的位置像素，如果开采机在开采的话。
            var veinProto = LDB.veins.Select((int)veinPool[num26].type);
            // Miner models on the vein follow its new radius: the base sits 0.1 above it, and the
            // circles sit 0.4, 0.6, 0.8 and 1.0 above it for miners 0 to 3.
            if (veinProto != null)
            {
                var num35 = position.magnitude;
                var vector6 = position / num35;
                if (veinPool[num26].minerId0 > 0)
                {
                    GameMain.gpuiManager.AlterModel(veinProto.MinerBaseModelIndex,
                        veinPool[num26].minerBaseModelId, veinPool[num26].minerId0,
                        vector6 * (num35 + 0.1f), false);
                    GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                        veinPool[num26].minerCircleModelId0, veinPool[num26].minerId0,
                        vector6 * (num35 + 0.4f), false);
                }

                if (veinPool[num26].minerId1 > 0)
                {
                    GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                        veinPool[num26].minerCircleModelId1, veinPool[num26].minerId1,
                        vector6 * (num35 + 0.6f), false);
                }

                if (veinPool[num26].minerId2 > 0)
                {
                    GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                        veinPool[num26].minerCircleModelId2, veinPool[num26].minerId2,
                        vector6 * (num35 + 0.8f), false);
                }

                if (veinPool[num26].minerId3 > 0)
                {
                    GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                        veinPool[num26].minerCircleModelId3, veinPool[num26].minerId3,
                        vector6 * (num35 + 1f), false);
                }
            }

            // flag records whether any vein crossed deepOfs3 in either direction. The scenario is
            // told once, with 1 when burying and 2 otherwise.
            if ((veinLength > deepOfs3 && veinLength2 < deepOfs3) ||
                (veinLength < deepOfs3 && veinLength2 > deepOfs3)
            )
            {
                flag = true;
            }
        }

        if (flag && GameMain.gameScenario != null)
        {
            GameMain.gameScenario.NotifyOnVeinReformed(veinBuried ? 1 : 2);
        }

        // Only when waterItemId is -1 do generators in the area get their geothermal strength
        // recomputed from position and rotation. gen is a ref, so the new value is written into
        // genPool.
        if (planet.waterItemId == -1)
        {
            var num36 = nearColliderLogic.GetEntitiesInAreaWhenReformNonAlloc(center, TerrainLapper,
                ref tmp_entity_ids);
            for (int num37 = 0; num37 < num36; num37++)
            {
                int genId = entityPool[tmp_entity_ids[num37]].powerGenId;
                if (genId <= 0)
                    continue;
                ref var gen = ref powerSystem.genPool[genId];
                if (gen.id != genId || !gen.geothermal)
                    continue;
                gen.gthStrength = powerSystem.CalculateGeothermalStrenth(entityPool[tmp_entity_ids[num37]].pos,
                    entityPool[tmp_entity_ids[num37]].rot, gen.baseRuinId);
            }
        }

        // Clearing here lets the next ComputeFlattenTerrainReform start empty, and the GPU sync
        // pushes every model change made above.
        tmp_levelChanges.Clear();
        System.Array.Clear(tmp_ids, 0, tmp_ids.Length);
        System.Array.Clear(tmp_entity_ids, 0, tmp_entity_ids.Length);
        GameMain.gpuiManager.SyncAllGPUBuffer();
    }

    /// <summary>
    /// Sets the whole surface of a non-gas planet to one reform type and color, marks every mod
    /// byte, removes all vegetation, and puts every vein either at the buried depth or just above
    /// realRadius.
    /// </summary>
    public void PlanetReformAll(int type, int color, bool bury)
    {
        if (planet.type == EPlanetType.Gas) return;
        // type keeps its low 3 bits and color its low 5, packed as type*32+color. For example,
        // type 2 and color 5 give 69, and a type of 9 becomes 1.
        type &= 7;
        color &= 31;
        byte reformType = (byte)(type * 32 + color);
        // This works through planet.factory's platform system and vein pool. EnsureReformData runs
        // first so that reformData exists at maxReformCount length.
        var factory = planet.factory;
        var platformSystem = factory.platformSystem;
        platformSystem.EnsureReformData();
        int maxReformCount = platformSystem.maxReformCount;
        for (int i = 0; i < maxReformCount; i++)
        {
            platformSystem.reformData[i] = reformType;
        }
        var modData = planet.data.modData;
        maxReformCount = modData.Length;
        for (int i = 0; i < maxReformCount; i++)
        {
            // Every mod byte is set to 51 and every dirty flag is raised, so UpdateDirtyMeshes
            // rebuilds all meshes.
            modData[i] = 51;
        }
        var dirtyFlags = planet.dirtyFlags;
        maxReformCount = dirtyFlags.Length;
        for (int i = 0; i < maxReformCount; i++)
        {
            dirtyFlags[i] = true;
        }
        planet.landPercentDirty = true;
        if (planet.UpdateDirtyMeshes())
            factory.RenderLocalPlanetHeightmap();
        // Pools are walked from index 1, as in the other loops of this class.
        for (int i = 1; i < vegeCursor; i++)
        {
            RemoveVegeWithComponents(i);
        }
        PlanetPhysics physics = planet.physics;
        float deepOfs = planet.realRadius - VEIN_BURIED_OFS;
        float deepOfs2 = planet.realRadius + 0.07f;
        // num5 is the target radius for all veins: deepOfs when burying, otherwise 0.07 above
        // realRadius. Colliders go 0.4 higher, as in FlattenTerrainReform.
        float num5 = bury ? deepOfs : deepOfs2;
        var veinpool = factory.veinPool;
        maxReformCount = factory.veinCursor;
        for (int i = 1; i < maxReformCount; i++)
        {
            Vector3 pos = veinpool[i].pos;
            int colliderId = veinpool[i].colliderId;
            ColliderData colliderData = physics.GetColliderData(colliderId);
            float num7 = num5;
            Vector3 pos2 = colliderData.pos.normalized * (num7 + 0.4f);
            int num8 = colliderId >> 20;
            colliderId &= 1048575;
            physics.colChunks[num8].colliderPool[colliderId].pos = pos2;
            veinpool[i].pos = pos.normalized * num7;
            Quaternion rotation = Maths.SphericalRotation(veinpool[i].pos, UnityEngine.Random.value * 360f);
            physics.SetPlanetPhysicsColliderDirty();
            GameMain.gpuiManager.AlterModel((int)veinpool[i].modelIndex, veinpool[i].modelId, i, veinpool[i].pos, rotation, false);
        }
        GameMain.gpuiManager.SyncAllGPUBuffer();
    }

    /// <summary>
    /// Undoes reforms: clears mod data and reform types, regrows the planet's generated vegetation,
    /// and returns veins to the unmodified surface height.
    /// </summary>
    public void PlanetReformRevert()
    {
        if (planet.type == EPlanetType.Gas) return;
        var data = planet.data;
        // Only the first dataLength/2 bytes of modData are cleared.
        int array = data.dataLength / 2;
        byte[] modData = data.modData;
        for (int i = 0; i < array; i++)
        {
            modData[i] = 0;
        }
        var dirtyArray = planet.dirtyFlags;
        array = dirtyArray.Length;
        for (int i = 0; i < array; i++)
        {
            dirtyArray[i] = true;
        }
        platformSystem.EnsureReformData();
        array = platformSystem.maxReformCount;
        for (int i = 0; i < array; i++)
        {
            platformSystem.SetReformType(i, 0);
            platformSystem.SetReformColor(i, 0);
        }

        // RegenerateVegetations fills planet.data's vegetation pool. The factory's own plants are
        // removed before that pool is copied over, and capacity gets two extra slots.
        planet.RegenerateVegetations();
        var physics = planet.physics;

        for (int i = 1; i < vegeCursor; i++)
        {
            RemoveVegeWithComponents(i);
        }

        SetVegeCapacity(data.vegeCursor + 2);
        vegeCursor = data.vegeCursor;
        vegeRecycleCursor = 0;
        System.Array.Copy(data.vegePool, vegePool, vegeCursor);
        Debug.Log("vege count = " + (vegeCursor - 1));
        var vegeProtos = PlanetModelingManager.vegeProtos;
        for (int i = 1; i < vegeCursor; i++)
        {
            // Copied entries carry ids from the planet data, so model and collider ids are reset
            // to 0 before they are created anew.
            if (vegePool[i].id != i) continue;
            var vegeProto = vegeProtos[vegePool[i].protoId];
            if (vegeProto != null)
            {
                vegePool[i].modelId = 0;
                vegePool[i].colliderId = 0;
                vegePool[i].modelId = GameMain.gpuiManager.AddModel(vegePool[i].modelIndex, i, vegePool[i].pos,
                    vegePool[i].rot, false);
                var colliders = vegeProto.prefabDesc.colliders;
                // Each BindToObject call receives the colliderId stored by the previous collider,
                // and its result replaces that id.
                for (int num4 = 0; colliders != null && num4 < colliders.Length; num4++)
                {
                    vegePool[i].colliderId = physics.AddColliderData(colliders[num4]
                        .BindToObject(i, vegePool[i].colliderId, EObjectType.Vegetable, vegePool[i].pos,
                            vegePool[i].rot, vegePool[i].scl));
                }
            }

            // Every copied plant with a matching id is added to the static hash buckets, whether
            // or not its proto was found.
            vegePool[i].hashAddress =
                hashSystemStatic.AddObjectToBucket(i, vegePool[i].pos, EObjectType.Vegetable);
        }

        Debug.Log("vein count = " + (veinCursor - 1));
        var veinProtos = PlanetModelingManager.veinProtos;
        for (int i = 1; i < veinCursor; i++)
        {
            if (veinPool[i].id != i) continue;
            // Empty veins are removed. Others are compared by squared radius with the surface
            // height 0.13 down and skipped when within 20. Example: a target of 200 and a vein at
            // 200.04 give |40000 - 40016.0| = 16, so it stays; at 200.1 the gap is 40.01 and it is
            // moved.
            if (veinPool[i].amount <= 0)
            {
                RemoveVeinData(i);
            }
            else
            {
                float num4 = data.QueryModifiedHeight(veinPool[i].pos) - 0.13f;
                if (Mathf.Abs(num4 * num4 - veinPool[i].pos.sqrMagnitude) < 20f)
                    continue;
                int colliderId = veinPool[i].colliderId;
                var colliderData = physics.GetColliderData(colliderId);
                // Collider packing and miner offsets are the same as in FlattenTerrainReform. The
                // rotation here is always random, because only veins far enough off reach this
                // point.
                Vector3 pos = colliderData.pos.normalized * (num4 + 0.4f);
                int num5 = colliderId >> 20;
                colliderId &= 1048575;
                physics.colChunks[num5].colliderPool[colliderId].pos = pos;
                veinPool[i].pos = veinPool[i].pos.normalized * num4;
                Quaternion rotation =
                    Maths.SphericalRotation(veinPool[i].pos, UnityEngine.Random.value * 360f);
                var position = veinPool[i].pos;
                GameMain.gpuiManager.AlterModel((int)veinPool[i].modelIndex, veinPool[i].modelId, i,
                    position, rotation, false);
                var veinProto = LDB.veins.Select((int)veinPool[i].type);
                if (veinProto != null)
                {
                    var num6 = position.magnitude;
                    var vector2 = position / num6;
                    if (veinPool[i].minerId0 > 0)
                    {
                        GameMain.gpuiManager.AlterModel(veinProto.MinerBaseModelIndex,
                            veinPool[i].minerBaseModelId, veinPool[i].minerId0,
                            vector2 * (num6 + 0.1f), false);
                        GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                            veinPool[i].minerCircleModelId0, veinPool[i].minerId0,
                            vector2 * (num6 + 0.4f), false);
                    }

                    if (veinPool[i].minerId1 > 0)
                    {
                        GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                            veinPool[i].minerCircleModelId1, veinPool[i].minerId1,
                            vector2 * (num6 + 0.6f), false);
                    }

                    if (veinPool[i].minerId2 > 0)
                    {
                        GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                            veinPool[i].minerCircleModelId2, veinPool[i].minerId2,
                            vector2 * (num6 + 0.8f), false);
                    }

                    if (veinPool[i].minerId3 > 0)
                    {
                        GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                            veinPool[i].minerCircleModelId3, veinPool[i].minerId3,
                            vector2 * (num6 + 1f), false);
                    }
                }
            }
        }

        // Meshes are rebuilt after all the dirty flags set above, and collider dirtiness is
        // flagged once at the end.
        planet.landPercentDirty = true;
        if (planet.UpdateDirtyMeshes())
        {
            RenderLocalPlanetHeightmap();
        }

        GameMain.gpuiManager.SyncAllGPUBuffer();
        physics.SetPlanetPhysicsColliderDirty();
    }

    /// <summary>
    /// Sinks veins found within radius of center. Veins inside radius+1 go to realRadius minus
    /// buriedOffset, and others are placed according to their current depth.
    /// </summary>
    public void BuriedVeins(Vector3 center, float radius, float buriedOffset = 50f)
    {
        tmp_ids ??= new int[1024];
        System.Array.Clear(tmp_ids, 0, tmp_ids.Length);
        // With the default offset of 50 and realRadius 200, the local realRadius is 150 and
        // deepOfs2 is 155. A vein above 155 follows the surface 0.13 down; one at or below 155
        // goes to 150.
        float realRadius = planet.realRadius - buriedOffset;
        float deepOfs2 = realRadius + 5f;
        float num5 = (radius + 1f) * (radius + 1f);
        float num6 = (radius + 10f) * (radius + 10f);
        var planetData = planet.data;
        var physics = planet.physics;
        // Returns before querying when the planet has no physics, leaving tmp_ids cleared.
        if (physics == null) return;
        int count = physics.nearColliderLogic.GetVeinsInAreaNonAlloc(center, radius, tmp_ids);
        for (int i = 0; i < count; i++)
        {
            int num7 = tmp_ids[i];
            var vector = veinPool[num7].pos;
            float num8 = vector.magnitude;
            float num9 = (float)planetData.QueryModifiedHeight(veinPool[num7].pos) - 0.13f;
            if (num8 > deepOfs2)
            {
                num8 = num9;
            }
            else
            {
                num8 = realRadius;
            }

            float num10 = num8;
            // As in FlattenTerrainReform, distance is measured with the vein lifted to the
            // surface, and veins beyond radius+10 are skipped.
            var vector2 = vector.normalized * num9 - center;
            float num11 = vector2.x * vector2.x + vector2.y * vector2.y + vector2.z * vector2.z;
            if (num11 > num6)
                continue;
            int colliderId = veinPool[num7].colliderId;
            var colliderData = physics.GetColliderData(colliderId);
            if (num11 < num5)
            {
                num10 = realRadius;
            }

            Vector3 pos = colliderData.pos.normalized * (num10 + 0.4f);
            int num12 = colliderId >> 20;
            colliderId &= 1048575;
            physics.colChunks[num12].colliderPool[colliderId].pos = pos;
            veinPool[num7].pos = vector.normalized * num10;
            physics.SetPlanetPhysicsColliderDirty();
            Quaternion rotation = Maths.SphericalRotation(veinPool[num7].pos, UnityEngine.Random.value * 360f);
            var position = veinPool[num7].pos;
            // Moves of more than 0.1 get a random rotation, and miners on the vein follow at the
            // same offsets as in FlattenTerrainReform.
            if ((vector - veinPool[num7].pos).sqrMagnitude > 0.01)
            {
                GameMain.gpuiManager.AlterModel((int)veinPool[num7].modelIndex, veinPool[num7].modelId, num7,
                    position, rotation, false);
            }
            else
            {
                GameMain.gpuiManager.AlterModel((int)veinPool[num7].modelIndex, veinPool[num7].modelId, num7,
                    veinPool[num7].pos, false);
            }
            var veinProto = LDB.veins.Select((int)veinPool[num7].type);
            if (veinProto != null)
            {
                var num13 = position.magnitude;
                var vector3 = position / num13;
                if (veinPool[num7].minerId0 > 0)
                {
                    GameMain.gpuiManager.AlterModel(veinProto.MinerBaseModelIndex,
                        veinPool[num7].minerBaseModelId, veinPool[num7].minerId0,
                        vector3 * (num13 + 0.1f), false);
                    GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                        veinPool[num7].minerCircleModelId0, veinPool[num7].minerId0,
                        vector3 * (num13 + 0.4f), false);
                }

                if (veinPool[num7].minerId1 > 0)
                {
                    GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                        veinPool[num7].minerCircleModelId1, veinPool[num7].minerId1,
                        vector3 * (num13 + 0.6f), false);
                }

                if (veinPool[num7].minerId2 > 0)
                {
                    GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                        veinPool[num7].minerCircleModelId2, veinPool[num7].minerId2,
                        vector3 * (num13 + 0.8f), false);
                }

                if (veinPool[num7].minerId3 > 0)
                {
                    GameMain.gpuiManager.AlterModel(veinProto.MinerCircleModelIndex,
                        veinPool[num7].minerCircleModelId3, veinPool[num7].minerId3,
                        vector3 * (num13 + 1f), false);
                }
            }
        }

        System.Array.Clear(tmp_ids, 0, tmp_ids.Length);
    }

    /// <summary>
    /// Re-renders the heightmap cubemap of the current local planet, which can differ from this
    /// factory's planet. The camera's culling mask is swapped for the render and restored
    /// afterwards.
    /// </summary>
    public void RenderLocalPlanetHeightmap()
    {
        var planetData = GameMain.localPlanet;
        if (planetData != null)
        {
            var otherparam = PlanetModelingManager.heightmapCamera.cullingMask;
            PlanetModelingManager.heightmapCamera.cullingMask = 512;
            PlanetModelingManager.heightmapCamera.RenderToCubemap(planetData.heightmap, 63);
            PlanetModelingManager.heightmapCamera.cullingMask = otherparam;
        }
    }
}
