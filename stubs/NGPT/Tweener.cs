// Replaces the NGPT tween library's Tweener: it runs a normalized time between 0 and 1 over its
// duration, in the play mode that is set, and hands the time to the Tween components on its object.
using System;
using UnityEngine;

namespace NGPT
{
	public enum PlayMode
	{
		// Runs to the end it plays towards and stops there.
		Once,
		// Runs 0 to 1 and back again without end.
		PlayForever,
		// Runs on to 1 if it is not there yet, turns back and stops at 0.
		StopWhenBackToBeginning
	}

	public class Tweener : MonoBehaviour
	{
		public float duration = 1f;

		public PlayMode playMode;

		public event Action onForwardToEnding;

		private float time;

		private float direction = 1f;

		public float normalizedTime
		{
			get
			{
				return this.time;
			}
			set
			{
				this.time = Mathf.Clamp01(value);
				this.Apply();
			}
		}

		// Whether it plays (or last played) towards 1.
		public bool isForward => this.direction > 0f;

		public void Play0To1()
		{
			this.direction = 1f;
			this.normalizedTime = 0f;
			this.enabled = true;
		}

		public void Play1To0()
		{
			this.direction = -1f;
			this.normalizedTime = 1f;
			this.enabled = true;
		}

		public void Play0To1Continuing()
		{
			this.direction = 1f;
			this.enabled = true;
		}

		public void Play1To0Continuing()
		{
			this.direction = -1f;
			this.enabled = true;
		}

		private void Update()
		{
			float step = this.duration > 0f ? Time.deltaTime / this.duration : 1f;
			float t = this.time + step * this.direction;
			if (t >= 1f && this.direction > 0f)
			{
				t = 1f;
				if (this.playMode == PlayMode.Once)
				{
					this.enabled = false;
				}
				else
				{
					this.direction = -1f;
				}
				this.normalizedTime = t;
				this.onForwardToEnding?.Invoke();
				return;
			}
			if (t <= 0f && this.direction < 0f)
			{
				t = 0f;
				if (this.playMode == PlayMode.PlayForever)
				{
					this.direction = 1f;
				}
				else
				{
					this.enabled = false;
				}
			}
			this.normalizedTime = t;
		}

		// The tweens are the Tween components on this same object.
		private void Apply()
		{
			Tween[] tweens = this.GetComponentsInChildren<Tween>(true);
			for (int i = 0; i < tweens.Length; i++)
			{
				if (tweens[i].gameObject == this.gameObject)
				{
					tweens[i].Apply(this.time);
				}
			}
		}
	}

	// A value that a Tweener on the same object moves from its begin to its end.
	public abstract class Tween : MonoBehaviour
	{
		public abstract void Apply(float t);
	}

	// Moves the color of the Graphic on this object.
	public class TweenGraphicColor : Tween
	{
		public Color from = Color.white;

		public Color to = Color.white;

		public override void Apply(float t)
		{
			UnityEngine.UI.Graphic graphic = this.GetComponent<UnityEngine.UI.Graphic>();
			if (graphic != null)
			{
				graphic.color = Color.Lerp(this.from, this.to, t);
			}
		}
	}

	// Moves the alpha of the CanvasGroup on this object.
	public class TweenCanvasGroupAlpha : Tween
	{
		public float from;

		public float to = 1f;

		public override void Apply(float t)
		{
			CanvasGroup group = this.GetComponent<CanvasGroup>();
			if (group != null)
			{
				group.alpha = Mathf.Lerp(this.from, this.to, t);
			}
		}
	}

	// Moves the size of the RectTransform of this object.
	public class TweenSizeDelta : Tween
	{
		public Vector2 from;

		public Vector2 to;

		public Vector2 current
		{
			get
			{
				return ((RectTransform)this.transform).sizeDelta;
			}
			set
			{
				((RectTransform)this.transform).sizeDelta = value;
			}
		}

		public override void Apply(float t)
		{
			this.current = Vector2.Lerp(this.from, this.to, t);
		}
	}
}
