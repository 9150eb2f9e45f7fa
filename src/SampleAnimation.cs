/*
 * Each late update poses this object from animClip at time, also in edit mode; time advances by
 * speed only while playing.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SampleAnimation : MonoBehaviour
{
	public AnimationClip animClip;
	public float time;
	public float speed;
	void LateUpdate()
	{
		if (animClip != null)
		{
			animClip.SampleAnimation(gameObject, time);
			if (Application.isPlaying)
			{
				time += speed * Time.deltaTime;
			}
		}

	}

}
