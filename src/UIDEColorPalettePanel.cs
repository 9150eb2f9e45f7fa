/*
 * Runs an HSV color picker with a hue ring, a triangle that rotates with the hue, hue, saturation
 * and value sliders, numeric H/S/V fields and a hex field. The picked color lives in two places
 * that are kept in step: `_color` holds byte RGBA, and `hsva_tmp` holds integer H 0–360 and S, V,
 * A 0–100. Every input path writes one of the two and derives the other, then calls
 * `OnRGBAChanged`, which redraws fields, tints and handle positions. `_OnUpdate` runs each frame.
 * It reads the typed fields, picks a drag target on mouse press via `CheckMouseIn`, applies the
 * drag, parses the hex field, and pushes the color to the editor's brush or toolbox.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class UIDEColorPalettePanel : ManualBehaviour
{
	/// <summary>
	/// Signature of `onResponse`. `_OnUpdate` calls it every frame with `target` and `index`,
	/// whether or not the color changed.
	/// </summary>
	public delegate void DResponse(object _tar, int _idx);

	/// <summary>
	/// Upper bounds of the integer channels in `hsva_tmp`. The code clamps and scales by the
	/// literal numbers, not by these names.
	/// </summary>
	public const int HUE_MAX_SIZE = 360;

	public const int SATURATION_MAX_SIZE = 100;

	public const int VALUE_MAX_SIZE = 100;

	public const int ALPHA_MAX_SIZE = 100;

	/// <summary>
	/// 0.82421875 in `CheckMouseIn` equals 1 − 45/256, and 22.5/256 in `MoveHueCircleBarFromHSVA`
	/// is half of 45/256; 256 is half of this radius.
	/// </summary>
	private const int HUE_CIRCLE_RADIUS = 512;

	private const int HUE_CIRCLE_THICKNESS = 45;

	/// <summary>
	/// These three factors appear as literals in `CheckMouseIn` and `MovePaletteBarFromHSVA`. They
	/// place the triangle's vertices as fractions of the fixed palette rect's width.
	/// </summary>
	private const float LEFT_MARGIN_MULTIPLE = 0.2578125f;

	private const float SIDE_LENGTH_MULTIPLE = 0.1796875f;

	private const float RIGHT_POINT_MULTIPLE = 0.96875f;

	[SerializeField]
	public UIDysonEditor editor;

	[SerializeField]
	public RectTransform rectTrans;

	[SerializeField]
	public Text titleText;

	[SerializeField]
	public TranslucentImage bgImage;

	[SerializeField]
	public UIButton eyedropper;

	[SerializeField]
	public Image hueCircleBar;

	[SerializeField]
	public Image paletteBar;

	[SerializeField]
	public Image finalColorImage;

	[SerializeField]
	public Image finalColorDot;

	[SerializeField]
	public Image paletteHueImage;

	[SerializeField]
	public Image SHueImage;

	[SerializeField]
	public Image SValueImage;

	[SerializeField]
	public Image VHueImage;

	[SerializeField]
	public Image HFloorImage;

	[SerializeField]
	public Image SFloorImage;

	[SerializeField]
	public Image VFloorImage;

	[SerializeField]
	public Text HText;

	[SerializeField]
	public Text SText;

	[SerializeField]
	public Text VText;

	[SerializeField]
	public InputField HInputField;

	[SerializeField]
	public InputField SInputField;

	[SerializeField]
	public InputField VInputField;

	[SerializeField]
	public InputField hexaDecInputField;

	[SerializeField]
	public UIButton paletteBarUIButton;

	[SerializeField]
	public UIButton HUIButton;

	[SerializeField]
	public UIButton SUIButton;

	[SerializeField]
	public UIButton VUIButton;

	[SerializeField]
	public RectTransform hueCircleRectTrans;

	[SerializeField]
	public RectTransform paletteRectTrans;

	[SerializeField]
	public RectTransform HImageRectTrans;

	[SerializeField]
	public RectTransform SImageRectTrans;

	[SerializeField]
	public RectTransform VImageRectTrans;

	[SerializeField]
	public RectTransform hueCircleBarRectTrans;

	[SerializeField]
	public RectTransform paletteBarRectTrans;

	[SerializeField]
	public RectTransform HBarRectTrans;

	[SerializeField]
	public RectTransform SBarRectTrans;

	[SerializeField]
	public RectTransform VBarRectTrans;

	[SerializeField]
	public RectTransform paletteFixedTrans;

	[SerializeField]
	public Color lightColor;

	[SerializeField]
	public Color darkColor;

	[SerializeField]
	public Color oriTextColor;

	[SerializeField]
	public Color changingTextColor;

	[SerializeField]
	public Color oriImageColor;

	[SerializeField]
	public Color changingImageColor;

	/// <summary>
	/// When true, the hex field takes 8 digits instead of 6, and the two alpha digits are shown
	/// last.
	/// </summary>
	public bool hasAlpha;

	/// <summary>
	/// When true, the brush paint color is read on open and overwritten every frame. When false,
	/// each change is sent to the toolbox instead.
	/// </summary>
	public bool syncBrush;

	/// <summary>
	/// Canonical color as bytes. Writers that change it directly must also refresh `hsva_tmp` and
	/// call `OnRGBAChanged`.
	/// </summary>
	private Color32 _color;

	/// <summary>
	/// Integer HSVA: x is hue in degrees 0–360; y, z and w are saturation, value and alpha in
	/// percent.
	/// </summary>
	private IntVector4 hsva_tmp;

	private Vector2 mousePos;

	private Camera worldCam;

	/// <summary>
	/// Last full-length hex text. The hex field falls back to it when a commit has the wrong number
	/// of digits.
	/// </summary>
	private string lastEndEditStr;

	public DResponse onResponse;

	public object target;

	public int index;

	/// <summary>
	/// Screen position and time of the last right-button press, used to treat a short tap as a
	/// close request.
	/// </summary>
	private Vector2 rightClickPos = Vector2.zero;

	private double rightClickTime;

	/// <summary>
	/// Screen position of the hue ring's centre, recorded on mouse press so that later drag frames
	/// measure angles from it.
	/// </summary>
	private Vector2 hCircleSPos;

	/// <summary>
	/// Despite the names, after `CheckMouseIn` these three hold triangle vertices in
	/// `paletteFixedTrans` local space, not screen space.
	/// </summary>
	private Vector2 paletteTopSPos;

	private Vector2 paletteBottomSPos;

	private Vector2 paletteRightSPos;

	private Vector2 HImageMinSPos;

	private Vector2 HImageMaxSPos;

	private Vector2 SImageMinSPos;

	private Vector2 SImageMaxSPos;

	private Vector2 VImageMinSPos;

	private Vector2 VImageMaxSPos;

	/// <summary>
	/// At most one of these five is true. `CheckMouseIn` sets them on press, and `_OnUpdate` clears
	/// them all when the left button is up.
	/// </summary>
	private bool hueCircleOnClick;

	private bool paletteOnClick;

	private bool HImageOnClick;

	private bool SImageOnClick;

	private bool VImageOnClick;

	/// <summary>
	/// Set when the hex field finishes editing. While set, `RefreshAll` leaves the hex text alone
	/// so the typed value is not overwritten before `_OnUpdate` parses it.
	/// </summary>
	private bool hexaDecEndEdit;

	private Color col_tmp;

	/// <summary>
	/// Reading returns the stored bytes converted back to floats, so a value read back can differ
	/// slightly from the value assigned.
	/// </summary>
	public Color color
	{
		get
		{
			return _color;
		}
		set
		{
			// Each channel is clamped to 0–1 first, so the byte conversion below cannot wrap; for
			// example, r = 1.3 becomes 255, not an overflowed byte.
			if (value.r < 0f)
			{
				value.r = 0f;
			}
			else if (value.r > 1f)
			{
				value.r = 1f;
			}
			if (value.g < 0f)
			{
				value.g = 0f;
			}
			else if (value.g > 1f)
			{
				value.g = 1f;
			}
			if (value.b < 0f)
			{
				value.b = 0f;
			}
			else if (value.b > 1f)
			{
				value.b = 1f;
			}
			if (value.a < 0f)
			{
				value.a = 0f;
			}
			else if (value.a > 1f)
			{
				value.a = 1f;
			}
			// Adding 0.5 before truncating rounds to nearest. For example, 0.5 × 255 = 127.5, plus
			// 0.5 gives 128.
			Color32 color = new Color32((byte)(value.r * 255f + 0.5f), (byte)(value.g * 255f + 0.5f), (byte)(value.b * 255f + 0.5f), (byte)(value.a * 255f + 0.5f));
			// HSVA is recomputed and the UI refreshed only when a byte actually changes. Setting
			// an equal color therefore does nothing, which is why `_OnOpen` refreshes explicitly
			// afterward.
			if (color.r != _color.r || color.g != _color.g || color.b != _color.b || color.a != _color.a)
			{
				_color = color;
				float h = 0f;
				float s = 0f;
				float v = 0f;
				Color.RGBToHSV(value, out h, out s, out v);
				// Hue in 0–1 becomes whole degrees and S, V and A become whole percent. For
				// example, h = 0.5 gives 180 and s = 0.333 gives 33.
				hsva_tmp = new IntVector4((int)(h * 360f + 0.5f), (int)(s * 100f + 0.5f), (int)(v * 100f + 0.5f), (int)(value.a * 100f + 0.5f));
				OnRGBAChanged();
			}
		}
	}

	/// <summary>
	/// Assigning goes through the float setter, so the same clamping, change check and refresh
	/// apply.
	/// </summary>
	public Color32 color32
	{
		get
		{
			return _color;
		}
		set
		{
			color = value;
		}
	}

	public Color backgroundColor
	{
		set
		{
			bgImage.color = value;
		}
	}

	protected override void _OnCreate()
	{
	}

	protected override void _OnRegEvent()
	{
		eyedropper.onClick += OnEyedropperClick;
	}

	protected override void _OnUnregEvent()
	{
		eyedropper.onClick -= OnEyedropperClick;
	}

	/// <summary>
	/// Resets drag state, subscribes the hex listener and loads the starting color. `_OnClose`
	/// removes the listener, so each open adds it once.
	/// </summary>
	protected override void _OnOpen()
	{
		hueCircleOnClick = false;
		paletteOnClick = false;
		HImageOnClick = false;
		SImageOnClick = false;
		VImageOnClick = false;
		hexaDecEndEdit = false;
		hexaDecInputField.onEndEdit.AddListener(OnHexaDecimalEndEdit);
		// 6 digits for RRGGBB, 8 when alpha is included. `_OnUpdate` compares the filtered digit
		// count against this limit before parsing.
		hexaDecInputField.characterLimit = ((!hasAlpha) ? 6 : 8);
		eyedropper.gameObject.SetActive(editor.brushMode == UIDysonEditor.EBrushMode.Paint);
		worldCam = editor.uiCamera;
		if (syncBrush)
		{
			color32 = editor.brush_paint.paint;
		}
		else
		{
			color32 = new Color32(byte.MaxValue, byte.MaxValue, byte.MaxValue, byte.MaxValue);
		}
		// Needed because the `color32` setter skips the refresh when the bytes match. After
		// `_OnClose` left white, opening again with white would otherwise show stale handles.
		OnRGBAChanged();
		SetUIColors();
	}

	/// <summary>
	/// Returns the panel to white, with (0, 0, 100, 100) in HSVA, and drops the callback, target
	/// and eyedropper mode so the next open starts fresh.
	/// </summary>
	protected override void _OnClose()
	{
		_color = Color.white;
		hueCircleOnClick = false;
		paletteOnClick = false;
		HImageOnClick = false;
		SImageOnClick = false;
		VImageOnClick = false;
		hexaDecEndEdit = false;
		hCircleSPos = Vector2.zero;
		hexaDecInputField.onEndEdit.RemoveListener(OnHexaDecimalEndEdit);
		hsva_tmp = new IntVector4(0, 0, 100, 100);
		worldCam = null;
		OnRGBAChanged();
		SetUIColors();
		onResponse = null;
		target = null;
		index = 0;
		editor.brush_paint.pickColorMode = false;
	}

	/// <summary>
	/// Per-frame order matters. Typed H/S/V values are applied first, then the drag target is
	/// chosen and dragged, then the hex field is handled, and finally the result is published to
	/// the preview, brush and callback.
	/// </summary>
	protected override void _OnUpdate()
	{
		float h = 0f;
		float s = 0f;
		float v = 0f;
		int num = 0;
		bool flag = false;
		// A field that does not parse as an integer is left untouched. A parsed value is clamped
		// and written back; for example, typing 400 in H shows 360.
		if (StringConversion.ToInt(HInputField.text, out num))
		{
			num = Mathf.Clamp(num, 0, 360);
			HInputField.text = num.ToString();
			if (hsva_tmp.x != num)
			{
				flag = true;
				hsva_tmp.x = num;
			}
		}
		if (StringConversion.ToInt(SInputField.text, out num))
		{
			num = Mathf.Clamp(num, 0, 100);
			SInputField.text = num.ToString();
			if (hsva_tmp.y != num)
			{
				flag = true;
				hsva_tmp.y = num;
			}
		}
		if (StringConversion.ToInt(VInputField.text, out num))
		{
			num = Mathf.Clamp(num, 0, 100);
			VInputField.text = num.ToString();
			if (hsva_tmp.z != num)
			{
				flag = true;
				hsva_tmp.z = num;
			}
		}
		// Rebuilds the color from HSVA on every frame, but `_color` is only replaced when a field
		// changed it; otherwise RGB would drift from rounding.
		Color hsv = Color.HSVToRGB((float)hsva_tmp.x / 360f, (float)hsva_tmp.y / 100f, (float)hsva_tmp.z / 100f);
		hsv.a = (float)hsva_tmp.w / 100f;
		Color32 color = new Color32((byte)(hsv.r * 255f + 0.5f), (byte)(hsv.g * 255f + 0.5f), (byte)(hsv.b * 255f + 0.5f), (byte)(hsv.a * 255f + 0.5f));
		if (flag)
		{
			_color = color;
			OnRGBAChanged();
			if (!syncBrush)
			{
				editor.controlPanel.toolbox.OnColorChange(color32);
			}
		}
		// The drag target is chosen only on the frame the button goes down. Later frames keep it
		// even if the pointer leaves the widget.
		if (Input.GetKeyDown(KeyCode.Mouse0))
		{
			mousePos = Input.mousePosition;
			CheckMouseIn();
			SetUIColors();
		}
		// Pressing the triangle's handle always selects palette dragging and cancels ring
		// dragging, whatever the hit test chose.
		if (paletteBarUIButton._isPointerDown)
		{
			paletteOnClick = true;
			hueCircleOnClick = false;
		}
		// The if-chain runs at most one drag handler per frame, in the same priority order as
		// `CheckMouseIn`.
		if (Input.GetKey(KeyCode.Mouse0))
		{
			mousePos = Input.mousePosition;
			if (hueCircleOnClick)
			{
				HueCircleBarChangeHSVA();
			}
			else if (paletteOnClick)
			{
				PaletteBarChangeHSVA();
			}
			else if (HImageOnClick)
			{
				HColorBarChangeHSVA();
			}
			else if (SImageOnClick)
			{
				SColorBarChangeHSVA();
			}
			else if (VImageOnClick)
			{
				VColorBarChangeHSVA();
			}
		}
		else
		{
			// Button released: end any drag so the next press must hit-test again.
			hueCircleOnClick = false;
			paletteOnClick = false;
			HImageOnClick = false;
			SImageOnClick = false;
			VImageOnClick = false;
		}
		// Keeps only hex digits from the current text. For example, "#ff 00aa" becomes "FF00AA".
		string text = hexaDecInputField.text.ToUpper();
		string value = "";
		string text2 = text;
		foreach (char c in text2)
		{
			string input = c.ToString();
			if (Regex.IsMatch(input, "(?i)^[0-9A-F]+$"))
			{
				value += input;
			}
		}
		// When editing has ended, the text is parsed only if it has exactly the limit's number of
		// digits. Otherwise the last good string is put back and parsed on a later frame, because
		// the flag stays set.
		if (hexaDecEndEdit)
		{
			if (value.Length == hexaDecInputField.characterLimit)
			{
				// Moves the last two digits to the front. For example, "11223344" becomes
				// "#44112233"; this reverses the rearrangement in `RefreshAll`.
				if (hasAlpha)
				{
					value = "#" + value.Substring(6, 2) + value.Substring(0, 6);
				}
				else
				{
					value = "#" + value;
				}
				// Parses straight into `_color`. HSVA is then rebuilt from it, and the flag is
				// cleared only after the refresh, so the typed text is not reformatted.
				if (StringConversion.ToColor32(value, out _color))
				{
					Color color2 = _color;
					Color.RGBToHSV(color2, out h, out s, out v);
					hsva_tmp = (IntVector4)new Vector4((int)(h * 360f + 0.5f), (int)(s * 100f + 0.5f), (int)(v * 100f + 0.5f), (int)(color2.a * 100f + 0.5f));
					OnRGBAChanged();
					if (!syncBrush)
					{
						editor.controlPanel.toolbox.OnColorChange(color32);
					}
					hexaDecEndEdit = false;
				}
			}
			else
			{
				hexaDecInputField.text = lastEndEditStr;
			}
		}
		else
		{
			// Not committing: writes the filtered digits back each frame, so non-hex characters
			// vanish as they are typed.
			hexaDecInputField.text = value;
		}
		eyedropper.gameObject.SetActive(editor.brushMode == UIDysonEditor.EBrushMode.Paint);
		eyedropper.highlighted = editor.brush_paint.pickColorMode;
		// The preview dot, preview image and synced brush get the color with alpha forced to 1.
		Color color3 = this.color;
		color3.a = 1f;
		finalColorDot.color = color3;
		finalColorImage.color = color3;
		if (syncBrush)
		{
			editor.brush_paint.paint = color3;
		}
		if (onResponse != null)
		{
			onResponse(target, index);
		}
		if (Input.GetMouseButtonDown(1))
		{
			rightClickPos = Input.mousePosition;
			rightClickTime = GlobalObject.timeSinceStart;
		}
		if (!Input.GetMouseButtonUp(1))
		{
			return;
		}
		// A right click counts as a close only when press and release are within 5 pixels and
		// under 0.3 seconds. For example, a 2-pixel, 0.1-second click closes the panel, while a
		// drag does not.
		if (((Vector2)Input.mousePosition - rightClickPos).magnitude < 5f && GlobalObject.timeSinceStart - rightClickTime < 0.3)
		{
			_Close();
		}
	}

	/// <summary>
	/// Hit-tests the mouse press against the ring, the triangle, then the H, S and V sliders. The
	/// first hit wins and the later tests are skipped. It also stores the screen and local anchor
	/// points that the drag handlers use.
	/// </summary>
	public void CheckMouseIn()
	{
		hueCircleOnClick = false;
		paletteOnClick = false;
		HImageOnClick = false;
		SImageOnClick = false;
		VImageOnClick = false;
		// The ring's centre in screen space. `HueCircleBarChangeHSVA` reuses it for the whole
		// drag.
		hCircleSPos = UIRoot.WorldToScreenPoint(hueCircleRectTrans.position);
		float x = mousePos.x;
		float y = mousePos.y;
		float num = hCircleSPos.x - x;
		float num2 = hCircleSPos.y - y;
		float num3 = num * num + num2 * num2;
		float num4 = 0.82421875f;
		Vector3 worldPoint = hueCircleRectTrans.TransformPoint(hueCircleRectTrans.rect.min);
		Vector3 worldPoint2 = hueCircleRectTrans.TransformPoint(hueCircleRectTrans.rect.max);
		Vector2 vector = UIRoot.WorldToScreenPoint(worldPoint);
		// The outer radius is half the ring rect's screen width, and the inner radius is that
		// times 0.82421875. For example, a 200-pixel-wide ring accepts distances from about 82.4
		// to 100 pixels.
		float num5 = (UIRoot.WorldToScreenPoint(worldPoint2).x - vector.x) * 0.5f;
		float num6 = num5 * num4;
		hueCircleOnClick = num3 <= num5 * num5 && num3 >= num6 * num6;
		if (hueCircleOnClick)
		{
			return;
		}
		worldPoint = paletteFixedTrans.TransformPoint(paletteFixedTrans.rect.min);
		worldPoint2 = paletteFixedTrans.TransformPoint(paletteFixedTrans.rect.max);
		vector = UIRoot.WorldToScreenPoint(worldPoint);
		Vector2 vector2 = UIRoot.WorldToScreenPoint(worldPoint2);
		float num7 = vector2.x - vector.x;
		// For fixed width w, the left edge sits at 0.2578125·w. Bottom and top are inset by
		// 0.1796875·w/2 from the rect's bottom and top. The right vertex is at 0.96875·w across
		// and w/2 above the bottom (half the width, not the height).
		float x2 = vector.x + 0.2578125f * num7;
		float y2 = vector.y + 0.1796875f * num7 * 0.5f;
		float y3 = vector2.y - 0.1796875f * num7 * 0.5f;
		paletteBottomSPos = new Vector2(x2, y2);
		paletteTopSPos = new Vector2(x2, y3);
		paletteRightSPos = new Vector2(num7 * 0.96875f + vector.x, num7 * 0.5f + vector.y);
		// Vertices are converted into the fixed rect's local space, but the mouse goes into the
		// rotating palette's space. This tests the pointer against the unrotated triangle after
		// undoing the hue rotation.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteBottomSPos, worldCam, out paletteBottomSPos);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteTopSPos, worldCam, out paletteTopSPos);
		RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteFixedTrans, paletteRightSPos, worldCam, out paletteRightSPos);
		Vector2 localPoint = Vector2.zero;
		RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteRectTrans, mousePos, worldCam, out localPoint);
		float x3 = localPoint.x;
		float y4 = localPoint.y;
		float num8 = paletteBottomSPos.x - x3;
		float num9 = paletteBottomSPos.y - y4;
		float num10 = paletteTopSPos.x - x3;
		float num11 = paletteTopSPos.y - y4;
		float num12 = paletteRightSPos.x - x3;
		float num13 = paletteRightSPos.y - y4;
		// Each term is a cross product of vectors from the pointer to two vertices. The pointer is
		// inside or on the edge exactly when all three have the same sign, which the pairwise
		// products ≥ 0 check.
		float num14 = num8 * num11 - num10 * num9;
		float num15 = num10 * num13 - num12 * num11;
		float num16 = num12 * num9 - num8 * num13;
		paletteOnClick = num14 * num15 >= 0f && num15 * num16 >= 0f && num16 * num14 >= 0f;
		if (paletteOnClick)
		{
			return;
		}
		worldPoint = HImageRectTrans.TransformPoint(HImageRectTrans.rect.min);
		worldPoint2 = HImageRectTrans.TransformPoint(HImageRectTrans.rect.max);
		HImageMinSPos = UIRoot.WorldToScreenPoint(worldPoint);
		HImageMaxSPos = UIRoot.WorldToScreenPoint(worldPoint2);
		// Zero padding: the slider rects are hit exactly at their screen-space bounds.
		float num17 = 0f;
		float num18 = 0f;
		HImageOnClick = x >= HImageMinSPos.x - num17 && x <= HImageMaxSPos.x + num17 && y >= HImageMinSPos.y - num18 && y <= HImageMaxSPos.y + num18;
		if (HImageOnClick)
		{
			return;
		}
		worldPoint = SImageRectTrans.TransformPoint(SImageRectTrans.rect.min);
		worldPoint2 = SImageRectTrans.TransformPoint(SImageRectTrans.rect.max);
		SImageMinSPos = UIRoot.WorldToScreenPoint(worldPoint);
		SImageMaxSPos = UIRoot.WorldToScreenPoint(worldPoint2);
		SImageOnClick = x >= SImageMinSPos.x - num17 && x <= SImageMaxSPos.x + num17 && y >= SImageMinSPos.y - num18 && y <= SImageMaxSPos.y + num18;
		if (SImageOnClick)
		{
			return;
		}
		worldPoint = VImageRectTrans.TransformPoint(VImageRectTrans.rect.min);
		worldPoint2 = VImageRectTrans.TransformPoint(VImageRectTrans.rect.max);
		VImageMinSPos = UIRoot.WorldToScreenPoint(worldPoint);
		VImageMaxSPos = UIRoot.WorldToScreenPoint(worldPoint2);
		VImageOnClick = x >= VImageMinSPos.x - num17 && x <= VImageMaxSPos.x + num17 && y >= VImageMinSPos.y - num18 && y <= VImageMaxSPos.y + num18;
	}

	/// <summary>
	/// Marks a commit for `_OnUpdate` to parse next frame. Text is remembered as the fallback only
	/// when it already has the full digit count.
	/// </summary>
	public void OnHexaDecimalEndEdit(string text)
	{
		hexaDecEndEdit = true;
		if (hexaDecInputField.text.Length == hexaDecInputField.characterLimit)
		{
			lastEndEditStr = text;
		}
	}

	/// <summary>
	/// Highlights the label, background and field text of whichever slider is being dragged. It
	/// also updates the button transitions from index 1 onward, leaving index 0 alone.
	/// </summary>
	public void SetUIColors()
	{
		if (HImageOnClick)
		{
			HFloorImage.color = changingImageColor;
			HText.color = changingTextColor;
			HInputField.textComponent.color = changingTextColor;
		}
		else
		{
			HFloorImage.color = oriImageColor;
			HText.color = oriTextColor;
			HInputField.textComponent.color = oriTextColor;
		}
		if (SImageOnClick)
		{
			SFloorImage.color = changingImageColor;
			SText.color = changingTextColor;
			SInputField.textComponent.color = changingTextColor;
		}
		else
		{
			SFloorImage.color = oriImageColor;
			SText.color = oriTextColor;
			SInputField.textComponent.color = oriTextColor;
		}
		if (VImageOnClick)
		{
			VFloorImage.color = changingImageColor;
			VText.color = changingTextColor;
			VInputField.textComponent.color = changingTextColor;
		}
		else
		{
			VFloorImage.color = oriImageColor;
			VText.color = oriTextColor;
			VInputField.textComponent.color = oriTextColor;
		}
		int num = HUIButton.transitions.Length;
		int num2 = SUIButton.transitions.Length;
		int num3 = VUIButton.transitions.Length;
		for (int i = 1; i < num; i++)
		{
			UIButton.Transition transition = HUIButton.transitions[i];
			// Mouseover is set to the target's current color so hovering causes no visible change.
			// Normal uses the override color while dragging and the pressed color otherwise.
			transition.mouseoverColor = transition.target.color;
			transition.normalColor = (HImageOnClick ? transition.highlightColorOverride : transition.pressedColor);
		}
		for (int j = 1; j < num2; j++)
		{
			UIButton.Transition transition2 = SUIButton.transitions[j];
			transition2.mouseoverColor = transition2.target.color;
			transition2.normalColor = (SImageOnClick ? transition2.highlightColorOverride : transition2.pressedColor);
		}
		for (int k = 1; k < num3; k++)
		{
			UIButton.Transition transition3 = VUIButton.transitions[k];
			transition3.mouseoverColor = transition3.target.color;
			transition3.normalColor = (VImageOnClick ? transition3.highlightColorOverride : transition3.pressedColor);
		}
	}

	/// <summary>
	/// Turns the pointer's direction from the ring centre into whole degrees of hue, keeping S, V
	/// and A.
	/// </summary>
	public void HueCircleBarChangeHSVA()
	{
		Vector2 normalized = new Vector2(mousePos.x - hCircleSPos.x, mousePos.y - hCircleSPos.y).normalized;
		// acos gives 0–180°. Pointing below the centre reflects it, so the direction (0, −1) gives
		// 90, then 360 − 90 = 270. A zero-length direction normalizes to zero and yields 90.
		int num = Mathf.RoundToInt(Mathf.Acos(normalized.x) * 57.29578f);
		if ((double)normalized.y < 0.0 && num != 0)
		{
			num = 360 - num;
		}
		if (Mathf.RoundToInt(hsva_tmp.x) != num)
		{
			hsva_tmp.x = num;
		}
		Color hsv = Color.HSVToRGB((float)hsva_tmp.x / 360f, (float)hsva_tmp.y / 100f, (float)hsva_tmp.z / 100f);
		hsv.a = (float)hsva_tmp.w / 100f;
		Color32 color = new Color32((byte)(hsv.r * 255f + 0.5f), (byte)(hsv.g * 255f + 0.5f), (byte)(hsv.b * 255f + 0.5f), (byte)(hsv.a * 255f + 0.5f));
		_color = color;
		OnRGBAChanged();
		if (!syncBrush)
		{
			editor.controlPanel.toolbox.OnColorChange(color32);
		}
	}

	/// <summary>
	/// Inverse of `MovePaletteBarFromHSVA`. It finds the pointer's value along the line from the
	/// bottom vertex to the middle of the top–right edge. Its saturation is the position along a
	/// line through the pointer parallel to that edge, from the left edge to the bottom–right edge.
	/// </summary>
	public void PaletteBarChangeHSVA()
	{
		float x = paletteTopSPos.x;
		float y = paletteTopSPos.y;
		float x2 = paletteBottomSPos.x;
		float y2 = paletteBottomSPos.y;
		float x3 = paletteRightSPos.x;
		float y3 = paletteRightSPos.y;
		Vector2 localPoint = Vector2.zero;
		// Uses the rotating palette's local space, matching the hit test, with vertices stored by
		// `CheckMouseIn`.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(paletteRectTrans, mousePos, worldCam, out localPoint);
		float x4 = localPoint.x;
		float y4 = localPoint.y;
		// num2 is the slope of the top–right edge. (num4, num5) is where the line through the
		// pointer with that slope meets the left edge, and (num9, num10) is where it meets the
		// bottom–right edge.
		float num = x - x3;
		float num2 = (y - y3) / num;
		float num3 = y4 - num2 * x4;
		float num4 = x;
		float num5 = x * num2 + num3;
		float num6 = x3 - x2;
		float num7 = (y3 - y2) / num6;
		float num8 = (y3 - num7 * x3 - num3) / (num2 - num7);
		float num9 = num8;
		float num10 = num2 * num8 + num3;
		Vector2 zero = Vector2.zero;
		Vector2 zero2 = Vector2.zero;
		// If the left-edge crossing lies at or below the bottom vertex, the segment is measured
		// from the bottom–right end; otherwise it is measured from the left edge.
		if (num5 <= y2)
		{
			zero = new Vector2(num4 - num9, num5 - num10);
			zero2 = new Vector2(x4 - num9, y4 - num10);
		}
		else
		{
			zero = new Vector2(num9 - num4, num10 - num5);
			zero2 = new Vector2(x4 - num4, y4 - num5);
		}
		float magnitude = zero.magnitude;
		float x5 = zero.x;
		float y5 = zero.y;
		// Projects the pointer offset onto the segment. A projection pointing backward gives 0,
		// and anything past the end clamps to 1. For example, a projection of half the segment's
		// length gives S = 0.5.
		float num11 = (x5 * zero2.x + y5 * zero2.y) / (magnitude * magnitude);
		Vector2 vector = new Vector2(num11 * x5, num11 * y5);
		float value = ((!(vector.x * x5 + vector.y * y5 > 0f)) ? 0f : Mathf.Clamp01(vector.magnitude / magnitude));
		// The midpoint of the top–right edge. The value axis runs from the bottom vertex (V = 0)
		// to this point (V = 1).
		float x6 = (x + x3) * 0.5f;
		float y6 = (y + y3) * 0.5f;
		zero = new Vector2(x6 - x2, y6 - y2);
		zero2 = new Vector2(x4 - x2, y4 - y2);
		magnitude = zero.magnitude;
		x5 = zero.x;
		y5 = zero.y;
		num11 = (x5 * zero2.x + y5 * zero2.y) / (magnitude * magnitude);
		vector = new Vector2(num11 * x5, num11 * y5);
		float value2 = ((!(vector.x * x5 + vector.y * y5 > 0f)) ? 0f : Mathf.Clamp01(vector.magnitude / magnitude));
		int num12 = Mathf.RoundToInt(value * 100f);
		int num13 = Mathf.RoundToInt(value2 * 100f);
		if (Mathf.RoundToInt(hsva_tmp.y) != num12 || Mathf.RoundToInt(hsva_tmp.z) != num13)
		{
			hsva_tmp.y = num12;
			hsva_tmp.z = num13;
		}
		Color hsv = Color.HSVToRGB((float)hsva_tmp.x / 360f, (float)hsva_tmp.y / 100f, (float)hsva_tmp.z / 100f);
		hsv.a = (float)hsva_tmp.w / 100f;
		Color32 color = new Color32((byte)(hsv.r * 255f + 0.5f), (byte)(hsv.g * 255f + 0.5f), (byte)(hsv.b * 255f + 0.5f), (byte)(hsv.a * 255f + 0.5f));
		_color = color;
		OnRGBAChanged();
		if (!syncBrush)
		{
			editor.controlPanel.toolbox.OnColorChange(color32);
		}
	}

	/// <summary>
	/// Maps the pointer's x across the hue slider to 0–360. The usable span is inset by half the
	/// handle width at each end.
	/// </summary>
	public void HColorBarChangeHSVA()
	{
		float num = HBarRectTrans.rect.width * 0.5f;
		float num2 = HImageMinSPos.x + num;
		float num3 = HImageMaxSPos.x - num;
		float num4 = num3 - num2;
		// For example, slider screen x from 100 to 500 with a 20-wide handle gives a span of
		// 110–490. A pointer at 300 then gives (190/380)·360 = 180, and a pointer outside the span
		// clamps to 0 or 360.
		int num5 = Mathf.RoundToInt((Mathf.Clamp(mousePos.x, num2, num3) - num2) / num4 * 360f);
		if (Mathf.RoundToInt(hsva_tmp.x) != num5)
		{
			hsva_tmp.x = num5;
		}
		Color hsv = Color.HSVToRGB((float)hsva_tmp.x / 360f, (float)hsva_tmp.y / 100f, (float)hsva_tmp.z / 100f);
		hsv.a = (float)hsva_tmp.w / 100f;
		Color32 color = new Color32((byte)(hsv.r * 255f + 0.5f), (byte)(hsv.g * 255f + 0.5f), (byte)(hsv.b * 255f + 0.5f), (byte)(hsv.a * 255f + 0.5f));
		_color = color;
		OnRGBAChanged();
		if (!syncBrush)
		{
			editor.controlPanel.toolbox.OnColorChange(color32);
		}
	}

	/// <summary>
	/// Same mapping as the hue slider, but onto saturation 0–100.
	/// </summary>
	public void SColorBarChangeHSVA()
	{
		float num = SBarRectTrans.rect.width * 0.5f;
		float num2 = SImageMinSPos.x + num;
		float num3 = SImageMaxSPos.x - num;
		float num4 = num3 - num2;
		int num5 = Mathf.RoundToInt((Mathf.Clamp(mousePos.x, num2, num3) - num2) / num4 * 100f);
		if (Mathf.RoundToInt(hsva_tmp.y) != num5)
		{
			hsva_tmp.y = num5;
		}
		Color hsv = Color.HSVToRGB((float)hsva_tmp.x / 360f, (float)hsva_tmp.y / 100f, (float)hsva_tmp.z / 100f);
		hsv.a = (float)hsva_tmp.w / 100f;
		Color32 color = new Color32((byte)(hsv.r * 255f + 0.5f), (byte)(hsv.g * 255f + 0.5f), (byte)(hsv.b * 255f + 0.5f), (byte)(hsv.a * 255f + 0.5f));
		_color = color;
		OnRGBAChanged();
		if (!syncBrush)
		{
			editor.controlPanel.toolbox.OnColorChange(color32);
		}
	}

	/// <summary>
	/// Same mapping as the hue slider, but onto value 0–100.
	/// </summary>
	public void VColorBarChangeHSVA()
	{
		float num = VBarRectTrans.rect.width * 0.5f;
		float num2 = VImageMinSPos.x + num;
		float num3 = VImageMaxSPos.x - num;
		float num4 = num3 - num2;
		int num5 = Mathf.RoundToInt((Mathf.Clamp(mousePos.x, num2, num3) - num2) / num4 * 100f);
		if (Mathf.RoundToInt(hsva_tmp.z) != num5)
		{
			hsva_tmp.z = num5;
		}
		Color hsv = Color.HSVToRGB((float)hsva_tmp.x / 360f, (float)hsva_tmp.y / 100f, (float)hsva_tmp.z / 100f);
		hsv.a = (float)hsva_tmp.w / 100f;
		Color32 color = new Color32((byte)(hsv.r * 255f + 0.5f), (byte)(hsv.g * 255f + 0.5f), (byte)(hsv.b * 255f + 0.5f), (byte)(hsv.a * 255f + 0.5f));
		_color = color;
		OnRGBAChanged();
		if (!syncBrush)
		{
			editor.controlPanel.toolbox.OnColorChange(color32);
		}
	}

	public void OnRGBAChanged()
	{
		RefreshAll();
	}

	/// <summary>
	/// Redraws everything from `hsva_tmp` and `_color`: tints, numeric fields, hex field, ring
	/// handle, triangle rotation and slider handles.
	/// </summary>
	public void RefreshAll()
	{
		RefreshHSVAImage();
		HInputField.text = hsva_tmp.x.ToString();
		SInputField.text = hsva_tmp.y.ToString();
		VInputField.text = hsva_tmp.z.ToString();
		if (!hexaDecEndEdit)
		{
			// With alpha, the two characters after the '#' are moved to the end, so the hex field
			// ends with the alpha pair. `_OnUpdate` moves them back before parsing.
			string text = ((!hasAlpha) ? StringConversion.Color32RGBToString(_color).Substring(1) : StringConversion.Color32ToString(_color).Substring(1));
			if (hasAlpha)
			{
				text = text.Substring(2, 6) + text.Substring(0, 2);
			}
			hexaDecInputField.text = text;
			lastEndEditStr = hexaDecInputField.text;
		}
		MoveHueCircleBarFromHSVA();
		RotatePaletteFromHSVA();
		MovePaletteBarFromHSVA();
		MoveHColorBarFromHSVA();
		MoveSColorBarFromHSVA();
		MoveVColorBarFromHSVA();
	}

	/// <summary>
	/// paletteHueImage and SHueImage get the pure hue at full S and V. SValueImage is a black
	/// overlay darkening as V falls, and VHueImage shows the hue and saturation at full value.
	/// </summary>
	public void RefreshHSVAImage()
	{
		Vector4 vector = new Vector4((float)hsva_tmp.x / 360f, (float)hsva_tmp.y / 100f, (float)hsva_tmp.z / 100f, (float)hsva_tmp.w / 100f);
		Vector4 vector2 = vector;
		vector2.y = 1f;
		vector2.z = 1f;
		col_tmp = Color.HSVToRGB(vector2.x, vector2.y, vector2.z);
		paletteHueImage.color = col_tmp;
		SHueImage.color = col_tmp;
		float x = 1f - vector.z;
		col_tmp = Color.black;
		// Alpha = (1 − V)^(1/2.2), capped at 0.98. For example, V = 50% gives about 0.73, and V =
		// 0 gives 0.98 rather than fully opaque.
		col_tmp.a = Mathf.Min(Mathf.Pow(x, 1f / 2.2f), 0.98f);
		SValueImage.color = col_tmp;
		Vector4 vector3 = vector;
		vector3.z = 1f;
		col_tmp = Color.HSVToRGB(vector3.x, vector3.y, vector3.z);
		VHueImage.color = col_tmp;
		col_tmp = Color.HSVToRGB(vector.x, vector.y, vector.z);
		col_tmp.a = 1f;
	}

	/// <summary>
	/// Places the ring handle at the hue angle, on a circle inset from the outer edge by half the
	/// ring thickness.
	/// </summary>
	public void MoveHueCircleBarFromHSVA()
	{
		float num = hsva_tmp.x;
		float num2 = Mathf.Cos(num * ((float)Math.PI / 180f));
		// Sine is rebuilt from cosine and made negative for hues strictly between 180 and 360. For
		// example, hue 90 gives (0, 1), the top, and hue 270 gives (0, −1).
		float num3 = Mathf.Sqrt(1f - num2 * num2);
		if (num > 180f && num < 360f)
		{
			num3 = 0f - num3;
		}
		Vector2 vector = new Vector2(num2, num3);
		float num4 = 22.5f;
		float num5 = 1f - num4 / 256f;
		float num6 = hueCircleRectTrans.rect.width * 0.5f * num5;
		vector.x *= num6;
		vector.y *= num6;
		hueCircleBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(vector.x), Mathf.Round(vector.y));
		float num7 = num;
		// 0.5833333 × 360 = 210, so the handle uses `darkColor` for hues 0–210 and `lightColor`
		// above that.
		float num8 = 0.5833333f;
		hueCircleBar.color = ((!(num7 >= 0f) || !(num7 <= 360f * num8)) ? lightColor : darkColor);
	}

	/// <summary>
	/// Rotates the triangle about z by the hue in degrees, which is why the palette hit test and
	/// drag work in its local space.
	/// </summary>
	public void RotatePaletteFromHSVA()
	{
		int z = hsva_tmp.x;
		paletteRectTrans.eulerAngles = (Vector3)new IntVector3(0, 0, z);
	}

	/// <summary>
	/// Computes the handle position in the fixed rect's local units with the same triangle as
	/// `CheckMouseIn`. It walks a fraction V from the bottom vertex toward the middle of the
	/// top–right edge, then a fraction S along the parallel line from the left edge to the
	/// bottom–right edge.
	/// </summary>
	public void MovePaletteBarFromHSVA()
	{
		float num = (float)hsva_tmp.z / 100f;
		float num2 = (float)hsva_tmp.y / 100f;
		Vector2 min = paletteFixedTrans.rect.min;
		Vector2 max = paletteFixedTrans.rect.max;
		float x = min.x;
		float num3 = max.x - x;
		float y = min.y + num3 * 0.1796875f * 0.5f;
		float y2 = max.y - num3 * 0.1796875f * 0.5f;
		float num4 = x + num3 * 0.2578125f;
		float num5 = num4;
		float num6 = y2;
		float num7 = num4;
		float num8 = y;
		float x2 = num3 * 0.96875f + x;
		float y3 = num3 * 0.5f + min.y;
		float num9 = (num5 + x2) * 0.5f;
		float num10 = (num6 + y3) * 0.5f;
		float num11 = (num9 - num7) * num;
		float num12 = (num10 - num8) * num;
		float num13 = num7 + num11;
		float num14 = num8 + num12;
		float num15 = (num6 - y3) / (num5 - x2);
		float num16 = num14 - num15 * num13;
		float num17 = num4;
		float num18 = num4 * num15 + num16;
		float num19 = (y3 - num8) / (x2 - num7);
		float num20 = (num8 - num19 * num7 - num16) / (num15 - num19);
		float num21 = num20;
		float num22 = num15 * num20 + num16;
		float num23 = (num20 - num17) * num2;
		float num24 = (num22 - num18) * num2;
		float num25 = num17 + num23;
		float num26 = num18 + num24;
		paletteBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(num25), Mathf.Round(num26));
		// For example, V = 0.9 and S = 0.2 give 0.8, which is above 0.5, so the handle gets
		// `darkColor`.
		float value = num - num2 * 0.5f;
		paletteBar.color = ((!(value > 0.5f)) ? lightColor : darkColor);
	}

	/// <summary>
	/// Moves the handle across the track width minus the handle width. For example, a 300-wide
	/// track, a 20-wide handle and hue 180 put it at 140.
	/// </summary>
	public void MoveHColorBarFromHSVA()
	{
		float num = (float)hsva_tmp.x / 360f * (HImageRectTrans.rect.width - HBarRectTrans.rect.width);
		HBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(num), HBarRectTrans.anchoredPosition.y);
	}

	public void MoveSColorBarFromHSVA()
	{
		float x = (float)hsva_tmp.y / 100f * (SImageRectTrans.rect.width - SBarRectTrans.rect.width);
		SBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(x), SBarRectTrans.anchoredPosition.y);
	}

	public void MoveVColorBarFromHSVA()
	{
		float x = (float)hsva_tmp.z / 100f * (VImageRectTrans.rect.width - VBarRectTrans.rect.width);
		VBarRectTrans.anchoredPosition = new Vector2(Mathf.Round(x), VBarRectTrans.anchoredPosition.y);
	}

	/// <summary>
	/// Losing application focus closes the panel.
	/// </summary>
	public void OnApplicationFocus(bool focus)
	{
		if (!focus)
		{
			_Close();
		}
	}

	/// <summary>
	/// Toggles color picking on the paint brush and always turns its erase mode off.
	/// </summary>
	public void OnEyedropperClick(int obj)
	{
		editor.brush_paint.pickColorMode = !editor.brush_paint.pickColorMode;
		editor.brush_paint.eraseMode = false;
	}

	/// <summary>
	/// Clears the palette flag on both the toolbox and the painting box before closing.
	/// </summary>
	public void OnCloseClick(int obj)
	{
		editor.controlPanel.toolbox.showColorPalette = false;
		editor.controlPanel.paintingbox.showColorPalette = false;
		_Close();
	}
}
