/*
 * Wraps a planet's snapping grids. mainGrid is built from the radius and kept at index 0 of
 * customGrids, and activeGridIndex picks which grid snaps positions. Grid results are scaled to a
 * height: realRadius + 0.2 for terrain snaps, radius + 0.2 for reform results, or a height taken
 * from the caller's points for dot and line snaps. Heights off terrain step in units of 1.3333333
 * above radius. SnapLineNonAlloc falls back to a slerped geodesic path when no grid is active.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class PlanetAuxData
{
  public PlanetData planet;
  public PlanetGrid mainGrid;
  public List<PlanetGrid> customGrids;
  public int activeGridIndex;

  public PlanetAuxData(PlanetData _planet)
  {
    this.planet = _planet;
    // Truncates radius/4 + 0.1 and then multiplies by 4, giving a multiple of 4: radius 200 gives
    // 200 and radius 199 gives 196; the 0.1 keeps a quotient just under a whole number from
    // dropping a step.
    this.mainGrid = new PlanetGrid(EGridType.LatitudeLongitude, (int) (this.planet.radius / 4f + 0.1f) * 4, Quaternion.identity);
    this.customGrids = new List<PlanetGrid>(8);
    this.customGrids.Add(this.mainGrid);
    this.activeGridIndex = 0;
  }

  /// <summary>
  /// The unsigned compare treats a negative index as out of range, which yields null.
  /// </summary>
  public PlanetGrid activeGrid => (uint) this.activeGridIndex < (uint) this.customGrids.Count ? this.customGrids[this.activeGridIndex] : (PlanetGrid) null;

  /// <summary>
  /// With no valid active grid, pos is returned unchanged.
  /// </summary>
  public Vector3 Snap(Vector3 pos, bool onTerrain)
  {
    if ((uint) this.activeGridIndex < (uint) this.customGrids.Count)
    {
      Vector3 snapTo = this.customGrids[this.activeGridIndex].SnapTo(pos);
      // On terrain the point lands 0.2 above realRadius. Off terrain the height is floored to a
      // 1.3333333 step above radius and never goes below radius; for example radius 200 and
      // magnitude 203 give floor(3/1.3333333) = 2 steps, so 202.6667 + 0.2 = 202.8667.
      float num = this.planet.realRadius + 0.2f;
      if (!onTerrain)
        num = Mathf.Max(this.planet.radius, Mathf.Floor((pos.magnitude - this.planet.radius) / 1.3333333f) * 1.3333333f + this.planet.radius) + 0.2f;
      pos = snapTo * num;
    }
    return pos;
  }

  public int ReformSnap(
    Vector3 pos,
    int reformSize,
    int reformType,
    int reformColor,
    Vector3[] reformPoints,
    int[] reformIndices,
    PlatformSystem platform,
    out Vector3 reformCenter)
  {
    int num1 = this.mainGrid.ReformSnapTo(pos, reformSize, reformType, reformColor, reformPoints, reformIndices, platform, out reformCenter);
    // Reform points use radius rather than realRadius. Only the first num1 entries are scaled, and
    // reformCenter is scaled as well.
    float num2 = this.planet.radius + 0.2f;
    for (int index = 0; index < num1; ++index)
    {
      reformPoints[index].x *= num2;
      reformPoints[index].y *= num2;
      reformPoints[index].z *= num2;
    }
    reformCenter *= num2;
    return num1;
  }

  public int ReformSnapExceptDisableCircle(
    Vector3 pos,
    int reformSize,
    int reformType,
    int reformColor,
    Vector3 disableOrExtraCenter,
    float disableOrExtraSqrRadius,
    Vector3[] reformPoints,
    int[] reformIndices,
    PlatformSystem platform,
    out Vector3 reformCenter)
  {
    int num1 = this.mainGrid.ReformSnapToExceptDisableCircle(pos, reformSize, reformType, reformColor, disableOrExtraCenter, disableOrExtraSqrRadius, reformPoints, reformIndices, platform, out reformCenter);
    float num2 = this.planet.radius + 0.2f;
    for (int index = 0; index < num1; ++index)
    {
      reformPoints[index].x *= num2;
      reformPoints[index].y *= num2;
      reformPoints[index].z *= num2;
    }
    reformCenter *= num2;
    return num1;
  }

  public int ReformSnapCircle(
    int reformSize,
    int reformType,
    int reformColor,
    Vector3 center,
    float sqrRadius,
    Vector3[] reformPoints,
    int[] reformIndices,
    int[] existIndices,
    PlatformSystem platform)
  {
    int num1 = this.mainGrid.ReformSnapCircle(reformSize, reformType, reformColor, center, sqrRadius, reformPoints, reformIndices, existIndices, platform);
    // Unlike the other two reform calls, this one has no center to scale.
    float num2 = this.planet.radius + 0.2f;
    for (int index = 0; index < num1; ++index)
    {
      reformPoints[index].x *= num2;
      reformPoints[index].y *= num2;
      reformPoints[index].z *= num2;
    }
    return num1;
  }

  public Vector3 RawSnap(Vector3 pos)
  {
    // Returns the grid result without scaling, or pos itself when no grid is active.
    return (uint) this.activeGridIndex < (uint) this.customGrids.Count ? this.customGrids[this.activeGridIndex].SnapTo(pos) : pos;
  }

  public int SnapDotsNonAlloc(
    Vector3 begin,
    Vector3 end,
    Vector2 interval,
    float yaw,
    float gap,
    Vector3[] snaps)
  {
    int num = 0;
    // Snapped dots are rescaled to the length of begin, so every dot sits at the starting height.
    // Without a grid, only begin is snapped, using the off-terrain rule.
    float magnitude = begin.magnitude;
    if (this.activeGrid != null)
    {
      num = this.activeGrid.SnapDotsNonAlloc(begin, end, interval, yaw, this.planet.realRadius, gap, snaps);
      for (int index = 0; index < num; ++index)
        snaps[index] = snaps[index] * magnitude;
    }
    else
      snaps[num++] = this.Snap(begin, false);
    return num;
  }

  public int SnapDotsByGratBoxNonAlloc(
    Vector3 begin,
    Vector3 end,
    BPGratBox gratBox,
    IntVector2 dot_size,
    bool alwaysHorz,
    float yaw,
    int gap,
    Vector3[] snaps)
  {
    int num = 0;
    // Same height rule as SnapDotsNonAlloc.
    float magnitude = begin.magnitude;
    if (this.activeGrid != null)
    {
      num = this.activeGrid.SnapDotsByGratBoxNonAlloc(begin, end, gratBox, dot_size, alwaysHorz, yaw, this.planet.realRadius, gap, snaps);
      for (int index = 0; index < num; ++index)
        snaps[index] = snaps[index] * magnitude;
    }
    else
      snaps[num++] = this.Snap(begin, false);
    return num;
  }

  public int SnapLineNonAlloc(
    Vector3 begin,
    Vector3 end,
    int path,
    bool geodesic,
    bool begin_flat,
    Vector3[] snaps)
  {
    int num1 = 0;
    // Ten slots are held back: the geodesic loop stops at snaps.Length - 10, and an array of
    // exactly 10 entries returns 0 at once.
    int num2 = snaps.Length - 10;
    if (num2 == 0)
      return 0;
    // Clearing first leaves every unused slot at zero.
    Array.Clear((Array) snaps, 0, snaps.Length);
    // Without an active grid the geodesic path is forced, and its grid-size probes fall back to
    // 0.0062831854.
    if (this.activeGrid == null)
      geodesic = true;
    if (!geodesic)
    {
      num1 = this.activeGrid.SnapLineNonAlloc(begin, end, path, snaps);
    }
    else
    {
      VectorLF3 vectorLf3_1 = (VectorLF3) begin;
      VectorLF3 vectorLf3_2 = (VectorLF3) end;
      VectorLF3 vectorLf3_3 = vectorLf3_2 - vectorLf3_1;
      VectorLF3 normalized1 = vectorLf3_1.normalized;
      VectorLF3 normalized2 = vectorLf3_2.normalized;
      VectorLF3 normalized3 = vectorLf3_3.normalized;
      // Local grid size is sampled at begin, at 30% and 70% of the way, and at end, with the
      // direction reversed for the two samples near end. The samples are then averaged and floored
      // at 0.004.
      float num3 = this.activeGrid != null ? this.activeGrid.CalcLocalGridSize((Vector3) normalized1, (Vector3) normalized3) : 0.0062831854f;
      float num4 = this.activeGrid != null ? this.activeGrid.CalcLocalGridSize((Vector3) (normalized1 * 0.7 + normalized2 * 0.3).normalized, (Vector3) normalized3) : 0.0062831854f;
      float num5 = this.activeGrid != null ? this.activeGrid.CalcLocalGridSize((Vector3) (normalized1 * 0.3 + normalized2 * 0.7).normalized, (Vector3) (-normalized3)) : 0.0062831854f;
      float num6 = this.activeGrid != null ? this.activeGrid.CalcLocalGridSize((Vector3) normalized2, (Vector3) (-normalized3)) : 0.0062831854f;
      float num7 = (num3 + num4 + num5 + num6) / 4f;
      if (num7 < 0.004f)
        num7 = 0.004f;
      // Chord length stands in for the angle when it is 0.01 or less, where the two nearly agree;
      // larger gaps use acos of the dot product.
      double num8 = (normalized2 - normalized1).magnitude;
      if (num8 > 0.01)
        num8 = Math.Acos(VectorLF3.Dot(normalized1, normalized2));
      // The step count is angle divided by grid size: an angle of 0.05 with size 0.005 gives 10
      // steps, and the loop emits 11 points, index 0 through 10.
      int result = Mathf.RoundToInt((float) (num8 / num7));
      if (result == 0)
      {
        // Zero steps yields a single point at begin's direction.
        snaps[num1++] = (Vector3) normalized1;
      }
      else
      {
        for (int index = 0; index <= result && num1 < num2; ++index)
        {
          float t = (float) index / (float) result;
          snaps[num1++] = Vector3.Slerp((Vector3) normalized1, (Vector3) normalized2, t).normalized;
        }
      }
    }
    float magnitude1 = begin.magnitude;
    float magnitude2 = end.magnitude;
    // A single point between two different heights becomes two stacked points: one at begin's
    // height and one at end's height floored to a 1.3333333 step, plus 0.2 above radius.
    if (num1 == 1 && Mathf.Abs(magnitude1 - magnitude2) > 0.001f)
    {
      magnitude2 = Mathf.Max(0.0f, Mathf.Floor((magnitude2 - this.planet.radius) / 1.3333333f)) * 1.3333333f + this.planet.radius + 0.2f;
      num1 = 2;
      snaps[1] = snaps[0] * magnitude2;
      snaps[0] = snaps[0] * magnitude1;
      return num1;
    }
    // Heights ramp over num11 steps, taken as about two points per 1.3333333 of height change and
    // capped by the point count. A change of 2.6667 gives 5, so with 10 points the heights ramp
    // over indices 0..4 and then hold at end's height.
    int num9 = Mathf.RoundToInt(Mathf.Abs(magnitude2 - magnitude1) / 1.3333333f * 2f + 1f);
    int num10 = num9 < num1 ? num9 : num1;
    int num11 = num10 - 1;
    if (num11 <= 0)
      num11 = 1;
    // With begin_flat and enough points the ramp starts one point later, so the first two points
    // both keep begin's height.
    int num12 = num1 > num11 + 1 && begin_flat ? 1 : 0;
    for (int index = 0; index < num1; ++index)
    {
      float num13 = num11 > 0 ? (float) (index - num12) / (float) num11 : 0.0f;
      if ((double) num13 < 0.0)
        num13 = 0.0f;
      if ((double) num13 > 1.0)
        num13 = 1f;
      float num14 = magnitude1 * (1f - num13) + magnitude2 * num13;
      // Each point is scaled by its interpolated height.
      snaps[index] *= num14;
    }
    return num1;
  }
}
