/*
 * Generates a canyon-and-plateau planet whose relief is blended by modX. At modX 0 it uses the
 * deeper profile (-4 up to 2.7) with full fine detail, and at modX 1 the shallower profile (-1 up
 * to 2) with a tenth of that detail. GenerateTerrain derives height and biome per vertex from two
 * seeded noises, and the private Lerp performs every modX blend. GenerateVegetables then reads the
 * stored heights and biomes to scatter trees and ground details using the theme's ModY offsets, so
 * it must run after terrain.
 */
using System;
using UnityEngine;

public class PlanetAlgorithm3 : PlanetAlgorithm
{
    /// <summary>
    /// modY is not read. Both noise seeds come from the first two draws of planet.seed's stream.
    /// </summary>
    public override void GenerateTerrain(double modX, double modY)
    {
        double num = 0.007;
        double num2 = 0.007;
        double num3 = 0.007;
        DotNet35Random dotNet35Random = new DotNet35Random(planet.seed);
        int seed = dotNet35Random.Next();
        int seed2 = dotNet35Random.Next();
        SimplexNoise simplexNoise = new SimplexNoise(seed);
        SimplexNoise simplexNoise2 = new SimplexNoise(seed2);
        PlanetRawData data = planet.data;
        for (int i = 0; i < data.dataLength; i++)
        {
            double num4 = (double)data.vertices[i].x * (double)planet.radius;
            double num5 = (double)data.vertices[i].y * (double)planet.radius;
            double num6 = (double)data.vertices[i].z * (double)planet.radius;
            // The sine warp shifts each axis by up to 3 units, and num6 uses num4 as already
            // shifted on the line above.
            num4 += Math.Sin(num5 * 0.15) * 3.0;
            num5 += Math.Sin(num6 * 0.15) * 3.0;
            num6 += Math.Sin(num4 * 0.15) * 3.0;
            double height = 0.0;
            double bioo = 0.0;
            double num7 = simplexNoise.Noise3DFBM(num4 * num * 1.0, num5 * num2 * 1.1, num6 * num3 * 1.0, 6, 0.5, 1.8);
            double num8 = simplexNoise2.Noise3DFBM(num4 * num * 1.3 + 0.5, num5 * num2 * 2.8 + 0.2, num6 * num3 * 1.3 + 0.7, 3, 0.5, 2.0) * 2.0;
            double num9 = simplexNoise2.Noise3DFBM(num4 * num * 6.0, num5 * num2 * 12.0, num6 * num3 * 6.0, 2, 0.5, 2.0) * 2.0;
            // modX fades the fine detail num9 to a tenth of its strength at 1; at 0.5 it keeps
            // 55%.
            num9 = Lerp(num9, num9 * 0.1, modX);
            double num10 = simplexNoise2.Noise3DFBM(num4 * num * 0.8, num5 * num2 * 0.8, num6 * num3 * 0.8, 2, 0.5, 2.0) * 2.0;
            double num11 = num7 * 2.0 + 0.92;
            // The ridge term counts only where num8 * |num10 + 0.5| exceeds 0.35, and it adds at
            // most 1.
            num11 += (double)Mathf.Clamp01((float)(num8 * (double)Mathf.Abs((float)num10 + 0.5f) - 0.35) * 1f);
            // Negative num11 is doubled here and doubled again below, so the biome path sees four
            // times the raw value, while num12 is computed from the value doubled once.
            if (num11 < 0.0)
            {
                num11 *= 2.0;
            }
            double num12 = num11;
            // Levelize2 decides which band of the height profile applies. Positive results are
            // reshaped further below.
            num12 = Maths.Levelize2(num11, 1.0, 0.0);
            if (num12 > 0.0)
            {
                num12 = Maths.Levelize2(num11, 1.0, 0.0);
                num12 = Lerp(Maths.Levelize4(num12, 1.0, 0.0), num12, modX); // blend canyon depth: 4th Levelize shallows it out when modX near 0
            }
            // This is the shallow profile used at modX 1: -1..0 for num12 at or below 0, then
            // 0..0.3, 0.3..1.2 and 1.2..2 across the bands, with num9 jitter above 0. Mathf.Lerp
            // clamps its t.
            double num13 = ((num12 > 0.0) ? ((num12 > 1.0) ? ((num12 > 2.0) ? ((double)Mathf.Lerp(1.2f, 2f, (float)num12 - 2f) + num9 * 0.12) : ((double)Mathf.Lerp(0.3f, 1.2f, (float)num12 - 1f) + num9 * 0.12)) : ((double)Mathf.Lerp(0f, 0.3f, (float)num12) + num9 * 0.10)) : ((double)Mathf.Lerp(-1f, 0f, (float)num12 + 1f)));
            // This is the deep profile used at modX 0, with the same bands reaching -4 below and
            // 2.7 on top. For example, num12 = -0.5 gives -0.5 here and -2 above; at modX 0.5 the
            // blend is -1.25.
            double num15 = ((num12 > 0.0) ? ((num12 > 1.0) ? ((num12 > 2.0) ? ((double)Mathf.Lerp(1.4f, 2.7f, (float)num12 - 2f) + num9 * 0.12) : ((double)Mathf.Lerp(0.3f, 1.4f, (float)num12 - 1f) + num9 * 0.12)) : ((double)Mathf.Lerp(0f, 0.3f, (float)num12) + num9 * 0.10)) : ((double)Mathf.Lerp(-4f, 0f, (float)num12 + 1f)));
            double tall = Lerp(num15, num13, modX); // height profile blended by modX: deep and tall at 0, shallow at 1
            if (num11 < 0.0)
            {
                num11 *= 2.0;
            }
            // Below 1, num11 is reshaped with Levelize before it becomes the biome value.
            if (num11 < 1.0)
            {
                num11 = Maths.Levelize(num11, 1.0, 0.0);
            }
            height = tall;
            // Biome is the magnitude of num11 clamped to 0..2 on the next line. No basin or
            // lowness step changes it in this method.
            bioo = Math.Abs((float)num11);
            bioo = ((bioo > 0.0) ? ((bioo > 2.0) ? 2.0 : bioo) : 0.0);
            // Values above 1.8 have num9 subtracted at 0.8 strength, and lower ones have num9
            // added at 0.2. Because num9 was already faded by modX, this jitter also shrinks as
            // modX grows.
            bioo += ((bioo > 1.8) ? (-num9 * 0.8) : (num9 * 0.2));
            // Height gets a 0.2 offset and is stored in a ushort as hundredths of a unit. Biome is
            // stored as hundredths clamped to 0..200.
            data.heightData[i] = (ushort)((planet.radius + height + 0.2) * 100.0);
            data.biomoData[i] = (byte)Mathf.Clamp((float)(bioo * 100.0), 0f, 200f);
        }
    }

