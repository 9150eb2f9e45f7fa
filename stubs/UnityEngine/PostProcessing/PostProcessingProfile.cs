// Stands in for the post-processing stack asset (UnityEngine.PostProcessing): the profile and its models keep their
// settings; no effect is drawn.
using System;

namespace UnityEngine.PostProcessing
{
	public class PostProcessingProfile : ScriptableObject
	{
		public ColorGradingModel colorGrading = new ColorGradingModel();
		public VignetteModel vignette = new VignetteModel();
		public BloomModel bloom = new BloomModel();
		public UserLutModel userLut = new UserLutModel();
	}

	[Serializable]
	public class ColorGradingModel
	{
		[Serializable]
		public struct BasicSettings
		{
			public float postExposure;
			public float saturation;
		}

		[Serializable]
		public struct Settings
		{
			public BasicSettings basic;
		}

		public Settings settings = new Settings { basic = new BasicSettings { postExposure = 0f, saturation = 1f } };
	}

	[Serializable]
	public class VignetteModel
	{
		[Serializable]
		public struct Settings
		{
			public float intensity;
		}

		public Settings settings = new Settings { intensity = 0.45f };
	}

	[Serializable]
	public class BloomModel
	{
		[Serializable]
		public struct BloomSettings
		{
			public float intensity;
		}

		[Serializable]
		public struct Settings
		{
			public BloomSettings bloom;
		}

		public Settings settings = new Settings { bloom = new BloomSettings { intensity = 0.5f } };
	}

	[Serializable]
	public class UserLutModel
	{
		[Serializable]
		public struct Settings
		{
			public float contribution;
		}

		public Settings settings = new Settings { contribution = 1f };
	}
}
