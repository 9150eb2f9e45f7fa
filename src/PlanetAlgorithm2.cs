/*
 * Generates a ridged planet whose features can be stretched into latitude bands and whose
 * vegetation can thin toward the poles. GenerateTerrain turns one scaled FBM into ridges that peak
 * where it crosses a fixed level. It mixes ridge height, a second noise and latitude into the
 * biome. GenerateVegetables reads the stored heights and biomes back, using planet.mod_x and
 * planet.mod_y to tune the spawn thresholds, polar thinning, biome split and yaw, so it must run
 * after terrain.
 */
using System;
using UnityEngine;

public class PlanetAlgorithm2 : PlanetAlgorithm
{
    /// <summary>
    /// modX is replaced by its smoothstep (3 - 2x)x², so 0.25 becomes about 0.156 and 0.5 stays
    /// 0.5.
    /// </summary>
    public override void GenerateTerrain(double modX, double modY)
    {
        modX = (3 - modX - modX) * modX * modX;
        double num = 0.0035;
        // Only the y frequency follows modX, rising from 0.0035 at 0 to 0.025 at 1, about seven
        // times higher. This compresses features along y into bands.
        double num2 = modX * 0.0250 + 0.0035 * (1f - modX);
        double num3 = 0.0035;
        double num4 = 3.0;
        // modY scales all three frequencies by 1 + 1.3 * modY, so modY 1 makes features 2.3 times
        // smaller.
        double num5 = 1.0 + 1.3 * modY;
        num *= num5;
        num2 *= num5;
        num3 *= num5;
        // Only two seeds are drawn here; the vegetation pass discards three draws before seeding
        // its own stream.
        DotNet35Random dotNet35Random = new DotNet35Random(this.planet.seed);
        int seed = dotNet35Random.Next();
        int seed2 = dotNet35Random.Next();
        SimplexNoise simplexNoise = new SimplexNoise(seed);
        SimplexNoise simplexNoise2 = new SimplexNoise(seed2);
        PlanetRawData data = this.planet.data;
        for (int i = 0; i < data.dataLength; i++)
        {
            double num6 = (double)data.vertices[i].x * (double)this.planet.radius;
            double num7 = (double)data.vertices[i].y * (double)this.planet.radius;
            double num8 = (double)data.vertices[i].z * (double)this.planet.radius;
            // num10 is the unscaled vertex y and feeds only the latitude term of the biome.
            double num10 = (double)data.vertices[i].y;
            double num11 = 0.0;
            double num12 = 0.0;
            double num13 = simplexNoise.Noise3DFBM(num6 * num, num7 * num2, num8 * num3, 6, 0.45, 1.8);
            double num14 = simplexNoise2.Noise3DFBM(num6 * num * 2.0, num7 * num2 * 2.0, num8 * num3 * 2.0, 3, 0.5, 2.0);
            double num15 = num13 * num4 + num4 * 0.4;
            // This is a ridge function of num15 = 3 * num13 + 1.2. It peaks at 0.75 where num15 is
            // 0 (num13 = -0.4), is 0.25 at |num15| = 0.6 and 0 at 1.8, and tends to -0.25 far
            // away. For num13 = 0 it gives 0.6 / 1.8 - 0.25 ≈ 0.083.
            double num16 = 0.6 / (Math.Abs(num15) + 0.6) - 0.25;
            // Negative values are scaled by 0.3, so the ground between ridges stays above -0.075.
            double num17 = ((num16 < 0.0) ? (num16 * 0.3) : num16);
            // The cube rises steeply toward the poles and is capped at 1 below; it reaches the cap
            // once |y| is about 0.99.
            double num18 = Math.Pow(Math.Abs(num10 * 1.01), 3.0) * 1.0;
            double num19 = ((num14 < 0.0) ? 0.0 : num14);
            double num20 = ((num18 > 1.0) ? 1.0 : num18);
            num11 = num17;
            // Biome combines ridge height times 1.5, the positive part of num14 and the latitude
            // term. It is stored as hundredths clamped to 0..200.
            num12 = num17 * 1.5 + num19 * 1.0 + num20;
            // Height keeps a 0.1 offset and is stored in a ushort as hundredths of a unit.
            data.heightData[i] = (ushort)((this.planet.radius + num11 + 0.1) * 100.0);
            data.biomoData[i]  = (byte)Mathf.Clamp((float)(num12 * 100.0), 0f, 200f);
        }
    }

