// Stands in for Unity's animation constraints (UnityEngine.Animations).
namespace UnityEngine.Animations
{
	public interface IConstraint
	{
	}
}
