/*
 * Drives one connector line on the milestone map. SetLine loads the line sprite for a milestone
 * id, gives the image its own material copy and sets the flow direction, then calls Refresh.
 * Refresh tints the line and the shader by unlock state. Each frame, Update advances a looping
 * timer and feeds the shader a travelling light spot measured from the panel's screen centre.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIMilestoneLine : MonoBehaviour
{
	private void Awake()
	{
	}

	private void OnEnable()
	{
		// The timer restarts at zero on each enable, so the light sweep begins from the start of
		// its cycle.
		this.currentTime = 0f;
	}

	private void Update()
	{
		this.currentTime += Time.deltaTime;
		// The fraction is taken before the wrap below, so on the wrapping frame it can slightly
		// exceed 1; with RepeatTime 2 and currentTime 2.01 it is about 1.005.
		float num = this.currentTime / this.RepeatTime;
		if (this.currentTime >= this.RepeatTime)
		{
			this.currentTime = 0f;
		}
		// Shader values go to the material returned by GetModifiedMaterial, the one the image
		// renders with, not to the serialized mat.
		this.inst_mat = this.img.GetModifiedMaterial(this.img.material);
		this.inst_mat.SetVector("_ReferencePos", this.milestonePanel.centerPos);
		this.inst_mat.SetFloat("_LightSpotDis", num * this.speedCurve.Evaluate(this.currentTime));
		this.inst_mat.SetFloat("_LightLength", this.length);
		this.inst_mat.SetFloat("_LightnessMultiplier", this.multiplier * this.intensityCurve.Evaluate(this.currentTime));
	}

	public void SetLine(int _milestoneId, bool isHorizontal)
	{
		this.milestoneId = _milestoneId;
		this.line.sprite = Resources.Load<Sprite>("UI/Textures/Sprites/Milestone/lines/" + _milestoneId.ToString());
		this.line.SetNativeSize();
		// A private copy keeps this line's shader parameters from changing other lines that share
		// mat.
		this.inst_mat = Object.Instantiate<Material>(this.mat);
		this.img.material = this.inst_mat;
		// The shader flag is an int: 1 for horizontal flow, 0 for vertical.
		int num = isHorizontal ? 1 : 0;
		this.inst_mat = this.img.GetModifiedMaterial(this.img.material);
		this.inst_mat.SetInt("_IsHorizontalFlow", num);
		base.gameObject.SetActive(true);
		this.Refresh();
	}

	public void Refresh()
	{
		// A positive unlockTick counts as unlocked; the milestone id is the key into
		// milestoneDatas.
		if (GameMain.data.milestoneSystem.milestoneDatas[this.milestoneId].unlockTick > 0L)
		{
			this.line.color = new Color(0.467f, 0.638f, 1f, 0.55f);
		}
		else
		{
			this.line.color = new Color(1f, 1f, 1f, 0.1f);
		}
		// The colour is written to both the assigned and the modified material so the shader
		// matches the sprite tint.
		this.img.material.SetVector("_LineColor", this.line.color);
		this.inst_mat = this.img.GetModifiedMaterial(this.img.material);
		this.inst_mat.SetVector("_LineColor", this.line.color);
	}

	[SerializeField]
	public Image line;

	[SerializeField]
	public RectTransform selfRect;

	[SerializeField]
	public int milestoneId;

	[SerializeField]
	public Image img;

	[SerializeField]
	public UIMilestonePanel milestonePanel;

	[Header("Effect")]
	public float currentTime;

	public float offsetTime;

	public Material mat;

	private Material inst_mat;

	public int lightSpotCount;

	public AnimationCurve speedCurve;

	public AnimationCurve intensityCurve;

	public float RepeatTime = 2f;

	public float length = 200f;

	public float multiplier = 0.5f;
}