    /// <summary>
    /// Scatters trees and details on about a quarter of the vertices. It returns without placing
    /// anything when the theme is missing.
    /// </summary>
    public override void GenerateVegetables()
    {
        ThemeProto themeProto = LDB.themes.Select(this.planet.theme);
        if (themeProto == null)
        {
            return;
        }
        int[] vegetables = themeProto.Vegetables0;  // low-biome tree list
        int[] vegetables2 = themeProto.Vegetables1;  // high-biome tree list
        int[] vegetables3 = themeProto.Vegetables2;  // detail list

        // All the noise shifts are negative, so spawning depends on the offsets added when the
        // spawn values are built below.
        float lowTreeNoiseScale   = 0.25f;
        float lowTreeNoiseShift   = -0.48f;
        float lowTreeSpread       = 2.5f;
        float highTreeNoiseScale  = 0.25f;
        float highTreeNoiseShift  = -0.48f;
        float highTreeSpread      = 1f;
        float detailNoiseScale    = 1.5f;
        float detailNoiseShift    = -0.7f;
        float detailSpread        = 3f;

        // Three draws are discarded and the fourth seeds treeRandom. Its first two draws seed the
        // spawn noises, and every later draw is consumed per cell in a fixed order, so reordering
        // them moves every placement.
        DotNet35Random dotNet35Random = new DotNet35Random(this.planet.seed);
        dotNet35Random.Next();
        dotNet35Random.Next();
        dotNet35Random.Next();
        DotNet35Random treeRandom = new DotNet35Random(dotNet35Random.Next());
        SimplexNoise simplexNoise  = new SimplexNoise(treeRandom.Next()); // tree spawn noise
        SimplexNoise simplexNoise2 = new SimplexNoise(treeRandom.Next()); // detail spawn noise

        PlanetRawData data = this.planet.data;
        int stride      = data.stride;
        int halfStride  = stride / 2;
        // vegeScale is the circumference divided by precision * 4 and serves as the unit for
        // offset distances.
        float vegeScale = this.planet.radius * 3.14159f * 2f / (data.precision * 4f);
        VegeData vegeData = default;

        VegeProto[]  vegeProtos      = PlanetModelingManager.vegeProtos;
        Vector4[]    vegeScaleRanges = PlanetModelingManager.vegeScaleRanges;

        for (int i = 0; i < data.dataLength; i++)
        {
            // Indices past the middle are shifted down by one before the odd/odd test, so one
            // vertex in about four is used and the pattern mirrors across the middle.
            int num6  = i       % stride;
            int num7  = i / stride;
            if (num6 > halfStride) num6--;
            if (num7 > halfStride) num7--;
            if (num6 % 2 == 1 && num7 % 2 == 1)
            {
                Vector3 normalized = data.vertices[i];
                double vertX = (double)data.vertices[i].x * (double)this.planet.radius;
                double vertY = (double)data.vertices[i].y * (double)this.planet.radius;
                double vertZ = (double)data.vertices[i].z * (double)this.planet.radius;
                float height = (float)data.heightData[i] * 0.01f;
                float biome  = (float)data.biomoData[i]  * 0.01f;
                
                // Eight draws are taken for every selected cell whether or not anything spawns.
                // Squaring treeRand favours the early entries of each list.
                double treeRand       = treeRandom.NextDouble(); treeRand *= treeRand; // gets squared
                // A single chance is compared with both the tree and the detail thresholds, so a
                // cell passes the tree test exactly when its chance is below the tree threshold,
                // and likewise for details.
                double spawnChance    = treeRandom.NextDouble();
                float  normalX        = (float)treeRandom.NextDouble() - 0.5f;
                float  normalZ        = (float)treeRandom.NextDouble() - 0.5f;
                float  offsetDist     = (float)Math.Sqrt(treeRandom.NextDouble());
                float  yaw            = (float)treeRandom.NextDouble() * 360f;
                float  scaleXZ        = (float)treeRandom.NextDouble();
                float  scaleY         = (float)treeRandom.NextDouble();

                float  noiseScale = 1.3f;
                float  noiseShift = 0.75f;
                float  densityFactor = 1f;
                int[]  protoList;
                
                // The biome split drops as mod_y grows: at mod_y 1 the high-biome list starts at
                // 0.5 instead of 0.8.
                if (biome < 0.8f - this.planet.mod_y * 0.3f)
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
                double detailSpawnNoise;
                int detailPatches;

                // The threshold is 0.25 * FBM + 0.02 + 0.02 * mod_y and is not clamped. With FBM
                // at 1 and mod_y 0 it is 0.27, and negative values never spawn a tree.
                double treeSpawnNoise  = simplexNoise.Noise3DFBM( 
                    vertX * 0.02, 
                    vertY * 0.02, 
                    vertZ * 0.02, 2, 0.5, 2.0) 
                    * noiseScale + noiseShift + 0.5 + this.planet.mod_y * 0.02f;
                    
                // The detail threshold is 1.5 * noise - 0.57 + 0.37 * mod_x. At mod_x 0 the noise
                // must exceed 0.38 before any detail can appear; at mod_x 1 it must exceed about
                // 0.133.
                double detailNoise     = simplexNoise2.Noise( 
                    vertX * 0.06,
                    vertY * 0.06,
                    vertZ * 0.06)
                    * detailNoiseScale + detailNoiseShift + 0.13 + this.planet.mod_x * 0.37;

                // Fewer trees toward the poles as mod_x grows
                double polar = Math.Abs(data.vertices[i].y);
                // The thinning factor is 1 - |y|³ * mod_x. At mod_x 1 it falls to 0 at the poles,
                // and at mod_x 0 it leaves the threshold unchanged.
                polar = 1.0 - Math.Pow(polar, 3.0) * this.planet.mod_x;
                treeSpawnNoise *= polar;
                detailProtoList = vegetables3;
                detailSpawnNoise = detailNoise;
                detailPatches = 1;

                // Tree placement
                if (spawnChance < treeSpawnNoise && protoList != null && protoList.Length != 0)
                {
                    // The index stays within the list as long as treeRand is below 1.
                    vegeData.protoId = (short)protoList[(int)(treeRand * (double)protoList.Length)];
                    Quaternion fromToRotation = Quaternion.FromToRotation(Vector3.up, normalized);
                    Vector3    vector         = fromToRotation * Vector3.forward;
                    Vector3    vector2        = fromToRotation * Vector3.right;
                    Vector3    vector3        = normalized * height;
                    Vector3    vector4        = (vector2 * normalX + vector * normalZ).normalized;
                    float      num12          = offsetDist * densityFactor;
                    Vector3    vector5        = vector4 * (num12 * vegeScale);
                    Vector4    vegeScaleRange = vegeScaleRanges[(int)vegeData.protoId];
                    float      num15          = scaleY  * (vegeScaleRange.x + vegeScaleRange.y) + (1f - vegeScaleRange.x);
                    float      num16          = (scaleXZ * (vegeScaleRange.z + vegeScaleRange.w) + (1f - vegeScaleRange.z)) * num15;
                    // Non-Detail prototypes have their random yaw scaled by 1 - mod_x, so at mod_x
                    // 1 they all share yaw 0.
                    float      yawFactor      = 1f;
                    if (vegeProtos[(int)vegeData.protoId].Type != EVegeType.Detail)
                    {
                        yawFactor = 1f - (float)this.planet.mod_x;
                    }
                    vegeData.pos      = (vector3 + vector5).normalized;
                    height            = data.QueryHeight(vegeData.pos);
                    vegeData.pos *= height;
                    vegeData.rot       = Maths.SphericalRotation(vegeData.pos, yaw * yawFactor);
                    vegeData.scl       = new Vector3(num16, num15, num16);
                    vegeData.modelIndex = (short)vegeProtos[(int)vegeData.protoId].ModelIndex;
                    vegeData.hash.InitHashBits(vegeData.pos.x, vegeData.pos.y, vegeData.pos.z);
                    // The id from AddVegeData is stored as a ushort for this vertex; a detail
                    // placed below overwrites it.
                    int num21        = data.AddVegeData(vegeData);
                    data.vegeIds[i]  = (ushort)num21;
                }

                // Detail placement
                if (spawnChance < detailSpawnNoise && detailProtoList != null && detailProtoList.Length != 0)
                {
                    vegeData.protoId = (short)detailProtoList[(int)(treeRand * (double)detailProtoList.Length)];
                    if (vegeProtos[(int)vegeData.protoId].Type == EVegeType.VFX)
                    {
                        // VFX prototypes face a stricter test. vfxFactor is x² + z² minus 0.1 and
                        // is floored at 0, so near the y axis it is 0 and no VFX spawns there.
                        float vfxFactor = Mathf.Max(0f, normalized.x * normalized.x + normalized.z * normalized.z - 0.1f);
                        if (spawnChance > detailSpawnNoise * vfxFactor)
                        {
                            // Skipping here also skips the per-patch draws, so the stream stays
                            // shorter for this cell.
                            continue;
                        }
                    }
                    Quaternion fromToRotationPad = Quaternion.FromToRotation(Vector3.up, normalized);
                    Vector3    forwardPad        = fromToRotationPad * Vector3.forward;
                    Vector3    rightPad          = fromToRotationPad * Vector3.right;
                    Vector4    scaleRangePad     = vegeScaleRanges[(int)vegeData.protoId];
                    // detailPatches is 1, so this runs once and takes six more draws from
                    // treeRandom.
                    for (int p = 0; p < detailPatches; p++)
                    {
                        float paddleNormalX    = (float)treeRandom.NextDouble() - 0.5f;
                        float paddleNormalZ    = (float)treeRandom.NextDouble() - 0.5f;
                        float paddleOffsetDist = (float)Math.Sqrt(treeRandom.NextDouble());
                        float paddleYaw        = (float)treeRandom.NextDouble() * 360f;
                        float paddleScaleXZ    = (float)treeRandom.NextDouble();
                        float paddleScaleY     = (float)treeRandom.NextDouble();
                        // If a tree was placed in this cell, height now holds the tree's queried
                        // height.
                        Vector3 paddlePos      = normalized * height;
                        Vector3 paddleOffset   = (rightPad * paddleNormalX + forwardPad * paddleNormalZ).normalized;
                        float   paddleDist     = paddleOffsetDist * detailSpread;
                        Vector3 paddleShifted  = paddleOffset * (paddleDist * vegeScale);
                        float   paddleScaleBase = paddleScaleY  * (scaleRangePad.x + scaleRangePad.y) + (1f - scaleRangePad.x);
                        float   paddleScaleXZOut = (paddleScaleXZ * (scaleRangePad.z + scaleRangePad.w) + (1f - scaleRangePad.z)) * paddleScaleBase;
                        float   paddleYawFactor = 1f;
                        if (vegeProtos[(int)vegeData.protoId].Type != EVegeType.Detail)
                        {
                            paddleYawFactor = 1f - (float)this.planet.mod_x;
                        }
                        vegeData.pos      = (paddlePos + paddleShifted).normalized;
                        height            = data.QueryHeight(vegeData.pos);
                        vegeData.pos *= height;
                        vegeData.rot       = Maths.SphericalRotation(vegeData.pos, paddleYaw * paddleYawFactor);
                        vegeData.scl       = new Vector3(paddleScaleXZOut, paddleScaleBase, paddleScaleXZOut);
                        vegeData.modelIndex = (short)vegeProtos[(int)vegeData.protoId].ModelIndex;
                        vegeData.hash.InitHashBits(vegeData.pos.x, vegeData.pos.y, vegeData.pos.z);
                        int paddleVegeId = data.AddVegeData(vegeData);
                        // When both a tree and a detail land here, vegeIds keeps only the detail's
                        // id.
                        data.vegeIds[i]  = (ushort)paddleVegeId;
                    }
                }
            }
        }
    }
}