    /// <summary>
    /// This is an unclamped linear blend, so t outside 0..1 extrapolates. Lerp(-4, -1, 0.5) gives
    /// -2.5.
    /// </summary>
    private double Lerp(double a, double b, double t)
    {
        return a + (b - a) * t;
    }

    /// <summary>
    /// Places trees and details on about a quarter of the vertices from the stored terrain. It
    /// returns without placing anything when the theme lookup fails.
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

        // The tree noise shift comes from ModY.x and the detail shift from ModY.y. Low-biome trees
        // spread 2.5 times as far from their vertex as high-biome ones.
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
        // spawn noises, and all later draws are consumed per cell in a fixed order, so changing
        // that order moves every placement.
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
        // vegeScale is the circumference divided by precision * 4; for radius 200 and precision
        // 200 it is about 1.57 units.
        float vegeScale = planet.radius * 3.14159f * 2f / (data.precision * 4f);
        VegeData vegeData = default;

        VegeProto[] vegeProtos = PlanetModelingManager.vegeProtos;
        Vector4[] vegeScaleRanges = PlanetModelingManager.vegeScaleRanges;
        for (int num = 0; num < data.dataLength; num++)
        {
            // Indices past the middle are shifted down by one before the odd/odd test. With stride
            // 10 the kept columns are 1, 3, 5, 6 and 8.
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
                // Nine draws are taken per selected cell regardless of the outcome. Squaring
                // treeRand favours early entries: with four prototypes, raw draws below 0.5 all
                // pick index 0.
                double treeRand = treeRandom.NextDouble();
                treeRand *= treeRand;
                // Both chances span 0..1.5 against spawn values of at most 1, which caps success
                // at two thirds.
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
                // A stored biomoData value of 80 marks the split; the same test below picks the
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
                // Each spawn value is clamped to 0..1, squared and passed through Levelize before
                // it is compared with its chance.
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
                    // An empty or null list places no tree, though the draws for this cell are
                    // already spent.
                    if (protoList != null && protoList.Length != 0)
                    {
                        vegeData.protoId = (short)protoList[(int)(treeRand * (double)protoList.Length)];
                        Quaternion fromToRotation = Quaternion.FromToRotation(Vector3.up, normalized);
                        Vector3 vector = fromToRotation * Vector3.forward;
                        Vector3 vector2 = fromToRotation * Vector3.right;
                        Vector3 vector3 = normalized * height;
                        // The offset direction is a random mix of the tangent right and forward
                        // vectors. Its length is the square-rooted draw times densityFactor times
                        // vegeScale.
                        Vector3 vector4 = (vector2 * normalX + vector * normalZ).normalized;
                        float num12 = offsetDist * densityFactor;
                        Vector3 vector5 = vector4 * (num12 * vegeScale);
                        Vector4 vegeScaleRange = vegeScaleRanges[(int)vegeData.protoId];
                        // The height scale spans 1 - x to 1 + y of the prototype's range, and the
                        // XZ scale is further multiplied by it.
                        float num15 = scaleY * (vegeScaleRange.x + vegeScaleRange.y) + (1f - vegeScaleRange.x);
                        float num16 = (scaleXZ * (vegeScaleRange.z + vegeScaleRange.w) + (1f - vegeScaleRange.z)) * num15;
                        // The point is normalised and moved to the terrain height found there, so
                        // the tree rests on the surface.
                        vegeData.pos = (vector3 + vector5).normalized;
                        height = data.QueryHeight(vegeData.pos);
                        vegeData.pos *= height;
                        vegeData.rot = Quaternion.FromToRotation(Vector3.up, vegeData.pos.normalized) * Quaternion.AngleAxis(yaw, Vector3.up);
                        vegeData.scl = new Vector3(num16, num15, num16);
                        vegeData.modelIndex = (short)vegeProtos[(int)vegeData.protoId].ModelIndex;
                        vegeData.hash.InitHashBits(vegeData.pos.x, vegeData.pos.y, vegeData.pos.z);
                        int num21 = data.AddVegeData(vegeData);
                        // The id from AddVegeData is stored as a ushort for this vertex.
                        data.vegeIds[num] = (ushort)num21;
                    }
                }

