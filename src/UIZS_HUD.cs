/*
 * Drives the flight HUD. Each update it lays out the frame for the current UI layout height, fills
 * the speed and distance readouts, their bars and the warp bars, and on even frames counts visible
 * enemies and friendly craft. _OnInit caches the game data, sector and main player that
 * RefreshInfo reads without null checks, and _OnFree drops them again. _OnOpen resets the frame
 * counter and refreshes at once, and _OnUpdate increments the counter before each refresh. The
 * distance readout comes from one of three sources: altitude over the local planet, distance to a
 * body held straight ahead, or distance to the nearest hive or body.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIZS_HUD : ManualBehaviour
{
    [SerializeField]
    public RectTransform hudRectTrans;

    [SerializeField]
    public RectTransform frameRectTrans;

    [SerializeField]
    public RectTransform speedTextRectTrans;

    [SerializeField]
    public RectTransform altTextRectTrans;

    [SerializeField]
    public RectTransform enemyCountTextRectTrans;

    [SerializeField]
    public RectTransform fighterCountTextRectTrans;

    [SerializeField]
    public Image speedBar;

    [SerializeField]
    public Image altBar;

    [SerializeField]
    public Image warpBar1;

    [SerializeField]
    public Image warpBar2;

    [SerializeField]
    public Text speedValueText;

    [SerializeField]
    public Text altValueText;

    [SerializeField]
    public Text speedLabelText;

    [SerializeField]
    public Text altLabelText;

    [SerializeField]
    public Text enemyUnitCountText;

    [SerializeField]
    public Text fighterCountText;

    [SerializeField]
    public Color altBarNormalColor;

    [SerializeField]
    public Color altBarNearHiveColor;

    [SerializeField]
    public Color countTextBlueColor;

    [SerializeField]
    public Color countTextOrangeColor;

    [SerializeField]
    public Color countTextGrayColor;

    private GameData gameData;

    private SpaceSector sector;

    private Player player;

    /// <summary>
    /// Seconds that a target body has stayed straight ahead without a break. It is reset to zero on
    /// a local planet or on any update without a target, and the target distance is shown only once
    /// it exceeds 2.
    /// </summary>
    private float targetTime;

    /// <summary>
    /// Update counter since the HUD was opened. It is 0 on open and close and incremented before
    /// each refresh, and its parity decides whether enemy and fighter counting runs.
    /// </summary>
    private int frame;

    protected override void _OnCreate()
    {
    }

    protected override void _OnDestroy()
    {
    }

    protected override bool _OnInit()
    {
        // These three references are read by RefreshInfo without null checks, so every refresh
        // depends on this having run first.
        gameData = GameMain.data;
        sector = gameData.spaceSector;
        player = GameMain.mainPlayer;
        return true;
    }

    protected override void _OnFree()
    {
        // Released on free, so nothing here keeps the game data reachable; _OnInit must cache them
        // again before the next refresh.
        gameData = null;
        sector = null;
        player = null;
    }

    protected override void _OnOpen()
    {
        // Starting at 0 puts the first refresh on an even frame, so the enemy and fighter counts
        // are filled as soon as the HUD opens rather than one update later.
        frame = 0;
        RefreshSize();
        RefreshInfo(frame);
    }

    protected override void _OnClose()
    {
        frame = 0;
    }

    protected override void _OnUpdate()
    {
        frame++;
        RefreshSize();
        RefreshInfo(frame);
    }

    private void RefreshSize()
    {
        // A layout height of 900 shrinks the frame to 0.86 scale and pulls the four text blocks
        // inward (±415 instead of ±486 horizontally for speed and distance, ±232 and -276 instead
        // of ±254 and -318 for the counts). Any other height uses full scale and the wider
        // offsets.
        if (DSPGame.globalOption.uiLayoutHeight == 900)
        {
            if (altTextRectTrans.anchoredPosition.y != 415f)
            {
                frameRectTrans.localScale = new Vector3(0.86f, 0.86f, 0.86f);
                speedTextRectTrans.anchoredPosition = new Vector2(-415f, -2f);
                altTextRectTrans.anchoredPosition = new Vector2(415f, -2f);
                enemyCountTextRectTrans.anchoredPosition = new Vector2(232f, -276f);
                fighterCountTextRectTrans.anchoredPosition = new Vector2(-232f, -276f);
                return;
            }
        }
        else if (altTextRectTrans.anchoredPosition.y != 486f)
        {
            frameRectTrans.localScale = new Vector3(1f, 1f, 1f);
            speedTextRectTrans.anchoredPosition = new Vector2(-486f, -2f);
            altTextRectTrans.anchoredPosition = new Vector2(486f, -2f);
            altTextRectTrans.anchoredPosition = new Vector2(486f, -2f);
            enemyCountTextRectTrans.anchoredPosition = new Vector2(254f, -318f);
            fighterCountTextRectTrans.anchoredPosition = new Vector2(-254f, -318f);
        }
    }

    /// <summary>
    /// Recomputes every readout from live game state. The frame argument only decides whether the
    /// costlier enemy and fighter scan runs this time, which happens on even values.
    /// </summary>
    private void RefreshInfo(int frame)
    {

        StarData localStar = gameData.localStar;
        PlanetData localPlanet = gameData.localPlanet;
        AstroData[] astros = sector.astros;
        float deltaTime = Time.deltaTime;
        PlayerMove_Sail actionSail = player.controller.actionSail;
        VectorLF3 visual_uvel = actionSail.visual_uvel;
        double totalSpeed = 0.0;
        double sailSpeed = 0.0;
        // While warping, the speed text uses the warp velocity added to the sail velocity, but
        // sailSpeed, which drives the speed bar, stays the plain sail speed. Outside warp both
        // hold the same magnitude.
        if (player.warping)
        {
            sailSpeed = visual_uvel.magnitude;
            VectorLF3 warpVelocity = visual_uvel + actionSail.currentWarpVelocity;
            totalSpeed = warpVelocity.magnitude;
        }
        else
        {
            totalSpeed = (sailSpeed = visual_uvel.magnitude);
        }
        double distance = 0.0;
        string distanceLabel = "";
        bool nearHive = false;
        // On a local planet the readout is altitude: the length of player.position minus the
        // planet's real radius. Target timing restarts here, so leaving the planet starts the
        // 2-second wait again.
        if (localPlanet != null)
        {
            distanceLabel = Localization.Translate("高度") + "\r\n";
            distance = player.position.magnitude - (double)localPlanet.realRadius;
            targetTime = 0f;
        }
        else
        {
            // 1E+30 means nothing has been found yet. If there is no local star and no hive is
            // near, the distance stays at that value and falls into the third unit band.
            double targetDistance = 1E+30;
            double nearestDistance = 1E+30;
            bool hasTarget = false;
            VectorLF3 moveDir = player.uVelocity.normalized;
            double minTargetDistance = 1E+30;
            double minNearestDistance = 1E+30;
            // hiveRange starts as the 40000 search radius and shrinks to each closer hive found.
            // After the loop, nearestDistance is the distance to the closest non-empty hive inside
            // that radius.
            double hiveRange = 40000.0;
            if (localStar != null)
            {
                EnemyDFHiveSystem hive = sector.dfHives[localStar.index];
                while (hive != null)
                {
                    if (!hive.isEmpty)
                    {
                        // The hive's slot in sector.astros is its hiveAstroId minus 1000000.
                        VectorLF3 hiveOffset = astros[hive.hiveAstroId - 1000000].uPos - player.uPosition;
                        double hiveDistance = hiveOffset.magnitude;
                        if (hiveDistance < hiveRange)
                        {
                            nearestDistance = hiveDistance;
                            hiveRange = hiveDistance;
                            nearHive = true;
                        }
                    }
                    hive = hive.nextSibling;
                }
            }
            // When a hive is near, the planet and star search is skipped entirely. hasTarget then
            // stays false, target timing resets, and the label names the nearest hive.
            if (!nearHive)
            {
                for (int i = 0; i < ((localStar != null) ? localStar.planetCount : 0); i++)
                {
                    // Each planet's direction is normalized by hand and dotted with the unit move
                    // direction. A dot above 0.9986 puts the planet in a narrow cone straight
                    // ahead and makes it a target candidate. Distances are to the surface (center
                    // distance minus real radius), and the closest surface of all planets also
                    // sets the nearest distance, whatever its direction.
                    VectorLF3 planetDir = localStar.planets[i].uPosition - player.uPosition;
                    double planetDistance = planetDir.magnitude;
                    planetDir.x /= planetDistance;
                    planetDir.y /= planetDistance;
                    planetDir.z /= planetDistance;
                    double planetDot = planetDir.x * moveDir.x + planetDir.y * moveDir.y + planetDir.z * moveDir.z;
                    planetDistance -= (double)localStar.planets[i].realRadius;
                    if (planetDot > 0.9986 && planetDistance < minTargetDistance)
                    {
                        targetDistance = planetDistance;
                        hasTarget = true;
                        minTargetDistance = planetDistance;
                    }
                    if (planetDistance < minNearestDistance)
                    {
                        nearestDistance = planetDistance;
                        minNearestDistance = planetDistance;
                    }
                }
                GalaxyData galaxy = gameData.galaxy;
                for (int j = 0; j < galaxy.starCount; j++)
                {
                    // Stars across the whole galaxy get the same test as planets, with their
                    // surface taken at viewRadius minus 120. The running minimums carry over from
                    // the planet loop, so a star replaces a planet only when it is closer.
                    VectorLF3 starDir = galaxy.stars[j].uPosition - player.uPosition;
                    double starDistance = starDir.magnitude;
                    starDir.x /= starDistance;
                    starDir.y /= starDistance;
                    starDir.z /= starDistance;
                    double starDot = starDir.x * moveDir.x + starDir.y * moveDir.y + starDir.z * moveDir.z;
                    starDistance -= (double)(galaxy.stars[j].viewRadius - 120f);
                    if (starDot > 0.9986 && starDistance < minTargetDistance)
                    {
                        targetDistance = starDistance;
                        hasTarget = true;
                        minTargetDistance = starDistance;
                    }
                    if (starDistance < minNearestDistance)
                    {
                        nearestDistance = starDistance;
                        minNearestDistance = starDistance;
                    }
                }
            }
            // A single update without a target resets the timer. At 60 updates per second, a
            // target must hold for just over 120 updates before the label switches.
            if (hasTarget)
            {
                targetTime += deltaTime;
            }
            else
            {
                targetTime = 0f;
            }
            // After more than 2 seconds the target distance is shown; before that, the nearest
            // hive or body is shown, so a brief alignment does not change the label.
            if (targetTime > 2f)
            {
                distanceLabel = Localization.Translate("目标距离") + "\r\n";
                distance = targetDistance;
            }
            else
            {
                distanceLabel = ((nearHive ? Localization.Translate("最近巢穴") : Localization.Translate("最近天体")) + "\r\n");
                distance = nearestDistance;
            }
        }
        // Speed and distance share three unit bands. Below 10000 the value is rounded to a whole
        // number (9.6 shows 10). Below 600000 it is divided by 40000 with two decimals (120000
        // shows 3.00). Beyond that it is divided by 2400000 (1200000 shows 0.50). Each band sets
        // its own label key.
        if (totalSpeed < 10000.0)
        {
            speedValueText.text = ((int)(totalSpeed + 0.5)).ToString();
            speedLabelText.text = Localization.Translate("航行速度");
        }
        else if (totalSpeed < 600000.0)
        {
            speedValueText.text = (totalSpeed / 40000.0).ToString("0.00");
            speedLabelText.text = Localization.Translate("速度日地距");
        }
        else
        {
            speedValueText.text = (totalSpeed / 2400000.0).ToString("0.00");
            speedLabelText.text = Localization.Translate("速度光年");
        }
        // The distance label keeps the prefix chosen above and appends the unit for its band.
        if (distance < 10000.0)
        {
            altValueText.text = ((int)(distance + 0.5)).ToString();
            altLabelText.text = distanceLabel + "m";
        }
        else if (distance < 600000.0)
        {
            altValueText.text = (distance / 40000.0).ToString("0.00");
            altLabelText.text = distanceLabel + "AU";
        }
        else
        {
            altValueText.text = (distance / 2400000.0).ToString("0.00");
            altLabelText.text = distanceLabel + Localization.Translate("光年");
        }
        // The speed bar follows (sailSpeed / 2000)^0.6, which stretches low speeds: 500 fills
        // about 0.44 of the bar, and 2000 or more fills it all.
        double speedFill = Math.Pow(sailSpeed / 2000.0, 0.6);
        if (speedFill < 0.0)
        {
            speedFill = 0.0;
        }
        else if (speedFill > 1.0)
        {
            speedFill = 1.0;
        }
        // The distance bar has two pieces. Below 1000 it is (d/1000)^0.6 scaled to 0.7, so 500
        // gives about 0.46. From 1000 on it adds 0.1 per factor of ten, so 1000 gives 0.7 (meeting
        // the first piece), 100000 gives 0.9 and 1000000 fills the bar.
        double altFill = (distance < 1000.0) ? (Math.Pow(distance / 1000.0, 0.6) * 0.7) : (Math.Log10(distance / 1000.0) * 0.1 + 0.7);
        if (altFill < 0.0)
        {
            altFill = 0.0;
        }
        else if (altFill > 1.0)
        {
            altFill = 1.0;
        }
        speedBar.fillAmount = (float)speedFill;
        altBar.fillAmount = (float)altFill;
        // The distance bar changes color when the distance shown comes from a nearby hive.
        altBar.color = (nearHive ? altBarNearHiveColor : altBarNormalColor);
        // warpState is clamped to 0..1 and raised to the power 0.55, which lifts the early part of
        // the charge: 0.25 shows as about 0.47.
        float warpFill = Mathf.Clamp01(player.warpState);
        warpFill = Mathf.Pow(warpFill, 0.55f);
        warpBar1.fillAmount = warpFill;
        warpBar2.fillAmount = warpFill;
        // Counting scans several pools, so it runs only on even frames; on odd frames the two
        // texts keep their previous values.
        if (frame % 2 == 0)
        {
            int enemyCount = 0;
            int fighterCount = 0;
            AstroData[] galaxyAstros = sector.galaxyAstros;
            EnemyData[] enemyPool = sector.enemyPool;
            Camera camera = GameCamera.main;
            VectorLF3 relativePos = gameData.relativePos;
            Quaternion relativeRot = gameData.relativeRot;
            // The camera position is read once. The occlusion test below places the local planet's
            // center at the origin, so toCenter is simply the negated camera position.
            float camX = camera.transform.position.x;
            float camY = camera.transform.position.y;
            float camZ = camera.transform.position.z;
            float toCenterX = 0f;
            float toCenterY = 0f;
            float toCenterZ = 0f;
            float centerDistSqr = 0f;
            float planetRadius = 0f;
            if (localStar != null)
            {
                // The planet's own pools are scanned only when its factory is loaded. Otherwise
                // planetRadius and toCenter stay 0, dot is then 0, and the occlusion test never
                // hides anything.
                if (localPlanet != null && localPlanet.factoryLoaded)
                {
                    planetRadius = galaxyAstros[localPlanet.astroId].uRadius;
                    toCenterX = 0f - camX;
                    toCenterY = 0f - camY;
                    toCenterZ = 0f - camZ;
                    centerDistSqr = toCenterX * toCenterX + toCenterY * toCenterY + toCenterZ * toCenterZ;
                    EnemyData[] factoryEnemyPool = localPlanet.factory.enemyPool;
                    int enemyCursor = localPlanet.factory.enemyCursor;
                    // A ground unit counts when its slot id equals its index, it has a unit, its
                    // viewport position lies strictly inside 0..1 in x and y with depth between
                    // 0.2 and 150000, and the planet does not block it.
                    for (int k = 1; k < enemyCursor; k++)
                    {
                        ref EnemyData enemy = ref factoryEnemyPool[k];
                        if (enemy.id == k && enemy.unitId > 0)
                        {
                            Vector3 viewPos = camera.WorldToViewportPoint((Vector3)enemy.pos);
                            if (viewPos.x > 0f && viewPos.x < 1f && viewPos.y > 0f && viewPos.y < 1f && viewPos.z > 0.2f && viewPos.z < 150000f)
                            {
                                float offsetX = (float)enemy.pos.x - camX;
                                float offsetY = (float)enemy.pos.y - camY;
                                float offsetZ = (float)enemy.pos.z - camZ;
                                float distSqr = offsetX * offsetX + offsetY * offsetY + offsetZ * offsetZ;
                                // Sphere occlusion test. dot projects the camera-to-center vector
                                // onto the enemy's direction; centerDistSqr - projSqr is the
                                // squared distance from the center to the line of sight; distSqr >
                                // projSqr means the enemy lies past the point of closest approach.
                                // The enemy is hidden only when all three hold. For example, an
                                // enemy 5R away directly behind the center has a perpendicular
                                // distance of 0 and is hidden.
                                float dot = offsetX * toCenterX + offsetY * toCenterY + offsetZ * toCenterZ;
                                float projSqr = dot * dot / distSqr;
                                if (!(dot > 0f) || !(centerDistSqr - projSqr < planetRadius * planetRadius) || !(distSqr > projSqr))
                                {
                                    enemyCount++;
                                }
                            }
                        }
                    }
                    DFGBaseComponent[] bases = localPlanet.factory.enemySystem.bases.buffer;
                    int baseCursor = localPlanet.factory.enemySystem.bases.cursor;
                    // A base is not counted as a unit itself. A visible, non-invincible base adds
                    // the unit counts of all its forms, and its depth check has no 150000 upper
                    // limit.
                    for (int l = 1; l < baseCursor; l++)
                    {
                        DFGBaseComponent baseComponent = bases[l];
                        if (baseComponent != null && baseComponent.id == l)
                        {
                            ref EnemyData baseEnemy = ref factoryEnemyPool[baseComponent.enemyId];
                            if (baseEnemy.id == baseComponent.enemyId && !baseEnemy.isInvincible)
                            {
                                Vector3 viewPos = camera.WorldToViewportPoint((Vector3)baseEnemy.pos);
                                if (viewPos.x > 0f && viewPos.x < 1f && viewPos.y > 0f && viewPos.y < 1f && viewPos.z > 0.2f)
                                {
                                    float offsetX = (float)baseEnemy.pos.x - camX;
                                    float offsetY = (float)baseEnemy.pos.y - camY;
                                    float offsetZ = (float)baseEnemy.pos.z - camZ;
                                    float distSqr = offsetX * offsetX + offsetY * offsetY + offsetZ * offsetZ;
                                    float dot = offsetX * toCenterX + offsetY * toCenterY + offsetZ * toCenterZ;
                                    float projSqr = dot * dot / distSqr;
                                    if (!(dot > 0f) || !(centerDistSqr - projSqr < planetRadius * planetRadius) || !(distSqr > projSqr))
                                    {
                                        for (int m = 0; m < baseComponent.forms.Length; m++)
                                        {
                                            enemyCount += baseComponent.forms[m].unitCount;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    CraftData[] craftPool = localPlanet.factory.craftPool;
                    int craftCursor = localPlanet.factory.craftCursor;
                    // Friendly craft on the planet are counted without any visibility test; a
                    // valid slot holding a unit is enough.
                    for (int n = 1; n < craftCursor; n++)
                    {
                        ref CraftData craft = ref craftPool[n];
                        if (craft.id == n && craft.unitId > 0)
                        {
                            fighterCount++;
                        }
                    }
                }
                // For space hives around the local star, each non-empty hive in the sibling chain
                // adds its visible units, relays and tinders.
                for (EnemyDFHiveSystem hive = sector.dfHives[localStar.index]; hive != null; hive = hive.nextSibling)
                {
                    if (hive.isEmpty)
                    {
                        continue;
                    }
                    // Only away from a planet does a visible hive core add the unit counts of all
                    // its forms, on top of the units counted one by one below.
                    if (localPlanet == null)
                    {
                        VectorLF3 hivePos = astros[hive.hiveAstroId - 1000000].uPos;
                        VectorLF3 hiveOffset = hivePos - relativePos;
                        // The sector position is shifted by relativePos and inverse-rotated by
                        // relativeRot before projection, which puts it in the frame the camera
                        // renders. The units, relays and tinders below do the same after
                        // converting from their astro's local coordinates.
                        Maths.QInvRotateLF_ref(ref relativeRot, ref hiveOffset, ref hivePos);
                        Vector3 hiveViewPos = camera.WorldToViewportPoint((Vector3)hivePos);
                        if (hiveViewPos.x > 0f && hiveViewPos.x < 1f && hiveViewPos.y > 0f && hiveViewPos.y < 1f && hiveViewPos.z > 0.2f && hiveViewPos.z < 150000f)
                        {
                            for (int formIndex = 0; formIndex < hive.forms.Length; formIndex++)
                            {
                                enemyCount += hive.forms[formIndex].unitCount;
                            }
                        }
                    }
                    EnemyUnitComponent[] units = hive.units.buffer;
                    int cursor = hive.units.cursor;
                    for (int unitIndex = 1; unitIndex < cursor; unitIndex++)
                    {
                        ref EnemyUnitComponent unit = ref units[unitIndex];
                        if (unit.id == unitIndex)
                        {
                            ref EnemyData unitEnemy = ref enemyPool[unit.enemyId];
                            if (unitEnemy.id == unit.enemyId)
                            {
                                sector.TransformFromAstro_ref(unitEnemy.astroId, out VectorLF3 worldPos, ref unitEnemy.pos);
                                VectorLF3 offset = worldPos - relativePos;
                                Maths.QInvRotateLF_ref(ref relativeRot, ref offset, ref worldPos);
                                Vector3 viewPos = camera.WorldToViewportPoint((Vector3)worldPos);
                                if (!(viewPos.x > 0f) || !(viewPos.x < 1f) || !(viewPos.y > 0f) || !(viewPos.y < 1f) || !(viewPos.z > 0.2f) || !(viewPos.z < 150000f))
                                {
                                    continue;
                                }
                                // On a planet, the point is converted back into the planet's local
                                // coordinates and checked with the same sphere test as ground
                                // units; here a hidden enemy is skipped rather than counted.
                                if (localPlanet != null)
                                {
                                    sector.InverseTransformToAstro_ref(localPlanet.astroId, ref worldPos, out VectorLF3 localPos);
                                    float offsetX = (float)localPos.x - camX;
                                    float offsetY = (float)localPos.y - camY;
                                    float offsetZ = (float)localPos.z - camZ;
                                    float distSqr = offsetX * offsetX + offsetY * offsetY + offsetZ * offsetZ;
                                    float dot = offsetX * toCenterX + offsetY * toCenterY + offsetZ * toCenterZ;
                                    float projSqr = dot * dot / distSqr;
                                    if (dot > 0f && centerDistSqr - projSqr < planetRadius * planetRadius && distSqr > projSqr)
                                    {
                                        continue;
                                    }
                                }
                                enemyCount++;
                            }
                        }
                    }
                    DFRelayComponent[] relays = hive.relays.buffer;
                    cursor = hive.relays.cursor;
                    for (int relayIndex = 1; relayIndex < cursor; relayIndex++)
                    {
                        ref DFRelayComponent relay = ref relays[relayIndex];
                        if (relay == null || relay.id != relayIndex)
                        {
                            continue;
                        }
                        ref EnemyData relayEnemy = ref enemyPool[relay.enemyId];
                        if (relayEnemy.id != relay.enemyId)
                        {
                            continue;
                        }
                        sector.TransformFromAstro_ref(relayEnemy.astroId, out VectorLF3 worldPos, ref relayEnemy.pos);
                        VectorLF3 offset = worldPos - relativePos;
                        Maths.QInvRotateLF_ref(ref relativeRot, ref offset, ref worldPos);
                        Vector3 viewPos = camera.WorldToViewportPoint((Vector3)worldPos);
                        // Relays whose astroId is below 1000000 are also dropped beyond a depth of
                        // 4000.
                        if (!(viewPos.x > 0f) || !(viewPos.x < 1f) || !(viewPos.y > 0f) || !(viewPos.y < 1f) || !(viewPos.z > 0.2f) || !(viewPos.z < 150000f) || (relayEnemy.astroId < 1000000 && viewPos.z > 4000f))
                        {
                            continue;
                        }
                        if (localPlanet != null)
                        {
                            sector.InverseTransformToAstro_ref(localPlanet.astroId, ref worldPos, out VectorLF3 localPos);
                            float offsetX = (float)localPos.x - camX;
                            float offsetY = (float)localPos.y - camY;
                            float offsetZ = (float)localPos.z - camZ;
                            float distSqr = offsetX * offsetX + offsetY * offsetY + offsetZ * offsetZ;
                            float dot = offsetX * toCenterX + offsetY * toCenterY + offsetZ * toCenterZ;
                            float projSqr = dot * dot / distSqr;
                            if (dot > 0f && centerDistSqr - projSqr < planetRadius * planetRadius && distSqr > projSqr)
                            {
                                continue;
                            }
                        }
                        enemyCount++;
                    }
                    DFTinderComponent[] tinders = hive.tinders.buffer;
                    cursor = hive.tinders.cursor;
                    // Tinders go through the same slot, projection and occlusion checks as hive
                    // units.
                    for (int tinderIndex = 1; tinderIndex < cursor; tinderIndex++)
                    {

                        ref DFTinderComponent tinder = ref tinders[tinderIndex];
                        if (tinder.id != tinderIndex)
                        {
                            continue;
                        }
                        ref EnemyData tinderEnemy = ref enemyPool[tinder.enemyId];
                        if (tinderEnemy.id != tinder.enemyId)
                        {
                            continue;
                        }
                        sector.TransformFromAstro_ref(tinderEnemy.astroId, out VectorLF3 worldPos, ref tinderEnemy.pos);
                        VectorLF3 offset = worldPos - relativePos;
                        Maths.QInvRotateLF_ref(ref relativeRot, ref offset, ref worldPos);
                        Vector3 viewPos = camera.WorldToViewportPoint((Vector3)worldPos);
                        if (!(viewPos.x > 0f) || !(viewPos.x < 1f) || !(viewPos.y > 0f) || !(viewPos.y < 1f) || !(viewPos.z > 0.2f) || !(viewPos.z < 150000f))
                        {
                            continue;
                        }
                        if (localPlanet != null)
                        {
                            sector.InverseTransformToAstro_ref(localPlanet.astroId, ref worldPos, out VectorLF3 localPos);
                            float offsetX = (float)localPos.x - camX;
                            float offsetY = (float)localPos.y - camY;
                            float offsetZ = (float)localPos.z - camZ;
                            float distSqr = offsetX * offsetX + offsetY * offsetY + offsetZ * offsetZ;
                            float dot = offsetX * toCenterX + offsetY * toCenterY + offsetZ * toCenterZ;
                            float projSqr = dot * dot / distSqr;
                            if (dot > 0f && centerDistSqr - projSqr < planetRadius * planetRadius && distSqr > projSqr)
                            {
                                continue;
                            }
                        }
                        enemyCount++;
                    }
                }
                // Sector craft are added on top of any planet craft, again without a visibility
                // test.
                CraftData[] sectorCraftPool = sector.craftPool;
                int sectorCraftCursor = sector.craftCursor;
                for (int craftIndex = 1; craftIndex < sectorCraftCursor; craftIndex++)
                {
                    ref CraftData craft = ref sectorCraftPool[craftIndex];
                    if (craft.id == craftIndex && craft.unitId > 0)
                    {
                        fighterCount++;
                    }
                }
            }
            else
            {
                // With no local star, only tinders in open space (astroId 0) are counted, across
                // every hive chain in the sector, with a deeper 600000 depth limit and no
                // occlusion test.
                EnemyDFHiveSystem[] dfHives = sector.dfHives;
                foreach (EnemyDFHiveSystem hiveHead in dfHives)
                {
                    for (EnemyDFHiveSystem hive = hiveHead; hive != null; hive = hive.nextSibling)
                    {
                        if (hive.isEmpty || hive.tinderCount <= 0)
                        {
                            continue;
                        }
                        DFTinderComponent[] tinders = hive.tinders.buffer;
                        int tinderCursor = hive.tinders.cursor;
                        for (int tinderIndex = 1; tinderIndex < tinderCursor; tinderIndex++)
                        {
                            ref DFTinderComponent tinder = ref tinders[tinderIndex];
                            if (tinder.id != tinderIndex)
                            {
                                continue;
                            }
                            ref EnemyData tinderEnemy = ref enemyPool[tinder.enemyId];
                            if (tinderEnemy.id != tinder.enemyId || tinderEnemy.astroId != 0)
                            {
                                continue;
                            }
                            sector.TransformFromAstro_ref(tinderEnemy.astroId, out VectorLF3 worldPos, ref tinderEnemy.pos);
                            VectorLF3 offset = worldPos - relativePos;
                            Maths.QInvRotateLF_ref(ref relativeRot, ref offset, ref worldPos);
                            Vector3 viewPos = camera.WorldToViewportPoint((Vector3)worldPos);
                            if (viewPos.x > 0f && viewPos.x < 1f && viewPos.y > 0f && viewPos.y < 1f && viewPos.z > 0.2f && viewPos.z < 600000f)
                            {
                                enemyCount++;
                            }
                        }
                    }
                }
                CraftData[] sectorCraftPool = sector.craftPool;
                int sectorCraftCursor = sector.craftCursor;
                for (int craftIndex = 1; craftIndex < sectorCraftCursor; craftIndex++)
                {
                    ref CraftData craft = ref sectorCraftPool[craftIndex];
                    if (craft.id == craftIndex && craft.unitId > 0)
                    {
                        fighterCount++;
                    }
                }
            }
            // Each count turns gray at zero and takes its own color otherwise.
            enemyUnitCountText.color = ((enemyCount > 0) ? countTextOrangeColor : countTextGrayColor);
            fighterCountText.color = ((fighterCount > 0) ? countTextBlueColor : countTextGrayColor);
            enemyUnitCountText.text = enemyCount.ToString();
            fighterCountText.text = fighterCount.ToString();

        }

    }
    /// <summary>
    /// Opens the HUD while the player is sailing and closes it otherwise.
    /// </summary>
    public void DetermineVisible()
    {
        if (player.sailing)
        {
            _Open();
        }
        else
        {
            _Close();
        }
    }
}
