/*
 * Runs the location panel beside the minimap: an editable name field, the player's position, and
 * the minimap render texture. _OnUpdate picks one of three layouts each frame: on a planet it
 * shows latitude and longitude, the hemisphere, and day or night information. Inside a star system
 * with no planet it shows longitude, latitude and distance relative to the local star. In deep
 * space it shows raw universe coordinates. Button4 flips isDisplayUPos, which swaps the first two
 * layouts for raw universe coordinates. Position text is written in place into reused fixed-layout
 * StringBuilders. When name editing ends, the text is stored as the planet's or star's
 * overrideName. The showingPlanetId and showingStarId values decide when the name field is
 * reloaded.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class UIPlanetGlobe : ManualBehaviour
{
    [SerializeField]
    public InputField nameInput;
    [SerializeField]
    public Text positionText1;
    [SerializeField]
    public Text positionText2;
    [SerializeField]
    public Text positionText3;
    [SerializeField]
    public Text positionText4;
    [SerializeField]
    public Text positionText5;
    [SerializeField]
    public Text positionText6;
    [SerializeField]
    public Sprite dayIcon;
    [SerializeField]
    public Sprite nightIcon;
    [SerializeField]
    public Sprite sunRiseIcon;
    [SerializeField]
    public Sprite sunSetIcon;
    [SerializeField]
    public Image sunIcon;
    [SerializeField]
    public Text geoInfoText;
    [SerializeField]
    public RectTransform planetGroup;
    [SerializeField]
    public RectTransform spaceGroup;
    [SerializeField]
    public RawImage minimap;
    [SerializeField]
    public RawImage spaceMinimap;
    [SerializeField]
    public Image spaceGeoImage;
    [SerializeField]
    public GameObject spaceCover;
    [SerializeField]
    public GameObject planetTextBorder;
    public UIMinimap3DControl minimapControl;
    /// <summary>
    /// Fixed-layout buffers: digit slots are overwritten in place at known character indices, and
    /// the rest of each template (degree and minute marks, line breaks) never changes.
    /// </summary>
    private StringBuilder posNumberText1;
    private StringBuilder posNumberText2;
    private StringBuilder posNumberText4;
    private StringBuilder posNumberText5;
    private StringBuilder posNumberText6;
    public Button buttonGlobe;
    public Button button1;
    public Button button2;
    public Button button3;
    public Button button4;
    /// <summary>
    /// When true, the planet and star layouts show truncated universe coordinates instead of
    /// angles. It is reset to false on open and flipped by button4.
    /// </summary>
    public bool isDisplayUPos;
    /// <summary>
    /// showingPlanetId 0 and showingStarId -1 mean "reload the name field on the next update".
    /// showingStarId 0 marks that the deep-space label is showing.
    /// </summary>
    private int showingPlanetId;
    private int showingStarId = -1;
    /// <summary>
    /// Focus state from the previous frame, used to notice the frame on which the name field gains
    /// focus.
    /// </summary>
    private bool nameInputFocused;
    /// <summary>
    /// Cached unlock state, so DistributeButtons runs only when the state changes.
    /// </summary>
    private bool dysonSphereSystemUnlocked;

    protected override void _OnCreate()
    {
        this.minimapControl._Create();
        this.minimap.enabled = false;
        // In posNumberText1, latitude degrees sit at index 0 (width 2), then comes "°\r\n", and
        // longitude degrees start at index 5 (width 3). posNumberText2 holds the two minute fields
        // at indexes 0 and 5.
        this.posNumberText1 = new StringBuilder("00°\r\n000°", 12);
        this.posNumberText2 = new StringBuilder("00′\r\n00′", 12);
        // In posNumberText4, the first row holds degrees at 0 (width 3). Index 6 is a single sign
        // slot, the second-row degrees sit at 7 (width 2), and the distance takes 7 characters
        // from index 12.
        this.posNumberText4 = new StringBuilder("000°\r\n 00°\r\n000.000", 24);
        this.posNumberText5 = new StringBuilder("00′\r\n00′\r\nAU", 16);
        // Three 10-character rows at indexes 0, 12 and 24, each separated by "\r\n".
        this.posNumberText6 = new StringBuilder("0000000000\r\n0000000000\r\n0000000000", 40);
    }

    protected override void _OnDestroy()
    {
        this.minimapControl._Destroy();
    }

    protected override bool _OnInit()
    {
        this.minimapControl._Init(data);
        // The button listeners are added here and removed in _OnFree, while the name field's
        // listener follows _OnRegEvent and _OnUnregEvent.
        this.buttonGlobe.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButtonGlobeClick));
        this.button1.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton1Click));
        this.button2.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton2Click));
        this.button3.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton3Click));
        this.button4.onClick.AddListener(new UnityEngine.Events.UnityAction(this.OnButton4Click));
        return true;
    }

    protected override void _OnFree()
    {
        // A new UnityAction over the same instance method compares equal to the one added in
        // _OnInit, so this removes that listener.
        this.buttonGlobe.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnButtonGlobeClick));
        this.button1.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnButton1Click));
        this.button2.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnButton2Click));
        this.button3.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnButton3Click));
        this.button4.onClick.RemoveListener(new UnityEngine.Events.UnityAction(this.OnButton4Click));
        this.minimapControl._Free();
    }

    protected override void _OnOpen()
    {
        // Resets the sentinels and blanks the name so the first update reloads it. The zero writes
        // below clear any coordinates left over from the last time the panel was open.
        this.showingPlanetId = 0;
        this.showingStarId = -1;
        this.nameInput.text = "";
        this.isDisplayUPos = false;
        StringBuilderUtility.WriteUInt(this.posNumberText1, 0, 2, 0u, 1, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText1, 5, 3, 0u, 1, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText2, 0, 2, 0u, 2, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText2, 5, 2, 0u, 2, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText4, 0, 3, 0u, 1, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText4, 7, 2, 0u, 1, ' ');
        StringBuilderUtility.WritePositiveFloat(this.posNumberText4, 12, 7, 0f, 3, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText5, 0, 2, 0u, 2, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText5, 5, 2, 0u, 2, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText6, 0, 10, 0u, 1, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText6, 12, 10, 0u, 1, ' ');
        StringBuilderUtility.WriteUInt(this.posNumberText6, 24, 10, 0u, 1, ' ');
        this.minimapControl._Open();
        // The render texture is read after minimapControl._Open, and both the planet and space
        // minimaps show the same texture.
        this.minimap.texture = this.minimapControl.renderTexture;
        this.minimap.enabled = true;
        this.spaceMinimap.texture = this.minimapControl.renderTexture;
        this.spaceMinimap.enabled = true;
        // Takes a snapshot of the unlock state so the button layout is right from the start.
        // _OnUpdate then watches it for changes.
        this.dysonSphereSystemUnlocked = GameMain.history.dysonSphereSystemUnlocked;
        this.DistributeButtons();
    }

    protected override void _OnClose()
    {
        this.minimapControl._Close();
        this.minimap.texture = null;
        this.minimap.enabled = false;
        this.spaceMinimap.texture = null;
        this.spaceMinimap.enabled = false;
        // Clearing the cached state means the next _OnOpen reads it again from history.
        this.dysonSphereSystemUnlocked = false;
        this.nameInputFocused = false;
    }

    protected override void _OnRegEvent()
    {
        this.nameInput.onEndEdit.AddListener(new UnityEngine.Events.UnityAction<string>(this.OnNameInputEndEdit));
    }

    protected override void _OnUnregEvent()
    {
        this.nameInput.onEndEdit.RemoveAllListeners();
    }

    protected override void _OnUpdate()
    {
        bool unlocked = GameMain.history.dysonSphereSystemUnlocked;
        if (this.dysonSphereSystemUnlocked != unlocked)
        {
            this.dysonSphereSystemUnlocked = unlocked;
            this.DistributeButtons();
        }
        if (!this.nameInputFocused && this.nameInput.isFocused)
        {
            this.showingPlanetId = 0;
            this.showingStarId = -1;
        }
        this.nameInputFocused = this.nameInput.isFocused;
        bool interactable = true;
        // While the player holds a movement key and is not typing, the name field is made
        // non-interactable.
        if (!this.nameInputFocused && (VFInput._moveLeft.pressing || VFInput._moveRight.pressing || VFInput._moveForward.pressing || VFInput._moveBackward.pressing))
        {
            interactable = false;
        }
        // The universe-position toggle is offered only when a local star exists, which covers both
        // the planet layout and the star layout.
        if (GameMain.localStar != null)
        {
            this.button4.gameObject.SetActive(true);
        }
        else
        {
            this.button4.gameObject.SetActive(false);
        }
        if (GameMain.localPlanet != null)
        {
            // Clearing the star sentinel means that leaving the planet for the star layout reloads
            // the star name.
            this.showingStarId = -1;
            this.nameInput.interactable = interactable;
            // The name is written only when the planet changes, so it does not overwrite what the
            // player is typing every frame.
            if (this.showingPlanetId != GameMain.localPlanet.id)
            {
                this.showingPlanetId = GameMain.localPlanet.id;
                this.nameInput.text = GameMain.localPlanet.displayName;
            }
            if (!this.isDisplayUPos)
            {
                this.planetGroup.gameObject.SetActive(true);
                this.planetTextBorder.SetActive(true);
                this.spaceGroup.gameObject.SetActive(false);
                this.positionText1.gameObject.SetActive(true);
                this.geoInfoText.gameObject.SetActive(true);
                Vector3 position = GameMain.mainPlayer.position;
                int latDeg;
                int latMin;
                int lonDeg;
                int lonMin;
                bool north;
                bool south;
                bool west;
                bool east;
                Maths.GetLatitudeLongitude(position, out latDeg, out latMin, out lonDeg, out lonMin, out north, out south, out west, out east);
                // When neither north nor south is set, the player is on the equator. When neither
                // east nor west is set, the player is on the meridian.
                bool onEquator = !north && !south;
                bool onMeridian = !east && !west;
                StringBuilderUtility.WriteUInt(this.posNumberText1, 0, 2, (uint)latDeg, 1, ' ');
                StringBuilderUtility.WriteUInt(this.posNumberText2, 0, 2, (uint)latMin, 2, ' ');
                StringBuilderUtility.WriteUInt(this.posNumberText1, 5, 3, (uint)lonDeg, 1, ' ');
                StringBuilderUtility.WriteUInt(this.posNumberText2, 5, 2, (uint)lonMin, 2, ' ');
                this.positionText1.text = this.posNumberText1.ToString();
                this.positionText2.text = this.posNumberText2.ToString();
                // Picks a direction label from the hemisphere flags. For example, north and east
                // together gives the first label. If the player is both on the equator and on the
                // meridian, no case matches and the label is left empty.
                if (north && east)
                {
                    this.positionText3.text = "北东".Translate();
                }
                else if (north && onMeridian)
                {
                    this.positionText3.text = "北".Translate();
                }
                else if (north && west)
                {
                    this.positionText3.text = "北西".Translate();
                }
                else if (onEquator && east)
                {
                    this.positionText3.text = "东".Translate();
                }
                else if (onEquator && west)
                {
                    this.positionText3.text = "西".Translate();
                }
                else if (south && east)
                {
                    this.positionText3.text = "南东".Translate();
                }
                else if (south && onMeridian)
                {
                    this.positionText3.text = "南".Translate();
                }
                else if (south && west)
                {
                    this.positionText3.text = "南西".Translate();
                }
                else
                {
                    this.positionText3.text = "";
                }
                // Geography is worked out only every 10th frame. Between those frames, the sun
                // icon and geography text keep their last values.
                if (Time.frameCount % 10 == 0)
                {
                    int season;
                    bool tropical;
                    bool polar;
                    float geoParam1;
                    float geoParam2;
                    int dayState;
                    float secondsToChange;
                    GameMain.localPlanet.GetLocalGeography(position, GameMain.gameTime, out season, out tropical, out polar, out geoParam1, out geoParam2, out dayState, out secondsToChange);
                    string zoneText = "";
                    string timeText = "";
                    // Polar regions are split by the sign of season. Otherwise, tropical comes
                    // first, and the rest is split by the sign of season into two hemisphere
                    // labels.
                    if (polar && season >= 0)
                    {
                        zoneText = "极昼".Translate() + "\r\n";
                    }
                    else if (polar && season < 0)
                    {
                        zoneText = "极夜".Translate() + "\r\n";
                    }
                    else if (tropical)
                    {
                        zoneText = "热带".Translate() + "\r\n";
                    }
                    else if (season >= 0)
                    {
                        zoneText = "夏季半球".Translate() + "\r\n";
                    }
                    else
                    {
                        zoneText = "冬季半球".Translate() + "\r\n";
                    }
                    // A non-negative dayState means day. Within 30 seconds of the next change, the
                    // icon switches to the sunset or sunrise one. For example, day with 20 s left
                    // shows sunSetIcon.
                    if (dayState >= 0)
                    {
                        this.sunIcon.sprite = ((secondsToChange > 30f) ? this.dayIcon : this.sunSetIcon);
                    }
                    else
                    {
                        this.sunIcon.sprite = ((secondsToChange > 30f) ? this.nightIcon : this.sunRiseIcon);
                    }
                    // A change less than 100000 seconds away is shown as a countdown. Anything
                    // further is treated as permanent day or night, and its zone text replaces the
                    // one chosen above. For example, 250000 s with dayState 1 gives the
                    // permanent-day text.
                    if (secondsToChange < 100000f)
                    {
                        timeText = string.Format("格式秒".Translate(), secondsToChange);
                    }
                    else if (dayState >= 0)
                    {
                        timeText = string.Format("永昼".Translate(), Array.Empty<object>());
                        zoneText = "热带".Translate() + "\r\n";
                    }
                    else
                    {
                        timeText = string.Format("永夜".Translate(), Array.Empty<object>());
                        zoneText = "寒带".Translate() + "\r\n";
                    }
                    this.geoInfoText.text = zoneText + timeText;
                }
            }
            else
            {
                // Universe-coordinate mode on a planet: both groups are shown, but only
                // positionText6 stays visible, and the geography and angle texts are hidden.
                this.planetGroup.gameObject.SetActive(true);
                this.spaceGroup.gameObject.SetActive(true);
                this.geoInfoText.gameObject.SetActive(false);
                this.positionText1.gameObject.SetActive(false);
                this.positionText4.gameObject.SetActive(false);
                this.positionText6.gameObject.SetActive(true);
                this.spaceGeoImage.enabled = false;
                this.spaceCover.SetActive(false);
                this.planetTextBorder.SetActive(false);
                VectorLF3 planetUPos = GameMain.mainPlayer.uPosition;
                // The casts truncate toward zero, so x = -1234.9 is shown as -1234.
                int planetX = (int)planetUPos.x;
                int planetY = (int)planetUPos.y;
                int planetZ = (int)planetUPos.z;
                StringBuilderUtility.WriteSignedInt(this.posNumberText6, 0, 10, planetX, 1, ' ');
                StringBuilderUtility.WriteSignedInt(this.posNumberText6, 12, 10, planetY, 1, ' ');
                StringBuilderUtility.WriteSignedInt(this.posNumberText6, 24, 10, planetZ, 1, ' ');
                this.positionText6.text = this.posNumberText6.ToString();
            }
            // The minimap is updated only in the planet layout, and the space minimap is hidden
            // there. The return skips all of the space-layout code below.
            this.minimapControl._Update();
            this.spaceMinimap.gameObject.SetActive(false);
            return;
        }
        this.planetGroup.gameObject.SetActive(false);
        this.spaceGroup.gameObject.SetActive(true);
        this.spaceMinimap.gameObject.SetActive(true);
        this.spaceCover.gameObject.SetActive(true);
        this.spaceGeoImage.enabled = true;
        // Leaving the planet resets showingPlanetId, so landing again reloads the planet name. The
        // planet texts are blanked as well.
        this.showingPlanetId = 0;
        this.positionText1.text = "";
        this.positionText2.text = "";
        this.positionText3.text = "";
        if (GameMain.localStar != null)
        {
            if (!this.button4.gameObject.activeSelf)
            {
                this.button4.gameObject.SetActive(true);
            }
            this.nameInput.interactable = interactable;
            // The star name is written once per star change. When the field is focused it gets the
            // bare display name. Otherwise it gets a label: three specific display names map to
            // fixed labels, and any other name gets the translated suffix appended.
            if (this.showingStarId != GameMain.localStar.id)
            {
                this.showingStarId = GameMain.localStar.id;
                if (this.nameInputFocused)
                {
                    this.nameInput.text = GameMain.localStar.displayName;
                }
                else
                {
                    string text = GameMain.localStar.displayName;
                    if (text.Equals("太阳"))
                    {
                        this.nameInput.text = "太阳系";
                    }
                    else if (text.Equals("Sol"))
                    {
                        this.nameInput.text = "Solar System";
                    }
                    else if (text.Equals("Sun"))
                    {
                        this.nameInput.text = "Solar System";
                    }
                    else
                    {
                        this.nameInput.text = GameMain.localStar.displayName + "空格行星系".Translate();
                    }
                }
            }
            if (!this.isDisplayUPos)
            {
                this.positionText4.gameObject.SetActive(true);
                this.positionText6.gameObject.SetActive(false);
                int latDeg;
                int latMin;
                int lonDeg;
                int lonMin;
                double distance;
                bool above;
                bool below;
                // Angles are taken from the player's position relative to the local star. The
                // distance is divided by 40000 before it is written with three decimals, so a
                // distance of 60000 is shown as 1.500.
                Maths.GetLatitudeLongitudeSpace(GameMain.mainPlayer.uPosition - GameMain.localStar.uPosition, out latDeg, out latMin, out lonDeg, out lonMin, out distance, out above, out below);
                distance /= 40000.0;
                // In this layout, longitude takes the first rows of posNumberText4 and
                // posNumberText5, and latitude takes the second rows. This is the opposite order
                // to the planet layout.
                StringBuilderUtility.WriteUInt(this.posNumberText4, 7, 2, (uint)latDeg, 2, ' ');
                StringBuilderUtility.WriteUInt(this.posNumberText5, 5, 2, (uint)latMin, 2, ' ');
                StringBuilderUtility.WriteUInt(this.posNumberText4, 0, 3, (uint)lonDeg, 1, ' ');
                StringBuilderUtility.WriteUInt(this.posNumberText5, 0, 2, (uint)lonMin, 2, ' ');
                StringBuilderUtility.WritePositiveFloat(this.posNumberText4, 12, 7, (float)distance, 3, ' ');
                // Index 6 is the sign slot in front of the latitude degrees: '+' when above, '-'
                // when below, and a space when neither flag is set.
                if (above)
                {
                    this.posNumberText4[6] = '+';
                }
                else if (below)
                {
                    this.posNumberText4[6] = '-';
                }
                else
                {
                    this.posNumberText4[6] = ' ';
                }
                this.positionText4.text = this.posNumberText4.ToString();
                this.positionText5.text = this.posNumberText5.ToString();
                return;
            }
            // Universe-coordinate mode inside a star system, using the same three-row buffer as
            // the planet and deep-space cases.
            this.positionText4.gameObject.SetActive(false);
            this.positionText6.gameObject.SetActive(true);
            VectorLF3 starUPos = GameMain.mainPlayer.uPosition;
            int starX = (int)starUPos.x;
            int starY = (int)starUPos.y;
            int starZ = (int)starUPos.z;
            StringBuilderUtility.WriteSignedInt(this.posNumberText6, 0, 10, starX, 1, ' ');
            StringBuilderUtility.WriteSignedInt(this.posNumberText6, 12, 10, starY, 1, ' ');
            StringBuilderUtility.WriteSignedInt(this.posNumberText6, 24, 10, starZ, 1, ' ');
            this.positionText6.text = this.posNumberText6.ToString();
            return;
        }
        this.positionText4.gameObject.SetActive(false);
        this.positionText6.gameObject.SetActive(true);
        // In deep space the name field cannot be edited. The label is written once, and
        // showingStarId 0 records that it is showing, so entering any star with a different id
        // reloads the name.
        this.nameInput.interactable = false;
        if (this.showingStarId != 0)
        {
            this.showingStarId = 0;
            this.nameInput.text = "外太空".Translate();
        }
        VectorLF3 spaceUPos = GameMain.mainPlayer.uPosition;
        int spaceX = (int)spaceUPos.x;
        int spaceY = (int)spaceUPos.y;
        int spaceZ = (int)spaceUPos.z;
        StringBuilderUtility.WriteSignedInt(this.posNumberText6, 0, 10, spaceX, 1, ' ');
        StringBuilderUtility.WriteSignedInt(this.posNumberText6, 12, 10, spaceY, 1, ' ');
        StringBuilderUtility.WriteSignedInt(this.posNumberText6, 24, 10, spaceZ, 1, ' ');
        this.positionText6.text = this.posNumberText6.ToString();
    }

    protected override void _OnLateUpdate()
    {
        this.minimapControl._LateUpdate();
    }

    public void OnButtonGlobeClick()
    {
        // The globe button and buttons 1 and 2 open panels through the shared UIGame.
        UIRoot.instance.uiGame.On_M_Switch();
    }

    public void OnButton1Click()
    {
        UIRoot.instance.uiGame.On_Y_Switch();
    }

    public void OnButton2Click()
    {
        UIRoot.instance.uiGame.On_V_Switch();
    }

    public void OnButton3Click()
    {
    }

    public void OnButton4Click()
    {
        // Read by _OnUpdate on the next frame to pick between the angle layout and the coordinate
        // layout.
        this.isDisplayUPos = !this.isDisplayUPos;
    }

    public void DistributeButtons()
    {
        // Button1 is shown only when the system is unlocked, and button2 sits at x 123 in that
        // case and at x 75 otherwise.
        this.button1.gameObject.SetActive(this.dysonSphereSystemUnlocked);
        ((RectTransform)this.button2.transform).anchoredPosition = (this.dysonSphereSystemUnlocked ? new Vector2(123f, 3f) : new Vector2(75f, 3f));
    }

    private void OnNameInputEndEdit(string str)
    {
        // A local planet takes priority over the local star. The text is read from the field
        // itself, not from the str argument.
        if (GameMain.localPlanet != null)
        {
            string text = this.nameInput.text;
            text = text.Trim();
            // An empty name, or one equal to the base name, clears overrideName. Only a real
            // custom planet name is passed on to the scenario.
            if (string.IsNullOrEmpty(text))
            {
                GameMain.localPlanet.overrideName = "";
            }
            else if (string.Equals(text, GameMain.localPlanet.name))
            {
                GameMain.localPlanet.overrideName = "";
            }
            else
            {
                GameMain.localPlanet.overrideName = text;
                if (GameMain.gameScenario != null)
                {
                    GameMain.gameScenario.NotifyOnPlanetNameChange();
                }
            }
            GameMain.localPlanet.NotifyOnDisplayNameChange();
            GameMain.galaxy.NotifyAstroNameChange();
        }
        else if (GameMain.localStar != null)
        {
            string starText = this.nameInput.text;
            // Removes the translated suffix that the unfocused label adds. For example, the name
            // plus the suffix, then trimmed, gives back just the name.
            starText = starText.Replace("空格行星系".Translate(), "");
            starText = starText.Trim();
            if (string.IsNullOrEmpty(starText))
            {
                GameMain.localStar.overrideName = "";
            }
            else if (string.Equals(starText, GameMain.localStar.name))
            {
                GameMain.localStar.overrideName = "";
            }
            else
            {
                GameMain.localStar.overrideName = starText;
            }
            GameMain.localStar.NotifyOnDisplayNameChange();
            GameMain.galaxy.NotifyAstroNameChange();
        }
        // Resetting the sentinels makes the next update reload the field from the changed display
        // name. In deep space neither branch runs, but showingStarId -1 still makes the deep-space
        // label be rewritten.
        this.showingPlanetId = 0;
        this.showingStarId = -1;
    }
}
