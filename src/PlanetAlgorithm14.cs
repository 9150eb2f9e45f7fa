/*
 * Builds a volcanic planet. GenerateTerrain writes a height and a biome value for every vertex of
 * planet.data, and GenerateVegetables then reads those arrays back to place trees and ground
 * details, so it has to run afterwards. Channels are carved where the absolute value of a
 * low-frequency noise is near zero, and a regional mask gates them. All other ground takes a
 * canyon-and-plateau highland profile, and any ground that ends below -0.3 is pushed into a deep
 * smooth basin. Both methods seed their noises from planet.seed through a fixed order of draws, so
 * a seed reproduces the same world only while that order is kept.
 */
using System;
using UnityEngine;

// Volcanic world: lava channels run along the zero band of a low-frequency boundary noise,
// scorched highland fills the rest.
public class PlanetAlgorithm14 : PlanetAlgorithm
{
    // Half-width of the lava band around the boundary noise's zero line.
    const double LAVAWIDTH = 0.12;

    /// <summary>
    /// modX and modY are not read, so the shape depends only on planet.seed, the radius and the
    /// vertex positions. The four noise fields are seeded from consecutive draws of one
    /// DotNet35Random, so reordering or adding a Next call reshapes the whole planet.
    /// </summary>
    public override void GenerateTerrain(double modX, double modY)
    {
        double num  = 0.007;
        double num2 = 0.007;
        double num3 = 0.007;
        DotNet35Random dotNet35Random = new DotNet35Random(planet.seed);
        int seed  = dotNet35Random.Next();
        int seed2 = dotNet35Random.Next();
        int seed3 = dotNet35Random.Next();
        int seed4 = dotNet35Random.Next();
        SimplexNoise simplexNoise  = new SimplexNoise(seed);
        SimplexNoise simplexNoise2 = new SimplexNoise(seed2);
        SimplexNoise simplexNoise3 = new SimplexNoise(seed3);
        SimplexNoise simplexNoise4 = new SimplexNoise(seed4);
        PlanetRawData data = this.planet.data;
        // Each vertex is scaled from the unit sphere to the planet radius, so every noise
        // frequency below is per world unit.
        for (int i = 0; i < data.dataLength; i++)
        {
            double num4 = (double)data.vertices[i].x * (double)this.planet.radius;
            double num5 = (double)data.vertices[i].y * (double)this.planet.radius;
            double num6 = (double)data.vertices[i].z * (double)this.planet.radius;
            // Low-frequency domain coordinates — used to sense whether this area is lava or wasteland.
            double lSX = Maths.Levelize(num4 * 0.007 / 2.0, 1.0, 0.0);
            double lSY = Maths.Levelize(num5 * 0.007 / 2.0, 1.0, 0.0);
            double lSZ = Maths.Levelize(num6 * 0.007 / 2.0, 1.0, 0.0);
            // Light warp — keeps the boundary organic and rippled, not a clean line.
            lSX += simplexNoise3.Noise(num4 * 0.05, num5 * 0.05, num6 * 0.05) * 0.04;
            // Each axis samples simplexNoise3 with its arguments rotated, so one field gives three
            // different offsets of at most 0.04 times its value.
            lSY += simplexNoise3.Noise(num5 * 0.05, num6 * 0.05, num4 * 0.05) * 0.04;
            lSZ += simplexNoise3.Noise(num6 * 0.05, num4 * 0.05, num5 * 0.05) * 0.04;
            // Lava strength: 1 on the boundary line, fading to 0 at LAVAWIDTH.
            double boundary = System.Math.Abs(simplexNoise4.Noise(lSX, lSY, lSZ));
            // The scaled distance already reaches 1 at boundary 0.02, so the clamp below leaves a
            // full-strength core. At boundary 0.07 it is 0.5, which squares to 0.25. At 0.12 or
            // beyond it is 0.
            double lava = (LAVAWIDTH - boundary) * 10.0;
            lava = ((lava > 0.0) ? ((lava > 1.0) ? 1.0 : lava) : 0.0);
            lava *= lava;
            // A lower-frequency FBM gates the channels over whole regions. The mask is 1 where
            // that noise is at least -0.02, 0 at -0.22 or below, and ramps linearly in between.
            double lavaMask = (simplexNoise3.Noise3DFBM(num5 * 0.005, num6 * 0.005, num4 * 0.005, 4, 0.5, 2.0) + 0.22) * 5.0;
            lavaMask = ((lavaMask > 0.0) ? ((lavaMask > 1.0) ? 1.0 : lavaMask) : 0.0);
            // This sine warp of up to 3 units per axis runs after the lava sampling, so channels
            // follow the unwarped position. num6 uses num4 as already shifted on the line above.
            num4 += Math.Sin(num5 * 0.15) * 3.0;
            num5 += Math.Sin(num6 * 0.15) * 3.0;
            num6 += Math.Sin(num4 * 0.15) * 3.0;
            double height = 0.0;
            double bioo  = 0.0;
            // num7 sets the main shape and num8 with num10 forms a ridge term. num9 is fine detail
            // sampled at twice the frequency along y, and it is reused later for height jitter and
            // biome noise.
            double num7  = simplexNoise.Noise3DFBM(num4 * num * 1.0, num5 * num2 * 1.1, num6 * num3 * 1.0, 6, 0.5, 1.8);
            double num8  = simplexNoise2.Noise3DFBM(num4 * num * 1.3 + 0.5, num5 * num2 * 2.8 + 0.2, num6 * num3 * 1.3 + 0.7, 3, 0.5, 2.0) * 2.0;
            double num9  = simplexNoise2.Noise3DFBM(num4 * num * 6.0, num5 * num2 * 12.0, num6 * num3 * 6.0, 2, 0.5, 2.0) * 2.0;
            double num10 = simplexNoise2.Noise3DFBM(num4 * num * 0.8, num5 * num2 * 0.8, num6 * num3 * 0.8, 2, 0.5, 2.0) * 2.0;
            double num11 = num7 * 2.0 + 0.92;
            // The ridge term counts only where num8 * |num10 + 0.5| exceeds 0.35, and it adds at
            // most 1.
            num11 += Mathf.Clamp01((float)(num8 * (double)Mathf.Abs((float)num10 + 0.5f) - 0.35) * 1f);
            // After this clamp num11 is never negative.
            if (num11 < 0.0) num11 = 0.0;
            double num12 = num11;
            num12 = Maths.Levelize2(num11, 1.0, 0.0);
            // Levelize4 is applied only to positive results; num12 then picks the band of the
            // height profile below.
            if (num12 > 0.0)
            {
                num12 = Maths.Levelize2(num11, 1.0, 0.0); // double Levelize2 — deep canyons
                num12 = Maths.Levelize4(num12, 1.0, 0.0);
            }
            // This is a piecewise profile, and Mathf.Lerp clamps its t to 0..1. num12 at or below
            // 0 maps into -4..0, (0,1] into 0..0.3, (1,2] into 0.3..1.4 and above 2 into 1.4..2.7,
            // with num9 jitter on the positive bands. For example, num12 = 1.5 gives Lerp(0.3,
            // 1.4, 0.5) = 0.85 plus num9 * 0.12.
            double num13 = (num12 > 0.0) ? ((num12 > 1.0) ? ((num12 > 2.0) ? ((double)Mathf.Lerp(1.4f, 2.7f, (float)num12 - 2f) + num9 * 0.12) : ((double)Mathf.Lerp(0.3f, 1.4f, (float)num12 - 1f) + num9 * 0.12)) : ((double)Mathf.Lerp(0f, 0.3f, (float)num12) + num9 * 0.1)) : ((double)Mathf.Lerp(-4f, 0f, (float)num12 + 1f));
            if (num11 < 0.0) num11 *= 2.0;
            // Below 1, num11 is reshaped with Levelize before it becomes the biome value.
            if (num11 < 1.0) num11 = Maths.Levelize(num11, 1.0, 0.0);

            // Lava sinks the ground; untouched ground takes the highland profile.
            height -= lava * 1.2 * lavaMask;
            // lava and lavaMask are both non-negative, so height is still 0 exactly when their
            // product is 0. Only lava-free ground takes the highland profile. Lava ground keeps
            // its depth of down to -1.2 whatever num13 is.
            if (height >= 0.0)
            {
                height = num13;
            }
            // The 0.1 drop applies to both kinds of ground, so a channel with lava and mask both
            // at 1 ends at -1.3 before the basin step.
            height -= 0.1;
            bioo = Mathf.Abs((float)num11);
            // Low ground blends toward the top biome value.
            double lowness = Mathf.Clamp01((float)((-height + 2.0) / 2.5));
            // The tenth power keeps lowness near 0 for most ground. Height 0 gives 0.8^10 ≈ 0.11,
            // while any height at or below -0.5 gives 1, which drives channel cells to biome 2.
            lowness = Math.Pow(lowness, 10.0);
            bioo = (1.0 - lowness) * bioo + lowness * 2.0;
            // Clamping before the noise step lets fully low cells end at exactly 2, since the
            // noise added next is scaled by 1 - lowness.
            bioo = ((bioo > 0.0) ? ((bioo > 2.0) ? 2.0 : bioo) : 0.0);
            // Values above 1.8 have num9 subtracted at 0.8 strength, and lower ones have num9
            // added at 0.2. The sum may leave 0..2 again; the store clamps it.
            bioo += ((bioo > 1.8) ? (-num9 * 0.8) : (num9 * 0.2)) * (1.0 - lowness);

            // Ground below -0.3 drops into a smooth basin with a little noise on its floor.
            double basin = -0.3 - height;
            if (basin > 0.0)
            {
                double num16 = simplexNoise2.Noise(num4 * 0.16, num5 * 0.16, num6 * 0.16) - 1.0;
                basin = ((basin > 1.0) ? 1.0 : basin);
                // This is a smoothstep of the clamped depth. Height -0.5 gives basin 0.2, which
                // becomes 0.104, so height turns into about -1.34. Any height at or below -1.3
                // gives 1 and a floor near -10.3.
                basin = (3.0 - basin - basin) * basin * basin;
                // basin^4 keeps the floor noise num16 off the shallow rim and gives it its full
                // 0.5 weight only at the bottom.
                height = -0.3 - basin * 10.0 + basin * basin * basin * basin * num16 * 0.5;
            }

            // Heights are stored in a ushort as hundredths of a unit from the planet centre, with
            // 0.2 added. For radius 200 and height -10.3 the stored value is about 18990.
            data.heightData[i] = (ushort)((this.planet.radius + height + 0.2) * 100.0);
            // Biome is stored as bioo * 100 clamped to 0..200, so 2.0 is the largest biome that
            // can be stored.
            data.biomoData[i]  = (byte)Mathf.Clamp((float)(bioo * 100.0), 0f, 200f);
        }
    }

