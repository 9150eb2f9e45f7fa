// Stands in for Unity's legacy animation: clips and their states keep their settings; nothing is animated.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		// The state of the named clip; a clip the blank object does not have yet is made blank.
		public AnimationState this[string name]
		{
			get
			{
				if (!this.states.TryGetValue(name, out AnimationState state))
				{
					AnimationClip clip = new AnimationClip();
					clip.name = name;
					state = new AnimationState(clip);
					this.states.Add(name, state);
				}
				return state;
			}
		}

		public void Play()
		{
			foreach (AnimationState state in this.states.Values)
				state.enabled = true;
		}

		public void Stop()
		{
			foreach (AnimationState state in this.states.Values)
			{
				state.enabled = false;
				state.time = 0f;
			}
		}
	}

	public class AnimationState
	{
		float seconds;
		float normalized;

		public bool enabled;
		public float speed = 1f;
		public float weight;
		public int layer;

		public AnimationClip clip { get; private set; }

		internal AnimationState(AnimationClip clip)
		{
			this.clip = clip;
		}

		// Time in seconds and as a share of the clip's length, each kept in step with the other.
		public float time
		{
			get { return this.seconds; }
			set
			{
				this.seconds = value;
				if (this.clip.length > 0f)
					this.normalized = value / this.clip.length;
			}
		}

		public float normalizedTime
		{
			get { return this.normalized; }
			set
			{
				this.normalized = value;
				if (this.clip.length > 0f)
					this.seconds = value * this.clip.length;
			}
		}
	}

	// A clip as a blank placeholder: it has no curves, so sampling changes nothing.
	public class AnimationClip : Object
	{
		public float length
		{
			get { return 0f; }
		}

		public void SampleAnimation(GameObject go, float time)
		{
		}
	}
}
