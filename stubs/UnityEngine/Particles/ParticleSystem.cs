// Stands in for Unity's particle systems: settings kept through their modules; no particle is ever emitted.
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		// A constant value where Unity allows a curve.
		public struct MinMaxCurve
		{
			public float constant;

			public MinMaxCurve(float constant)
			{
				this.constant = constant;
			}

			public static implicit operator MinMaxCurve(float constant)
			{
				return new MinMaxCurve(constant);
			}
		}

		// A single colour where Unity allows a gradient.
		public struct MinMaxGradient
		{
			public Color color;

			public MinMaxGradient(Color color)
			{
				this.color = color;
			}

			public static implicit operator MinMaxGradient(Color color)
			{
				return new MinMaxGradient(color);
			}
		}

		// Each module is a view onto the system's own settings, as in Unity.
		public struct MainModule
		{
			readonly ParticleSystem system;

			internal MainModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float duration
			{
				get { return this.system.duration; }
			}

			public MinMaxGradient startColor
			{
				get { return this.system.startColor; }
				set { this.system.startColor = value; }
			}

			public MinMaxCurve startLifetime
			{
				get { return this.system.startLifetime; }
				set { this.system.startLifetime = value; }
			}

			public MinMaxCurve startSize
			{
				get { return this.system.startSize; }
				set { this.system.startSize = value; }
			}
		}

		public struct EmissionModule
		{
			readonly ParticleSystem system;

			internal EmissionModule(ParticleSystem system)
			{
				this.system = system;
			}

			public MinMaxCurve rateOverTime
			{
				get { return this.system.rateOverTime; }
				set { this.system.rateOverTime = value; }
			}
		}

		public struct ShapeModule
		{
			readonly ParticleSystem system;

			internal ShapeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public Vector3 position
			{
				get { return this.system.shapePosition; }
				set { this.system.shapePosition = value; }
			}

			public Vector3 rotation
			{
				get { return this.system.shapeRotation; }
				set { this.system.shapeRotation = value; }
			}
		}

		public struct VelocityOverLifetimeModule
		{
			readonly ParticleSystem system;

			internal VelocityOverLifetimeModule(ParticleSystem system)
			{
				this.system = system;
			}

			public float speedModifierMultiplier
			{
				get { return this.system.speedModifierMultiplier; }
				set { this.system.speedModifierMultiplier = value; }
			}

			public MinMaxCurve x
			{
				get { return this.system.velocityX; }
				set { this.system.velocityX = value; }
			}

			public MinMaxCurve y
			{
				get { return this.system.velocityY; }
				set { this.system.velocityY = value; }
			}

			public MinMaxCurve z
			{
				get { return this.system.velocityZ; }
				set { this.system.velocityZ = value; }
			}
		}

		bool playing;

		float duration = 5f;
		MinMaxGradient startColor = new Color(1f, 1f, 1f, 1f);
		MinMaxCurve startLifetime = 5f;
		MinMaxCurve startSize = 1f;
		MinMaxCurve rateOverTime = 10f;
		Vector3 shapePosition;
		Vector3 shapeRotation;
		float speedModifierMultiplier = 1f;
		MinMaxCurve velocityX;
		MinMaxCurve velocityY;
		MinMaxCurve velocityZ;

		public float time;
		public uint randomSeed;
		public bool useAutoRandomSeed = true;

		public MainModule main
		{
			get { return new MainModule(this); }
		}

		public EmissionModule emission
		{
			get { return new EmissionModule(this); }
		}

		public ShapeModule shape
		{
			get { return new ShapeModule(this); }
		}

		public VelocityOverLifetimeModule velocityOverLifetime
		{
			get { return new VelocityOverLifetimeModule(this); }
		}

		public bool isPlaying
		{
			get { return this.playing; }
		}

		public bool isStopped
		{
			get { return !this.playing; }
		}

		// No particle is emitted here.
		public int particleCount
		{
			get { return 0; }
		}

		public void Play()
		{
			// Unity's Play() also starts child systems; here only this system is marked playing.
			this.playing = true;
		}

		public void Stop()
		{
			this.playing = false;
		}

		// Moves the system's clock on (or back to the start and on) without emitting.
		public void Simulate(float t, bool withChildren, bool restart, bool fixedTimeStep)
		{
			// withChildren and fixedTimeStep are ignored, so child systems' clocks stay put, while
			// Unity simulates the children too.
			this.time = restart ? t : this.time + t;
			this.playing = false;
		}
	}

	public class ParticleSystemRenderer : Renderer
	{
		public float lengthScale = 2f;
		public float velocityScale;
	}
}