    /// <summary>
    /// Scatters vegetation on about a quarter of the vertices using the heights and biomes written
    /// by GenerateTerrain. It returns without placing anything when the theme is not found.
    /// </summary>
    public override void GenerateVegetables()
    {
        ThemeProto themeProto = LDB.themes.Select(planet.theme);
        if (themeProto == null)
        {
            return;
        }
        int[] vegetables = themeProto.Vegetables0; // low-biome tree list
        int[] vegetables2 = themeProto.Vegetables1; // high-biome tree list
        int[] vegetables3 = themeProto.Vegetables2; // low-biome detail list
        int[] vegetables4 = themeProto.Vegetables3; // high-biome detail list

        // The tree noise shift comes from ModY.x for both biome groups, and the detail shift from
        // ModY.y. A spread multiplies the largest offset from the vertex, so low-biome trees
        // scatter 2.5 times as far as high-biome ones.
        float lowTreeNoiseScale = 1f;
        float lowTreeNoiseShift = themeProto.ModY.x;
        float lowTreeSpread = 2.5f;
        float highTreeNoiseScale = 1f;
        float highTreeNoiseShift = themeProto.ModY.x;
        float highTreeSpread = 1f;
        float detailNoiseScale = 0.7f;
        float detailNoiseShift = themeProto.ModY.y;
        float detailSpread = 1.4f;

        // Three draws are discarded and the fourth seeds treeRandom. Its first two draws seed the
        // spawn noises, and every later draw is consumed per selected cell in a fixed order.
        // Placement therefore depends on the exact sequence of NextDouble calls below.
        DotNet35Random rng = new DotNet35Random(planet.seed);
        rng.Next();
        rng.Next();
        rng.Next();
        DotNet35Random treeRandom = new DotNet35Random(rng.Next());
        SimplexNoise shared = new SimplexNoise(treeRandom.Next());
        SimplexNoise SharedPad = new SimplexNoise(treeRandom.Next());
        PlanetRawData data = planet.data;
        int stride = data.stride;
        int halfStride = stride / 2;
        // vegeScale is the circumference divided by precision * 4. For radius 200 and precision
        // 200 it is about 1.57, and it is the unit for offset distances.
        float vegeScale = planet.radius * 3.14159f * 2f / (data.precision * 4f);
        VegeData vegeData = default;

        VegeProto[] vegeProtos = PlanetModelingManager.vegeProtos;
        Vector4[] vegeScaleRanges = PlanetModelingManager.vegeScaleRanges;
        for (int num = 0; num < data.dataLength; num++)
        {
            // The index splits into column and row, and indices past the middle are shifted down
            // by one before the odd/odd test. With stride 10, columns 1, 3, 5, 6 and 8 are kept,
            // so the pattern mirrors across the middle.
            int num6 = num % stride;
            int num7 = num / stride;
            if (num6 > halfStride)
            {
                num6--;
            }
            if (num7 > halfStride)
            {
                num7--;
            }
            if (num6 % 2 == 1 && num7 % 2 == 1)
            {
                Vector3 normalized = data.vertices[num];
                double vertX = (double)data.vertices[num].x * (double)planet.radius;
                double vertY = (double)data.vertices[num].y * (double)planet.radius;
                double vertZ = (double)data.vertices[num].z * (double)planet.radius;
                float height = (float)data.heightData[num] * 0.01f;
                float biome = (float)data.biomoData[num] * 0.01f;
                // Nine draws are taken for every selected cell, whether or not anything is placed.
                // Squaring treeRand favours early list entries: with four prototypes, every raw
                // draw below 0.5 picks index 0.
                double treeRand = treeRandom.NextDouble();
                treeRand *= treeRand;
                // The chances range over 0..1.5 while spawn noise is at most 1, so even at full
                // noise at most two thirds of the cells succeed.
                double treeChance = treeRandom.NextDouble() * 1.5;
                double detailChance = treeRandom.NextDouble() * 1.5;
                float normalX = (float)treeRandom.NextDouble() - 0.5f;
                float normalZ = (float)treeRandom.NextDouble() - 0.5f;
                float offsetDist = (float)Math.Sqrt(treeRandom.NextDouble());
                float yaw = (float)treeRandom.NextDouble() * 360f;
                float scaleXZ = (float)treeRandom.NextDouble();
                float scaleY = (float)treeRandom.NextDouble();
                float noiseScale = 1f;
                float noiseShift = 0.5f;
                float densityFactor = 1f;

                int[] protoList;
                // 0.8 corresponds to a stored biomoData value of 80. The same test below picks the
                // detail list.
                if (biome < 0.8f)
                {
                    protoList = vegetables;
                    noiseScale = lowTreeNoiseScale;
                    noiseShift = lowTreeNoiseShift;
                    densityFactor = lowTreeSpread;
                }
                else
                {
                    protoList = vegetables2;
                    noiseScale = highTreeNoiseScale;
                    noiseShift = highTreeNoiseShift;
                    densityFactor = highTreeSpread;
                }

                int[] detailProtoList;
                int detailPatches;
                // Both spawn fields sample the same 0.016 frequency from different noises. Each is
                // clamped to 0..1, squared and passed through Levelize before it is compared with
                // its chance.
                double treeSpawnNoise = shared.Noise3DFBM(vertX * 0.016, vertY * 0.016, vertZ * 0.016, 2, 0.5, 2.0) * noiseScale + noiseShift;
                double detailSpawnNoise = SharedPad.Noise(vertX * 0.016, vertY * 0.016, vertZ * 0.016) * detailNoiseScale + detailNoiseShift;
                if (treeSpawnNoise < 0.0)
                {
                    treeSpawnNoise = 0.0;
                }
                else if (treeSpawnNoise > 1.0)
                {
                    treeSpawnNoise = 1.0;
                }
                if (detailSpawnNoise < 0.0)
                {
                    detailSpawnNoise = 0.0;
                }
                else if (detailSpawnNoise > 1.0)
                {
                    detailSpawnNoise = 1.0;
                }
                treeSpawnNoise *= treeSpawnNoise;
                detailSpawnNoise *= detailSpawnNoise;
                treeSpawnNoise = Maths.Levelize(treeSpawnNoise, 1.0, 0.0);
                detailSpawnNoise = Maths.Levelize(detailSpawnNoise, 1.0, 0.0);

                if (biome < 0.8f)
                {
                    detailProtoList = vegetables3;
                    detailPatches = 1;
                }
                else
                {
                    detailProtoList = vegetables4;
                    detailPatches = 1;
                }

                // Tree placement
                if (treeChance <= treeSpawnNoise)
                {
                    // A null or empty list places no tree, but the draws above were still
                    // consumed. The index stays below Length as long as treeRand is below 1.
                    if (protoList != null && protoList.Length != 0)
                    {
                        vegeData.protoId = (short)protoList[(int)(treeRand * (double)protoList.Length)];
                        // This builds a tangent frame at the vertex. A random mix of the right and
                        // forward vectors sets the offset direction along the ground.
                        Quaternion fromToRotation = Quaternion.FromToRotation(Vector3.up, normalized);
                        Vector3 vector = fromToRotation * Vector3.forward;
                        Vector3 vector2 = fromToRotation * Vector3.right;
                        Vector3 vector3 = normalized * height;
                        Vector3 vector4 = (vector2 * normalX + vector * normalZ).normalized;
                        // The square-rooted distance pushes offsets toward the rim of the disc.
                        // Times densityFactor and vegeScale, it reaches at most 2.5 * vegeScale
                        // for low-biome trees.
                        float num12 = offsetDist * densityFactor;
                        Vector3 vector5 = vector4 * (num12 * vegeScale);
                        Vector4 vegeScaleRange = vegeScaleRanges[(int)vegeData.protoId];
                        // The height scale runs from 1 - x to 1 + y of the prototype's range, and
                        // the XZ scale is also multiplied by it. With x 0.2, y 0.3 and scaleY 0.5
                        // the result is 0.5 * 0.5 + 0.8 = 1.05.
                        float num15 = scaleY * (vegeScaleRange.x + vegeScaleRange.y) + (1f - vegeScaleRange.x);
                        float num16 = (scaleXZ * (vegeScaleRange.z + vegeScaleRange.w) + (1f - vegeScaleRange.z)) * num15;
                        // The offset point is reduced to a direction and moved out to the terrain
                        // height there, so the tree sits on the ground rather than on the vertex's
                        // tangent plane.
                        vegeData.pos = (vector3 + vector5).normalized;
                        height = data.QueryHeight(vegeData.pos);
                        vegeData.pos *= height;
                        vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(yaw, Vector3.up);
                        vegeData.scl = new Vector3(num16, num15, num16);
                        vegeData.modelIndex = (short)vegeProtos[(int)vegeData.protoId].ModelIndex;
                        vegeData.hash.InitHashBits(vegeData.pos.x, vegeData.pos.y, vegeData.pos.z);
                        // The id returned by AddVegeData is stored as a ushort for this vertex.
                        int num21 = data.AddVegeData(vegeData);
                        data.vegeIds[num] = (ushort)num21;
                    }
                }

                // Detail placement, slightly offset from the tree position
                if (detailChance < detailSpawnNoise && detailProtoList != null && detailProtoList.Length != 0)
                {
                    // The detail reuses treeRand, so its pick sits at the same relative position
                    // in its list as the tree pick.
                    vegeData.protoId = (short)detailProtoList[(int)(treeRand * (double)detailProtoList.Length)];
                    Quaternion fromToRotationPad = Quaternion.FromToRotation(Vector3.up, normalized);
                    Vector3 forwardPad = fromToRotationPad * Vector3.forward;
                    Vector3 rightPad = fromToRotationPad * Vector3.right;
                    Vector4 scaleRangePad = vegeScaleRanges[(int)vegeData.protoId];
                    // detailPatches is 1, so this runs once. It takes six more draws only when a
                    // detail is placed, which shifts the stream for every later cell.
                    for (int p = 0; p < detailPatches; p++)
                    {
                        float paddleNormalX = (float)treeRandom.NextDouble() - 0.5f;
                        float paddleNormalZ = (float)treeRandom.NextDouble() - 0.5f;
                        float paddleOffsetDist = (float)Math.Sqrt(treeRandom.NextDouble());
                        float paddleYaw = (float)treeRandom.NextDouble() * 360f;
                        float paddleScaleXZ = (float)treeRandom.NextDouble();
                        float paddleScaleY = (float)treeRandom.NextDouble();
                        // If a tree was placed, height now holds the value QueryHeight returned
                        // for the tree; otherwise it is the vertex's stored height. Here it sets
                        // only the base that gets normalised.
                        Vector3 paddlePos = normalized * height;
                        Vector3 paddleOffset = (rightPad * paddleNormalX + forwardPad * paddleNormalZ).normalized;
                        float paddleDist = paddleOffsetDist * detailSpread;
                        Vector3 paddleShifted = paddleOffset * (paddleDist * vegeScale);
                        float paddleScaleBase = paddleScaleY * (scaleRangePad.x + scaleRangePad.y) + (1f - scaleRangePad.x);
                        float paddleScaleXZOut = (paddleScaleXZ * (scaleRangePad.z + scaleRangePad.w) + (1f - scaleRangePad.z)) * paddleScaleBase;
                        vegeData.pos = (paddlePos + paddleShifted).normalized;
                        height = data.QueryHeight(vegeData.pos);
                        vegeData.pos *= height;
                        vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(paddleYaw, Vector3.up);
                        vegeData.scl = new Vector3(paddleScaleXZOut, paddleScaleBase, paddleScaleXZOut);
                        vegeData.modelIndex = (short)vegeProtos[(int)vegeData.protoId].ModelIndex;
                        vegeData.hash.InitHashBits(vegeData.pos.x, vegeData.pos.y, vegeData.pos.z);
                        int paddleVegeId = data.AddVegeData(vegeData);
                        // When both a tree and a detail land on this vertex, vegeIds keeps only
                        // the detail's id.
                        data.vegeIds[num] = (ushort)paddleVegeId;
                    }
                }
            }
        }
    }
}
