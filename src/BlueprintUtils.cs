/*
 * Converts unit directions on a planet sphere to latitude and longitude radians and snaps them to
 * a grid, then uses that grid to capture and place blueprints. Latitude spacing is fixed, and each
 * latitude row gets its longitude band count from PlanetGrid. GenerateBlueprintData bounds the
 * selection and cuts it into sub-areas wherever the band count changes. It stores each building as
 * cell offsets from its sub-area corner and chains sub-areas by parentIndex to the one with the
 * most bands. For placement, InitBuildPreviewByBPData links previews, and SnapTropic and
 * SnapLongitude move the cursor. GenerateAreaGratBoxByBPData builds target boxes and condition
 * counters, and RefreshBuildPreview turns them into preview poses; the static dictionary is
 * scratch shared by every capture call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Radian conventions used throughout: latitude lies in [-HALF_PI, HALF_PI] from Asin of y,
/// longitude lies in [-PI, PI] from Atan2, and longitude 0 points toward -z. Sizes default to 200
/// segments.
/// </summary>
public static class BlueprintUtils
{

    /// <summary> 默认一个球面被分为200*5份经度线和纬度线 </summary>
    public const int GRID_PER_SEG = 5;
    /// <summary> 数值计算在 +-0.01f 就当做网格线了 </summary>
    public const float GRID_EPSILON = 0.01f;
    /// <summary> 经度累积误差允许值 </summary>
    public const float LONGITUDE_RAD_EPSILON = 1e-5f;
    /// <summary> 纬度累积误差允许值 </summary>
    public const float LATITUDE_RAD_EPSILON = 1e-5f;
    /// <summary>
    /// Every grid spacing below is DOUBLE_PI divided by a column or row count. With the default 200
    /// segments, one latitude cell is 2π/1000 ≈ 0.006283 rad, so the equator and a pole are 250
    /// cells apart.
    /// </summary>
    public const float PI = 3.1415927f;
    public const float HALF_PI = PI / 2f;
    public const float DOUBLE_PI = PI * 2;
    /// <summary> 圆心向量的XZ平面长度即赤道半径，此值表示极点经度阈值 </summary>
    public const float POLE_XZSQRMAG_EPSILON = 5e-7f;
    /// <summary> 判定靠近极地的纬度阈值 </summary>
    public const float POLE_LATITUDE_EPSILON = 5e-4f;
    /// <summary> 判定靠近极地的经度阈值 </summary>
    public const float POLE_LONGITUDE_EPSILON = 5e-4f;
    /// <summary> 计算对齐回正线时的累积误差阈值 </summary>
    public const float TROPIC_OFFSET_RAD_EPSILON = 1e-3f;

    /// <summary>
    /// Maps a selected object id (positive for an entity, negative for a prebuild) to the
    /// BlueprintBuilding made for it, so a connection resolves only when its target is part of the
    /// same selection. It is created lazily and cleared at both ends of GenerateBlueprintData.
    /// </summary>
    private static Dictionary<int, BlueprintBuilding> _tmp_building_dict;

    /// <summary>
    /// Rounds half away from zero: the cast truncates toward zero, so the sign decides whether 0.5
    /// is added or subtracted first. Examples: 2.5 → 3, -2.5 → -3, 2.49 → 2.
    /// </summary>
    public static int _round2int(double d)
    {
        return d > 0 ? (int)(d + 0.5) : (int)(d - 0.5);
    }
    public static int _round2int(float d)
    {
        return d > 0 ? (int)(d + 0.5f) : (int)(d - 0.5f);
    }

    /// <summary>
    /// Same half-away-from-zero rounding as _round2int, returned as a float so it can be multiplied
    /// by a radian spacing directly; -0.5 → -1.
    /// </summary>
    public static float _round(float d)
    {
        return d > 0 ? (int)(d + 0.5f) : (int)(d - 0.5f);
    }

    /// <summary> 向量转弧度，代表在球面上的纬度 </summary>
    public static float GetLatitudeRad(Vector3 _npos)
    {
        // 极地的临界判定区域
        float yy = _npos.y;
        // After normalising, y can land just above 1, and Mathf.Asin returns NaN outside [-1, 1];
        // treating |y| > 0.9999999 as a pole returns exactly ±HALF_PI instead.
        if (yy > 0.9999999f) return HALF_PI;
        if (yy < -0.9999999f) return -HALF_PI;
        return Mathf.Asin(yy);
    }

    /// <summary> 向量转弧度，代表在球面上的经度 </summary>
    public static float GetLongitudeRad(Vector3 _npos)
    {
        // 垂直于XZ平面的向量x和y都是0，经度应当为0
        if (_npos.x * _npos.x + _npos.z * _npos.z < POLE_XZSQRMAG_EPSILON) return 0;
        // Atan2(x, -z) puts 0 at (0,0,-1), HALF_PI at (1,0,0) and PI at (0,0,1).
        return Mathf.Atan2(_npos.x, -_npos.z);
    }

    /// <summary>
    /// Fills both angles in one pass. At a pole only _latitude is written and _longitude keeps the
    /// caller's value, so callers initialise it (they pass 0).
    /// </summary>
    public static void GetLongitudeLatitudeRad(Vector3 _npos, ref float _longitude, ref float _latitude)
    {
        // 极地的临界判定区域
        float yy = _npos.y;
        if (yy > 0.9999999f)
        {
            _latitude = HALF_PI;
            return;
        }
        else if (yy < -0.9999999f)
        {
            _latitude = -HALF_PI;
            return;
        }
        _latitude = Mathf.Asin(yy);
        // 记录与正北方向的夹角
        _longitude = Mathf.Atan2(_npos.x, -_npos.z);
    }

    /// <summary>
    /// Collapses the box to the single point: x and z get the longitude, y and w the latitude. At
    /// either pole the longitude is 0.
    /// </summary>
    public static void GetMinimumGratBox(Vector3 _npos, ref BPGratBox _gratbox)
    {
        // 极地的临界判定区域
        float yy = _npos.y;
        if (yy > 0.9999999f)
        {
            _gratbox.y = _gratbox.w = HALF_PI;
            _gratbox.x = _gratbox.z = 0;
            return;
        }
        else if (yy < -0.9999999f)
        {
            _gratbox.y = _gratbox.w = -HALF_PI;
            _gratbox.x = _gratbox.z = 0;
            return;
        }
        // 记录与正北方向的夹角
        _gratbox.y = _gratbox.w = Mathf.Asin(yy);
        _gratbox.x = _gratbox.z = Mathf.Atan2(_npos.x, -_npos.z);
    }

    /// <summary> 获取纬度分辨率 </summary>
    public static float GetLatitudeRadPerGrid(int _segmentCnt = 200)
    {
        // One latitude cell in radians: 200 segments × GRID_PER_SEG 5 = 1000 cells per full
        // circle, giving 2π/1000 ≈ 0.006283 rad.
        return DOUBLE_PI / (_segmentCnt * GRID_PER_SEG);
    }
    /// <summary> 弧度吸附格子 </summary>
    public static float GetSnappedLatitudeRad(Vector3 _npos, int _segmentCnt = 200)
    {
        // Rounds to the nearest latitude line and converts back to radians: 0.1 rad → 15.92 cells
        // → 16 → 0.1005 rad.
        return GetSnappedLatitudeGridIdx(_npos, _segmentCnt) * GetLatitudeRadPerGrid(_segmentCnt);
    }
    /// <summary> 弧度吸附格子 </summary>
    public static float GetSnappedLatitudeRad(Vector3 _npos, bool _ceil, int _segmentCnt = 200)
    {
        // The index comes from the floor/ceil overload, so a point near a line but not on it moves
        // to the line below or above instead of the nearest one.
        return GetSnappedLatitudeGridIdx(_npos, _ceil, _segmentCnt) * GetLatitudeRadPerGrid(_segmentCnt);
    }
    /// <summary> 弧度吸附当前纬度网格 </summary>

    public static float GetLatitudeGridIdx(float _latitudeRad, int _segmentCnt = 200)
    {
        // Unrounded cell index; the fraction shows how far between two latitude lines the angle
        // lies.
        return _latitudeRad / GetLatitudeRadPerGrid(_segmentCnt);
    }
    /// <summary> 弧度吸附当前纬度网格 </summary>
    public static float GetLatitudeGridIdx(Vector3 _npos, int _segmentCnt = 200)
    {
        // 极地的临界判定区域
        float yy = _npos.y;
        // At a pole this returns segmentCnt × GRID_PER_SEG / 4 (250 for 200 segments), the cell
        // index of HALF_PI, without calling Asin.
        if (yy > 0.9999999f) return _segmentCnt * GRID_PER_SEG / 4;
        if (yy < -0.9999999f) return -_segmentCnt * GRID_PER_SEG / 4;
        return Mathf.Asin(yy) / GetLatitudeRadPerGrid(_segmentCnt);
    }
    /// <summary> 弧度吸附当前纬度网格值 </summary>
    public static int GetSnappedLatitudeGridIdx(float _latitudeRad, int _segmentCnt = 200)
    {
        // Nearest-line rounding with ties away from zero, so -3.5 cells becomes -4.
        return _round2int(_latitudeRad / GetLatitudeRadPerGrid(_segmentCnt));
    }
    /// <summary> 向量转弧度吸附当前纬度网格值 </summary>
    public static int GetSnappedLatitudeGridIdx(Vector3 _npos, int _segmentCnt = 200)
    {
        // 极地的临界判定区域
        float yy = _npos.y;
        // Same pole shortcut as GetLatitudeGridIdx, so the snapped and unsnapped indices agree at
        // ±250 for 200 segments.
        if (yy > 0.9999999f) return _segmentCnt * GRID_PER_SEG / 4;
        if (yy < -0.9999999f) return -_segmentCnt * GRID_PER_SEG / 4;
        return _round2int(Mathf.Asin(yy) / GetLatitudeRadPerGrid(_segmentCnt));
    }
    /// <summary>
    /// 弧度吸附当前纬度网格值
    /// </summary>
    /// <param name="_ceil">指定是否进位（余数是否大于等于0.5）</param>
    public static int GetSnappedLatitudeGridIdx(float _latitudeRad, bool _ceil, int _segmentCnt = 200)
    {
        // 取整值
        float gridf = GetLatitudeGridIdx(_latitudeRad, _segmentCnt);
        // Rounding first lets a value within GRID_EPSILON (0.01 cell) of a line count as on that
        // line, so float noise such as 3.004 or 2.996 returns 3 whatever _ceil is.
        int gridi = _round2int(gridf);
        float remainder = gridf - gridi;

        // 判断是否取余时等效对齐了网格线
        if (-GRID_EPSILON < remainder && remainder < GRID_EPSILON) return gridi;

        // Off a line, the direction decides: 3.3 gives 3 with _ceil false and 4 with _ceil true,
        // while -3.3 gives -4 or -3, because floor and ceil follow the number line, not the
        // magnitude.
        if (!_ceil)
        {
            // 总计 GRID_PER_SEG 条经度线，取余则归到前面一条经度线
            return Mathf.FloorToInt(gridf);
        }
        else
        {
            // 进位则归到后面一条经度线
            return Mathf.CeilToInt(gridf);
        }
    }
    /// <summary>
    /// 弧度吸附当前纬度网格值
    /// </summary>
    /// <param name="_ceil">指定是否进位（余数是否大于等于0.5）</param>
    public static int GetSnappedLatitudeGridIdx(Vector3 _npos, bool _ceil, int _segmentCnt = 200)
    {
        // 取整值
        float gridf = GetLatitudeGridIdx(_npos, _segmentCnt);
        // Same on-line test and floor/ceil rule as the radian overload, applied to the index taken
        // from the vector, including its pole shortcut.
        int gridi = _round2int(gridf);
        float remainder = gridf - gridi;

        // 判断是否取余时等效对齐了网格线
        if (-GRID_EPSILON < remainder && remainder < GRID_EPSILON) return gridi;

        if (!_ceil)
        {
            // 总计 GRID_PER_SEG 条经度线，取余则归到前面一条经度线
            return Mathf.FloorToInt(gridf);
        }
        else
        {
            // 进位则归到后面一条经度线
            return Mathf.CeilToInt(gridf);
        }
    }

    /// <summary> 纬度弧度计算出该纬线的分段数 </summary>
    public static int GetLongitudeSegmentCount(float _latitudeRad, int _segmentCnt = 200)
    {
        // The latitude is rounded to a line first, so a value halfway between two rows lands in
        // whichever row its nearest line belongs to.
        int gridIdx = GetSnappedLatitudeGridIdx(_latitudeRad, _segmentCnt);
        // 南北半球对称，第N条和第-N条纬度线经度分段数相同
        if (gridIdx < 0) gridIdx = -gridIdx;
        // 0号特殊对待
        if (gridIdx > 0) gridIdx--;
        return PlanetGrid.DetermineLongitudeSegmentCount(gridIdx / GRID_PER_SEG, _segmentCnt);
    }
    /// <summary> 纬度网格下标计算出该纬线的分段数 </summary>
    public static int GetLongitudeSegmentCount(int _latitudeGridIdx, int _segmentCnt = 200)
    {
        // 南北半球对称，第N条和第-N条纬度线经度分段数相同
        if (_latitudeGridIdx < 0) _latitudeGridIdx = -_latitudeGridIdx;
        // 0号特殊对待
        if (_latitudeGridIdx > 0) _latitudeGridIdx--;
        
        // Same row mapping as the radian overload, for an index that is already known;
        // GetAreaCount, SplitGratBoxInTropicAreas and SnapTropic step line by line through this
        // overload.
        return PlanetGrid.DetermineLongitudeSegmentCount(_latitudeGridIdx / GRID_PER_SEG, _segmentCnt);
    }
    /// <summary> 向量计算出该位置的纬线的经度分段数 </summary>
    public static int GetLongitudeSegmentCount(Vector3 _npos, int _segmentCnt = 200)
    {
        // Goes through GetLatitudeRad so poles become exactly ±HALF_PI, then applies the same
        // rounding and row mapping.
        int gridIdx = GetSnappedLatitudeGridIdx(GetLatitudeRad(_npos), _segmentCnt);
        // 南北半球对称，第N条和第-N条纬度线经度分段数相同
        if (gridIdx < 0) gridIdx = -gridIdx;
        // 0号特殊对待
        if (gridIdx > 0) gridIdx--;
        return PlanetGrid.DetermineLongitudeSegmentCount(gridIdx / GRID_PER_SEG, _segmentCnt);
    }
    /// <summary>
    /// Returns the larger band count of two points. When their y values have opposite signs, the
    /// latitude range between them contains the equator, so the row 0 count is returned directly; a
    /// point exactly on the equator takes the normal path.
    /// </summary>
    public static int GetMaxLongitudeSegmentCount(Vector3 _nposA, Vector3 _nposB, int _segmentCnt = 200)
    {
        // 当两个锚点分布在南北半球时，平行线只会更长
        if (_nposA.y * _nposB.y < 0) return PlanetGrid.DetermineLongitudeSegmentCount(0, _segmentCnt);

        // Both points are looked up independently; whichever row has the larger count wins, and
        // equal counts return segB.
        int segA = GetLongitudeSegmentCount(_nposA, _segmentCnt);
        int segB = GetLongitudeSegmentCount(_nposB, _segmentCnt);
        return segA > segB ? segA : segB;
    }

    /// <summary> 向量计算出该纬度的经度弧度分辨率 </summary>
    public static float GetLongitudeRadPerGrid(Vector3 _npos, int _segmentCnt = 200)
    {
        // Longitude cell width at this latitude is DOUBLE_PI over bandCount × GRID_PER_SEG. A band
        // count of 200 gives the same 0.006283 rad as a latitude cell, and smaller counts give
        // wider cells.
        return DOUBLE_PI / (GetLongitudeSegmentCount(_npos, _segmentCnt) * GRID_PER_SEG);
    }
    /// <summary>纬度弧度计算出该纬度的经度弧度分辨率 </summary>
    public static float GetLongitudeRadPerGrid(float _latitudeRad, int _segmentCnt = 200)
    {
        return DOUBLE_PI / (GetLongitudeSegmentCount(_latitudeRad, _segmentCnt) * GRID_PER_SEG);
    }
    /// <summary>纬线分段数计算出该纬度的经度弧度分辨率 </summary>
    public static float GetLongitudeRadPerGrid(int _longitudeSegCnt, int _segmentCnt = 200)
    {
        // Uses a band count the caller already has, so no latitude lookup happens; _segmentCnt
        // does not enter the formula.
        return DOUBLE_PI / (_longitudeSegCnt * GRID_PER_SEG);
    }

    /// <summary>
    /// 取向量所在位置的弧度值并吸附经度网格
    /// </summary>
    public static float GetSnappedLongitudeRad(Vector3 _npos, int _segmentCnt = 200)
    {
        // The index and the cell width both come from the same point's row, so the result lies on
        // that latitude's own longitude grid.
        return GetSnappedLongitudeGridIdx(_npos, _segmentCnt) * GetLongitudeRadPerGrid(_npos, _segmentCnt);
    }
    /// <summary> 向量转弧度吸附当前经度网格 </summary>
    /// <param name="_ceil">指定是否进位（余数是否大于等于0.5）</param>
    public static float GetSnappedLongitudeRad(Vector3 _npos, bool _ceil, int _segmentCnt = 200)
    {
        return GetSnappedLongitudeGridIdx(_npos, _ceil, _segmentCnt) * GetLongitudeRadPerGrid(_npos, _segmentCnt);
    }
    /// <summary> 向量转弧度吸附当前经度网格 </summary>
    public static float GetLongitudeGridIdx(Vector3 _npos, int _segmentCnt = 200)
    {
        // Unrounded longitude index on this latitude's grid; at a pole the longitude is 0, so the
        // index is 0.
        return GetLongitudeRad(_npos) / GetLongitudeRadPerGrid(_npos, _segmentCnt);
    }
    /// <summary> 向量转弧度吸附当前经度网格 </summary>
    public static int GetSnappedLongitudeGridIdx(Vector3 _npos, int _segmentCnt = 200)
    {
        return _round2int(GetLongitudeRad(_npos) / GetLongitudeRadPerGrid(_npos, _segmentCnt));
    }
    /// <summary> 向量转弧度吸附当前经度网格 </summary>
    public static int GetSnappedLongitudeGridIdx(Vector3 _npos, out int _longitudeSegCnt, int _segmentCnt = 200)
    {
        // Also hands back the band count it used, so callers can compute the cell width without
        // looking up the row again.
        float longitude = GetLongitudeRad(_npos);
        _longitudeSegCnt = GetLongitudeSegmentCount(_npos, _segmentCnt);
        float biasRad = DOUBLE_PI / (_longitudeSegCnt * GRID_PER_SEG);
        return _round2int(longitude / biasRad);
    }
    /// <summary> 向量转弧度吸附当前经度网格 </summary>
    /// <param name="_ceil">指定是否进位（余数是否大于等于0.5）</param>
    public static int GetSnappedLongitudeGridIdx(Vector3 _npos, bool _ceil, int _segmentCnt = 200)
    {
        // 取整值
        float gridf = GetLongitudeGridIdx(_npos, _segmentCnt);
        // Same on-line test and floor/ceil rule as the latitude overloads, applied to longitude
        // columns of this latitude.
        int gridi = _round2int(gridf);
        float remainder = gridf - gridi;

        // 判断是否取余时等效对齐了网格线
        if (-GRID_EPSILON < remainder && remainder < GRID_EPSILON) return gridi;

        if (!_ceil)
        {
            // 总计 GRID_PER_SEG 条经度线，取余则归到前面一条经度线
            return Mathf.FloorToInt(gridf);
        }
        else
        {
            // 进位则归到后面一条经度线
            return Mathf.CeilToInt(gridf);
        }
    }

    /// <summary>
    /// 吸附格子
    /// </summary>
    public static Vector3 GetSnappedPoint(Vector3 _npos, int _segmentCnt = 200)
    {
        // Works in whole segments rather than cells: grid_dividef = latitude / 2π × segmentCnt
        // counts segments from the equator.
        float latitude = Mathf.Asin(_npos.y);
        float longitude = Mathf.Atan2(_npos.x, -_npos.z);
        
        // 取纬度吸附值
        float grid_dividef = latitude / DOUBLE_PI * _segmentCnt;
        // The row is the whole segment number after subtracting 0.1, so a point up to 0.1 segment
        // past a boundary stays in the lower row: 3.05 → 2.95 → row 2, while 3.2 → 3.1 → row 3.
        int longitudeSegCnt = PlanetGrid.DetermineLongitudeSegmentCount((int)Mathf.Max(0, Mathf.Abs(grid_dividef) - 0.1f), _segmentCnt);
        float grid_dividec = longitude / DOUBLE_PI * longitudeSegCnt;
        // 与网格对齐
        grid_dividef = _round(grid_dividef * GRID_PER_SEG) / GRID_PER_SEG;
        grid_dividec = _round(grid_dividec * GRID_PER_SEG) / GRID_PER_SEG;
        // 换算回弧度值
        latitude = grid_dividef / _segmentCnt * DOUBLE_PI;
        longitude = grid_dividec / longitudeSegCnt * DOUBLE_PI;

        float sinLat = Mathf.Sin(latitude);
        float cosLat = Mathf.Cos(latitude);
        float sinLng = Mathf.Sin(longitude);
        float cosLng = Mathf.Cos(longitude);
        // Rebuilds the unit vector with the same convention GetDir uses.
        return new Vector3(cosLat * sinLng, sinLat, cosLat * -cosLng);
    }

    /// <summary>
    /// 计算经纬度的方向
    /// </summary>
    public static Vector3 GetDir(float _longitudeRad, float _latitudeRad)
    {
        float sinLat = Mathf.Sin(_latitudeRad);
        float cosLat = Mathf.Cos(_latitudeRad);
        float sinLng = Mathf.Sin(_longitudeRad);
        float cosLng = Mathf.Cos(_longitudeRad);
        // Inverse of GetLatitudeRad and GetLongitudeRad: (lng 0, lat 0) → (0,0,-1), (lng HALF_PI,
        // lat 0) → (1,0,0), and lat HALF_PI → (0,1,0) at any longitude.
        return new Vector3(cosLat * sinLng, sinLat, cosLat * -cosLng);
    }

    /// <summary>
    /// 将结果向外扩散半个微元
    /// </summary>
    public static BPGratBox GetExtendedGratBox(BPGratBox gratbox, float extend_grid = 0.5f)
    {
        float longitudeRadPerGrid = 0;
        // Takes the longitude cell width at the latitude edge nearest the equator. If both edges
        // are north it uses y, if both are south it uses w, and if they straddle or touch 0 it
        // uses the equator row. This relies on y being the lower latitude, as GetBoundingRange and
        // SplitGratBoxInTropicAreas produce.
        if (gratbox.y * gratbox.w > 0 && gratbox.y > 0)
        {
            longitudeRadPerGrid = GetLongitudeRadPerGrid(gratbox.y);
        }
        else if (gratbox.y * gratbox.w > 0 && gratbox.y < 0)
        {
            longitudeRadPerGrid = GetLongitudeRadPerGrid(gratbox.w);
        }
        else
        {
            longitudeRadPerGrid = GetLongitudeRadPerGrid(0f);
        }
        // Widens by extend_grid cells on each side; with 0.5, y and w each move about 0.00314 rad
        // outward. The latitude margin is computed with the default 200 segments.
        gratbox.Extend(longitudeRadPerGrid * extend_grid, GetLatitudeRadPerGrid() * extend_grid);
        return gratbox;
    }
    /// <summary>
    /// 将结果向外扩散半个微元
    /// </summary>
    public static BPGratBox GetExtendedGratBox(BPGratBox gratbox, float extend_lng_grid = 0.5f, float extend_lat_grid = 0.5f)
    {
        float longitudeRadPerGrid = 0;
        if (gratbox.y * gratbox.w > 0 && gratbox.y > 0)
        {
            longitudeRadPerGrid = GetLongitudeRadPerGrid(gratbox.y);
        }
        else if (gratbox.y * gratbox.w > 0 && gratbox.y < 0)
        {
            longitudeRadPerGrid = GetLongitudeRadPerGrid(gratbox.w);
        }
        else
        {
            longitudeRadPerGrid = GetLongitudeRadPerGrid(0f);
        }
        // Same edge choice as the single-factor overload, with separate longitude and latitude
        // factors. A call passing a single float binds to the other overload, because C# prefers
        // the candidate that needs no defaulted argument.
        gratbox.Extend(longitudeRadPerGrid * extend_lng_grid, GetLatitudeRadPerGrid() * extend_lat_grid);
        return gratbox;
    }

    /// <summary>
    /// 归一化方向<br/>
    /// 该方向吸附经纬度格子
    /// </summary>
    /// <returns></returns>
    public static Vector3 GetNormalizedDir(Vector3 pos, int _segmentCnt = 200)
    {
        // Snaps longitude and latitude separately. Within half a latitude cell of a pole, the
        // snapped latitude would be ±HALF_PI, where longitude has no effect, so it is pinned
        // POLE_LATITUDE_EPSILON short of the pole and the snapped longitude still shows in the
        // direction.
        float longitue = GetSnappedLongitudeRad(pos, _segmentCnt);
        float latitude = GetSnappedLatitudeRad(pos, _segmentCnt);
        float latitudeOri = GetLatitudeRad(pos);
        float latitudeHalf = GetLatitudeRadPerGrid() * 0.5f;
        // 靠近极地后修复弧度值强硬贴近极地
        if (latitudeOri > HALF_PI - latitudeHalf || latitudeOri < -HALF_PI + latitudeHalf)
        {
            if (latitudeOri > HALF_PI - latitudeHalf)
                latitude = HALF_PI - POLE_LATITUDE_EPSILON;
            if (latitudeOri < -HALF_PI + latitudeHalf)
                latitude = -HALF_PI + POLE_LATITUDE_EPSILON;
        }
        return GetDir(longitue, latitude);
    }
    public static Vector3 GetNormalizedPos(Vector3 _npos, int _segmentCnt = 200)
    {
        // Same computation as GetNormalizedDir; the result is a unit direction, not a scaled
        // position.
        float longitue = GetSnappedLongitudeRad(_npos, _segmentCnt);
        float latitude = GetSnappedLatitudeRad(_npos, _segmentCnt);
        float latitudeOri = GetLatitudeRad(_npos);
        float latitudeHalf = GetLatitudeRadPerGrid() * 0.5f;
        // 靠近极地后修复弧度值强硬贴近极地
        if (latitudeOri > HALF_PI - latitudeHalf || latitudeOri < -HALF_PI + latitudeHalf)
        {
            if (latitudeOri > HALF_PI - latitudeHalf)
                latitude = HALF_PI - POLE_LATITUDE_EPSILON;
            if (latitudeOri < -HALF_PI + latitudeHalf)
                latitude = -HALF_PI + POLE_LATITUDE_EPSILON;
        }
        return GetDir(longitue, latitude);
    }

    /// <summary>
    /// 判断该位置是否极地，默认按赤道半径计算判断精度
    /// </summary>
    /// <param name="_npos"></param>
    /// <param name="_epsilon"></param>
    /// <returns></returns>
    public static bool IsPolePoint(Vector3 _npos, float _epsilon = POLE_XZSQRMAG_EPSILON)
    {
        // Compares only x² + z² with the threshold and does not normalise. For a unit vector, 5e-7
        // means within about 0.0007 of the axis; callers also pass preview positions such as lpos,
        // where the threshold is in squared world units.
        return _npos.x * _npos.x + _npos.z * _npos.z < _epsilon;
    }

    public static int GetSnapLongitudeGridWidth(Vector3 _start, Vector3 _end, bool _longitudeDir, int _longitudeSegCnt, int _segmentCnt = 200)
    {
        // 计算当前分辨率下，需要扫描多少个格子
        float biasRad = GetLongitudeRadPerGrid(_longitudeSegCnt, _segmentCnt);
        // 获取弧度差，再计算出格子数量
        return Mathf.RoundToInt(GetLongitudeRadWidth(_start, _end, _longitudeDir) / biasRad) + 1;
    }
    /// <summary>
    /// 取得 _start 和 _end 的经度宽度
    /// </summary>
    public static float GetLongitudeRadWidth(Vector3 _start, Vector3 _end, bool _longitudeDir)
    {
        // With _longitudeDir true, the width is measured eastward, adding a full turn when end
        // lies west of start: start 3.0, end -3.0 → 2π − 6.0 ≈ 0.283. With false it is measured
        // westward: start -3.0, end 3.0 also gives 0.283. Equal longitudes give 0 either way.
        float startLongitude = GetLongitudeRad(_start);
        float endLongitude = GetLongitudeRad(_end);
        float longituteRad = 0;
        if (_longitudeDir)
        {
            // 由西往东是正向，由东往西远点正值，反向扫描
            if (endLongitude < startLongitude)
            {
                // 反向扫描
                longituteRad = DOUBLE_PI + endLongitude - startLongitude;
            }
            else
            {
                // 正向扫描
                longituteRad = endLongitude - startLongitude;
            }
        }
        else
        {
            // 由东往西达到西边界后归到东边界是正向
            if (startLongitude < endLongitude)
            {
                // 正向扫描
                longituteRad = DOUBLE_PI + startLongitude - endLongitude;
            }
            else
            {
                // 反向扫描
                longituteRad = startLongitude - endLongitude;
            }
        }
        return longituteRad;
    }
    /// <summary>
    /// 取得 _start 和 _end 的经度宽度，并分离经度负轴[-π, +π]到正赤道[0, +2π]
    /// </summary>
    public static float GetLongitudeRadExpand(Vector3 _start, Vector3 _end, float _divideLongitude)
    {
        // Re-expresses both longitudes as eastward distances from _divideLongitude in [0, 2π).
        // Only values at or below -1.8e-5 get a full turn, so a point lying on the divide line is
        // not pushed to 2π. Example: divide -1, start -0.5 → 0.5, end 0.5 → 1.5, result 1.0.
        float startLongitude = GetLongitudeRad(_start);
        float endLongitude = GetLongitudeRad(_end);
        // 分离坐标系，挪到起始经线
        startLongitude -= _divideLongitude;
        endLongitude -= _divideLongitude;
        // 消除经度浮动
        if (startLongitude <= -1.8e-5f) startLongitude += DOUBLE_PI;
        if (endLongitude <= -1.8e-5f) endLongitude += DOUBLE_PI;
        // 计算补偿后的连线长度
        return endLongitude - startLongitude;
    }

    /// <summary>
    /// 取得 _start 和 _end 的经度宽度，并分离经度负轴[-π, +π]到正赤道[0, +2π]<br/>
    /// 在 _start 和 _end 连线的逆时针区域计算差值
    /// </summary>
    public static float GetLongitudeRadWidth(float _startLongitudeRad, float _endLongitudeRad, float _divideLine)
    {
        // 根据位置先归正
        if (_startLongitudeRad > _endLongitudeRad)
        {
            // When start is numerically east of end, end gets a full turn so the span runs
            // eastward from start: start 2.0, end -2.0 → end 4.283.
            _endLongitudeRad += DOUBLE_PI;
        }
        // 平移修正
        float start_lng = _startLongitudeRad - _divideLine;
        float end_lng = _endLongitudeRad - _divideLine;

        // Different Math.Sign values mean the shifted span crosses the divide line, or an end sits
        // exactly on it (Sign 0). The width is then what remains of the circle outside the span:
        // start -0.2, end 0.3, divide 0 → 2π − 0.2 − 0.3 ≈ 5.783.
        float width = 0;
        // 修正了平行中心线的经度偏差添加此项判断
        if (Math.Sign(start_lng) != Math.Sign(end_lng))
        {
            // 符号相反则意味着跨越了 _divideLine 经度线，
            // 使用补线避免漏判范围，
            // 跨越 _divideLongitude 就算 +-
            width = DOUBLE_PI - Mathf.Abs(start_lng) - Mathf.Abs(end_lng);
        }
        else width = end_lng - start_lng;

        // 修正了平行中心线的经度偏差添加此项判断
        if (width > DOUBLE_PI - POLE_LONGITUDE_EPSILON ||
            width < POLE_LONGITUDE_EPSILON)
        {
            // A width within POLE_LONGITUDE_EPSILON (5e-4 rad) of zero or of a full turn is
            // reported as 0.
            width = 0;
        }
        return width;
    }

    /// <summary>
    /// _start 和 _end 之间的纬线高度
    /// </summary>
    public static float GetLatitudeRadHeight(Vector3 _start, Vector3 _end, bool _latitudeDir)
    {
        float startLatitude = GetLatitudeRad(_start);
        float endLatitude = GetLatitudeRad(_end);
        // Signed result: positive when the end lies north of the start for _latitudeDir true, or
        // south of it for false.
        if (!_latitudeDir) return startLatitude - endLatitude;
        return endLatitude - startLatitude;
    }
    /// <summary>
    /// _start 和 _end 之间的纬度格子高度
    /// </summary>
    public static int GetLatitudeGridHeight(Vector3 _start, Vector3 _end, bool _latitudeDir, int _segmentCnt = 200)
    {
        // The start snaps toward _latitudeDir (ceil when true) and the end snaps the opposite way,
        // so only lines fully inside the span count: start 2.3, end 7.6, true → 3 and 7 → 5 lines.
        int startLatitudeIdx = GetSnappedLatitudeGridIdx(_start, _latitudeDir, _segmentCnt);
        // 由于反向只需要按区域对齐，所以末端方向调为反向对齐
        return Math.Abs(GetSnappedLatitudeGridIdx(_end, !_latitudeDir, _segmentCnt) - startLatitudeIdx) + 1;
    }
    public static int GetSnapLatitudeGridHeight(Vector3 _start, Vector3 _end, int _segmentCnt = 200)
    {
        // 计算当前分辨率下，需要扫描多少个格子
        int startLatitudeIdx = GetSnappedLatitudeGridIdx(_start, _segmentCnt);
        // 获取弧度差，再计算出格子数量
        return Math.Abs(GetSnappedLatitudeGridIdx(_end, _segmentCnt) - startLatitudeIdx) + 1;
    }

    public static BPGratBox GetBoundingRange(PlanetData _planet, PlanetAuxData _auxData, int[] _objIds, int _objCount, float _divideLongitude)
    {
        // An empty selection returns BPGratBox.zero before any pool is read.
        if (_objCount == 0) return BPGratBox.zero;
        float minLongitude = float.MaxValue;
        float minLatitude = float.MaxValue;
        float maxLongitude = float.MinValue;
        float maxLatitude = float.MinValue;
        // Stays true only while every object lies on a pole; polar objects update the latitude
        // range but never the longitude range.
        bool polar = true;

        var entityPool = _planet.factory.entityPool;
        var prebuildPool = _planet.factory.prebuildPool;
        var factorySystem = _planet.factory.factorySystem;
        float phi, theta;
        Vector3 pointDir;
        for (int i = 0; i < _objCount; i++)
        {
            int objId = _objIds[i];
            // Positive ids index entityPool and negative ids index prebuildPool with the sign
            // removed.
            Vector3 pos = objId > 0 ? entityPool[objId].pos.normalized : prebuildPool[-objId].pos.normalized;
            // Each position is snapped through the aux grid before it is measured, then normalised
            // again so Asin gets a unit y.
            pointDir = _auxData.Snap(pos, true).normalized;
            theta = Mathf.Asin(pointDir.y); // latitude
            phi = Mathf.Atan2(pointDir.x, -pointDir.z); // longitude
            if (pointDir.x * pointDir.x + pointDir.z * pointDir.z >= POLE_XZSQRMAG_EPSILON)
            {
                polar = false;
                // Longitude becomes the eastward distance from _divideLongitude in [0, 2π);
                // negatives down to -1.8e-5 are treated as 0, so the range never wraps inside this
                // loop.
                float longDir = phi - _divideLongitude;
                if (longDir <= -1.8e-5f)
                    longDir += DOUBLE_PI;
                if (longDir < 0)
                    longDir = 0;
                minLongitude = minLongitude < longDir ? minLongitude : longDir; // 经线值越小，离 _divideLongitude 越近(偏移后为0)
                maxLongitude = maxLongitude > longDir ? maxLongitude : longDir;
            }
            minLatitude = minLatitude < theta ? minLatitude : theta;
            maxLatitude = maxLatitude > theta ? maxLatitude : theta;
        }
        // Clamps both ends into [0, 2π − 1.8e-5]. If no object was off a pole, min and max still
        // hold float.MaxValue and MinValue here, and the polar branch below replaces them with the
        // full circle.
        if (minLongitude < 0) minLongitude = 0;
        else if (minLongitude > DOUBLE_PI - 1.8e-5f) minLongitude = DOUBLE_PI - 1.8e-5f;
        if (maxLongitude < 0) maxLongitude = 0;
        else if (maxLongitude > DOUBLE_PI - 1.8e-5f) maxLongitude = DOUBLE_PI - 1.8e-5f;
        if (polar)
        {
            minLongitude = 0;
            maxLongitude = DOUBLE_PI - 1.8e-5f;
        }
        // Shifts back to absolute longitude and wraps each end into [-PI, PI]. Example: divide -1,
        // objects at 0.5 and -0.3 → distances 1.5 and 0.7 → x = -0.3, z = 0.5. x is the west edge
        // and z the east edge, and x exceeds z when the box crosses ±PI.
        minLongitude += _divideLongitude;
        maxLongitude += _divideLongitude;
        if (minLongitude < -PI)
            minLongitude += DOUBLE_PI;
        else if (minLongitude > PI)
            minLongitude -= DOUBLE_PI;
        if (maxLongitude < -PI)
            maxLongitude += DOUBLE_PI;
        else if (maxLongitude > PI)
            maxLongitude -= DOUBLE_PI;

        return new BPGratBox(minLongitude, minLatitude, maxLongitude, maxLatitude);
    }

    /// <summary>
    /// _start 和 _end 之间的受回归线等分范围影响后分离的子区域数量
    /// </summary>
    public static int GetAreaCount(float _startLatitudeRad, float _endLatitudeRad, int _segmentCnt = 200)
    {
        // The order of the two latitudes does not matter; both ends snap to their nearest lines.
        float _latitudeMaxBias = _startLatitudeRad > _endLatitudeRad ? _startLatitudeRad : _endLatitudeRad;
        float _latitudeMinBias = _startLatitudeRad < _endLatitudeRad ? _startLatitudeRad : _endLatitudeRad;

        int _latitudeMaxGridIdx = GetSnappedLatitudeGridIdx(_latitudeMaxBias, _segmentCnt);// 纬度较高的线
        int _latitudeMinGridIdx = GetSnappedLatitudeGridIdx(_latitudeMinBias, _segmentCnt);// 纬度较低的线
        // 从低纬度开始扫描 
        int division = 1;// 子区域数量至少是1个
        int preLongtituteSegCnt = GetLongitudeSegmentCount(_latitudeMinGridIdx, _segmentCnt);
        for (int i = _latitudeMinGridIdx; i < _latitudeMaxGridIdx; i++)
        {
            // 获取当前纬线分辨率
            int longtituteSegCnt = GetLongitudeSegmentCount(i + 1, _segmentCnt);
            // 纬线分辨率变化则更换网格
            if (preLongtituteSegCnt != longtituteSegCnt) division++;
            // 更新数据
            preLongtituteSegCnt = longtituteSegCnt;
        }
        return division;
    }

    /// <summary>
    /// 根据纬度范围分离成子区域，
    /// </summary>
    public static int SplitGratBoxInTropicAreas(BPGratBox _gratbox, BPGratBox[] _areaBoxes, BPGratBox[] _areaBoxesEx, int _segmentCnt = 200)
    {
        // _latitudeMaxBias holds y, the lower latitude as GetBoundingRange produces it, and
        // _latitudeMinBias holds w, the upper one.
        float _longitudeStartBias = _gratbox.x;
        float _latitudeMaxBias = _gratbox.y;
        float _longitudeEndBias = _gratbox.z;
        float _latitudeMinBias = _gratbox.w;
        // 如果出现反转则强行归正
        if (_longitudeEndBias < _longitudeStartBias - LONGITUDE_RAD_EPSILON) _longitudeEndBias += DOUBLE_PI;

        // _latitudeMinGridIdx is the snapped line of y and _latitudeMaxGridIdx that of w, so the
        // loop walks lines in increasing index, northward.
        int _latitudeMaxGridIdx = GetSnappedLatitudeGridIdx(_latitudeMinBias, _segmentCnt);// 纬度较高的线
        int _latitudeMinGridIdx = GetSnappedLatitudeGridIdx(_latitudeMaxBias, _segmentCnt);// 纬度较低的线

        float _lastTempLatitude;
        float _staticRadPerLatitude = GetLatitudeRadPerGrid(_segmentCnt);

        // 从高纬度开始扫描 
        int subBoxIdx = 0;
        // validStartIdx trails subBoxIdx only right after a sub-area is opened. Its longitude
        // edges are therefore set once, on the next iteration, using preLongtituteSegCnt, which by
        // then holds that sub-area's own band count.
        int validStartIdx = -1;
        // The first sub-area starts at the unsnapped lower latitude; later sub-areas start on the
        // line where the band count changed.
        _lastTempLatitude = _gratbox.y;
        _areaBoxes[subBoxIdx] = BPGratBox.zero;
        _areaBoxes[subBoxIdx].y = _areaBoxes[subBoxIdx].w = _lastTempLatitude;
        int preLongtituteSegCnt = GetLongitudeSegmentCount(_latitudeMinGridIdx, _segmentCnt);
        int subBoxCount;
        for (int i = _latitudeMinGridIdx; i <= _latitudeMaxGridIdx; i++)
        {
            // Each step looks at the next line, clamped at the last one, so the final iteration
            // revisits the top line and only extends w.
            int latitudeIdx = i + 1 > _latitudeMaxGridIdx ? _latitudeMaxGridIdx : i + 1;
            // 更新当前纬度值
            _lastTempLatitude = latitudeIdx * _staticRadPerLatitude;
            // 获取当前纬线分辨率
            int longtituteSegCnt = GetLongitudeSegmentCount(latitudeIdx, _segmentCnt);
            // 纬线分辨率变化则更换网格
            bool change = preLongtituteSegCnt != longtituteSegCnt;
            // 当前子区域初始化标记
            if (validStartIdx < subBoxIdx)
            {
                // 更新原本分辨率下的经度起点
                float biasRad = GetLongitudeRadPerGrid(preLongtituteSegCnt, _segmentCnt);
                // Both edges round to whole cells of the sub-area's band count; with cell
                // 0.006283, x 0.1003 → 15.96 → 16 → 0.1005.
                float startTropicRedundancy = _longitudeStartBias / biasRad;
                float endTropicRedundancy = _longitudeEndBias / biasRad;
                float startTropicRedundancyI = _round(startTropicRedundancy);
                endTropicRedundancy = _round(endTropicRedundancy);
                float _staticRadPerLongituteStart = startTropicRedundancyI * biasRad;
                float _staticRadPerLongituteEnd = endTropicRedundancy * biasRad;
                // A span reaching a full turn is cut to bandCount × GRID_PER_SEG − 1 cells past
                // the start, so the first and last columns never coincide.
                if (_staticRadPerLongituteEnd > _staticRadPerLongituteStart + DOUBLE_PI - LONGITUDE_RAD_EPSILON - 4e-6f)
                {
                    _staticRadPerLongituteEnd = _staticRadPerLongituteStart + DOUBLE_PI - biasRad;
                }

                // After snapping, the edges are wrapped back into [-PI, PI], undoing the full turn
                // that may have been added above.
                if (_staticRadPerLongituteStart < -PI)
                    _staticRadPerLongituteStart += DOUBLE_PI;
                else if (_staticRadPerLongituteStart > PI)
                    _staticRadPerLongituteStart -= DOUBLE_PI;
                if (_staticRadPerLongituteEnd < -PI)
                    _staticRadPerLongituteEnd += DOUBLE_PI;
                else if (_staticRadPerLongituteEnd > PI)
                    _staticRadPerLongituteEnd -= DOUBLE_PI;
                _areaBoxes[subBoxIdx].x = _staticRadPerLongituteStart;
                _areaBoxes[subBoxIdx].z = _staticRadPerLongituteEnd;
                validStartIdx = subBoxIdx;
            }
            // 每次更新都把当前格子划进当前区域
            if (change)
            {
                // A changed count opens a sub-area whose y and w both start at that line's
                // latitude. GenerateBlueprintData sizes both arrays with GetAreaCount over the
                // same snapped lines, so the slot exists.
                subBoxIdx++;
                _areaBoxes[subBoxIdx] = BPGratBox.zero;
                _areaBoxes[subBoxIdx].y = _areaBoxes[subBoxIdx].w = _lastTempLatitude;
            }
            else
            {
                _areaBoxes[subBoxIdx].w = _lastTempLatitude;
            }
            // 更新数据
            preLongtituteSegCnt = longtituteSegCnt;
        }
        subBoxCount = subBoxIdx + 1;
        // 根据纬度范围分离成子区域
        for (int i = 0; i < subBoxCount; i++)
        {
            // Every sub-area also gets a copy widened by half a cell on all sides;
            // GenerateBlueprintData tests building latitudes against these widened copies.
            _areaBoxesEx[i] = GetExtendedGratBox(_areaBoxes[i], 0.5f);
        }
        return subBoxCount;
    }

    /// <summary>
    /// 基础数据转换
    /// </summary>
    public static UnityEngine.Pose GetObjectPose(PlanetFactory factory, int objId)
    {
        // Id 0 means no object and yields the identity pose; otherwise the sign selects entity or
        // prebuild, as elsewhere in this class.
        if (objId == 0) return Pose.identity;
        return objId > 0 ? new Pose(factory.entityPool[objId].pos, factory.entityPool[objId].rot) : new Pose(factory.prebuildPool[-objId].pos, factory.prebuildPool[-objId].rot);
    }

    /// <summary>
    /// 生成蓝图数据，需要保证参数处于赤道0经度线的分辨率下
    /// </summary>
    public static void GenerateBlueprintData(BlueprintData _blueprintData, PlanetData _planet, PlanetAuxData _auxData, int[] _objIds, int _objCount, float _divideLongitude)
    {
        // The output is emptied first, so each early return below leaves an empty blueprint rather
        // than stale content.
        _blueprintData.ResetContentAsEmpty();
        if (_planet == null) return;
        PlanetFactory _factory = _planet.factory;
        if (_factory == null || !_planet.factoryLoaded) return;
        if (_objCount <= 0 || _objIds == null) return;

        // 计算总范围，确定每部分余量
        var entityPool = _factory.entityPool;
        var prebuildPool = _factory.prebuildPool;
        var factorySystem = _planet.factory.factorySystem;
        // Grid resolution follows the planet's active grid when there is one, otherwise 200.
        // _auxData is only passed on for snapping positions in GetBoundingRange.
        int _activeGridSegment = 200;
        if (_planet.aux != null && _planet.aux.activeGrid != null)
        {
            _activeGridSegment = _planet.aux.activeGrid.segment;
        }

        // 获取边框
        BPGratBox allAreaBox = GetBoundingRange(_planet, _auxData, _objIds, _objCount, _divideLongitude);
        // 分区
        int _subAreaCount = GetAreaCount(allAreaBox.y, allAreaBox.w, _activeGridSegment);
        // The area count and the split walk the same snapped latitude lines, so
        // SplitGratBoxInTropicAreas fills exactly _subAreaCount boxes.
        BPGratBox[] _areaBoxes = new BPGratBox[_subAreaCount];
        BPGratBox[] _areaBoxesEx = new BPGratBox[_subAreaCount];
        SplitGratBoxInTropicAreas(allAreaBox, _areaBoxes, _areaBoxesEx, _activeGridSegment);

        // Every selected id is registered before any connection is read, so a link to an object
        // later in the list still resolves.
        if (_tmp_building_dict == null) _tmp_building_dict = new Dictionary<int, BlueprintBuilding>();
        _tmp_building_dict.Clear();

        _blueprintData.areas = new BlueprintArea[_subAreaCount];
        _blueprintData.buildings = new BlueprintBuilding[_objCount];

        // 预留建筑序号，以及预备好建筑区域数组
        for (int i = 0; i < _objCount; i++)
        {
            _blueprintData.buildings[i] = new BlueprintBuilding();
            _blueprintData.buildings[i].index = i;
            // areaIndex -1 marks a building not yet placed. The area loop skips placed buildings,
            // so one inside the overlap of two widened boxes goes to the lower-index sub-area.
            _blueprintData.buildings[i].areaIndex = -1;
            _tmp_building_dict[_objIds[i]] = _blueprintData.buildings[i];
        }

        // 先确定最多建筑数量的纬线正定区域，找出一条参考线
        int longestAreaIdx = 0;
        int longestAreaSeg = 0;
        float staticRadPerLatitude = GetLatitudeRadPerGrid(_activeGridSegment);
        BuildingParameters parameters = new BuildingParameters();
        // Sub-areas are visited in latitude order. The one whose first corner has the largest band
        // count becomes longestAreaIdx, and the strict comparison keeps the first one on ties.
        for (int t = 0; t < _subAreaCount; t++)
        {
            BPGratBox tropicGratBox = _areaBoxesEx[t];
            // 每个区域的纬度较高的线决定着分段
            int longtituteSegCnt = GetLongitudeSegmentCount(GetDir(_areaBoxes[t].x, _areaBoxes[t].y), _activeGridSegment);
            // 每个区域的每个经线偏移值
            float longtituteBiasRad = GetLongitudeRadPerGrid(longtituteSegCnt, _activeGridSegment);
            if (longtituteSegCnt > longestAreaSeg)
            {
                longestAreaSeg = longtituteSegCnt;
                longestAreaIdx = t;
            }
            // 遍历该范围内的建筑物
            for (int i = 0; i < _objCount; i++)
            {
                if (_blueprintData.buildings[i].areaIndex >= 0) continue;// 已分配
                int obj_id = _objIds[i];
                bool in_sand = obj_id < 0;
                // 位置判断
                Vector3 checkPos = in_sand ? prebuildPool[-obj_id].pos : entityPool[obj_id].pos;
                Vector3 checkDir = checkPos.normalized;
                // 当前子区域是否能了包含该建筑
                float check_lat = GetLatitudeRad(checkDir);
                // Membership is decided by latitude only, with LATITUDE_RAD_EPSILON slack on the
                // widened box. Every sub-area spans the whole selection's longitudes, so no
                // longitude test is made.
                if (tropicGratBox.y - LATITUDE_RAD_EPSILON > check_lat || check_lat > tropicGratBox.w + LATITUDE_RAD_EPSILON)
                    continue;
                float check_lng = GetLongitudeRad(checkDir);
                Vector3 pos = Vector3.zero;
                Quaternion rot = Quaternion.identity, rot2 = Quaternion.identity;
                short item_id = 0, model_index = 0;
                int inserterId = 0;
                // Collects a second endpoint. Prebuilds supply pos2 and rot2, and a built inserter
                // takes its end point and end rotation from inserterPool; other entities repeat
                // the first endpoint.
                if (in_sand)
                {
                    pos = prebuildPool[-obj_id].pos2;
                    rot = prebuildPool[-obj_id].rot;
                    rot2 = prebuildPool[-obj_id].rot2;
                    item_id = prebuildPool[-obj_id].protoId;
                    model_index = prebuildPool[-obj_id].modelIndex;
                    // For prebuilds, inserterId holds the colliderId, which the belt branch below
                    // unpacks.
                    inserterId = prebuildPool[-obj_id].colliderId;
                }
                else
                {
                    pos = entityPool[obj_id].pos;
                    rot = entityPool[obj_id].rot;
                    rot2 = entityPool[obj_id].rot;
                    item_id = entityPool[obj_id].protoId;
                    model_index = entityPool[obj_id].modelIndex;
                    inserterId = entityPool[obj_id].inserterId;
                    if (inserterId != 0)
                    {
                        pos = factorySystem.inserterPool[inserterId].pos2;
                        rot2 = factorySystem.inserterPool[inserterId].rot2;
                    }
                }
                Vector3 dir2 = pos.normalized;
                float check_lat2 = GetLatitudeRad(dir2);
                float check_lng2 = GetLongitudeRad(dir2);

                // 计算偏移量等参数
                float magnitude = (checkPos.magnitude - _planet.realRadius - 0.2f) / 1.3333333f;
                // Height above the surface in units of 1.3333333 after removing 0.2: realRadius
                // 200 and |pos| 201.5333333 give 1.0. RefreshBuildPreview applies the inverse, z ×
                // 1.3333333 + 0.2 + realRadius.
                float magnitude2 = (pos.magnitude - _planet.realRadius - 0.2f) / 1.3333333f;
                // 特殊处理极地偏移量
                bool latitude1 = IsPolePoint(checkDir, POLE_XZSQRMAG_EPSILON);
                bool latitude2 = IsPolePoint(dir2, POLE_XZSQRMAG_EPSILON);
                // A polar direction is replaced by exact up or down, so SphericalRotation below
                // gets a fixed pole frame.
                checkDir = latitude1 ? (checkDir.y > 0 ? Vector3.up : Vector3.down) : checkDir;
                dir2 = latitude2 ? (checkDir.y > 0 ? Vector3.up : Vector3.down) : dir2;
                // 归属于当前区域
                _blueprintData.buildings[i].areaIndex = t;
                // 建造蓝图后没有衔接设定先关闭
                _blueprintData.buildings[i].inputObj = null;
                _blueprintData.buildings[i].outputObj = null;
                // 计算纬度方向偏移网格数，第三个坐标为高度
                _blueprintData.buildings[i].localOffset_x = (check_lng - _areaBoxes[t].x) / longtituteBiasRad;
                _blueprintData.buildings[i].localOffset_y = (check_lat - _areaBoxes[t].y) / staticRadPerLatitude;
                _blueprintData.buildings[i].localOffset_z = magnitude;
                _blueprintData.buildings[i].localOffset_x2 = (check_lng2 - _areaBoxes[t].x) / longtituteBiasRad;
                _blueprintData.buildings[i].localOffset_y2 = (check_lat2 - _areaBoxes[t].y) / staticRadPerLatitude;
                _blueprintData.buildings[i].localOffset_z2 = magnitude2;

                // 计算中纬不同经线分辨率之间的偏移
                if (_blueprintData.buildings[i].localOffset_x < -0.5001f)
                {
                    // Columns are wrapped into [-0.5001, N − 0.5001), where N = bandCount ×
                    // GRID_PER_SEG. A building across ±PI from the edge still gets a small offset:
                    // N 1000, edge 3.0, building -3.1 → -970.8 → 29.2.
                    _blueprintData.buildings[i].localOffset_x += longtituteSegCnt * GRID_PER_SEG;
                }
                if (_blueprintData.buildings[i].localOffset_x2 < -0.5001f)
                {
                    _blueprintData.buildings[i].localOffset_x2 += longtituteSegCnt * GRID_PER_SEG;
                }
                if (_blueprintData.buildings[i].localOffset_x > -0.5001f + longtituteSegCnt * GRID_PER_SEG)
                {
                    _blueprintData.buildings[i].localOffset_x -= longtituteSegCnt * GRID_PER_SEG;
                }
                if (_blueprintData.buildings[i].localOffset_x2 > -0.5001f + longtituteSegCnt * GRID_PER_SEG)
                {
                    _blueprintData.buildings[i].localOffset_x2 -= longtituteSegCnt * GRID_PER_SEG;
                }

                // 极地不可能有经度偏差
                if (latitude1) _blueprintData.buildings[i].localOffset_x = 0;
                // Longitude does not exist at a pole, so a polar endpoint keeps column 0.
                if (latitude2) _blueprintData.buildings[i].localOffset_x2 = 0;

                // 保持自转
                Quaternion snap_rot = Maths.SphericalRotation(checkDir, 0);
                Quaternion snap_rot2 = Maths.SphericalRotation(dir2, 0);
                // Negating only w turns the unit quaternion into the negated conjugate, which is
                // the same rotation as its inverse. snap_rot * rot is then the building's rotation
                // relative to the surface frame, and its Euler y is the yaw in degrees.
                snap_rot.w = -snap_rot.w;
                snap_rot2.w = -snap_rot2.w;

                // Stored yaw is relative to the local surface, which lets RefreshBuildPreview
                // reapply it at any other point.
                _blueprintData.buildings[i].yaw = (snap_rot * rot).eulerAngles.y;
                _blueprintData.buildings[i].yaw2 = (snap_rot2 * rot2).eulerAngles.y;

                // 设置筑物类型
                _blueprintData.buildings[i].itemId = item_id;
                _blueprintData.buildings[i].modelIndex = model_index;
                // The connection data read depends on the model: inserters, belts, multi-level
                // buildings and storage addons read different slots, and other models keep no
                // links.
                ModelProto modelProto = LDB.models.Select(model_index);
                if (modelProto.prefabDesc.isInserter)
                {
                    _blueprintData.buildings[i].inputToSlot = 1;
                    _blueprintData.buildings[i].outputFromSlot = 0;
                    // Slot 1 is read as the inserter's pick side and slot 0 as its drop side, and
                    // a link is stored only when its target is also selected. A belt target stores
                    // slot -1 instead of the slot read.
                    _factory.ReadObjectConn(obj_id, 1, out _, out int optObj, out int optInserterSlot);
                    if (optObj != 0 && _tmp_building_dict.ContainsKey(optObj))
                    {
                        _blueprintData.buildings[i].inputObj = _tmp_building_dict[optObj];
                        ModelProto temp = optObj > 0 ? LDB.models.Select(_factory.GetEntityData(optObj).modelIndex) : LDB.models.Select(_factory.GetPrebuildData(-optObj).modelIndex);
                        _blueprintData.buildings[i].inputFromSlot = temp.prefabDesc.isBelt ? -1 : optInserterSlot;
                        // Pick and insert offsets come from the prebuild record, or from the
                        // entity's inserterPool record.
                        _blueprintData.buildings[i].inputOffset = in_sand ? prebuildPool[-obj_id].pickOffset : _factory.factorySystem.inserterPool[entityPool[obj_id].inserterId].pickOffset;
                    }
                    _factory.ReadObjectConn(obj_id, 0, out _, out int optObj2, out int optInserterSlot2);
                    if (optObj2 != 0 && _tmp_building_dict.ContainsKey(optObj2))
                    {
                        _blueprintData.buildings[i].outputObj = _tmp_building_dict[optObj2];
                        ModelProto temp = optObj2 > 0 ? LDB.models.Select(_factory.GetEntityData(optObj2).modelIndex) : LDB.models.Select(_factory.GetPrebuildData(-optObj2).modelIndex);
                        _blueprintData.buildings[i].outputToSlot = temp.prefabDesc.isBelt ? -1 : optInserterSlot2;
                        _blueprintData.buildings[i].outputOffset = in_sand ? prebuildPool[-obj_id].insertOffset : _factory.factorySystem.inserterPool[entityPool[obj_id].inserterId].insertOffset;
                    }
                }
                else if (modelProto.prefabDesc.isBelt)
                {
                    if (in_sand)
                    {
                        _factory.PostRefreshPrebuildDisplay(-obj_id);
                        // The collider id packs a chunk index above bit 20 and a pool index in the
                        // low 20 bits (1048575 is 2^20 − 1): 3 × 1048576 + 17 → chunk 3, index 17.
                        // After PostRefreshPrebuildDisplay, the belt prebuild's yaw is taken from
                        // that collider's rotation.
                        int colId = inserterId >> 20;
                        inserterId &= 1048575;
                        _blueprintData.buildings[i].yaw = (snap_rot * _planet.physics.colChunks[colId].colliderPool[inserterId].q).eulerAngles.y;
                        _blueprintData.buildings[i].yaw2 = _blueprintData.buildings[i].yaw;
                    }
                    _blueprintData.buildings[i].inputToSlot = 1;
                    _blueprintData.buildings[i].outputFromSlot = 0;
                    // For belts, an incoming link is kept only when the source is not itself a
                    // belt, while an outgoing link is kept for any selected target. The slot value
                    // read is stored unchanged.
                    _factory.ReadObjectConn(obj_id, 1, out _, out int optObj, out int is_left);
                    if (optObj != 0 && _tmp_building_dict.ContainsKey(optObj))
                    {
                        var temp = optObj > 0 ? LDB.models.Select(_factory.GetEntityData(optObj).modelIndex)
                            : LDB.models.Select(_factory.GetPrebuildData(-optObj).modelIndex);
                        if (!temp.prefabDesc.isBelt)
                        {
                            _blueprintData.buildings[i].inputObj = _tmp_building_dict[optObj];
                            _blueprintData.buildings[i].inputFromSlot = is_left;
                        }
                    }
                    _factory.ReadObjectConn(obj_id, 0, out _, out int optObj2, out int is_left2);
                    if (optObj2 != 0 && _tmp_building_dict.ContainsKey(optObj2))
                    {
                        _blueprintData.buildings[i].outputObj = _tmp_building_dict[optObj2];
                        _blueprintData.buildings[i].outputToSlot = is_left2;
                    }
                }
                else if (modelProto.prefabDesc.multiLevel)
                {
                    // Multi-level buildings default to slots 14 and 15; only slot 14 is read, as
                    // an incoming link.
                    _blueprintData.buildings[i].inputToSlot = 14;
                    _blueprintData.buildings[i].outputFromSlot = 15;
                    _blueprintData.buildings[i].inputFromSlot = 15;
                    _blueprintData.buildings[i].outputToSlot = 14;
                    _factory.ReadObjectConn(obj_id, 14, out _, out int optObj, out int optSlot);
                    if (optObj != 0 && _tmp_building_dict.ContainsKey(optObj))
                    {
                        _blueprintData.buildings[i].inputObj = _tmp_building_dict[optObj];
                        _blueprintData.buildings[i].inputFromSlot = optSlot;
                    }
                }
                else if (modelProto.prefabDesc.addonType == EAddonType.Storage)
                {
                    // Storage addons read slot 0 as their incoming link.
                    _blueprintData.buildings[i].inputToSlot = 0;
                    _factory.ReadObjectConn(obj_id, 0, out _, out int optObj, out int optSlot);
                    if (optObj != 0 && _tmp_building_dict.ContainsKey(optObj))
                    {
                        _blueprintData.buildings[i].inputObj = _tmp_building_dict[optObj];
                        _blueprintData.buildings[i].inputFromSlot = optSlot;
                    }
                }
                int size = 0;
                // Starts from null and reuses one BuildingParameters for every building. A null
                // result becomes an empty array, because InitBuildPreviewByBPData reads
                // parameters.Length.
                _blueprintData.buildings[i].parameters = null;
                parameters.CopyFromFactoryObject(obj_id, _factory, true, false);
                parameters.ToParamsArray(ref _blueprintData.buildings[i].parameters, ref size);
                _blueprintData.buildings[i].recipeId = parameters.recipeId;
                _blueprintData.buildings[i].filterId = parameters.filterId;
                if (_blueprintData.buildings[i].parameters == null)
                    _blueprintData.buildings[i].parameters = new int[0];
            }
        }

        // 基于步骤1保证升序和降序方向都不会超限
        Vector3 _preStartPos0 = GetDir(_areaBoxes[longestAreaIdx].x, _areaBoxes[longestAreaIdx].y);
        // _preStartPos0 always holds the parent's first corner, because it is advanced together
        // with _parentAreaIdx0.
        int _parentAreaIdx0 = longestAreaIdx;
        for (int i = longestAreaIdx - 1; i >= 0; i--)
        {
            Vector3 _newStartPos = GetDir(_areaBoxes[i].x, _areaBoxes[i].y);
            int longtituteSegment = GetLongitudeSegmentCount(_newStartPos, _activeGridSegment);
            float longtituteBiasRad = GetLongitudeRadPerGrid(longtituteSegment, _activeGridSegment);
            _blueprintData.areas[i] = new BlueprintArea();
            _blueprintData.areas[i].index = i;
            _blueprintData.areas[i].parentIndex = _parentAreaIdx0;
            _blueprintData.areas[i].areaSegments = longtituteSegment;
            // 回归线吸附偏移
            IntVector2 tropicLat = GetTropicAnchorOffset(_newStartPos, _preStartPos0, _areaBoxes[i].x, true, _activeGridSegment);
            // GetTropicAnchorOffset finds whole-cell counts that bring this sub-area's west edge
            // and the parent's snapped start onto one longitude. Its y (parent cells) becomes
            // tropicAnchor and its x (local cells) becomes anchorLocalOffsetX.
            _blueprintData.areas[i].tropicAnchor = tropicLat.y;
            _blueprintData.areas[i].anchorLocalOffsetX = tropicLat.x;
            // 锚定点偏移
            float subAreaLatitudeBias = _areaBoxes[i].y - GetLatitudeRad(_preStartPos0);
            // Vertical anchor: cells from the parent's start latitude to this sub-area's lower
            // edge, rounded half away from zero.
            _blueprintData.areas[i].anchorLocalOffsetY = _round2int(subAreaLatitudeBias / staticRadPerLatitude);
            // 局域宽高
            float subAreaLongitudeGrid = _areaBoxes[i].width / longtituteBiasRad;
            float subAreaLatitudeGrid = _areaBoxes[i].height / staticRadPerLatitude;
            // 归一化的宽度和高度 + --> += 时临界值会有浮动，改成带余计数
            _blueprintData.areas[i].width = (int)(subAreaLongitudeGrid + 1.5f);
            _blueprintData.areas[i].height = (int)(subAreaLatitudeGrid + 1.5f);
            _parentAreaIdx0 = i;
            _preStartPos0 = _newStartPos;
        }

        // The walk restarts at the primary before linking the sub-areas above it, each one's
        // parent being the sub-area just below.
        _preStartPos0 = GetDir(_areaBoxes[longestAreaIdx].x, _areaBoxes[longestAreaIdx].y);
        _parentAreaIdx0 = longestAreaIdx;
        for (int i = longestAreaIdx + 1; i < _subAreaCount; i++)
        {
            Vector3 _newStartPos = GetDir(_areaBoxes[i].x, _areaBoxes[i].y);
            int longtituteSegment = GetLongitudeSegmentCount(_newStartPos, _activeGridSegment);
            float longtituteBiasRad = GetLongitudeRadPerGrid(longtituteSegment, _activeGridSegment);
            _blueprintData.areas[i] = new BlueprintArea();
            _blueprintData.areas[i].index = i;
            _blueprintData.areas[i].parentIndex = _parentAreaIdx0;
            _blueprintData.areas[i].areaSegments = longtituteSegment;
            // 回归线吸附偏移
            IntVector2 tropicLat = GetTropicAnchorOffset(_newStartPos, _preStartPos0, _areaBoxes[i].x, true, _activeGridSegment);
            _blueprintData.areas[i].tropicAnchor = tropicLat.y;
            _blueprintData.areas[i].anchorLocalOffsetX = tropicLat.x;
            // 锚定点偏移
            float subAreaLatitudeBias = _areaBoxes[i].y - GetLatitudeRad(_preStartPos0);
            _blueprintData.areas[i].anchorLocalOffsetY = _round2int(subAreaLatitudeBias / staticRadPerLatitude);
            // 局域宽高
            float subAreaLongitudeGrid = _areaBoxes[i].width / longtituteBiasRad;
            float subAreaLatitudeGrid = _areaBoxes[i].height / staticRadPerLatitude;
            // 归一化的宽度和高度 + --> += 时临界值会有浮动，改成带余计数
            _blueprintData.areas[i].width = (int)(subAreaLongitudeGrid + 1.5f);
            _blueprintData.areas[i].height = (int)(subAreaLatitudeGrid + 1.5f);
            _parentAreaIdx0 = i;
            _preStartPos0 = _newStartPos;
        }
        // 统计最长纬线的经度网格分辨率
        int primaryLongitudeSegCnt = GetLongitudeSegmentCount(GetDir(_areaBoxes[longestAreaIdx].x, _areaBoxes[longestAreaIdx].y), _activeGridSegment);
        // 每个区域的每个经线偏移值
        float primaryLongitudeBiasRad = GetLongitudeRadPerGrid(primaryLongitudeSegCnt, _activeGridSegment);

        // The primary sub-area is the root: parentIndex -1 and zero anchors, so every other
        // sub-area's placement derives from it.
        _blueprintData.areas[longestAreaIdx] = new BlueprintArea();
        _blueprintData.areas[longestAreaIdx].index = longestAreaIdx;
        _blueprintData.areas[longestAreaIdx].parentIndex = -1;// 首区域无父区域
        _blueprintData.areas[longestAreaIdx].areaSegments = primaryLongitudeSegCnt;
        _blueprintData.areas[longestAreaIdx].tropicAnchor = 0;
        _blueprintData.areas[longestAreaIdx].anchorLocalOffsetX = 0;
        _blueprintData.areas[longestAreaIdx].anchorLocalOffsetY = 0;
        float subAreaLongitudeGrid2 = _areaBoxes[longestAreaIdx].width / primaryLongitudeBiasRad;
        float subAreaLatitudeGrid2 = _areaBoxes[longestAreaIdx].height / staticRadPerLatitude;
        _blueprintData.areas[longestAreaIdx].width = (int)(subAreaLongitudeGrid2 + 1.5f);
        _blueprintData.areas[longestAreaIdx].height = (int)(subAreaLatitudeGrid2 + 1.5f);

        // The drag box is as wide as the primary sub-area and as tall as all sub-areas stacked.
        int totalY = 0;
        for (int i = 0; i < _blueprintData.areas.Length; i++)
        {
            totalY += _blueprintData.areas[i].height;
        }
        _blueprintData.dragBoxSize_x = _blueprintData.areas[longestAreaIdx].width;
        _blueprintData.dragBoxSize_y = totalY;

        if (_subAreaCount == 1)
        {
            // Subtracting GRID_EPSILON makes an exact half round down: width 11 → 5.49 → 5, width
            // 10 → 4.99 → 5. The cursor methods compare 2 × offset with the size to tell even
            // sizes from odd.
            _blueprintData.cursorOffset_x = _round2int(_blueprintData.areas[longestAreaIdx].width * 0.5f - GRID_EPSILON);
            _blueprintData.cursorOffset_y = _round2int(_blueprintData.areas[longestAreaIdx].height * 0.5f - GRID_EPSILON);
        }
        else
        {
            // 配置蓝图之间的衔接线
            // 总是选择最长的区域来作为起始点
            float startTropic = (allAreaBox.w - allAreaBox.y) * 0.5f + allAreaBox.y;
            _blueprintData.cursorOffset_x = _round2int(_blueprintData.areas[longestAreaIdx].width * 0.5f - GRID_EPSILON);
            // With several sub-areas, the cursor row is the latitude midpoint of the whole
            // selection, counted in cells from the primary sub-area's lower edge, so it can fall
            // outside the primary sub-area.
            _blueprintData.cursorOffset_y = _round2int((startTropic - _areaBoxes[longestAreaIdx].y) / staticRadPerLatitude);
        }
        _blueprintData.cursorTargetArea = longestAreaIdx;
        _blueprintData.primaryAreaIdx = longestAreaIdx;
        // Clearing here drops the static dictionary's references to this blueprint's buildings.
        _tmp_building_dict.Clear();
    }

    /// <summary>
    /// 根据蓝图数据生成BuildPreview数组
    /// </summary>
    public static int InitBuildPreviewByBPData(BlueprintData _blueprintData, ref BuildPreview[] _bpArray, int _dotsCursor)
    {

        int bp_count = _blueprintData.buildings.Length;
        // Several sub-areas allow one copy, while a single area is copied once per dot. With 3
        // buildings and 2 dots there are 6 previews, and copy k uses slots 3k..3k+2.
        int dot_count = _blueprintData.areas.Length > 1 ? bp_count : bp_count * _dotsCursor;
        // A too-small array is replaced and its previews discarded; a larger one is reused and
        // slots past dot_count are left untouched.
        if (_bpArray == null || _bpArray.Length < dot_count)
            _bpArray = new BuildPreview[dot_count];
        for (int i = 0; i < dot_count; i++)
        {
            // Slots persist across calls; ResetAll clears each one before it is refilled.
            if (_bpArray[i] == null) _bpArray[i] = new BuildPreview();

            BuildPreview bp = _bpArray[i];
            bp.ResetAll();
            bp.previewIndex = -1;
            // A positive model id marks the slot as active; RefreshBuildPreview skips slots whose
            // id is negative.
            bp.bpgpuiModelId = i + 1;
            bp.bpgpuiModelInstIndex = -1;
            // 对齐到当前建筑[0, bp_count)
            int index = i / bp_count * bp_count;
            // 查询到真正的 index
            int objectIndex = i % bp_count;
            // index is the first slot of this copy and objectIndex the building: with 3 buildings,
            // slot 4 → index 3, objectIndex 1, so links point into slots 3–5 of the same copy.
            BlueprintBuilding bluePrintBuilding = _blueprintData.buildings[objectIndex];
            bp.item = LDB.items.Select(bluePrintBuilding.itemId);
            bp.desc = LDB.models.Select(bluePrintBuilding.modelIndex).prefabDesc;

            // Belts are flagged as connection nodes.
            bp.isConnNode = bp.desc.isBelt;

            // A linked slot may not be visited yet, so it is created now. When the loop reaches
            // it, ResetAll clears that same object, so the reference stored here stays valid.
            if (bluePrintBuilding.outputObj != null && _bpArray[bluePrintBuilding.outputObj.index + index] == null)
            {
                _bpArray[bluePrintBuilding.outputObj.index + index] = new BuildPreview();
            }
            if (bluePrintBuilding.inputObj != null && _bpArray[bluePrintBuilding.inputObj.index + index] == null)
            {
                _bpArray[bluePrintBuilding.inputObj.index + index] = new BuildPreview();
            }
            bp.output = bluePrintBuilding.outputObj == null ? null : _bpArray[bluePrintBuilding.outputObj.index + index];
            bp.input = bluePrintBuilding.inputObj == null ? null : _bpArray[bluePrintBuilding.inputObj.index + index];
            bp.outputFromSlot = bluePrintBuilding.outputFromSlot;
            bp.inputToSlot = bluePrintBuilding.inputToSlot;
            bp.outputToSlot = bluePrintBuilding.outputToSlot;
            bp.inputFromSlot = bluePrintBuilding.inputFromSlot;
            bp.inputOffset = bluePrintBuilding.inputOffset;
            bp.outputOffset = bluePrintBuilding.outputOffset;
            bp.recipeId = bluePrintBuilding.recipeId;
            bp.filterId = bluePrintBuilding.filterId;
            // 判断当前是否有模型
            if (bp.desc.lodCount > 0 && bp.desc.lodMeshes != null && bp.desc.lodMeshes[0] != null)
            {
                bp.needModel = true;
            }
            else
            {
                bp.needModel = false;
            }
            bp.SetParameters(bluePrintBuilding.parameters.Length, bluePrintBuilding.parameters);

            bp.coverbp = null;
            // Every preview starts at condition Ok; RefreshBuildPreview sets area and inserter
            // conditions later.
            bp.condition = EBuildCondition.Ok;

        }
        return dot_count;
    }

    /// <summary>
    /// 重新计算光标切换目标区域后的偏移补偿值
    /// </summary>
    public static Vector3 RecalculateCursorPos(Vector3 _cursorPos, float _yaw, BlueprintData _blueprintData, int _anchorType, int _segmentCnt = 200)
    {
        // Quadrant from yaw: 0 → 0, 90 → 1 (90/89.9 = 1.001), 180 → 2, 270 → 3. Quadrants 1 and 2
        // walk longitude westward, and quadrants 2 and 3 walk latitude southward.
        int orientationSign = Mathf.FloorToInt(_yaw / 89.9f);
        float longitudeSign = orientationSign == 1 || orientationSign == 2 ? -1 : 1;
        float latitudeSign = orientationSign == 2 || orientationSign == 3 ? -1 : 1;

        float distance = _cursorPos.magnitude;
        Vector3 cast = _cursorPos.normalized;
        float longitude = GetLongitudeRad(cast);
        float latitude = GetLatitudeRad(cast);
        float latitudeRadPerGrid = GetLatitudeRadPerGrid(_segmentCnt);


        int longitudeOffset = 0;
        int latitudeOffset = 0;

        // 指选“星球蓝图锚点模式”时做特殊定位
        if (_blueprintData.areas.Length == 1)
        {
            // For a single area, 2 × cursorOffset minus 1 for an even size, or minus 0 for an odd
            // one, equals size − 1: width 10, offset 5 → 9, and width 11, offset 5 → 10. Anchor 1
            // shifts by that span on one axis, 3 on both, 4 on the other, and 2 by the centre
            // offsets; other values add nothing.
            bool offset_is_even_x = _blueprintData.cursorOffset_x * 2 == _blueprintData.areas[0].width;
            bool offset_is_even_y = _blueprintData.cursorOffset_y * 2 == _blueprintData.areas[0].height;
            if (_anchorType == 1)// 左下角
            {
                longitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? 0 : _blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0);
                latitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0) : 0;
            }
            else if (_anchorType == 2)// 正中间
            {
                // The centre anchor moves by the cursor offsets alone, and quadrants 1 and 3 swap
                // which offset goes to longitude.
                longitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_y : _blueprintData.cursorOffset_x;
                latitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_x : _blueprintData.cursorOffset_y;
            }
            else if (_anchorType == 3)// 右上角
            {
                longitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0) : _blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0);
                latitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0) : _blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0);
            }
            else if (_anchorType == 4)// 右下角
            {
                longitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0) : 0;
                latitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? 0 : _blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0);
            }
        }
        else
        {
            // With several sub-areas, even sizes are judged against the cursor target area.
            // Anchors 0–2 use cursorOffset − parity for a half span and 2 × cursorOffset − parity
            // for a full span.
            bool offset_is_even_x = _blueprintData.cursorOffset_x * 2 == _blueprintData.areas[_blueprintData.cursorTargetArea].width;
            bool offset_is_even_y = _blueprintData.cursorOffset_y * 2 == _blueprintData.areas[_blueprintData.cursorTargetArea].height;

            if (_anchorType == 0)// 左下角
            {
                latitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? (_blueprintData.cursorOffset_x - (offset_is_even_x ? 1 : 0)) : (_blueprintData.cursorOffset_y - (offset_is_even_y ? 1 : 0));
            }
            else if (_anchorType == 1)// 右下角
            {
                longitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? (_blueprintData.cursorOffset_y - (offset_is_even_y ? 1 : 0)) : (_blueprintData.cursorOffset_x - (offset_is_even_x ? 1 : 0));
                latitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? (_blueprintData.cursorOffset_x - (offset_is_even_x ? 1 : 0)) : (_blueprintData.cursorOffset_y - (offset_is_even_y ? 1 : 0));
            }
            else if (_anchorType == 2)// 右上角
            {
                longitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? (_blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0)) : (_blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0));
                latitudeOffset -= (orientationSign == 1 || orientationSign == 3) ? (_blueprintData.cursorOffset_x - (offset_is_even_x ? 1 : 0)) : (_blueprintData.cursorOffset_y - (offset_is_even_y ? 1 : 0));
            }
        }

        // 计算时平面选择的方向和蓝图区域相反，所以是-的偏移量
        latitude += latitudeOffset * latitudeRadPerGrid * latitudeSign;
        // Latitude is shifted first so the longitude cell width is taken at the new latitude; the
        // sign factors make each shift follow the quadrant. The distance from the planet centre is
        // kept.
        float longitudeRadPerGrid = GetLongitudeRadPerGrid(latitude, _segmentCnt);
        longitude += longitudeOffset * longitudeRadPerGrid * longitudeSign;

        return GetDir(longitude, latitude) * distance;
    }


    /// <summary>
    /// Applies the same offsets as RecalculateCursorPos with the opposite sign, so for one area the
    /// two calls undo each other, except where the longitude cell width differs between the two
    /// latitudes.
    /// </summary>
    public static Vector3 RecoverOldCursorPos(Vector3 _cursorPos, float _yaw, BlueprintData _blueprintData, int _anchorType, int _segmentCnt = 200)
    {
        int orientationSign = Mathf.FloorToInt(_yaw / 89.9f);
        float longitudeSign = orientationSign == 1 || orientationSign == 2 ? -1 : 1;
        float latitudeSign = orientationSign == 2 || orientationSign == 3 ? -1 : 1;

        float distance = _cursorPos.magnitude;
        Vector3 cast = _cursorPos.normalized;
        float longitude = GetLongitudeRad(cast);
        float latitude = GetLatitudeRad(cast);
        float latitudeRadPerGrid = GetLatitudeRadPerGrid(_segmentCnt);


        int longitudeOffset = 0;
        int latitudeOffset = 0;

        // 指选“星球蓝图锚点模式”时做特殊定位
        if (_blueprintData.areas.Length == 1)
        {
            bool offset_is_even_x = _blueprintData.cursorOffset_x * 2 == _blueprintData.areas[0].width;
            bool offset_is_even_y = _blueprintData.cursorOffset_y * 2 == _blueprintData.areas[0].height;
            if (_anchorType == 1)// 左下角
            {
                longitudeOffset += (orientationSign == 1 || orientationSign == 3) ? 0 : _blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0);
                latitudeOffset += (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0) : 0;
            }
            else if (_anchorType == 2)// 正中间
            {
                longitudeOffset += (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_y : _blueprintData.cursorOffset_x;
                latitudeOffset += (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_x : _blueprintData.cursorOffset_y;
            }
            else if (_anchorType == 3)// 右上角
            {
                longitudeOffset += (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0) : _blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0);
                latitudeOffset += (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_x * 2 - (offset_is_even_x ? 1 : 0) : _blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0);
            }
            else if (_anchorType == 4)// 右下角
            {
                longitudeOffset += (orientationSign == 1 || orientationSign == 3) ? _blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0) : 0;
                latitudeOffset += (orientationSign == 1 || orientationSign == 3) ? 0 : _blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0);
            }
        }
        else
        {
            // Finds the sub-area whose running total of heights first exceeds |cursorOffset_y|,
            // falling back to area 0: heights 4, 6, 5 with offset 7 give totals 4, 10 → area 1.
            int area = 0;
            int totalY2 = 0;
            for (int t = 0; t < _blueprintData.areas.Length; t++)
            {
                totalY2 += _blueprintData.areas[t].height;
                if (totalY2 > Mathf.Abs(_blueprintData.cursorOffset_y))
                {
                    area = t;
                    break;
                }
            }
            // That sub-area's half width, rounded the same way as in GenerateBlueprintData, stands
            // in for cursorOffset_x here.
            int _overSegOffsetX = _round2int(_blueprintData.areas[area].width * 0.5f - GRID_EPSILON);
            bool _oso_is_even_x = _overSegOffsetX * 2 == _blueprintData.areas[area].width;
            bool offset_is_even_y = _blueprintData.cursorOffset_y * 2 == _blueprintData.areas[_blueprintData.cursorTargetArea].height;

            if (_anchorType == 0)// 左下角
            {
                latitudeOffset += (orientationSign == 1 || orientationSign == 3) ? (_overSegOffsetX - (_oso_is_even_x ? 1 : 0)) : (_blueprintData.cursorOffset_y - (offset_is_even_y ? 1 : 0));
            }
            else if (_anchorType == 1)// 右下角
            {
                longitudeOffset += (orientationSign == 1 || orientationSign == 3) ? (_blueprintData.cursorOffset_y - (offset_is_even_y ? 1 : 0)) : (_overSegOffsetX - (_oso_is_even_x ? 1 : 0));
                latitudeOffset += (orientationSign == 1 || orientationSign == 3) ? (_overSegOffsetX - (_oso_is_even_x ? 1 : 0)) : (_blueprintData.cursorOffset_y - (offset_is_even_y ? 1 : 0));
            }
            else if (_anchorType == 2)// 右上角
            {
                longitudeOffset += (orientationSign == 1 || orientationSign == 3) ? (_blueprintData.cursorOffset_y * 2 - (offset_is_even_y ? 1 : 0)) : (_overSegOffsetX * 2 - (_oso_is_even_x ? 1 : 0));
                latitudeOffset += (orientationSign == 1 || orientationSign == 3) ? (_overSegOffsetX - (_oso_is_even_x ? 1 : 0)) : (_blueprintData.cursorOffset_y - (offset_is_even_y ? 1 : 0));
            }
        }

        // 计算时平面选择的方向和蓝图区域相反
        latitude += latitudeOffset * latitudeRadPerGrid * latitudeSign;
        float longitudeRadPerGrid = GetLongitudeRadPerGrid(latitude, _segmentCnt);
        longitude += longitudeOffset * longitudeRadPerGrid * longitudeSign;

        return GetDir(longitude, latitude) * distance;
    }


    /// <summary>
    /// 重新计算预览蓝图位置偏差
    /// </summary>
    public static void RefreshBuildPreview(PlanetData _planet, BlueprintData _blueprintData, BuildPreview[] _bpArray, Vector3[] _dots, int _dotsCursor, IntVector4[] _tropicGratBoxConditionInfo, float _yaw, int _segmentCnt = 200)
    {
        // Several sub-areas are placed from one cursor dot; a single area gets one rectangle per
        // dot.
        _dotsCursor = _blueprintData.areas.Length > 1 ? 1 : _dotsCursor;
        Vector4[] _curAreaRect = new Vector4[_blueprintData.areas.Length > 1 ? _blueprintData.areas.Length : _dotsCursor];
        int _primaryAreaIdx = _blueprintData.primaryAreaIdx;// 蓝图区域数量，光标所在的区域下标，以及选中的经线分辨率
        BlueprintArea _primaryArea = _blueprintData.areas[_primaryAreaIdx];
        float _latitudeRadPerGrid = GetLatitudeRadPerGrid(_segmentCnt);

        int orientationSign = Mathf.FloorToInt(_yaw / 89.9f);
        float longitudeSign = orientationSign == 1 || orientationSign == 2 ? -1 : 1;
        float latitudeSign = orientationSign == 2 || orientationSign == 3 ? -1 : 1;
        for (int i = 0; i < _dotsCursor; i++)
        {
            float lng = 0;
            float lat = 0;
            // Each dot is the cursor position of one copy.
            Vector3 _pos = _dots[i].normalized;
            GetLongitudeLatitudeRad(_pos, ref lng, ref lat);
            // Latitude is clamped to ±HALF_PI before the spans are computed.
            lat = Math.Abs(lat) > HALF_PI ? HALF_PI * Math.Sign(lat) : lat;
            float longitudeRadPerGrid = GetLongitudeRadPerGrid(_pos, _segmentCnt);

            int localLongitudeSegCnt = _primaryArea.width;
            int localLatitudeSegCnt = _primaryArea.height;
            // 计算当前旋转方向下相对于中心的方位和长宽
            Vector4 range = RecalculateRotateStartAndEndRad(_yaw, _primaryArea.width, _primaryArea.height, lng, lat, longitudeRadPerGrid, _latitudeRadPerGrid, ref localLongitudeSegCnt, ref localLatitudeSegCnt);
            // The rectangle comes back with its corners ordered so x ≤ z and y ≤ w before
            // wrapping, whatever the quadrant.
            lng = range.x;
            lat = range.y;
            float endLongitude = range.z;
            float endLatitude = range.w;
            // 子区域放在对应下标
            int performAreaIdx = _dotsCursor > 1 ? i : _primaryAreaIdx;

            // A rotated width beyond one full turn of columns is cut to start + 2π − one cell.
            // With 1000 columns this triggers above 1000, and GenerateAreaGratBoxByBPData counts
            // the same case as a space error.
            if ((localLongitudeSegCnt - 1) * longitudeRadPerGrid > DOUBLE_PI - longitudeRadPerGrid + LONGITUDE_RAD_EPSILON)
            // 最长区域满编时需要收缩终点来提前归正子区域经度极限
            {
                endLongitude = lng + DOUBLE_PI - longitudeRadPerGrid;
            }

            _curAreaRect[performAreaIdx].x = lng;
            _curAreaRect[performAreaIdx].y = lat;
            // Mathf.Repeat(v + PI, 2π) − PI wraps the east edge into [-PI, PI): 3.3 → 0.1584 − PI
            // ≈ -2.983. The west edge is left unwrapped.
            _curAreaRect[performAreaIdx].z = Mathf.Repeat(endLongitude + PI, DOUBLE_PI) - PI;
            _curAreaRect[performAreaIdx].w = endLatitude;
        }
        if (_dotsCursor == 1)
        {
            // Sub-areas are visited so every parent is placed before its child: with primary 2 and
            // 5 sub-areas, t = 0, 1, 3, 4 handle areas 1, 0, 3, 4.
            for (int t = 0; t < _blueprintData.areas.Length; t++)
            {
                int prepareAreaIdx = -1;
                if (t != _primaryAreaIdx)
                {
                    // 区域不相同时校正经纬度
                    if (t < _primaryAreaIdx)
                        prepareAreaIdx = _primaryAreaIdx - t - 1;
                    if (t > _primaryAreaIdx)
                        prepareAreaIdx = t;
                    BlueprintArea myArea = _blueprintData.areas[prepareAreaIdx];

                    // 直接套用上一个矩形的范围[start, end)
                    float lng = longitudeSign < 0 ? _curAreaRect[myArea.parentIndex].z : _curAreaRect[myArea.parentIndex].x;
                    // A child starts from the parent corner the quadrant walks from: the east edge
                    // when longitude runs west, and the north edge when latitude runs south.
                    float lat = latitudeSign < 0 ? _curAreaRect[myArea.parentIndex].w : _curAreaRect[myArea.parentIndex].y;
                    float pointLongitudeRadPerGrid = GetLongitudeRadPerGrid(lat, _segmentCnt);
                    // 计算当前旋转方向下相对于中心的方位和长宽
                    lat = lat + myArea.anchorLocalOffsetY * _latitudeRadPerGrid * latitudeSign;
                    // The vertical anchor moves the start first. Then tropicAnchor parent-latitude
                    // cells are added and anchorLocalOffsetX child-latitude cells subtracted, so
                    // childStart + anchorLocalOffsetX child cells = parentCorner + tropicAnchor
                    // parent cells, the match found at capture.
                    float pointLongitudeRadPerGrid2 = GetLongitudeRadPerGrid(lat, _segmentCnt);
                    // 先回归线对齐再移经度
                    lng = lng + myArea.tropicAnchor * pointLongitudeRadPerGrid * longitudeSign - myArea.anchorLocalOffsetX * pointLongitudeRadPerGrid2 * longitudeSign;
                    lat = Math.Abs(lat) > HALF_PI ? HALF_PI * Math.Sign(lat) : lat;

                    int localLongitudeSegCnt = myArea.width;
                    int localLatitudeSegCnt = myArea.height;
                    // 计算当前旋转方向下相对于中心的方位和长宽
                    Vector4 range = RecalculateRotateStartAndEndRad(_yaw, myArea.width, myArea.height, lng, lat, pointLongitudeRadPerGrid2, _latitudeRadPerGrid, ref localLongitudeSegCnt, ref localLatitudeSegCnt);
                    lng = range.x;
                    lat = range.y;
                    float endLongitude = range.z;
                    float endLatitude = range.w;

                    if ((localLongitudeSegCnt - 1) * pointLongitudeRadPerGrid2 > DOUBLE_PI - pointLongitudeRadPerGrid2 + LONGITUDE_RAD_EPSILON)
                    // 最长区域满编时需要收缩终点来提前归正子区域经度极限
                    {
                        endLongitude = lng + DOUBLE_PI - pointLongitudeRadPerGrid2;
                    }

                    _curAreaRect[prepareAreaIdx].x = lng;
                    _curAreaRect[prepareAreaIdx].y = lat;
                    _curAreaRect[prepareAreaIdx].z = Mathf.Repeat(endLongitude + PI, DOUBLE_PI) - PI;
                    _curAreaRect[prepareAreaIdx].w = endLatitude;
                }
            }
        }
        // 传入预览的矩阵
        int bp_count = _blueprintData.buildings.Length;// 当前预览下一条的蓝图起始下标
        Vector3 localBlank = Vector3.zero;
        for (int i = 0; i < _blueprintData.buildings.Length; i++)
        {
            BlueprintBuilding building = _blueprintData.buildings[i];
            // Buildings with a negative index are skipped.
            if (building.index < 0) continue;// 跳过邻域外的建筑
            for (int k = 0; k < _dotsCursor; k++)
            {
                // Previews are laid out copy by copy: slot bp_count × k + i holds building i of
                // copy k.
                BuildPreview bp = _bpArray[bp_count * k + i];
                // 应对对象被替换掉的情况，不能用 BuildPreview.index == -1 做条件
                if (bp.bpgpuiModelId < 0) continue;// 跳过非预览态(不建筑)状态下的建筑
                // 计算
                Vector4 _d = _curAreaRect[k + building.areaIndex];
                // k + areaIndex picks the rectangle: several dots means one area, so k picks the
                // dot's rectangle, and one dot means k is 0, so areaIndex picks the sub-area. The
                // origin is the corner the quadrant walks from, and its latitude sets the
                // longitude cell width for every building in the area.
                _d.x = longitudeSign < 0 ? _d.z : _d.x;
                _d.y = latitudeSign < 0 ? _d.w : _d.y;
                float longitudeRadPerGrid = GetLongitudeRadPerGrid(_d.y, _segmentCnt);
                // Stored offsets are in blueprint axes; quadrants 1 and 3 swap them onto longitude
                // and latitude before they are scaled by cell widths and signs.
                Vector2 s1 = TransitionWidthAndHeight(_yaw, building.localOffset_x, building.localOffset_y);
                Vector2 s2 = TransitionWidthAndHeight(_yaw, building.localOffset_x2, building.localOffset_y2);
                float newLongitudeRad = _d.x + s1.x * longitudeRadPerGrid * longitudeSign;
                float newLatitudeRad = _d.y + s1.y * _latitudeRadPerGrid * latitudeSign;
                float newLongitudeRad2 = _d.x + s2.x * longitudeRadPerGrid * longitudeSign;
                float newLatitudeRad2 = _d.y + s2.y * _latitudeRadPerGrid * latitudeSign;

                newLatitudeRad = Math.Abs(newLatitudeRad) > HALF_PI ? HALF_PI * Math.Sign(newLatitudeRad) : newLatitudeRad;
                newLatitudeRad2 = Math.Abs(newLatitudeRad2) > HALF_PI ? HALF_PI * Math.Sign(newLatitudeRad2) : newLatitudeRad2;
                Vector3 forward = GetDir(newLongitudeRad, newLatitudeRad);
                Vector3 forward2 = GetDir(newLongitudeRad2, newLatitudeRad2);
                // Stored yaw is relative to the surface frame, so subtracting 90° per quadrant
                // turns each building along with the blueprint.
                Quaternion rot = Maths.SphericalRotation(forward, building.yaw - orientationSign * 90);
                Quaternion rot2 = Maths.SphericalRotation(forward2, building.yaw2 - orientationSign * 90);
                bp.lpos = forward * (building.localOffset_z * 1.3333333f + 0.2f + _planet.realRadius);
                bp.lpos2 = forward2 * (building.localOffset_z2 * 1.3333333f + 0.2f + _planet.realRadius);
                bp.lrot = rot;
                bp.lrot2 = rot2;
                bp.coverObjId = 0;
                bp.objId = 0;
                bp.condition = EBuildCondition.Ok;
                IntVector4 gratBoxInfo = _tropicGratBoxConditionInfo[k + building.areaIndex];
                // Area conditions from GenerateAreaGratBoxByBPData apply in a fixed priority:
                // space (y), then crossing a band change (x), then longitude misalignment (z),
                // then band ratio (w). Only the first nonzero one is shown.
                if (gratBoxInfo.y > 0)
                {
                    bp.condition = EBuildCondition.BlueprintAreaNotEnoughSpace;
                }
                else if (gratBoxInfo.x > 0)
                {
                    bp.condition = EBuildCondition.BlueprintAreaCrossTropic;
                }
                else if (gratBoxInfo.z > 0)
                {
                    bp.condition = EBuildCondition.BlueprintNotAlignTropicAnchor;
                }
                else if (gratBoxInfo.w > 0)
                {
                    bp.condition = EBuildCondition.BlueprintWrongTropicRatio;
                }
            }

        }
        // 蓝图衔接计算

        for (int i = 0; i < _blueprintData.buildings.Length; i++)
        {
            BlueprintBuilding building = _blueprintData.buildings[i];
            if (building.index < 0) continue;// 跳过邻域外的建筑
            for (int k = 0; k < _dotsCursor; k++)
            {
                BuildPreview bp = _bpArray[bp_count * k + i];
                // 应对对象被替换掉的情况，不能用 BuildPreview.index == -1 做条件
                if (bp.bpgpuiModelId < 0) continue;// 跳过非预览态(不建筑)状态下的建筑
                // Inserter ends are pulled onto the slot poses of connected non-belt buildings,
                // and the size of each pull decides whether the inserter is flagged.
                if (bp.desc.isInserter)
                {
                    if (bp.input != null && bp.input.desc.slotPoses.Length > bp.inputFromSlot && !bp.input.desc.isBelt)
                    {
                        Pose pose = bp.input.desc.slotPoses[bp.inputFromSlot];
                        // The slot pose is local to the connected building, so it is transformed
                        // by that preview's position and rotation; localBlank records how far the
                        // inserter start moved.
                        Pose pose2 = pose.GetTransformedBy(new Pose(bp.input.lpos, bp.input.lrot));
                        localBlank = pose2.position - bp.lpos;
                        bp.lpos = pose2.position;
                        bp.lrot = pose2.rotation;
                        // The local grid size along the slot direction is the unit for the
                        // distance checks below and for the default reach.
                        float _mb_louder_offset = _planet.aux.activeGrid.CalcLocalGridSize(bp.input.lpos, pose2.forward);
                        if (bp.output != null && bp.output.desc.isBelt)
                        {
                            // Toward a belt, when the inserter is not roughly parallel to it
                            // (|cos| < 0.5), the end moves by the part of the start's shift that
                            // is perpendicular to the end's forward axis, so both ends shift
                            // sideways together.
                            if (Mathf.Abs(Vector3.Dot((bp.lpos2 - bp.lpos).normalized, Maths.Forward(bp.output.lrot))) < 0.5f)
                            {
                                Vector3 forward = Maths.Forward(bp.lrot2);
                                float num13 = Vector3.Dot(localBlank, forward);
                                bp.lpos2 += localBlank - forward * num13;
                            }
                        }
                        else if (bp.output == null)
                        {
                            // With no output link, the end is placed straight out from the slot at
                            // grid size × parameters[0], with the slot's rotation.
                            bp.lpos2 = bp.lpos + pose2.forward * _mb_louder_offset * bp.parameters[0];
                            bp.lrot2 = pose2.rotation;
                        }
                        float mag = localBlank.magnitude;
                        float num6 = mag / _mb_louder_offset;
                        // Checked only when the shift exceeds 0.8 grid sizes. A silo fails only if
                        // the shift exceeds 2.5 grid sizes and its sideways part exceeds 2.5
                        // units. Otherwise a sideways part over 0.5 fails, under 0.1 it fails past
                        // 1.6 grid sizes, and from 0.1 to 0.5 it always fails: 1.2 with sideways
                        // 0.05 passes, 0.2 fails.
                        if (num6 > 0.8f)
                        {
                            float num16 = Mathf.Abs(Vector3.Dot(pose2.right, localBlank));
                            if ((bp.input.desc.isSilo))
                            {
                                if (num6 > 2.5f && num16 > 2.5f)
                                {
                                    bp.condition = EBuildCondition.ErrorInserterData;
                                }
                            }
                            else if (num16 > 0.5f)
                            {
                                bp.condition = EBuildCondition.ErrorInserterData;
                            }
                            else if (num16 < 0.1f && num6 > 1.6f)
                            {
                                bp.condition = EBuildCondition.ErrorInserterData;
                            }
                            else if (num16 >= 0.1f && num6 > 0.8f)
                            {
                                bp.condition = EBuildCondition.ErrorInserterData;
                            }
                        }
                        // A negative dot between the slot's forward and the start-to-end direction
                        // means the inserter points back into the building, which is flagged.
                        if (Vector3.Dot(pose2.forward, (bp.lpos2 - bp.lpos).normalized) < 0f)
                        {
                            bp.condition = EBuildCondition.ErrorInserterData;
                        }
                    }
                    // Mirror of the pick side for the drop end: the end rotation is the slot pose
                    // turned 180° about y, and the silo limits are 2.4 instead of 2.5.
                    if (bp.output != null && bp.output.desc.slotPoses.Length > bp.outputToSlot && !bp.output.desc.isBelt)
                    {
                        Pose pose3 = bp.output.desc.slotPoses[bp.outputToSlot];
                        Pose pose4 = pose3.GetTransformedBy(new Pose(bp.output.lpos, bp.output.lrot));
                        localBlank = pose4.position - bp.lpos2;
                        bp.lpos2 = pose4.position;
                        bp.lrot2 = pose4.rotation * Quaternion.Euler(0f, 180f, 0f);
                        float _mb_louder_offset2 = _planet.aux.activeGrid.CalcLocalGridSize(bp.output.lpos, pose4.forward);
                        if (bp.input != null && bp.input.desc.isBelt)
                        {
                            if (Mathf.Abs(Vector3.Dot((bp.lpos2 - bp.lpos).normalized, Maths.Forward(bp.input.lrot))) < 0.5f)
                            {
                                Vector3 forward2 = Maths.Forward(bp.lrot);
                                float num18 = Vector3.Dot(localBlank, forward2);
                                bp.lpos += localBlank - forward2 * num18;
                            }
                        }
                        else if (bp.input == null)
                        {
                            // With no input link, the start is placed straight out from the drop
                            // slot and takes the end's rotation.
                            bp.lpos = bp.lpos2 + pose4.forward * _mb_louder_offset2 * bp.parameters[0];
                            bp.lrot = bp.lrot2;
                        }
                        float mag2 = localBlank.magnitude;
                        float num9 = mag2 / _mb_louder_offset2;
                        if (num9 > 0.8f)
                        {
                            float num19 = Mathf.Abs(Vector3.Dot(pose4.right, localBlank));
                            if (bp.output.desc.isSilo)
                            {
                                if (num9 > 2.4f && num19 > 2.4f)
                                {
                                    bp.condition = EBuildCondition.ErrorInserterData;
                                }
                            }
                            else if (num19 > 0.5f)
                            {
                                bp.condition = EBuildCondition.ErrorInserterData;
                            }
                            else if (num19 < 0.1f && num9 > 1.6f)
                            {
                                bp.condition = EBuildCondition.ErrorInserterData;
                            }
                            else if (num19 >= 0.1f && num9 > 0.8f)
                            {
                                bp.condition = EBuildCondition.ErrorInserterData;
                            }
                        }
                        if (Vector3.Dot(pose4.forward, (bp.lpos - bp.lpos2).normalized) < 0f)
                        {
                            bp.condition = EBuildCondition.ErrorInserterData;
                        }
                    }
                }
                // 判断当前区域纬线经线分辨率是否为极地区域且当前建筑物靠近极地
                if (_blueprintData.areas[building.areaIndex].areaSegments == 4)
                {
                    // 非吸附时兼容上尖下尖传送带, 即传送带指向的朝向 和 传送带自身定位不同
                    // 子区域最外层强制归正传送带内外
                    // 强制输出端朝向和建筑定位同边
                    if (bp.desc.isBelt)
                    {
                        // In sub-areas whose band count is 4, rotations touching a pole are copied
                        // or snapped from neighbours. Between two linked belts, a belt on a pole
                        // takes its neighbour's rotations; if both are polar, the second copy
                        // reads the values the first just wrote.
                        if (bp.output != null && bp.output.desc.isBelt)
                        {
                            if (IsPolePoint(bp.lpos, POLE_XZSQRMAG_EPSILON))
                            {
                                bp.lrot = bp.output.lrot;
                                bp.lrot2 = bp.output.lrot2;
                            }
                            if (IsPolePoint(bp.output.lpos, POLE_XZSQRMAG_EPSILON))
                            {
                                bp.output.lrot = bp.lrot;
                                bp.output.lrot2 = bp.lrot2;
                            }
                        }
                        if (bp.input != null && !bp.input.desc.isBelt && !bp.input.desc.isInserter)
                        {
                            if (IsPolePoint(bp.input.lpos, POLE_XZSQRMAG_EPSILON))
                            {
                                // The slot pose comes from slotPoses, or from portPoses when
                                // slotPoses is too short.
                                if (bp.input.desc.slotPoses.Length > bp.inputFromSlot || bp.input.desc.portPoses.Length > bp.inputFromSlot)
                                {
                                    float signPrecision = Mathf.Sign(bp.input.lpos.y);
                                    Pose pose5 = bp.input.desc.slotPoses.Length > bp.inputFromSlot
                                        ? bp.input.desc.slotPoses[bp.inputFromSlot]
                                        : bp.input.desc.portPoses[bp.inputFromSlot];
                                    Pose pose6 = pose5.GetTransformedBy(new Pose(bp.input.lpos, bp.input.lrot));
                                    Pose pose7 = new Pose(bp.lpos, bp.lrot);
                                    // The angle between the belt's heading and the slot direction
                                    // is signed by the side of the belt the slot lies on, relative
                                    // to the pole axis, then rounded to multiples of 18°: 50° →
                                    // 2.78 → 3 → 54°.
                                    float num37 = Vector3.Dot(pose7.forward, pose6.forward);
                                    Vector3 rhs = Vector3.up * signPrecision;
                                    float num39 = Mathf.Sign(Vector3.Dot(Vector3.Cross(pose7.forward, rhs), pose6.forward));
                                    float bias = Mathf.Acos(Mathf.Clamp(num37, -1f, 1f)) / PI * 180f * num39;
                                    bias = Mathf.RoundToInt(bias / 18f) * 18f;
                                    // The building is re-rotated about its own normal to its
                                    // current unsigned angle from a reference heading plus that
                                    // bias, and both of its rotations are set equal.
                                    float pointStraightAngle = Quaternion.Angle(Quaternion.LookRotation(Vector3.forward * signPrecision, bp.input.lpos.normalized), bp.input.lrot);
                                    bp.input.lrot = Maths.SphericalRotation(bp.input.lpos.normalized, pointStraightAngle + bias);
                                    bp.input.lrot2 = bp.input.lrot;
                                }
                            }
                        }
                        if (bp.output != null && !bp.output.desc.isBelt && !bp.output.desc.isInserter)
                        {
                            if (IsPolePoint(bp.output.lpos, POLE_XZSQRMAG_EPSILON))
                            {
                                if (bp.output.desc.slotPoses.Length > bp.outputToSlot || bp.output.desc.portPoses.Length > bp.outputToSlot)
                                {
                                    float signPrecision = Mathf.Sign(bp.output.lpos.y);
                                    Pose pose5 = bp.output.desc.slotPoses.Length > bp.outputToSlot
                                        ? bp.output.desc.slotPoses[bp.outputToSlot]
                                        : bp.output.desc.portPoses[bp.outputToSlot];
                                    Pose pose6 = pose5.GetTransformedBy(new Pose(bp.output.lpos, bp.output.lrot));
                                    Pose pose7 = new Pose(bp.lpos, bp.lrot);
                                    // On the output side the belt's heading is reversed before the
                                    // same comparison.
                                    float num37 = Vector3.Dot(-pose7.forward, pose6.forward);
                                    Vector3 rhs = Vector3.up * signPrecision;
                                    float num39 = Mathf.Sign(Vector3.Dot(Vector3.Cross(-pose7.forward, rhs), pose6.forward));
                                    float bias = Mathf.Acos(Mathf.Clamp(num37, -1f, 1f)) / PI * 180f * num39;
                                    bias = Mathf.RoundToInt(bias / 18f) * 18f;
                                    float pointStraightAngle = Quaternion.Angle(Quaternion.LookRotation(Vector3.forward * signPrecision, bp.output.lpos.normalized), bp.output.lrot);
                                    bp.output.lrot = Maths.SphericalRotation(bp.output.lpos.normalized, pointStraightAngle + bias);
                                    bp.output.lrot2 = bp.output.lrot;
                                }
                            }
                        }
                    }
                    // 强制传送带朝向和机械臂夹具同边
                    // 强制输出端朝向和建筑定位同边
                    if (bp.desc.isInserter)
                    {
                        // For inserters with a polar neighbour, a belt neighbour is first aligned
                        // with its next belt, and then the inserter end is turned 90° from it. A
                        // non-belt neighbour is snapped in 18° steps, as for belts.
                        if (bp.input != null && IsPolePoint(bp.input.lpos, POLE_XZSQRMAG_EPSILON))
                        {
                            if (bp.input.desc.slotPoses.Length > bp.inputFromSlot)
                            {
                                if (bp.input.desc.isBelt)
                                {
                                    if (bp.input.output != null && bp.input.output.desc.isBelt)
                                    {
                                        if (IsPolePoint(bp.input.lpos, POLE_XZSQRMAG_EPSILON))
                                        {
                                            bp.input.lrot = bp.input.output.lrot;
                                            bp.input.lrot2 = bp.input.output.lrot2;
                                        }
                                        if (IsPolePoint(bp.input.output.lpos, POLE_XZSQRMAG_EPSILON))
                                        {
                                            bp.input.output.lrot = bp.input.lrot;
                                            bp.input.output.lrot2 = bp.input.lrot2;
                                        }
                                    }
                                    // The inserter start takes the belt rotation turned 90° about
                                    // its local y.
                                    bp.lrot = bp.input.lrot * Quaternion.Euler(0, 90, 0);
                                }
                                else
                                {
                                    float signPrecision = Mathf.Sign(bp.input.lpos.y);
                                    Pose pose5 = bp.input.desc.slotPoses[bp.inputFromSlot];
                                    Pose pose6 = pose5.GetTransformedBy(new Pose(bp.input.lpos, bp.input.lrot));
                                    Pose pose7 = new Pose(bp.lpos, bp.lrot);
                                    float num37 = Vector3.Dot(pose7.forward, pose6.forward);
                                    Vector3 rhs = Vector3.up * signPrecision;
                                    float num39 = Mathf.Sign(Vector3.Dot(Vector3.Cross(pose7.forward, rhs), pose6.forward));
                                    float bias = Mathf.Acos(Mathf.Clamp(num37, -1f, 1f)) / PI * 180f * num39;
                                    bias = Mathf.RoundToInt(bias / 18f) * 18f;
                                    float pointStraightAngle = Quaternion.Angle(Quaternion.LookRotation(Vector3.forward * signPrecision, bp.input.lpos.normalized), bp.input.lrot);
                                    bp.input.lrot = Maths.SphericalRotation(bp.input.lpos.normalized, pointStraightAngle + bias);
                                    bp.input.lrot2 = bp.input.lrot;
                                }
                            }
                        }
                        if (bp.output != null && IsPolePoint(bp.output.lpos, POLE_XZSQRMAG_EPSILON))
                        {
                            if (bp.output.desc.slotPoses.Length > bp.outputToSlot)
                            {
                                if (bp.output.desc.isBelt)
                                {
                                    if (bp.output.output != null && bp.output.output.desc.isBelt)
                                    {
                                        if (IsPolePoint(bp.output.lpos, POLE_XZSQRMAG_EPSILON))
                                        {
                                            bp.output.lrot = bp.output.output.lrot;
                                            bp.output.lrot2 = bp.output.output.lrot2;
                                        }
                                        if (IsPolePoint(bp.output.output.lpos, POLE_XZSQRMAG_EPSILON))
                                        {
                                            bp.output.output.lrot = bp.output.lrot;
                                            bp.output.output.lrot2 = bp.output.lrot2;
                                        }
                                    }
                                    bp.lrot2 = bp.output.lrot * Quaternion.Euler(0, 90, 0);
                                }
                                else
                                {
                                    float signPrecision = Mathf.Sign(bp.output.lpos.y);
                                    Pose pose5 = bp.output.desc.slotPoses[bp.outputToSlot];
                                    Pose pose6 = pose5.GetTransformedBy(new Pose(bp.output.lpos, bp.output.lrot));
                                    Pose pose7 = new Pose(bp.lpos, bp.lrot);
                                    float num37 = Vector3.Dot(-pose7.forward, pose6.forward);
                                    Vector3 rhs = Vector3.up * signPrecision;
                                    float num39 = Mathf.Sign(Vector3.Dot(Vector3.Cross(-pose7.forward, rhs), pose6.forward));
                                    float bias = Mathf.Acos(Mathf.Clamp(num37, -1f, 1f)) / PI * 180f * num39;
                                    bias = Mathf.RoundToInt(bias / 18f) * 18f;
                                    float pointStraightAngle = Quaternion.Angle(Quaternion.LookRotation(Vector3.forward * signPrecision, bp.output.lpos.normalized), bp.output.lrot);
                                    bp.output.lrot = Maths.SphericalRotation(bp.output.lpos.normalized, pointStraightAngle + bias);
                                    bp.output.lrot2 = bp.output.lrot;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// yaw角下的纬度弧度跨度和经度弧度跨度
    /// </summary>
    public static Vector4 RecalculateRotateStartAndEndRad(float _yaw, int _areaWidth, int _areaHeight, float _startLng, float _startLat, float _lngRadGrid, float _latRadGrid, ref int curWidth, ref int curHeight)
    {
        // Quadrants 1 and 3 swap width and height; quadrants 0 and 2 keep them.
        int orientationSign = Mathf.FloorToInt(_yaw / 89.9f);

        curWidth = _areaWidth;
        curHeight = _areaHeight;
        if (orientationSign == 1)
        {
            curWidth = _areaHeight;
            curHeight = _areaWidth;
        }
        if (orientationSign == 2)
        {
            curWidth = _areaWidth;
            curHeight = _areaHeight;
        }
        if (orientationSign == 3)
        {
            curWidth = _areaHeight;
            curHeight = _areaWidth;
        }
        float longitudeSign = orientationSign == 1 || orientationSign == 2 ? -1 : 1;
        float latitudeSign = orientationSign == 2 || orientationSign == 3 ? -1 : 1;
        // The far corner is (n − 1) cells from the start because n counts grid lines, and a
        // negative sign swaps the corners so x ≤ z and y ≤ w. Quadrant 2, start lat 0.1, height 3,
        // cell 0.006283 → end 0.0874, returned as y 0.0874, w 0.1.
        float endLongitude = _startLng + (curWidth - 1) * _lngRadGrid * longitudeSign;
        float endLatitude = _startLat + (curHeight - 1) * _latRadGrid * latitudeSign;

        if (longitudeSign < 0)
        {
            float swap = _startLng;
            _startLng = endLongitude;
            endLongitude = swap;
        }
        if (latitudeSign < 0)
        {
            float swap = _startLat;
            _startLat = endLatitude;
            endLatitude = swap;
        }
        // Longitudes are not wrapped here; callers wrap the east edge with Mathf.Repeat.
        return new Vector4(_startLng, _startLat, endLongitude, endLatitude);
    }

    /// <summary>
    /// yaw角下的高低宽相对于地图的高低宽
    /// </summary>
    public static Vector2 TransitionWidthAndHeight(float _yaw, float _width, float _height)
    {
        // Same quadrant swap as RecalculateRotateStartAndEndRad, for fractional building offsets;
        // the caller applies the signs.
        int orientationSign = Mathf.FloorToInt(_yaw / 89.9f);
        float curWidth = _width;
        float curHeight = _height;
        if (orientationSign == 1)
        {
            curWidth = _height;
            curHeight = _width;
        }
        if (orientationSign == 2)
        {
            curWidth = _width;
            curHeight = _height;
        }
        if (orientationSign == 3)
        {
            curWidth = _height;
            curHeight = _width;
        }
        return new Vector2(curWidth, curHeight);
    }

    /// <summary>
    /// 生成建蓝图区域的范围
    /// </summary>
    public static int GenerateAreaGratBoxByBPData(
        BlueprintData _blueprintData, BPGratBox[] _areaGratBoxes, IntVector4[] _areaGratBoxConditions,
        Vector3[] _dots, int _dotsCursor, float _yaw, int _segmentCnt = 200)
    {
        int _primaryAreaIdx = _blueprintData.primaryAreaIdx; // 蓝图区域数量，光标所在的区域下标，以及选中的经线分辨率
        BlueprintArea _primaryArea = _blueprintData.areas[_primaryAreaIdx];

        // 传入的点拉伸为鼠标选框范围
        // 记录最长最宽的范围作为主体
        _dotsCursor = _blueprintData.areas.Length > 1 ? 1 : _dotsCursor;
        float _latitudeRadPerGrid = GetLatitudeRadPerGrid(_segmentCnt);

        int orientationSign = Mathf.FloorToInt(_yaw / 89.9f);
        float longitudeSign = orientationSign == 1 || orientationSign == 2 ? -1 : 1;
        float latitudeSign = orientationSign == 2 || orientationSign == 3 ? -1 : 1;
        for (int i = 0; i < _dotsCursor; i++)
        {
            Vector3 _pos = _dots[i].normalized;
            float lng = 0;
            float lat = 0;
            GetLongitudeLatitudeRad(_pos, ref lng, ref lat);
            float longitudeRadPerGrid = GetLongitudeRadPerGrid(_pos, _segmentCnt);

            int localLongitudeSegCnt = _primaryArea.width;
            int localLatitudeSegCnt = _primaryArea.height;
            // 计算当前旋转方向下相对于中心的方位和长宽
            Vector4 range = RecalculateRotateStartAndEndRad(_yaw, _primaryArea.width, _primaryArea.height, lng, lat, longitudeRadPerGrid, _latitudeRadPerGrid, ref localLongitudeSegCnt, ref localLatitudeSegCnt);
            lng = range.x;
            lat = range.y;
            float endLongitude = range.z;
            float endLatitude = range.w;
            // 子区域放在对应下标
            int performAreaIdx = _dotsCursor > 1 ? i : _primaryAreaIdx;
            // 初始化
            _areaGratBoxConditions[performAreaIdx] = (IntVector4)Vector4.zero;
            // 记录蓝图纬度情况
            _areaGratBoxConditions[performAreaIdx].y += (lat < -HALF_PI - POLE_LATITUDE_EPSILON ? 1 : 0);
            // Counters are zeroed per box. y counts each corner more than POLE_LATITUDE_EPSILON
            // past a pole, plus one for a span over a full turn.
            _areaGratBoxConditions[performAreaIdx].y += (lat > HALF_PI + POLE_LATITUDE_EPSILON ? 1 : 0);
            _areaGratBoxConditions[performAreaIdx].y += (endLatitude < -HALF_PI - POLE_LATITUDE_EPSILON ? 1 : 0);
            _areaGratBoxConditions[performAreaIdx].y += (endLatitude > HALF_PI + POLE_LATITUDE_EPSILON ? 1 : 0);
            // 锁定经纬度的开始和结束边界不能越界
            lat = Math.Abs(lat) > HALF_PI ? HALF_PI * Math.Sign(lat) : lat;
            endLatitude = Math.Abs(endLatitude) > HALF_PI ? HALF_PI * Math.Sign(endLatitude) : endLatitude;
            // 记录蓝图经度情况
            if ((localLongitudeSegCnt - 1) * longitudeRadPerGrid > DOUBLE_PI - longitudeRadPerGrid + LONGITUDE_RAD_EPSILON)
            {
                // Same full-turn cut as in RefreshBuildPreview, and it is counted as a space
                // problem.
                endLongitude = lng + DOUBLE_PI - longitudeRadPerGrid;
                _areaGratBoxConditions[performAreaIdx].y++;
            }
            // GetAreaCount > 1 means the box's latitude range passes a line where the band count
            // changes, which sets x.
            if (GetAreaCount(lat, endLatitude, _segmentCnt) > 1)
            {
                _areaGratBoxConditions[performAreaIdx].x++;
            }
            _areaGratBoxes[performAreaIdx].x = lng;
            _areaGratBoxes[performAreaIdx].y = lat;
            _areaGratBoxes[performAreaIdx].z = Mathf.Repeat(endLongitude + PI, DOUBLE_PI) - PI;
            _areaGratBoxes[performAreaIdx].w = endLatitude;
        }
        // 多个光标锚点下直接返回
        if (_dotsCursor > 1) return _dotsCursor;
        // Multiple dots return above, so this chain only runs for one dot and fills every
        // sub-area's box, parents before children.
        for (int i = 0; i < _blueprintData.areas.Length; i++)
        {
            int prepareAreaIdx = -1;
            if (i != _primaryAreaIdx)
            {
                if (i < _primaryAreaIdx)
                    prepareAreaIdx = _primaryAreaIdx - i - 1;
                if (i > _primaryAreaIdx)
                    prepareAreaIdx = i;
                BlueprintArea myArea = _blueprintData.areas[prepareAreaIdx];
                // The parent's stored band count is compared below with the counts actually found
                // at the placed latitudes.
                BlueprintArea parentArea = _blueprintData.areas[myArea.parentIndex];

                float lng = longitudeSign < 0 ? _areaGratBoxes[myArea.parentIndex].z : _areaGratBoxes[myArea.parentIndex].x;
                float lat = latitudeSign < 0 ? _areaGratBoxes[myArea.parentIndex].w : _areaGratBoxes[myArea.parentIndex].y;
                float pointLongitudeRadPerGrid = GetLongitudeRadPerGrid(lat, _segmentCnt);
                // segLongitudeC is the band count at the parent corner, before the vertical anchor
                // moves the latitude.
                int segLongitudeC = GetLongitudeSegmentCount(lat, _segmentCnt);
                // 计算当前旋转方向下相对于中心的方位和长宽
                lat = lat + myArea.anchorLocalOffsetY * _latitudeRadPerGrid * latitudeSign;
                float pointLongitudeRadPerGrid2 = GetLongitudeRadPerGrid(lat, _segmentCnt);
                // 先回归线对齐再移经度
                lng = lng + myArea.tropicAnchor * pointLongitudeRadPerGrid * longitudeSign - myArea.anchorLocalOffsetX * pointLongitudeRadPerGrid2 * longitudeSign;

                int localLongitudeSegCnt = myArea.width;
                int localLatitudeSegCnt = myArea.height;
                // 计算当前旋转方向下相对于中心的方位和长宽
                Vector4 range = RecalculateRotateStartAndEndRad(_yaw, myArea.width, myArea.height, lng, lat, pointLongitudeRadPerGrid2, _latitudeRadPerGrid, ref localLongitudeSegCnt, ref localLatitudeSegCnt);
                lng = range.x;
                lat = range.y;
                float endLongitude = range.z;
                float endLatitude = range.w;
                // 初始化
                _areaGratBoxConditions[prepareAreaIdx] = (IntVector4)Vector4.zero;
                // 记录蓝图纬度情况
                _areaGratBoxConditions[prepareAreaIdx].y += (lat < -HALF_PI - POLE_LATITUDE_EPSILON ? 1 : 0);
                _areaGratBoxConditions[prepareAreaIdx].y += (lat > HALF_PI + POLE_LATITUDE_EPSILON ? 1 : 0);
                _areaGratBoxConditions[prepareAreaIdx].y += (endLatitude < -HALF_PI - POLE_LATITUDE_EPSILON ? 1 : 0);
                _areaGratBoxConditions[prepareAreaIdx].y += (endLatitude > HALF_PI + POLE_LATITUDE_EPSILON ? 1 : 0);
                // 锁定经纬度的开始和结束边界不能越界
                lat = Math.Abs(lat) > HALF_PI ? HALF_PI * Math.Sign(lat) : lat;
                endLatitude = Math.Abs(endLatitude) > HALF_PI ? HALF_PI * Math.Sign(endLatitude) : endLatitude;
                // 记录蓝图经度情况
                if ((localLongitudeSegCnt - 1) * pointLongitudeRadPerGrid2 > DOUBLE_PI - pointLongitudeRadPerGrid2 + LONGITUDE_RAD_EPSILON)
                {
                    endLongitude = lng + DOUBLE_PI - pointLongitudeRadPerGrid2;
                    _areaGratBoxConditions[prepareAreaIdx].y++;
                }
                if (GetAreaCount(lat, endLatitude, _segmentCnt) > 1)
                {
                    _areaGratBoxConditions[prepareAreaIdx].x++;
                }
                // 校验该区域起点是否对齐当前分辨率下的经线
                float ratioGrid = lng / pointLongitudeRadPerGrid2;
                // z is set when the child's start longitude is more than 0.01 cell off a grid line
                // of its own latitude: 12.004 cells passes, 12.3 fails.
                if (Mathf.Abs(Mathf.RoundToInt(ratioGrid) - ratioGrid) > GRID_EPSILON)
                {
                    _areaGratBoxConditions[prepareAreaIdx].z++;
                }
                // 校验父区域与当前区域的经线分辨率比例
                int segLongitudeN = GetLongitudeSegmentCount(lat, _segmentCnt);
                // w is set when the parent/child band ratio stored at capture differs by more than
                // 1e-4 from the ratio found at the parent corner and child latitude; stored
                // 200/160 against found 160/128, both 1.25, passes.
                if (Mathf.Abs((float)parentArea.areaSegments / myArea.areaSegments - (float)segLongitudeC / segLongitudeN) > 1e-4f)
                {
                    _areaGratBoxConditions[prepareAreaIdx].w++;
                }
                _areaGratBoxes[prepareAreaIdx].x = lng;
                _areaGratBoxes[prepareAreaIdx].y = lat;
                _areaGratBoxes[prepareAreaIdx].z = Mathf.Repeat(endLongitude + PI, DOUBLE_PI) - PI;
                _areaGratBoxes[prepareAreaIdx].w = endLatitude;
            }
        }
        // Returns how many boxes were written, here one per sub-area.
        return _blueprintData.areas.Length;
    }

    /// <summary>
    /// 获取回归线对齐偏差值
    /// </summary>
    public static IntVector2 GetTropicAnchorOffset(Vector3 _localStartPos, Vector3 _parentStartPos, float _local_start_lng_rad, bool _longitudeDir, int _segmentCnt = 200)
    {
        // 计算纬线当前分辨下的偏移弧度
        float _localPerLongitudeRad = GetLongitudeRadPerGrid(_localStartPos, _segmentCnt);
        // The local and parent grids have different cell widths. The parent start is snapped to
        // its own grid, and both longitudes are wrapped into [-PI, PI) before stepping.
        float _local_lng_rad = GetSnappedLongitudeRad(_parentStartPos, _segmentCnt);
        float _parentPerLongitudeRad = GetLongitudeRadPerGrid(_parentStartPos, _segmentCnt);
        _local_start_lng_rad = Mathf.Repeat(_local_start_lng_rad + PI, DOUBLE_PI) - PI;
        _local_lng_rad = Mathf.Repeat(_local_lng_rad + PI, DOUBLE_PI) - PI;
        // 迭代检索偏移量
        int _localOffsetCnt = 0;
        int _parentOffsetCnt = 0;
        int _iterateCnt = 0;
        // Steps whichever longitude lags (eastward when _longitudeDir is true) until both meet
        // within TROPIC_OFFSET_RAD_EPSILON. Local 0.0 with cell 0.015 and parent 0.01 with cell
        // 0.01 go local 0.015, parent 0.02, local 0.03, parent 0.03 → (2, 2). After 17 steps
        // without a match it returns the counts reached.
        do
        {
            float localCheckLongitude = _local_start_lng_rad + _localOffsetCnt * _localPerLongitudeRad;
            float parentCheckLongitude = _local_lng_rad + _parentOffsetCnt * _parentPerLongitudeRad;
            if (Mathf.Abs(parentCheckLongitude - localCheckLongitude) < TROPIC_OFFSET_RAD_EPSILON) break;
            if (_longitudeDir)
            {
                if (parentCheckLongitude > localCheckLongitude) _localOffsetCnt++;
                else _parentOffsetCnt++;
            }
            else
            {
                if (parentCheckLongitude < localCheckLongitude) _localOffsetCnt--;
                else _parentOffsetCnt--;
            }
            _iterateCnt++;
        } while (_iterateCnt <= 16);
        return new IntVector2(_localOffsetCnt, _parentOffsetCnt);
    }
    /// <summary>
    /// 鼠标蓝图的位置和朝向对齐父区域回归线
    /// </summary>
    public static void SnapTropic(PlayerAction_Build _actionBuild, BlueprintData _blueprintData, Vector3[] _dots, int _dotsCursor, float _yaw, int _segmentCnt = 200)
    {
        // Only blueprints with several sub-areas are aligned.
        if (_blueprintData.areas.Length <= 1) return;
        int orientationSign = Mathf.FloorToInt(_yaw / 89.9f);
        int latitudeSign = orientationSign == 2 || orientationSign == 3 ? -1 : 1;
        BlueprintArea cursorArea = _blueprintData.areas[_blueprintData.primaryAreaIdx];
        // The neighbour is the sub-area after the primary, or before it when the primary is last;
        // localLatitudeGridIdx is the cursor line moved by the primary's height toward that
        // neighbour.
        BlueprintArea localArea = _blueprintData.primaryAreaIdx == _blueprintData.areas.Length - 1 ? _blueprintData.areas[_blueprintData.primaryAreaIdx - 1] : _blueprintData.areas[_blueprintData.primaryAreaIdx + 1];

        Vector3 pos = _dots[0];
        Vector3 dir = pos.normalized;
        float longitude = GetLongitudeRad(dir);
        float latitude = GetLatitudeRad(dir);
        int mouseLatitudeGridIdx = GetSnappedLatitudeGridIdx(latitude, _segmentCnt);
        int localLatitudeGridIdx = _blueprintData.primaryAreaIdx == _blueprintData.areas.Length - 1 ? mouseLatitudeGridIdx - cursorArea.height * latitudeSign : mouseLatitudeGridIdx + cursorArea.height * latitudeSign;

        // 搜索所有区域占据的范围，向上向下找到一个纬度使得区域的分辨率间隔（经线变化）为一种，寻找方向为从上区域下方往下找 || 从下区域上方往上找
        // 填充时必然确保蓝图之间存在变化，但是单蓝图不需要找对齐区域，只需要居中显示
        int segmentOffsetLatitude = 0;
        bool segmentOffsetLatitudeWork = false;// 搜索到的目标极点纬度
        int targetSegmentCount = 0;// 搜索到的目标极点经度分段数
        // 统计所有区域以及竖直轴上的高度
        int preHeight = 0;
        for (int i = 0; i < _blueprintData.areas.Length; i++)
        {
            preHeight += _blueprintData.areas[i].height;
        }
        // 这里提高搜索范围到全部蓝图(单子区域的蓝图略窄） + 纬度网格的计算误差
        int _offset_min = -Math.Max(preHeight / 2, 6);
        // Candidate offsets span half the total stacked height, at least 6 lines, on each side,
        // tried from most negative upward; the first match wins.
        for (int i = _offset_min, _offset_max = Math.Max(preHeight / 2, 6); i <= _offset_max; i++)
        {
            int localIdx = _blueprintData.primaryAreaIdx == _blueprintData.areas.Length - 1 ? mouseLatitudeGridIdx + i : localLatitudeGridIdx + i;
            // preIdx is one line back toward the cursor line, so a band count change between
            // preIdx and localIdx marks a possible border.
            int preIdx = mouseLatitudeGridIdx > localLatitudeGridIdx ? localIdx + 1 : localIdx - 1;
            int localLongitudeSeg = GetLongitudeSegmentCount(localIdx, _segmentCnt);
            int preLongitudeSeg = GetLongitudeSegmentCount(preIdx, _segmentCnt);
            // 经线分段数变化，
            if (localLongitudeSeg != preLongitudeSeg)
            {
                // 为了防止两个蓝图固定一个不动导致分辨率对不上，需要加判定
                // 较多区域的蓝图任然可以正常对齐，唯独单蓝图或双块蓝图容易误判，特殊化
                if (_blueprintData.areas.Length == 2 && localArea.areaSegments > 4)
                {
                    // With two sub-areas and a neighbour count above 4, only the band ratio has to
                    // match the two lines.
                    if (Mathf.Abs((float)cursorArea.areaSegments / localArea.areaSegments - (float)preLongitudeSeg / localLongitudeSeg) > 1e-4f)
                    {
                        continue;
                    }
                }
                else
                {
                    // Otherwise the primary must have exactly preLongitudeSeg bands and the
                    // neighbour exactly localLongitudeSeg.
                    if (!(cursorArea.areaSegments == preLongitudeSeg && localArea.areaSegments == localLongitudeSeg))
                    {
                        continue;
                    }
                }
                // segmentOffsetLatitude is the latitude shift in cells; when the primary is last,
                // the quadrant's latitude sign is added to i.
                targetSegmentCount = localLongitudeSeg;
                segmentOffsetLatitude = _blueprintData.primaryAreaIdx == _blueprintData.areas.Length - 1 ? i + latitudeSign : i;
                segmentOffsetLatitudeWork = true;
                break;
            }
        }
        if (segmentOffsetLatitudeWork)
        {
            float latitudeRadPerGrid = GetLatitudeRadPerGrid(_segmentCnt);
            float oriPGridLoc = pos.magnitude;
            int segmentOffsetLongitude = 0;
            // 计算需要偏移的经度格子个数
            float radPerLongitudeC = GetLongitudeRadPerGrid(targetSegmentCount, _segmentCnt);
            // 确保本次格子变换后改变经线分辨率范围
            float radPerLatitudeC = GetLongitudeRadPerGrid(latitude + segmentOffsetLatitude * latitudeRadPerGrid, _segmentCnt);
            // Longitude snaps to the cell width at the shifted latitude. SnapLongitude may then
            // add whole cells so every sub-area starts on its grid, and it leaves the offset at 0
            // when no candidate fits.
            longitude = Mathf.RoundToInt(longitude / radPerLatitudeC) * radPerLatitudeC;
            SnapLongitude(_blueprintData, GetDir(longitude, latitude + segmentOffsetLatitude * latitudeRadPerGrid), _yaw, ref segmentOffsetLongitude, _segmentCnt);

            float oriPLng = longitude;
            float oriPLat = latitude;
            oriPLng += segmentOffsetLongitude * radPerLongitudeC;
            oriPLat += segmentOffsetLatitude * latitudeRadPerGrid;
            pos = GetDir(oriPLng, oriPLat) * oriPGridLoc;
            // The moved cursor is snapped through the build aux grid and keeps its original
            // distance from the centre.
            pos = _actionBuild.planetAux.Snap(pos, true);
            Vector3 nDir3 = pos.normalized;
            float shiftLng = GetLongitudeRad(nDir3) - oriPLng;
            float shiftLat = GetLatitudeRad(nDir3) - oriPLat;
            _dots[0] = pos;
            for (int i = 1; i < _dotsCursor; i++)
            {
                float lng2 = 0;
                float lat2 = 0;
                GetLongitudeLatitudeRad(_dots[i].normalized, ref lng2, ref lat2);
                lng2 += shiftLng;
                lat2 += shiftLat;
                _dots[i] = GetDir(oriPLng, oriPLat) * oriPGridLoc;
            }
        }
    }

    /// <summary>
    /// 搜寻当前与所有纬度都能对齐经度线的锚点经度线下标
    /// </summary>
    public static bool SnapLongitude(BlueprintData _blueprint, Vector3 _cursor, float _yaw, ref int _lng_offset, int _segmentCnt = 200)
    {
        // 主区域/所有子区域的范围
        Vector4[] _curAreaRect = new Vector4[_blueprint.areas.Length];
        // 主区域下标、主区域数据
        int _primaryAreaIdx = _blueprint.primaryAreaIdx;
        BlueprintArea _primaryArea = _blueprint.areas[_primaryAreaIdx];
        float _latitudeRadPerGrid = GetLatitudeRadPerGrid(_segmentCnt);
        // 统计主区域经线的起止角度
        int orientationSign = Mathf.FloorToInt(_yaw / 89.9f);
        float longitudeSign = orientationSign == 1 || orientationSign == 2 ? -1 : 1;
        float latitudeSign = orientationSign == 2 || orientationSign == 3 ? -1 : 1;
        Vector3 pos = _cursor.normalized;
        float longitude = 0;
        float latitude = 0;
        GetLongitudeLatitudeRad(pos, ref longitude, ref latitude);
        // Tries up to 160 offsets alternating around the cursor: i = 0, 1, 2, 3, 4 → 0, -1, 1, -2,
        // 2, reaching -80 and 79.
        for (int i = 0; i < 160; i++)
        {
            // 左右交替波动
            int offset_Longitude = i % 2 == 1 ? -(i / 2) - 1 : i / 2;
            // 计算当前纬度的经度分辨率
            float radPerLongitude = GetLongitudeRadPerGrid(latitude, _segmentCnt);
            // Each candidate moves the cursor by whole cells at the cursor latitude, then rebuilds
            // the primary rectangle and the parent chain as RefreshBuildPreview does.
            float lng = longitude + offset_Longitude * radPerLongitude;
            float lat = latitude;
            Vector3 _pos = GetDir(lng, lat);
            lat = Math.Abs(lat) > HALF_PI ? HALF_PI * Math.Sign(lat) : lat;
            float longitudeRadPerGrid = GetLongitudeRadPerGrid(_pos, _segmentCnt);
            // 根据选择的经纬度计算当前蓝图下的起终范围
            int localLongitudeSegCnt = _primaryArea.width;
            int localLatitudeSegCnt = _primaryArea.height;
            Vector4 range = RecalculateRotateStartAndEndRad(_yaw, _primaryArea.width, _primaryArea.height, lng, lat, longitudeRadPerGrid, _latitudeRadPerGrid, ref localLongitudeSegCnt, ref localLatitudeSegCnt);
            lng = range.x;
            lat = range.y;
            float endLongitude = range.z;
            float endLatitude = range.w;

            if ((localLongitudeSegCnt - 1) * longitudeRadPerGrid > DOUBLE_PI - longitudeRadPerGrid + LONGITUDE_RAD_EPSILON)
            // 最长区域满编时需要收缩终点来提前归正子区域经度极限
            {
                endLongitude = lng + DOUBLE_PI - longitudeRadPerGrid;
            }

            _curAreaRect[_primaryAreaIdx].x = lng;
            _curAreaRect[_primaryAreaIdx].y = lat;
            _curAreaRect[_primaryAreaIdx].z = Mathf.Repeat(endLongitude + PI, DOUBLE_PI) - PI;
            _curAreaRect[_primaryAreaIdx].w = endLatitude;

            // 以偏航角为起点锁定该经线
            bool longitude_fit = true;
            for (int k = 0; k < _blueprint.areas.Length; k++)
            {
                int areaIdx = -1;
                if (k != _primaryAreaIdx)
                {
                    if (k < _primaryAreaIdx)
                        areaIdx = _primaryAreaIdx - k - 1;
                    if (k > _primaryAreaIdx)
                        areaIdx = k;
                    BlueprintArea myArea = _blueprint.areas[areaIdx];
                    // 直接套用上一个矩形的范围[start, end)
                    float _global_start_lng_rad = longitudeSign < 0 ? _curAreaRect[myArea.parentIndex].z : _curAreaRect[myArea.parentIndex].x;
                    float _global_start_lat_rad = latitudeSign < 0 ? _curAreaRect[myArea.parentIndex].w : _curAreaRect[myArea.parentIndex].y;
                    float pointLongitudeRadPerGrid = GetLongitudeRadPerGrid(_global_start_lat_rad, _segmentCnt);
                    // 计算当前旋转方向下相对于中心的方位和长宽
                    _global_start_lat_rad = _global_start_lat_rad + myArea.anchorLocalOffsetY * _latitudeRadPerGrid * latitudeSign;
                    float pointLongitudeRadPerGrid2 = GetLongitudeRadPerGrid(_global_start_lat_rad, _segmentCnt);
                    // 先回归线对齐再移经度
                    _global_start_lng_rad = _global_start_lng_rad + myArea.tropicAnchor * pointLongitudeRadPerGrid * longitudeSign - myArea.anchorLocalOffsetX * pointLongitudeRadPerGrid2 * longitudeSign;
                    _global_start_lat_rad = Math.Abs(_global_start_lat_rad) > HALF_PI ? HALF_PI * Math.Sign(_global_start_lat_rad) : _global_start_lat_rad;

                    int localLongitudeSegCnt_v1 = myArea.width;
                    int localLatitudeSegCnt_v1 = myArea.height;
                    // 计算当前旋转方向下相对于中心的方位和长宽
                    Vector4 range_v1 = RecalculateRotateStartAndEndRad(_yaw, myArea.width, myArea.height, _global_start_lng_rad, _global_start_lat_rad, pointLongitudeRadPerGrid2, _latitudeRadPerGrid, ref localLongitudeSegCnt_v1, ref localLatitudeSegCnt_v1);
                    _global_start_lng_rad = range_v1.x;
                    _global_start_lat_rad = range_v1.y;
                    float endLongitude_v1 = range_v1.z;
                    float endLatitude_v1 = range_v1.w;

                    if ((localLongitudeSegCnt_v1 - 1) * pointLongitudeRadPerGrid2 > DOUBLE_PI - pointLongitudeRadPerGrid2 + LONGITUDE_RAD_EPSILON)
                    // 最长区域满编时需要收缩终点来提前归正子区域经度极限
                    {
                        endLongitude_v1 = _global_start_lng_rad + DOUBLE_PI - pointLongitudeRadPerGrid2;
                    }
                    _curAreaRect[areaIdx].x = _global_start_lng_rad;
                    _curAreaRect[areaIdx].y = _global_start_lat_rad;
                    _curAreaRect[areaIdx].z = Mathf.Repeat(endLongitude_v1 + PI, DOUBLE_PI) - PI;
                    _curAreaRect[areaIdx].w = endLatitude_v1;


                    // 更新子区域数值
                    float ratioGrid = _curAreaRect[areaIdx].x / pointLongitudeRadPerGrid2;
                    // A candidate fits only if every sub-area's start is within 0.02 cell of a
                    // grid line at its latitude; the first sub-area that fails ends the check.
                    if (Mathf.Abs(Mathf.RoundToInt(ratioGrid) - ratioGrid) > 0.02f)
                    {
                        longitude_fit = false;
                        break;
                    }
                }
            }
            if (longitude_fit)
            {
                // On success the offset is written and true is returned; on failure _lng_offset
                // keeps the caller's value.
                _lng_offset = offset_Longitude;
                return true;
            }
        }
        return false;
    }
}
