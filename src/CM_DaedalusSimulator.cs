/*
 * Drives two per-frame effects for one message object. While the message is shown, a message
 * effect is spawned once under rootTrans with its own material copy carrying the message's mask
 * texture, and its glitch intensity follows a curve from the moment it spawns; hiding the message
 * destroys it. Separately, when the player's sailing pose brings a fingertip within showEffectDist
 * of rightFingerEnd2, a billboarded touch effect sits at their midpoint and is scaled and
 * brightened by closeness, then destroyed when they part.
 */
using System;
using UnityEngine;

public class CM_DaedalusSimulator : CosmicMessageSimulator
{
	public Transform rootTrans;

	public GameObject msgEffectPrefab;

	public AnimationCurve glitchIntensityCurve;

	public float glitchCD = 3f;

	private Transform msgEffectTrans;

	private Material msgEffectMat;

	public GameObject touchEffectPrefab;

	public Transform rightFingerEnd2;

	public AnimationCurve edgeEffectBrightness;

	public AnimationCurve edgeEffectScale;

	private Material edgeEffectMat;

	private Transform edgeEffectTrans;

	public AnimationCurve centerEffectBrightness;

	public AnimationCurve centerEffectScale;

	private Material centerEffectMat;

	private Transform centerEffectTrans;

	private Transform touchEffectTrans;

	/// <summary>
	/// Reset to zero when the message effect spawns, then grows by frame time; it is only read
	/// while that effect exists.
	/// </summary>
	private float curGlitchCd = float.MaxValue;

	public float showEffectDist = 10f;

	public override void OnLateUpdate()
	{
		base.OnLateUpdate();
		if (messageData.isShowMessage)
		{
			if (msgEffectTrans == null)
			{
				var obj = UnityEngine.Object.Instantiate(msgEffectPrefab, rootTrans);
				if (obj != null)
				{
					msgEffectTrans = obj.transform;
					msgEffectTrans.localPosition = Vector3.zero;
					// Copies the prefab's shared material so the mask and glitch values set below
					// change only this instance.
					msgEffectMat = UnityEngine.Object.Instantiate(obj.GetComponentInChildren<MeshRenderer>().sharedMaterial);
					obj.GetComponentInChildren<MeshRenderer>().sharedMaterial = msgEffectMat;
					var doodProp = LDB.doodads.Select(messageData.doodadProtoId);
					if (doodProp != null)
					{
						var mask = Resources.Load<Texture2D>(doodProp.TextureDirPath + messageData.protoId);
						msgEffectMat.SetTexture("_MaskTex", mask);
					}
					curGlitchCd = 0;
				}
			}
		}
		else if (msgEffectTrans != null)
		{
			UnityEngine.Object.Destroy(msgEffectTrans.gameObject);
			msgEffectTrans = null;
			msgEffectMat = null;
		}

		if (messageData.isShowMessage && msgEffectTrans != null)
		{
			// The curve is sampled at elapsed seconds over glitchCD, so 1.5 s into the default 3 s
			// samples 0.5. Elapsed time keeps growing past glitchCD, so the curve's wrap mode
			// decides what follows.
			msgEffectMat.SetFloat("_GlitchIntensity", glitchIntensityCurve.Evaluate(curGlitchCd / glitchCD));
			curGlitchCd += Time.deltaTime;
		}

		if (GameMain.mainPlayer != null)
		{
			var showEffect = false;
			Transform chkTran = null;
			// sailAnimIndex 1 checks the left fingertip and 2 the right; any other value leaves no
			// fingertip, so no touch effect is shown.
			if (GameMain.mainPlayer.animator.sailAnimIndex == 1)
			{
				chkTran = GameMain.mainPlayer.bodyPart.leftFingerEnd2;
			}
			else if (GameMain.mainPlayer.animator.sailAnimIndex == 2)
			{
				chkTran = GameMain.mainPlayer.bodyPart.rightFingerEnd2;
			}

			if (chkTran != null)
			{
				var dist = (rightFingerEnd2.position - chkTran.position).magnitude;
				if (dist < showEffectDist)
				{
					showEffect = true;
					if (touchEffectTrans == null)
					{
						var obj = UnityEngine.Object.Instantiate(touchEffectPrefab, rootTrans);
						if (obj != null)
						{
							touchEffectTrans = obj.transform;
							touchEffectTrans.localPosition = Vector3.zero;
							edgeEffectTrans = obj.transform.Find("edge");
							edgeEffectMat = UnityEngine.Object.Instantiate(edgeEffectTrans.GetComponent<MeshRenderer>().sharedMaterial);
							edgeEffectTrans.GetComponent<MeshRenderer>().sharedMaterial = edgeEffectMat;
							centerEffectTrans = obj.transform.Find("center");
							centerEffectMat = UnityEngine.Object.Instantiate(centerEffectTrans.GetComponent<MeshRenderer>().sharedMaterial);
							centerEffectTrans.GetComponent<MeshRenderer>().sharedMaterial = centerEffectMat;
							obj.AddComponent<Billboard>();
						}
					}
					if (showEffect && touchEffectTrans != null)
					{
						touchEffectTrans.position = (rightFingerEnd2.position + chkTran.position) * 0.5f;
						// fac runs from 0 at the edge of showEffectDist to 1 at contact; with the
						// default 10 and a distance of 4, fac is 0.6.
						var fac = 1 - dist / showEffectDist;
						var s1 = edgeEffectScale.Evaluate(fac);
						edgeEffectTrans.localScale = new Vector3(s1, s1, s1);
						edgeEffectMat.SetFloat("_Multiplier", edgeEffectBrightness.Evaluate(fac));

						var s2 = centerEffectScale.Evaluate(fac);
						centerEffectTrans.localScale = new Vector3(s2, s2, s2);
						centerEffectMat.SetFloat("_Multiplier", centerEffectBrightness.Evaluate(fac));
					}
				}
			}

			// Removes the touch effect whenever the fingertips are out of range or the pose has no
			// fingertip to check.
			if (!showEffect && touchEffectTrans != null)
			{
				UnityEngine.Object.Destroy(touchEffectTrans.gameObject);
			}
		}
	}
}
