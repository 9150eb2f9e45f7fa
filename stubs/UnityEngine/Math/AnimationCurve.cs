// Stands in for Unity's engine: a curve through keys, evaluated as cubic Hermite segments, clamped outside its keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public class AnimationCurve
	{
		Keyframe[] m_Keys;

		// The empty curve a serialized field loads as when it has no keys.
		public AnimationCurve()
		{
			this.m_Keys = new Keyframe[0];
		}

		public AnimationCurve(params Keyframe[] keys)
		{
			this.m_Keys = keys ?? new Keyframe[0];
		}

		public Keyframe[] keys
		{
			get { return (Keyframe[])this.m_Keys.Clone(); }
			set { this.m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); }
		}

		public int length
		{
			get { return this.m_Keys.Length; }
		}

		public int AddKey(Keyframe key)
		{
			List<Keyframe> list = new List<Keyframe>(this.m_Keys);
			int i = 0;
			while (i < list.Count && list[i].time < key.time)
				i++;
			if (i < list.Count && list[i].time == key.time)
				return -1;
			list.Insert(i, key);
			this.m_Keys = list.ToArray();
			return i;
		}

		public float Evaluate(float time)
		{
			Keyframe[] k = this.m_Keys;
			if (k.Length == 0)
				return 0f;
			// Before the first key and after the last, this stub always clamps. Unity's curve
			// follows its preWrapMode and postWrapMode, which clamp by default.
			if (time <= k[0].time)
				return k[0].value;
			if (time >= k[k.Length - 1].time)
				return k[k.Length - 1].value;
			int i = 1;
			while (k[i].time < time)
				i++;
			Keyframe a = k[i - 1];
			Keyframe b = k[i];
			float dt = b.time - a.time;
			if (dt <= 0f || float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
				return a.value;
			float s = (time - a.time) / dt;
			float s2 = s * s;
			float s3 = s2 * s;
			return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * a.outTangent * dt + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * b.inTangent * dt;
		}

		public static AnimationCurve Constant(float timeStart, float timeEnd, float value)
		{
			return new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
				return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f));
			float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
		}

		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd)
				return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}
	}
}
