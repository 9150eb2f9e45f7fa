/*
 * Keeps one auto-navigation task for the player, plus which movement modes (fly, sail, warp) it
 * may use. The target is either an offset local to a celestial body (naviAstroId > 0) or a
 * universe position (id 0). Navigate stores the target and picks modes by comparing distance
 * against the thresholds; Arrive and Abort clear it. The Determine helpers measure arrival and
 * shape velocity from the stored target and the player's state; arriveFactor carries
 * DetermineArrive's distance to the velocity helpers. Export and Import persist the state behind a
 * leading version number. A separate indicator points at either a body or a cosmic message and
 * maps it into the virtual view.
 */
using System;
using System.IO;
using UnityEngine;

public class PlayerNavigation
{
    private GameData gameData { get; set; }

    private Player player { get; set; }

    private Mecha mecha { get; set; }

    private GalaxyData galaxy { get; set; }

    private GameHistoryData history { get; set; }

    private Transform gameCameraTrans { get; set; }

    /// <summary>
    /// A task exists when an astro id is set or the offset is nonzero, so a target exactly at the
    /// origin with id 0 counts as no task.
    /// </summary>
    public bool hasTask
    {
        get
        {
            return this.naviAstroId > 0 || this.naviTarget.sqrMagnitude > 0.0;
        }
    }

    public PlayerNavigation(GameData _gameData, Player _player)
    {
        this.gameData = _gameData;
        this.player = _player;
        this.galaxy = _gameData.galaxy;
        this.history = _gameData.history;
        this.mecha = this.player.mecha;
        this.gameCameraTrans = GameCamera.main.transform;
    }

