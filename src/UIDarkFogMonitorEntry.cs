/*
 * Drives one row of the enemy-threat monitor list, bound either to a ground base
 * (DFGBaseComponent) or to a space hive (EnemyDFHiveSystem), chosen in _OnInit from the entry's
 * data. On open and on every update, the row rebuilds its texts, bars and color theme from the
 * target's evolve state and the game's combat settings, then places itself vertically from its
 * index and the monitor's layout values. Late update decides whether to draw a world-space guide
 * line from the row's track icon to the target, combining the monitor's tracking state, pointer
 * hover and a flag set by clicks. All three buttons route to one click handler that toggles
 * tracking on the monitor.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class UIDarkFogMonitorEntry : ManualBehaviour
{
    public UIDarkFogMonitor monitor;
    public RectTransform rectTrans;
    public TranslucentImage bgImage;
    public TranslucentImage frameImage;
    public Image frameTintImage;
    public Image frameBorderImage;
    public Image threatBar;
    public Image threatBarFull;
    public Image expBar;
    public Image iconImage;
    public Image iconTintImage;
    public Image iconFrameImage;
    public Image trackImage;
    public Text idText;
    public Text levelText;
    public Text threatValueText;
    public Text locationText;
    public UIButton expButton;
    public UIButton thrtButton;
    public UIButton entryButton;
    /// <summary>
    /// Exactly one of targetBase and targetHive is non-null while the entry is initialized: _OnInit
    /// sets one and clears the other, _OnFree clears both, and every refresh branches on which one
    /// is set.
    /// </summary>
    private DFGBaseComponent targetBase;
    private EnemyDFHiveSystem targetHive;
    /// <summary>
    /// Row position within its group; UpdateTrans multiplies it by the monitor's entryHeight, so
    /// index 3 with height 40 sits 120 below the group origin.
    /// </summary>
    [NonSerialized]
    public int index;
    /// <summary>
    /// Labels hive rows by orbit index modulo the 12 entries, so orbit index 13 shows the second
    /// letter.
    /// </summary>
    private string[] hivecodes = new string[]{ "α", "β", "γ", "δ", "ε", "ζ", "η", "θ", "ι", "κ", "λ", "μ" };
    public LineGizmo guideLine;
    /// <summary>
    /// Set by a click that stops tracking, so the hover guide line stays hidden; cleared once the
    /// pointer leaves the row or the entry closes.
    /// </summary>
    private bool _tmp_disable_hover_guide_line;
    /// <summary>
    /// Smoothed vertical offset in positive-down units; it is negated and rounded before being
    /// written to the anchored position.
    /// </summary>
    private float posy;
    protected override void _OnCreate()
    {
    }
    protected override void _OnDestroy()
    {
    }
    protected override bool _OnInit()
    {
        // The data's runtime type decides the mode; any other type makes init return false.
        if (this.data is DFGBaseComponent)
        {
            this.targetBase = this.data as DFGBaseComponent;
            this.targetHive = null;
            return true;
        }
        if (this.data is EnemyDFHiveSystem)
        {
            this.targetBase = null;
            this.targetHive = this.data as EnemyDFHiveSystem;
            return true;
        }
        return false;
    }
    protected override void _OnFree()
    {
        this.targetBase = null;
        this.targetHive = null;
    }
    protected override void _OnRegEvent()
    {
        // All three buttons share one handler, so clicking the experience or threat area toggles
        // tracking just like clicking the row itself.
        this.expButton.onClick += OnEntryClick;
        this.thrtButton.onClick += OnEntryClick;
        this.entryButton.onClick += OnEntryClick;
    }
    protected override void _OnUnregEvent()
    {
        this.expButton.onClick -= OnEntryClick;
        this.thrtButton.onClick -= OnEntryClick;
        this.entryButton.onClick -= OnEntryClick;
    }
    protected override void _OnOpen()
    {
        // Refreshes before placing with immediate set, so the row shows current values at its
        // final position on its first frame.
        this.RefreshValuesComplete();
        this.UpdateTrans(true);
    }
    protected override void _OnClose()
    {
        this._tmp_disable_hover_guide_line = false;
        this.CloseGuideLine();
    }
    protected override void _OnUpdate()
    {
        this.RefreshValuesComplete();
        this.UpdateTrans(true);
    }
    protected override void _OnLateUpdate()
    {
        // Leaving the row ends the click suppression, so the next hover shows the line again.
        if (!this.entryButton._isPointerEnter)
        {
            this._tmp_disable_hover_guide_line = false;
        }

        var flag_is_tracking = this.monitor.IsTrackingObject(this.data);
        // While hovered, the line follows hover instead of tracking state, unless a click has just
        // untracked the target.
        if (this.entryButton._isPointerEnter)
        {
            flag_is_tracking = !this._tmp_disable_hover_guide_line;
        }
        
        // The track icon is set before the visibility clip below, so it can stay lit while the
        // line itself is hidden.
        this.trackImage.gameObject.SetActive(flag_is_tracking);

        // 防止溢出显示指引线
        var pos1 = -(this.monitor.contentRect.anchoredPosition.y + this.rectTrans.anchoredPosition.y);
        pos1 += 6f;
        if (pos1 < -32f || pos1 > this.monitor.rectTrans.sizeDelta.y)
        {
            flag_is_tracking = false;
        }

        if (flag_is_tracking)
        {
            this.OpenGuideLine();
        }
        else
        {
            this.CloseGuideLine();
        }
    }

    public void OpenGuideLine()
    {
        var canvas = UIRoot.instance.overlayCanvas;
        // Projects the track icon from the overlay canvas camera to screen space, then casts a ray
        // from the game camera through that pixel and takes the point 4.5 units along it, so the
        // line starts in front of the icon on screen.
        var mainScreenPoint = canvas.worldCamera.WorldToScreenPoint(this.trackImage.transform.position);
        var rayStart = GameCamera.main.ScreenPointToRay(mainScreenPoint).GetPoint(4.5f);
        var end = rayStart;

        // The end point is moved into the same frame as the start by subtracting relativePos from
        // its universe position and inverse-rotating the result by relativeRot.
        var relativePos = this.monitor.gameData.relativePos;
        var relativeRot = this.monitor.gameData.relativeRot;

        bool flag_in_planet = false;
        if (this.targetBase != null)
        {
            var dfgsys = this.targetBase.groundSystem;
            PlanetFactory factory = dfgsys.factory;
            // The base position is planet-local; rotating it by the planet's runtime rotation and
            // adding the planet's universe position gives its universe position.
            VectorLF3 origin = factory.enemyPool[this.targetBase.enemyId].pos;
            VectorLF3 upos = factory.planet.uPosition + Maths.QRotateLF(factory.planet.runtimeRotation, origin);
            end = Maths.QInvRotateLF(relativeRot, upos - relativePos);
        }
        else if (this.targetHive != null)
        {
            var b_pos = this.monitor.gameData.spaceSector.astros[this.targetHive.hiveAstroId - 1000000].uPos;
            end = Maths.QInvRotateLF(relativeRot, b_pos - relativePos);
        }
        else
        {
            // Without a target, no line is created or moved.
            return;
        }

        // The gizmo is created once with autoRefresh off, so later frames must set both points and
        // call ManualRefresh themselves.
        if (this.guideLine == null)
        {
            this.guideLine = LineGizmo.Create(1, rayStart, end);
            this.guideLine.autoRefresh = false;
            this.guideLine.multiplier = 1.5f;
            this.guideLine.alphaMultiplier = 0.4f;
            this.guideLine.width = 0.15f;
            this.guideLine.color = Configs.builtin.gizmoColors[3];
            this.guideLine.spherical = flag_in_planet;
            this.guideLine.Open();
        }
        else
        {
            this.guideLine.startPoint = rayStart;
            this.guideLine.endPoint = end;
            this.guideLine.ManualRefresh();
        }
    }

    /// <summary>
    /// Does nothing when no line exists; nulling the field makes the next OpenGuideLine create a
    /// fresh gizmo.
    /// </summary>
    public void CloseGuideLine()
    {
        if (this.guideLine != null)
        {
            this.guideLine.Close();
            this.guideLine = null;
        }
    }
    /// <summary>
    /// Rebuilds every visible value of the row. For either target kind, the threat label follows a
    /// fixed priority: NoThreat and Passive aggression come first, then a full threat meter, then
    /// an active wave (units still incoming or the wave finished), then a running truce timer, and
    /// last the plain ratio, with the theme picked alongside. A destroyed core then overrides the
    /// label, the ratio is clamped for the bar, and the location text and tooltip are updated.
    /// </summary>
    public void RefreshValuesComplete()
    {
        EAggressiveLevel aggressiveLevel = this.monitor.gameData.history.combatSettings.aggressiveLevel;
        long totalNoThreatTicks = this.monitor.gameData.history.dfTruceTimer;
        PlanetData planet = this.monitor.gameData.localPlanet;
        StarData starData = this.monitor.gameData.localStar;

        if (this.targetBase != null)
        {
            this.idText.text = string.Format("#{0}", this.targetBase.id);
            this.levelText.text = this.targetBase.evolve.level.ToString();
            // The experience bar shows progress through the current level: expf divided by the
            // experience that level needs, so 250 of 1000 fills a quarter.
            this.expBar.fillAmount = (float)((double)this.targetBase.evolve.expf / (double)EvolveData.levelExps[this.targetBase.evolve.level]);
            var __threat_ratio = 0f;

            // With NoThreat or Passive, the ratio stays 0 and theme 0 hides the threat bar.
            if (aggressiveLevel == EAggressiveLevel.NoThreat)
            {
                this.threatValueText.text = Localization.Translate("活靶子");
                this.SetColorTheme0(false);
            }
            else if (aggressiveLevel == EAggressiveLevel.Passive)
            {
                this.threatValueText.text = Localization.Translate("被动");
                this.SetColorTheme0(false);
            }
            else if (this.targetBase.evolve.threat >= this.targetBase.evolve.maxThreat)
            {
                this.threatValueText.text = Localization.Translate("正在集结");
                __threat_ratio = 1f;
                this.SetColorTheme2();
            }
            else if (this.targetBase.evolve.waveTicks > 0)
            {
                // During a wave, theme 3 shows the incoming unit count while units are still
                // assaulting; once none remain, the wave-ended text uses theme 2.
                if (this.targetBase.hasIncomingAssaultingUnit)
                {
                    this.threatValueText.text = string.Format(Localization.Translate("地面突袭状态"), this.targetBase.totalIncomingAssaultingUnitCount);
                    __threat_ratio = 1f;
                    this.SetColorTheme3();
                }
                else
                {
                    this.threatValueText.text = string.Format(Localization.Translate("突袭结束状态"));
                    __threat_ratio = 1f;
                    this.SetColorTheme2();
                }
            }
            else if (totalNoThreatTicks > 0)
            {
                // Truce ticks are divided by 60 to get seconds, then split into hours, minutes and
                // seconds; 223260 ticks give 3721 s, shown as 1 h, 2 min, 1 s.
                int _totalSeconds = (int)(totalNoThreatTicks / 60);
                int _mins = _totalSeconds / 60;
                int _hours = _mins / 60;
                // Hovering the threat button swaps the label for the raw threat over the maximum,
                // with the slash and maximum in a dimmed color.
                this.threatValueText.text = this.thrtButton._isPointerEnter
                    ? $"{this.targetBase.evolve.threat}\u2009<color=#FFFFFF43>/\u2009{this.targetBase.evolve.maxThreat}</color>"
                    : string.Format(Localization.Translate("停战时间"), _hours, _mins % 60, _totalSeconds % 60);
                __threat_ratio = (float)((double)this.targetBase.evolve.threat / (double)this.targetBase.evolve.maxThreat);
                this.SetColorTheme0(true);
            }
            else
            {
                __threat_ratio = (float)((double)this.targetBase.evolve.threat / (double)this.targetBase.evolve.maxThreat);
                this.threatValueText.text = this.thrtButton._isPointerEnter
                    ? $"{this.targetBase.evolve.threat}\u2009<color=#FFFFFF43>/\u2009{this.targetBase.evolve.maxThreat}</color>"
                    : string.Format(Localization.Translate("威胁度百分比"), (double)this.targetBase.evolve.threat / (double)this.targetBase.evolve.maxThreat);

                // Ratios from 0.8005 up switch to warning theme 1; threat 810 of 1000 gives 0.81
                // and theme 1.
                if (__threat_ratio >= 0.8005f)
                {
                    this.SetColorTheme1();
                }
                else
                {
                    this.SetColorTheme0(true);
                }
            }

            // A builder with zero sp marks the core as destroyed. Only the label changes: the
            // theme and bar chosen above stay, and hovering still shows the raw numbers.
            if (this.targetBase.groundSystem.builders.buffer[this.targetBase.builderId].sp == 0)
            {
                if (!this.thrtButton._isPointerEnter)
                {
                    this.threatValueText.text = Localization.Translate("核心被毁");
                }
            }

            // The ratio is clamped to 0..1 before it moves the bar.
            if (__threat_ratio > 1f)
            {
                __threat_ratio = 1f;
            }
            else if (__threat_ratio < 0f)
            {
                __threat_ratio = 0f;
            }

            // The bar slides rather than scales: its x runs from -130 at ratio 0 to -30 at ratio 1
            // in whole units, so 0.374 rounds to 37 and gives -93. The write is skipped when the
            // bar is already within half a unit.
            var __threat_clip = -130f + Mathf.Round(__threat_ratio * 100f);
            if (Mathf.Abs(this.threatBar.rectTransform.anchoredPosition.x - __threat_clip) > 0.5f)
            {
                this.threatBar.rectTransform.anchoredPosition = new Vector2(__threat_clip, this.threatBar.rectTransform.anchoredPosition.y);
            }

            var gSys = this.targetBase.groundSystem;
            var basePlanet = gSys.planet;
            var baseStar = basePlanet.star;
            // The location is blank while the player is on the base's own planet.
            if (planet != basePlanet)
            {
                // A star name equal to one of three fixed names is replaced by a fixed system name
                // before use.
                var coreCorrectName = baseStar.displayName;
                if (coreCorrectName.Equals("太阳"))
                {
                    coreCorrectName = "太阳系";
                }
                else if (coreCorrectName.Equals("Sol"))
                {
                    coreCorrectName = "Solar System";
                }
                else if (coreCorrectName.Equals("Sun"))
                {
                    coreCorrectName = "Solar System";
                }

                bool __flag1 = false;
                // The star name is appended only when the player is in another star system and the
                // planet name does not already contain it; planet "Alpha II" of star "Alpha" shows
                // just "Alpha II".
                if (starData != baseStar)
                {
                    if(basePlanet.displayName.Contains(coreCorrectName))
                    {
                        __flag1 = false;
                    }
                    else
                    {
                        __flag1 = true;
                    }
                }
                else
                {
                    __flag1 = false;
                }

                if (__flag1)
                {
                    this.locationText.text = basePlanet.displayName + ", " + coreCorrectName;
                }
                else
                {
                    this.locationText.text = basePlanet.displayName;
                }
            }
            else
            {
                this.locationText.text = "";
            }

            // The width is the preferred text width plus 0.5, rounded to an even number; 101.3
            // gives 102. It is written only on a change of more than half a unit.
            var __loc_txt_width = Mathf.Round((this.locationText.preferredWidth + 0.5f) / 2f) * 2f;
            if (Mathf.Abs(__loc_txt_width - this.locationText.rectTransform.sizeDelta.x) > 0.5f)
            {
                this.locationText.rectTransform.sizeDelta = new Vector2(__loc_txt_width, this.locationText.rectTransform.sizeDelta.y);
            }

            // The experience tooltip is rebuilt only while hovered, showing level, current
            // experience and the experience the level requires.
            if (this.expButton._isPointerEnter)
            {
                this.expButton.tips.tipText = string.Format(Localization.Translate("经验值数值"), this.targetBase.evolve.level, this.targetBase.evolve.expf, EvolveData.levelExps[this.targetBase.evolve.level]);
                this.expButton.UpdateTip();
            }
        }
        else if (this.targetHive != null)
        {
            // Hive rows show a letter from hivecodes instead of a numeric id.
            this.idText.text = this.hivecodes[this.targetHive.hiveOrbitIndex % this.hivecodes.Length];
            this.levelText.text = this.targetHive.evolve.level.ToString();
            this.expBar.fillAmount = (float)((double)this.targetHive.evolve.expf / (double)EvolveData.levelExps[this.targetHive.evolve.level]);
            var __threat_ratio = 0f;

            // Same priority chain as for bases, with the space assault text in place of the ground
            // one.
            if (aggressiveLevel == EAggressiveLevel.NoThreat)
            {
                this.threatValueText.text = Localization.Translate("活靶子");
                this.SetColorTheme0(false);
            }
            else if (aggressiveLevel == EAggressiveLevel.Passive)
            {
                this.threatValueText.text = Localization.Translate("被动");
                this.SetColorTheme0(false);
            }
            else if (this.targetHive.evolve.threat >= this.targetHive.evolve.maxThreat)
            {
                this.threatValueText.text = Localization.Translate("正在集结");
                __threat_ratio = 1f;
                this.SetColorTheme2();
            }
            else if (this.targetHive.evolve.waveTicks > 0)
            {
                if (this.targetHive.hasIncomingAssaultingUnit)
                {
                    this.threatValueText.text = string.Format(Localization.Translate("太空突袭状态"), this.targetHive.totalIncomingAssaultingUnitCount);
                    __threat_ratio = 1f;
                    this.SetColorTheme3();
                }
                else
                {
                    this.threatValueText.text = string.Format(Localization.Translate("突袭结束状态"));
                    __threat_ratio = 1f;
                    this.SetColorTheme2();
                }
            }
            else if (totalNoThreatTicks > 0)
            {
                int _totalSeconds = (int)(totalNoThreatTicks / 60);
                int _mins = _totalSeconds / 60;
                int _hours = _mins / 60;
                this.threatValueText.text = this.thrtButton._isPointerEnter
                    ? $"{this.targetHive.evolve.threat}\u2009<color=#FFFFFF43>/\u2009{this.targetHive.evolve.maxThreat}</color>"
                    : string.Format(Localization.Translate("停战时间"), _hours, _mins % 60, _totalSeconds % 60);
                __threat_ratio = (float)((double)this.targetHive.evolve.threat / (double)this.targetHive.evolve.maxThreat);
                this.SetColorTheme0(true);
            }
            else
            {
                __threat_ratio = (float)((double)this.targetHive.evolve.threat / (double)this.targetHive.evolve.maxThreat);
                this.threatValueText.text = this.thrtButton._isPointerEnter
                    ? $"{this.targetHive.evolve.threat}\u2009<color=#FFFFFF43>/\u2009{this.targetHive.evolve.maxThreat}</color>"
                    : string.Format(Localization.Translate("威胁度百分比"), (double)this.targetHive.evolve.threat / (double)this.targetHive.evolve.maxThreat);

                if (__threat_ratio >= 0.8005f)
                {
                    this.SetColorTheme1();
                }
                else
                {
                    this.SetColorTheme0(true);
                }
            }

            // The core check runs only for a realized hive; builder slot 1 with instId 0 marks the
            // core as gone.
            if (this.targetHive.realized)
            {
                var core_build = this.targetHive.pbuilders[1];
                if (core_build.instId == 0)
                {
                    if (!this.thrtButton._isPointerEnter)
                    {
                        this.threatValueText.text = Localization.Translate("核心被毁");
                    }
                }
            }

            if (__threat_ratio > 1f)
            {
                __threat_ratio = 1f;
            }
            else if (__threat_ratio < 0f)
            {
                __threat_ratio = 0f;
            }

            var __threat_clip = -130f + Mathf.Round(__threat_ratio * 100f);
            if (Mathf.Abs(this.threatBar.rectTransform.anchoredPosition.x - __threat_clip) > 0.5f)
            {
                this.threatBar.rectTransform.anchoredPosition = new Vector2(__threat_clip, this.threatBar.rectTransform.anchoredPosition.y);
            }

            // A hive's location is blank inside its own star system; elsewhere it is the star name
            // with the same fixed-name substitution, never a planet name.
            if(starData != this.targetHive.starData)
            {
                var __correctName = this.targetHive.starData.displayName;
                if (__correctName.Equals("太阳"))
                {
                    __correctName = "太阳系";
                }
                else if (__correctName.Equals("Sol"))
                {
                    __correctName = "Solar System";
                }
                else if (__correctName.Equals("Sun"))
                {
                    __correctName = "Solar System";
                }
                this.locationText.text = __correctName;
            }
            else
            {
                this.locationText.text = "";
            }

            // Same even-width rounding and half-unit threshold as for bases.
            var __loc_txt_width = Mathf.Round((this.locationText.preferredWidth + 0.5f) / 2f) * 2f;
            if (Mathf.Abs(__loc_txt_width - this.locationText.rectTransform.sizeDelta.x) > 0.5f)
            {
                this.locationText.rectTransform.sizeDelta = new Vector2(__loc_txt_width, this.locationText.rectTransform.sizeDelta.y);
            }

            if (this.expButton._isPointerEnter)
            {
                this.expButton.tips.tipText = string.Format(Localization.Translate("经验值数值"), this.targetHive.evolve.level, this.targetHive.evolve.expf, EvolveData.levelExps[this.targetHive.evolve.level]);
                this.expButton.UpdateTip();
            }
        }
    }
    /// <summary>
    /// Neutral theme; showThreatBar false hides the bar for NoThreat and Passive. The icon frame is
    /// hidden and its color is left untouched.
    /// </summary>
    private void SetColorTheme0(bool showThreatBar)
    {
        this.threatBar.gameObject.SetActive(showThreatBar);
        this.threatBarFull.gameObject.SetActive(false);
        this.iconFrameImage.gameObject.SetActive(false);
        // The background color serves as the marker for the applied theme: the other colors are
        // rewritten only when it differs, so a change to one of them alone is not caught.
        if (this.bgImage.color != this.monitor.bgColor0)
        {
            this.bgImage.color = this.monitor.bgColor0;
            this.frameImage.color = this.monitor.frameColor0;
            this.frameTintImage.color = this.monitor.frametColor0;
            this.threatBar.color = this.monitor.tbarColor0;
            this.iconImage.color = this.monitor.iconColor0;
            this.iconTintImage.color = this.monitor.icontColor0;
        }
    }

    /// <summary>
    /// Warning theme for ratios from 0.8005; shows the bar and the icon frame.
    /// </summary>
    private void SetColorTheme1()
    {
        this.threatBar.gameObject.SetActive(true);
        this.threatBarFull.gameObject.SetActive(false);
        this.iconFrameImage.gameObject.SetActive(true);
        if (this.bgImage.color != this.monitor.bgColor1)
        {
            this.bgImage.color = this.monitor.bgColor1;
            this.frameImage.color = this.monitor.frameColor1;
            this.frameTintImage.color = this.monitor.frametColor1;
            this.threatBar.color = this.monitor.tbarColor1;
            this.iconImage.color = this.monitor.iconColor1;
            this.iconTintImage.color = this.monitor.icontColor1;
            this.iconFrameImage.color = this.monitor.iconfColor1;
        }
    }

    /// <summary>
    /// Used for a full threat meter and for a finished wave; same element visibility as theme 1,
    /// with its own colors.
    /// </summary>
    private void SetColorTheme2()
    {
        this.threatBar.gameObject.SetActive(true);
        this.threatBarFull.gameObject.SetActive(false);
        this.iconFrameImage.gameObject.SetActive(true);
        if (this.bgImage.color != this.monitor.bgColor2)
        {
            this.bgImage.color = this.monitor.bgColor2;
            this.frameImage.color = this.monitor.frameColor2;
            this.frameTintImage.color = this.monitor.frametColor2;
            this.threatBar.color = this.monitor.tbarColor2;
            this.iconImage.color = this.monitor.iconColor2;
            this.iconTintImage.color = this.monitor.icontColor2;
            this.iconFrameImage.color = this.monitor.iconfColor2;
        }
    }

    /// <summary>
    /// Assault theme: swaps the threat bar for the full bar and writes every color on each call,
    /// with no background check, leaving the hidden bar's color alone.
    /// </summary>
    private void SetColorTheme3()
    {
        this.bgImage.color = this.monitor.bgColor3;
        this.frameImage.color = this.monitor.frameColor3;
        this.frameTintImage.color = this.monitor.frametColor3;
        this.threatBar.gameObject.SetActive(false);
        this.threatBarFull.gameObject.SetActive(true);
        this.iconImage.color = this.monitor.iconColor3;
        this.iconTintImage.color = this.monitor.icontColor3;
        this.iconFrameImage.gameObject.SetActive(true);
        this.iconFrameImage.color = this.monitor.iconfColor3;
    }
    /// <summary>
    /// The target y is the group origin (bases and hives have separate origins) plus index times
    /// entryHeight. With immediate false, posy moves the fraction entryDamping of the remaining
    /// distance on each call; damping 0.2 from 0 toward 100 gives 20, then 36.
    /// </summary>
    public void UpdateTrans(bool immediate)
    {
        var __target_y = this.posy;
        if (this.targetBase != null)
        {
            __target_y = this.monitor.baseEntryYOrigin + this.index * this.monitor.entryHeight;
        }
        else if (this.targetHive != null)
        {
            __target_y = this.monitor.hiveEntryYOrigin + this.index * this.monitor.entryHeight;
        }
        else
        {
            // An entry with no target frees itself here instead of being placed.
            this._Free();
            return;
        }

        if (immediate)
        {
            this.posy = __target_y;
        }
        else
        {
            this.posy = this.posy * (1f - this.monitor.entryDamping) + __target_y * this.monitor.entryDamping;
        }

        // Rounded and negated because rows stack downward in the content; unless immediate is set,
        // the write is skipped when it would move less than half a unit.
        var __real_posy = -Mathf.Round(this.posy);
        if (immediate || Mathf.Abs(__real_posy - this.rectTrans.anchoredPosition.y) > 0.5f)
        {
            this.rectTrans.anchoredPosition = new Vector2(this.rectTrans.anchoredPosition.x, __real_posy);
        }
    }

    /// <summary>
    /// Toggles tracking on the monitor, then reads back the result: if the target is now untracked,
    /// the hover line is suppressed until the pointer leaves; otherwise it is re-enabled.
    /// </summary>
    private void OnEntryClick(int obj)
    {
        this.monitor.ToggleObjectTracking(this.data);
        if (!this.monitor.IsTrackingObject(this.data))
        {
            this._tmp_disable_hover_guide_line = true;
        }
        else
        {
            this._tmp_disable_hover_guide_line = false;
        }
    }
}
