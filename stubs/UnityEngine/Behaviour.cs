// Stands in for Unity's engine: a component that can be switched on and off.
namespace UnityEngine
{
	public class Behaviour : Component
	{
		bool enabledSelf = true;

		public bool enabled
		{
			get { return this.enabledSelf; }
			set
			{
				if (this.enabledSelf == value)
					return;
				this.enabledSelf = value;
				if (this.owner != null)
					Engine.RefreshBehaviour(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return this.enabledSelf && this.owner != null && this.owner.activeInHierarchy; }
		}
	}
}