                // Detail placement, slightly offset from the tree position
                if (detailChance < detailSpawnNoise && detailProtoList != null && detailProtoList.Length != 0)
                {
                    // The detail reuses treeRand, so its pick matches the tree pick's relative
                    // position in its list.
                    vegeData.protoId = (short)detailProtoList[(int)(treeRand * (double)detailProtoList.Length)];
                    Quaternion fromToRotationPad = Quaternion.FromToRotation(Vector3.up, normalized);
                    Vector3 forwardPad = fromToRotationPad * Vector3.forward;
                    Vector3 rightPad = fromToRotationPad * Vector3.right;
                    Vector4 scaleRangePad = vegeScaleRanges[(int)vegeData.protoId];
                    // This runs once, taking six extra draws only when a detail is placed, which
                    // shifts the stream for later cells.
                    for (int p = 0; p < detailPatches; p++)
                    {
                        float paddleNormalX = (float)treeRandom.NextDouble() - 0.5f;
                        float paddleNormalZ = (float)treeRandom.NextDouble() - 0.5f;
                        float paddleOffsetDist = (float)Math.Sqrt(treeRandom.NextDouble());
                        float paddleYaw = (float)treeRandom.NextDouble() * 360f;
                        float paddleScaleXZ = (float)treeRandom.NextDouble();
                        float paddleScaleY = (float)treeRandom.NextDouble();
                        // height may already hold the tree's queried height from this cell.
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
                        // When both are placed, vegeIds keeps the detail's id.
                        data.vegeIds[num] = (ushort)paddleVegeId;
                    }
                }
            }
        }
    }
}