    /// <summary>
    /// With an astro id, naviTarget is local to that body: it is rotated by the body's uRot and
    /// shifted by its uPos to get a universe position. With id 0 it is already universal, and
    /// without a task the result is zero.
    /// </summary>
    public VectorLF3 naviUTarget
    {
        get
        {
            VectorLF3 result = VectorLF3.zero;
            if (this.hasTask)
            {
                if (this.naviAstroId > 0)
                {
                    result = Maths.QRotateLF(this.galaxy.astrosData[this.naviAstroId].uRot, this.naviTarget) + this.galaxy.astrosData[this.naviAstroId].uPos;
                }
                else
                {
                    result = this.naviTarget;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Straight-line universe distance from the player to naviUTarget; it is 0 without a task,
    /// which leaves useWarp false in mode selection.
    /// </summary>
    public double absoluteDistToTarget
    {
        get
        {
            if (this.hasTask)
            {
                return (this.player.uPosition - this.naviUTarget).magnitude;
            }
            return 0.0;
        }
    }

    /// <summary>
    /// The use flags are requests; each takes effect only once thrusterLevel reaches 1 for fly, 2
    /// for sail and 3 for warp.
    /// </summary>
    public bool useFlyFinally
    {
        get
        {
            return this.useFly && this.mecha.thrusterLevel >= 1;
        }
    }

    public bool useSailFinally
    {
        get
        {
            return this.useSail && this.mecha.thrusterLevel >= 2;
        }
    }

    public bool useWarpFinally
    {
        get
        {
            return this.useWarp && this.mecha.thrusterLevel >= 3;
        }
    }

    /// <summary>
    /// Init and SetForNewGame set the same defaults: no task, thresholds of 50 for fly, 200 for
    /// sail and 80000 for warp, and a max sail speed of 300.
    /// </summary>
    public void Init()
    {
        this.navigating = false;
        this.naviAstroId = 0;
        this.naviTarget = VectorLF3.zero;
        this._indicatorAstroId = 0;
        this._indicatorMsgId = 0;
        this.useFly = false;
        this.useSail = false;
        this.useWarp = false;
        this.stage = ENaviStage.None;
        this.flyThreshold = 50.0;
        this.sailThreshold = 200.0;
        this.warpThreshold = 80000.0;
        this.maxSailSpeed = 300.0;
    }

    public void SetForNewGame()
    {
        this.navigating = false;
        this.naviAstroId = 0;
        this.naviTarget = VectorLF3.zero;
        this._indicatorAstroId = 0;
        this._indicatorMsgId = 0;
        this.useFly = false;
        this.useSail = false;
        this.useWarp = false;
        this.stage = ENaviStage.None;
        this.flyThreshold = 50.0;
        this.sailThreshold = 200.0;
        this.warpThreshold = 80000.0;
        this.maxSailSpeed = 300.0;
    }

    /// <summary>
    /// Unlike Init, Free sets the thresholds to the FLY_OFF, SAIL_OFF and WARP_OFF values and the
    /// sail speed to zero. It also drops every onArrive subscriber.
    /// </summary>
    public void Free()
    {
        this.navigating = false;
        this.naviAstroId = 0;
        this.naviTarget = VectorLF3.zero;
        this._indicatorAstroId = 0;
        this._indicatorMsgId = 0;
        this.useFly = false;
        this.useSail = false;
        this.useWarp = false;
        this.stage = ENaviStage.None;
        this.flyThreshold = 10000.0;
        this.sailThreshold = 10000.0;
        this.warpThreshold = 5E+08;
        this.maxSailSpeed = 0.0;
        this.onArrive = null;
    }

    /// <summary>
    /// Writes version 1 first; the field order here must match Import exactly. The message
    /// indicator is not written.
    /// </summary>
    public void Export(BinaryWriter w)
    {
        w.Write(1);
        w.Write(this.navigating);
        w.Write(this.naviAstroId);
        w.Write(this.naviTarget.x);
        w.Write(this.naviTarget.y);
        w.Write(this.naviTarget.z);
        w.Write(this._indicatorAstroId);
        w.Write(this.useFly);
        w.Write(this.useSail);
        w.Write(this.useWarp);
        w.Write((int)this.stage);
        w.Write(this.flyThreshold);
        w.Write(this.sailThreshold);
        w.Write(this.warpThreshold);
        w.Write(this.maxSailSpeed);
    }

    public void Import(BinaryReader r)
    {
        // Version 0 data has no indicator astro id, so that field is read only when num >= 1 and
        // otherwise keeps its prior value.
        int num = r.ReadInt32();
        this.navigating = r.ReadBoolean();
        this.naviAstroId = r.ReadInt32();
        this.naviTarget.x = r.ReadDouble();
        this.naviTarget.y = r.ReadDouble();
        this.naviTarget.z = r.ReadDouble();
        if (num >= 1)
        {
            this._indicatorAstroId = r.ReadInt32();
        }
        this.useFly = r.ReadBoolean();
        this.useSail = r.ReadBoolean();
        this.useWarp = r.ReadBoolean();
        this.stage = (ENaviStage)r.ReadInt32();
        this.flyThreshold = r.ReadDouble();
        this.sailThreshold = r.ReadDouble();
        this.warpThreshold = r.ReadDouble();
        this.maxSailSpeed = r.ReadDouble();
    }

    /// <summary>
    /// Re-derives the mode flags for the current task with the same three cases Navigate uses, but
    /// leaves stage and navigating untouched.
    /// </summary>
    public void OnThresholdChange()
    {
        int planetId = this.player.planetId;
        int num = this.naviAstroId;
        // The target is on a different body from the player, or one of the two ids is 0. Fly and
        // sail are allowed, and warp only beyond warpThreshold.
        if (planetId != num)
        {
            this.useFly = true;
            this.useSail = true;
            this.useWarp = (this.absoluteDistToTarget > this.warpThreshold);
            return;
        }
        // Reaching here means both ids are 0: player and target are in open space, handled like
        // the cross-body case.
        if (planetId == 0)
        {
            this.useFly = true;
            this.useSail = true;
            this.useWarp = (this.absoluteDistToTarget > this.warpThreshold);
            return;
        }
        // Same body: the surface arc decides. For example, with thresholds 50 and 200 an arc of
        // 120 enables fly but not sail. Warp is never used on the same body.
        double num2 = PlayerNavigation.SphericalDistance((VectorLF3)this.player.position, this.naviTarget, this.galaxy.astrosData[num].uRadius, false);
        this.useFly = (num2 > this.flyThreshold);
        this.useSail = (num2 > this.sailThreshold);
        this.useWarp = false;
    }

    /// <summary>
    /// Stores the new target. If it forms a task, stage and flags are reset, re-derived by the
    /// threshold rules, and navigating is set. A zero target with id 0 leaves the earlier flags and
    /// navigating as they were.
    /// </summary>
    public void Navigate(int astroId, VectorLF3 ofs)
    {
        this.naviAstroId = astroId;
        this.naviTarget = ofs;
        if (this.hasTask)
        {
            this.useFly = false;
            this.useSail = false;
            this.useWarp = false;
            this.stage = ENaviStage.None;
            int planetId = this.player.planetId;
            int num = this.naviAstroId;
            if (planetId != num)
            {
                this.useFly = true;
                this.useSail = true;
                this.useWarp = (this.absoluteDistToTarget > this.warpThreshold);
            }
            else if (planetId == 0)
            {
                this.useFly = true;
                this.useSail = true;
                this.useWarp = (this.absoluteDistToTarget > this.warpThreshold);
            }
            else
            {
                double num2 = PlayerNavigation.SphericalDistance((VectorLF3)this.player.position, this.naviTarget, this.galaxy.astrosData[num].uRadius, false);
                this.useFly = (num2 > this.flyThreshold);
                this.useSail = (num2 > this.sailThreshold);
                this.useWarp = false;
            }
            this.navigating = true;
            Debug.Log(string.Format("navi start: [{0}]-[{1:0.00}, {2:0.00}, {3:0.00}] fly:{4} sail:{5} warp:{6}", new object[]
            {
                this.naviAstroId,
                this.naviTarget.x,
                this.naviTarget.y,
                this.naviTarget.z,
                this.useFly,
                this.useSail,
                this.useWarp
            }));
        }
    }

    /// <summary>
    /// Always stops navigating. The target, flags and stage are cleared and onArrive raised only
    /// when a task exists, so a second call fires nothing.
    /// </summary>
    public void Arrive()
    {
        this.navigating = false;
        if (this.hasTask)
        {
            this.naviTarget = VectorLF3.zero;
            this.naviAstroId = 0;
            this.useFly = false;
            this.useSail = false;
            this.useWarp = false;
            this.stage = ENaviStage.None;
            Debug.Log("navi arrived");
            if (this.onArrive != null)
            {
                this.onArrive();
            }
        }
    }

    /// <summary>
    /// Same reset as Arrive, but onArrive is not raised.
    /// </summary>
    public void Abort()
    {
        this.navigating = false;
        if (this.hasTask)
        {
            this.naviTarget = VectorLF3.zero;
            this.naviAstroId = 0;
            this.useFly = false;
            this.useSail = false;
            this.useWarp = false;
            this.stage = ENaviStage.None;
            Debug.Log("navi abort");
        }
    }

    /// <summary>
    /// Pause and Resume only toggle navigating and keep the target, so hasTask stays true across a
    /// pause; both do nothing without a task.
    /// </summary>
    public void Pause()
    {
        if (this.hasTask)
        {
            this.navigating = false;
            Debug.Log("navi pause");
        }
    }

    public void Resume()
    {
        if (this.hasTask)
        {
            this.navigating = true;
            Debug.Log("navi resume");
        }
    }

    public void GameTick(long time)
    {
    }

    /// <summary>
    /// Great-circle distance: the angle between the two directions from the origin (acos of the dot
    /// product of their unit vectors) times radius. With ext it measures the longer arc, 2π minus
    /// that angle. Example: perpendicular directions on radius 200 give about 314.2, or about 942.5
    /// with ext.
    /// </summary>
    public static double SphericalDistance(VectorLF3 a, VectorLF3 b, double radius, bool ext)
    {
        VectorLF3 normalized = a.normalized;
        VectorLF3 normalized2 = b.normalized;
        double num = Math.Acos(normalized.x * normalized2.x + normalized.y * normalized2.y + normalized.z * normalized2.z);
        if (ext)
        {
            num = 6.2831853071795862 - num;
        }
        return num * radius;
    }

    /// <summary>
    /// Returns true once the player is close enough and stores the measured distance in
    /// arriveFactor. When player and target are on different bodies, arrival is checked only if the
    /// player is in space and the target id is a multiple of 100; otherwise the result is false.
    /// </summary>
    public bool DetermineArrive()
    {
        int planetId = this.player.planetId;
        int num = this.naviAstroId;
        if (planetId == num)
        {
            // Both in open space: arrived within 20 units of the universal target.
            if (num == 0)
            {
                double magnitude = (this.player.uPosition - this.naviTarget).magnitude;
                this.arriveFactor = (float)magnitude;
                float num2 = 20f;
                if (magnitude < (double)num2)
                {
                    return true;
                }
            }
            else
            {
                float uRadius = this.galaxy.astrosData[planetId].uRadius;
                Vector3 a = Vector3.zero;
                Vector3 b = Vector3.zero;
                float num3 = 0f;
                // An offset longer than 1 is a surface point: both positions are projected onto
                // the body's radius and must lie within 3 units. Otherwise the target is the body
                // itself and the player need only be within uRadius + 200 of its center.
                if (this.naviTarget.sqrMagnitude > 1.0)
                {
                    a = this.player.position.normalized * uRadius;
                    b = (Vector3)(this.naviTarget.normalized * (double)uRadius);
                    num3 = 3f;
                }
                else
                {
                    a = this.player.position;
                    b = Vector3.zero;
                    num3 = uRadius + 200f;
                }
                float magnitude2 = (a - b).magnitude;
                this.arriveFactor = magnitude2;
                if (magnitude2 < num3)
                {
                    return true;
                }
            }
        }
        else if (planetId == 0 && num % 100 == 0)
        {
            float uRadius2 = this.galaxy.astrosData[num].uRadius;
            VectorLF3 uPosition = this.player.uPosition;
            VectorLF3 b2 = this.galaxy.astrosData[num].uPos + this.naviTarget;
            float num4 = 0f;
            if (this.naviTarget.sqrMagnitude > 1.0)
            {
                num4 = 40f;
            }
            else
            {
                num4 = uRadius2 + 400f;
            }
            double magnitude3 = (uPosition - b2).magnitude;
            this.arriveFactor = (float)magnitude3;
            if (magnitude3 < (double)num4)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Steers along the surface. The desired direction is the part of (target − player) tangent to
    /// the sphere at the player, found by crossing up with the offset and crossing back. vel is
    /// slerped toward that direction at speedWanted by turningRatio. fly is only ever set true
    /// here, and only when flying is unlocked and the projected surface gap exceeds 20.
    /// </summary>
    public void DetermineLowVelocity(float speedWanted, float turningRatio, ref Vector3 vel, ref bool fly)
    {
        float realRadius = this.player.planetData.realRadius;
        Vector3 lhs = this.player.position.normalized * realRadius;
        Vector3 vector = (Vector3)(this.naviTarget.normalized * (double)realRadius);
        Vector3 normalized = lhs.normalized;
        Vector3 normalized2 = Vector3.Cross(normalized, vector - lhs);
        normalized2 = Vector3.Cross(normalized2.normalized, normalized);
        Vector3 normalized3 = normalized2.normalized;
        vel = Vector3.Slerp(vel, normalized3 * speedWanted, turningRatio);
        if (this.useFlyFinally && Vector3.Distance(lhs, vector) > 20f)
        {
            fly = true;
        }
    }

    /// <summary>
    /// Uses the same tangent steering on raw positions, then slows on approach, treating
    /// arriveFactor as the remaining distance. The speed fraction is clamp01(arriveFactor /
    /// speedWanted × 1.5 + 0.01). Example: arriveFactor 10 and speedWanted 20 give 0.76, so vel's
    /// length heads toward 15.2, changing by at most dt × 6 × speedWanted.
    /// </summary>
    public void DetermineHighVelocity(float speedWanted, float turningRatio, ref Vector3 vel, float dt)
    {
        _ = this.player.planetData.realRadius;
        Vector3 a = this.player.position;
        Vector3 vector = (Vector3)this.naviTarget;
        Vector3 normalized = a.normalized;
        a = vector - a;
        Vector3 normalized2 = Vector3.Cross(normalized, a);
        normalized2 = Vector3.Cross(normalized2.normalized, normalized);
        a = normalized2.normalized;
        vel = Vector3.Slerp(vel, a * speedWanted, turningRatio);
        float num = Mathf.Clamp01(this.arriveFactor / speedWanted * 1.5f + 0.01f);
        turningRatio += (0.5f - turningRatio) * Mathf.Pow(1f - num, 2f);
        vel = Vector3.MoveTowards(vel, vel.normalized * (num * speedWanted), dt * 6f * speedWanted);
    }

    /// <summary>
    /// lift is set when sailing is unlocked and the arc over the planet's real radius exceeds 80.
    /// drop is set when arriveFactor is below twice speedWanted, e.g. 30 against 20 gives 1.5. Both
    /// flags are only set here, never cleared.
    /// </summary>
    public void DetermineHighOperation(float speedWanted, ref bool lift, ref bool drop)
    {
        float realRadius = this.player.planetData.realRadius;
        double num = PlayerNavigation.SphericalDistance((VectorLF3)this.player.position, this.naviTarget, realRadius, false);
        float num2 = this.arriveFactor / speedWanted;
        if (this.useSailFinally && num > 80.0)
        {
            lift = true;
        }
        if (num2 < 2f)
        {
            drop = true;
        }
    }

    /// <summary>
    /// Adjusts the player's universe velocity in the current body's local frame. It first advances
    /// stage from Departure to OriginOrbit and from Approaching to DestOrbit. Only DestOrbit
    /// reaches the steering code; every other stage returns with velocity unchanged.
    /// </summary>
    public void DetermineSailVelocity()
    {
        PlanetData localPlanet = this.gameData.localPlanet;
        int planetId = this.player.planetId;
        VectorLF3 uPos = this.galaxy.astrosData[planetId].uPos;
        Quaternion uRot = this.galaxy.astrosData[planetId].uRot;
        float uRadius = this.galaxy.astrosData[planetId].uRadius;
        VectorLF3 uPosition = this.player.uPosition;
        VectorLF3 v = Maths.QInvRotateLF(uRot, uPosition - uPos);
        VectorLF3 vectorLF = this.naviTarget;
        VectorLF3 zero = VectorLF3.zero;
        VectorLF3 zero3 = VectorLF3.zero;
        // Altitude defaults to 1000 when there is no local planet; the ground-velocity share then
        // stays zero.
        double num = 1000.0;
        double num2 = 0.0;
        // Near the local planet part of the ground's own velocity is removed, so steering is
        // relative to the moving surface. The share is clamp01((600 − altitude) / 450): full at
        // altitude 150 or below, none at 600 or above, and 0.5 at 375.
        if (localPlanet != null)
        {
            VectorLF3 vector = this.player.uPosition - uPos;
            num = vector.magnitude - (double)localPlanet.realRadius;
            zero = Maths.QInvRotateLF(uRot, vector);
            VectorLF3 pointLocalVel = localPlanet.GetUniversalVelocityAtLocalPoint(GameMain.gameTime, (Vector3)zero);
            num2 = Maths.Clamp01((600.0 - num) / 450.0);
            zero3 = pointLocalVel * num2;
        }
        VectorLF3 vector2 = this.player.uVelocity - zero3;
        VectorLF3 v2 = Maths.QInvRotateLF(uRot, vector2);
        if (this.stage == ENaviStage.Departure)
        {
            this.stage = ENaviStage.OriginOrbit;
        }
        else if (this.stage == ENaviStage.Approaching)
        {
            this.stage = ENaviStage.DestOrbit;
        }
        if (this.stage == ENaviStage.OriginOrbit || this.stage == ENaviStage.AccOrbit || this.stage == ENaviStage.Space)
        {
            return;
        }
        if (this.stage != ENaviStage.DestOrbit)
        {
            return;
        }
        // Splits the relative velocity into tangent and vertical parts; only the tangent speed
        // magnitude2 is kept and redirected horizontally toward the target.
        VectorLF3 normalized2 = v.normalized;
        VectorLF3 b = vectorLF - v;
        VectorLF3 lfrom = Maths.HorzVector(b, normalized2);
        VectorLF3 v3 = v2;
        VectorLF3 a;
        VectorLF3 b2;
        Maths.HorzVertVector(v3, normalized2, out a, out b2);
        double magnitude2 = a.magnitude;
        double num3 = VectorLF3.AngleDEG(b, v3);
        double num4 = 0.0;
        // Beyond 120° between offset and velocity, the horizontal direction is flipped and the
        // angle mirrored, e.g. 150° becomes 30°, before the turn rate is computed.
        if (num3 > 120.0)
        {
            lfrom = -lfrom;
            num3 = 180.0 - num3;
            num4 = PlayerNavigation.SphericalDistance(v, vectorLF, uRadius, false);
        }
        else
        {
            num4 = PlayerNavigation.SphericalDistance(v, vectorLF, uRadius, false);
        }
        // Turn rate per call is 1.6 / max(10, angle): 0.16 for angles of 10° or less, 0.032 at
        // 50°.
        double num5 = 1.6 / Math.Max(10.0, num3);
        double a2 = 60.0;
        // Target altitude is 60, or 25 within an arc of 80 of the target. The vertical term 2 ×
        // (target altitude − altitude) pulls the player toward it.
        if (num4 < 80.0)
        {
            a2 = 25.0;
        }
        VectorLF3 a3 = lfrom.normalized * magnitude2 + normalized2 * (2.0 * (a2 - num));
        v2 = (VectorLF3)Vector3.Slerp((Vector3)v3, (Vector3)a3, (float)num5);
        // When the remaining arc is shorter than the tangent speed, velocity is damped by 1.2% per
        // call.
        if (num4 / magnitude2 < 1.0)
        {
            VectorLF3 a4 = v2 * 0.012;
            v2 -= a4;
        }
        // Rotates back to the universe frame and adds back the ground-velocity share removed
        // earlier.
        vector2 = Maths.QRotateLF(uRot, v2);
        this.player.uVelocity = vector2 + zero3;
    }

    public double flyThreshold;

    public double sailThreshold;

    public double warpThreshold;

    public double maxSailSpeed;

    /// <summary>
    /// Setting the astro indicator clears the message indicator, and the message setter does the
    /// reverse, so these setters keep at most one active.
    /// </summary>
    public int indicatorAstroId
    {
        get
        {
            return this._indicatorAstroId;
        }
        set
        {
            this._indicatorAstroId = value;
            this._indicatorMsgId = 0;
        }
    }

    public int indicatorMsgId
    {
        get
        {
            return this._indicatorMsgId;
        }
        set
        {
            this._indicatorMsgId = value;
            this._indicatorAstroId = 0;
        }
    }

    /// <summary>
    /// Maps the indicated body's universe position into the frame given by relativePos and
    /// relativeRot, then through VirtualMapping relative to the camera. It returns zero when no
    /// body is indicated.
    /// </summary>
    public Vector3 indicatorAstroVRPos
    {
        get
        {
            if (this._indicatorAstroId == 0)
            {
                return Vector3.zero;
            }
            VectorLF3 uv = Maths.QInvRotateLF(this.gameData.relativeRot, this.galaxy.astrosData[this._indicatorAstroId].uPos - this.gameData.relativePos);
            Vector3 vector;
            float num;
            UniverseSimulator.VirtualMapping(uv.x, uv.y, uv.z, this.gameCameraTrans.position, out vector, out num);
            return vector;
        }
    }

    /// <summary>
    /// Same mapping for the indicated cosmic message's position.
    /// </summary>
    public Vector3 indicatorMsgVRPos
    {
        get
        {
            if (this._indicatorMsgId == 0)
            {
                return Vector3.zero;
            }
            VectorLF3 uv = Maths.QInvRotateLF(this.gameData.relativeRot, GameMain.gameScenario.cosmicMessageManager.messages[this.indicatorMsgId].uPosition - this.gameData.relativePos);
            Vector3 vector;
            float num;
            UniverseSimulator.VirtualMapping(uv.x, uv.y, uv.z, this.gameCameraTrans.position, out vector, out num);
            return vector;
        }
    }

    public bool navigating;

    public VectorLF3 naviTarget = VectorLF3.zero;

    public int naviAstroId;

    public int _indicatorAstroId;

    public int _indicatorMsgId;

    public bool useFly;

    public bool useSail;

    public bool useWarp;

    public ENaviStage stage;

    /// <summary>
    /// The OFF values match the thresholds that Free assigns.
    /// </summary>
    public const double FLY_OFF = 10000.0;

    public const double SAIL_OFF = 10000.0;

    public const double WARP_OFF = 5E+08;

    public const double FLY_MIN = 20.0;

    public const double SAIL_MIN = 80.0;

    public const double WARP_MIN = 8000.0;

    public bool cancelAstroIndicatorOnLand;

    /// <summary>
    /// Last distance measured by DetermineArrive, read as the remaining distance by
    /// DetermineHighVelocity and DetermineHighOperation.
    /// </summary>
    private float arriveFactor;

    /// <summary>
    /// Raised only by Arrive, after the task has been cleared.
    /// </summary>
    public event Action onArrive;
}
